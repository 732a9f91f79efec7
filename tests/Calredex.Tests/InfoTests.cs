/*
 * Runs the single-video, playlist and batch info extraction threads end to end against pages under
 * StandIn.SiteUrl. Their events are collected into TaskCompletionSources or concurrent queues that
 * the test thread waits on. The threads report only through events, so DoExtract, DoStartLookup
 * and DoRunBatch turn them into blocking calls. Timeouts are forced by moving the private
 * _extractionStartedAt field back through reflection rather than by waiting. Other tests cover the
 * fallback to a cached JSON payload, cache expiry, thumbnail conversion and language names.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Calredex.Downloader.Library.Handlers;
using Calredex.Downloader.Library.Helpers;
using Calredex.Downloader.Library.Services;
using Calredex.Downloader.Library.Threads.VideoInfo;
using Calredex.Downloader.Library.ViewModels.Options;
using Calredex.Downloader.Library.ViewModels.Playlist;
using Calredex.Downloader.Library.ViewModels.SingleVideo;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Calredex.Tests;

public class InfoTests
{
    /// <summary>
    /// xUnit builds a new instance for every test method, so each test gets its own app name.
    /// </summary>
    private readonly string _appName = Wait.NewAppName();

    private static VideoHandler NewVideoHandler() => new(NullLogger<VideoHandler>.Instance);

    private static ThumbDownloadHandler NewThumbDownloadHandler() => new(NullLogger<ThumbDownloadHandler>.Instance);

    /// <summary>
    /// Starts one extraction and blocks until OnInfoExtracted or OnError completes the task,
    /// whichever comes first. Both handlers are attached before Start so that an early event is not
    /// missed.
    /// </summary>
    private VideoItem DoExtract(string url)
    {
        var thread = new VideoInfoExtractThread(NullLogger<VideoInfoExtractThread>.Instance, NewVideoHandler(), NewThumbDownloadHandler());
        var done = new TaskCompletionSource<VideoItem>();
        thread.OnInfoExtracted += (_, item) => done.TrySetResult(item);
        thread.OnError += (_, message) => done.TrySetException(new Exception(message));
        thread.Start(_appName, url, Wait.LicenceHere, 0, 100, string.Empty);
        return Wait.For(done);
    }

    [Fact]
    public void VideoInfoExtractThread_reads_a_page_with_subtitles()
    {
        var item = DoExtract(StandIn.SiteUrl + "/page.html");

        Assert.Equal(StandIn.SiteUrl + "/page.html", item.Url);
        Assert.StartsWith("Test Page", item.Title);
        Assert.Equal("Best Quality", item.VideoStreams[0].DisplayName);
        Assert.Contains(item.VideoStreams, s => s.DisplayName == "Best Quality - MP4" && s.OutputFileExt == "mp4");
        // The first subtitle entry has the language code "none", and the "en" entry carries the
        // URL of the .vtt file.
        Assert.Equal(new[] { "none", "en" }, item.SubtitleStreams.Select(s => s.LanguageCode));
        Assert.Equal(StandIn.SiteUrl + "/sub.vtt", item.SubtitleStreams[1].Url);
        // A single page is not a playlist entry, so PlaylistIndex stays null.
        Assert.Null(item.PlaylistIndex);
    }

    [Fact]
    public void VideoInfoExtractThread_reads_the_formats_of_a_dash_manifest()
    {
        var item = DoExtract(StandIn.SiteUrl + "/dash/manifest.mpd");

        var videoOnly = item.VideoStreams.Where(s => s.StreamType == StreamType.VideoOnly).ToList();
        // Video-only formats come largest first, each needs a separate audio download, and they
        // are paired with audio format 140.
        Assert.Equal(new[] { "640x360", "320x180" }, videoOnly.Select(s => s.Resolution));
        Assert.All(videoOnly, s => Assert.True(s.NeedsSeperateVideoDownload));
        Assert.Equal("140", videoOnly[0].SeperateAudioFormatId);
        // Display names are unique across all video streams.
        Assert.Equal(item.VideoStreams.Count, item.VideoStreams.Select(s => s.DisplayName).Distinct().Count());
        // Apart from the "bestaudio" entry there is exactly one audio stream, and it is m4a.
        var audio = Assert.Single(item.AudioStreams, s => s.FormatId != "bestaudio");
        Assert.Equal("m4a", audio.OutputFileExt);
        Assert.StartsWith("M4a", audio.DisplayName);
        Assert.Equal(new[] { "mp4" }, item.VideoExtensions);
        Assert.Equal(new[] { "m4a" }, item.AudioExtensions);
    }

    [Fact]
    public void VideoInfoExtractThread_reports_a_dead_link_once_and_times_out_on_a_hang()
    {
        // A fresh GUID keeps the URL unique, so the matching body among the posts to
        // /FailedExtractions belongs to this run.
        string url = StandIn.SiteUrl + "/gone-" + Guid.NewGuid() + ".mp4";
        var (thread, errors) = DoStartLookup(url);
        Assert.True(SpinWait.SpinUntil(() => !errors.IsEmpty, TimeSpan.FromSeconds(60)));
        Assert.Contains("404", errors.Single());
        Assert.Contains(StandIn.Posted("/FailedExtractions"), body => body.Contains(url));
        // Forcing the timeout after the 404 has been reported adds no second error, so one failed
        // lookup yields one message.
        DoPassTheTimeout(thread);
        Assert.Single(errors);

        // The listener takes the connection in the background but never sends anything, so the
        // lookup hangs.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        listener.BeginAcceptTcpClient(_ => { }, null);
        (thread, errors) = DoStartLookup($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/hangs.html");
        // One second gives the lookup time to connect and start its timeout timer before the start
        // time is moved back.
        Thread.Sleep(1000);
        DoPassTheTimeout(thread);
        Assert.Equal("Video info extraction timed out.", errors.First());
        listener.Stop();
    }

    /// <summary>
    /// Starts a lookup without waiting and returns the thread together with the queue that OnError
    /// fills. A ConcurrentQueue is used because the worker thread writes while the test reads.
    /// </summary>
    private (VideoInfoExtractThread thread, ConcurrentQueue<string> errors) DoStartLookup(string url)
    {
        var thread = new VideoInfoExtractThread(NullLogger<VideoInfoExtractThread>.Instance, NewVideoHandler(), NewThumbDownloadHandler());
        var errors = new ConcurrentQueue<string>();
        thread.OnError += (_, message) => errors.Enqueue(message);
        thread.Start(_appName, url, Wait.LicenceHere, 0, 100, string.Empty);
        return (thread, errors);
    }

    /// <summary>
    /// Moves the lookup's start twenty minutes back, so a running timeout timer fires within half a second.
    /// </summary>
    private static void DoPassTheTimeout(object thread)
    {
        // The field is looked up on the runtime type, so the same helper works for both thread
        // classes that the tests pass in.
        thread.GetType().GetField("_extractionStartedAt", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(thread, DateTime.Now.AddMinutes(-20));
        // 1.5 s covers the timer tick with some margin.
        Thread.Sleep(1500);
    }

    [Fact]
    public void GetVideoItem_takes_the_cache_api_payload_when_ytdlp_fails()
    {
        string url = StandIn.SiteUrl + "/gone-" + Guid.NewGuid() + ".mp4";
        // The payload is yt-dlp's own -j JSON for the manifest, so the fallback carries real
        // formats.
        string payload = StandIn.RunTool("yt-dlp", "-j " + StandIn.SiteUrl + "/dash/manifest.mpd", StandIn.FolderPath).Output;
        Directory.CreateDirectory(Path.Combine(StandIn.FolderPath, "SingleVideo"));
        // The file is named after the escaped URL, under SingleVideo in StandIn.FolderPath, where
        // GetVideoItem finds it when yt-dlp fails on the dead link.
        File.WriteAllText(Path.Combine(StandIn.FolderPath, "SingleVideo", Uri.EscapeDataString(url) + ".json"), payload);

        var result = NewVideoHandler().GetVideoItem(new Options { VideoLink = url, Exe = "yt-dlp" }, Wait.LicenceHere);

        Assert.True(result.Success, result.Message);
        // Url comes from the request, while Title "manifest" comes from the payload.
        Assert.Equal(url, result.Value!.Url);
        Assert.Equal("manifest", result.Value.Title);
        Assert.Contains(result.Value.VideoStreams, s => s.Resolution == "640x360");
    }

    [Fact]
    public void CacheService_keeps_an_item_for_an_hour()
    {
        string dbFilePath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "cache.db");
        VideoItem NewItem(string url) => new()
        {
            Url = url, Title = "fresh", AudioStreams = [new()], VideoStreams = [new()], SubtitleStreams = [new()]
        };
        // One item is stamped now and one two hours ago. Only the fresh item is returned, and an
        // unknown URL also gives null.
        CacheService.SetVideoItem(new SingleVideoInfo { CreatedAt = DateTime.Now, VideoItem = NewItem("http://a.example/1") }, dbFilePath);
        CacheService.SetVideoItem(new SingleVideoInfo { CreatedAt = DateTime.Now.AddHours(-2), VideoItem = NewItem("http://a.example/2") }, dbFilePath);

        Assert.Equal("fresh", CacheService.GetVideoItem("http://a.example/1", dbFilePath)!.VideoItem.Title);
        Assert.Null(CacheService.GetVideoItem("http://a.example/2", dbFilePath));
        Assert.Null(CacheService.GetVideoItem("http://a.example/3", dbFilePath));
    }

    [Fact]
    public void ThumbDownloadHandler_makes_a_jpeg_of_the_width_asked()
    {
        // The PNG is fetched and converted, and ffprobe then confirms codec mjpeg at width 100.
        string? thumbFilePath = NewThumbDownloadHandler().DownloadThumbnail(StandIn.SiteUrl + "/thumb.png", 100);

        string probe = StandIn.RunTool("ffprobe", $"-v error -show_entries stream=codec_name,width -of csv=p=0 \"{thumbFilePath}\"", StandIn.FolderPath).Output;
        Assert.Equal("mjpeg,100", probe.Trim());
        // An image that cannot be fetched gives null instead of a path.
        Assert.Null(NewThumbDownloadHandler().DownloadThumbnail(StandIn.SiteUrl + "/missing.png", 100));
    }

    [Fact]
    public void StreamLanguageHelper_maps_codes_to_names()
    {
        var helper = new StreamLanguageHelper();
        Assert.Equal("German", helper.LanguageDictionary["de"]);
        // Languages and LanguageNames are parallel arrays of equal length.
        Assert.Equal("Greek, Modern (1453-)", helper.LanguageDictionary["el"]);
        Assert.Equal(helper.Languages.Length, helper.LanguageNames.Length);
    }

    [Fact]
    public void PlaylistInfoExtractThread_reads_the_entries_an_unlicensed_copy_may_take()
    {
        var thread = new PlaylistInfoExtractThread(NullLogger<PlaylistInfoExtractThread>.Instance, NewVideoHandler(), NewThumbDownloadHandler());
        var count = new TaskCompletionSource<int>();
        var done = new TaskCompletionSource<PlaylistResult>();
        thread.OnPlaylistInfoExtracted += (_, itemCount) => count.TrySetResult(itemCount);
        thread.OnInfoExtracted += (_, result) => done.TrySetResult(result);
        thread.OnError += (_, message) => done.TrySetException(new Exception(message));
        // The final false asks for full info on each entry. The true used below asks only for URLs
        // and leaves titles empty.
        thread.Start(_appName, StandIn.SiteUrl + "/list.html", Wait.LicenceHere, 0, 100, string.Empty, false);

        // The count reported first equals ConstantsHelper.MaxPlayListItem.
        Assert.Equal(ConstantsHelper.MaxPlayListItem, Wait.For(count));
        var result = Wait.For(done, 120);
        Assert.Equal(new int?[] { 1, 2, 3, 4 }, result.VideoInfos.Select(v => v.PlaylistIndex));
        Assert.Equal(StandIn.SiteUrl + "/video2.mp4", result.VideoInfos[1].Url);
        Assert.Equal("My List", result.VideoInfos[1].Album);
        Assert.Empty(result.FailedLinks);

        // The handler reads the captured done variable rather than a copy, so assigning a new
        // TaskCompletionSource lets the same thread object be started again.
        done = new TaskCompletionSource<PlaylistResult>();
        thread.Start(_appName, StandIn.SiteUrl + "/list.html", Wait.LicenceHere, 0, 100, string.Empty, true);
        var urlsOnly = Wait.For(done);
        Assert.Equal(Enumerable.Range(1, 4).Select(i => StandIn.SiteUrl + $"/video{i}.mp4"), urlsOnly.VideoInfos.Select(v => v.Url));
        Assert.All(urlsOnly.VideoInfos, v => Assert.Equal(string.Empty, v.Title));
    }

    [Fact]
    public void PlaylistInfoExtractThread_stops_the_lookup_on_a_timeout_and_gives_no_result()
    {
        // The first connection is handed to a background thread that reads until the other side
        // closes it. That thread then records a second accept if one ever arrives.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var accepted = new ConcurrentQueue<TcpClient>();
        var closed = new TaskCompletionSource<bool>();
        new Thread(() =>
        {
            var client = listener.AcceptTcpClient();
            accepted.Enqueue(client);
            try
            {
                // Read returns 0, or throws IOException, once the extraction side closes the
                // socket, and either way closed is completed.
                while (client.GetStream().Read(new byte[1024], 0, 1024) > 0) { }
            }
            catch (IOException) { }
            closed.TrySetResult(true);
            // A second accept would mean the next entry was fetched after the timeout. After
            // listener.Stop, AcceptTcpClient throws SocketException, which ends the thread.
            try { accepted.Enqueue(listener.AcceptTcpClient()); } catch (SocketException) { }
        }) { IsBackground = true }.Start();
        string hangUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/hang";
        // The page links two videos on the hanging host, so a lookup that carried on past the
        // timeout would open a second connection.
        File.WriteAllText(Path.Combine(StandIn.FolderPath, "hangs.html"),
            $"<html><head><title>Hangs</title></head><body><video src=\"{hangUrl}1.mp4\"></video><video src=\"{hangUrl}2.mp4\"></video></body></html>");
        var thread = new PlaylistInfoExtractThread(NullLogger<PlaylistInfoExtractThread>.Instance, NewVideoHandler(), NewThumbDownloadHandler());
        var events = new ConcurrentQueue<string>();
        thread.OnInfoExtracted += (_, _) => events.Enqueue("result");
        thread.OnError += (_, message) => events.Enqueue(message);
        thread.Start(_appName, StandIn.SiteUrl + "/hangs.html", Wait.LicenceHere, 0, 100, string.Empty, false);
        Assert.True(SpinWait.SpinUntil(() => !accepted.IsEmpty, TimeSpan.FromSeconds(60)));

        DoPassTheTimeout(thread);
        // The timeout must close the hanging connection within the limit of 5.
        Wait.For(closed, 5);
        // Three more seconds let any late result or second connection show up before the checks.
        Thread.Sleep(3000);
        // Only the timeout message arrives, with no result event and only the first connection.
        Assert.Equal(new[] { "Video info extraction timed out." }, events);
        Assert.Single(accepted);
        listener.Stop();
    }

    [Fact]
    public void BatchVideoInfoExtractThread_reads_links_as_single_videos_and_as_playlists()
    {
        string gone = StandIn.SiteUrl + "/gone-" + Guid.NewGuid() + ".mp4";
        var links = new List<string> { StandIn.SiteUrl + "/video1.mp4", gone };
        // The links are video1, the dead link, and then video2 to video5 from Range(2, 4).
        links.AddRange(Enumerable.Range(2, 4).Select(i => StandIn.SiteUrl + $"/video{i}.mp4"));

        var singles = DoRunBatch(links, true);
        // From these six links, four items and exactly one failed link, the dead one, come back.
        Assert.Equal(4, singles.VideoInfos.Count);
        Assert.Equal(gone, Assert.Single(singles.FailedLinks).Link);

        // false reads the link as a playlist and gives the four numbered entries of list.html.
        var playlists = DoRunBatch([StandIn.SiteUrl + "/list.html"], false);
        Assert.Equal(new int?[] { 1, 2, 3, 4 }, playlists.VideoInfos.Select(v => v.PlaylistIndex));
    }

    /// <summary>
    /// Runs one batch and waits with 120 as the limit. No OnError handler is attached, so failures
    /// show up only in FailedLinks.
    /// </summary>
    private PlaylistResult DoRunBatch(List<string> links, bool isSingleVideo)
    {
        var thread = new BatchVideoInfoExtractThread(NullLogger<BatchVideoInfoExtractThread>.Instance, NewVideoHandler(), NewThumbDownloadHandler());
        var done = new TaskCompletionSource<PlaylistResult>();
        thread.OnInfoExtracted += (_, result) => done.TrySetResult(result);
        thread.Start(_appName, links, isSingleVideo, Wait.LicenceHere, 0, 100, string.Empty);
        return Wait.For(done, 120);
    }
}
