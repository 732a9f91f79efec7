/*
 * Holds one video's extracted metadata, its audio, video and subtitle streams, the selected index
 * for each, and the file extensions offered. The selected-stream properties index straight into
 * the lists, and SelectedStream picks audio or video according to DownloadVideo.
 */
using Calredex.Downloader.Library.Conversion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calredex.Downloader.Library.ViewModels.SingleVideo
{
    [Serializable]
    public class VideoItem
    {
        public List<Stream> AudioStreams { get; set; } = new List<Stream>();
        public List<Stream> VideoStreams { get; set; } = new List<Stream>();
        public List<SubtitleStream> SubtitleStreams { get; set; } = new List<SubtitleStream>();
        /// <summary>
        /// Holds a 1-based position for playlist entries and null for standalone videos;
        /// IsInPlaylist reads only this.
        /// </summary>
        public int? PlaylistIndex { get; set; }
        /// <summary>
        /// Null by default; the extraction threads fill it with the path returned by the thumbnail
        /// handler.
        /// </summary>
        public string ThumbFilePath { get; set; } = null;
        public string ThumbLink { get; set; } = string.Empty;
        public string Duration { get; set; } = string.Empty;
        public string Uploader { get; set; } = string.Empty;
        public string UploadDate { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Album { get; set; } = string.Empty;
        public string Artist { get; set; } = string.Empty;
        public int SelectedAudioStreamIndex { get; set; }
        public int SelectedVideoStreamIndex { get; set; }
        public int SelectedSubtitleStreamIndex { get; set; }
        public bool DownloadVideo { get; set; } = true;
        public List<string> VideoExtensions { get; set; } = new List<string>();
        public List<string> AudioExtensions { get; set; } = new List<string>();
        public VideoConversionProfile VideoConversionProfile { get; set; }

        /// <summary>
        /// There is no bounds check: with an empty list, index 0 throws
        /// ArgumentOutOfRangeException, and the other selected-stream properties behave the same
        /// way.
        /// </summary>
        public Stream SelectedAudioStream
        {
            get { return AudioStreams[SelectedAudioStreamIndex]; }
        }
        public Stream SelectedVideoStream
        {
            get { return VideoStreams[SelectedVideoStreamIndex]; }
        }
        public SubtitleStream SelectedSubtitleStream
        {
            get { return SubtitleStreams[SelectedSubtitleStreamIndex]; }
        }
        /// <summary>
        /// With DownloadVideo false this returns the selected audio stream; since DownloadVideo
        /// defaults to true, a new item returns the video stream.
        /// </summary>
        public Stream SelectedStream
        {
            get
            {
                if (!DownloadVideo)
                {
                    return SelectedAudioStream;
                }
                return SelectedVideoStream;
            }
        }
        public bool IsInPlaylist { get { return PlaylistIndex.HasValue; } }
        
        /// <summary>
        /// Null or empty extensions are ignored and duplicates are kept out, so the list stays
        /// unique.
        /// </summary>
        public void AddVideoExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return;
            }
            if (!VideoExtensions.Contains(extension))
            {
                VideoExtensions.Add(extension);
            }
        }

        /// <summary>
        /// This also skips any extension already in VideoExtensions, but only at add time;
        /// FilterAudioExtensions removes the ones added before the video list had them.
        /// </summary>
        public void AddAudioExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return;
            }
            if (!AudioExtensions.Contains(extension) && !VideoExtensions.Contains(extension))
            {
                AudioExtensions.Add(extension);
            }
        }

        public void FilterAudioExtensions()
        {
            if (AudioExtensions.Count == 0)
            {
                return;
            }
            // The loop walks backward so RemoveAt does not shift entries not yet visited. For
            // example, audio [m4a, webm] with video [webm] leaves audio [m4a].
            for (int index = AudioExtensions.Count - 1; index >= 0; index--)
            {
                if (VideoExtensions.Contains(AudioExtensions[index]))
                {
                    AudioExtensions.RemoveAt(index);
                    continue;
                }                
            }
        }
    }
}
