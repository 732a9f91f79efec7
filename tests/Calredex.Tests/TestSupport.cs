/*
 * Holds the shared pieces the tests lean on. The assembly attribute turns off parallel tests,
 * because one server, its folder and static settings such as ConstantHelper, YoutubeSdkConfig and
 * ApiHelper are shared by all of them. StandIn lazily starts one CalredexServicesServer on a free
 * loopback port over a temp folder. Reading SiteUrl also builds the served media once with ffmpeg.
 * Wait blocks on a TaskCompletionSource with a timeout, makes unique app names, and reports the
 * licence state of an empty folder.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using Calredex.Common.Helpers;
using Calredex.Downloader.Library.Config;
using Calredex.Downloader.Library.Helpers;
using Calredex.Common.Licence;
using Calredex.LicenceValidator;
using System.Net.Sockets;
using CalredexServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calredex.Tests;

/// <summary>
/// One stand-in server for the whole run, over a temp folder that the tests fill.
/// </summary>
public static class StandIn
{
    /// <summary>
    /// Lazy creates and starts the server on the first read of BaseUrl or FolderPath, once per run.
    /// </summary>
    private static readonly Lazy<CalredexServicesServer> Server = new(() =>
    {
        // Binding port 0 lets the operating system pick a free port, and the listener is stopped
        // so the server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var server = new CalredexServicesServer(Directory.CreateTempSubdirectory("calredex-site").FullName, port);
        server.Start();
        return server;
    });

    /// <summary>
    /// The bool only lets Lazy run DoMakeSite once, and its value is never read.
    /// </summary>
    private static readonly Lazy<bool> Site = new(DoMakeSite);

    public static string BaseUrl => Server.Value.BaseUrl;

    /// <summary>
    /// The served video site, made once by ffmpeg: video.mp4 (3 s, 320x240, with sound), a DASH
    /// manifest with 640x360 and 320x180 video and m4a audio, page.html with the video and English
    /// subtitles, list.html with five videos, and thumb.png.
    /// </summary>
    public static string SiteUrl
    {
        get
        {
            // Reading the value forces the site to be built before the URL is handed out.
            _ = Site.Value;
            return BaseUrl;
        }
    }
    public static string FolderPath => Server.Value.FolderPath;

    private static bool DoMakeSite()
    {
        string folderPath = FolderPath;
        // The tools are set by bare command name.
        YoutubeSdkConfig.Instance.YoutubeDlPath = "yt-dlp";
        YoutubeSdkConfig.Instance.FFmpeg = "ffmpeg";
        YoutubeSdkConfig.Instance.FFProbe = "ffprobe";
        ApiHelper.ServiceUrl = BaseUrl;
        Directory.CreateDirectory(Path.Combine(folderPath, "dash"));
        // This makes a 3-second test pattern at 320x240 and 25 fps with a sine tone, and -shortest
        // ends the file at the shorter input.
        RunTool("ffmpeg", "-v error -y -f lavfi -i testsrc=duration=3:size=320x240:rate=25 -f lavfi -i sine=duration=3 "
                        + "-c:v libx264 -c:a aac -shortest video.mp4", folderPath);
        // The video input is mapped twice, giving two streams scaled to 640x360 and 320x180. The
        // adaptation sets put both videos in set 0 and the audio in set 1.
        RunTool("ffmpeg", "-v error -y -f lavfi -i testsrc=duration=3:size=640x360:rate=25 -f lavfi -i sine=duration=3 "
                        + "-map 0:v -map 0:v -map 1:a -c:v libx264 -c:a aac -s:v:0 640x360 -s:v:1 320x180 -f dash "
                        + "-adaptation_sets \"id=0,streams=v id=1,streams=a\" dash/manifest.mpd", folderPath);
        RunTool("ffmpeg", "-v error -y -f lavfi -i testsrc=size=320x240 -frames:v 1 thumb.png", folderPath);
        File.WriteAllText(Path.Combine(folderPath, "sub.vtt"), "WEBVTT\n\n00:00.000 --> 00:02.000\nHello\n");
        File.WriteAllText(Path.Combine(folderPath, "page.html"), "<html><head><title>Test Page</title></head><body>"
            + "<video src=\"video.mp4\"><track kind=\"subtitles\" srclang=\"en\" src=\"sub.vtt\"></video></body></html>");
        var videos = new StringBuilder();
        for (int index = 1; index <= 5; index++)
        {
            // The five copies give list.html five distinct video URLs, and true lets an existing
            // copy be overwritten.
            File.Copy(Path.Combine(folderPath, "video.mp4"), Path.Combine(folderPath, $"video{index}.mp4"), true);
            videos.Append($"<video src=\"video{index}.mp4\"></video>");
        }

        File.WriteAllText(Path.Combine(folderPath, "list.html"),
            $"<html><head><title>My List</title></head><body>{videos}</body></html>");
        return true;
    }

    /// <summary>
    /// Standard output is redirected and read to the end before WaitForExit, so the child cannot
    /// stall on a full pipe. A nonzero exit fails the test with the command line in the message.
    /// </summary>
    public static ProcessRunResult RunTool(string fileName, string arguments, string workingFolderPath)
    {
        using var process = Process.Start(new ProcessStartInfo(fileName, arguments)
        {
            UseShellExecute = false, WorkingDirectory = workingFolderPath, RedirectStandardOutput = true
        })!;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{fileName} {arguments} failed");
        return new ProcessRunResult { ExitCode = process.ExitCode, Output = output };
    }

    /// <summary>
    /// The bodies of the POSTs whose path ends as given, in order of arrival.
    /// </summary>
    public static List<string> Posted(string pathEnd)
    {
        string folderPath = Path.Combine(FolderPath, "posts");
        // Saved posts are matched by name, with '/' turned into '_'. For example, "/report"
        // becomes the pattern "*_report.txt". Files are sorted by name, and if no post has arrived
        // yet the list is empty.
        return !Directory.Exists(folderPath) ? [] : Directory.GetFiles(folderPath, "*" + pathEnd.Replace('/', '_') + ".txt")
            .OrderBy(f => f).Select(File.ReadAllText).ToList();
    }
}

public static class Wait
{
    public static T For<T>(TaskCompletionSource<T> source, int seconds = 60)
    {
        // Wait returns false on timeout, failing with "timed out". If the source was faulted
        // through TrySetException, Wait throws instead.
        Assert.True(source.Task.Wait(TimeSpan.FromSeconds(seconds)), "timed out");
        return source.Task.Result;
    }

    /// <summary>
    /// Format "N" gives the GUID as 32 hex digits without hyphens.
    /// </summary>
    public static string NewAppName() => "CalredexTests-" + Guid.NewGuid().ToString("N");

    /// <summary>
    /// The licence state that LicenceManager gives here, where no key is stored.
    /// </summary>
    public static LicenceResult LicenceHere =>
        new LicenceManager().GetLicenceData("3", Directory.CreateTempSubdirectory().FullName).LicenceResult;
}
