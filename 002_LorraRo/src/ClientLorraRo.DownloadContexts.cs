/*
 * Downloads one remote file over HTTP into a local file and turns each outcome into an integer
 * from eStatus. Each nested context class holds the parameters of one download as public fields,
 * which a caller fills before calling DownloadFileAsync or DownloadAsync. Both methods read the
 * response headers first and resolve the destination into a folder or a file path. They then
 * stream the body to disk in bufferSize chunks, reporting progress after each chunk. A
 * WebException can set the client's IsSSLignored flag and restart the download through
 * DownloadFileFromServiceServerAsync. GetDataAsync is separate: it passes a list of strings to an
 * AppComSecuredRequest and awaits its result.
 */
using System;
using System.Collections;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;

using Newtonsoft.Json;

using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace LorraRo
{
    public partial class ClientLorraRo
    {
        /// <summary>
        /// Sends _Data through a new AppComSecuredRequest owned by this client and returns the list
        /// of strings that the request produces.
        /// </summary>
        public async Task<List<string>> GetDataAsync(List<string> _Data)
        {
            AppComSecuredRequest request = new AppComSecuredRequest();
            request.Owner = this;
            request._Data = _Data;
            // Task.Run with a Func<Task<List<string>>> unwraps the inner task, so the await yields
            // the list itself, and the request starts on the thread pool rather than the caller's
            // context.
            return await Task.Run<List<string>>(request.SendRequestAsync);
        }

        private sealed partial class DownloadFileContext
        {
            /// <summary>
            /// Size of the read buffer. Zero makes every read return 0, so the file ends up empty.
            /// A negative value throws at the allocation, which sits before the try, so the caller
            /// gets an exception instead of a status.
            /// </summary>
            public int bufferSize;
            public ClientLorraRo Client;
            /// <summary>
            /// Appended unencoded to the query string of the request URL.
            /// </summary>
            public string serverFileName;
            /// <summary>
            /// Overwritten by the file-name part of the FILENAME response header when present. It
            /// is used only when the destination turns out to be a folder. If it is still null
            /// there, Path.Combine throws and the method returns outerror.
            /// </summary>
            public string clientfilename;
            /// <summary>
            /// Either a folder or a full file path on input; rewritten below to the final file path
            /// when it is resolved as a folder.
            /// </summary>
            public string clientDestinationPath;
            /// <summary>
            /// When false, an existing file at the resolved path stops the download with
            /// outfileexistsinclienterror before anything is written.
            /// </summary>
            public bool forcedownload;
            public CancellationToken token;
            /// <summary>
            /// Called after every written chunk with the bytes written so far and the
            /// Content-Length, or 0 when that header was absent.
            /// </summary>
            public Action<long, long> DownloadProgress;

            internal async Task<int> DownloadFileAsync()
            {
                long bytesTransferred = 0;
                byte[] buffer = new byte[bufferSize];
                // Loop flag; cleared only when a read returns 0, meaning the body has ended.
                bool appendMode = true;
                long totalLength = 0;
                string url = Client.ServerServiceURL + "server/GetServerFileStreamAsync?filename=" + serverFileName;
                try
                {
                    var handler = new HttpClientHandler
                    {
                        ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; }
                    };
                    // With IsSSLIgnored set, the platform handler wraps a handler whose callback
                    // accepts a certificate only when there are no SSL policy errors; otherwise
                    // the platform's default handler is used.
                    HttpClient httpClient = Client.IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler());
                    // ResponseHeadersRead makes GetAsync return as soon as the headers arrive, so
                    // the body is streamed chunk by chunk in the loop below instead of being
                    // buffered whole in memory.
                    using (HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            IEnumerable<string> values;

                            if (response.Headers.TryGetValues("FILENAME", out values))
                            {
                                // GetFileName drops any directory part the server sends, so a
                                // header of "a/b/report.pdf" yields "report.pdf".
                                clientfilename = Path.GetFileName(values.First());
                            }

                            if (response.Content.Headers.TryGetValues("content-length", out values))
                            {
                                // A non-numeric value makes Convert throw, which lands in the
                                // outer catch as outerror.
                                totalLength = Convert.ToInt64(values.First()); //imposta il size del file da scaricare
                            }

                            // Takes the last backslash; the forward slash is used only when the
                            // path has no backslash at all.
                            var lastindexserver = clientDestinationPath.LastIndexOf("\\");
                            if (lastindexserver == -1)
                            {
                                lastindexserver = clientDestinationPath.LastIndexOf("/");
                            }

                            // Decides whether the destination is a folder or a file. For
                            // "C:\dl\v1.2\out" the last dot (8) comes before the last separator
                            // (10), so it is a folder and the file name is appended. For
                            // "C:\dl\out.zip" the dot (9) comes after the separator (5), so it is
                            // a file and "C:\dl" is created. For "out.zip" no directory is created
                            // and the relative path is used as is.
                            var lastDotIndex = clientDestinationPath.LastIndexOf(".");
                            if (lastDotIndex == -1)
                            {
                                //crea la cartella se non esiste
                                if (!Directory.Exists(clientDestinationPath))
                                {
                                    DirectoryInfo di = Directory.CreateDirectory(clientDestinationPath);
                                }
                                clientDestinationPath = Path.Combine(clientDestinationPath, clientfilename);
                            }
                            else if (lastDotIndex < lastindexserver)
                            {
                                //crea la cartella se non esiste
                                if (!Directory.Exists(clientDestinationPath))
                                {
                                    DirectoryInfo di = Directory.CreateDirectory(clientDestinationPath);
                                }
                                clientDestinationPath = Path.Combine(clientDestinationPath, clientfilename);
                            }
                            else if (lastindexserver != -1)
                            {
                                //crea la cartella se non esiste
                                var dpath = clientDestinationPath.Substring(0, lastindexserver);
                                if (!Directory.Exists(dpath))
                                {
                                    // Creates only the parent folder; the file itself is created
                                    // by the FileStream below.
                                    DirectoryInfo di = Directory.CreateDirectory(clientDestinationPath.Substring(0, lastindexserver));
                                }
                            }

                            // Checked after resolution, so it tests the final file path, including
                            // the appended server file name.
                            if (File.Exists(clientDestinationPath) && forcedownload == false)
                            {
                                return (int)eStatus.outfileexistsinclienterror;
                            }
                            try
                            {
                                // FileMode.Create truncates an existing file; this point is
                                // reached only when there is no file or forcedownload is true.
                                // FileShare.Read lets other readers open the file while it is
                                // being written.
                                using (FileStream destinationStream = new FileStream(clientDestinationPath, FileMode.Create, FileAccess.Write, FileShare.Read)) // ritorna errore in caso di filestream bloccato 
                                {
                                    using (Stream contentStream = await response.Content.ReadAsStreamAsync()) // restituisce tutto il body come stream .
                                    {
                                        do
                                        {
                                            // Cancellation is checked before every read; breaking
                                            // out leaves the partial file on disk, and the method
                                            // returns outfileinterrupted further down.
                                            if (token.IsCancellationRequested)
                                            {
                                                break;
                                            }
                                            int bytesRead;
                                            try
                                            {
                                                // The token is passed so that a pending read can be
                                                // cancelled instead of waiting for the network.
                                                bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, token);
                                            }
                                            catch (Exception)
                                            {
                                                // An exception caused by cancellation ends the loop
                                                // like a normal cancel. Any other exception is
                                                // rethrown and reaches the catch below, which
                                                // deletes the file.
                                                if (token.IsCancellationRequested)
                                                {
                                                    break;
                                                }
                                                throw;
                                            }
                                            if (bytesRead == 0)
                                            {
                                                // se lo streaming è finito 
                                                appendMode = false;
                                            }
                                            else
                                            {
                                                await destinationStream.WriteAsync(buffer, 0, bytesRead);
                                                // Flushing after each chunk means the bytes reported
                                                // to DownloadProgress are already written to the
                                                // file.
                                                await destinationStream.FlushAsync();
                                                bytesTransferred += bytesRead;
                                                DownloadProgress?.Invoke(bytesTransferred, totalLength);
                                            }
                                        }
                                        while (appendMode);
                                    }
                                    destinationStream.Close();
                                    destinationStream.Dispose();
                                }
                            }
                            catch (System.Exception)
                            {
                                // Removes the partial file. Any exception in the open, read or
                                // write block ends up here and is reported as outfilespaceerror,
                                // not only a full disk.
                                File.Delete(clientDestinationPath);

                                return (int)eStatus.outfilespaceerror;
                            }
                            // Cancellation is reported after the streams are closed; unlike the
                            // error path, the partial file is kept.
                            if (token.IsCancellationRequested)
                            {
                                return (int)eStatus.outfileinterrupted;
                            }
                            // Content-Length 1000 with 600 bytes written, because the stream ended
                            // early, returns outfilespaceerror and keeps the file. A missing
                            // header leaves totalLength at 0 and skips the check.
                            if (totalLength != 0 && bytesTransferred != totalLength)
                            {
                                return (int)eStatus.outfilespaceerror; //incomplete file
                            }
                            return (int)eStatus.outok;
                        }
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            return (int)eStatus.outfileinservernotfound;
                        }
                        // Any other non-OK, non-404 status is reported as a server execution error
                        // without touching the disk.
                        return (int)eStatus.outservererrorexecution;
                    }
                }
                catch (System.Net.WebException ex)
                {
                    WebException err = ex;

                    // The flag is set before the new call, so if that call fails with another
                    // WebException it skips this branch and returns a connection status.
                    if (Client.canignoreSSL == true && Client.IsSSLignored == false)
                    {
                        Client.IsSSLignored = true;
                        return await Client.DownloadFileFromServiceServerAsync(serverFileName, clientDestinationPath, token, bufferSize, DownloadProgress, forcedownload);
                    }
                    else
                    {
                        // ToString includes inner exceptions, so an SSL failure wrapped deeper in
                        // the chain still matches; the search ignores case.
                        if (err.ToString().ToUpper().IndexOf("SSL") != -1)
                        {
                            return (int)eStatus.outconnectionerrorssl;
                        }
                        else
                        {
                            return (int)eStatus.outconnectionerror;
                        }
                    }
                }
                catch (System.Exception)
                {
                    // Any other exception, such as a bad header value or a path error before the
                    // write block, is reported as outerror.
                    return (int)eStatus.outerror; //exceptionnotexpectedinprocess
                }
            }
        }

        /// <summary>
        /// Follows the same flow as DownloadFileContext, but requests url exactly as given instead
        /// of building it from ServerServiceURL; its WebException path passes that url to
        /// DownloadFileFromServiceServerAsync.
        /// </summary>
        private sealed class DownloadFromUrlContext
        {
            public int bufferSize;
            public ClientLorraRo Client;
            /// <summary>
            /// Passed straight to GetAsync. Because the HttpClient has no base address, a relative
            /// value makes GetAsync throw, and the method returns outerror.
            /// </summary>
            public string url;
            public string clientfilename;
            public string clientDestinationPath;
            public bool forcedownload;
            public CancellationToken token;
            public Action<long, long> DownloadProgress;

            internal async Task<int> DownloadAsync()
            {
                long bytesTransferred = 0;
                byte[] buffer = new byte[bufferSize];
                // Cleared only when a read returns 0.
                bool hasMoreData = true;
                long totalLength = 0;
                try
                {
                    var handler = new HttpClientHandler
                    {
                        ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; }
                    };
                    // The handler is chosen from IsSSLIgnored in the same way as in
                    // DownloadFileContext.
                    HttpClient httpClient = Client.IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler());
                    using (HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            IEnumerable<string> values;

                            if (response.Headers.TryGetValues("FILENAME", out values))
                            {
                                clientfilename = Path.GetFileName(values.First());
                            }

                            if (response.Content.Headers.TryGetValues("content-length", out values))
                            {
                                totalLength = Convert.ToInt64(values.First()); //imposta il size del file da scaricare
                            }

                            // Same folder-versus-file resolution as in DownloadFileContext: a path
                            // without a dot, or with its last dot before its last separator, is
                            // treated as a folder.
                            var lastindexserver = clientDestinationPath.LastIndexOf("\\");
                            if (lastindexserver == -1)
                            {
                                lastindexserver = clientDestinationPath.LastIndexOf("/");
                            }

                            var lastDotIndex = clientDestinationPath.LastIndexOf(".");
                            if (lastDotIndex == -1)
                            {
                                //crea la cartella se non esiste
                                if (!Directory.Exists(clientDestinationPath))
                                {
                                    DirectoryInfo di = Directory.CreateDirectory(clientDestinationPath);
                                }
                                clientDestinationPath = Path.Combine(clientDestinationPath, clientfilename);
                            }
                            else if (lastDotIndex < lastindexserver)
                            {
                                //crea la cartella se non esiste
                                if (!Directory.Exists(clientDestinationPath))
                                {
                                    DirectoryInfo di = Directory.CreateDirectory(clientDestinationPath);
                                }
                                clientDestinationPath = Path.Combine(clientDestinationPath, clientfilename);
                            }
                            else if (lastindexserver != -1)
                            {
                                //crea la cartella se non esiste
                                var dpath = clientDestinationPath.Substring(0, lastindexserver);
                                if (!Directory.Exists(dpath))
                                {
                                    DirectoryInfo di = Directory.CreateDirectory(clientDestinationPath.Substring(0, lastindexserver));
                                }
                            }

                            // The existence test runs on the resolved path, after any file name
                            // has been appended.
                            if (File.Exists(clientDestinationPath) && forcedownload == false)
                            {
                                return (int)eStatus.outfileexistsinclienterror;
                            }
                            try
                            {
                                using (FileStream destinationStream = new FileStream(clientDestinationPath, FileMode.Create, FileAccess.Write, FileShare.Read)) // ritorna errore in caso di filestream bloccato 
                                {
                                    using (Stream sourceStream = await response.Content.ReadAsStreamAsync()) // restituisce tutto il body come stream .
                                    {
                                        do
                                        {
                                            if (token.IsCancellationRequested)
                                            {
                                                break;
                                            }
                                            int bytesRead;
                                            try
                                            {
                                                // Cancellation while a read is pending surfaces as
                                                // an exception, which the catch below turns into a
                                                // break.
                                                bytesRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length, token);
                                            }
                                            catch (Exception)
                                            {
                                                if (token.IsCancellationRequested)
                                                {
                                                    break;
                                                }
                                                throw;
                                            }
                                            if (bytesRead == 0)
                                            {
                                                // se lo streaming è finito 
                                                hasMoreData = false;
                                            }
                                            else
                                            {
                                                await destinationStream.WriteAsync(buffer, 0, bytesRead);
                                                await destinationStream.FlushAsync();
                                                bytesTransferred += bytesRead;
                                                // totalLength stays 0 when Content-Length is absent,
                                                // so callers cannot compute a percentage in that
                                                // case.
                                                DownloadProgress?.Invoke(bytesTransferred, totalLength);
                                            }
                                        }
                                        while (hasMoreData);
                                    }
                                    destinationStream.Close();
                                    destinationStream.Dispose();
                                }
                            }
                            catch (System.Exception)
                            {
                                // Deletes the partial file for any failure while opening, reading
                                // or writing, then reports outfilespaceerror.
                                File.Delete(clientDestinationPath);

                                return (int)eStatus.outfilespaceerror;
                            }
                            if (token.IsCancellationRequested)
                            {
                                return (int)eStatus.outfileinterrupted;
                            }
                            // A stream that ends short of the declared length is reported as
                            // outfilespaceerror, and the partial file stays on disk.
                            if (totalLength != 0 && bytesTransferred != totalLength)
                            {
                                return (int)eStatus.outfilespaceerror; //incomplete file
                            }
                            return (int)eStatus.outok;
                        }
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            return (int)eStatus.outfileinservernotfound;
                        }
                        return (int)eStatus.outservererrorexecution;
                    }
                }
                catch (System.Net.WebException ex)
                {
                    WebException err = ex;

                    // Retries only while IsSSLignored is still false; the flag is set first, so a
                    // second WebException returns a connection status.
                    if (Client.canignoreSSL == true && Client.IsSSLignored == false)
                    {
                        Client.IsSSLignored = true;
                        return await Client.DownloadFileFromServiceServerAsync(url, clientDestinationPath, token, bufferSize, DownloadProgress, forcedownload);
                    }
                    else
                    {
                        if (err.ToString().ToUpper().IndexOf("SSL") != -1)
                        {
                            return (int)eStatus.outconnectionerrorssl;
                        }
                        else
                        {
                            return (int)eStatus.outconnectionerror;
                        }
                    }
                }
                catch (System.Exception)
                {
                    // Catches everything not handled above, including path and header-parsing
                    // failures.
                    return (int)eStatus.outerror; //exceptionnotexpectedinprocess
                }
            }
        }
    }
}
