/*
 * Builds VideoItem and PlaylistInfo objects by running yt-dlp with JSON command lines and reading
 * the JSON it prints. GetVideoItem checks CacheService first, then runs yt-dlp through DoRunYtdlp.
 * If that fails, it falls back to ApiHelper's stored JSON. DoCreateVideoItem then turns the JSON
 * into video, audio and subtitle lists. GetPlaylistInfo reads a playlist's entries and shortens
 * the list for unlicensed use. A stored account, when SetAccountManager has supplied one, replaces
 * the credentials or browser the caller passes. _process is shared between DoRunYtdlp and Stop, so
 * Stop can end a run from another thread.
 */
using System.Diagnostics;
using Calredex.Common.Account;
using Calredex.Common.Extensions;
using Calredex.Common.Helpers;
using Calredex.Common.Models;
using Calredex.Downloader.Library.CommandLine;
using Calredex.Downloader.Library.Config;
using Calredex.Downloader.Library.Helpers;
using Calredex.Downloader.Library.Services;
using Calredex.Downloader.Library.ViewModels.Options;
using Calredex.Downloader.Library.ViewModels.Playlist;
using Calredex.Downloader.Library.ViewModels.SingleVideo;
using Calredex.LicenceValidator;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stream = Calredex.Downloader.Library.ViewModels.SingleVideo.Stream;

namespace Calredex.Downloader.Library.Handlers;

/// <summary>
/// Reads video and playlist information with yt-dlp's JSON output for the info threads.
/// </summary>
public class VideoHandler
{
    private readonly ILogger<VideoHandler> _logger;
    /// <summary>
    /// Stays null until SetAccountManager is called. While null, GetVideoItem uses the credentials
    /// in options, and GetPlaylistInfo passes no user name or password.
    /// </summary>
    private AccountManager? _accountManager;
    /// <summary>
    /// Passed to LogHelper with every run's output. It is empty until SetAppName is called.
    /// </summary>
    private string _appName = string.Empty;
    /// <summary>
    /// The yt-dlp process now running. The started callback in DoRunYtdlp sets it, and it is
    /// cleared once the run returns, so Stop can only act during a run.
    /// </summary>
    private Process? _process;

    public VideoHandler(ILogger<VideoHandler> logger)
    {
        _logger = logger;
    }

    public void SetAccountManager(AccountManager accountManager)
    {
        _accountManager = accountManager;
    }

    public void SetAppName(string appName)
    {
        _appName = appName;
    }

    /// <summary>
    /// Ends a running yt-dlp.
    /// </summary>
    public void Stop()
    {
        // Any exception from checking or ending the process is logged, not passed to the caller.
        try
        {
            if (_process != null && !_process.HasExited)
            {
                // Kill(true) ends the whole process tree, so processes that yt-dlp started end
                // too.
                _process.Kill(true);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(Stop));
        }
    }

