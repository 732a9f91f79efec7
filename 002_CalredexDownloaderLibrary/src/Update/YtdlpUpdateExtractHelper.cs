/*
 * Fetches update details as JSON from a fixed page and maps them onto YtdlpUpdateResponse. The
 * call blocks the calling thread until the response arrives or fails.
 */
using Calredex.Common.Helpers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Calredex.Downloader.Library.Update
{
    public class YtdlpUpdateResponse
    {
        public string LatestVersion { get; set; } = string.Empty;
        /// <summary>
        /// Both properties default to empty, so keys absent from the JSON leave empty strings
        /// rather than null.
        /// </summary>
        public string DownloadUrl { get; set; } = string.Empty;
    }

    public class YtdlpUpdateExtractHelper
    {
        /// <summary>
        /// Public, static and mutable, so callers can point the lookup at another page before
        /// calling.
        /// </summary>
        public static string YtdlpReleasesPage = "https://update.example/ytdlp";
        private readonly ILogger<YtdlpUpdateExtractHelper> _logger;

        public YtdlpUpdateExtractHelper(ILogger<YtdlpUpdateExtractHelper> logger)
        {
            _logger = logger;
        }

        public YtdlpUpdateResponse ExtractLatestVersion()
        {
            try
            {
                using var client = new HttpClient();

                // Set a browser user agent
                client.BaseAddress = new Uri(YtdlpReleasesPage);
                client.DefaultRequestHeaders.UserAgent.ParseAdd(ConstantHelper.UserAgent);
                // The empty relative path requests the base address itself. .Result blocks, and a
                // failed request surfaces as an AggregateException that is logged and rethrown.
                string response = client.GetStringAsync(string.Empty).Result;    
                return JsonConvert.DeserializeObject<YtdlpUpdateResponse>(response);
            }
            catch (Exception Ex)
            {
                _logger.LogError(Ex, "ExtractLatestVersion");
                throw;
            }
        }
    }
}
