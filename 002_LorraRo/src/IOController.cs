using System;
using System.Net.Http;

namespace LorraRo
{
    /// <summary>Reads web resources synchronously, through the handler the REST calls use.</summary>
    internal class IOController
    {
        /// <summary>The body of a GET of url as text; an HTTP error status throws.</summary>
        public string GetContentsFromURL(Uri url)
        {
            using (var client = new HttpClient(Platform.CreateRestHttpsHandler()))
            {
                return client.GetStringAsync(url).GetAwaiter().GetResult();
            }
        }
    }
}
