/*
 * Runs one video item through yt-dlp and, when the item has a conversion profile, then through
 * ffmpeg, reporting progress, errors and completion through three events. Start stores the
 * parameters and runs DoDownload on a new thread. From then on, control moves through process
 * callbacks: the output handlers parse progress, and Process_Exited chooses between moving the
 * file out of the temp folder, retrying up to five times, starting the encode, or raising OnDone.
 * The encode reuses the same handlers, switched by _processType. Fields such as _process, _state,
 * _isStoppedByUser and _downloadedFilePath are shared between the caller's thread and these
 * callbacks, and Stop may arrive at any point.
 */
using System.Diagnostics;
using System.Text;
using Calredex.Common.Extensions;
using Calredex.Common.Helpers;
using Calredex.Common.Models;
using Calredex.Common.Threads;
using Calredex.Downloader.Library.CommandLine;
using Calredex.Downloader.Library.Config;
using Calredex.Downloader.Library.Helpers;
using Calredex.Downloader.Library.ViewModels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calredex.Downloader.Library.Threads.Download;

/// <summary>
/// Results leave this class only through the three events and the State property.
/// </summary>
public class SingleDownloadThread : IThread
{
    /// <summary>
    /// Every raise in this class passes 0 for percentage; the progress text travels in
    /// progressInfo.
    /// </summary>
    public delegate void OnProgressDelegate(object sender, OutputParsed progressInfo, int percentage);
    public delegate void OnErrorDelegate(object sender, string args);
    /// <summary>
    /// After a download, outputFilePath is null unless the download succeeded and the file exists.
    /// After an encode, it is the downloaded file's path whenever that file exists, whatever the
    /// encode's result.
    /// </summary>
    public delegate void OnDoneDelegate(object sender, string info, bool success, string outputFilePath);

    /// <summary>
    /// Each raise uses ?.Invoke, so raising an event with no subscriber does nothing.
    /// </summary>
    public event OnProgressDelegate OnProgress = null!;
    public event OnErrorDelegate OnError = null!;
    public event OnDoneDelegate OnDone = null!;

    public SingleDownloadThreadState State
    {
        get
        {
            return _state;
        }
    }

    /// <summary>
    /// True only while downloading or encoding; Done, Stopped and Error all read as not running.
    /// </summary>
    public bool IsRunning
    {
        get { return _state == SingleDownloadThreadState.Downloading || _state == SingleDownloadThreadState.Encoding; }
    }

    /// <summary>
    /// Collects stderr lines from every process this instance starts; nothing in this class clears
    /// it.
    /// </summary>
    private readonly StringBuilder _errorOutput = new();
    /// <summary>
    /// Holds the command line and stdout lines. DoEncode clears it, so the encode log starts with
    /// the ffmpeg command.
    /// </summary>
    private readonly StringBuilder _output = new();
    /// <summary>
    /// Set from yt-dlp output lines, or from the temp folder or a file-name query, then replaced by
    /// the output-folder path after the move. Probing, encoding and OnDone read it.
    /// </summary>
    private string _downloadedFilePath = string.Empty;
    /// <summary>
    /// The current child process. Stop kills it, and DoDownload and DoEncode dispose the previous
    /// one before creating a new one.
    /// </summary>
    private Process _process = null!;

    private LicenceValidator.LicenceResult _licenceResult = LicenceValidator.LicenceResult.NoKey;
    private bool _isStoppedByUser;
    private SingleDownloadThreadState _state = SingleDownloadThreadState.Downloading;
    private string _programName = "CalredexAudioDownloader";
    private CommandLineResult _commandLineResult = new();
    /// <summary>
    /// Last reported progress text, used to suppress repeats of the same text.
    /// </summary>
    private string _previousProgress = string.Empty;
    private int _retryCount;
    private ProcessType _processType = ProcessType.Download;
    private DownloadParameters _downloadParameters = new();
    private VideoListItem _videoListItem = new();
    /// <summary>
    /// Duration from ffprobe, passed to the ffmpeg progress parser; it stays 0 when the file or the
    /// probe result is missing.
    /// </summary>
    private double _currentFileDuration;
    /// <summary>
    /// Counts parsed lines so that only every fifth line can raise a normal progress update; it is
    /// reset when each process starts.
    /// </summary>
    private int _updateCounter ;
    
