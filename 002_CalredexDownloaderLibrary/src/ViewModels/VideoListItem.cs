/*
 * Wraps a VideoItem with an identifier and a selected format; VideoItem starts as a new instance.
 */
using System;

namespace Calredex.Downloader.Library.ViewModels
{
    public class VideoListItem
    {
        public Guid Id { get; set; }
        public SingleVideo.VideoItem VideoItem { get; set; } = new SingleVideo.VideoItem();
        public int SelectedFormat { get; set; }
    }
}
