/*
 * The record deserialised from the update endpoint's JSON by UpdateCheckThread and passed to its
 * success event; property names must match the response fields, ignoring case.
 */
namespace Calredex.Common.Models
{
    public class ProductLatestVersionInfo
    {
        public int ProductId { get; set; }
        public string ProductTitle { get; set; }
        public string VersionStr { get; set; }
        public string Title { get; set; }
        public string ChangeLog { get; set; }
        public string DownloadLink { get; set; }
        public DateTime ReleaseDateTime { get; set; }
    }
}
