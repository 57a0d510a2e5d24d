// Stand-in device: the web view's platform view, a page with one editable text (the editor), which
// MAUI's WebViewHandler (and any handler derived from it) gets from PlatformViewFactory. When a
// source loads, the page's onload calls the bridge (the view's InvokeAction(string)) with "loaded";
// the script `setcontents("…")` sets the text and `getcontents();` sends it back through the bridge.
// The screen shows Text and `web TEXT` sets it, as typing would.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Maui.Handlers;

namespace StandIn;

sealed class WebPage
{
    readonly IWebView view;
    WebPage(IWebView view) => this.view = view;

    /// <summary>The editor's text.</summary>
    public string Text { get; set; } = "";

    internal static void Install()
    {
        ViewHandler<IWebView, object>.PlatformViewFactory = h => new WebPage(h.VirtualView);
        WebViewHandler.Mapper.AppendToMapping("Source", (h, v) => (h.PlatformView as WebPage)?.Load());
        WebViewHandler.CommandMapper.AppendToMapping("EvaluateJavaScriptAsync", (h, v, arg) =>
        {
            if (arg is EvaluateJavaScriptAsyncRequest r && h.PlatformView is WebPage page) r.TrySetResult(page.Evaluate(r.Script));
        });
    }

    void Load()
    {
        string url = (view.Source as UrlWebViewSource)?.Url ?? "about:blank", html = (view.Source as HtmlWebViewSource)?.Html ?? "";
        if (view.Source == null || view.Navigating(WebNavigationEvent.NewPage, url)) return;
        // The editor starts with what the page's body holds, scripts left out.
        var body = Regex.Match(html, "<body[^>]*>(.*?)(</body>|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Text = Regex.Replace(body.Success ? body.Groups[1].Value : html, "<script.*?</script>|</?textarea[^>]*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase).Trim();
        view.Navigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Success);
        Bridge("loaded");
    }

    /// <summary>Runs the two page functions; MAUI's own eval('…') wrapping is understood too.</summary>
    string Evaluate(string script)
    {
        var wrapped = Regex.Match(script, @"eval\('(.*)'\)", RegexOptions.Singleline);
        if (wrapped.Success) script = Unescape(wrapped.Groups[1].Value);
        string result = null;
        var set = Regex.Match(script, @"^\s*setcontents\(""(.*)""\)", RegexOptions.Singleline);
        if (set.Success) Text = Unescape(set.Groups[1].Value);
        else if (Regex.IsMatch(script, @"^\s*getcontents\(\)")) { result = Text; Bridge(Text); }
        return wrapped.Success ? JsonSerializer.Serialize(result, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }) : result;
    }

    static string Unescape(string js) => Regex.Replace(js, @"\\(u[0-9a-fA-F]{4}|.)", m => m.Groups[1].Value switch
    {
        "n" => "\n", "r" => "\r", "t" => "\t",
        var u when u.Length == 5 => ((char)Convert.ToInt32(u[1..], 16)).ToString(),
        var c => c,
    }, RegexOptions.Singleline);

    /// <summary>The page script's jsBridge.invokeAction: on Android it arrives on a background thread.</summary>
    void Bridge(string data)
    {
        var invoke = view.GetType().GetMethod("InvokeAction", [typeof(string)]);
        if (invoke != null) Task.Run(() =>
        {
            try { invoke.Invoke(view, [data]); }
            catch (Exception e) { Phone.Say("[device] unhandled exception in the web bridge: " + (e.InnerException ?? e)); }
        });
    }
}
