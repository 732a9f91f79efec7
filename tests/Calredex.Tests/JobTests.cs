/*
 * Covers exporting and importing the download list, the refusal of yt-dlp updates for an
 * unlicensed copy, writing tags and splitting titles, and settings that persist and re-centre on
 * each screen. It also covers choosing a preferred stream and building the yt-dlp command line.
 * Background jobs report through OnDone and OnError, which are bridged into TaskCompletionSources
 * and waited on. Tests that need app data use a fresh app name and delete its folder in finally,
 * so settings and accounts do not carry over between runs.
 */
using System.Drawing;
using Calredex.Common.Helpers;
using Calredex.Downloader.Library.Helpers;
using Calredex.Downloader.Library.Threads.Exim;
using Calredex.Downloader.Library.Threads.Update;
using Calredex.Downloader.Library.Update;
using Calredex.Downloader.Library.ViewModels;
using Calredex.Downloader.Library.ViewModels.SingleVideo;
using Calredex.VideoDownloader.Library.Commandline;
using Calredex.VideoDownloader.Library.Constants;
using Calredex.VideoDownloader.Library.Settings;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using Stream = Calredex.Downloader.Library.ViewModels.SingleVideo.Stream;

namespace Calredex.Tests;

public class JobTests
{
    [Fact]
    public void Exported_items_are_imported_with_their_fields_and_thumbnails()
    {
        string folderPath = Directory.CreateTempSubdirectory().FullName;
        string thumbFilePath = Path.Combine(folderPath, "thumb.jpg");
        // Three thumbnail bytes allow a byte-for-byte check after import, and the second item has
        // no thumbnail.
        File.WriteAllBytes(thumbFilePath, [1, 2, 3]);
        var items = new List<VideoListItem>
        {
            new() { Id = Guid.NewGuid(), VideoItem = new VideoItem { Url = "http://a.example/1", Title = "One", ThumbFilePath = thumbFilePath,
                VideoStreams = [new Stream { FormatId = "22", Resolution = "1280x720" }], AudioStreams = [new()], SubtitleStreams = [new()] } },
            new() { Id = Guid.NewGuid(), VideoItem = new VideoItem { Url = "http://a.example/2", Title = "Two", Artist = "Band",
                VideoStreams = [new()], AudioStreams = [new()], SubtitleStreams = [new()] } }
        };
        string exportFilePath = Path.Combine(folderPath, "items.dat");

        var exported = new TaskCompletionSource<string>();
        var exportThread = new ExportItemsThread();
        exportThread.OnDone += (_, path) => exported.TrySetResult(path);
        exportThread.Start(items, exportFilePath);
        Assert.Equal(exportFilePath, Wait.For(exported));

        var imported = new TaskCompletionSource<List<VideoListItem>>();
        var importThread = new ImportItemsThread();
        importThread.OnDone += (_, list) => imported.TrySetResult(list);
        importThread.Start(exportFilePath);
        var result = Wait.For(imported);

        // Ids, URLs, titles and artists come back in the same order.
        Assert.Equal(items.Select(i => (i.Id, i.VideoItem.Url, i.VideoItem.Title, i.VideoItem.Artist)),
            result.Select(i => (i.Id, i.VideoItem.Url, i.VideoItem.Title, i.VideoItem.Artist)));
        Assert.Equal("1280x720", result[0].VideoItem.VideoStreams[0].Resolution);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(result[0].VideoItem.ThumbFilePath));
        // The item exported without a thumbnail comes back with an empty thumbnail file rather
        // than no path.
        Assert.Empty(File.ReadAllBytes(result[1].VideoItem.ThumbFilePath));

