using System.Net.WebSockets;
using System.Text.Json;
using System.Threading.Tasks;
using pribeNor.MQTTService;
using pribeNor.ResourceFiles;
using pribeNor.Services.HTTP;
using pribeNor.Services.telteNorBLE.ControlUnit;
using pribeNor.Services.telteNorBLE.iChargingPoint;
using pribeNor.Views.Main.ControlUnitList;
using pribeNor.Views.Main.Help.Data;
using Microsoft.Maui.Devices.Sensors;
using MQTTnet.Client;
using Plugin.BLE.Abstractions.Contracts;
using Task = System.Threading.Tasks.Task;

namespace pribeNor.Views.Engineer.AllChargePoints;

public partial class AllChargePointsTerminal : ContentPage
{
    
}
