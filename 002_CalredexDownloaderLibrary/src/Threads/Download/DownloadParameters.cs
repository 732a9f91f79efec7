/*
 * Plain settings holder for a download; every property starts as an empty string, zero or false
 * until the caller assigns it.
 */
namespace Calredex.Downloader.Library.Threads.Download
{
    public class DownloadParameters
    {
        public string OutputFolder { get; set; } = string.Empty;

        public int BrowserIndex { get; set; } = 0;

        public string Proxy { get; set; } = string.Empty;

        public bool EmbedCoverArt { get; set; } = false;

        public bool CreateSubfolders { get; set; } = false;

        public bool SkipSponsor { get; set; } = false;
    }
}
