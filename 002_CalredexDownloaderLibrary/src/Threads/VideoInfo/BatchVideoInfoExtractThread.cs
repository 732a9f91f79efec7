/*
 * Extracts video metadata for a list of URLs on a background thread, treating each URL either as a
 * single video or as a playlist to expand. Start copies its arguments into fields, builds and
 * loads an account manager for the app name, hands it to the shared video handler, and then runs
 * DoGetPlaylistInfo on a new thread, so it returns before any work is done. The worker reads only
 * those fields and raises OnProgress as it goes. It ends with either OnInfoExtracted, carrying
 * successes and failures, or OnError. Stop only sets a flag that the loops check between items.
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
    public class BatchVideoInfoExtractThread : IThread
    {
        private readonly ILogger<BatchVideoInfoExtractThread> _logger;
        private readonly VideoHandler _videoHandler;
        private readonly ThumbDownloadHandler _thumbDownloadHandler;

        private List<string> _urls = new();
        private bool _treatAsSingleVideo;
        private LicenceResult _licenceResult = LicenceResult.NoKey;
        /// <summary>
        /// Zero means no browser is passed in Options; a value above zero selects an entry from
        /// ConstantHelper.Browsers.
        /// </summary>
        private int _browserIndex;
        /// <summary>
        /// Width passed to the thumbnail handler for every video; Start always overwrites this
        /// default of 100.
        /// </summary>
        private int _thumbnailWidth = 100;
        private string _proxy = string.Empty;
        /// <summary>
        /// Set by Stop and cleared by Start; the loops read it only at the top of each iteration,
        /// so an item already in progress runs to completion.
        /// </summary>
        private bool _stoppedByUser;

        public delegate void OnInfoExtractedDelegate(object sender, PlaylistResult args);
        public delegate void OnErrorDelegate(object sender, string args);
        /// <summary>
        /// Progress is 1-based: the first of three items is reported as (1, 3) before that item is
        /// processed.
        /// </summary>
        public delegate void OnProgressDelegate(object sender, int progress, int total);

        public event OnInfoExtractedDelegate OnInfoExtracted;
        public event OnErrorDelegate OnError;
        public event OnProgressDelegate OnProgress;

        public BatchVideoInfoExtractThread(ILogger<BatchVideoInfoExtractThread> logger,
                                           VideoHandler videoHandler, ThumbDownloadHandler thumbDownloadHandler)
        {
            _logger = logger;
            _videoHandler = videoHandler;
            _thumbDownloadHandler = thumbDownloadHandler;
        }

        /// <summary>
        /// Every field is assigned before the thread starts, because the worker reads them without
        /// locking. The urls list is stored by reference, so any change the caller makes to it is
        /// seen by the worker.
        /// </summary>
        public void Start(string appName, List<string> urls, bool isSingleVideo,
                          LicenceResult licenceResult, int browserIndex, int thumbnailWidth, string proxy)
        {
            _licenceResult = licenceResult;
            _treatAsSingleVideo = isSingleVideo;
            _urls = urls;
            _browserIndex = browserIndex;
            _thumbnailWidth = thumbnailWidth;
            _proxy = proxy;
            _stoppedByUser = false;

            // Accounts are loaded and handed to the shared video handler on the calling thread, so
            // the handler is set up before the worker makes its first call.
            AccountManager accountManager = new(appName);
            accountManager.LoadAccounts();
            _videoHandler.SetAccountManager(accountManager);
            _videoHandler.SetAppName(appName);

            // The thread is not marked as background and no reference is kept, so nothing joins
            // it; completion is signalled only through the events.
            Thread thread = new(DoGetPlaylistInfo);
            thread.Start();
        }

        /// <summary>
        /// Any exception thrown outside the per-item try blocks, such as from GetPlaylistInfo, ends
        /// the whole run: OnError receives its message and OnInfoExtracted is not raised. All
        /// events fire on the worker thread.
        /// </summary>
        private void DoGetPlaylistInfo()
        {
            try
            {
                _logger.LogInformation("Treat as single video: {Value}", _treatAsSingleVideo);

                PlaylistResult playlistResult = _treatAsSingleVideo
                    ? DoAddAsSingleVideos() : DoAddAsPlayList();
                OnInfoExtracted?.Invoke(this, playlistResult);
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, ex.Message);
            }
        }

        /// <summary>
        /// Expands each URL into its entries and extracts each entry. A URL whose playlist info is
        /// null raises OnError and is skipped, but the run continues and the final result is still
        /// returned.
        /// </summary>
        private PlaylistResult DoAddAsPlayList()
        {
            PlaylistResult playlistResult = new();
            for (int linkIndex = 0; linkIndex < _urls.Count; linkIndex++)
            {
                // && binds tighter than ||, so this stops if the user asked, or if the licence is
                // not Valid and five URLs are done. With eight URLs and no valid licence, indices
                // 0 to 4 run and the loop breaks at index 5.
                if (_stoppedByUser || _licenceResult != LicenceResult.Valid && linkIndex > 4)
                {
                    break;
                }
                // The same OnProgress event is raised here for URLs and below for entries, so a
                // subscriber sees the total switch between the URL count and the current
                // playlist's entry count.
                OnProgress?.Invoke(this, linkIndex + 1, _urls.Count);

                string url = _urls[linkIndex];
                _logger.LogInformation("Getting info for {Url}", url);
                PlaylistInfo? playlistInfo = _videoHandler.GetPlaylistInfo(url, string.Empty, _licenceResult, _browserIndex);
                if (playlistInfo == null)
                {
                    OnError?.Invoke(this, "Failed to get playlist info.");
                    continue;
                }

                // Entries within a playlist have no licence limit here; only the outer URL count
                // is capped.
                for (int index = 0; index < playlistInfo.PlaylistEntries.Count; index++)
                {
                    if (_stoppedByUser)
                    {
                        break;
                    }
                    OnProgress?.Invoke(this, index + 1, playlistInfo.PlaylistEntries.Count);

                    PlaylistEntry playlistEntry = playlistInfo.PlaylistEntries[index];
                    try
                    {
                        // Only the video link, browser, exe path and proxy vary. The rest is
                        // fixed: English audio, Report on, and empty credentials and playlist
                        // fields.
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

                        // The playlist's artist and title are passed for each entry. A result that
                        // is unsuccessful or has no value is logged and recorded as a failed link
                        // with the handler's message, and the loop moves on.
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
                        // The index is 1-based, so the first entry gets 1; having a value is what
                        // makes IsInPlaylist true on the item.
                        videoResult.Value.PlaylistIndex = index + 1;
                        // The thumbnail is fetched only after a successful extraction. If this
                        // throws, the catch below records the entry as failed, and the item is not
                        // added even though its info was extracted.
                        videoResult.Value.ThumbFilePath = _thumbDownloadHandler.DownloadThumbnail(videoResult.Value.ThumbLink, _thumbnailWidth);

                        if (videoResult != null)
                        {
                            playlistResult.VideoInfos.Add(videoResult.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from one entry is logged and stored as a failed link with
                        // its message, so one bad entry does not end the playlist.
                        _logger.LogError(ex, "Url: {Url}", playlistEntry.Url);
                        playlistResult.FailedLinks.Add(new FailedLink
                        {
                            Link = playlistEntry.Url,
                            Reason = ex.Message
                        });
                    }
                }
            }
            return playlistResult;
        }
        /// <summary>
        /// Treats each URL as one video, passing no artist or title, and collects results and
        /// failures the same way as the playlist path.
        /// </summary>
        private PlaylistResult DoAddAsSingleVideos()
        {
            PlaylistResult playlistResult = new();
            for (int index = 0; index < _urls.Count; index++)
            {
                if (_stoppedByUser)
                {
                    break;
                }
                OnProgress?.Invoke(this, index + 1, _urls.Count);

                // Progress is raised before this check, so with no valid licence and eight URLs
                // the sixth pass reports (6, 8) and then breaks without extracting that URL.
                if (_licenceResult != LicenceResult.Valid && index > 4)
                {
                    break;
                }


                string url = _urls[index];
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
                        VideoLink = url,
                        Proxy = _proxy
                    };

                    var videoResult = _videoHandler.GetVideoItem(options, _licenceResult, null, null, true);
                    if (!videoResult.Success || videoResult.Value == null)
                    {
                        _logger.LogError("Failed to get video info for {Url} {Message}", url, videoResult?.Message);
                        playlistResult.FailedLinks.Add(new FailedLink()
                        {
                            Link = url,
                            Reason = videoResult.Message
                        });
                        continue;
                    }

                    // Null marks the item as standalone, so IsInPlaylist reports false for videos
                    // added on their own.
                    videoResult.Value.PlaylistIndex = null;
                    videoResult.Value.ThumbFilePath = _thumbDownloadHandler.DownloadThumbnail(videoResult.Value.ThumbLink, _thumbnailWidth);
                    if (videoResult != null)
                    {
                        playlistResult.VideoInfos.Add(videoResult.Value);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Url: {Url}", url);
                    playlistResult.FailedLinks.Add(new FailedLink()
                    {
                        Link = url,
                        Reason = ex.Message
                    });
                }
            }
            return playlistResult;
        }   

        /// <summary>
        /// The video handler is not told to stop, so the run ends after the current item, and the
        /// partial result is still delivered through OnInfoExtracted.
        /// </summary>
        public void Stop()
        {
            _stoppedByUser = true;
        }
    }
}
