using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LorraRo
{
    /// <summary>
    /// The HTTP plumbing every request of LorraRo goes through. The one setting LORRARO_SERVICE_URL
    /// (e.g. http://127.0.0.1:5080) is read here and nowhere else: when set, a service server URL
    /// (any ServiceServers host) https://HOST/PATH becomes {base}/PATH and any other absolute URL
    /// scheme://HOST/PATH?QUERY becomes {base}/ext/HOST/PATH?QUERY. Unset, URLs stay as they are.
    /// </summary>
    internal static class Platform
    {
        /// <summary>The base address from LORRARO_SERVICE_URL without a trailing '/', or null when unset.</summary>
        internal static string ServiceBase => Environment.GetEnvironmentVariable("LORRARO_SERVICE_URL") is string s && s.Trim() != "" ? s.Trim().TrimEnd('/') : null;

        /// <summary>The address a URL of the code is called at (see the class summary).</summary>
        internal static string RestUrl(string url)
        {
            string serviceBase = ServiceBase;
            if (serviceBase == null || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !uri.Scheme.StartsWith("http")
                || uri.Authority == new Uri(serviceBase).Authority) return url;
            bool serviceServer = Enum.GetNames(typeof(ServiceServers)).Any(n => n.Replace("_", ".").Equals(uri.Host, StringComparison.OrdinalIgnoreCase));
            return serviceBase + (serviceServer ? "" : "/ext/" + uri.Authority) + uri.PathAndQuery;
        }

        /// <summary>
        /// The handler the REST calls use: the given one (a plain HttpClientHandler when none is
        /// given), with the URL of each request passed through RestUrl.
        /// </summary>
        internal static HttpMessageHandler CreateRestHttpsHandler(HttpMessageHandler inner = null)
        {
            inner ??= new HttpClientHandler();
            return ServiceBase == null ? inner : new RestUrlHandler(inner);
        }

        sealed class RestUrlHandler : DelegatingHandler
        {
            internal RestUrlHandler(HttpMessageHandler inner) : base(inner) { }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token) => base.SendAsync(Route(request), token);

            protected override HttpResponseMessage Send(HttpRequestMessage request, CancellationToken token) => base.Send(Route(request), token);

            static HttpRequestMessage Route(HttpRequestMessage request)
            {
                request.RequestUri = new Uri(RestUrl(request.RequestUri.AbsoluteUri));
                return request;
            }
        }
    }
}
