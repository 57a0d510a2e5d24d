/*
 * Wraps calls to a REST server at ServerServiceURL: news providers, an app store URL, app
 * background data and the client's IP address. Each method builds its own HttpClient per call.
 * When IsSSLIgnored is set, the client is built over a handler that has a certificate callback.
 * Each method then sends one GET or POST and turns the reply into a DataTable, string or string
 * list. Failures come back as empty tables, status names or string codes such as "-11", "-35" and
 * "-36" instead of exceptions. The one piece of shared state is IsSSLignored, which a WebException
 * handler sets when canignoreSSL allows it, before making a second call.
 */
using Newtonsoft.Json;
using System.Net.Http.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;

namespace LorraRo
{

    public partial class ClientLorraRo
    {

        /// <summary>
        /// Serialises the list as a JSON array and posts it to news/GetNewsProviders. A non-success
        /// status or any exception gives an empty DataTable with no columns, so an empty result and
        /// a failure look the same to callers.
        /// </summary>
        public async Task<DataTable> GetActiveNewsProviders(List<string> data)
        {
            try
            {
                DataTable dt;

                StringContent sc;

                HttpClientHandler handler = new HttpClientHandler();
                // The callback accepts a certificate only when no policy errors are reported; this
                // handler reaches CreateRestHttpsHandler only when IsSSLIgnored is true.
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };

                HttpClient client;
                if (IsSSLIgnored)
                    client = new HttpClient(Platform.CreateRestHttpsHandler(handler));
                else
                    client = new HttpClient(Platform.CreateRestHttpsHandler());

                // A new client and handler per call means no headers carry over between requests;
                // the using block disposes the client once the reply is read.
                using (client)
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // The PASSCODE header carries GetPASSCODE() encrypted with
                    // AppGlobal.GetPassword; GetAppStoreURL and GetClientIPAddressAsync send no
                    // such header.
                    client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));

                    string strjson = JsonConvert.SerializeObject(data);
                    sc = new StringContent(strjson, System.Text.Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(ServerServiceURL + "news/GetNewsProviders", sc);

                    if (response.IsSuccessStatusCode == true)
                    {

                        string content = await response.Content.ReadAsStringAsync();
                        // Newtonsoft maps a JSON array of objects to rows, taking columns from the
                        // property names.
                        dt = JsonConvert.DeserializeObject<DataTable>(content);
                    }
                    else
                        dt = new DataTable();
                }

