#if !ANDROID
using Microsoft.Maui.Handlers;

namespace MyNoteBook
{
    /// <summary>
    /// The HybridWebView handler off Android: MAUI's web view, whose platform's web view carries
    /// the page and its bridge. Platforms/HybridWebViewHandler.Android.cs is the Android form,
    /// which adds the bridge to the page itself.
    /// </summary>
    public class HybridWebViewHandler : WebViewHandler
    {
        public new HybridWebView VirtualView => (HybridWebView)base.VirtualView;
    }
}
#endif
