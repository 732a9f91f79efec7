/*
 * Tests the background report and update threads against the shared local server from StandIn.
 * Each test hooks the thread's success or done event and its error event to a
 * TaskCompletionSource, calls Start, then blocks in Wait.For until one of them fires. Because
 * OnError calls TrySetException, a reported error surfaces as an exception from Wait.For and fails
 * the test. For posting threads, the body the server stored is then read back through
 * StandIn.Posted and parsed as JSON.
 */
using System.IO.Compression;
using Calredex.Common.Helpers;
using Calredex.Common.Models;
using Calredex.Common.Threads;
using DeviceId;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calredex.Tests;

public class ServiceTests
{
    public ServiceTests()
    {
        // ConstantHelper is static and xUnit runs this constructor before each test, so every
        // thread built here reaches the local server.
        ConstantHelper.FeedbackServiceUrl = StandIn.BaseUrl;
        ConstantHelper.DeviceIdReportUrl = StandIn.BaseUrl + "/report";
    }

    [Fact]
    public void UpdateCheckThread_reads_the_served_version_and_reports_a_missing_one()
    {
        // The file goes into the served folder, so the server answers /update.json with this JSON.
        File.WriteAllText(Path.Combine(StandIn.FolderPath, "update.json"),
            "{\"ProductId\":3,\"VersionStr\":\"2.1.0\",\"Title\":\"New\",\"ChangeLog\":\"Fixes\",\"DownloadLink\":\"http://127.0.0.1/d\",\"ReleaseDateTime\":\"2026-12-01T00:00:00\"}");
        var thread = new UpdateCheckThread(NullLogger<UpdateCheckThread>.Instance);
        var success = new TaskCompletionSource<ProductLatestVersionInfo>();
        var error = new TaskCompletionSource<string>();
        // TrySetResult, rather than SetResult, keeps a repeated event from throwing.
        thread.OnSuccess += (_, info) => success.TrySetResult(info);
        thread.OnError += (_, message) => error.TrySetResult(message);

        thread.Start(StandIn.BaseUrl + "/update.json");
        var version = Wait.For(success);
        Assert.Equal("2.1.0", version.VersionStr);
        Assert.Equal("Fixes", version.ChangeLog);
        // The ReleaseDateTime text has a zero time part, so it parses to a DateTime at midnight.
        Assert.Equal(new DateTime(2026, 12, 1), version.ReleaseDateTime);

        // The same thread object is started again, and a path with no file behind it must raise
        // OnError with a non-empty message.
        thread.Start(StandIn.BaseUrl + "/missing.json");
        Assert.NotEmpty(Wait.For(error));
    }

    [Fact]
    public void FeedbackSendThread_sends_the_message_with_the_zipped_logs()
    {
        // The unique app name gives an app data folder no other run uses, and the finally block
        // deletes it.
        string appName = Wait.NewAppName();
        string appDataFolderPath = DirectoryHelper.AppDataFolder(appName);
        Directory.CreateDirectory(Path.Combine(appDataFolderPath, "logs"));
        File.WriteAllText(Path.Combine(appDataFolderPath, "logs", "log.txt"), "log line");
        // The zip is expected to hold an entry whose name starts with "ffmpeg_error_", built from
        // the tool name and the kind passed here.
        LogHelper.WriteBackendOutput(appName, "ffmpeg", "ffmpeg output", "error");
        try
        {
            var thread = new FeedbackSendThread(NullLogger<FeedbackSendThread>.Instance);
            var done = new TaskCompletionSource<bool>();
            thread.OnDone += _ => done.TrySetResult(true);
            thread.OnError += (_, message) => done.TrySetException(new Exception(message));
            thread.Start("It works", "user@example.com", appName);
            Wait.For(done);

            // Posts build up in the shared server folder across tests, so Last takes the newest.
            var body = JObject.Parse(StandIn.Posted("/api/FeedBack/FeedBack").Last());
            Assert.Equal("user@example.com", (string?)body["email"]);
            // The email is sent as plain text, while the message is base64 of its UTF-8 bytes.
            Assert.Equal("It works", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)body["message"]!)));
            // zipFileContent is base64 of a whole zip archive, opened here from memory to list its
            // entries.
            using var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String((string)body["zipFileContent"]!)));
            Assert.Contains(zip.Entries, e => e.Name == "log.txt");
            Assert.Contains(zip.Entries, e => e.Name.StartsWith("ffmpeg_error_"));
        }
        finally
        {
            Directory.Delete(appDataFolderPath, true);
        }
    }

    [Fact]
    public void ExceptionSendThread_and_ProductDeviceIdReportThread_post_their_reports()
    {
        var exceptionThread = new ExceptionSendThread();
        var exceptionDone = new TaskCompletionSource<bool>();
        exceptionThread.OnDone += _ => exceptionDone.TrySetResult(true);
        exceptionThread.OnError += (_, message) => exceptionDone.TrySetException(new Exception(message));
        exceptionThread.Start("System.Exception: boom", "1.2.3");
        Wait.For(exceptionDone);
        var exception = JObject.Parse(StandIn.Posted("/api/FeedBack/Exception").Last());
        // Unlike the feedback message, the exception text and the app version arrive as plain
        // strings.
        Assert.Equal("System.Exception: boom", (string?)exception["exceptionPayload"]);
        Assert.Equal("1.2.3", (string?)exception["appVersion"]);

        var reportThread = new ProductDeviceIdReportThread();
        var reportDone = new TaskCompletionSource<bool>();
        reportThread.OnDone += _ => reportDone.TrySetResult(true);
        reportThread.OnError += (_, message) => reportDone.TrySetException(new Exception(message));
        reportThread.Start("user@example.com", "videodownloader");
        Wait.For(reportDone);
        var report = JObject.Parse(StandIn.Posted("/report").Last());
        Assert.Equal("videodownloader", (string?)report["ProductSlug"]);
        Assert.Equal("user@example.com", (string?)report["Email"]);
        // The expected id is built locally with the same DeviceIdBuilder settings, so both sides
        // must run on the same machine.
        Assert.Equal(new DeviceIdBuilder().OnWindows(w => w.AddWindowsDeviceId()).ToString(), (string?)report["DeviceId"]);
    }
}
