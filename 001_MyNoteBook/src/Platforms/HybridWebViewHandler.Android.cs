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
