/*
 * Holds the settings of one old-style upload and hands the file name, category, user id, token,
 * buffer size and progress callback to Client.UploadFileToServiceServerAsyncOLD.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace LorraRo
{
    /// <summary>The upload of ClientLorraRo.UploadFileOld: the WebRequest stream of UploadFileToServiceServerAsyncOLD.</summary>
    internal sealed class LegacyUploader
    {
        public int bufferSize;
        public string UploadableFileNameWithPath;
        public ClientLorraRo Client;
        public LorraRo_ServerFileCategory filetype;
        public string userid;
        public CancellationToken token;
        public Action<long, long> UploadProgress;
        public List<string> result;
        public WebRequest webRequest;
        public FileStream fileReader;
        public Stream requestStream;

        public async Task<List<string>> ExecuteAsync()
        {
            // Client must be set first. The server's reply is kept in result as well as returned.
            result = await Client.UploadFileToServiceServerAsyncOLD(UploadableFileNameWithPath, filetype, userid, token, bufferSize, UploadProgress);
            return result;
        }
    }
}
