/*
 * Settings for one extraction call. The extraction threads fill every field, using empty strings
 * for unused ones, setting AudioLanguage to "en" and setting Report to true.
 */
using System.ComponentModel.DataAnnotations;

namespace Calredex.Downloader.Library.ViewModels.Options
{
    public class Options
    {
        public string? VideoLink { get; set; }

        public string? PlaylistLink { get; set; }

        public string? PlaylistFile { get; set; }


        public string? UserName { get; set; }

        public string? Password { get; set; }

        public string? Browser { get; set; }

        public string? Exe { get; set; }

        public string? Proxy { get; set; }

        public bool Report { get; set; }

        public string? Db { get; set; }

        public string? AudioLanguage { get; set; }
    }
}
