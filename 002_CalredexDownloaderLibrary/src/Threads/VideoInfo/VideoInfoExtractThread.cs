/*
 * Fetches information about one video URL on a background thread and hands the resulting VideoItem
 * to OnInfoExtracted, or a message to OnError. Start stores the request settings, records the
 * start time and starts a 500 ms polling timer. It then gives VideoHandler a freshly loaded
 * AccountManager and launches the worker. The worker builds Options, asks VideoHandler for the
 * item, requires audio and video streams, downloads the thumbnail and stops the timer before
 * reporting. If 60 seconds pass first, the timer's handler stops VideoHandler and raises OnError
 * itself.
 */
using Microsoft.Extensions.Logging;
using System.Timers;
using Calredex.Downloader.Library.Handlers;
using Calredex.Downloader.Library.ViewModels.SingleVideo;
using Calredex.Common.Account;
using Calredex.Common.Helpers;
using Calredex.Common.Models;
using Calredex.Common.Threads;
using Calredex.Downloader.Library.Config;
using Calredex.Downloader.Library.ViewModels.Options;

namespace Calredex.Downloader.Library.Threads.VideoInfo
{
    public class VideoInfoExtractThread : IThread
    {
        private readonly ThumbDownloadHandler _thumbDownloadHandler;
        private readonly ILogger<VideoInfoExtractThread> _logger;
        private readonly VideoHandler _videoHandler;

        public delegate void OnInfoExtractedDelegate(object sender, VideoItem args);
        public event OnInfoExtractedDelegate? OnInfoExtracted;
        public delegate void OnErrorDelegate(object sender, string args);
        public event OnErrorDelegate? OnError;

        private string _url = string.Empty;
        private LicenceValidator.LicenceResult _licenceResult = LicenceValidator.LicenceResult.NoKey;
        private int _browserIndex;
        private int _thumbnailWidth = 100;
        private string _proxy = string.Empty;
        private const int InfoExtractThreadTimeOut = 60; // in seconds
        private readonly System.Timers.Timer _timeoutTimer;
        private DateTime _extractionStartedAt = DateTime.Now;

        public VideoInfoExtractThread(ILogger<VideoInfoExtractThread> logger, VideoHandler videoHandler, ThumbDownloadHandler thumbDownloadHandler)
        {
            _logger = logger;
            _videoHandler = videoHandler;
            _thumbDownloadHandler = thumbDownloadHandler;
            // The timer only polls every 500 ms, and the actual limit is checked against
            // _extractionStartedAt in the Elapsed handler, so a timeout is noticed up to half a
            // second late.
            _timeoutTimer = new System.Timers.Timer(500);
            _timeoutTimer.Elapsed += TimeoutTimer_Elapsed;
        }

        public void Start(string appName, string url,
            LicenceValidator.LicenceResult licenceResult, int browserIndex, int thumbnailWidth, string proxy)
        {
            _licenceResult = licenceResult;
            _url = url;
            _browserIndex = browserIndex;
            _thumbnailWidth = thumbnailWidth;
            _proxy = proxy;
            // Must be set before the timer starts; otherwise the first tick would measure from the
            // previous run's start and could time out at once.
            _extractionStartedAt = DateTime.Now;

            _timeoutTimer.Start();
            // A new AccountManager is built and loaded on each Start, on the calling thread,
            // before the worker runs.
            var accountManager = new AccountManager(appName);
            accountManager.LoadAccounts();
            _videoHandler.SetAccountManager(accountManager);
            _videoHandler.SetAppName(appName);
            var thread = new Thread(DoGetVideoInfo);
            thread.Start();
        }

        private void DoGetVideoInfo()
        {
            try
            {
                _logger.LogInformation("Getting info for {Url}", _url);
                // A browser index of 0 gives an empty Browser string; any other index is looked up
                // in ConstantHelper.Browsers, so index 2 reads Browsers[2].
                var options = new Options
                {
                    AudioLanguage = "en",
                    Browser = _browserIndex > 0 ? ConstantHelper.Browsers[_browserIndex] : string.Empty,
                    Db = string.Empty,
                    Exe = YoutubeSdkConfig.Instance.YoutubeDlPath,
                    Password = string.Empty,
                    PlaylistFile = string.Empty,
                    PlaylistLink = string.Empty,
                    Report = true,
                    UserName = string.Empty,
                    VideoLink = _url,
                    Proxy = _proxy
                };

                var extractionResponse = _videoHandler.GetVideoItem(options, _licenceResult,
                    checkPlaylist: true);

                if (!extractionResponse.Success || extractionResponse.Value == null)
                {
                    _logger.LogError("Failed to get video info for {Url} {Message}", _url, extractionResponse.Message);
                    _timeoutTimer.Stop();
                    OnError?.Invoke(this, extractionResponse.Message);
                    return;
                }

                // Both kinds of stream are required: an item with video streams but no audio
                // streams, or the reverse, is reported as an error.
                if (!extractionResponse.Value.AudioStreams.Any() || !extractionResponse.Value.VideoStreams.Any())
                {
                    _logger.LogError("No streams for {Url}", _url);
                    _timeoutTimer.Stop();
                    OnError?.Invoke(this, "Found no streams.");
                    return;
                }
                extractionResponse.Value.PlaylistIndex = null;
                // The thumbnail is fetched at the requested width before the timer stops, so a
                // slow thumbnail download still counts toward the 60-second limit.
                extractionResponse.Value.ThumbFilePath = _thumbDownloadHandler.DownloadThumbnail(extractionResponse.Value.ThumbLink, _thumbnailWidth);
                _timeoutTimer.Stop();
                OnInfoExtracted?.Invoke(this, extractionResponse.Value);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Url: {Url}", _url);
                _timeoutTimer.Stop();
                OnError?.Invoke(this, ex.Message);
            }
        }

        /// <summary>
        /// Cancels the timeout poll and asks VideoHandler to stop; no event is raised here.
        /// </summary>
        public void Stop()
        {
            _timeoutTimer.Stop();
            _videoHandler.Stop();
        }

        private void TimeoutTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // For a start at 10:00:00, a tick at 10:01:00.4 measures 60.4 seconds, which exceeds
            // 60 and triggers the timeout, while a tick at 10:00:59.9 does not.
            if (DateTime.Now - _extractionStartedAt > TimeSpan.FromSeconds(InfoExtractThreadTimeOut))
            {
                _logger.LogWarning("Video info extraction timed out for {Url}", _url);
                _timeoutTimer.Stop();
                _videoHandler.Stop();
                OnError?.Invoke(this, "Video info extraction timed out.");
            }
        }
    }
}
