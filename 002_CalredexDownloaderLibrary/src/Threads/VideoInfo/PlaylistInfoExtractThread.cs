/*
 * Extracts metadata for every entry of one playlist URL on a background thread, under a ten-minute
 * watchdog. Start stores its arguments, restarts the timeout clock and timer, sets up accounts on
 * the shared video handler, and launches DoGetPlaylistInfo. The worker first reports the entry
 * count through OnPlaylistInfoExtracted. It then either returns bare URLs at once or extracts each
 * entry with progress events, ending in OnInfoExtracted or OnError. Once 600 seconds pass, the
 * timer, running on its own threads, calls Stop and raises OnError, and the worker then withholds
 * its result.
 */
using Calredex.Common.Account;
using Calredex.Common.Helpers;
using Calredex.Common.Threads;
using Calredex.Downloader.Library.Config;
using Calredex.Downloader.Library.Handlers;
using Calredex.Downloader.Library.ViewModels.Options;
using Calredex.Downloader.Library.ViewModels.Playlist;
using Calredex.Downloader.Library.ViewModels.SingleVideo;
using Calredex.LicenceValidator;
using Microsoft.Extensions.Logging;

namespace Calredex.Downloader.Library.Threads.VideoInfo
{
    public class PlaylistInfoExtractThread : IThread
    {
        private readonly ILogger<PlaylistInfoExtractThread> _logger;
        private readonly VideoHandler _videoHandler;
        private readonly ThumbDownloadHandler _thumbDownloadHandler;

        private string _url = string.Empty;
        private LicenceResult _licenceResult = LicenceResult.NoKey;
        private int _browserIndex;
        private int _thumbnailWidth = 100;
        private string _proxy = string.Empty;
        /// <summary>
        /// When true, entries come back as items holding only a URL and a 1-based index, with no
        /// per-video extraction and no thumbnails.
        /// </summary>
        private bool _returnOnlyUrls;
        private bool _stoppedByUser;

        public delegate void OnInfoExtractedDelegate(object sender, PlaylistResult args);
        public delegate void OnPlaylistInfoExtractedDelegate(object sender, int itemCount);
        public delegate void OnErrorDelegate(object sender, string args);
        public delegate void OnProgressDelegate(object sender, int progress, int total);


        public event OnInfoExtractedDelegate OnInfoExtracted;
        public event OnErrorDelegate OnError;
        public event OnPlaylistInfoExtractedDelegate OnPlaylistInfoExtracted;
        public event OnProgressDelegate OnProgress;

        /// <summary>
        /// Seconds allowed from Start before the timer stops the run; 600 seconds is ten minutes.
        /// </summary>
        private const int InfoExtractThreadTimeOut = 600;
        /// <summary>
        /// Reset by Start; both the timer and the worker measure elapsed time from this value.
        /// </summary>
        private DateTime _extractionStartedAt = DateTime.Now;
        private readonly System.Timers.Timer _timeoutTimer;

        public PlaylistInfoExtractThread(ILogger<PlaylistInfoExtractThread> logger,
            VideoHandler videoHandler, ThumbDownloadHandler thumbDownloadHandler)
        {
            _logger = logger;
            _videoHandler = videoHandler;
            _thumbDownloadHandler = thumbDownloadHandler;
            // Ticks every 500 ms and, with AutoReset left at its default of true, keeps ticking
            // until stopped. Elapsed runs on a thread-pool thread, not on the worker.
            _timeoutTimer = new System.Timers.Timer(500);
            _timeoutTimer.Elapsed += TimeoutTimer_Elapsed;
        }

        private bool DoIsTimedOut()
        {
            // The comparison is strict: at exactly 600 seconds the run has not yet timed out.
            return (DateTime.Now - _extractionStartedAt).TotalSeconds > InfoExtractThreadTimeOut;
        }

        /// <summary>
        /// Stop halts the timer, sets the flag the worker's loop reads and stops the video handler,
        /// so the worker ends after its current entry.
        /// </summary>
        private void TimeoutTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            if (DoIsTimedOut())
            {
                _logger.LogWarning("Video info extraction timed out for {Url}", _url);
                Stop();
                OnError?.Invoke(this, "Video info extraction timed out.");
                return;
            }
        }

        /// <summary>
        /// Fields and the start time are set before the timer and thread start, since both read
        /// them; calling Start again resets the clock and the stop flag.
        /// </summary>
        public void Start(string appName, string url, LicenceResult licenceResult,
                          int browserIndex, int thumbnailWidth, string proxy, bool returnOnlyUrls)
        {
            _licenceResult = licenceResult;
            _url = url;
            _browserIndex = browserIndex;
            _thumbnailWidth = thumbnailWidth;
            _proxy = proxy;
            _returnOnlyUrls = returnOnlyUrls;
            _stoppedByUser = false;
            _extractionStartedAt = DateTime.Now;
            _timeoutTimer.Start();

            // Accounts are loaded and given to the video handler on the calling thread before the
            // worker begins.
            AccountManager accountManager = new(appName);
            accountManager.LoadAccounts();
            _videoHandler.SetAccountManager(accountManager);
            _videoHandler.SetAppName(appName);

            Thread thread = new(DoGetPlaylistInfo);
            thread.Start();
        }

