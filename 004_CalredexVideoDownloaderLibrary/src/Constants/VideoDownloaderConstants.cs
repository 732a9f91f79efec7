/*
 * Application-wide values: identifiers, update and purchase addresses, and a daily download limit
 * of 5 counted under the DownloadCount key.
 */
namespace Calredex.VideoDownloader.Library.Constants;

public static class VideoDownloaderConstants
{
    public static string UpdateUrl = "https://update.videotools.example/video-downloader";
    public static string AppNo = "3";
    public static string AppName = "CalredexVideoDownloader";
    public static string DownloadCountKey = "DownloadCount";
    public static int MaxDailyDownloadCount = 5;
    public static string PurchaseUrl = "https://videotools.example/buy/video-downloader";
    public static string ProgramSlug = "videodownloader";
}