    private readonly ILogger<SingleDownloadThread> _logger;
    private readonly IDownloadCommandlineGenerator _downloadCommandlineGenerator;
    private readonly IDownloaderEncodeCommandlineGenerator _downloaderEncodeCommandlineGenerator;
    
    
    public SingleDownloadThread(ILogger<SingleDownloadThread> logger, IDownloadCommandlineGenerator downloadCommandlineGenerator, IDownloaderEncodeCommandlineGenerator downloaderEncodeCommandlineGenerator)
    {
        _logger = logger;
        _downloadCommandlineGenerator = downloadCommandlineGenerator;
        _downloaderEncodeCommandlineGenerator = downloaderEncodeCommandlineGenerator;
    }

    /// <summary>
    /// Returns at once. Start resets the retry count, phase and state, and the work runs on a new
    /// thread.
    /// </summary>
    public void Start(VideoListItem videoListItem, LicenceValidator.LicenceResult licenceResult, string programName, DownloadParameters downloadParameters)
    {
        _licenceResult = licenceResult;
        _programName = programName;
        _downloadParameters = downloadParameters;
        _retryCount = 0;
        _processType = ProcessType.Download;
        _state = SingleDownloadThreadState.Downloading;
        _videoListItem = videoListItem;
        
        
        // DoDownload only starts the process and returns, so this thread ends soon. The rest of
        // the work runs on process event callbacks.
        var thread = new Thread(DoDownload);
        thread.Start();
    }
    
    /// <summary>
    /// Kills the whole process tree. The flag is set before the kill so that the Exited handler
    /// reports a stop and not a failed download that should be retried. With no running process, as
    /// in the wait before a retry or before a new process starts, the flag alone stops the item when
    /// that step comes.
    /// </summary>
    public void Stop()
    {
        // Before any process object exists, Stop returns without setting the flag, so it has no
        // effect on a run that has not yet created its process.
        if (_process == null)
        {
            return;
        }

        _isStoppedByUser = true;
        try
        {
            // HasExited throws InvalidOperationException for a Process object that has been
            // created but not started. The flag stays set, and DoDownload or DoEncode kills the
            // process right after starting it.
            if (_process.HasExited)
            {
                return;
            }
        }
        catch (InvalidOperationException)
        {
            return;
        }

        // Set before the kill, so the state already reads Stopped when Process_Exited runs.
        _state = SingleDownloadThreadState.Stopped;
        _process.Kill(true);
    }
    
    /// <summary>
    /// Lets the owner overwrite the state directly; nothing else is reset.
    /// </summary>
    public void SetState(SingleDownloadThreadState state)
    {
        _state = state;
    }

    /// <summary>
    /// Leaves _currentFileDuration at 0 when the file is missing, ffprobe exits non-zero, or the
    /// JSON has no format section.
    /// </summary>
    private void DoGetDownloadedFileDuration()
    {
        _currentFileDuration = 0;
        if (!File.Exists(_downloadedFilePath))
        {
            return;
        }

        //ffprobe -i "%1" -v quiet -print_format json -show_format -show_streams
        var output = ProcessRunHelper.Run(YoutubeSdkConfig.Instance.FFProbe, $"-i \"{_downloadedFilePath}\" -v quiet -print_format json -show_format -show_streams");
        if (output.ExitCode != 0)
        {
            return;
        }
        
        // Deserialized without a target type, so a JSON object comes back as a JObject, which
        // DoGetDuration reads through dynamic member access.
        var root = JsonConvert.DeserializeObject(output.Output);
        if (root!= null)
        {
            _currentFileDuration = DoGetDuration(root);
        }
    }
    
    /// <summary>
    /// root.format reads the format token dynamically; without one the result is 0, otherwise the
    /// duration field read as a double.
    /// </summary>
    private static double DoGetDuration(dynamic? root)
    {
        var format = root.format;
        if (format == null)
        {
            return 0;
        }
        
        var f = (JObject)format;
        if (f == null)
        {
            return 0;
        }
        
        return f.GetValue<double>("duration");
    }

