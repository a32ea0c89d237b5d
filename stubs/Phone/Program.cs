// The one short example that does Android's part: starts pribeNor on the phone stand-in (stubs/Maui), prints the screen,
// then reads a user's commands from standard input, one a line (see README).
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Plugin.BLE;

// key=value settings go into Preferences; phone.* ones set the phone itself
var settings = new List<KeyValuePair<string, string>>();
foreach (var arg in args)
{
    var key = arg.Split('=', 2)[0];
    var value = arg.Split('=', 2)[1];
    if (key == "phone.location")
        Phone.Location = new Location(double.Parse(value.Split(',')[0]), double.Parse(value.Split(',')[1]));
    else if (key == "phone.permissions")
        Phone.PermissionsGranted = value != "refused";
    else if (key == "phone.ble")
        BluetoothRadio.InRange.AddRange(value.Split(','));
    else
        settings.Add(new(key, value));
}

Phone.AlertShown += (title, message) => Console.WriteLine($"ALERT {title} | {message.Replace("\n", "\\n")}");
Phone.Unhandled += e => Console.WriteLine($"UNHANDLED {e.GetType().Name}: {e.Message}");
Phone.Start(typeof(pribeNor.App).Assembly, settings);
Console.Write(Phone.Screen());

string line;
while ((line = Console.ReadLine()) != null)
{
    var command = line.Trim().Split(' ', 2);
    var rest = command.Length > 1 ? command[1] : "";
    if (command[0] == "")
        continue;
    Console.WriteLine("> " + line.Trim());
    try
    {
        switch (command[0])
        {
            case "screen": Console.Write(Phone.Screen()); break;
            case "type": Phone.Type(rest.Split(' ', 2)[0], rest.Split(' ', 2).ElementAtOrDefault(1) ?? ""); break;
            case "tap": Phone.Tap(rest); break;
            case "drag": Phone.Drag(double.Parse(rest)); break;
            case "back": Phone.Back(); break;
            case "flyout": Console.Write(Phone.Flyout()); break;
            case "go": Phone.Go(rest); break;
            case "resume": Phone.Resume(); break;
            case "wait": Thread.Sleep(int.Parse(rest)); break;
            default: Console.WriteLine("! unknown command: " + command[0]); break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine("! " + e.Message);
    }
}
Phone.Stop();
