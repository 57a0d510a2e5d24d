/*
 * Carries the arguments of one upload as public fields. UploadStreamAsync passes them to
 * Client.UploadFileToServiceServerAsync and keeps the returned list in result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LorraRo
{
    /// <summary>The upload of ClientLorraRo.UploadFile: the file streamed by UploadFileToServiceServerAsync.</summary>
    internal sealed class UploadFileWorker
    {
        public int bufferSize;
        public string UploadableFileNameWithPath;
        public ClientLorraRo Client;
        public LorraRo_ServerFileCategory filetype;
        public string userid;
        public Action<long, long> UploadProgress;
        public CancellationToken token;
        public List<string> result;
        public FileStream fileReader;

        /// <summary>
        /// Client must be set before this call, or it throws a NullReferenceException; result stays
        /// null until the upload completes.
        /// </summary>
        public async Task<List<string>> UploadStreamAsync()
        {
            result = await Client.UploadFileToServiceServerAsync(UploadableFileNameWithPath, filetype, userid, token, bufferSize, UploadProgress);
            return result;
        }
    }
}
