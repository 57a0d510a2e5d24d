using CommunityToolkit.Maui;
using LorraRo;
using LorraRo.Platforms;
using Plugin.Fingerprint;
using Plugin.LocalNotification;

namespace MyNoteBook
{
    public static class MauiProgram
    {
        /// <summary>
        /// Builds the app: App and the services its and AppMainPage's constructors take (Shell
        /// creates AppMainPage through them), the popups, the notifications and the editor's web
        /// view.
        /// </summary>
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .UseLocalNotification()
                .ConfigureMauiHandlers(handlers => handlers.AddHandler<HybridWebView, HybridWebViewHandler>());
            builder.Services.AddSingleton<IGraphicsServices, GraphicsServices>();
            builder.Services.AddSingleton<IDeviceServices, DeviceServices>();
            builder.Services.AddSingleton(CrossFingerprint.Current);
            builder.Services.AddTransient<AppMainPage>();
            return builder.Build();
        }
    }
}
