/*
 * Android application class that answers the platform's request for a MAUI app by calling
 * MauiProgram.CreateMauiApp, passing the native handle to the base class.
 */
using Android.App;
using Android.Runtime;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace pribeNor
{
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {

        }

        protected override MauiApp CreateMauiApp()
        {
            return MauiProgram.CreateMauiApp();
        }
    }
}
