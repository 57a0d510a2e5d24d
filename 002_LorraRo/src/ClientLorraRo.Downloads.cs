/*
 * Client-side HTTP calls to the service at ServerServiceURL and to arbitrary URLs: posting
 * registration data, asking the server to delete a file, streaming server files or URLs to local
 * disk, fetching image bytes, and reading news links as a table. Each method builds its own
 * HttpClient and picks its handler by the IsSSLIgnored flag, and most attach a PASSCODE header
 * built from GetPASSCODE and AppGlobal.GetPassword. Failures come back as values rather than
 * exceptions: negative numeric codes as strings or ints, empty byte arrays or empty tables. The
 * canignoreSSL and IsSSLignored flags are shared state; after a WebException three methods retry
 * themselves once, and GetNewsLinks hands off to GetActiveNewsLinks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using System.Net.Mail;

using Microsoft.Maui.Controls.PlatformConfiguration;
using System.Security.Cryptography;
using Microsoft.Maui.Storage;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Runtime;
using System.Net.Mime;
using Microsoft.Win32.SafeHandles;

namespace LorraRo
{
    public partial class ClientLorraRo
    {
        /// <summary>
        /// Posts the list as a JSON array to user/NewRegistration and returns the server's JSON
        /// array of strings. On failure it returns a one-element list holding a code: "-11" for a
        /// non-success status or any unexpected exception, and "-35" or "-36" after a WebException
        /// that is not retried.
        /// </summary>
        public async Task<List<string>> CreateAccount(List<string> _data)
        {

            try
            {
                var handler = new HttpClientHandler();
                // The callback accepts a server certificate only when the platform reports no
                // policy errors. This handler is used only when IsSSLIgnored is set; otherwise the
                // platform's default handler is created.
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The header value is GetPASSCODE() passed through TextEncryption.Encrypt with
                    // AppGlobal.GetPassword as the second argument, and it is computed afresh for
                    // every request.
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", LorraRo.TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(_data);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    var uri = Path.Combine(ServerServiceURL, "user/NewRegistration");// Make the request and wait for the response
                    var data = await httpClient.PostAsync(uri, content);
                    // IsSuccessStatusCode accepts any 2xx status, so a 201 body is deserialized
                    // too. A body that is not a JSON array of strings makes the deserializer
                    // throw, which ends in the general catch as "-11".
                    if (data.IsSuccessStatusCode)
                    {
                        // Read and return the content of the response
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(await data.Content.ReadAsStringAsync());
                    }
                    else
                    {
                        return new List<string>() { "-11" };
                    }
                }//end http
            }//end try
            catch (WebException ex)
            {
                // The retry runs only while canignoreSSL is true and IsSSLignored is still false.
                // Because IsSSLignored is set before the nested call, that call cannot take this
                // branch again, so the recursion stops after one extra attempt.
                if ((canignoreSSL == true) && (IsSSLignored == false))
                {
                    IsSSLignored = true;
                    return await CreateAccount(_data);
                }
                else
                {
                    List<string> errors = new List<string>();
                    // The error is classified by text: the exception's full string is upper-cased
                    // and searched for "SSL". A match gives "-35" and anything else gives "-36".
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                    {
                        errors.Add("-35");
                    }
                    else
                    {
                        errors.Add("-36");
                    }
                    return errors;
                }
            }
            catch (Exception ex)
            {
                return new List<string>() { "-11" };
            }
        }//end method

        /// <summary>
        /// Asks the server to delete a file by sending a GET with the name in the ServerfileName
        /// query parameter. It returns the response body read as a JSON string, or "-11", "-35" or
        /// "-36" under the same rules as CreateAccount.
        /// </summary>
        public async Task<string> DeleteServerFileAsync(string serverfilename)
        {

            try
            {
                var handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", LorraRo.TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));

                    // UrlEncode makes the name fit inside the query, so "a b.txt" is sent as
                    // "a+b.txt". The route is appended by plain concatenation, so ServerServiceURL
                    // has to end with a slash for the path to come out right.
                    string url = ServerServiceURL + "server/DeleteServerFileAsync?ServerfileName=" + System.Net.WebUtility.UrlEncode(serverfilename); // your url
                    using (var data = await httpClient.GetAsync(url))
                    {
                        // Unlike CreateAccount, only status 200 counts as success here, so any
                        // other 2xx status such as 204 returns "-11".
                        if (data.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            // Read and return the content of the response
                            return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(await data.Content.ReadAsStringAsync());
                        }
                        else
                        {
                            return "-11";
                        }
                    }
                }//end http
            }//end try
            catch (WebException ex)
            {
                if ((canignoreSSL == true) && (IsSSLignored == false))
                {
                    IsSSLignored = true;
                    return await DeleteServerFileAsync(serverfilename);
                }
                else
                {
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                    {
                        return "-35";
                    }
                    else
                    {
                        return "-36";
                    }
                }
            }
            catch (Exception ex)
            {
                return "-11";
            }
        }//end method

        /// <summary>
        /// Streams a server file to disk and returns its size in bytes. It returns -1 when the
        /// server does not answer 200, -18 on FileNotFoundException and -3 on any other exception.
        /// </summary>
        public async Task<int> DownloadServerFileAsSPSHelper(string serverFileName,
       string clientDestinationPath,
       bool forcedownload,
       CancellationToken token,
       Action<long, long> DownloadProgress,
       int bufferSize = 1024 * 1024 * 500)
        {
            string clientfilename = "";
            try
            {
                // The body runs on a thread-pool thread because it blocks on .Result and .Wait().
                // Awaiting the Task.Run keeps the caller's thread free while the download runs.
                return await Task.Run<int>(async () =>
                {
                    HttpClient client;
                    int retvalue = 0;
                    // When the destination is an existing directory, the text after the last '/'
                    // of serverFileName is appended, so "docs/a.zip" into "/data" becomes
                    // "/data/a.zip". A name with no '/' gives LastIndexOf -1, and Substring(0)
                    // then keeps the whole name. Any other destination is taken as the full file
                    // path.
                    if (System.IO.Directory.Exists(clientDestinationPath))
                    {
                        int p2 = serverFileName.LastIndexOf('/');
                        clientfilename = serverFileName.Substring(p2 + 1);
                        clientDestinationPath = Path.Combine(clientDestinationPath, clientfilename);
                    }

                    var handler = new HttpClientHandler();
                    handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
                    using (client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                    {
                        // FileMode.Create creates or truncates the file before the request is
                        // sent, so a non-200 reply leaves a zero-length file behind.
                        // FileShare.Read lets other readers open the file while it is being
                        // written.
                        using var s = File.Open(clientDestinationPath, FileMode.Create, FileAccess.Write, FileShare.Read);
                        // The server file name travels URL-encoded in the CalmeRioerverFileName
                        // query parameter.
                        using (var request = new HttpRequestMessage(HttpMethod.Get, ServerServiceURL + "server/DownloadServerFileSPSAsync?CalmeRioerverFileName=" + System.Net.WebUtility.UrlEncode(serverFileName)))
                        {
                            client.DefaultRequestHeaders.Accept.Clear();
                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/zip"));
                            client.DefaultRequestHeaders.Add("PASSCODE", LorraRo.TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                            // ResponseHeadersRead lets the call return as soon as the headers
                            // arrive. CopyToAsync then streams the body into the file instead of
                            // buffering all of it in memory.
                            using (var response = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result)
                            {
                                // If Ok.
                                if (response != null)
                                {
                                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                    {
                                        using (var s2 = response.Content.ReadAsStreamAsync().Result)
                                        {
                                            s2.CopyToAsync(s).Wait();
                                            s2.Close();
                                            // The file stream is closed before its length is read,
                                            // so every written byte is flushed and counted. The
                                            // later Close on the same stream then has nothing left
                                            // to do.
                                            s.Close();
                                            // Convert.ToInt32 throws OverflowException for files
                                            // larger than int.MaxValue bytes, and that exception
                                            // lands in the general catch as -3.
                                            if (File.Exists(clientDestinationPath))
                                                retvalue = Convert.ToInt32(new FileInfo(clientDestinationPath).Length);
                                            else
                                                retvalue = -1;
                                        }

                                    }//end if 200
                                    else
                                        retvalue = -1;
                                }
                                else
                                    retvalue = -1;
                            }// end using
                            s.Close();
                        }//end using
                    }//end http

                    return retvalue;
                });
            }
            catch (FileNotFoundException ex)
            {
                return -18;
            }
            catch (Exception ex)
            {
                return -3;
            }
        }//end download async
        //////////////////////////////////////////////////////////////////


        public async Task<int> DownloadFromUrlAsync(string url,
        string clientDestinationPath,
        bool forcedownload,
        CancellationToken token,
        Action<long, long> DownloadProgress,
        int bufferSize = 1024 * 1024 * 500)
        {
            // Downloads any URL to disk with the same return codes and destination rules as
            // DownloadServerFileAsSPSHelper. The only differences are that the URL is used as
            // given and that the credential header is sent conditionally.
            string clientfilename = "";
            try
            {
                return await Task.Run<int>(async () =>
               {
                   HttpClient client;
                   int retvalue = 0;
                   int p1 = url.LastIndexOf('/');
                   // This first name keeps the leading '/', giving "/file.zip" for ".../file.zip".
                   // It is replaced by the name without the slash when the destination is a
                   // directory. A null url throws here and returns -3.
                   clientfilename = url.Substring(p1);
                   if (System.IO.Directory.Exists(clientDestinationPath))
                   {
                       int p2 = url.LastIndexOf('/');
                       clientfilename = url.Substring(p2 + 1);
                       clientDestinationPath = Path.Combine(clientDestinationPath, clientfilename);
                   }
                   var handler = new HttpClientHandler();
                   handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
                   using (client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                   {
                       using var s = File.Open(clientDestinationPath, FileMode.Create, FileAccess.Write, FileShare.Read);
                       using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                       {
                           client.DefaultRequestHeaders.Accept.Clear();
                           client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/zip"));
                           // The PASSCODE header is attached only when the URL's host equals the
                           // host of ServerServiceURL, so requests to any other host never carry
                           // it. A relative url makes new Uri throw, and that ends as -3 after the
                           // destination file has already been created.
                           if (new Uri(url).Host == new Uri(ServerServiceURL).Host)
                               client.DefaultRequestHeaders.Add("PASSCODE", LorraRo.TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                           using (var response = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result)
                           {
                               // If Ok.
                               if (response != null)
                               {
                                   if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                   {
                                       using (var s2 = response.Content.ReadAsStreamAsync().Result)
                                       {
                                           s2.CopyToAsync(s).Wait();

                                           s2.Close();
                                           s.Close();
                                           if (File.Exists(clientDestinationPath))
                                               retvalue = Convert.ToInt32(new FileInfo(clientDestinationPath).Length);
                                           else
                                               retvalue = -1;
                                       }

                                   }//end if 200
                                   else
                                       retvalue = -1;
                               }
                               else
                                   retvalue = -1;
                           }// end using
                           s.Close();
                       }//end using
                   }//end http
                   return retvalue;
               });// end task
            }
            catch (FileNotFoundException ex)
            {
                return -18;
            }
            catch (Exception ex)
            {

                return -3;
            }
        }//end download async
        ///////////////

        public async Task<byte[]> DownloadWebImageAsync(string imageUrl)
        {
            // Returns the bytes of an image from an absolute http or https URL, with a 15-second
            // timeout. It returns an empty array for a null, empty or invalid URL, for any reply
            // other than 200, and for any exception.
            var handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
            var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler());
            httpClient.Timeout = TimeSpan.FromSeconds(15);

            if (string.IsNullOrEmpty(imageUrl))
            { 
                return new byte[0];
            }

            bool isValidPath = Uri.TryCreate(imageUrl, UriKind.Absolute, out Uri? uriResult)
               && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            if (!isValidPath)
                return new byte[0];

            try
            {
                // Set accept header for image
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("image/jpeg"));
                // Send GET request
                using (HttpResponseMessage response = await httpClient.GetAsync(imageUrl))
                {
                    // Check if response is successful
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Read the content of the response as bytes
                        return await response.Content.ReadAsByteArrayAsync();
                    }
                    else
                    {
                        return new byte[0];
                    }
                }
            } //end try
            catch (WebException ex)
            {
                // This uses the same one-shot retry rule as CreateAccount: IsSSLignored is set
                // first, so the repeated call falls through to the empty array if it fails again.
                if ((canignoreSSL == true) && (IsSSLignored == false))
                {
                    IsSSLignored = true;
                    return await DownloadWebImageAsync(imageUrl);
                }
                else
                    return new byte[0];
            }
            catch (Exception ex)
            {

                return new byte[0];

            }
        }//end method


        public async Task<DataTable> GetNewsLinks(List<string> data)
        {
            try
            {
                // Posts the list as JSON to news/GetNewsLinks and deserializes the reply into a
                // DataTable with Newtonsoft, which reads a JSON array of row objects into columns
                // and rows. An empty table stands for a non-success status or an exception.
                var handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", LorraRo.TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    var uri = Path.Combine(ServerServiceURL, "news/GetNewsLinks");// Make the request and wait for the response
                    var retdata = await httpClient.PostAsync(uri, content);
                    if (retdata.IsSuccessStatusCode)
                    {
                        // Read and return the content of the response
                        return JsonConvert.DeserializeObject<DataTable>(await retdata.Content.ReadAsStringAsync());
                    }
                    else
                    {
                        return new DataTable();
                    }
                }//end http
            }//end try
            catch (WebException ex)
            {
                if ((canignoreSSL == true) && (IsSSLignored == false))
                {
                    IsSSLignored = true;
                    // When the retry is allowed, IsSSLignored is set and the same data is passed
                    // to GetActiveNewsLinks, whose table is returned in place of this method's
                    // result.
                    return await GetActiveNewsLinks(data);
                }
                else
                    return new DataTable();

            }
            catch (Exception ex)
            {
                return new DataTable();
            }
        }//end method

    }// end main class
}
