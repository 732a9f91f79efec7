/*
 * Downloads one file from a URL to a local path, streaming it through a download extension with
 * optional progress and cancellation. Failures are logged and rethrown to the caller.
 */
using Calredex.Common.Extensions;
using Calredex.Common.Helpers;
using Microsoft.Extensions.Logging;

namespace Calredex.Downloader.Library.Update
{
    public class YtdlpUpdateDownloader
    {
        private readonly ILogger<YtdlpUpdateDownloader> _logger;

        public YtdlpUpdateDownloader(ILogger<YtdlpUpdateDownloader> logger)
        {
            _logger = logger;
        }

        public async Task DownloadFileAsync(string url, string localFilePath, IProgress<float>? progress = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // A new HttpClient is created per call and disposed when the method ends.
                using var client = new HttpClient();

                // Set a browser user agent
                client.BaseAddress = new Uri(url);
                client.DefaultRequestHeaders.UserAgent.ParseAdd(ConstantHelper.UserAgent);


                // FileMode.Create creates or truncates the file as soon as it opens, so a failed
                // download can leave an empty or partial file. FileShare.None keeps others from
                // opening it while it is written.
                using var file = new FileStream(localFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                await client.DownloadAsync(url, file, progress, cancellationToken);
            }
            catch (Exception Ex)
            {
                _logger.LogError(Ex, "ExtractLatestVersion");
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
