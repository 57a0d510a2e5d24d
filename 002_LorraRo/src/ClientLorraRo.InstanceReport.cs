/*
 * Posts a list of strings as JSON to one of two server routes and returns the list of strings the
 * server sends back, or a short list whose first entry is a negative code on failure. Both methods
 * take the same path: build a fresh client, set a JSON Accept header and an encrypted PASSCODE
 * header, POST to ServerServiceURL plus a route, and deserialize the body. They share the class's
 * SSL flags: on a WebException, when canignoreSSL is true and IsSSLignored is false, they set
 * IsSSLignored and call themselves once more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace LorraRo
{
    public partial class ClientLorraRo
    {

        /// <summary>
        /// Returns the server's list on a success status, ["-11"] on any other status, ["-35"] or
        /// ["-36"] after a WebException that is not retried, and ["-11", exception text] for any
        /// other exception.
        /// </summary>
        public async Task<List<string>> AppComSecuredAsync(List<string> _Data)
        {
            List<string> data;
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    // This callback accepts a certificate only when the policy check reports no
                    // errors, and it takes effect only when this handler is passed in below.
                    handler.ServerCertificateCustomValidationCallback =
                        (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, SslPolicyErrors errors) => { return errors == SslPolicyErrors.None; };


                    // When IsSSLIgnored is true, the platform handler wraps the custom handler
                    // above; otherwise the platform's default handler is used.
                    using (var Client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                    {
                        Client.DefaultRequestHeaders.Accept.Clear();
                        Client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                        // The client is created anew for each call, so the PASSCODE header is
                        // added exactly once per request and headers never pile up.
                        Client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                        string jsonContent = JsonConvert.SerializeObject(_Data);
                        byte[] ba = System.Text.Encoding.ASCII.GetBytes(jsonContent);

                        using (HttpResponseMessage response = await Client.PostAsync(
                            String.Concat(ServerServiceURL, "control/AppComSecured"), new StringContent(jsonContent, Encoding.UTF8, "application/json")))
                        {

                            if (response.IsSuccessStatusCode)
                            {
                                // Json.NET returns null here if the body is the JSON literal null,
                                // so callers may receive null instead of a list.
                                data = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());
                            }
                            else
                            {
                                data = new List<string> { "-11" };
                            }
                        }
                    }

                }
            }
            catch (WebException webException)
            {
                WebException exceptionWeb = webException;

                // The retry stops after one extra attempt, because IsSSLignored is now true and a
                // second WebException falls through to the else branch.
                if (canignoreSSL == true && IsSSLignored == false)
                {
                    IsSSLignored = true;

                    data = await AppComSecuredAsync(_Data);
                }
                else
                {
                    data = new List<string>();

                    // The check ignores case. For example, exception text containing "The SSL
                    // connection could not be established" gives ["-35"], and any other text gives
                    // ["-36"].
                    if ((exceptionWeb.ToString().ToUpper().IndexOf("SSL") != -1))
                        data.Add("-35");
                    else
                        data.Add("-36");
                }


            }
            catch (Exception ex)
            {
                // The full exception text is returned as the second entry, so callers can tell
                // this case apart from the single-entry ["-11"] returned for a failing status.
                data = new List<string> { "-11", ex.ToString() };
            }

            return data;
        }

        /// <summary>
        /// Works like AppComSecuredAsync, but posts to the ads route and adds detail when the
        /// status is not a success.
        /// </summary>
        public async Task<List<string>> GetGoogleAdsIDsAsync(List<string> _data)
        {
            List<string> data;
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    handler.ServerCertificateCustomValidationCallback =
                        (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, SslPolicyErrors errors) => { return errors == SslPolicyErrors.None; };


                    using (var Client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                    {

                        Client.DefaultRequestHeaders.Accept.Clear();
                        Client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                        Client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                        string jsonContent = JsonConvert.SerializeObject(_data);


                        using (HttpResponseMessage response = await Client.PostAsync(
                        String.Concat(ServerServiceURL, "ads/GetAdMobDataAsync"), new StringContent(jsonContent, Encoding.UTF8, "application/json")))
                        {

                            if (response.IsSuccessStatusCode)
                            {
                                data = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());
                            }
                            else
                            {
                                // For a 404 response, the second entry reads "HttpClient Return
                                // Code :NotFound<br/>" followed by the content object's
                                // ToString(), not the response body.
                                data = new List<string> { "-11" , "HttpClient Return Code :" + response.StatusCode.ToString() + "<br/>" + response.Content?.ToString() };
                            }
                        }
                    }

                }
            }
            catch (WebException webException)
            {
                WebException exceptionWeb = webException;

                // This uses the same single-retry rule as AppComSecuredAsync and the same flags,
                // so a retry here also changes IsSSLignored for later calls of either method.
                if (canignoreSSL == true && IsSSLignored == false)
                {
                    IsSSLignored = true;

                    data = await GetGoogleAdsIDsAsync(_data);
                }
                else
                {
                    data = new List<string>();

                    if ((exceptionWeb.ToString().ToUpper().IndexOf("SSL") != -1))
                        data.Add("-35");
                    else
                        data.Add("-36");
                }


            }
            catch (Exception ex)
            {
                data = new List<string> { "-11", ex.ToString() };
            }

            return data;
        }

}

}
