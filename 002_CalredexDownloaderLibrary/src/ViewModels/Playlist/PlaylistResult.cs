/*
 * Outcome of an extraction run: successful items go in VideoInfos, and each failed link goes with
 * its reason in FailedLinks. Both lists start empty, not null.
 */
using Calredex.Downloader.Library.ViewModels.SingleVideo;
using System.Collections.Generic;

namespace Calredex.Downloader.Library.ViewModels.Playlist
{
    public class FailedLink
    {
        public string Link { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;
    }

    public class PlaylistResult
    {
        public List<VideoItem> VideoInfos { get; set; } = new List<VideoItem>();
        public List<FailedLink> FailedLinks { get; set; } = new List<FailedLink>();
    }
}