    /// <summary>
    /// Takes the same arguments as the download command line, passed to the generator's file-name
    /// variant; only DoExtractOutputFileName uses it.
    /// </summary>
    private string DoGetFileNameCommandLine(VideoListItem videoItem)
    {
        return _downloadCommandlineGenerator.GetFileNameCommandline(_programName, videoItem, _licenceResult, _downloadParameters.BrowserIndex, _downloadParameters.OutputFolder, _downloadParameters.CreateSubfolders, _downloadParameters.EmbedCoverArt, _downloadParameters.SkipSponsor,  _downloadParameters.Proxy);
    }

    /// <summary>
    /// Builds the ffmpeg arguments from _downloadedFilePath. The encode only starts after a
    /// successful download, so this is normally the file already moved to the output folder.
    /// </summary>
    private string DoGetEncodeCommandLine(Conversion.VideoConversionProfile videoConversionProfile)
    {
        return _downloaderEncodeCommandlineGenerator.GetEncodeCommandline(videoConversionProfile, _licenceResult, _downloadedFilePath);
    }
    
    /// <summary>
    /// Each matching line overwrites the path, so the last one wins. For example, "[download]
    /// Destination: a.webm" followed by "[ExtractAudio] Destination: a.mp3" leaves a.mp3.
    /// </summary>
    private void DoTryToGetCurrentOutputFilePath(string outputLine)
    {
        if (string.IsNullOrEmpty(outputLine))
        {
            return;
        }
        
        if(outputLine.StartsWith("[download] Destination: "))
        {
            _downloadedFilePath = outputLine.Replace("[download] Destination: ", "").Trim();
            return;
        }
        
        if(outputLine.StartsWith("[ExtractAudio] Destination: "))
        {
            _downloadedFilePath = outputLine.Replace("[ExtractAudio] Destination: ", "").Trim();
            return;
        }
        
        if(outputLine.StartsWith("[EmbedThumbnail] mutagen: Adding thumbnail to "))
        {
            _downloadedFilePath = outputLine.Replace("[EmbedThumbnail] mutagen: Adding thumbnail to ", "").Trim();
            return;
        }

        if(outputLine.StartsWith("[Merger] Merging formats into "))
        {
            // The merger line puts the path in quotes, so the quotes are removed as well.
            _downloadedFilePath = outputLine.Replace("[Merger] Merging formats into ", "").Replace("\"", "").Trim();
        }
    }

    /// <summary>
    /// Stores the whole result because later steps also need its TempFolderPath and
    /// RealOutputFolderPath.
    /// </summary>
    private void DoGetCommandLine(VideoListItem videoItem)
    {
        // https://github.com/yt-dlp/yt-dlp
        _commandLineResult = _downloadCommandlineGenerator.GetDownloadCommandline(_programName, videoItem, _licenceResult, _downloadParameters.BrowserIndex, _downloadParameters.OutputFolder, _downloadParameters.CreateSubfolders, _downloadParameters.EmbedCoverArt, _downloadParameters.SkipSponsor, _downloadParameters.Proxy);
    }