    /// <summary>
    /// Returns the cached item for the link when options.Db has one. Otherwise it runs yt-dlp, and
    /// only a successfully built item is cached. A missing VideoLink is treated as an empty link.
    /// </summary>
    public Result<VideoItem> GetVideoItem(Options options, LicenceResult licenceResult, string? artist = null,
        string? album = null, bool checkPlaylist = false)
    {
        string link = options.VideoLink ?? string.Empty;
        var cachedItem = CacheService.GetVideoItem(link, options.Db);
        if (cachedItem != null)
        {
            return new Result<VideoItem> { Success = true, Value = cachedItem.VideoItem };
        }

        var account = _accountManager?.GetFromUrl(link);
        // When an account matches the link's host, it replaces options completely: a browser
        // account gives only a browser name, and a password account gives only its user name and
        // password.
        string userName = account == null ? options.UserName ?? string.Empty : account.UserName;
        string password = account == null ? options.Password ?? string.Empty : account.Password;
        // account.Browser + 1 skips the leading "None" of ConstantHelper.Browsers, so Browser 0
        // picks Browsers[1].
        string browser = account == null ? options.Browser ?? string.Empty
            : account.AccountType == AccountType.Browser ? ConstantHelper.Browsers[account.Browser + 1] : string.Empty;

        var arguments = CommandlineHelper.GetSingleVideoJsonCommandline(link, userName, password,
            options.Proxy ?? string.Empty, browser, licenceResult);
        var result = DoRunYtdlp(options.Exe ?? YoutubeSdkConfig.Instance.YoutubeDlPath, arguments);
        // yt-dlp can print other lines as well, so only the first line that starts with '{' is
        // taken as the JSON document.
        string json = result.Output.Split('\n').FirstOrDefault(line => line.StartsWith("{")) ?? string.Empty;
        // A nonzero exit code or a missing JSON line triggers a retry with ApiHelper's stored JSON
        // for the link. The call fails, with yt-dlp's ERROR lines, only when that is empty too.
        if (result.ExitCode != 0 || string.IsNullOrEmpty(json))
        {
            json = ApiHelper.GetLinkFromCache(link);
            if (string.IsNullOrEmpty(json))
            {
                if (options.Report)
                {
                    ApiHelper.ReportFailedExraction(link);
                }

                return new Result<VideoItem> { Success = false, Message = DoGetErrorMessage(result.ErrorOutput) };
            }
        }

        var root = JObject.Parse(json);
        // With checkPlaylist, any non-empty "playlist" field fails the call before the item is
        // built, so nothing is cached.
        if (checkPlaylist && DoGetString(root, "playlist") != string.Empty)
        {
            return new Result<VideoItem>
            {
                Success = false,
                Message = "This link is part of a playlist. Add it as a playlist to get all of its videos."
            };
        }

        var videoItem = DoCreateVideoItem(root, link, options.AudioLanguage, artist, album);
        CacheService.SetVideoItem(new SingleVideoInfo { CreatedAt = DateTime.Now, VideoItem = videoItem }, options.Db);
        return new Result<VideoItem> { Success = true, Value = videoItem };
    }

    /// <summary>
    /// A browser account replaces browserIndex with its own index + 1, and a password account sends
    /// its credentials. Returns null after logging when yt-dlp fails or prints nothing.
    /// </summary>
    public PlaylistInfo? GetPlaylistInfo(string url, string browser, LicenceResult licenceResult, int browserIndex)
    {
        var account = _accountManager?.GetFromUrl(url);
        bool withPassword = account != null && account.AccountType != AccountType.Browser;
        if (account != null && account.AccountType == AccountType.Browser)
        {
            browserIndex = account.Browser + 1;
        }

        var arguments = CommandlineHelper.GetPlaylistJsonCommandline(url, withPassword ? account!.UserName : string.Empty,
            withPassword ? account!.Password : string.Empty, string.Empty, browser, licenceResult, browserIndex);
        var result = DoRunYtdlp(YoutubeSdkConfig.Instance.YoutubeDlPath, arguments);
        if (result.ExitCode != 0 || string.IsNullOrWhiteSpace(result.Output))
        {
            _logger.LogError("Failed to get playlist info for {Url}: {Message}", url, DoGetErrorMessage(result.ErrorOutput));
            return null;
        }

        // Unlike GetVideoItem, the whole output is parsed as one JSON object.
        var root = JObject.Parse(result.Output);
        var playlistInfo = new PlaylistInfo
        {
            Title = DoGetString(root, "title"),
            Artist = TagExtractHelper.FallbackArtist(root) ?? string.Empty,
            Url = url
        };

        // A missing "entries" field gives no entries. An entry's url falls back to webpage_url. A
        // non-numeric duration becomes 0, and a fractional one is truncated, so 12.7 gives 12.
        foreach (var entry in root["entries"]?.Children<JObject>() ?? [])
        {
            playlistInfo.PlaylistEntries.Add(new PlaylistEntry
            {
                Title = DoGetString(entry, "title"),
                Url = DoGetString(entry, "url") is { Length: > 0 } entryUrl ? entryUrl : DoGetString(entry, "webpage_url"),
                Duration = (long)(entry["duration"]?.Type is JTokenType.Integer or JTokenType.Float ? (double)entry["duration"]! : 0)
            });
        }

        // Without a valid licence, only the first ConstantsHelper.MaxPlayListItem entries are
        // kept.
        if (licenceResult != LicenceResult.Valid && playlistInfo.PlaylistEntries.Count > ConstantsHelper.MaxPlayListItem)
        {
            playlistInfo.PlaylistEntries = playlistInfo.PlaylistEntries.Take(ConstantsHelper.MaxPlayListItem).ToList();
        }

        return playlistInfo;
    }

