/*
 * Runs helpers of the common library on real registry and disk state. The three tests that take an
 * app name from Wait.NewAppName work under that name's registry key or app-data folder and remove
 * it in a finally block; the copy test uses two temp folders. Only returned values and files left
 * on disk are checked.
 */
using System.IO.Compression;
using Calredex.Common.Account;
using Calredex.Common.Helpers;
using Calredex.Common.Licence;
using Microsoft.Win32;
using Xunit;

namespace Calredex.Tests;

public class CommonTests
{
    [Fact]
    public void DailyActionLimitor_counts_up_to_the_cap()
    {
        string appName = Wait.NewAppName();
        var limitor = new DailyActionLimitor();
        try
        {
            // This holds only if no count is stored yet for this name. With a cap of 3, remaining
            // starts at 3; the first increase returns the new count 1, leaving 2; the third
            // returns 3, leaving 0.
            Assert.Equal(3, limitor.GetRemainingActionCount(appName, "DownloadCount", 3));
            Assert.Equal(1, limitor.IncreaseDailyActionCount(appName, "DownloadCount", 3));
            Assert.Equal(2, limitor.GetRemainingActionCount(appName, "DownloadCount", 3));
            limitor.IncreaseDailyActionCount(appName, "DownloadCount", 3);
            Assert.Equal(3, limitor.IncreaseDailyActionCount(appName, "DownloadCount", 3));
            Assert.Equal(0, limitor.GetRemainingActionCount(appName, "DownloadCount", 3));
        }
        finally
        {
            // Passing false keeps the cleanup from throwing if the key was never made.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\CalredexSoft\" + appName, false);
        }
    }

    [Fact]
    public void LogHelper_writes_zips_and_deletes_log_files()
    {
        string appName = Wait.NewAppName();
        string appDataFolderPath = DirectoryHelper.AppDataFolder(appName);
        try
        {
            Directory.CreateDirectory(Path.Combine(appDataFolderPath, "logs"));
            File.WriteAllText(Path.Combine(appDataFolderPath, "logs", "log20261214.txt"), "log line");
            // No backend output yet, so there is no backends folder.
            using (var zip = ZipFile.OpenRead(LogHelper.CompressLogFolders(appName)))
            {
                // Only names are compared, since an entry's FullName may carry a folder; Single
                // also fails on any extra entry.
                Assert.Equal("log20261214.txt", Path.GetFileName(Assert.Single(zip.Entries).FullName));
            }

            LogHelper.WriteBackendOutput(appName, "yt-dlp", "backend output", "success");
            string backendFilePath = Assert.Single(Directory.GetFiles(Path.Combine(appDataFolderPath, "backends")));
            Assert.Equal("backend output", File.ReadAllText(backendFilePath));

            string zipFilePath = LogHelper.CompressLogFolders(appName);
            using (var zip = ZipFile.OpenRead(zipFilePath))
            {
                // Sorting makes zip order irrelevant, but the expected array assumes the log name
                // sorts before the backend file's name.
                Assert.Equal(new[] { "log20261214.txt", Path.GetFileName(backendFilePath) },
                    zip.Entries.Select(e => Path.GetFileName(e.FullName)).OrderBy(n => n));
            }

            // With 1, the files just written stay; with 0, both go. The logs folder itself stays,
            // since GetFiles on it would throw otherwise.
            LogHelper.DeleteOldLogs(appName, 1);
            Assert.True(File.Exists(backendFilePath));
            LogHelper.DeleteOldLogs(appName, 0);
            Assert.False(File.Exists(backendFilePath));
            Assert.Empty(Directory.GetFiles(Path.Combine(appDataFolderPath, "logs")));
        }
        finally
        {
            Directory.Delete(appDataFolderPath, true);
        }
    }

    [Fact]
    public void BackendHelper_copies_to_app_data_and_overwrites_only_when_asked()
    {
        string sourceFolderPath = Directory.CreateTempSubdirectory().FullName;
        string appDataFolderPath = Directory.CreateTempSubdirectory().FullName;
        string sourceFilePath = Path.Combine(sourceFolderPath, "yt-dlp");
        File.WriteAllText(sourceFilePath, "new");
        File.WriteAllText(Path.Combine(appDataFolderPath, "yt-dlp"), "old");

        // With overwrite off, the existing file keeps "old", yet its path is still returned rather
        // than null, and the next call writes to that same path.
        string? copiedFilePath = BackendHelper.CopyToAppData(sourceFilePath, appDataFolderPath, false);
        Assert.Equal("old", File.ReadAllText(copiedFilePath!));
        BackendHelper.CopyToAppData(sourceFilePath, appDataFolderPath, true);
        Assert.Equal("new", File.ReadAllText(copiedFilePath!));
        Assert.Null(BackendHelper.CopyToAppData(Path.Combine(sourceFolderPath, "missing"), appDataFolderPath, true));
    }

    [Fact]
    public void HtmlParseHelper_lists_the_links_of_a_page()
    {
        // Links come in page order as written, the relative one unresolved and the empty href
        // skipped; a page without anchors gives an empty sequence.
        Assert.Equal(new[] { "http://a.example/1", "/2" },
            HtmlParseHelper.GetLinks("<p><a href=\"http://a.example/1\">1</a><a href=\"/2\">2</a><a href=\"\">x</a></p>"));
        Assert.Empty(HtmlParseHelper.GetLinks("<p>no links</p>"));
    }

    [Fact]
    public void AccountManager_finds_the_account_of_a_link_site()
    {
        string appName = Wait.NewAppName();
        string appDataFolderPath = DirectoryHelper.AppDataFolder(appName);
        Directory.CreateDirectory(appDataFolderPath);
        try
        {
            File.WriteAllText(Path.Combine(appDataFolderPath, "accounts.json"),
                "[{\"Site\":\"video.example\",\"AccountType\":1,\"UserName\":\"me\",\"Password\":\"pw\",\"Browser\":0}]");
            var accountManager = new AccountManager(appName);
            // The constructor does not read the file, so lookups give null until LoadAccounts
            // runs.
            Assert.Null(accountManager.GetFromUrl("https://www.video.example/watch?v=1"));
            accountManager.LoadAccounts();

            Assert.Equal("me", accountManager.GetFromUrl("https://www.video.example/watch?v=1")!.UserName);
            Assert.Null(accountManager.GetFromUrl("https://other.example/watch?v=1"));
            Assert.Null(accountManager.GetFromUrl("https://notvideo.example/watch?v=1"));
        }
        finally
        {
            Directory.Delete(appDataFolderPath, true);
        }
    }
}
