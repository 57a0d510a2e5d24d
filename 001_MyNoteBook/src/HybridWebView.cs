namespace MyNoteBook
{
    /// <summary>
    /// The web view of the editor pages. Page script talks to C# through the bridge
    /// (jsBridge.invokeAction, which calls InvokeAction and so raises JavaScriptAction), and C#
    /// calls the page's functions with EvaluateJavaScriptAsync.
    /// </summary>
    public class HybridWebView : WebView
    {
        public event EventHandler<JavaScriptActionEventArgs> JavaScriptAction;

        public void InvokeAction(string data)
        {
            JavaScriptAction?.Invoke(this, new JavaScriptActionEventArgs(data));
        }

        /// <summary>
        /// Hands the request to the handler, which runs its script in the page and completes it
        /// with the script's result.
        /// </summary>
        public Task<string> EvaluateJavaScriptAsync(EvaluateJavaScriptAsyncRequest request)
        {
            Handler?.Invoke(nameof(IWebView.EvaluateJavaScriptAsync), request);
            return request.Task;
        }
    }
}
