// Stand-in for MAUI's hosting: the builder that creates the App, and the Android application and activity that start it.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string alias = null);
    }

    public sealed class MauiAppBuilder : IFontCollection
    {
        internal Func<Controls.Application> CreateApplication { get; set; }

        /// <summary>
        /// Ignores the file name and alias and registers nothing, unlike MAUI, where AddFont
        /// registers the font file so that the alias can be used as a FontFamily.
        /// </summary>
        public IFontCollection AddFont(string filename, string alias = null) => this;

        public MauiApp Build() => new(CreateApplication);
    }

    public sealed class MauiApp
    {
        internal MauiApp(Func<Controls.Application> createApplication) { CreateApplication = createApplication; }

        internal Func<Controls.Application> CreateApplication { get; }

        public static MauiAppBuilder CreateBuilder() => new();
    }

    public static class FontsMauiAppBuilderExtensions
    {
        public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection> configureDelegate)
        {
            configureDelegate?.Invoke(builder);
            return builder;
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application, new()
        {
            builder.CreateApplication = () => new TApp();
            return builder;
        }
    }
}

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            base.OnCreate();
            CreateMauiApp().CreateApplication();
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        // Shows the application's main page in the activity's window.
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Platform.CurrentActivity = this;
            Phone.ShowWindow(Controls.Application.Current.MainPage);
        }
    }
}
