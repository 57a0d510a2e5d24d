#if !ANDROID
using Microsoft.Maui.Handlers;

namespace MyNoteBook
{
    /// <summary>
    /// The HybridWebView handler where no browser exists (this machine): its platform view is a
    /// stand-in page holding the editor's one text. Platforms/HybridWebViewHandler.Android.cs is
    /// the Android form.
    /// </summary>
    public class HybridWebViewHandler : ViewHandler<HybridWebView, HybridWebViewHandler.StandInPage>
    {
        public static IPropertyMapper<HybridWebView, HybridWebViewHandler> Mapper = new PropertyMapper<HybridWebView, HybridWebViewHandler>(ViewMapper)
        {
            [nameof(IWebView.Source)] = (handler, view) => handler.PlatformView.Load(view.Source as HtmlWebViewSource),
        };

        public static CommandMapper<HybridWebView, HybridWebViewHandler> CommandMapper = new(ViewCommandMapper)
        {
            [nameof(IWebView.EvaluateJavaScriptAsync)] = (handler, view, arg) =>
            {
                var request = (EvaluateJavaScriptAsyncRequest)arg;
                request.SetResult(handler.PlatformView.Run(request.Script));
            },
        };

        public HybridWebViewHandler() : base(Mapper, CommandMapper) { }

        protected override StandInPage CreatePlatformView() => new StandInPage(this);

        /// <summary>
        /// The stand-in for the page in the browser: one editable text, the editor. What the
        /// user types goes into Text.
        /// </summary>
        public class StandInPage
        {
            readonly HybridWebViewHandler handler;

            internal StandInPage(HybridWebViewHandler handler) => this.handler = handler;

            public string Text { get; set; } = "";

            /// <summary>
            /// Loads a page: the text is the editor's initial contents (the body where the page
            /// has no element 'editor'); then, as the page's onload does, the bridge gets
            /// 'loaded'.
            /// </summary>
            public void Load(HtmlWebViewSource source)
            {
                var doc = new HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(source?.Html ?? "");
                Text = (doc.GetElementbyId("editor") ?? doc.DocumentNode.SelectSingleNode("//body"))?.InnerHtml.Trim() ?? "";
                if (source?.Html?.Contains("jsBridge.invokeAction('loaded')") == true)
                {
                    handler.VirtualView.Dispatcher.Dispatch(() => handler.VirtualView?.InvokeAction("loaded"));
                }
            }

            /// <summary>
            /// Runs a script call of the page: setcontents("…") sets the text, getcontents();
            /// sends it back through the bridge. Gives what the page function returns.
            /// </summary>
            public string Run(string script)
            {
                if (script.StartsWith("setcontents(\"") && script.EndsWith("\");"))
                {
                    Text = script[13..^3];
                    return null;
                }
                if (script == "getcontents();")
                {
                    handler.VirtualView?.InvokeAction(Text);
                    return Text;
                }
                return null;
            }
        }
    }
}
#endif