    /// <summary>
    /// Runs on Start's thread for the first attempt, and on the exit-callback thread through
    /// DoRetryDownload for each retry. It resets the per-attempt fields, including the stop flag,
    /// then starts yt-dlp and returns without waiting for it.
    /// </summary>
    private void DoDownload()
    {
        _isStoppedByUser = false;
        _downloadedFilePath = string.Empty;
        _previousProgress = string.Empty;
        _updateCounter = 0;
        _processType = ProcessType.Download;
        
        try
        {
            OnProgress?.Invoke(this, new YtdlpOutputParsed
                                     {
                                         ProgressInfo = "Starting to download"
                                     }, 0);
            
            _logger.LogInformation("Getting info for {Url}", _videoListItem.VideoItem.Url);
    
            // Disposes the process of a previous attempt before replacing it.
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
            
            // Replaces _commandLineResult, whose temp and output folder paths are used by the
            // move, the cleanup and the file-name fallback for this attempt.
            DoGetCommandLine(_videoListItem);
            
            _output.AppendLine(string.Empty);
            _output.AppendLine(_commandLineResult.CommandLine);
            
            _process.OutputDataReceived += Process_OutputDataReceived;
            _process.ErrorDataReceived += Process_ErrorDataReceived;
            // Exited fires because EnableRaisingEvents is set. Everything that follows for this
            // item starts from Process_Exited.
            _process.Exited += Process_Exited;

            _process.StartInfo.Arguments = _commandLineResult.CommandLine;
            _process.Start();
            // Covers a Stop that came after the process object was created but before Start: the
            // HasExited check in Stop threw, so only the flag was set, and the kill happens here.
            if (_isStoppedByUser)
            {
                _process.Kill(true);
            }

            // Asynchronous reading can only begin after Start; the handlers then run on
            // thread-pool threads.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            
        }
        catch (Exception ex)
        {
            // A failure to start raises OnError only. No OnDone follows, and _state keeps its
            // value.
            _logger.LogError(ex, "Url: {Url}", _videoListItem.VideoItem.Url);
            OnError?.Invoke(this, ex.Message);
        }
    }