        private void DoGetPlaylistInfo()
        {            
            try
            {
                _logger.LogInformation("Getting info for {Url}", _url);

                // A null result ends the run with OnError only. Every exit path of the worker
                // stops the timer, so no timeout fires after a run has finished.
                PlaylistInfo? playlistInfo = _videoHandler.GetPlaylistInfo(_url, string.Empty, _licenceResult, _browserIndex);
                if (playlistInfo == null)
                {
                    _timeoutTimer.Stop();
                    OnError?.Invoke(this, "Failed to get playlist info.");
                    return;
                }

                // Raised before any entry is processed, so a listener learns the total, for
                // example 25, ahead of progress calls (1, 25) through (25, 25).
                OnPlaylistInfoExtracted?.Invoke(this, playlistInfo.PlaylistEntries.Count);

                PlaylistResult playlistResult = new();

                // This path does not check the stop flag and raises no progress events.
                if (_returnOnlyUrls)
                {
                    for (int index = 0; index < playlistInfo.PlaylistEntries.Count; index++)
                    {
                        var entry = playlistInfo.PlaylistEntries[index];
                        playlistResult.VideoInfos.Add(new VideoItem
                        {
                            Url = entry.Url,
                            PlaylistIndex = index + 1
                        });
                    }
                    _timeoutTimer.Stop();
                    OnInfoExtracted?.Invoke(this, playlistResult);
                    return;
                }

                // Each entry gets options built from its URL, then a GetVideoItem call with the
                // playlist artist and title, a 1-based index and a thumbnail; any failure goes to
                // FailedLinks.
                for (int index = 0; index < playlistInfo.PlaylistEntries.Count; index++)
                {
                    // The flag is set both by a caller's Stop and by the timeout, so this break
                    // covers both cases.
                    if (_stoppedByUser)
                    {
                        break;
                    }
                    OnProgress?.Invoke(this, index + 1, playlistInfo.PlaylistEntries.Count);

                    PlaylistEntry playlistEntry = playlistInfo.PlaylistEntries[index];
                    try
                    {
                        Options options = new()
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
                            VideoLink = playlistEntry.Url,
                            Proxy = _proxy
                        };

                        var videoResult = _videoHandler.GetVideoItem(options, _licenceResult, playlistInfo.Artist, 
                            playlistInfo.Title, true);
                        if (!videoResult.Success || videoResult.Value == null)
                        {
                            _logger.LogError("Failed to get video info for {Url} {Message}", 
                                playlistEntry.Url, videoResult.Message);
                            playlistResult.FailedLinks.Add(new FailedLink
                            {
                                Link = playlistEntry.Url,
                                Reason = videoResult.Message
                            });
                            continue;
                        }
                        // A 1-based index marks the item as part of a playlist.
                        videoResult.Value.PlaylistIndex = index + 1;
                        videoResult.Value.ThumbFilePath = _thumbDownloadHandler.DownloadThumbnail(
                            videoResult.Value.ThumbLink, _thumbnailWidth);

                        if (videoResult != null)
                        {
                            playlistResult.VideoInfos.Add(videoResult.Value);
                        }                        
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Single video url: {Url}", playlistEntry.Url);
                        playlistResult.FailedLinks.Add(new FailedLink
                        {
                            Link = playlistEntry.Url,
                            Reason = ex.Message
                        });
                    }
                }
                // The timer is stopped before the timeout check, so a run that finishes in time
                // leaves no timer running.
                _timeoutTimer.Stop();
                // A timeout has reported its error and stopped the loop, so no result follows it.
                if (DoIsTimedOut())
                {
                    return;
                }
                // A caller's Stop that came before the timeout still delivers the entries gathered
                // so far.
                OnInfoExtracted?.Invoke(this, playlistResult);
            }
            catch (Exception ex)
            {
                // Errors outside per-entry handling, such as from GetPlaylistInfo, end the run
                // with the exception's message.
                _timeoutTimer.Stop();
                _logger.LogError(ex, "Url: {Url}", _url);
                OnError?.Invoke(this, ex.Message);
            }
        }        

        /// <summary>
        /// Besides setting the flag, this also stops the video handler; it is called both by
        /// callers and from the timer thread.
        /// </summary>
        public void Stop()
        {
            _timeoutTimer.Stop();
            _stoppedByUser = true;
            _videoHandler.Stop();
        }
    }
}
