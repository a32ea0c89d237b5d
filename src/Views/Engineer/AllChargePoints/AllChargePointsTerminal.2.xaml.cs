using System.Net.WebSockets;
using System.Text.Json;
using System.Threading.Tasks;
using pribeNor.Services.HTTP;
using Microsoft.Maui.Devices.Sensors;
using MQTTnet.Client;
using Plugin.BLE.Abstractions.Contracts;
using Task = System.Threading.Tasks.Task;

namespace pribeNor.Views.Engineer.AllChargePoints;

public partial class AllChargePointsTerminal : ContentPage
{
    
}
