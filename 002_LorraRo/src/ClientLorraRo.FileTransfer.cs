/*
 * Uploads a local file to the service server as a streamed POST, and downloads a server file to a
 * local path, reporting progress through optional caller callbacks. Both upload methods send the
 * file name in a FILENAME header. They return the server's JSON string list, or a list that starts
 * with an error code. On a WebException, when canignoreSSL is true and IsSSLignored is false, they
 * set IsSSLignored and call themselves again; the repeat call then takes the error branch. The
 * download method returns an int status instead.
 */
using System.Net;
using System.Net.Mail;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;

namespace LorraRo
{
    public partial class ClientLorraRo
    {
        /// <summary>
        /// Streams the file through HttpWebRequest in bufferSize chunks. After each write it calls
        /// UploadProgress with the bytes sent so far and the file length.
        /// </summary>
        public async Task<List<string>> UploadFileToServiceServerAsyncOLD(string UploadableFileNameWithPath, LorraRo_ServerFileCategory filetype, string userid, System.Threading.CancellationToken token, Int32 bufferSize = 15360, Action<long, long> UploadProgress = null)
        {
            FileStream fileReader = null;
            List<string> result = new List<string>();

            try
            {
                byte[] buffer = new byte[bufferSize];

                var UploadableFileName = "";
                // Keeps the text after the last backslash, else after the last slash, else the
                // whole path. "C:\data\a.jpg" gives "a.jpg" and "/sd/b.png" gives "b.png". A
                // backslash wins when both occur, so "x/y\z" gives "z".
                if (UploadableFileNameWithPath.LastIndexOf(@"\") != -1)
                {
                    UploadableFileName = UploadableFileNameWithPath.Substring(UploadableFileNameWithPath.LastIndexOf(@"\") + 1);
                }
                else if (UploadableFileNameWithPath.LastIndexOf("/") != -1)
                {
                    UploadableFileName = UploadableFileNameWithPath.Substring(UploadableFileNameWithPath.LastIndexOf("/") + 1);
                }
                else
                {
                    UploadableFileName = UploadableFileNameWithPath;
                }

                //This URL should be same on server side also
                var UploadURL = $"{this.ServerServiceURL}Server/UploadFileStreamAsync/?filetype={(int)filetype}&userid={userid}";

                fileReader = new FileStream(UploadableFileNameWithPath, FileMode.Open, FileAccess.Read);

                WebRequest webRequest = WebRequest.Create(Platform.RestUrl(UploadURL));
                // While IsSSLIgnored is true, this request's callback returns true for every
                // server certificate.
                if (this.IsSSLIgnored)
                {
                    ((HttpWebRequest)webRequest).ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(
                        (object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) => { return true; }
                        );
                }

                webRequest.Headers.Add("FILENAME", UploadableFileName);
                webRequest.Method = "POST";
                // The declared length is the whole file, and write buffering is off, so each chunk
                // goes straight to the request stream as it is written.
                webRequest.ContentLength = fileReader.Length;
                // 24 * 60 * 60 * 1000 = 86,400,000 ms, which is one day.
                webRequest.Timeout = 24 * 60 * 60 * 1000;
                webRequest.Credentials = CredentialCache.DefaultCredentials;
                ((HttpWebRequest)webRequest).AllowWriteStreamBuffering = false; //Throws timeout exception on Android if set to true

                var requestStream = webRequest.GetRequestStream();

                var total = fileReader.Length;
                long done = 0;
                Int32 length;
                // Runs until done reaches the file length or a read returns 0. Cancellation is
                // checked only after a read succeeds: that chunk is not written, the stream is
                // flushed and the loop ends. The response is still requested below.
                while (done < total)
                {
                    length = await fileReader.ReadAsync(buffer, 0, buffer.Length);
                    if (length > 0)
                    {
                        if (token.IsCancellationRequested)
                        {
                            await requestStream.FlushAsync();
                            break;
                        }
                        else
                        {
                            await requestStream.WriteAsync(buffer, 0, length);
                            done += length;
                            if (UploadProgress != null)
                            {
                                UploadProgress(done, total);
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // Closing the request stream ends the body, which GetResponseAsync needs before it
                // can read the reply.
                fileReader.Close();
                requestStream.Close();

                var response = await webRequest.GetResponseAsync();
                var BufferToString = await new StreamReader(response.GetResponseStream()).ReadToEndAsync();
                // The reply must be a JSON array of strings; other text throws and ends in the
                // general catch.
                result = JsonConvert.DeserializeObject<List<string>>(BufferToString);
                requestStream.Close();
                requestStream.Dispose();
                return result;
            }
            catch (WebException ex)
            {
                // Retries once: setting IsSSLignored makes this condition false on the nested
                // call, so a second WebException returns an error code.
                if (this.canignoreSSL == true && this.IsSSLignored == false) //Possible SSL Error
                {
                    this.IsSSLignored = true;
                    return await this.UploadFileToServiceServerAsyncOLD(UploadableFileNameWithPath, filetype, userid, token, bufferSize, UploadProgress);
                }
                else
                {
                    var errorlist = new List<string>();
                    // The exception text is uppercased and searched for "SSL": a match returns
                    // "-35", otherwise "-36".
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                    {
                        errorlist.Add("-35");
                    }
                    else
                    {
                        errorlist.Add("-36");
                    }
                    return errorlist;
                }
            }
            catch (Exception ex)
            {
                // Any other failure returns "-11" followed by the full exception text.
                result.Add("-11");
                result.Add(ex.ToString());
                return result;
            }
            finally
            {
                // On success the file was already closed above; closing a FileStream a second time
                // is allowed.
                if (fileReader != null)
                {
                    fileReader.Close();
                }
            }

        }

        /// <summary>
        /// Same contract as the method above, but posts with HttpClient. ProgressableStreamContent
        /// wraps the file stream and reports progress while the body is sent.
        /// </summary>
        public async Task<List<string>> UploadFileToServiceServerAsync(string UploadableFileNameWithPath, LorraRo_ServerFileCategory filetype, string userid, System.Threading.CancellationToken token, Int32 bufferSize = 15360, Action<long, long> UploadProgress = null)
        {
            FileStream fileReader = null;
            List<string> result = new List<string>();

            try
            {
                byte[] buffer = new byte[bufferSize];

                var UploadableFileName = "";
                if (UploadableFileNameWithPath.LastIndexOf(@"\") != -1)
                {
                    UploadableFileName = UploadableFileNameWithPath.Substring(UploadableFileNameWithPath.LastIndexOf(@"\") + 1);
                }
                else if (UploadableFileNameWithPath.LastIndexOf("/") != -1)
                {
                    UploadableFileName = UploadableFileNameWithPath.Substring(UploadableFileNameWithPath.LastIndexOf("/") + 1);
                }
                else
                {
                    UploadableFileName = UploadableFileNameWithPath;
                }

                //This URL should be same on server side also
                var UploadURL = $"{this.ServerServiceURL}Server/UploadFileStreamAsync/?filetype={(int)filetype}&userid={userid}";

                fileReader = new FileStream(UploadableFileNameWithPath, FileMode.Open, FileAccess.Read);

                var handler = new HttpClientHandler();
                // This callback accepts only certificates with no policy errors. The handler is
                // passed to Platform.CreateRestHttpsHandler only when IsSSLIgnored is true.
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

                HttpClient client = (IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()));
                // PASSCODE carries GetPASSCODE() encrypted by TextEncryption with
                // AppGlobal.GetPassword.
                client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                client.DefaultRequestHeaders.Add("FILENAME", UploadableFileName);
                // TimeSpan(1, 0, 0, 0) is one day.
                client.Timeout = new System.TimeSpan(1, 0, 0, 0);

                // The null-conditional call lets UploadProgress be null.
                ProgressableStreamContent content = new ProgressableStreamContent(new StreamContent(fileReader, bufferSize), bufferSize, (done, total) => UploadProgress?.Invoke(done, total));

                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));
                // Cancelling the token throws TaskCanceledException. That is not a WebException,
                // so it returns "-11" plus the exception text.
                HttpResponseMessage response = await client.PostAsync(UploadURL, content, token);

                using (response)
                {
                    var responseText = await response.Content.ReadAsStringAsync();
                    // The body is parsed whatever the status code, so an error reply must also be
                    // a JSON string array.
                    result = JsonConvert.DeserializeObject<List<string>>(responseText);
                    return result;
                }
            }
            catch (WebException ex)
            {
                if (this.canignoreSSL == true && this.IsSSLignored == false) //Possible SSL Error
                {
                    this.IsSSLignored = true;
                    return await this.UploadFileToServiceServerAsync(UploadableFileNameWithPath, filetype, userid, token, bufferSize, UploadProgress);
                }
                else
                {
                    var errorlist = new List<string>();
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                    {
                        errorlist.Add("-35");
                    }
                    else
                    {
                        errorlist.Add("-36");
                    }
                    return errorlist;
                }
            }
            catch (Exception ex)
            {
                result.Add("-11");
                result.Add(ex.ToString());
                return result;
            }
            finally
            {
                if (fileReader != null)
                {
                    fileReader.Close();
                }
            }

        }

        /// <summary>
        /// Fetches FilesOnServer/serverFileName and writes it to clientDestinationPath. Returns 1
        /// when it finishes, the eStatus.outfileinterrupted value on cancellation, and -11 when
        /// forcedownload is false or any exception occurs.
        /// </summary>
        public async Task<int> DownloadFileFromServiceServerAsync(string serverFileName, string clientfilename, string clientDestinationPath, bool forcedownload, System.Threading.CancellationToken token, Int32 bufferSize = 15360, Action<long, long> DownloadProgress = null)
        {
            try
            {
                byte[] buffer = new byte[bufferSize];

                var downloadURL = $"{this.ServerServiceURL}FilesOnServer/{serverFileName}";

                HttpResponseMessage response = null;

                if (forcedownload == true)
                {
                    var handler = new HttpClientHandler();
                    handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

                    var client = (IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()));
                    client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                    client.DefaultRequestHeaders.Add("FILENAME", clientfilename);

                    response = await client.GetAsync(downloadURL);
                }
                else
                {
                    // Without forcedownload nothing is fetched and the result equals the failure
                    // code.
                    return -11;
                }

                using (response)
                {
                    //-------- COPY IMAGES FILES -----
                    Stream stream = await response.Content.ReadAsStreamAsync();
                    // total is -1 when the response has no Content-Length header, and the progress
                    // callbacks then receive -1 as the total.
                    var total = response.Content.Headers.ContentLength ?? -1L;
                    var canReportProgress = total != -1 && DownloadProgress != null;

                    // stream will be null for 302 (ContentLength of zero)
                    if (stream != null)
                    {
                        // Combining with "" leaves the destination's directory unchanged. It is
                        // created if missing; the 404 fallback below also reads from this
                        // directory.
                        var final_directory = Path.Combine(new System.IO.FileInfo(clientDestinationPath).DirectoryName, "");
                        DirectoryInfo directory_path = new DirectoryInfo(@final_directory);
                        if (!directory_path.Exists)
                            directory_path.Create();

                        if (response.IsSuccessStatusCode)
                        {
                            using (var fileStream = new FileStream(clientDestinationPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                Int32 length;
                                long totalRead = 0;
                                // Each non-empty read is written and counted, then reported. With
                                // a 40,000-byte body and full 15,360-byte reads, progress goes
                                // 15,360, 30,720, 40,000. The zero read then reports (total,
                                // total) and exits.
                                do
                                {
                                    length = await stream.ReadAsync(buffer, 0, buffer.Length);
                                    if (length > 0 && token.IsCancellationRequested == false)
                                    {
                                        await fileStream.WriteAsync(buffer, 0, length);
                                        totalRead += length;
                                    }
                                    else
                                    {
                                        if (token.IsCancellationRequested)
                                        {
                                            // Returns with the partial file left on disk; the
                                            // using block closes it.
                                            return (int)eStatus.outfileinterrupted;
                                        }
                                        if (DownloadProgress != null)
                                        {
                                            DownloadProgress(total, total);
                                        }
                                        break;
                                    }

                                    if (DownloadProgress != null)
                                    {
                                        DownloadProgress(totalRead, total);
                                    }

                                } while (length != 0);
                            }
                        }
                        else
                        {
                            // On a non-success status, 404.jpg from the destination directory is
                            // copied into the destination file through a memory buffer. If 404.jpg
                            // is missing, the open throws and the method returns -11.
                            using (MemoryStream output = new MemoryStream())
                            using (FileStream input = File.OpenRead(@final_directory + "/404.jpg"))
                            using (FileStream file = new FileStream(clientDestinationPath, FileMode.OpenOrCreate, FileAccess.Write))
                            {
                                input.CopyTo(output);
                                var arr = output.ToArray();
                                file.Write(arr, 0, arr.Length);
                            }
                        }
                    }
                    // Also reached after the 404 copy and when the stream is null, so 1 does not
                    // mean the server file was received.
                    return 1;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed request or a missing directory path, is
                // reported as -11 with no detail.
                return -11;
            }
        }
    }

}
