#!/usr/bin/env bash
# The README's start: the EvThing broker (mosquitto), the telteNorU and Swedbank Pay stand-ins on 127.0.0.1,
# then pribeNor on the phone stand-in, pointed at them. Extra key=value arguments are passed on to the phone.
set -euo pipefail
cd "$(dirname "$0")/.."
for project in stubs/Phone stubs/TelteNorU stubs/SwedbankPay; do
    dotnet build "$project" -nologo -v q >/dev/null
done

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true' EXIT
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
if ! listening 1883; then
    mosquitto -c stubs/mosquitto.conf >/dev/null 2>&1 & pids+=($!)
fi
dotnet stubs/TelteNorU/bin/Debug/net10.0/TelteNorU.dll --urls http://127.0.0.1:18080 --mqtt 127.0.0.1 & pids+=($!)
dotnet stubs/SwedbankPay/bin/Debug/net10.0/SwedbankPay.dll --urls http://127.0.0.1:18090 --token phone-token & pids+=($!)
for port in 1883 18080 18090; do
    for _ in $(seq 100); do listening "$port" && break; sleep 0.1; done
done

dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll telteNorUhttpwPort=http://127.0.0.1:18080 EvThing=127.0.0.1 \
    SwedbankPayUrl=http://127.0.0.1:18090 SwedbankPayToken=phone-token SwedbankPayPayeeId=belrolio-payee "$@"
