/*
 * Wraps four HTTP calls, one to any URL and three to the app's server. Each call builds a fresh
 * HttpClient over a platform handler and returns a fallback value instead of throwing. The shared
 * flags canignoreSSL and IsSSLignored drive a one-time retry: on a WebException, if ignoring is
 * allowed and not yet switched on, the flag is set and the same call runs again, so a second
 * failure falls through to the error result. The server calls post their list argument as a JSON
 * array with an encrypted PASSCODE header, and the string-returning calls report failures as
 * negative code strings.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Cache;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using LorraRo.Models;
using Microsoft.Maui.Storage;
using System.Collections.Generic;

namespace LorraRo
{
    public partial class ClientLorraRo
    {
        /// <summary>
        /// Downloads a URL's body as text with a 12-second timeout. It returns "-11" for a
        /// non-success status or an unexpected error, and "-35" or "-36" after a WebException that
        /// is not retried.
        /// </summary>
        public async Task<string> ReadWebResponseStringAsync(string WebFileURL, LorraRo_FileTypes filetype)
        {
            try
            {

                // The certificate callback accepts the server certificate only when there are no
                // SSL policy errors. IsSSLIgnored decides whether this handler is passed to the
                // platform factory or the factory's default is used.
                HttpClientHandler httpClientHandler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; }
                };
                using (HttpClient client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(httpClientHandler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.Timeout = new TimeSpan(0, 0, 12);

                    // Only the Accept header varies by file type: XML asks for application/xml,
                    // and TXT and every other type ask for text/plain.
                    if (filetype == LorraRo_FileTypes.XML)
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
                    else if (filetype == LorraRo_FileTypes.TXT)
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
                    else
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));


                    HttpResponseMessage response = await client.GetAsync(WebFileURL);
                    if (response.IsSuccessStatusCode)
                    {
                        string responseString = await response.Content.ReadAsStringAsync();
                        return responseString;
                    }
                }
                // Reached when the status is not a success code, such as a 404, so callers must
                // check for "-11" rather than for an empty body.
                return "-11";
            }
            catch (WebException ex)
            {
                // The retry happens at most once per client instance, because the flag set here
                // stays true and the recursive call's own failure takes the else branch.
                if (canignoreSSL == true && !IsSSLignored)
                {
                    IsSSLignored = true;
                    return await ReadWebResponseStringAsync(WebFileURL, filetype);
                }
                else
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                    return "-35";
                else
                    return "-36";

            }
            catch (Exception ex)
            {
                // Other exceptions, such as the TaskCanceledException HttpClient raises when the
                // 12-second timeout passes, return the same "-11" as a failed status.
                return "-11";
            }
        }

        /// <summary>
        /// Posts the search terms as a JSON array to news/SearchNewsItems and deserializes the
        /// reply into news items. Every failure path yields an empty list, but a body of JSON null
        /// is returned as null.
        /// </summary>
        public async Task<IList<NewsItem>> SearchNewsItems(List<string> data)
        {
            try
            {
                HttpClientHandler httpClientHandler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; }
                };

                using (HttpClient client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(httpClientHandler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // The PASSCODE header carries GetPASSCODE() encrypted with
                    // AppGlobal.GetPassword and is sent on each server call in this file.
                    client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(data);

                    HttpResponseMessage response = await client.PostAsync($"{ServerServiceURL}news/SearchNewsItems", new StringContent(json, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        string responseString = await response.Content.ReadAsStringAsync();
                        var newsitems = JsonConvert.DeserializeObject<IList<NewsItem>>(responseString);
                        return newsitems;
                    }
                }
                return new List<NewsItem>();
            }
            catch (WebException ex)
            {
                // Unlike the string-returning calls, this one makes no SSL check, so once no retry
                // is left the caller gets an empty list.
                if (canignoreSSL == true && !IsSSLignored)
                {
                    IsSSLignored = true;
                    return await SearchNewsItems(data);
                }
                else
                    return new List<NewsItem>();

            }
            catch (Exception ex)
            {
                return new List<NewsItem>();
            }
        }

        /// <summary>
        /// Posts the mail data list to server/SendMail and returns the server's reply, or "-11",
        /// "-35" or "-36" on failure.
        /// </summary>
        public async Task<string> SendMail(List<string> _data)
        {
            try
            {
                HttpClientHandler httpClientHandler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; }
                };

                using (HttpClient client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(httpClientHandler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));


                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(_data);

                    HttpResponseMessage response = await client.PostAsync($"{ServerServiceURL}server/SendMail", new StringContent(json, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        string responseString = await response.Content.ReadAsStringAsync();

                        // The body must be a JSON string literal, so a quoted "OK" comes back as
                        // OK. A bare word that is not valid JSON throws, and the general catch
                        // turns that into "-11".
                        var result = JsonConvert.DeserializeObject<string>(responseString);

                        return result;
                    }
                }
                return "-11";
            }
            catch (WebException ex)
            {
                if (canignoreSSL == true && !IsSSLignored)
                {
                    IsSSLignored = true;
                    return await SendMail(_data);
                }
                else
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                    return "-35";
                else
                    return "-36";

            }
            catch (Exception ex)
            {
                return "-11";
            }
        }

        /// <summary>
        /// Posts the OTP request data to User/SendOTP and returns the reply as text, with the same
        /// failure codes as SendMail.
        /// </summary>
        public async Task<string> SendVerificationOTP(List<string> _Data)
        {
            try
            {
                HttpClientHandler httpClientHandler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; }
                };

                using (HttpClient client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(httpClientHandler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));


                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(_Data);

                    HttpResponseMessage response = await client.PostAsync($"{ServerServiceURL}User/SendOTP", new StringContent(json, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        string responseString = await response.Content.ReadAsStringAsync();

                        // Untyped deserialization accepts any JSON value, so a body of 4821
                        // becomes "4821". A body of null deserializes to null, which makes
                        // ToString throw, and the general catch then returns "-11".
                        var result = JsonConvert.DeserializeObject(responseString).ToString();

                        return result;
                    }
                }
                return "-11";
            }
            catch (WebException ex)
            {
                if (canignoreSSL == true && !IsSSLignored)
                {
                    IsSSLignored = true;
                    return await SendVerificationOTP(_Data);
                }
                else
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                    return "-35";
                else
                    return "-36";

            }
            catch (Exception ex)
            {
                // Any non-web failure, including a reply that cannot be parsed, ends here with the
                // same code as a non-success status.
                return "-11";
            }
        }


    }
}
