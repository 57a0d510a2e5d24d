/*
 * Wraps another HttpContent and copies its stream into the request stream piece by piece. After
 * each write it reports the running byte count to the progress callback. The content type and
 * length are passed through, so the request looks like the inner content.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace LorraRo
{
    /// <summary>
    /// Sends the given content in pieces of bufferSize bytes and reports (bytes sent, total bytes)
    /// after each piece; the total is -1 when the content's length is not known.
    /// </summary>
    internal class ProgressableStreamContent : HttpContent
    {
        readonly HttpContent content;
        readonly int bufferSize;
        readonly Action<long, long> progress;

        public ProgressableStreamContent(HttpContent content, int bufferSize, Action<long, long> progress)
        {
            this.content = content;
            this.bufferSize = bufferSize;
            this.progress = progress;
            // Only the content type is copied from the wrapped content; the length is reported
            // through TryComputeLength instead.
            Headers.ContentType = content.Headers.ContentType;
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // bufferSize must be positive: with an empty buffer ReadAsync returns 0 at once and
            // nothing is sent.
            byte[] buffer = new byte[bufferSize];
            long total = content.Headers.ContentLength ?? -1, sent = 0;
            using (Stream input = await content.ReadAsStreamAsync())
            {
                int length;
                while ((length = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, length);
                    sent += length;
                    // For 2500 bytes and bufferSize 1024 this usually reports (1024, 2500), (2048,
                    // 2500), (2500, 2500); a read may return fewer bytes, giving smaller steps.
                    progress?.Invoke(sent, total);
                }
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            length = content.Headers.ContentLength ?? -1;
            // When the length is unknown this returns false, so HttpClient sends the body without
            // a Content-Length header.
            return length >= 0;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing this content also disposes the wrapped content, so the wrapped content
            // cannot be sent again afterwards.
            if (disposing) content.Dispose();
            base.Dispose(disposing);
        }
    }
}
