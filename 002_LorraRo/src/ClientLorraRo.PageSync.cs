/*
 * Sends page-sync and message-response data to the server as JSON over HTTP POST, and hands file
 * uploads to worker objects run on the thread pool. The three POST methods share one pattern:
 * build a client whose handler depends on IsSSLIgnored, add a JSON Accept header and a PASSCODE
 * header, post the serialized list to ServerServiceURL plus a route, then deserialize the body.
 * Failures come back as status strings instead of exceptions: "-11" for a non-success status or
 * any general exception, and "-35" or "-36" for a WebException after at most one retry allowed by
 * canignoreSSL.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorraRo
{
    public partial class ClientLorraRo
    {
        /// <summary>
        /// To sync device Records to Server
        /// </summary>
        /// <returns>Returns Server Response</returns>
        public async Task<string> SyncPageToServer(List<string> _data)
        {
            // Assigned on every path that reaches the final return; the WebException branch
            // returns directly instead.
            string result;
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                // The callback accepts a server certificate only when the SSL policy reports no
                // errors; this handler is used only when IsSSLIgnored is true, where it is passed
                // to Platform.CreateRestHttpsHandler.
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
                // The client is disposed at the end of each call, so every request builds a fresh
                // client and sets its headers again.
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {

                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The passcode travels in a custom header, encrypted under
                    // AppGlobal.GetPassword each time, not in the JSON body.
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(this.GetPASSCODE(), AppGlobal.GetPassword));
                    // The whole list goes out as one JSON array in its given order, e.g.
                    // ["a","b"].
                    var _jsonSerializedContent = JsonConvert.SerializeObject(_data);
                    // The route is appended directly, so ServerServiceURL must already end with a
                    // slash.
                    var _response = await httpClient.PostAsync($"{ServerServiceURL}user/SyncPageToServer", new StringContent(_jsonSerializedContent, Encoding.UTF8, "application/json"));
                    // On success the body must itself be a JSON string literal; a plain-text body
                    // fails to deserialize and ends in the general catch as "-11".
                    if (_response.IsSuccessStatusCode)
                        result = JsonConvert.DeserializeObject<string>(await _response.Content.ReadAsStringAsync());
                    else
                        result = "-11";//Could not find Sever Side Service
                }
            }
            catch (WebException we)
            {
                // Retry once: the flag is set before the recursive call, so a WebException in the
                // retried call falls through to the else branch instead of recursing again.
                if (canignoreSSL == true && IsSSLignored == false)
                {
                    IsSSLignored = true;
                    return await SyncPageToServer(_data);
                }
                else
                {
                    // Classifies by the full exception text, inner exceptions included: any
                    // occurrence of SSL in any case gives "-35", e.g. "The SSL connection could
                    // not be established" maps to -35, while a name-resolution failure without
                    // that word maps to -36.
                    if (we.ToString().ToUpper().IndexOf("SSL") != -1)
                        return "-35";//SSL ERROR
                    else
                        return "-36";//SERVER IS OFFLINE
                }

            }
            catch (Exception)
            {
                // Any other failure, including JSON parse errors and HttpRequestException, reports
                // -11, the same code as a non-success status, so callers cannot tell these apart.
                result = "-11";//Could not find Sever Side Service
            }
            return result;
        }
        /// <summary>
        /// To get a server page for syncing it to the device
        /// </summary>
        /// <returns>Returns the page's fields, with the server status in [0]</returns>
        public async Task<List<string>> GetPageforSync(List<string> _data)
        {
            List<string> result;
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(this.GetPASSCODE(), AppGlobal.GetPassword));
                    var _jsonSerializedContent = JsonConvert.SerializeObject(_data);
                    var _response = await httpClient.PostAsync($"{ServerServiceURL}user/GetPageforSync", new StringContent(_jsonSerializedContent, Encoding.UTF8, "application/json"));
                    // Expects a JSON array of strings; the server's status sits in element 0, and
                    // each failure path mirrors that by returning a one-element list holding only
                    // the code.
                    if (_response.IsSuccessStatusCode)
                        result = JsonConvert.DeserializeObject<List<string>>(await _response.Content.ReadAsStringAsync());
                    else
                        result = new List<string> { "-11" };//Could not find Sever Side Service
                }
            }
            catch (WebException we)
            {
                // Same single retry as SyncPageToServer, re-posting the same _data.
                if (canignoreSSL == true && IsSSLignored == false)
                {
                    IsSSLignored = true;
                    return await GetPageforSync(_data);
                }
                else
                {
                    if (we.ToString().ToUpper().IndexOf("SSL") != -1)
                        return new List<string> { "-35" };//SSL ERROR
                    else
                        return new List<string> { "-36" };//SERVER IS OFFLINE
                }

            }
            catch (Exception)
            {
                result = new List<string> { "-11" };//Could not find Sever Side Service
            }
            return result;
        }
        /// <summary>
        /// Sends a message response to the Server
        /// </summary>
        /// <returns>Returns Server Response</returns>
        public async Task<string> UpdateMessageResponse(List<string> _data)
        {
            string result;
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                    var _jsonSerializedContent = JsonConvert.SerializeObject(_data);
                    // Unlike the two sync methods this posts to the server/ route rather than
                    // user/.
                    var _response = await httpClient.PostAsync($"{ServerServiceURL}server/UpdateMessageResponse", new StringContent(_jsonSerializedContent, Encoding.UTF8, "application/json"));
                    if (_response.IsSuccessStatusCode)
                        result = JsonConvert.DeserializeObject<string>(await _response.Content.ReadAsStringAsync());
                    else
                        result = "-11";//Could not find Sever Side Service
                }
            }
            catch (WebException we)
            {
                if (canignoreSSL == true && IsSSLignored == false)
                {
                    IsSSLignored = true;
                    return await UpdateMessageResponse(_data);
                }
                else
                {
                    if (we.ToString().ToUpper().IndexOf("SSL") != -1)
                        return "-35";//SSL ERROR
                    else
                        return "-36";//SERVER IS OFFLINE
                }

            }
            catch (Exception)
            {
                result = "-11";//Could not find Sever Side Service
            }
            return result;
        }
        /// <summary>
        /// Upload File To Cloud As A Byte Stream
        /// </summary>
        /// <param name="UploadableFileNameWithPath">File name With path to where it is stored on publishing device</param>
        /// <returns>Cloud Address of the Uploaded file</returns>
        public async Task<List<string>> UploadFile(int bufferSize, string UploadableFileNameWithPath, LorraRo_ServerFileCategory filetype, string userid, Action<long, long> UploadProgress, CancellationToken token)
        {
            // Copies the arguments into a worker object; result starts as an empty list and
            // fileReader as null.
            var worker = new UploadFileWorker
            {
                bufferSize = bufferSize,
                UploadableFileNameWithPath = UploadableFileNameWithPath,
                Client = this,
                filetype = filetype,
                userid = userid,
                UploadProgress = UploadProgress,
                token = token,
                result = new List<string>(),
                fileReader = null
            };
            // Task.Run moves the upload's synchronous work off the calling thread, and awaiting it
            // unwraps the inner task so the caller receives the worker's list itself.
            return await Task.Run(() => worker.UploadStreamAsync());
        }
        /// <summary>
        /// Upload File To Cloud As A Byte Stream
        /// </summary>
        /// <param name="UploadableFileNameWithPath">File name With path to where it is stored on publishing device</param>
        /// <returns>Cloud Address of the Uploaded file</returns>
        public async Task<List<string>> UploadFileOld(int bufferSize, string UploadableFileNameWithPath, LorraRo_ServerFileCategory filetype, string userid, Action<long, long> UploadProgress, CancellationToken token)
        {
            // Same hand-off as UploadFile but to LegacyUploader, whose webRequest and
            // requestStream fields also start null.
            var uploader = new LegacyUploader
            {
                bufferSize = bufferSize,
                UploadableFileNameWithPath = UploadableFileNameWithPath,
                Client = this,
                filetype = filetype,
                userid = userid,
                token = token,
                UploadProgress = UploadProgress,
                result = new List<string>(),
                webRequest = null,
                fileReader = null,
                requestStream = null
            };
            return await Task.Run(() => uploader.ExecuteAsync());
        }

        /// <summary>
        /// Six named choices with default numbering, so LorraRo is 0 and WtfisMyIP is 5.
        /// </summary>
        public enum ExternalIPAddressRetrievalServers
        {
            LorraRo,
            Amazon,
            IPInfo,
            IPify,
            iCanhazip,
            WtfisMyIP
        }

    }
}