    /// <summary>
    /// Caller-given artist and album take priority over what TagExtractHelper reads from the title.
    /// The uploader is the last fallback for the artist.
    /// </summary>
    private VideoItem DoCreateVideoItem(JObject root, string link, string? audioLanguage, string? artist, string? album)
    {
        string title = DoGetString(root, "title");
        string uploader = TagExtractHelper.FallbackArtist(root) ?? string.Empty;
        var videoItem = new VideoItem
        {
            Url = link,
            Title = title,
            Uploader = uploader,
            UploadDate = DoGetString(root, "upload_date"),
            Duration = DoGetString(root, "duration_string") is { Length: > 0 } duration ? duration : DoGetString(root, "duration"),
            ThumbLink = DoGetString(root, "thumbnail"),
            Artist = !string.IsNullOrEmpty(artist) ? artist! : TagExtractHelper.GetArtist(title, true),
            Album = !string.IsNullOrEmpty(album) ? album! : TagExtractHelper.GetAlbum(title, true)
        };
        if (string.IsNullOrEmpty(videoItem.Artist))
        {
            videoItem.Artist = uploader;
        }

        // Reversing puts the end of yt-dlp's format list first; yt-dlp lists formats from worst to
        // best, so the best come first.
        var formats = (root["formats"]?.Children<JObject>() ?? []).Reverse().ToList();
        // A format whose vcodec is not None counts as video, including one with a missing vcodec.
        // Audio formats have vcodec None and an acodec. A format with both codecs None goes into
        // neither list.
        var videoFormats = formats.Where(f => DoGetString(f, "vcodec") != ConstantHelper.None).ToList();
        var audioFormats = formats.Where(f => DoGetString(f, "vcodec") == ConstantHelper.None
                                              && DoGetString(f, "acodec") != ConstantHelper.None).ToList();

        // The video list starts with a generic Best Quality entry using the root's ext. It then
        // gets one Best Quality entry each for mp4 and webm when a video format has that
        // extension.
        DoAddBestStream(videoItem.VideoStreams, "Best Quality", FormatIdHelper.GetBestVideoFormatId(string.Empty), DoGetString(root, "ext"));
        foreach (var extension in new[] { "mp4", "webm" })
        {
            if (videoFormats.Any(f => DoGetString(f, "ext") == extension))
            {
                DoAddBestStream(videoItem.VideoStreams, "Best Quality - " + extension.ToUpperInvariant(),
                    FormatIdHelper.GetBestVideoFormatId(extension), extension);
            }
        }

        foreach (var format in videoFormats)
        {
            string extension = DoGetString(format, "ext");
            // A format without audio is flagged for a separate audio download. webm video is
            // paired with the webm audio id, and every other extension with the mp4 one.
            bool videoOnly = DoGetString(format, "acodec") == ConstantHelper.None;
            var stream = DoCreateStream(format, videoOnly ? StreamType.VideoOnly : StreamType.VideoAndAudio);
            stream.NeedsSeperateVideoDownload = videoOnly;
            if (videoOnly)
            {
                stream.SeperateAudioFormatId = extension == "webm" ? ConstantHelper.SeparateFormatIdForWebm : ConstantHelper.SeparateFormatIdForMp4;
            }

            // The name is the resolution, or the format id when there is no resolution, plus the
            // extension, such as "1920x1080 - MP4".
            DoAddUnique(videoItem.VideoStreams, stream,
                $"{(stream.Resolution.Length > 0 ? stream.Resolution : stream.FormatId)} - {extension.ToUpperInvariant()}");
            videoItem.AddVideoExtension(extension);
        }

        // Takes the extension of the first audio format after the reversal, or empty when there
        // are no audio formats.
        DoAddBestStream(videoItem.AudioStreams, "Best Quality", FormatIdHelper.GetBestAudioFormatId(string.Empty),
            audioFormats.Select(f => DoGetString(f, "ext")).FirstOrDefault() ?? string.Empty, StreamType.AudioOnly);
        foreach (var format in audioFormats)
        {
            string extension = DoGetString(format, "ext");
            var stream = DoCreateStream(format, StreamType.AudioOnly);
            string name = extension == "webm" ? ConstantHelper.SeparateFormatNameForWebm : ConstantHelper.SeparateFormatNameForMp4;
            string language = stream.Language.Length > 0 ? $" ({stream.Language})" : string.Empty;
            // A bitrate of 128.6 with language "en" gives "<name> - 129 kbps (en)". Without a
            // language, the bracket part is left out.
            DoAddUnique(videoItem.AudioStreams, stream, $"{name} - {Math.Round(stream.Bitrate)} kbps{language}");
            videoItem.AddAudioExtension(extension);
        }

        videoItem.FilterAudioExtensions();
        // Takes the first audio stream whose language starts with audioLanguage, ignoring case.
        // With no match or no audioLanguage, FindIndex returns -1 and Max turns it into index 0.
        int languageIndex = videoItem.AudioStreams.FindIndex(s => !string.IsNullOrEmpty(audioLanguage)
            && s.Language.StartsWith(audioLanguage!, StringComparison.OrdinalIgnoreCase));
        videoItem.SelectedAudioStreamIndex = Math.Max(0, languageIndex);

        // The None entry comes first, so the list always offers "no subtitles". Each language then
        // takes the url of its first track, or null.
        videoItem.SubtitleStreams.Add(new SubtitleStream { LanguageCode = ConstantHelper.None });
        foreach (var subtitle in (root["subtitles"] as JObject)?.Properties() ?? [])
        {
            videoItem.SubtitleStreams.Add(new SubtitleStream
            {
                LanguageCode = subtitle.Name,
                Url = (string?)subtitle.Value.First?["url"]
            });
        }

        return videoItem;
    }

