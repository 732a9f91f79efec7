/*
 * Runs a queue of video items one at a time through an external downloader process and, when an
 * item has a conversion profile, through an ffmpeg encode. It reports progress, per-item results
 * and the end of the queue through events. Start launches a worker thread that calls DoDownload
 * for the first item. From then on, each process's Exited handler decides whether to move the
 * file, encode, retry or advance, and DoProcessNextVideo chains to the next item from that
 * callback. The index, process type, file path, output buffers, retry count and stop flags all
 * describe the current item and are reset whenever a download or encode step starts. Stop kills
 * the running process tree and sets flags that the exit handler and the retry wait check.
 */
using System.Diagnostics;
using System.Text;
using Calredex.Common.Extensions;
using Calredex.Common.Helpers;
using Calredex.Common.Models;
using Calredex.Common.Threads;
using Calredex.Downloader.Library.CommandLine;
using Calredex.Downloader.Library.Config;
using Calredex.Downloader.Library.Conversion;
using Calredex.Downloader.Library.ViewModels;
using Calredex.LicenceValidator;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Calredex.Downloader.Library.Threads.Download;

/// <summary>
/// Events are raised on the worker thread or on process callback threads, so subscribers must
/// marshal to a UI thread themselves. The one exception is OnAllDone for an empty list, which Start
/// raises on the caller's thread.
/// </summary>
public class DownloadThread : IThread
{
    #region Delegates

    public delegate void OnAllDoneDelegate(object sender);

    /// <summary>
    /// success is true only for an exit code of 0; a user stop and a failed download or encode both
    /// report false. id is the current item's VideoListItem.Id.
    /// </summary>
    public delegate void OnDoneDelegate(object sender, string info, bool success, Guid id);

    public delegate void OnErrorDelegate(object sender, string args, Guid id);

    /// <summary>
    /// This class passes 0 as percentage on every call.
    /// </summary>
    public delegate void OnProgressDelegate(object sender, OutputParsed progressInfo, int percentage, Guid id);

    #endregion

    #region Properties

    /// <summary>
    /// Stays -1 until Start. After that it points into VideoItems, and it equals VideoItems.Count
    /// once the last item has been passed.
    /// </summary>
    private int _index = -1;

    /// <summary>
    /// Must be filled before Start, which reads Count once to decide whether to run at all.
    /// </summary>
    public List<VideoListItem> VideoItems { get; set; } = [];
    /// <summary>
    /// The single running process, download or encode. Each step disposes it and replaces it.
    /// </summary>
    private Process? _process;
    /// <summary>
    /// Holds stderr lines. Both buffers are cleared at each step, and DoHandleExitResult logs
    /// _output on success and this buffer otherwise.
    /// </summary>
    private readonly StringBuilder _errorOutput = new();
    private readonly StringBuilder _output = new();
    /// <summary>
    /// Set by Stop and cleared again at the start of DoDownload and DoEncode.
    /// </summary>
    private bool _isStoppedByUser;
    private bool _isDone;
    public bool IsDone => _isDone;
    private string _downloadedFilePath = string.Empty;
    /// <summary>
    /// Counts retries of the current item's download. Every path that moves to another item resets
    /// it to 0.
    /// </summary>
    private int _retryCount;
    private LicenceResult _licenceResult = LicenceResult.NoKey;
    private string _programName = "CalredexAudioDownloader";
    private CommandLineResult _commandLineResult = new();
    /// <summary>
    /// Chooses which parser the data handlers use and which branch Process_Exited takes.
    /// </summary>
    private ProcessType _processType;
    /// <summary>
    /// Holds the last progress text sent, so an identical line is not raised twice.
    /// </summary>
    private string _previousProgress = string.Empty;
    /// <summary>
    /// Holds ffprobe's format duration for the downloaded file, used to turn ffmpeg output into
    /// progress. It is 0 when unknown.
    /// </summary>
    private double _currentFileDuration;
    /// <summary>
    /// Counts every non-empty output line of the current step, so normal progress is raised at most
    /// on every fifth line.
    /// </summary>
    private int _updateCounter;
    private readonly ILogger<DownloadThread> _logger;
    private readonly IDownloadCommandlineGenerator _downloadCommandlineGenerator;
    private readonly IDownloaderEncodeCommandlineGenerator _downloaderEncodeCommandlineGenerator;
    private DownloadParameters _downloadParameters = new();

    #endregion

    #region Events

