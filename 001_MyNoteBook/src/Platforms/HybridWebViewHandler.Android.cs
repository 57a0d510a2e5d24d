using Android.Webkit;
using Microsoft.Maui.Handlers;
using Java.Interop;
using Java.Lang;

namespace MyNoteBook.Platforms
{
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Held weakly so this Java-side bridge never keeps the handler alive; once the handler is
        /// collected, script calls are dropped.
        /// </summary>
        readonly WeakReference<HybridWebViewHandler> hybridWebViewRenderer;

        internal JSBridge(HybridWebViewHandler hybridRenderer) => hybridWebViewRenderer = new WeakReference<HybridWebViewHandler>(hybridRenderer);

        /// <summary>
        /// Page script calls this by the exported name invokeAction.
        /// </summary>
        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string? data)
        {
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                hybridRenderer.VirtualView.InvokeAction(data);
            }
        }
    }

}
#if ANDROID
namespace MyNoteBook
{
    /// <summary>
    /// Android's HybridWebView handler: MAUI's web view with the bridge added to the page as
    /// jsBridge, and file access for the editor scripts loaded from the app's data folder.
    /// </summary>
    public class HybridWebViewHandler : WebViewHandler
    {
        public new HybridWebView VirtualView => (HybridWebView)base.VirtualView;

        protected override void ConnectHandler(Android.Webkit.WebView platformView)
        {
            base.ConnectHandler(platformView);
            platformView.Settings.JavaScriptEnabled = true;
            platformView.Settings.AllowFileAccess = true;
            platformView.AddJavascriptInterface(new Platforms.JSBridge(this), "jsBridge");
        }
    }
}
#endif
