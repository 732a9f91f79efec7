/*
 * Playlist metadata plus its entries, as returned by the video handler's playlist lookup.
 */
using System.Collections.Generic;

namespace Calredex.Downloader.Library.ViewModels.Playlist
{
    public class PlaylistEntry
    {
        public string? Title { get; set; }
        public string? Url { get; set; }
        public long Duration {  get; set; }
    }

    public class PlaylistInfo
    {
        public PlaylistInfo()
        {
            // Initialised here so a new instance never has a null entry list, letting callers read
            // Count without a check.
            PlaylistEntries = new List<PlaylistEntry>();
        }

        public string? Title { get; set; }
        public string? Artist { get; set; }
        public string? Url { get; set; }

        public List<PlaylistEntry> PlaylistEntries { get; set; }
    }

}
