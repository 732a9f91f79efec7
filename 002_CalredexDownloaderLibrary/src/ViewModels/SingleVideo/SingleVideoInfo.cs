/*
 * Pairs one VideoItem with a numeric Id and a creation time; VideoItem has no default and may be
 * null.
 */
using Calredex.Downloader.Library.ViewModels.Playlist;
using System;

namespace Calredex.Downloader.Library.ViewModels.SingleVideo
{
    public class SingleVideoInfo
    {
        public int Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public VideoItem VideoItem { get; set; }
    }
}