    /// <summary>
    /// Best entries carry a selector format id from FormatIdHelper rather than a single format, and
    /// default to video with audio.
    /// </summary>
    private static void DoAddBestStream(List<Stream> streams, string displayName, string formatId, string extension,
        StreamType streamType = StreamType.VideoAndAudio)
    {
        streams.Add(new Stream
        {
            DisplayName = displayName,
            FormatId = formatId,
            OutputFileExt = extension,
            StreamType = streamType
        });
    }

    private static Stream DoCreateStream(JObject format, StreamType streamType)
    {
        // Prefers total bitrate (tbr), then video (vbr), then audio (abr). A missing or
        // non-numeric value gives 0.
        var bitrate = format["tbr"] ?? format["vbr"] ?? format["abr"];
        return new Stream
        {
            StreamType = streamType,
            Resolution = DoGetString(format, "resolution"),
            FormatId = DoGetString(format, "format_id"),
            OutputFileExt = DoGetString(format, "ext"),
            Bitrate = bitrate?.Type is JTokenType.Integer or JTokenType.Float ? (double)bitrate : 0,
            Language = DoGetString(format, "language")
        };
    }

    /// <summary>
    /// Adds the stream under the display name, or with its format id after the name when the name
    /// is taken.
    /// </summary>
    private static void DoAddUnique(List<Stream> streams, Stream stream, string displayName)
    {
        // Only exact duplicates are renamed. A second "1280x720 - MP4" with format id 136 becomes
        // "1280x720 - MP4 (136)".
        stream.DisplayName = streams.Any(s => s.DisplayName == displayName) ? $"{displayName} ({stream.FormatId})" : displayName;
        streams.Add(stream);
    }

    /// <summary>
    /// Missing or null fields read as "", so callers compare against the empty string, not null.
    /// </summary>
    private static string DoGetString(JObject jObject, string name) => jObject.GetValue<string>(name) ?? string.Empty;

    /// <summary>
    /// Keeps only stderr lines that start with "ERROR:", joined by newlines. When there are none,
    /// the whole stderr is returned trimmed.
    /// </summary>
    private static string DoGetErrorMessage(string errorOutput)
    {
        var errors = errorOutput.Split('\n').Where(line => line.StartsWith("ERROR:")).ToList();
        return (errors.Count > 0 ? string.Join(Environment.NewLine, errors) : errorOutput).Trim();
    }

    /// <summary>
    /// Blocks until yt-dlp exits. The arguments and both outputs go to LogHelper, tagged success or
    /// error by exit code.
    /// </summary>
    private ProcessRunResult DoRunYtdlp(string exe, string arguments)
    {
        _logger.LogInformation("Running {Exe} {Arguments}", exe, arguments);
        var result = ProcessRunHelper.Run(exe, arguments, process => _process = process);
        _process = null;
        LogHelper.WriteBackendOutput(_appName, "yt-dlp", arguments + Environment.NewLine + result.Output + result.ErrorOutput,
            result.ExitCode == 0 ? "success" : "error");
        return result;
    }
}
