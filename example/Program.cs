/*
 * A command-line example that runs one download from start to finish through the form-based
 * libraries. It loads settings and opens an owner form. Once that form is shown, it loads the
 * licence, reports the device id and checks for updates. It then gets the video information,
 * downloads the chosen stream, optionally applying a conversion preset, and exits. Each step
 * starts the next from a thread event that BeginInvoke passes back to the owner form. Every path
 * ends in DoFinish, which exits two seconds later. CALREDEX_SERVICES_URL, when set, points every
 * service endpoint at one base address.
 */
using Calredex.Common.Helpers;
using Calredex.Common.Licence;
using Calredex.Common.Threads;
using Calredex.Downloader.Library.CommandLine;
using Calredex.Downloader.Library.Config;
using Calredex.Downloader.Library.Conversion;
using Calredex.Downloader.Library.Handlers;
using Calredex.Downloader.Library.Helpers;
using Calredex.Downloader.Library.Threads.Download;
using Calredex.Downloader.Library.Threads.VideoInfo;
using Calredex.Downloader.Library.Update;
using Calredex.Downloader.Library.ViewModels;
using Calredex.Downloader.Library.ViewModels.SingleVideo;
using Calredex.Forms;
using Calredex.LicenceValidator;
using Calredex.VideoDownloader.Library.Commandline;
using Calredex.VideoDownloader.Library.Constants;
using Calredex.VideoDownloader.Library.Settings;
using Microsoft.Extensions.Logging;

namespace CalredexExample;

/// <summary>
/// Joins the libraries the way the video downloader does: CalredexExample.exe link [preset identity]
/// </summary>
public static class Program
{
    private static readonly string AppName = VideoDownloaderConstants.AppName;
    private static ILoggerFactory _loggerFactory = null!;
    private static Form _owner = null!;
    private static CalredexMainForm _mainForm = null!;
    /// <summary>
    /// Set from the command line. The other fields are set once in Main before the message loop
    /// starts.
    /// </summary>
    private static string _url = string.Empty;
    private static string? _presetIdentity;

    [STAThread]
    public static int Main(string[] args)
    {
        // Exit code 2 marks a usage error. 0 is returned once the message loop ends, whatever the
        // download's outcome.
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: CalredexExample.exe <video link> [conversion preset identity]");
            return 2;
        }

        _url = args[0];
        _presetIdentity = args.Length > 1 ? args[1] : null;
        // A base of X gives X/update.json for updates and X/report for device id reports. When the
        // variable is unset or empty, the built-in endpoints are kept.
        string? servicesUrl = Environment.GetEnvironmentVariable("CALREDEX_SERVICES_URL");
        if (!string.IsNullOrEmpty(servicesUrl))
        {
            VideoDownloaderConstants.UpdateUrl = servicesUrl + "/update.json";
            ConstantHelper.FeedbackServiceUrl = servicesUrl;
            ConstantHelper.DeviceIdReportUrl = servicesUrl + "/report";
            ApiHelper.ServiceUrl = servicesUrl;
            YtdlpUpdateExtractHelper.YtdlpReleasesPage = servicesUrl + "/ytdlp.json";
        }

        // The {Date} placeholder gives one log file per day under the app data folder.
        _loggerFactory = LoggerFactory.Create(builder => builder.AddFile(
            Path.Combine(DirectoryHelper.AppDataFolder(AppName), "logs", "log-{Date}.txt")));
        // The tools are found by name on PATH rather than by full path.
        YoutubeSdkConfig.Instance.YoutubeDlPath = "yt-dlp";
        YoutubeSdkConfig.Instance.FFmpeg = "ffmpeg";
        YoutubeSdkConfig.Instance.FFProbe = "ffprobe";

