/*
 * Client-side REST calls for news search, a server ping, a test post, ad-click reporting and user
 * login, each creating its own HttpClient and disposing it when the call ends. All of them except
 * the ping and the test post add a PASSCODE header holding GetPASSCODE() encrypted with
 * AppGlobal.GetPassword. Request bodies are JSON-serialized with Newtonsoft and responses are
 * deserialized into each method's return type. Failures come back as return values instead of
 * exceptions: empty lists, false, or string codes such as "-11", "-35" and "-36". On a
 * WebException the four posting methods may set the shared IsSSLignored flag and call themselves
 * again with the same input.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System.Collections;
using Microsoft.Maui.Controls.Internals;
using Newtonsoft.Json;

using System.Net.Http;
using System.Net.Http.Headers;

namespace LorraRo
{
    public partial class ClientLorraRo
    {
        /// <summary>
        /// Posts data as a JSON array to news/NewsItemsBroadSearch and returns the deserialized
        /// items. A non-success status and every caught exception both yield an empty list, so
        /// callers cannot tell a failed request from a search with no matches. A body of JSON null
        /// would deserialize to null rather than to an empty list.
        /// </summary>
        public async Task<IList<LorraRo.Models.NewsItem>> NewsItemsBroadSearch(List<string> data)
        {
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                // The callback accepts a server certificate only when no SSL policy errors are
                // reported.
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; };
                // The custom handler is passed to Platform.CreateRestHttpsHandler only when
                // IsSSLIgnored is set; otherwise the parameterless overload supplies the handler.
                // The using block disposes the client after each call.
                using (var client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The header value is recomputed on every request from GetPASSCODE() and
                    // AppGlobal.GetPassword.
                    client.DefaultRequestHeaders.Add("PASSCODE", LorraRo.TextEncryption.Encrypt(this.GetPASSCODE(), LorraRo.AppGlobal.GetPassword));
                    string @serializedRequest = JsonConvert.SerializeObject(data);
                    // The endpoint is formed by combining ServerServiceURL with the relative path
                    // "news/NewsItemsBroadSearch".
                    HttpResponseMessage response = await client.PostAsync(System.IO.Path.Combine(this.ServerServiceURL, "news/" + "NewsItemsBroadSearch"),
                        new StringContent(@serializedRequest, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<IList<LorraRo.Models.NewsItem>>(await response.Content.ReadAsStringAsync());

                    }
                    else
                    {
                        return new List<LorraRo.Models.NewsItem>();
                    }

                }
            }
            catch (WebException ex)
            {
                // Retries only when canignoreSSL allows it and IsSSLignored is still false.
                // Setting the flag first means that a second WebException in the nested call
                // reaches the else branch, so this path recurses at most once while the flag stays
                // set.
                if (this.canignoreSSL && this.IsSSLignored == false)
                {
                    this.IsSSLignored = true;
                    return await this.NewsItemsBroadSearch(data);
                }
                else
                {
                    return new List<LorraRo.Models.NewsItem>();
                }
            }
            catch (Exception ex)
            {
                return new List<LorraRo.Models.NewsItem>();
            }

        }

        /// <summary>
        /// Sends a GET to URL, or to server/ping under ServerServiceURL when URL is null or empty.
        /// Returns true only for a success status whose body is exactly "1". Every error and
        /// timeout is turned into false, and this method never retries.
        /// </summary>
        public async Task<bool> IsAlive(int timeoutInSeconds = 5, string URL = null)
        {
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; };
                using (var client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    // When the timeout elapses, the client throws and the general catch below
                    // returns false. With the default of 5, a server that answers after 6 seconds
                    // counts as not alive.
                    client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
                    HttpResponseMessage response = await client.GetAsync(string.IsNullOrEmpty(URL) ? System.IO.Path.Combine(this.ServerServiceURL, "server/" + "ping") : URL);
                    if (response.IsSuccessStatusCode)
                    {
                        // The comparison is exact: a body of "1" gives true, while "1\n" or
                        // "\"1\"" gives false.
                        return (await response.Content.ReadAsStringAsync())!="1"?false:true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (WebException ex)
            {
                return false;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Posts _Data to server/PostTestAsync and returns the JSON string the server sends back.
        /// It returns "-11" for a non-success status, "-35" or "-36" for a WebException that is not
        /// retried, and the full exception text for any other exception.
        /// </summary>
        public async Task<string> PostTestAsync(string _Data)
        {
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; };
                using (var client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Serializing a plain string produces a quoted JSON string; for example, abc
                    // is sent as "abc".
                    string @serializedRequest = JsonConvert.SerializeObject(_Data);
                    HttpResponseMessage response = await client.PostAsync(System.IO.Path.Combine(this.ServerServiceURL, "server/" + "PostTestAsync"),
                        new StringContent(@serializedRequest, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        // The response body must itself be a JSON string literal, or
                        // deserialization throws and the method returns the exception text.
                        return JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());

                    }
                    else
                    {
                        return "-11"; //server error
                    }

                }
            }
            catch (WebException ex)
            {
                WebException webex = ex as WebException;
                if (this.canignoreSSL && this.IsSSLignored == false)
                {
                    this.IsSSLignored = true;
                    return await this.PostTestAsync(_Data);
                }
                else
                {
                    // The decision rests on a case-insensitive search of the exception text: any
                    // occurrence of "SSL", including in inner exception messages, maps to "-35",
                    // and everything else maps to "-36".
                    if (webex.ToString().ToUpper().IndexOf("SSL")!=-1)
                        return "-35";
                    else
                        return "-36";
                    
                }
            }
            catch(Exception ex)
            {
                // Unlike the other methods, this one returns the exception's text instead of a
                // numeric code.
                return ex.ToString();
            }
                
        }

        /// <summary>
        /// Reports an ad click by posting _data to ads/LorraRoAdClicked with the PASSCODE header,
        /// and returns the server's JSON string. It uses the same "-11", "-35" and "-36" codes and
        /// the same single retry as PostTestAsync.
        /// </summary>
        public async Task<string> LorraRoAdClicked(List<string> _data)
        {
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; };
                using (var client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("PASSCODE", LorraRo.TextEncryption.Encrypt(this.GetPASSCODE(), LorraRo.AppGlobal.GetPassword));
                    string @serializedRequest = JsonConvert.SerializeObject(_data);
                    HttpResponseMessage response = await client.PostAsync(System.IO.Path.Combine(this.ServerServiceURL, "ads/" + "LorraRoAdClicked"),
                        new StringContent(@serializedRequest, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync()); 

                    }
                    else
                    {
                        return "-11"; //server error
                    }

                }
            }
            catch (WebException ex)
            {
                WebException webex = ex as WebException;
                if (this.canignoreSSL && this.IsSSLignored == false)
                {
                    this.IsSSLignored = true;
                    return await this.LorraRoAdClicked(_data);
                }
                else
                {
                    if (webex.ToString().ToUpper().IndexOf("SSL") != -1)
                        return "-35";
                    else
                        return "-36";

                }
            }
            catch (Exception ex)
            {
                // A non-WebException returns "-11", the same value as a non-success status, so the
                // two cases cannot be told apart here.
                return "-11";
            }

        }

        /// <summary>
        /// Posts the login fields in _Data to User/UserLogin and returns the server's list of
        /// strings. Every failure returns a one-element list holding a code, so callers check the
        /// first entry for "-11", "-35" or "-36".
        /// </summary>
        public async Task<List<string>> LorraRoUserLogin(List<string> _Data)
        {
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; };
                using (var client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("PASSCODE", LorraRo.TextEncryption.Encrypt(this.GetPASSCODE(), LorraRo.AppGlobal.GetPassword));
                    string @serializedRequest = JsonConvert.SerializeObject(_Data);
                    HttpResponseMessage response = await client.PostAsync(System.IO.Path.Combine(this.ServerServiceURL, "User/" + "UserLogin"),
                        new StringContent(@serializedRequest, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());

                    }
                    else
                    {
                        return new List<string>() { "-11" }; //server error
                    }

                }
            }
            catch (WebException ex)
            {
                WebException webex = ex as WebException;
                if (this.canignoreSSL && this.IsSSLignored == false)
                {
                    this.IsSSLignored = true;
                    return await this.LorraRoUserLogin(_Data);
                }
                else
                {
                    // The code is wrapped in a list so the failure result keeps the same shape as
                    // a successful login response.
                    List<string> x = new List<string>();
                    if (webex.ToString().ToUpper().IndexOf("SSL") != -1)
                        x.Add("-35");
                    else
                        x.Add("-36");
                    return x;
                    
                }
            }
            catch (Exception ex)
            {
                return new List<string>() { "-11" };
            }

        }
    }
}
