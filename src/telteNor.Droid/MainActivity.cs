/*
 * Launcher activity that starts the MAUI app under the splash theme. Because it declares that it
 * handles screen size, orientation, UI mode, layout and density changes itself, those changes do
 * not recreate it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Content;
using Microsoft.Maui;

using Android.Net.Wifi;
using static Android.Provider.Telephony;
using static Android.Net.Wifi.WifiConfiguration;
using pribeNor;


namespace pribeNor
{
    [Activity(Theme = "@style/Maui.SplashTheme",MainLauncher = true,ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]// Added extra configurations to avoid app restarting when phone rotates etc.
    public class MainActivity : MauiAppCompatActivity
    { }
    
}