        var screen = Screen.PrimaryScreen;
        // Settings must be loaded before the owner form reads its saved location and size from
        // them.
        SettingsManager.LoadSettings(screen.Bounds.Width, screen.Bounds.Height, screen.DeviceName);
        _owner = new Form
        {
            Text = "Calredex example", StartPosition = FormStartPosition.Manual,
            Location = SettingsManager.Settings.FormLocation, Size = SettingsManager.Settings.FormSize
        };
        _mainForm = new CalredexMainForm(new UpdateCheckThread(_loggerFactory.CreateLogger<UpdateCheckThread>()), _owner);
        // Work starts on Shown, when the form's handle exists, so the BeginInvoke calls below have
        // a target.
        _owner.Shown += (_, _) => DoCheckForUpdate();
        // Blocks until Application.Exit or the window closes. The logger factory is disposed
        // afterwards so buffered log lines are written.
        Application.Run(_owner);
        _loggerFactory.Dispose();
        return 0;
    }

    private static void DoLog(string message, bool error = false)
    {
        // Each message goes both to the console and to the main form's log.
        Console.WriteLine((error ? "error: " : "info: ") + message);
        if (error)
        {
            _mainForm.AddErrorLog(message);
        }
        else
        {
            _mainForm.AddInfoLog(message);
        }
    }

    private static void DoCheckForUpdate()
    {
        // The licence must be loaded before anything reads LicenceData.LicenceResult.
        _mainForm.DoLoadLicence(VideoDownloaderConstants.AppNo, AppName);
        _mainForm.ReportDeviceId(_mainForm.LicenceData.UserName, VideoDownloaderConstants.ProgramSlug);
        DoLog($"Licence: {_mainForm.LicenceData.LicenceResult}");
        _mainForm.ShowProgressForm("Checking for updates...", ProgressBarStyle.Marquee, false, ProgressFormAction.UpdateCheck, _ => { });
        // Handlers are attached before Start, and BeginInvoke moves each continuation from the
        // worker thread to the UI thread.
        _mainForm.UpdateCheckThread.OnSuccess += (_, info) => _owner.BeginInvoke(() =>
        {
            // A false result from HandleNewVersion is logged as "latest version". Either way, the
            // run goes on to fetch the video information.
            if (!_mainForm.HandleNewVersion(info))
            {
                DoLog("This is the latest version.");
            }

            DoGetInfo();
        });
        // CalredexMainForm's own handler logs the failure and gives the owner back first.
        _mainForm.UpdateCheckThread.OnError += (_, _) => _owner.BeginInvoke(DoGetInfo);
        _mainForm.UpdateCheckThread.Start(VideoDownloaderConstants.UpdateUrl);
    }

    private static void DoGetInfo()
    {
        var licenceResult = _mainForm.LicenceData.LicenceResult;
        // An unlicensed run stops when no downloads remain for the day. The count is only raised
        // in DoDownload, when the download starts.
        if (licenceResult != LicenceResult.Valid && new DailyActionLimitor().GetRemainingActionCount(AppName,
                VideoDownloaderConstants.DownloadCountKey, VideoDownloaderConstants.MaxDailyDownloadCount) == 0)
        {
            DoLog($"The free version downloads {VideoDownloaderConstants.MaxDailyDownloadCount} videos a day. "
                  + $"Buy a licence for more: {VideoDownloaderConstants.PurchaseUrl}", true);
            DoFinish();
            return;
        }

        var infoThread = new VideoInfoExtractThread(_loggerFactory.CreateLogger<VideoInfoExtractThread>(),
            new VideoHandler(_loggerFactory.CreateLogger<VideoHandler>()),
            new ThumbDownloadHandler(_loggerFactory.CreateLogger<ThumbDownloadHandler>()));
        // Cancelling stops the info thread, logs the cancel as an error and ends the run.
        _mainForm.ShowProgressForm("Getting video information...", ProgressBarStyle.Marquee, true, ProgressFormAction.VideoInfo, _ =>
        {
            infoThread.Stop();
            DoLog("Cancelled.", true);
            DoFinish();
        });
        infoThread.OnInfoExtracted += (_, videoItem) => _owner.BeginInvoke(() => DoDownload(videoItem));
        infoThread.OnError += (_, message) => _owner.BeginInvoke(() =>
        {
            DoLog(message, true);
            DoFinish();
        });
        // Passes the licence result and the saved browser and proxy settings to the info thread.
        infoThread.Start(AppName, _url, licenceResult, SettingsManager.Settings.Browser, 100, SettingsManager.Settings.Proxy);
    }

    private static void DoDownload(VideoItem videoItem)
    {
        var settings = SettingsManager.Settings;
        // The info dialog is closed and the owner re-enabled before the log window shows the
        // download's lines.
        _mainForm.ProgressForm.Close();
        _owner.Enabled = true;
        _mainForm.ShowLogForm();
        // When no stream has the preferred display name, FindIndex returns -1 and Max falls back
        // to the first stream.
        string streamName = PreferedFormatHelper.GetPreferedFormatIndex(videoItem.VideoStreams, settings.PreferedFormat, settings.PreferedQuality);
        videoItem.SelectedVideoStreamIndex = Math.Max(0, videoItem.VideoStreams.FindIndex(s => s.DisplayName == streamName));
        DoLog($"{videoItem.Title}: downloading {videoItem.SelectedVideoStream.DisplayName}");
        // A preset identity given on the command line must match one of the default profiles, or
        // the run ends. Without one, no conversion profile is set here.
        if (_presetIdentity != null)
        {
            videoItem.VideoConversionProfile = ConversionProfileManager.Instance.DefaultProfiles.FirstOrDefault(p => p.Identity == _presetIdentity);
            if (videoItem.VideoConversionProfile == null)
            {
                DoLog($"No conversion preset {_presetIdentity}.", true);
                DoFinish();
                return;
            }
        }

        var licenceResult = _mainForm.LicenceData.LicenceResult;
        var downloadThread = new DownloadThread(_loggerFactory.CreateLogger<DownloadThread>(),
            new DownloadCommandlineGenerator(), new DownloaderEncodeCommandlineGenerator())
        {
            VideoItems = [new VideoListItem { Id = Guid.NewGuid(), VideoItem = videoItem }]
        };
        // Progress lines, errors and each item's result are all logged. OnDone's success flag
        // decides between info and error.
        downloadThread.OnProgress += (_, progress, _, _) => DoLog(progress.ProgressInfo);
        downloadThread.OnError += (_, message, _) => DoLog(message, true);
        downloadThread.OnDone += (_, info, success, _) => DoLog(info, !success);
        // DoFinish touches forms, so it is queued onto the UI thread.
        downloadThread.OnAllDone += _ =>
        {
            DoLog($"All done. The files are in {settings.OutputFolder}");
            _owner.BeginInvoke(DoFinish);
        };
        // Unlicensed runs use up one of the day's downloads when the download starts, not when it
        // succeeds.
        if (licenceResult != LicenceResult.Valid)
        {
            new DailyActionLimitor().IncreaseDailyActionCount(AppName, VideoDownloaderConstants.DownloadCountKey,
                VideoDownloaderConstants.MaxDailyDownloadCount);
        }

        // Output folder and options come from the saved settings. SponsorBlock is passed as
        // SkipSponsor.
        downloadThread.Start(licenceResult, AppName, new DownloadParameters
        {
            OutputFolder = settings.OutputFolder, BrowserIndex = settings.Browser, Proxy = settings.Proxy,
            EmbedCoverArt = settings.EmbedCoverArt, CreateSubfolders = settings.CreateSubfolders, SkipSponsor = settings.SponsorBlock
        });
    }

    private static void DoFinish()
    {
        _mainForm.ProgressForm.Close();
        _owner.Enabled = true;
        var timer = new System.Windows.Forms.Timer { Interval = 2000 };
        timer.Tick += (_, _) => Application.Exit();
        timer.Start();
    }
}