                return dt;
            }
            catch (WebException err)
            {
                // IsSSLignored is set before the repeat call, so a second WebException there takes
                // the else branch; this gives at most one retry unless the flag is reset
                // elsewhere.
                if (canignoreSSL == true && IsSSLignored == false)
                {
                    IsSSLignored = true;
                    return await GetActiveNewsProviders(data);
                }
                else
                {
                    return new DataTable();
                }
            }
            catch (Exception ex)
            {
                return new DataTable();

            }
        }
        /// <summary>
        /// Returns the raw body text without JSON decoding, the status name on a non-success reply,
        /// or a string code when an exception is caught.
        /// </summary>
        public async Task<string> GetAppStoreURL(string ProductID)
        {
            try
            {
                string rst;


                HttpClientHandler handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };

                HttpClient client;
                if (IsSSLIgnored)
                    client = new HttpClient(Platform.CreateRestHttpsHandler(handler));
                else
                    client = new HttpClient(Platform.CreateRestHttpsHandler());

                using (client)
                {
                    client.DefaultRequestHeaders.Accept.Clear();

                    // ProductID is appended without URL encoding, so it must be a plain
                    // identifier; characters such as '&' or '#' would change the query.
                    HttpResponseMessage response = await client.GetAsync(ServerServiceURL + "control/GetAppStoreURL?data=" + ProductID);

                    if (response.IsSuccessStatusCode == true)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        rst = content;
                    }
                    else
                        rst = response.StatusCode.ToString();
                }

                return rst;
            }
            catch (WebException err)
            {
                WebException ex = err;

                if (canignoreSSL == true && IsSSLignored == false)
                {
                    IsSSLignored = true;
                    return await GetAppStoreURL(ProductID);
                }
                else
                {
                    // ToString() includes inner exceptions, so any "ssl" text in any case there
                    // gives "-35"; anything else gives "-36".
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                        return "-35";
                    else
                        return "-36";
                }
            }
            catch (Exception ex)
            {
                // Any other exception gives "-11", and its details are dropped.
                return "-11";

            }
        }
        /// <summary>
        /// On success, returns the server's JSON string list unchanged. Failures return a list
        /// whose first element is a code: "-11" comes with a second element of detail text, while
        /// "-35" and "-36" stand alone.
        /// </summary>
        public async Task<List<string>> GetControlAppBackGround(string ProductID)
        {
            try
            {
                List<string> _Data;

                HttpClientHandler handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };

                HttpClient client;
                if (IsSSLIgnored)
                    client = new HttpClient(Platform.CreateRestHttpsHandler(handler));
                else
                    client = new HttpClient(Platform.CreateRestHttpsHandler());

                using (client)
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));

                    string _url = String.Concat(ServerServiceURL, "control/GetAppBackGround?DATA=", ProductID);
                    HttpResponseMessage response = await client.GetAsync(_url);
                    // Only this method disposes the response message explicitly.
                    using (response)
                    {
                        // Only exactly 200 counts as success here, so a 204 takes the error
                        // branch, unlike the IsSuccessStatusCode checks in the other methods.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {

                            string content = await response.Content.ReadAsStringAsync();
                            _Data = JsonConvert.DeserializeObject<List<string>>(content);
                        }
                        else
                            _Data = new List<string>() { "-11", "HttpClient Return Code :" + response.StatusCode.ToString() + "<br/>" + (response.Content != null ? response.Content.ToString() : string.Empty) };
                    }
                }

                return _Data;
            }
            catch (WebException err)
            {
                WebException ex = err;

                if (canignoreSSL == true && IsSSLignored == false)
                {
                    IsSSLignored = true;
                    // The follow-up call goes to GetAppBackGroundImageServerFilenames with the
                    // same ProductID, and its result is returned directly.
                    return await GetAppBackGroundImageServerFilenames(ProductID);
                }
                else
                {
                    List<string> rst = new List<string>();
                    // Same SSL text test as in GetAppStoreURL, but the code is wrapped in a
                    // one-element list.
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                        rst.Add("-35");
                    else
                        rst.Add("-36");
                    return rst;
                }
            }
            catch (Exception ex)
            {
                // The second element holds the full exception text, stack trace included.
                return new List<string>() { "-11", ex.ToString() };

            }
        }
        /// <summary>
        /// Asks server/GetClientIPAddress for the caller's address as the server sees it; this
        /// request sends neither an Accept type nor a PASSCODE header.
        /// </summary>
        public async Task<string> GetClientIPAddressAsync()
        {
            try
            {
                string rst;


                HttpClientHandler handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };

                HttpClient client;
                if (IsSSLIgnored)
                    client = new HttpClient(Platform.CreateRestHttpsHandler(handler));
                else
                    client = new HttpClient(Platform.CreateRestHttpsHandler());

                using (client)
                {
                    client.DefaultRequestHeaders.Accept.Clear();

                    HttpResponseMessage response = await client.GetAsync(ServerServiceURL + "server/GetClientIPAddress");

                    if (response.IsSuccessStatusCode == true)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        // The body is decoded as a JSON string, so a quoted body such as "abc"
                        // becomes abc without the quotes.
                        rst = JsonConvert.DeserializeObject<string>(content);
                    }
                    else
                        rst = response.StatusCode.ToString();
                }

                return rst;
            }
            catch (WebException err)
            {
                WebException ex = err;

                if (canignoreSSL == true && IsSSLignored == false)
                {
                    IsSSLignored = true;
                    return await GetClientIPAddressAsync();
                }
                else
                {
                    // Same split as GetAppStoreURL: "-35" if the exception text mentions SSL,
                    // otherwise "-36".
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                        return "-35";
                    else
                        return "-36";
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including a body that is not a JSON string, returns "-11".
                return "-11";

            }
        }

    }
}
