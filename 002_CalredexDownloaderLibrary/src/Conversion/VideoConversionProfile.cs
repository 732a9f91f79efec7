/*
 * Defines the settings object that the command-line providers read to build ffmpeg lines, plus
 * label strings for quality tiers. TargetDevice picks the provider, and codec, size, bitrate and
 * trim fields fill its template. Some string values act as switches: noVideo and noAudio drop a
 * stream, and libfaac maps to the built-in aac encoder. IsPremium carries XmlIgnore, so
 * XmlSerializer leaves it out.
 */
using System;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;


namespace Calredex.Downloader.Library.Conversion
{
    /// <summary>
    /// Fixed text for each MP4 quality tier; FHD, for example, is MP4 1080p.
    /// </summary>
    internal static class MP4ProfilesQuality
    {
        public static string UHD = "MP4 4K";
        public static string UHD8K = "MP4 8K";
        public static string FHD = "MP4 1080p";
        public static string HD = "MP4 720p";
        public static string SD = "MP4 480p";
    }

    internal static class ProfilesQuality
    {
        public static string UHD = "2160p";
        public static string UHD8K = "4320p";
        public static string FHD = "1080p";
        public static string HD = "720p";
        public static string SD576 = "576p";
        public static string SD480 = "480p";
        public static string NHD = "360p";
        public static string QVGA = "240p";
        public static string QCIF = "144p";
        public static string SQCIF = "96p";
    }
    
    public class VideoConversionProfile
    {
        public string FeedFileNameFormat;

        [XmlIgnore]
        public bool IsPremium { get; set; }

        public int AudioBitrate { get; set; }
        public string AudioCodec { get; set; }
        /// <summary>
        /// The default of 44100 Hz takes the Hz branch of the Computer provider's sample-rate
        /// option.
        /// </summary>
        public int AudioSampleRate { get; set; } = 44100;

        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Used only by the Computer provider, which takes X+Width and Y+Height off the input size
        /// and offsets the crop by X and Y.
        /// </summary>
        public Rectangle? CropArea
        {
            get => _cropArea;
            set { _cropArea = value; }
        }
        private Rectangle? _cropArea;

        public bool Deinterlace { get; set; }
        public string DurationTimeline { get; set; }
        public string FileFormat { get; set; }
        public string FileLocation { get; set; }
        public int Fps { get; set; }
        public int Height { get; set; }
        public string Identity { get; set; }
        public bool IgnoreAspectRatio { get; set; }
        public string InitTimeline { get; set; }
        public bool IsMono { get; set; }
        public bool IsPredefinedFormat { get; set; }
        public string Name { get; set; }
        public bool NormalizeAudioVolume { get; set; }
        /// <summary>
        /// Read only when VideoBitrate is 0: below 100, 100 to 999, and 1000 or more select three
        /// rate-control presets in the Computer provider.
        /// </summary>
        public int PreferedQuality { get; set; }
        public VideoStreamTypes? PreferedStreamType { get; set; }
        public string Preset { get; set; }
        public bool SameQuality { get; set; }
        public TargetDevices TargetDevice { get; set; }
        public bool TryOriginal { get; set; }

        public bool TwoPassEncoding { get; set; }
        public int VideoBitrate { get; set; }
        public string VideoCodec { get; set; }
        /// <summary>
        /// The default of 256 becomes the 3GP provider's -vol value.
        /// </summary>
        public int VolumeLevel { get; set; } = 256;
        public string WatermarkLogo { get; set; }
        public ItemPosition? WatermarkPosition { get; set; }
        public string WatermarkText { get; set; }
        public ItemPosition? WatermarkTextPosition { get; set; }
        public int Width { get; set; }
        /// <summary>
        /// True by default, which adds no motion-estimation option; false forces -me_method dia.
        /// </summary>
        public bool UseMotionEstimation { get; set; } = true;

        /// <summary>
        /// Copies most settings into a new profile returned as object, so callers must cast it.
        /// FeedFileNameFormat, IsPremium, CropArea, InitTimeline, DurationTimeline and both
        /// watermark positions are not copied and keep their defaults in the clone.
        /// </summary>
        public object Clone()
        {
            return new VideoConversionProfile
            {
                Name = Name,
                Identity = Identity,
                CreationDate = CreationDate,                
                VideoCodec = VideoCodec,
                VideoBitrate = VideoBitrate,
                AudioCodec = AudioCodec,
                AudioBitrate = AudioBitrate,
                AudioSampleRate = AudioSampleRate,
                FileFormat = FileFormat,
                FileLocation = FileLocation,
                Width = Width,
                Height = Height,
                Preset = Preset,
                TargetDevice = TargetDevice,
                PreferedQuality = PreferedQuality,
                TryOriginal = TryOriginal,
                PreferedStreamType = PreferedStreamType,
                VolumeLevel = VolumeLevel,
                Deinterlace = Deinterlace,
                UseMotionEstimation = UseMotionEstimation,
                WatermarkText = WatermarkText,
                WatermarkLogo = WatermarkLogo,
                TwoPassEncoding = TwoPassEncoding,
                SameQuality = SameQuality,
                IsPredefinedFormat = IsPredefinedFormat,
                IgnoreAspectRatio = IgnoreAspectRatio,
                IsMono = IsMono,
                Fps = Fps,
                NormalizeAudioVolume = NormalizeAudioVolume
            };
        }

        /// <summary>
        /// Produces one line with name, codecs, video bitrate, format, location, size, preset and
        /// target device; trims, crop and audio details are left out.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("VideoConversionProfile");
            sb.AppendFormat(" Name={0}", this.Name);
            sb.AppendFormat(" VideoCodec={0}", this.VideoCodec);
            sb.AppendFormat(" VideoBitrate={0}", this.VideoBitrate);
            sb.AppendFormat(" AudioCodec={0}", this.AudioCodec);
            sb.AppendFormat(" FileFormat={0}", this.FileFormat);
            sb.AppendFormat(" FileLocation={0}", this.FileLocation);
            sb.AppendFormat(" Width={0}", this.Width);
            sb.AppendFormat(" Height={0}", this.Height);
            sb.AppendFormat(" Preset={0}", this.Preset);
            sb.AppendFormat(" TargetDevice={0}", this.TargetDevice);
            return sb.ToString();
        }

        /// <summary>
        /// Values are explicit from ThreeGP on: Original 0, Computer 1, ThreeGP 5, TV 6, Gif 7.
        /// DownloaderEncodeCommandlineGenerator maps Computer, ThreeGP, TV and Gif to providers and
        /// treats Original as no conversion.
        /// </summary>
        public enum TargetDevices
        {
            Original,
            Computer,            
            ThreeGP = 5,
            TV,
            Gif
        }
    }
}