    public event OnProgressDelegate? OnProgress;

    public event OnErrorDelegate? OnError;

    public event OnDoneDelegate? OnDone;

    public event OnAllDoneDelegate? OnAllDone;

    #endregion

    #region Constructor

    public DownloadThread(ILogger<DownloadThread> logger, IDownloadCommandlineGenerator downloadCommandlineGenerator,
        IDownloaderEncodeCommandlineGenerator downloaderEncodeCommandlineGenerator)
    {
        _logger = logger;
        _downloadCommandlineGenerator = downloadCommandlineGenerator;
        _downloaderEncodeCommandlineGenerator = downloaderEncodeCommandlineGenerator;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Replaces the licence, program name and parameters on each call. A non-empty list is
    /// processed on a new thread and Start returns at once.
    /// </summary>
    public void Start(LicenceResult licenceResult, string programName,
        DownloadParameters downloadParameters)
    {
        _licenceResult = licenceResult;
        _programName = programName;
        _downloadParameters = downloadParameters;

        _retryCount = 0;
        _processType = ProcessType.Download;
        if (VideoItems.Count > 0)
        {
            _index = 0;
            var downloadThread = new Thread(DoDownload);
            downloadThread.Start();
        }
        else
        {
            _isDone = true;
            OnAllDone?.Invoke(this);
        }
    }

    /// <summary>
    /// Only flips IsDone. It neither kills a process nor stops the queue from advancing.
    /// </summary>
    public void MarkAsInactive()
    {
        _isDone = true;
    }

    /// <summary>
    /// Kill(true) also ends the running process's children. Setting the flags before the kill lets
    /// the Exited handler see the stop; with no running process, as in the wait before a retry or
    /// before a new process starts, the flags alone stop the item when that step comes.
    /// </summary>
    public void Stop()
    {
        if (_process == null) return;
        _isStoppedByUser = true;
        _isDone = true;
        try
        {
            // HasExited throws when the Process object has not been started yet. Returning here
            // keeps the flags set, so the check right after Start in DoDownload or DoEncode kills
            // the new process.
            if (_process.HasExited) return;
        }
        catch (InvalidOperationException)
        {
            return;
        }
        _process.Kill(true);
    }

    /// <summary>
    /// Runs ffprobe on the downloaded file with JSON output. The duration stays 0 when the file is
    /// missing, ffprobe exits non-zero, or the JSON has no format section.
    /// </summary>
    private void DoGetDownloadedFileDuration()
    {
        _currentFileDuration = 0;
        if (File.Exists(_downloadedFilePath))
        {
            var ffProbeResult = ProcessRunHelper.Run(YoutubeSdkConfig.Instance.FFProbe,
                "-i \"" + _downloadedFilePath + "\" -v quiet -print_format json -show_format -show_streams");
            if (ffProbeResult.ExitCode == 0)
            {
                var jsonResult = JsonConvert.DeserializeObject(ffProbeResult.Output);
                if (jsonResult != null) _currentFileDuration = DoGetDuration(jsonResult);
            }
        }
    }

    /// <summary>
    /// root is the untyped result of JsonConvert.DeserializeObject; its format member is cast to a
    /// JObject. The conversion of the duration value is left to the GetValue&lt;double&gt;
    /// extension.
    /// </summary>
    private static double DoGetDuration(dynamic root)
    {
        var format = root.format;
        if (format == null) return 0;
        var jObject = (Newtonsoft.Json.Linq.JObject)format;
        if (jObject == null) return 0;
        return jObject.GetValue<double>("duration");
    }

    /// <summary>
    /// Uses the same parameters as the download command line, so the name printed matches the file
    /// the download step would write.
    /// </summary>
    private string DoGetFileNameCommandLine(VideoListItem videoItem)
    {
        return _downloadCommandlineGenerator.GetFileNameCommandline(_programName, videoItem, _licenceResult
            , _downloadParameters.BrowserIndex
            , _downloadParameters.OutputFolder, _downloadParameters.CreateSubfolders
            , _downloadParameters.EmbedCoverArt, _downloadParameters.SkipSponsor
            , _downloadParameters.Proxy);
    }

    private string DoGetEncodeCommandLine(VideoConversionProfile videoConversionProfile)
    {
        return _downloaderEncodeCommandlineGenerator.GetEncodeCommandline(videoConversionProfile, _licenceResult,
            _downloadedFilePath);
    }

    /// <summary>
    /// Returns the Id of the current item and requires _index to be within VideoItems.
    /// </summary>
    private Guid DoGetCurrentItemId()
    {
        return VideoItems[_index].Id;
    }

    private void DoGetCommandLine(VideoListItem videoItem)
    {
        // The result is stored, not returned, because later steps read its TempFolderPath and
        // RealOutputFolderPath to move or delete files.
        _commandLineResult = _downloadCommandlineGenerator.GetDownloadCommandline(_programName, videoItem,
            _licenceResult, _downloadParameters.BrowserIndex,
            _downloadParameters.OutputFolder, _downloadParameters.CreateSubfolders,
            _downloadParameters.EmbedCoverArt, _downloadParameters.SkipSponsor,
            _downloadParameters.Proxy);
    }

    /// <summary>
    /// Each recognised line overwrites the path, so the last one wins: a Destination line followed
    /// by an ExtractAudio line leaves the extracted audio path. For a Merger line such as [Merger]
    /// Merging formats into "C:\t\a.mkv", the quotes are removed to give C:\t\a.mkv.
    /// </summary>
    private void DoTryToGetCurrentOutputFilePath(string outputLine)
    {
        if (string.IsNullOrEmpty(outputLine)) return;
        if (outputLine.StartsWith("[download] Destination: "))
            _downloadedFilePath = outputLine.Replace("[download] Destination: ", "").Trim();
        else if (outputLine.StartsWith("[ExtractAudio] Destination: "))
            _downloadedFilePath = outputLine.Replace("[ExtractAudio] Destination: ", "").Trim();
        else if (outputLine.StartsWith("[EmbedThumbnail] mutagen: Adding thumbnail to "))
            _downloadedFilePath = outputLine.Replace("[EmbedThumbnail] mutagen: Adding thumbnail to ", "").Trim();
        else if (outputLine.StartsWith("[Merger] Merging formats into "))
            _downloadedFilePath = outputLine.Replace("[Merger] Merging formats into ", "").Replace("\"", "").Trim();
    }

    /// <summary>
    /// Runs on Start's thread for the first item and on the Exited callback for later items and
    /// retries. It returns as soon as output reading begins; the item's outcome is handled in
    /// Process_Exited.
    /// </summary>
    private void DoDownload()
    {
        _isStoppedByUser = false;
        _downloadedFilePath = string.Empty;
        _previousProgress = string.Empty;
        _updateCounter = 0;
        _processType = ProcessType.Download;
        _output.Clear();
        _errorOutput.Clear();
        // The item is read before the try block so the catch can log its Url.
        var item = VideoItems[_index];
        try
        {
            OnProgress?.Invoke(this, new YtdlpOutputParsed { ProgressInfo = "Starting to download" }, 0,
                DoGetCurrentItemId());

            _logger.LogInformation("Getting info for {Url}", item.VideoItem.Url);
            // The previous step's process is disposed only here, when it is replaced.
            _process?.Dispose();
            _process = new Process
            {
                StartInfo =
                    {
                        FileName = YoutubeSdkConfig.Instance.YoutubeDlPath,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        LoadUserProfile = true
                    },
                EnableRaisingEvents = true
            };

            DoGetCommandLine(item);
            // A blank line and the command line head the output that DoHandleExitResult later
            // writes to the backend log.
            _output.AppendLine(string.Empty);
            _output.AppendLine(_commandLineResult.CommandLine);
            _process.OutputDataReceived += Process_OutputDataReceived;
            _process.ErrorDataReceived += Process_ErrorDataReceived;
            // Handlers are attached before Start, and EnableRaisingEvents is set, so Exited fires
            // even for a process that ends immediately.
            _process.Exited += Process_Exited;
            _process.StartInfo.Arguments = _commandLineResult.CommandLine;
            _process.Start();
            // A Stop that arrives after the process was created but before it started cannot kill
            // it, so the stop is applied here.
            if (_isStoppedByUser) _process.Kill(true);
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Download exception for: {Url}", item.VideoItem.Url);
            // A process that cannot be launched counts as a finished item: OnError is raised
            // instead of OnDone, and the queue moves on without a retry.
            OnError?.Invoke(this, e.Message, DoGetCurrentItemId());
            _retryCount = 0;
            DoProcessNextVideo();
        }
    }

    /// <summary>
    /// ffmpeg writes its progress to stderr, so only in Encode mode are stderr lines parsed. In
    /// Download mode they are only collected for the error log.
    /// </summary>
    private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data)) return;
        _errorOutput.AppendLine(e.Data);
        if (_processType == ProcessType.Encode)
        {
            var info = ProgressParser.ParseFFmpegOutput(e.Data, _currentFileDuration);
            // && binds tighter than ||, so ForceUpdate sends an update even when stopped, repeated
            // or off the throttle. Otherwise only lines seen at counter 0, 5, 10 and so on can be
            // sent.
            if (!_isStoppedByUser && !string.IsNullOrEmpty(info.ProgressInfo) && _previousProgress != info.ProgressInfo
                && _updateCounter % 5 == 0 && !info.ProgressInfo.Contains("Unknown") || info.ForceUpdate)
            {
                OnProgress?.Invoke(this, info, 0, DoGetCurrentItemId());
                _previousProgress = info.ProgressInfo;
            }

            _updateCounter++;
        }
    }

    private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data)) return;
        _output.AppendLine(e.Data);
        if (_processType == ProcessType.Download)
        {
            // The file path is captured from every stdout line, including those never shown as
            // progress.
            DoTryToGetCurrentOutputFilePath(e.Data);
            var info = ProgressParser.ParseYtDlpProgress(e.Data);
            if (!_isStoppedByUser && !string.IsNullOrEmpty(info.ProgressInfo) && _previousProgress != info.ProgressInfo
                && _updateCounter % 5 == 0 && !info.ProgressInfo.Contains("Unknown") || info.ForceUpdate)
            {
                OnProgress?.Invoke(this, info, 0, DoGetCurrentItemId());
                _previousProgress = info.ProgressInfo;
            }

            _updateCounter++;
        }

        // Encode output can also arrive on stdout and goes through the same ffmpeg parsing and
        // throttling as stderr.
        if (_processType == ProcessType.Encode)
        {
            var info = ProgressParser.ParseFFmpegOutput(e.Data, _currentFileDuration);
            if (!_isStoppedByUser && !string.IsNullOrEmpty(info.ProgressInfo) && _previousProgress != info.ProgressInfo
                && _updateCounter % 5 == 0 && !info.ProgressInfo.Contains("Unknown") || info.ForceUpdate)
            {
                OnProgress?.Invoke(this, info, 0, DoGetCurrentItemId());
                _previousProgress = info.ProgressInfo;
            }

            _updateCounter++;
        }
    }


    /// <summary>
    /// Called on a process callback thread. WaitForExit without a timeout also waits for the
    /// redirected streams to be read to the end, so the buffers are complete before the result is
    /// judged.
    /// </summary>
    private void Process_Exited(object? sender, EventArgs e)
    {
        if (sender is not Process proc) return;
        proc.WaitForExit();

        // Remove the handler to avoid memory leaks
        proc.OutputDataReceived -= Process_OutputDataReceived;
        proc.ErrorDataReceived -= Process_ErrorDataReceived;
        proc.Exited -= Process_Exited;

        // Use the function to get the output file name if  it is not already set
        if (string.IsNullOrEmpty(_downloadedFilePath) || !File.Exists(_downloadedFilePath))
        {
            OnProgress?.Invoke(this, new YtdlpOutputParsed { ProgressInfo = "Getting output file name..." }, 0,
                DoGetCurrentItemId());
            // Falls back to the temp folder contents, or to asking the downloader for the name,
            // when no output line gave an existing file.
            DoExtractOutputFileName();
        }

        var videoItem = VideoItems[_index];
        if (_processType == ProcessType.Download)
        {
            // A return of false means success or a user stop; true means a failure that may be
            // retried.
            if (!DoHandleExitResult(proc))
            {
                // Move the temp file to its output folder, it was created in the temp folder to avoid invalid filename characters; a stopped download's partial file goes with the temp folder
                if (proc.ExitCode == 0) DoMoveTempFileToOutput();
                else DoDeleteTempFilesAndFolders();
                // Get duration of the file to have the progress % for encoding
                DoGetDownloadedFileDuration();
                // Prepare encoding
                if (!_isStoppedByUser && videoItem.VideoItem.VideoConversionProfile != null)
                {
                    DoEncode(videoItem.VideoItem.VideoConversionProfile);
                    return;
                }

                _retryCount = 0;
                DoProcessNextVideo();
            }
            else
            {
                // Delete temp files and folders
                DoDeleteTempFilesAndFolders();

                // The limit is checked before retrying: failures at counts 0 to 4 retry after
                // waits of 1 s up to 5 s, and the failure at count 5 moves on. That makes at most
                // six attempts per item.
                if (_retryCount >= 5)
                {
                    _retryCount = 0;
                    DoProcessNextVideo();
                    return;
                }

                DoRetryDownload();
            }
        }
        else if (_processType == ProcessType.Encode)
        {
            // An encode is never retried. Its result is only reported, and the queue advances
            // whatever the exit code.
            DoHandleExitResult(proc);
            _retryCount = 0;
            DoProcessNextVideo();
        }
    }

    /// <summary>
    /// Removes the whole temp folder recursively. Any failure, such as a missing or empty path, is
    /// logged and swallowed so the queue keeps running.
    /// </summary>
    private void DoDeleteTempFilesAndFolders()
    {
        try
        {
            Directory.Delete(_commandLineResult.TempFolderPath, true);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, nameof(DoDeleteTempFilesAndFolders));
        }
    }

    /// <summary>
    /// Does nothing when the downloaded file is gone, which leaves the temp folder in place.
    /// </summary>
    private void DoMoveTempFileToOutput()
    {
        if (File.Exists(_downloadedFilePath))
        {
            var videoFilePath = Path.Combine(_commandLineResult.RealOutputFolderPath,
                Path.GetFileName(_downloadedFilePath));
            // A name clash in the output folder is resolved by
            // OutputFilePathHelper.AddIndexToFileName before the move.
            if (File.Exists(videoFilePath)) videoFilePath = OutputFilePathHelper.AddIndexToFileName(videoFilePath);
            File.Move(_downloadedFilePath, videoFilePath, true);
            // The path is updated so ffprobe and the encode step read the file at its final
            // location.
            _downloadedFilePath = videoFilePath;
            _logger.LogInformation("Moved file to {Value}", videoFilePath);
            // Delete now empty temp folder
            Directory.Delete(_commandLineResult.TempFolderPath, true);
        }
    }


    /// <summary>
    /// Mirrors DoDownload for ffmpeg: it resets the per-step state and starts the process on the
    /// callback thread. It reads the input path from _downloadedFilePath through
    /// DoGetEncodeCommandLine.
    /// </summary>
    private void DoEncode(VideoConversionProfile videoConversionProfile)
    {
        _isStoppedByUser = false;
        _previousProgress = string.Empty;
        _updateCounter = 0;
        _processType = ProcessType.Encode;
        _output.Clear();
        _errorOutput.Clear();

        try
        {
            OnProgress?.Invoke(this, new YtdlpOutputParsed { ProgressInfo = "Starting to encode" }, 0,
                DoGetCurrentItemId());

            _logger.LogInformation("Encoding {FilePath}", _downloadedFilePath);
            _process?.Dispose();
            _process = new Process
            {
                StartInfo =
                    {
                        FileName = YoutubeSdkConfig.Instance.FFmpeg, UseShellExecute = false,
                        RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    },
                EnableRaisingEvents = true
            };

            var commandLine = DoGetEncodeCommandLine(videoConversionProfile);
            _output.AppendLine(string.Empty);
            _output.AppendLine(commandLine);
            _process.OutputDataReceived += Process_OutputDataReceived;
            _process.ErrorDataReceived += Process_ErrorDataReceived;
            _process.Exited += Process_Exited;
            _process.StartInfo.Arguments = commandLine;
            _process.Start();
            if (_isStoppedByUser) _process.Kill(true);
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Encoding failed for: {File}", _downloadedFilePath);
            OnError?.Invoke(this, e.Message, DoGetCurrentItemId());
            _retryCount = 0;
            DoProcessNextVideo();
        }
    }

    /// <summary>
    /// Leaves _downloadedFilePath unchanged when no temp folder is known, when the downloader gives
    /// no name, or when anything throws. Every failure is only logged.
    /// </summary>
    private void DoExtractOutputFileName()
    {
        try
        {
            var folderPath = _commandLineResult.TempFolderPath;
            if (string.IsNullOrEmpty(folderPath))
            {
                _logger.LogError("Temp folder path is empty for: {Url}", VideoItems[_index].VideoItem.Url);
                return;
            }

            // The download was successful, the single file should be in the temp folder, get this single file name, this name is with working file name characters 
            var files = Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly);
            // Takes the first file returned from the temp folder, on the basis that a finished
            // download leaves a single file there.
            if (files.Length > 0)
            {
                _downloadedFilePath = files[0];
                return;
            }

            // No file was found, use the command-line to get the output file name, this file name could have invalid filename characters, so we can't use it directly
            // but use it to get the filename only
            var commandLine = DoGetFileNameCommandLine(VideoItems[_index]);
            // The executable path is quoted because it is passed as a file name to
            // ProcessRunHelper.Run.
            var result = ProcessRunHelper.Run($"\"{YoutubeSdkConfig.Instance.YoutubeDlPath}\"", commandLine);
            if (result.ExitCode == 0)
            {
                var filename = result.Output.Trim();
                if (string.IsNullOrEmpty(filename))
                {
                    _logger.LogError("Failed to get filename output for: {Url}", VideoItems[_index].VideoItem.Url);
                }
                else
                {
                    // This name comes from the downloader and may not exist on disk, so later
                    // File.Exists checks can skip moving and probing it.
                    _downloadedFilePath = filename;
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to get filename output for: {Url}", VideoItems[_index].VideoItem.Url);
        }
    }

    /// <summary>
    /// Backs off linearly, sleeping 1 s times the new retry count, and blocks the callback thread
    /// while it waits.
    /// </summary>
    private void DoRetryDownload()
    {
        _retryCount++;
        _logger.LogInformation("Retry count: {Count}", _retryCount);
        _logger.LogInformation("Retrying to download for {Index}", _index);
        OnProgress?.Invoke(this, new YtdlpOutputParsed { ProgressInfo = "Retrying to download" }, 0,
            DoGetCurrentItemId());
        Thread.Sleep(1000 * _retryCount);
        if (_isStoppedByUser)
        {
            // A stop during the wait ends the queue here: the item reports a stop, and no next
            // item or OnAllDone follows.
            OnDone?.Invoke(this, "Stopped by user", false, DoGetCurrentItemId());
            return;
        }
        DoDownload();
    }

    /// <summary>
    /// After a user stop this returns without raising OnAllDone; IsDone is already true because
    /// Stop set it. The start-failure catch blocks also call it, so repeated start failures nest
    /// calls.
    /// </summary>
    private void DoProcessNextVideo()
    {
        if (_isStoppedByUser) return;
        _index++;
        if (_index < VideoItems.Count)
        {
            _logger.LogInformation("Running next item {Index}", _index);
            DoDownload();
        }
        else
        {
            _logger.LogInformation("All done.");
            _isDone = true;
            OnAllDone?.Invoke(this);
        }
    }

    /// <summary>
    /// Reports the step's result through OnDone and writes the backend log. It labels the log
    /// yt-dlp or ffmpeg by process type.
    /// </summary>
    private bool DoHandleExitResult(Process process)
    {
        var type = _processType == ProcessType.Download ? "yt-dlp" : "ffmpeg";
        // Exit code 0 is checked before the stop flag, so a process that finishes cleanly despite
        // Stop still reports success.
        if (process.ExitCode == 0)
        {
            LogHelper.WriteBackendOutput(_programName, type, _output.ToString(), "success");
            if (_processType == ProcessType.Download)
                OnDone?.Invoke(this, "Downloaded with success", true, DoGetCurrentItemId());
            else
                OnDone?.Invoke(this, "Downloaded and encoded with success", true, DoGetCurrentItemId());
            return false;
        }

        // A user stop returns false so the caller does not retry it.
        if (_isStoppedByUser)
        {
            _logger.LogInformation("Stopped by user.");
            OnDone?.Invoke(this, "Stopped by user", false, DoGetCurrentItemId());
            LogHelper.WriteBackendOutput(_programName, type, _errorOutput.ToString(), "error");
            return false;
        }

        if (_processType == ProcessType.Download)
        {
            _logger.LogError("Download failed. Exit code: {Code}", process.ExitCode);
            OnDone?.Invoke(this, "Download failed", false, DoGetCurrentItemId());
        }
        else
        {
            _logger.LogError("Encode failed. Exit code: {Code}", process.ExitCode);
            OnDone?.Invoke(this, "Encode failed", false, DoGetCurrentItemId());
        }

        LogHelper.WriteBackendOutput(_programName, type, _errorOutput.ToString(), "error");
        // Only an unstopped, non-zero exit returns true, which the download branch treats as
        // retryable.
        return true;
    }

    #endregion
}
