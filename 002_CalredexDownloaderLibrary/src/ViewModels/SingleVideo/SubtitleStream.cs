/*
 * One subtitle entry of a VideoItem; both fields may be null.
 */
using System;

namespace Calredex.Downloader.Library.ViewModels.SingleVideo
{
    [Serializable]
    public class SubtitleStream
    {
        public string? Url { get; set; }
        public string? LanguageCode { get; set; }
    }
}
