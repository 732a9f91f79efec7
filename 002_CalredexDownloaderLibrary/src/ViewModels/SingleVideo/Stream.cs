/*
 * One audio or video format of a VideoItem, chosen by index through its selected-stream
 * properties. String fields start empty and the flag starts false, so a new instance holds no null
 * strings.
 */
using System;
using Calredex.Common.Helpers;

namespace Calredex.Downloader.Library.ViewModels.SingleVideo
{
    [Serializable]
    public class Stream
    {
        public StreamType StreamType { get; set; }
        public string Resolution { get; set; } = string.Empty;
        public string FormatId { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string OutputFileExt { get; set; } = string.Empty;
        public string SeperateAudioFormatId { get; set; } = string.Empty;
        public double Bitrate { get; set; }
        public string Language { get; set; } = string.Empty;
        public bool NeedsSeperateVideoDownload { get; set; } = false;
    }
}
