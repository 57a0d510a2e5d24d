/*
 * Builds a full-screen page that hosts a TinyMCE rich-text editor in a web view. An inline HTML
 * document loads jQuery, TinyMCE and an init script from the app's editor data folder through file
 * URLs. It also defines JavaScript helpers that size the editor and get or set its contents.
 */
using Android;
using Android.Webkit;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using LorraRo;
using static System.Net.Mime.MediaTypeNames;

namespace MyNoteBook
{
    public class TestPage : ContentPage
    {
        public TestPage()
        {
          // Uses mixed verbatim and escaped literals, so quoting differs per segment. The
          // getcontents and setcontents helpers look up the editor by the id "editor", so that
          // textarea id must stay. Once the page has loaded and been resized, onload reports
          // 'loaded' through jsBridge.invokeAction.
          var sia= @"<!DOCTYPE html>
<html>
<head>
<title>TEST </title>
<script type='text/javascript'>function ResizeContent(diff){    var div = document.getElementsByTagName('div')[0];    var textarea = document.getElementsByTagName('textarea')[0];    var mySize = window.innerHeight;    div.style.height = (mySize - diff).toString() + 'px';    textarea.style.height = (mySize - diff).toString() + 'px';textarea.style.height = '100%';return diff;}; window.onresize = function(event) {ResizeContent(0);};window.onload = function(event) {   ResizeContent(0);jsBridge.invokeAction('loaded');};function getcontents(){var myContent = tinymce.get('editor').getContent(); return myContent;};function setcontents(page){tinymce.get('editor').setContent(page);};</script></head>

<body style=""padding:0;margin:0;height:100vh;top:0;"">
<div style=""padding:0;margin:0; height: 100vh;position: absolute;top:0;bottom: 0;left: 0;right: 0;overflow: hidden;  background-color: white;background-image: url(plugin/image.gif);background-repeat:no-repeat;background-position: 50% 50%;"">
<textarea class=""tinymce"" style=""padding:0;margin:0;height:100vh;  "" id=""editor""></textarea>

</div>

     <script  type=""text/javascript""  src=""file:///" + AppGlobal.GetAppInternalDataPath(AppPathType.Editor) + "/js/jquery.min.js\"></script>\r\n     <script  type=\"text/javascript\"  src=\"file:///" + AppGlobal.GetAppInternalDataPath(AppPathType.Editor) + "/plugin/tinymce/tinymce.min.js\"></script>\r\n " +
@"<script  type=""text/javascript""  src=""file:///" + AppGlobal.GetAppInternalDataPath(AppPathType.Editor) + @"/plugin/tinymce/init.js""></script>


</body>

</html>";
            var webView = new HybridWebView();
           
            // The script tags use absolute file paths, so they don't depend on a base URL.
            webView.Source = new HtmlWebViewSource()
            {
                Html = sia,
            };






            Content = webView ;
            // Hides the shell bar, so the web view fills the page.
            Shell.SetNavBarIsVisible(this, false);



        }

    }
}
