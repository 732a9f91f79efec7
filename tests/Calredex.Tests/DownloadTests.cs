/*
 * Drives the download threads end to end. Items are built by running the info job through
 * VideoHandler, then queued in a DownloadThread or given to a SingleDownloadThread. The tests wait
 * on OnProgress, OnDone and OnAllDone through task completion sources or concurrent queues, then
 * check the output folder, mostly with ffprobe via StandIn.RunTool. StallingServer gives a link
 * whose download never ends, so Stop can be called mid-transfer. xUnit makes a new instance for
 * each test, so the field initializers run again for every test.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Calredex.Downloader.Library.CommandLine;
using Calredex.Downloader.Library.Conversion;
using Calredex.Downloader.Library.Handlers;
using Calredex.Downloader.Library.Threads.Download;
using Calredex.Downloader.Library.ViewModels;
using Calredex.Downloader.Library.ViewModels.Options;
using Calredex.Downloader.Library.ViewModels.SingleVideo;
using Calredex.VideoDownloader.Library.Commandline;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Calredex.Tests;

public class DownloadTests
{
    private readonly string _appName = Wait.NewAppName();
    private readonly string _outputFolderPath = Directory.CreateTempSubdirectory("calredex-out").FullName;

    /// <summary>
    /// The item as the info job gives it, with the stream of the given display name selected.
    /// </summary>
    public static VideoListItem NewItem(string url, string? streamName = null, string uploader = "")
    {
        var result = new VideoHandler(NullLogger<VideoHandler>.Instance)
            .GetVideoItem(new Options { VideoLink = url, Exe = "yt-dlp" }, Wait.LicenceHere);
        // When the info job gives no item, a bare one is built with one stream of each kind, the
        // video stream's format id "0", so the item can still be queued.
        var videoItem = result.Value ?? new VideoItem { Url = url, VideoStreams = [new() { FormatId = "0" }], AudioStreams = [new()], SubtitleStreams = [new()] };
        // No name picks stream 0; otherwise the first stream with that display name is picked, and
        // -1 if none has it.
        videoItem.SelectedVideoStreamIndex = streamName == null ? 0 : videoItem.VideoStreams.FindIndex(s => s.DisplayName == streamName);
        // With CreateSubfolders on, the uploader names the folder the file lands in, as the first
        // queue test checks.
        videoItem.Uploader = uploader;
        return new VideoListItem { Id = Guid.NewGuid(), VideoItem = videoItem };
    }

    private DownloadThread NewDownloadThread() => new(NullLogger<DownloadThread>.Instance,
        new DownloadCommandlineGenerator(), new DownloaderEncodeCommandlineGenerator());

    private List<(Guid id, bool success, string info)> DoRunQueue(DownloadThread thread, bool createSubfolders, List<Guid>? progressIds = null)
    {
        var done = new List<(Guid, bool, string)>();
        var allDone = new TaskCompletionSource<int>();
        int allDoneCount = 0;
        // One lock guards both lists, in case the events come from another thread; without
        // progressIds the ?. skips the add.
        thread.OnProgress += (_, _, _, id) => { lock (done) progressIds?.Add(id); };
        thread.OnDone += (_, info, success, id) => { lock (done) done.Add((id, success, info)); };
        // TrySetResult lets only the first OnAllDone end the wait, while the counter still counts
        // every raise.
        thread.OnAllDone += _ => allDone.TrySetResult(Interlocked.Increment(ref allDoneCount));
        thread.Start(Wait.LicenceHere, _appName, new DownloadParameters { OutputFolder = _outputFolderPath, CreateSubfolders = createSubfolders });
        Wait.For(allDone, 180);
        // The half second after the wait gives a second OnAllDone time to arrive, so the count
        // check below would catch it.
        Thread.Sleep(500);
        Assert.Equal(1, allDoneCount);
        return done;
    }

    [Fact]
    public void DownloadThread_downloads_the_queue_and_gives_up_a_dead_link()
    {
        // The selected stream is video only, so audio must come from a separate stream; the
        // ffprobe check below expects both audio and video in the file.
        var dash = NewItem(StandIn.SiteUrl + "/dash/manifest.mpd", "640x360 - MP4", "Uploader A");
        Assert.Equal(StreamType.VideoOnly, dash.VideoItem.SelectedStream.StreamType);
        // A new GUID in the name keeps this link from matching any served file.
        var dead = NewItem(StandIn.SiteUrl + "/gone-" + Guid.NewGuid() + ".mp4", null, "Nobody");
        var direct = NewItem(StandIn.SiteUrl + "/video.mp4", null, "Uploader B");
        var thread = NewDownloadThread();
        thread.VideoItems = [dash, dead, direct];
        var progressIds = new List<Guid>();

        // Items are worked in list order, and all tries of one end before the next starts, which
        // fixes the sequence checked below.
        var done = DoRunQueue(thread, true, progressIds);

        // Each failed attempt of the dead link reports OnDone false: the first and five retries.
        Assert.Equal(new[] { (dash.Id, true) }.Concat(Enumerable.Repeat((dead.Id, false), 6)).Concat([(direct.Id, true)]),
            done.Select(d => (d.id, d.success)));
        Assert.Contains(dash.Id, progressIds);
        Assert.Contains(direct.Id, progressIds);
        Assert.True(thread.IsDone);
        // Each file sits in a folder named for its uploader, with no folder left inside it. Its
        // name starts with the link's last segment minus extension, then " - ", e.g. manifest for
        // the DASH item.
        foreach (var (uploader, title) in new[] { ("Uploader A", "manifest"), ("Uploader B", "video") })
        {
            string filePath = Assert.Single(Directory.GetFiles(Path.Combine(_outputFolderPath, uploader)));
            Assert.StartsWith(title + " - ", Path.GetFileName(filePath));
            Assert.Empty(Directory.GetDirectories(Path.Combine(_outputFolderPath, uploader)));
            string streams = StandIn.RunTool("ffprobe", $"-v error -show_entries stream=codec_type -of csv=p=0 \"{filePath}\"", _outputFolderPath).Output;
            // csv=p=0 prints one codec type per line without the section name; sorting makes
            // stream order irrelevant.
            Assert.Equal(new[] { "audio", "video" }, streams.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(s => s));
        }
    }

    [Fact]
    public void DownloadThread_converts_with_the_presets()
    {
        var identities = new[] { "AudioHQ", "VideoLQ", "VideoOption3GP", "GifHQ" };
        var thread = NewDownloadThread();
        thread.VideoItems = identities.Select(identity =>
        {
            var item = NewItem(StandIn.SiteUrl + "/video.mp4");
            item.VideoItem.VideoConversionProfile = ConversionProfileManager.Instance.DefaultProfiles.Single(p => p.Identity == identity);
            return item;
        }).ToList();

        // No subfolders, so every output lands in the output folder itself, where the globs below
        // look.
        var done = DoRunQueue(thread, false);

        Assert.Equal(4, done.Count(d => d.success && d.info == "Downloaded and encoded with success"));
        // Single throws unless exactly one file has the extension. Compact output puts key=value
        // pairs on one line separated by |, which the Contains checks match.
        string DoProbe(string extension) => StandIn.RunTool("ffprobe",
            $"-v error -show_entries format=format_name:format_tags=major_brand:stream=codec_name,width -of compact \"{Directory.GetFiles(_outputFolderPath, "*." + extension).Single()}\"",
            _outputFolderPath).Output;
        Assert.Contains("format_name=mp3", DoProbe("mp3"));
        Assert.Contains("format_name=gif", DoProbe("gif"));
        Assert.Contains("major_brand=3gp", DoProbe("3gp"));
        Assert.Single(Directory.GetFiles(_outputFolderPath, "*.gif"));
        // Any mp4 in the folder may match; one needs MPEG-4 Part 2 video 1280 wide together with
        // MP3 audio.
        var mp4Probes = Directory.GetFiles(_outputFolderPath, "*.mp4")
            .Select(f => StandIn.RunTool("ffprobe", $"-v error -show_entries stream=codec_name,width -of compact \"{f}\"", _outputFolderPath).Output);
        Assert.Contains(mp4Probes, p => p.Contains("codec_name=mpeg4|width=1280") && p.Contains("codec_name=mp3"));
    }

    [Fact]
    public void DownloaderEncodeCommandlineGenerator_crops_scales_and_trims_pc_profiles()
    {
        _ = StandIn.SiteUrl;
        // Copies the sample video to <name>.source, builds and runs the encode command, then
        // probes the result. The generator writes the result beside the input with the profile's
        // file format as extension, e.g. twopass.source gives twopass.mp4.
        string DoConvert(VideoConversionProfile profile, string name)
        {
            profile.TargetDevice = VideoConversionProfile.TargetDevices.Computer;
            string inputFilePath = Path.Combine(_outputFolderPath, name + ".source");
            File.Copy(Path.Combine(StandIn.FolderPath, "video.mp4"), inputFilePath);
            string commandLine = new DownloaderEncodeCommandlineGenerator().GetEncodeCommandline(profile, Wait.LicenceHere, inputFilePath);
            // The second pass reads the first one's statistics from the working folder, as in the download threads.
            StandIn.RunTool("ffmpeg", commandLine, Environment.CurrentDirectory);
            return StandIn.RunTool("ffprobe", "-v error -show_entries stream=codec_name,width,height,sample_rate:format=duration -of compact "
                + $"\"{Path.ChangeExtension(inputFilePath, profile.FileFormat)}\"", _outputFolderPath).Output;
        }

        var culture = Thread.CurrentThread.CurrentCulture;
        // German culture writes decimals with a comma, so any number the generator formats with
        // the current culture would reach ffmpeg malformed. The finally block restores the old
        // culture even if the conversion throws.
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        string twoPass;
        try
        {
            // The assertions below expect 160 by 116 H.264 from this profile, audio at 44100 Hz
            // though its rate is 0, and a length of one second.
            twoPass = DoConvert(new VideoConversionProfile { FileFormat = "mp4", VideoCodec = "libx264", AudioCodec = "aac", AudioSampleRate = 0,
                Width = 160, Height = 120, VideoBitrate = 300, TwoPassEncoding = true, CropArea = new System.Drawing.Rectangle(10, 10, 10, 10),
                InitTimeline = "1", DurationTimeline = "1" }, "twopass");
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }

        Assert.Contains("codec_name=h264|width=160|height=116", twoPass);
        Assert.Contains("sample_rate=44100", twoPass);
        Assert.Contains("duration=1.0", twoPass);
        // No codecs are named here; only the scaling to 160 by 120 and the one-second trim are
        // checked.
        string ogg = DoConvert(new VideoConversionProfile { FileFormat = "ogg", Width = 160, Height = 120, InitTimeline = "1", DurationTimeline = "1" }, "ogg");
        Assert.Contains("width=160|height=120", ogg);
        Assert.Contains("duration=1.0", ogg);
        Assert.Contains("codec_name=h264", DoConvert(new VideoConversionProfile { FileFormat = "mp4", SameQuality = true, AudioCodec = "aac" }, "same"));
    }

    [Fact]
    public void SingleDownloadThread_downloads_an_item_and_stops_when_asked()
    {
        // One thread runs all three items in turn, and doneCount counts OnDone over all of them.
        var thread = new SingleDownloadThread(NullLogger<SingleDownloadThread>.Instance, new DownloadCommandlineGenerator(), new DownloaderEncodeCommandlineGenerator());
        var done = new TaskCompletionSource<(string info, bool success, string path)>();
        int doneCount = 0;
        // The handler reads the variable done when it runs, so assigning a new
        // TaskCompletionSource before each Start makes it complete that one; a finished source
        // cannot complete again.
        thread.OnDone += (_, info, success, path) =>
        {
            Interlocked.Increment(ref doneCount);
            done.TrySetResult((info, success, path));
        };
        thread.Start(NewItem(StandIn.SiteUrl + "/video.mp4"), Wait.LicenceHere, _appName, new DownloadParameters { OutputFolder = _outputFolderPath });
        var result = Wait.For(done, 120);
        Assert.True(result.success, result.info);
        Assert.Equal(_outputFolderPath, Path.GetDirectoryName(result.path));
        Assert.True(File.Exists(result.path));
        string downloadedFilePath = result.path;

        using var stalling = new StallingServer();
        done = new TaskCompletionSource<(string info, bool success, string path)>();
        var stopped = NewItem(stalling.Url);
        // The preset makes this an item that would be encoded after its download, but the stop
        // comes while the download still stalls.
        stopped.VideoItem.VideoConversionProfile = ConversionProfileManager.Instance.DefaultProfiles.Single(p => p.Identity == "AudioHQ");
        thread.Start(stopped, Wait.LicenceHere, _appName, new DownloadParameters { OutputFolder = _outputFolderPath });
        // Waits until the stalling server has sent the GET's first bytes, then one second more, so
        // the transfer is under way when Stop is called.
        Wait.For(stalling.Requested);
        Thread.Sleep(1000);
        thread.Stop();
        result = Wait.For(done, 60);
        Thread.Sleep(2000);
        // doneCount 2 after the two-second wait means the stop reported OnDone once, on top of the
        // first item's one.
        Assert.Equal(("Stopped by user", false, 2), (result.info, result.success, doneCount));
        Assert.Equal(SingleDownloadThreadState.Stopped, thread.State);
        // The stopped download's partial file goes with its temp folder.
        Assert.Equal(new[] { downloadedFilePath }, Directory.GetFiles(_outputFolderPath));

        // This ffmpeg has no AMR encoder, so the preset's encode fails.
        done = new TaskCompletionSource<(string info, bool success, string path)>();
        var failing = NewItem(StandIn.SiteUrl + "/video.mp4");
        failing.VideoItem.VideoConversionProfile = ConversionProfileManager.Instance.DefaultProfiles.Single(p => p.Identity == "VideoOption3GP176x144");
        thread.Start(failing, Wait.LicenceHere, _appName, new DownloadParameters { OutputFolder = _outputFolderPath });
        result = Wait.For(done, 120);
        Assert.Equal(("Encode failed. Exit code: 1", false, SingleDownloadThreadState.Error), (result.info, result.success, thread.State));
    }

    [Fact]
    public void A_stop_in_the_wait_before_a_retry_ends_the_item()
    {
        var dead = NewItem(StandIn.SiteUrl + "/gone-" + Guid.NewGuid() + ".mp4");
        var single = new SingleDownloadThread(NullLogger<SingleDownloadThread>.Instance, new DownloadCommandlineGenerator(), new DownloaderEncodeCommandlineGenerator());
        var singleDone = new ConcurrentQueue<string>();
        // Each thread stops itself from OnProgress as soon as a progress text begins with
        // Retrying.
        single.OnProgress += (_, progress, _) => { if (progress.ProgressInfo.StartsWith("Retrying")) single.Stop(); };
        single.OnDone += (_, info, _, _) => singleDone.Enqueue(info);
        single.Start(dead, Wait.LicenceHere, _appName, new DownloadParameters { OutputFolder = _outputFolderPath });

        var queue = NewDownloadThread();
        queue.VideoItems = [dead, NewItem(StandIn.SiteUrl + "/video.mp4")];
        var queueDone = new ConcurrentQueue<string>();
        queue.OnProgress += (_, progress, _, _) => { if (progress.ProgressInfo.StartsWith("Retrying")) queue.Stop(); };
        queue.OnDone += (_, info, _, _) => queueDone.Enqueue(info);
        queue.Start(Wait.LicenceHere, _appName, new DownloadParameters { OutputFolder = _outputFolderPath });

        // Waits up to 60 seconds for both stops; the three seconds after give any late OnDone time
        // to show up.
        Assert.True(SpinWait.SpinUntil(() => singleDone.Contains("Stopped by user") && queueDone.Contains("Stopped by user"), TimeSpan.FromSeconds(60)));
        Thread.Sleep(3000);
        // The single thread reports no OnDone for the failed try, only the stop. The queue reports
        // the failed try as "Download failed" first, and its second item never runs, so no file is
        // written.
        Assert.Equal(new[] { "Stopped by user" }, singleDone);
        Assert.Equal(SingleDownloadThreadState.Stopped, single.State);
        Assert.Equal(new[] { "Download failed", "Stopped by user" }, queueDone);
        Assert.Empty(Directory.GetFiles(_outputFolderPath));
    }

    [Fact]
    public void DownloadThread_halts_on_a_stopped_item_that_has_a_preset()
    {
        using var stalling = new StallingServer();
        var stopped = NewItem(stalling.Url);
        stopped.VideoItem.VideoConversionProfile = ConversionProfileManager.Instance.DefaultProfiles.Single(p => p.Identity == "AudioHQ");
        var next = NewItem(StandIn.SiteUrl + "/video.mp4");
        var thread = NewDownloadThread();
        thread.VideoItems = [stopped, next];
        var done = new ConcurrentQueue<(Guid id, string info)>();
        int allDoneCount = 0;
        thread.OnDone += (_, info, _, id) => done.Enqueue((id, info));
        thread.OnAllDone += _ => Interlocked.Increment(ref allDoneCount);
        thread.Start(Wait.LicenceHere, _appName, new DownloadParameters { OutputFolder = _outputFolderPath });
        Wait.For(stalling.Requested);
        Thread.Sleep(1000);
        thread.Stop();

        Assert.True(SpinWait.SpinUntil(() => !done.IsEmpty, TimeSpan.FromSeconds(60)));
        Thread.Sleep(5000);
        // One OnDone after five quiet seconds and no OnAllDone show that this stop ends the whole
        // queue before the next item is downloaded.
        Assert.Equal(new[] { (stopped.Id, "Stopped by user") }, done);
        Assert.Equal(0, allDoneCount);
        Assert.Empty(Directory.GetFiles(_outputFolderPath));
    }

    /// <summary>
    /// Answers a HEAD for a video at once and a GET with a few bytes of a large one, then nothing,
    /// so a download stays running until it is stopped.
    /// </summary>
    private sealed class StallingServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Url reads the assigned one from LocalEndpoint
        /// once the listener has started.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        /// <summary>
        /// Accepted connections are kept so Dispose can close the ones left hanging.
        /// </summary>
        private readonly List<TcpClient> _clients = [];
        public TaskCompletionSource<bool> Requested { get; } = new();
        public string Url => $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/slow.mp4";

        public StallingServer()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = _listener.AcceptTcpClient();
                        _clients.Add(client);
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        string request = reader.ReadLine() ?? string.Empty;
                        // Skips header lines up to the blank line that ends them; a closed stream
                        // gives null, which also ends the loop.
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        // Every request gets the same 200 header promising 100000000 bytes, so a
                        // client reading the body waits for far more than is ever sent.
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: video/mp4\r\nContent-Length: 100000000\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        // Only a request line starting with GET gets body bytes; any other method,
                        // HEAD included, is closed after the header.
                        if (request.StartsWith("GET"))
                        {
                            // Sends 4096 zero bytes and then nothing, leaving the connection open;
                            // TrySetResult lets later GETs pass without throwing.
                            stream.Write(new byte[4096], 0, 4096);
                            Requested.TrySetResult(true);
                        }
                        else
                        {
                            client.Close();
                        }
                    }
                }
                catch (Exception)
                {
                    // closed
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Stopping the listener makes AcceptTcpClient throw, which ends the accept thread
            // through the catch; closing the clients cuts any stalled download.
            _listener.Stop();
            _clients.ForEach(c => c.Close());
        }
    }
}
