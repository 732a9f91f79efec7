/*
 * A video list item that also carries raw image bytes, empty by default.
 */
using System;

namespace Calredex.Downloader.Library.ViewModels.Exim
{
    internal class EximViewModel : VideoListItem
    {
        public byte[] ImageData { get; set; } = Array.Empty<byte>();
    }
}
