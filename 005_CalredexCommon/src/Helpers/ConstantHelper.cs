/*
 * Holds the shared option lists, fixed format identifiers and service settings read across the
 * app.
 */
namespace Calredex.Common.Helpers
{
    public static class ConstantHelper
    {
        public const string None = "none";
        /// <summary>
        /// The option lists are plain arrays indexed by position, and the first browser entry is
        /// the capitalised "None", not the lowercase None constant.
        /// </summary>
        public static readonly string[] Browsers = { "None", "Chrome", "Firefox", "Edge", "Vivaldi", "Brave" };
        public static readonly string[] Formats = { "MP3", "M4A", "OGG" };
        public static readonly string[] Qualities = { "Best Quality", "High - 256 kbps", "Medium - 192 kbps", "Low - 128 kbps" };
        public static readonly int[] DownloadCounts = { 1, 2, 4, 6, 8 };

        /// <summary>
        /// Each format id pairs with the name constant below that has the same suffix.
        /// </summary>
        public const string SeparateFormatIdForWebm = "251";
        public const string SeparateFormatIdForMp4 = "140";

        public const string SeparateFormatNameForWebm = "Opus";
        public const string SeparateFormatNameForMp4 = "M4a";

        /// <summary>
        /// Addresses of the maker's services; tests and runs point them at a stand-in.
        /// </summary>
        public static string FeedbackServiceUrl = "https://fb.feedback.example";
        /// <summary>
        /// Both service addresses are static fields rather than constants, so they can be
        /// reassigned at run time; this one is posted to directly, with no relative path.
        /// </summary>
        public static string DeviceIdReportUrl = "https://pdr.devicereport.example/report";

        public const string UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:135.0) Gecko/20100101 Firefox/135.0";
    }
}