        var exportError = new TaskCompletionSource<string>();
        var failingExport = new ExportItemsThread();
        failingExport.OnError += (_, message) => exportError.TrySetResult(message);
        // A folder that does not exist makes the export fail, and the error message includes
        // "missing".
        failingExport.Start(items, Path.Combine(folderPath, "missing", "items.dat"));
        Assert.Contains("missing", Wait.For(exportError));
    }

    [Fact]
    public void YtdlpUpdateThread_refuses_an_unlicensed_copy()
    {
        var thread = new YtdlpUpdateThread(NullLogger<YtdlpUpdateThread>.Instance,
            new YtdlpUpdateExtractHelper(NullLogger<YtdlpUpdateExtractHelper>.Instance),
            new YtdlpUpdateDownloader(NullLogger<YtdlpUpdateDownloader>.Instance));
        string? message = null;
        bool progressed = false;
        thread.OnDone += (_, m) => message = m;
        thread.OnProgress += (_, _, _, _) => progressed = true;

        // The message is checked right after Start, so OnDone has to fire before Start returns.
        thread.Start("/usr/bin/yt-dlp", Wait.LicenceHere);

        Assert.Equal("No auto update checks for unlicenced copies.", message);
        // Half a second lets any late progress event arrive, and none should.
        Thread.Sleep(500);
        Assert.False(progressed);
    }

    [Fact]
    public void TagWriteHelper_writes_tags_and_leaves_unreadable_files_alone()
    {
        string folderPath = Directory.CreateTempSubdirectory().FullName;
        string filePath = Path.Combine(folderPath, "video.mp4");
        // The value is discarded; only the access to StandIn.SiteUrl matters before video.mp4 is
        // copied from StandIn.FolderPath.
        _ = StandIn.SiteUrl;
        File.Copy(Path.Combine(StandIn.FolderPath, "video.mp4"), filePath);

        // A return of 0 means the tags were written, and ffprobe then reads them back.
        Assert.Equal(0, TagWriteHelper.WriteTags(filePath, "Song", "Band", "Record"));
        string tags = StandIn.RunTool("ffprobe", $"-v error -show_entries format_tags=title,artist,album -of compact \"{filePath}\"", folderPath).Output;
        Assert.Contains("tag:title=Song", tags);
        Assert.Contains("tag:artist=Band", tags);
        Assert.Contains("tag:album=Record", tags);

        string textFilePath = Path.Combine(folderPath, "notes.mp4");
        File.WriteAllText(textFilePath, "not a video");
        // A text file named .mp4 gives a non-zero result and keeps its content unchanged.
        Assert.NotEqual(0, TagWriteHelper.WriteTags(textFilePath, "Song", "Band", "Record"));
        Assert.Equal("not a video", File.ReadAllText(textFilePath));
    }

    [Fact]
    public void TagExtractHelper_splits_titles()
    {
        // Splitting on " - " gives artist, title and album. true strips "(Live)" from the title,
        // and false keeps it.
        Assert.Equal("Band", TagExtractHelper.GetArtist("Band - Song (Live) - Record", true));
        Assert.Equal("Song", TagExtractHelper.GetTitle("Band - Song (Live) - Record", true));
        Assert.Equal("Song (Live)", TagExtractHelper.GetTitle("Band - Song (Live) - Record", false));
        Assert.Equal("Record", TagExtractHelper.GetAlbum("Band - Song (Live) - Record", true));
        // ": " also separates artist from title. A part the title does not contain comes back
        // empty.
        Assert.Equal("Band", TagExtractHelper.GetArtist("Band: Song", true));
        Assert.Equal(string.Empty, TagExtractHelper.GetAlbum("Band - Song", true));
        Assert.Equal(string.Empty, TagExtractHelper.GetArtist("Song", true));
    }

    [Fact]
    public void SettingsManager_saves_and_loads_and_centres_on_another_screen()
    {
        string appName = VideoDownloaderConstants.AppName;
        // A fresh app name points the settings at a new app-data folder, so the first load starts
        // from defaults.
        VideoDownloaderConstants.AppName = Wait.NewAppName();
        try
        {
            SettingsManager.LoadSettings(1920, 1080, "screen1");
            // Both expected points fit a centred 1110×616 window: (1920 − 1110) / 2 = 405 and
            // (1080 − 616) / 2 = 232.
            Assert.Equal(new Point(405, 232), SettingsManager.Settings.FormLocation);
            SettingsManager.Settings.OutputFolder = "/videos";
            SettingsManager.Settings.FormLocation = new Point(10, 20);
            SettingsManager.Settings.PreferedQuality = PreferedQuality._720p;
            SettingsManager.SaveSettings();

            SettingsManager.LoadSettings(1920, 1080, "screen1");
            Assert.Equal("/videos", SettingsManager.Settings.OutputFolder);
            Assert.Equal(PreferedQuality._720p, SettingsManager.Settings.PreferedQuality);
            Assert.Equal(new Point(10, 20), SettingsManager.Settings.FormLocation);

            // Loading for another screen name ignores the saved (10, 20) and centres the window
            // again: (1280 − 1110) / 2 = 85 and (1024 − 616) / 2 = 204.
            SettingsManager.LoadSettings(1280, 1024, "screen2");
            Assert.Equal(new Point(85, 204), SettingsManager.Settings.FormLocation);
            Assert.Equal("screen2", SettingsManager.Settings.ScreenName);
        }
        finally
        {
            // The folder is deleted before AppName is restored, because AppDataFolder is computed
            // from the current name.
            Directory.Delete(DirectoryHelper.AppDataFolder(VideoDownloaderConstants.AppName), true);
            VideoDownloaderConstants.AppName = appName;
        }
    }

    [Fact]
    public void PreferedFormatHelper_picks_the_preferred_stream()
    {
        var streams = new List<Stream>
        {
            new() { DisplayName = "Best Quality" },
            new() { DisplayName = "Best Quality - MP4" },
            new() { DisplayName = "8K - WEBM", Resolution = "7680x4320", OutputFileExt = "webm" },
            new() { DisplayName = "8K - MP4", Resolution = "7680x4320", OutputFileExt = "mp4" },
            new() { DisplayName = "720p - MP4", Resolution = "1280x720", OutputFileExt = "mp4" },
            new() { DisplayName = "720p - WEBM", Resolution = "1280x720 (60fps)", OutputFileExt = "webm" }
        };

        // No "Best Quality - WEBM" stream exists, so BestWebm gives an empty string.
        Assert.Equal("Best Quality", PreferedFormatHelper.GetPreferedFormatIndex(streams, PreferedFormat.Best, PreferedQuality._720p));
        Assert.Equal("Best Quality - MP4", PreferedFormatHelper.GetPreferedFormatIndex(streams, PreferedFormat.BestMp4, PreferedQuality._720p));
        Assert.Equal(string.Empty, PreferedFormatHelper.GetPreferedFormatIndex(streams, PreferedFormat.BestWebm, PreferedQuality._720p));
        // Mp4 and Webm pick the stream with the chosen quality in that extension, and the
        // "(60fps)" suffix does not stop the match. 2K has no stream, and an empty list gives an
        // empty string.
        Assert.Equal("720p - MP4", PreferedFormatHelper.GetPreferedFormatIndex(streams, PreferedFormat.Mp4, PreferedQuality._720p));
        Assert.Equal("720p - WEBM", PreferedFormatHelper.GetPreferedFormatIndex(streams, PreferedFormat.Webm, PreferedQuality._720p));
        Assert.Equal("8K - MP4", PreferedFormatHelper.GetPreferedFormatIndex(streams, PreferedFormat.Mp4, PreferedQuality._8K));
        Assert.Equal(string.Empty, PreferedFormatHelper.GetPreferedFormatIndex(streams, PreferedFormat.Mp4, PreferedQuality._2K));
        Assert.Equal(string.Empty, PreferedFormatHelper.GetPreferedFormatIndex([], PreferedFormat.Best, PreferedQuality._720p));
    }

    [Fact]
    public void DownloadCommandlineGenerator_adds_subtitles_proxy_and_leaves_out_licensed_options()
    {
        string appName = Wait.NewAppName();
        string appDataFolderPath = DirectoryHelper.AppDataFolder(appName);
        Directory.CreateDirectory(appDataFolderPath);
        // An account for a.example is stored under this app name, and the "-u " check below shows
        // it is left out.
        File.WriteAllText(Path.Combine(appDataFolderPath, "accounts.json"),
            "[{\"Site\":\"a.example\",\"AccountType\":1,\"UserName\":\"me\",\"Password\":\"pw\"}]");
        string outputFolderPath = Directory.CreateTempSubdirectory().FullName;
        var item = new VideoListItem
        {
            VideoItem = new VideoItem
            {
                Url = "http://a.example/1",
                VideoStreams = [new Stream { FormatId = "137", OutputFileExt = "mp4", StreamType = StreamType.VideoOnly, NeedsSeperateVideoDownload = true }],
                AudioStreams = [new Stream { FormatId = "140", OutputFileExt = "m4a", StreamType = StreamType.AudioOnly }],
                SubtitleStreams = [new SubtitleStream { LanguageCode = "none" }, new SubtitleStream { LanguageCode = "en" }],
                SelectedSubtitleStreamIndex = 1
            }
        };
        var generator = new DownloadCommandlineGenerator();
        try
        {
            var result = generator.GetDownloadCommandline(appName, item, Wait.LicenceHere, 0, outputFolderPath, false, true, true, "http://proxy.example:8080");
            // Video-only format 137, which needs separate audio, gives "-f 137+ba" with a remux to
            // mp4. Subtitle index 1 selects "en".
            Assert.Contains(" -f 137+ba --remux mp4", result.CommandLine);
            Assert.Contains(" --embed-subs --sub-lang en", result.CommandLine);
            Assert.Contains(" --proxy \"http://proxy.example:8080\"", result.CommandLine);
            Assert.DoesNotContain("--sponsorblock", result.CommandLine);
            Assert.DoesNotContain("-u ", result.CommandLine);
            // The output template writes into result.TempFolderPath, while RealOutputFolderPath
            // stays the folder that was passed in.
            Assert.Contains($"-o \"{Path.Combine(result.TempFolderPath, "%(title)s - %(id)s.%(ext)s")}\" \"http://a.example/1\"", result.CommandLine);
            Assert.Equal(outputFolderPath, result.RealOutputFolderPath);

            // Turning video off, or selecting subtitle index 0 (the "none" entry), drops
            // --embed-subs.
            item.VideoItem.DownloadVideo = false;
            Assert.DoesNotContain("--embed-subs", generator.GetDownloadCommandline(appName, item, Wait.LicenceHere, 0, outputFolderPath, false, true, false, string.Empty).CommandLine);
            item.VideoItem.DownloadVideo = true;
            item.VideoItem.SelectedSubtitleStreamIndex = 0;
            Assert.DoesNotContain("--embed-subs", generator.GetDownloadCommandline(appName, item, Wait.LicenceHere, 0, outputFolderPath, false, true, false, string.Empty).CommandLine);

            // Format id "0" gives no -f, so the remux option stays whole and yt-dlp takes its default format.
            item.VideoItem.Url = StandIn.SiteUrl + "/video.mp4";
            item.VideoItem.VideoStreams = [new Stream { FormatId = "0", OutputFileExt = "mp4" }];
            result = generator.GetDownloadCommandline(appName, item, Wait.LicenceHere, 0, outputFolderPath, false, true, false, string.Empty);
            Assert.DoesNotContain(" -f ", result.CommandLine);
            // Runs the built command with yt-dlp, and exactly one file named from the template,
            // starting with "video - ", appears in the temp folder.
            StandIn.RunTool("yt-dlp", result.CommandLine, outputFolderPath);
            Assert.Single(Directory.GetFiles(result.TempFolderPath, "video - *.mp4"));
        }
        finally
        {
            // Removes the app-data folder that holds accounts.json, even when an assertion fails.
            Directory.Delete(appDataFolderPath, true);
        }
    }
}