    /// <summary>
    /// Only the encode phase parses stderr, because ffmpeg progress is read from there. yt-dlp's
    /// stderr is only collected for the log.
    /// </summary>
    private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        if(!string.IsNullOrEmpty(e.Data))
        {
            _errorOutput.AppendLine(e.Data);

            if (_processType == ProcessType.Encode)
            {
                var progress = ProgressParser.ParseFFmpegOutput(e.Data, _currentFileDuration);
                // && binds tighter than ||, so ForceUpdate reports even when stopped, repeated or
                // off the every-fifth-line rhythm. Otherwise a line is reported only if its text
                // is new and known and the counter is 0, 5, 10, and so on.
                if(!_isStoppedByUser && !string.IsNullOrEmpty(progress.ProgressInfo) && _previousProgress != progress.ProgressInfo && _updateCounter % 5 == 0 &&!progress.ProgressInfo.Contains("Unknown") || progress.ForceUpdate)
                {
                    OnProgress?.Invoke(this, progress, 0);
                    _previousProgress = progress.ProgressInfo;
                }

                _updateCounter++;
            }
        }
    }

    private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        if(!string.IsNullOrEmpty(e.Data))
        {
            _output.AppendLine(e.Data);

            // During the download phase, a stdout line can also name the output file, so it is
            // checked for that before the progress is parsed.
            if (_processType == ProcessType.Download)
            {
                DoTryToGetCurrentOutputFilePath(e.Data);
                
                var progress = ProgressParser.ParseYtDlpProgress(e.Data);
                if(!_isStoppedByUser && !string.IsNullOrEmpty(progress.ProgressInfo) && _previousProgress != progress.ProgressInfo && _updateCounter % 5 == 0 && !progress.ProgressInfo.Contains("Unknown") || progress.ForceUpdate)
                {
                    OnProgress?.Invoke(this, progress, 0);
                    _previousProgress = progress.ProgressInfo;
                }
                _updateCounter++;
            }

            // In the encode phase, stdout lines go through the same ffmpeg parser and throttle as
            // stderr and share the same counter, so the every-fifth rule counts lines from both
            // streams.
            if (_processType == ProcessType.Encode)
            {
                var progress = ProgressParser.ParseFFmpegOutput(e.Data, _currentFileDuration);
                if(!_isStoppedByUser && !string.IsNullOrEmpty(progress.ProgressInfo) && _previousProgress != progress.ProgressInfo && _updateCounter % 5 == 0 && !progress.ProgressInfo.Contains("Unknown") || progress.ForceUpdate)
                {
                    OnProgress?.Invoke(this, progress, 0);
                    _previousProgress = progress.ProgressInfo;
                }
                _updateCounter++;
            }
        }
    }

    /// <summary>
    /// Returns the path only if it is set and the file exists at the moment of the call; otherwise
    /// returns null.
    /// </summary>
    private string? DoGetDownloadedFilePath()
    {
        if (string.IsNullOrEmpty(_downloadedFilePath))
        {
            return null;
        }

        if (File.Exists(_downloadedFilePath))
        {
            return _downloadedFilePath;
        }

        return null;
    }

    /// <summary>
    /// Runs on a callback thread when a process ends and drives the next step. For a download, it
    /// settles the file path, classifies the exit, then moves or deletes the temp files and either
    /// retries, encodes or raises OnDone. For an encode, it raises OnDone.
    /// </summary>
    private void Process_Exited(object? sender, EventArgs e)
    {
        var process = sender as Process;
        if (process != null)
        {
            // The parameterless WaitForExit also waits for the redirected streams to reach their
            // end, so every output line, including path lines, has been handled before the exit is
            // processed.
            process.WaitForExit();
            // Unhooks the handlers so that this process raises nothing more into the instance once
            // a new process takes its place.
            process.OutputDataReceived -= Process_OutputDataReceived;
            process.ErrorDataReceived -= Process_ErrorDataReceived;
            process.Exited -= Process_Exited;

            if (_processType == ProcessType.Download)
            {
                if (process.ExitCode == 0)
                {
                    // When yt-dlp exits 0 without any recognized destination line, the path is
                    // recovered from the temp folder or from a file-name query.
                    if (string.IsNullOrEmpty(_downloadedFilePath) || !File.Exists(_downloadedFilePath))
                    {
                        if (!_isStoppedByUser)
                        {
                            OnProgress?.Invoke(this, new YtdlpOutputParsed
                                                     {
                                                         ProgressInfo = "Getting output file name..."
                                                     }, 0);
                            
                            DoExtractOutputFileName();
                        }
                    }
                }
                
                var result = DoHandleExitResult(process);
                if (!result.retry)
                {
                    // The move comes before probing and encoding, so both of them work on the file
                    // in the output folder. A stopped download's partial file goes with the temp
                    // folder.
                    if (result.success)
                    {
                        DoMoveTempFileToOutput();
                    }
                    else
                    {
                        DoDeleteTempFilesAndFolders();
                    }
                    
                    // Runs for every outcome that is not retried. After a stop, the temp folder
                    // has been deleted, so the probe finds no file and the duration stays 0.
                    DoGetDownloadedFileDuration();
                    
                    // The encode takes over the item, so OnDone comes later from the encode's exit
                    // instead of from here.
                    if (!_isStoppedByUser && _videoListItem.VideoItem.VideoConversionProfile != null)
                    {
                        DoEncode(_videoListItem.VideoItem.VideoConversionProfile);
                        return;
                    }

                    _retryCount = 0;
                    // A failure that is not retried can only be a stop, so the success flag alone
                    // chooses between Done and Stopped.
                    _state = result.success ? SingleDownloadThreadState.Done : SingleDownloadThreadState.Stopped;
                    OnDone?.Invoke(this, result.info, result.success, result.success ? DoGetDownloadedFilePath() : null);
                }
                else
                {
                    // Each failed attempt's temp folder is removed before deciding whether to
                    // retry.
                    DoDeleteTempFilesAndFolders();

                    // Counts the retries already made. The first failure sees 0, so
                    // DoRetryDownload runs with counts 1 to 5, and the failure of the sixth
                    // attempt ends here with Error.
                    if (_retryCount >= 5)
                    {
                        _retryCount = 0;
                        _state = SingleDownloadThreadState.Error;
                        _logger.LogError("Download failed. Exit code: {Code}", process.ExitCode);
                        OnDone?.Invoke(this, "Download failed. Exit code: " + process.ExitCode, false, null);
                    }
                    else
                    {
                        // Runs on this exit-callback thread, which sleeps there before the next
                        // attempt starts.
                        DoRetryDownload();
                    }
                }
            }
            else if(_processType == ProcessType.Encode)
            {
                // An encode failure or stop is reported to OnDone as such, with the downloaded file's
                // path.
                var result = DoHandleExitResult(process);
                
                _retryCount = 0;
                OnDone?.Invoke(this, result.info, result.success, DoGetDownloadedFilePath());
            }
        }
    }

    /// <summary>
    /// A delete failure, such as a missing folder or a file still in use, is logged and ignored.
    /// </summary>
    private void DoDeleteTempFilesAndFolders()
    {
        try
        {
            Directory.Delete(_commandLineResult.TempFolderPath, true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(DoDeleteTempFilesAndFolders));
        }
    }

    /// <summary>
    /// Moves the file into the real output folder. When a file with the same name already exists
    /// there, the name from AddIndexToFileName is used instead.
    /// </summary>
    private void DoMoveTempFileToOutput()
    {
        if (File.Exists(_downloadedFilePath))
        {
            var outputFilePath = Path.Combine(_commandLineResult.RealOutputFolderPath, Path.GetFileName(_downloadedFilePath));
            if (File.Exists(outputFilePath))
            {
                outputFilePath = OutputFilePathHelper.AddIndexToFileName(outputFilePath);
            }

            File.Move(_downloadedFilePath, outputFilePath, true);
            // The probe, the encode and OnDone use the moved path from here on.
            _downloadedFilePath = outputFilePath;
            _logger.LogInformation("Moved file to {Path}", outputFilePath);
        }
        
        // Tries the delete up to 10 times and pauses 150 ms after each failure, so it waits at
        // most about 1.5 s. The loop ends as soon as the folder no longer exists.
        int countTries = 0;
        while (Directory.Exists(_commandLineResult.TempFolderPath) && countTries < 10)
        {
            try
            {
                Directory.Delete(_commandLineResult.TempFolderPath, true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(DoMoveTempFileToOutput));
                Thread.Sleep(150);
                countTries++;
                continue;
            }
            
            countTries++;
        }
    }

    /// <summary>
    /// Follows the same pattern as DoDownload, but with ffmpeg. It resets the per-process fields
    /// and switches _processType so the shared handlers parse ffmpeg output, then starts the
    /// process without waiting.
    /// </summary>
    private void DoEncode(Conversion.VideoConversionProfile videoConversionProfile)
    {
        _isStoppedByUser = false;
        _previousProgress = string.Empty;
        _updateCounter = 0;
        _processType = ProcessType.Encode;
        // Cleared so the ffmpeg log holds only this run; _errorOutput keeps the earlier lines.
        _output.Clear();
        _state = SingleDownloadThreadState.Encoding;
        
        try
        {
            OnProgress?.Invoke(this, new YtdlpOutputParsed
                                     {
                                         ProgressInfo = "Starting to encode"
                                     }, 0);
            
            _logger.LogInformation("Encoding {Path}", _downloadedFilePath);
    
            _process?.Dispose();
            _process = new Process
            {
                StartInfo =
                {
                    FileName = YoutubeSdkConfig.Instance.FFmpeg,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                },
                EnableRaisingEvents = true
            };
            
            var commandlineResult = DoGetEncodeCommandLine(videoConversionProfile);

            _output.AppendLine(string.Empty);
            _output.AppendLine(commandlineResult);
            
            _process.OutputDataReceived += Process_OutputDataReceived;
            _process.ErrorDataReceived += Process_ErrorDataReceived;
            _process.Exited += Process_Exited;

            _process.StartInfo.Arguments = commandlineResult;
            _process.Start();
            // The same late-stop check as in DoDownload.
            if (_isStoppedByUser)
            {
                _process.Kill(true);
            }

            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            
        }
        catch (Exception ex)
        {
            // As in DoDownload, a start failure raises OnError and no OnDone follows.
            _logger.LogError(ex, "File: {File}", _downloadedFilePath);
            OnError?.Invoke(this, ex.Message);
        }
    }

    /// <summary>
    /// Takes the first file found in the temp folder; only if that folder is empty does it ask
    /// yt-dlp for the file name. On any failure, _downloadedFilePath keeps its value.
    /// </summary>
    private void DoExtractOutputFileName()
    {
        try
        {
            var tmpFolderPath = _commandLineResult.TempFolderPath;
            if (string.IsNullOrEmpty(tmpFolderPath))
            {
                _logger.LogError("Temp folder path is empty for: {Url}", _videoListItem.VideoItem.Url);
                return;
            }

            var files = Directory.GetFiles(tmpFolderPath, "*", SearchOption.TopDirectoryOnly);
            if (files.Length > 0)
            {
                // With several files, which one GetFiles lists first depends on the file system.
                _downloadedFilePath = files[0];
                return;
            }

            var getFilenameCommandLine = DoGetFileNameCommandLine(_videoListItem);
            var processOutput = ProcessRunHelper.Run("\"" + YoutubeSdkConfig.Instance.YoutubeDlPath + "\"", getFilenameCommandLine);
            if (processOutput.ExitCode == 0)
            {
                // The trimmed stdout is taken as the path as it is; it is not checked for
                // existence here.
                var path = processOutput.Output.Trim();
                if (string.IsNullOrEmpty(path))
                {
                    _logger.LogError("Failed to get filename output for: {Url}", _videoListItem.VideoItem.Url);
                    return;
                }

                _downloadedFilePath = path;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get filename output for: {Url}", _videoListItem.VideoItem.Url);
        }
    }

    /// <summary>
    /// Waits longer before each attempt: 1 s after the first failure, 2 s after the second, up to 5
    /// s, which adds up to 15 s over five retries.
    /// </summary>
    private void DoRetryDownload()
    {
        _retryCount++;
        _logger.LogInformation("Retry count: {Count}", _retryCount);
        _logger.LogInformation("Retrying to download for {Url}", _videoListItem.VideoItem.Url);
        OnProgress?.Invoke(this, new YtdlpOutputParsed
                                 {
                                     ProgressInfo = $"Retrying to download {_retryCount}/5"
                                 }, 0);

        Thread.Sleep(1000 * _retryCount);
        // A Stop during the sleep sets the flag, which is checked here before DoDownload resets
        // it.
        if (_isStoppedByUser)
        {
            _state = SingleDownloadThreadState.Stopped;
            OnDone?.Invoke(this, "Stopped by user", false, null);
            return;
        }

        // DoDownload returns once the new process has started. This exit handler then returns, and
        // the next attempt's exit arrives in a new callback.
        DoDownload();
    }

    /// <summary>
    /// Sorts an exit into three cases: exit code 0 is success, a non-zero exit after Stop is a
    /// stop, and any other non-zero exit is a failure that is retried for downloads and final for
    /// encodes. It also sets _state and writes the collected output to the backend logs; the
    /// callers here read only retry, info and success.
    /// </summary>
    private (bool retry, string info, bool success, string? outputFilePath) DoHandleExitResult(Process? process)
    {
        
        var fileNameForLog = _processType == ProcessType.Download ? "yt-dlp" : "ffmpeg";
        // Exit code 0 takes precedence over the stop flag, so a process that finished just as Stop
        // came is reported as a success.
        if (process!.ExitCode == 0)
        {
            LogHelper.WriteBackendOutput(_programName, fileNameForLog, _output.ToString(), "success");
            
            // Done is set after an encode too. After a download, Process_Exited may move the state
            // on to Encoding.
            _state = SingleDownloadThreadState.Done;

            return (false, "Downloaded with success", true, DoGetDownloadedFilePath());
        }
        
        if (_isStoppedByUser)
        {
            _logger.LogInformation("Stopped by user.");
            _state = SingleDownloadThreadState.Stopped;
            LogHelper.WriteBackendOutput(_programName, fileNameForLog, _errorOutput.ToString(), "error");
            LogHelper.WriteBackendOutput(_programName, fileNameForLog, _output.ToString(), "error");
            return (false, "Stopped by user", false, null);
        }

        LogHelper.WriteBackendOutput(_programName, fileNameForLog, _errorOutput.ToString(), "error");
        LogHelper.WriteBackendOutput(_programName, fileNameForLog, _output.ToString(), "error");
        if (_processType == ProcessType.Download)
        {
            _state = SingleDownloadThreadState.Error;
            _logger.LogError("Download failed. Exit code: {Code}", process.ExitCode);
            return (true, "Download failed. Exit code: " + process.ExitCode, false, null);
        }
        
        _state = SingleDownloadThreadState.Error;
        _logger.LogError("Encode failed. Exit code: {Code}", process.ExitCode);
        return (false, "Encode failed. Exit code: " + process.ExitCode, false, null);
    }
}
