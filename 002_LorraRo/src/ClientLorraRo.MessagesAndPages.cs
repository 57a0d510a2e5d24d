/*
 * Fetches data from a remote service: a server file as raw bytes, the latest news items, a message
 * list and a map of modified pages. Every method builds its own HttpClient through
 * Platform.CreateRestHttpsHandler, passing in a handler with a certificate callback only when
 * IsSSLIgnored is set. The three POST methods send the caller's string list as a JSON array with
 * an encrypted PASSCODE header, while the file download is a plain GET. Each method catches
 * WebException and, when canignoreSSL allows it and IsSSLignored is still false, sets IsSSLignored
 * and calls itself once more with the same arguments. Failures come back as null, or as "-11",
 * "-35" or "-36" codes, so callers must check for these before using the data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Maui.Controls.Xaml;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http.Headers;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using LorraRo.Models;


namespace LorraRo
{
    public partial class ClientLorraRo
    {
        /// <summary>
        /// Returns the file bytes only when the server answers exactly 200 OK; any other status,
        /// such as 204 or 404, gives null, as does any exception left after the one-time retry.
        /// </summary>
        public async Task<byte[]> GetImageFromServerAsync(string filename)
        {
            byte[] result;
            try
            {
                var handler = new HttpClientHandler();
                // The callback accepts a server certificate only when SslPolicyErrors reports no
                // problem at all; each method in this class sets up the same callback.
                handler.ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, System.Net.Security.SslPolicyErrors errors) =>
                {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };
                // IsSSLIgnored picks the handler: when it is set, the handler carrying the
                // callback above is passed to the platform; otherwise the platform default is
                // used.
                var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler());
                // The filename goes into the query string as given, so for "a.png" the URL is
                // ServerServiceURL followed by "server/GetServerFileStreamAsync?filename=a.png";
                // ServerServiceURL needs to end with its own separator.
                var urifilename = string.Concat(ServerServiceURL, "server/GetServerFileStreamAsync?filename=", filename);
                using (var response = await httpClient.GetAsync(urifilename))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        result = await response.Content.ReadAsByteArrayAsync();
                    }
                    else
                    {
                        result = null;
                    }
                };

                return result;
            }
            catch (WebException)
            {
                // Setting IsSSLignored before the recursive call means a second WebException finds
                // the flag set and returns null, so one call retries at most once.
                if (canignoreSSL && !IsSSLignored)
                {
                    IsSSLignored = true;
                    return await GetImageFromServerAsync(filename);
                }
                else
                    return null;

            }
            catch (Exception ex)
            {
                // Any other failure, such as a timeout, is reported as null, the same result as a
                // non-200 answer.
                return null;
            }
        }

        /// <summary>
        /// Posts the caller's strings and deserializes the body as a list of NewsItem; null means
        /// either a non-2xx status or a caught failure, so callers cannot tell the two apart.
        /// </summary>
        public async Task<IList<NewsItem>> GetLatestNewsItems(List<string> data)
        {
            try
            {
                var handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, System.Net.Security.SslPolicyErrors errors) =>
                {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The header value is rebuilt for each request by encrypting GetPASSCODE()
                    // with AppGlobal.GetPassword; because the client is new each time, default
                    // headers do not pile up across calls.
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                    // The list is sent as a JSON array, e.g. ["a","b"] for a two-item list; a null
                    // list is sent as the text null.
                    var json = JsonConvert.SerializeObject(data);
                    var url = string.Concat(ServerServiceURL, "news/GetLatestNewsItems");
                    var response = await httpClient.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                    // IsSuccessStatusCode accepts any 200–299 status, unlike the exact OK check in
                    // GetImageFromServerAsync.
                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<IList<NewsItem>>(responseContent);
                    }
                    else
                    {

                        return null;
                    }
                };
            }
            catch (WebException)
            {
                // The same single retry as in GetImageFromServerAsync, ending with null once
                // IsSSLignored is already set or canignoreSSL is off.
                if (canignoreSSL && !IsSSLignored)
                {
                    IsSSLignored = true;
                    return await GetLatestNewsItems(data);
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the server's string list on success; on failure the first element is one of the
        /// error codes below, so callers should check element 0 first.
        /// </summary>
        public async Task<List<string>> GetMessage(List<string> _data)
        {
            try
            {
                var handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, System.Net.Security.SslPolicyErrors errors) =>
                {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                    var json = JsonConvert.SerializeObject(_data);
                    var url = string.Concat(ServerServiceURL, "server/GetMessage");
                    var response = await httpClient.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<List<string>>(responseContent);
                    }
                    else
                    {
                        // A non-2xx status yields two entries: "-11" and a text joining the status
                        // name, an HTML line break and the content's ToString, e.g. "HttpClient
                        // Return Code :NotFound<br/>" followed by that text.
                        return new List<string> { "-11", string.Concat("HttpClient Return Code :", response.StatusCode.ToString(), "<br/>", response.Content == null ? "" : response.Content.ToString()) };
                    }
                };
            }
            catch (WebException ex)
            {
                // Once the single retry has been used or is not allowed, the exception text
                // decides which code is returned.
                if (canignoreSSL && !IsSSLignored)
                {
                    IsSSLignored = true;
                    return await GetMessage(_data);
                }
                else
                {
                    var result = new List<string>();
                    // Upper-casing makes the test case-insensitive, so "ssl" anywhere in ToString,
                    // including inner exception text, gives "-35" and anything else gives "-36";
                    // the list holds only that code.
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                        result.Add("-35");
                    else
                        result.Add("-36");
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions keep the full ToString text, stack trace included, as the
                // second entry after "-11".
                return new List<string> { "-11", ex.ToString() };
            }
        }
        /// <summary>
        /// Returns the server's dictionary on success; failures come back as a dictionary with only
        /// a "RESULT" entry holding an error code.
        /// </summary>
        public async Task<Dictionary<string, string>> GetModifiedPagesList(List<string> _data)
        {
            try
            {
                var handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, System.Net.Security.SslPolicyErrors errors) =>
                {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                    var json = JsonConvert.SerializeObject(_data);
                    var url = string.Concat(ServerServiceURL, "user/GetModifiedPagesList");
                    var response = await httpClient.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<Dictionary<string, string>>(responseContent);
                    }
                    else
                    {
                        // Unlike GetMessage, no status text is kept here, and every non-2xx answer
                        // maps to "RESULT" = "-11".
                        return new Dictionary<string, string> { { "RESULT", "-11" } };
                    }
                };
            }
            catch (WebException ex)
            {
                if (canignoreSSL && !IsSSLignored)
                {
                    IsSSLignored = true;
                    return await GetModifiedPagesList(_data);
                }
                else
                {
                    var result = new Dictionary<string, string> { };
                    // The same case-insensitive "SSL" test as in GetMessage, which stores "-35" or
                    // "-36" under "RESULT".
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                        result.Add("RESULT", "-35");
                    else
                        result.Add("RESULT", "-36");
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Also "-11", so a caller sees the same value for a non-2xx status and for an
                // unexpected exception.
                return new Dictionary<string, string> { { "RESULT", "-11" } };
            }
        }
    }
}
