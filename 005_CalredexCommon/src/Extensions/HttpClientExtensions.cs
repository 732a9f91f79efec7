/*
 * Downloads a response body in chunks straight to a caller's stream, without holding the whole
 * body in memory, and can report the percentage done.
 */
namespace Calredex.Common.Extensions
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Copies the response body to the stream and reports the percent done when the server
        /// gives the length.
        /// </summary>
        public static async Task DownloadAsync(this HttpClient client, string requestUri, Stream destination,
            IProgress<float>? progress = null, CancellationToken cancellationToken = default)
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is read as a
            // stream. A non-success status throws before anything is written.
            using var response = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();
            long? contentLength = response.Content.Headers.ContentLength;

            using var download = await response.Content.ReadAsStreamAsync();
            var buffer = new byte[81920];
            long totalBytesRead = 0;
            int bytesRead;
            while ((bytesRead = await download.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) != 0)
            {
                // The destination is never disposed or rewound; the caller owns it.
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                totalBytesRead += bytesRead;
                // With no Content-Length or a zero one, no progress is reported. 40960 of 81920
                // bytes reports 50.
                if (progress != null && contentLength > 0)
                {
                    progress.Report(totalBytesRead * 100f / contentLength.Value);
                }
            }
        }
    }
}
