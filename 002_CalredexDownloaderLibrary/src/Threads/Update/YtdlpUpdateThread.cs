/*
 * Updates a yt-dlp executable on a background thread, reporting steps through OnProgress and
 * ending with OnDone or OnError. Start checks the licence and that the file exists on the caller's
 * thread, so those outcomes are raised synchronously before any worker starts. The worker first
 * runs the executable with -U. Only if that exits non-zero does it compare the local version with
 * the latest one from YtdlpUpdateExtractHelper. When they differ, it downloads the new file
 * through YtdlpUpdateDownloader and copies it over the executable. Each Start creates a new
 * thread.
 */
using Microsoft.Extensions.Logging;
using Calredex.Downloader.Library.Update;
using Calredex.Common.Helpers;
using Calredex.Common.Threads;
using Calredex.LicenceValidator;

namespace Calredex.Downloader.Library.Threads.Update
{
    public class YtdlpUpdateThread(ILogger<YtdlpUpdateThread> logger,
      YtdlpUpdateExtractHelper ytdlpUpdateExtractHelper, YtdlpUpdateDownloader ytdlpUpdateDownloader) : IThread
    {
        private readonly YtdlpUpdateDownloader _ytdlpUpdateDownloader = ytdlpUpdateDownloader;
        private readonly YtdlpUpdateExtractHelper _ytdlpUpdateExtractHelper = ytdlpUpdateExtractHelper;
        private readonly ILogger<YtdlpUpdateThread> _logger = logger;
        public delegate void OnDoneDelegate(object sender, string message);
        public event OnDoneDelegate? OnDone;
        public delegate void OnErrorDelegate(object sender, string errorMessage);
        public event OnErrorDelegate? OnError;
        public delegate void OnProgressDelegate(object sender, string message, bool downloading, int downloadProgress);
        public event OnProgressDelegate? OnProgress;
        private string _ytDlpFilePath = string.Empty;

        public void Start(string ytDlpFilePath, LicenceResult licenceResult)
        {
            // Allow new version check only for licenced copies
            if (licenceResult != LicenceResult.Valid)
            {
                OnDone?.Invoke(this, $"No auto update checks for unlicenced copies.");
                return;
            }

            if (!File.Exists(ytDlpFilePath))
            {
                _logger.LogError("Unable to find {0}", ytDlpFilePath);
                OnError?.Invoke(this, $"Unable to find yt-dlp.exe");
                return;
            }
            _ytDlpFilePath = ytDlpFilePath;
            var t = new Thread(DoUpdateYtdlp);
            t.Start();
        }

        private void DoUpdateYtdlp()
        {
            try
            {
                _logger.LogInformation("Checking yt-dlp.exe update.");
                OnProgress?.Invoke(this, "Checking yt-dlp update...", false, 0);
                var updateResult = ProcessRunHelper.Run($"\"{_ytDlpFilePath}\"", "-U");
                // An exit code of 0 from -U ends the run with the success message at the bottom;
                // any other code falls through to the manual version check and download.
                if (updateResult.ExitCode != 0)
                {
                    OnProgress?.Invoke(this, "Getting local version...", false, 0);
                    var localVersion = ProcessRunHelper.Run($"\"{_ytDlpFilePath}\"", "--version");
                    if (localVersion.ExitCode != 0)
                    {
                        OnError?.Invoke(this, localVersion.Output);
                        return;
                    }
                    var localVersionString = localVersion.Output.Trim();
                    OnProgress?.Invoke(this, "Getting remote version...", false, 0);
                    var helperResponse = _ytdlpUpdateExtractHelper.ExtractLatestVersion();
                    if (helperResponse == null)
                    {
                        OnError?.Invoke(this, "Unable to extract remote version.");
                        return;
                    }

                    // Versions are compared as exact strings after trimming the local output, so
                    // any difference, not only an older local copy, triggers a download.
                    if (localVersionString == helperResponse.LatestVersion)
                    {
                        OnDone?.Invoke(this, "You already have the latest version.");
                        return;
                    }
                    OnProgress?.Invoke(this, "Downloading remote version...", true, 0);

                    var tempFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + ".tmp";
                    // Progress values are truncated to int, so a reported 42.7 becomes 42.
                    var progress = new Progress<float>(progress =>
                    {
                        OnProgress?.Invoke(this, "Downloading remote version...", true, (int)progress);
                    });
                    // Wait blocks the worker until the download ends; a failure surfaces as an
                    // AggregateException caught below, and its message is what OnError receives.
                    _ytdlpUpdateDownloader.DownloadFileAsync(helperResponse.DownloadUrl, tempFileName, progress).Wait();
                    if (!File.Exists(tempFileName))
                    {
                        OnError?.Invoke(this, "Unable to download update.");
                        return;
                    }
                    try
                    {
                        // Overwrites the executable in place; the finally deletes the temp file
                        // whether or not the copy succeeds, and a copy failure reaches OnError
                        // through the outer catch.
                        File.Copy(tempFileName, _ytDlpFilePath, true);
                    }
                    finally
                    {
                        File.Delete(tempFileName);
                    }
                    OnDone?.Invoke(this, $"Downloaded the update.");
                    return;
                }
                OnDone?.Invoke(this, $"Update check successful.");
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, e.Message);
            }
        }

        /// <summary>
        /// Does nothing, so a running update cannot be cancelled.
        /// </summary>
        public void Stop()
        {
        }
    }
}
