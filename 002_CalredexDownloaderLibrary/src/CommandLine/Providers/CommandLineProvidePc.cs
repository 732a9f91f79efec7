/*
 * Builds the ffmpeg lines for the Computer target: one line for single-pass encoding, or a pass-1
 * and pass-2 pair when TwoPassEncoding is set. Small helpers each turn part of the profile into an
 * option fragment, and GetConversionString drops these into bracketed placeholders of a template.
 * {0} and {1} are left for the caller's string.Format. Crop and scale share one -vf chain, so the
 * crop helper is given the video fragment and stays empty when that fragment already holds a crop.
 * Ogg output uses its own template with -f ogg forced and no audio options.
 */
using System.Globalization;
using Calredex.Downloader.Library.Conversion;

namespace Calredex.Downloader.Library.CommandLine.Providers
{
    internal class CommandLineProvidePc : CommandLineProvider
    {
        public override string[] GetCommandLine(VideoConversionProfile videoConversionProfile)
        {
            return GetConversionString(videoConversionProfile);
        }

        /// <summary>
        /// The thread count is fixed at one whatever the profile holds.
        /// </summary>
        private static string GetThreadsSettings(VideoConversionProfile profile)
        {
            return "-threads 1";
        }

        private static string GetVideoCodec(VideoConversionProfile profile)
        {
            return profile.VideoCodec;
        }

        /// <summary>
        /// SameQuality returns only -q:v 1, with no codec, size or bitrate, and a noVideo codec
        /// gives -vn. Otherwise the codec, size and bitrate are joined with no separator, since the
        /// size and bitrate fragments each begin with a space.
        /// </summary>
        private static string GetVideoSettings(VideoConversionProfile profile)
        {
            if (profile.SameQuality)
            {
                return " -q:v 1";
            }

            if (profile.VideoCodec != "noVideo")
            {
                return "-vcodec [VCODEC][SIZE][VBITRATE]"
                    .Replace("[VCODEC]", GetVideoCodec(profile))
                    .Replace("[VBITRATE]", GetVideoBitrate(profile.VideoBitrate, profile.PreferedQuality, profile.VideoCodec))
                    .Replace("[SIZE]", GetVideoSize(profile));
            }

            return " -vn";
        }

        private static string GetVideoSize(VideoConversionProfile profile)
        {
            // Reached only from the ogg template, because GetVideoSettings handles noVideo before
            // calling here.
            if (profile.VideoCodec == "noVideo")
            {
                return " -vn";
            }

            if (!profile.IgnoreAspectRatio)
            {
                // Same even-dimension scaling as the 3GP provider; e.g. a 1080x1920 portrait
                // source at Height 640 comes out 360x640. A crop goes first in the same chain, as a
                // second -vf would replace this one.
                var crop = GetCropSettings(profile, string.Empty);
                return string.Format("{2}scale=\"'if(gt(iw,ih),{0})+ifnot(gt(iw,ih),trunc(oh*a/2)*2)':'if(gt(iw,ih),trunc(ow/a/2)*2)+ifnot(gt(iw,ih),{1})'\"", profile.Width, profile.Height, crop == string.Empty ? " -vf " : crop + ",");
            }

            // With IgnoreAspectRatio the exact size is forced and this string holds no crop, so
            // any crop goes in through the [CROP] placeholder.
            return string.Format(" -s {0}x{1}", profile.Width, profile.Height);
        }

        /// <summary>
        /// An empty codec copies the audio stream as it is.
        /// </summary>
        private static string GetAudioCodec(string acodec)
        {
            if (!string.IsNullOrEmpty(acodec))
            {
                return acodec;
            }

            return "copy";
        }

        /// <summary>
        /// An explicit VideoBitrate wins. Otherwise PreferedQuality picks one of three presets.
        /// Below 100 gives -crf 22 capped at 1M. 1000 or more gives a 2500k target up to 5500k with
        /// extra partitions. 100 to 999 gives -crf 18 capped at 2M. mpeg1video also gets a fixed
        /// -b:v in the first and last of these. For example, bitrate 0, quality 500 and libx264
        /// give the -crf 18 line.
        /// </summary>
        private static string GetVideoBitrate(int videoBitrate, int quality, string videoCodec)
        {
            if (videoBitrate > 0)
            {
                if (videoCodec == "mpeg1video")
                {
                    return string.Format(" -b:v {0}k", videoBitrate);
                }

                return string.Format(" -b:v {0}k", videoBitrate);
            }

            if (quality < 100)
            {
                if (videoCodec == "mpeg1video")
                {
                    return " -qmin 2 -qmax 28 -qdiff 4 -b:v 1M -crf 22 -minrate 0k -maxrate 1M -bufsize 1M";
                }

                return " -qmin 2 -qmax 28 -qdiff 4 -crf 22 -minrate 0k -maxrate 1M -bufsize 1M";
            }

            if (quality >= 1000)
            {
                return " -partitions +parti8x8+parti4x4+partp8x8+partb8x8"
                    + " -qmin 10 -qmax 51 -qdiff 4 -b:v 2500k -minrate 0k -maxrate 5500k -bufsize 8M";
            }

            if (videoCodec == "mpeg1video")
            {
                return " -qmin 5 -qmax 31 -qdiff 4 -b:v 2M -crf 18 -minrate 0k -maxrate 2M -bufsize 2M";
            }

            return " -qmin 5 -qmax 31 -qdiff 4 -crf 18 -minrate 0k -maxrate 2M -bufsize 2M";
        }

        /// <summary>
        /// Values up to 1000 are read as kbps, and 0 means 128: 0 gives -b:a 128k and 192 gives
        /// -b:a 192k. Larger values pass as bits per second, so 192000 gives -b:a 192000.
        /// </summary>
        private static string GetABitrate(int abitrate)
        {
            if (abitrate <= 1000)
            {
                return string.Format(" -b:a {0}k", abitrate == 0 ? 128 : abitrate);
            }
            return string.Format(" -b:a {0}", abitrate == 0 ? 128 : abitrate);
        }

        /// <summary>
        /// Values up to 1000 are read as kHz, with 0 meaning 44.1; invariant culture keeps the
        /// decimal point, giving -ar 44.1k. Larger values are Hz, so the profile default 44100
        /// gives -ar 44100.
        /// </summary>
        private static string GetASampleRate(int asamplerate)
        {
            if (asamplerate <= 1000)
            {
                return string.Format(CultureInfo.InvariantCulture, " -ar  {0}k", asamplerate == 0 ? 44.1 : asamplerate);
            }
            return string.Format(" -ar {0}", asamplerate == 0 ? 44100 : asamplerate);
        }

        /// <summary>
        /// noAudio drops the audio stream. The last Replace runs over the whole fragment, so a
        /// libfaac codec becomes the built-in aac encoder.
        /// </summary>
        private static string GetAudioSettings(VideoConversionProfile profile)
        {
            if (profile.AudioCodec == "noAudio")
            {
                return " -an";
            }

            return "-acodec [ACODEC][ABITRATE] [ASAMPLERATE] -ac [ACHANNELS]"
                .Replace("[ACODEC]", GetAudioCodec(profile.AudioCodec))
                .Replace("[ABITRATE]", GetABitrate(profile.AudioBitrate))
                .Replace("[ASAMPLERATE]", GetASampleRate(profile.AudioSampleRate))
                .Replace("[ACHANNELS]", profile.IsMono ? "1" : "2")
                .Replace("libfaac", "aac ");
        }

        /// <summary>
        /// Maps extensions to ffmpeg muxer names where they differ, such as mkv to matroska and wmv
        /// to asf, and an empty format falls back to mp4. wma and aac add no -f, so ffmpeg picks
        /// the muxer from the output file's extension.
        /// </summary>
        private static string GetFormat(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return " -f mp4";
            }

            switch (format)
            {
                case "mkv":
                    return " -f matroska";
                case "wmv":
                    return " -f asf";
                case "m4v":
                    return " -f mp4";
                case "wma":
                case "aac":
                    return string.Empty;
                default:
                    return string.Format(" -f {0}", format);
            }
        }

        /// <summary>
        /// Returns empty when there is no crop area, or when the video fragment already contains a
        /// crop, so the filter never appears twice. The rectangle is subtracted from the input
        /// size: X 10, Y 20, Width 30 and Height 40 give crop=in_w-40:in_h-60:10:20.
        /// </summary>
        private static string GetCropSettings(VideoConversionProfile profile, string video)
        {
            if (!profile.CropArea.HasValue || video.Contains(" -vf crop="))
            {
                return string.Empty;
            }
            var rect = profile.CropArea.Value;

            return $" -vf crop=in_w-{rect.Width + rect.X}:in_h-{rect.Height + rect.Y}:{rect.X}:{rect.Y}";
        }

        private static string GetDeinterlaceSettings(VideoConversionProfile profile)
        {
            return profile.Deinterlace ? "-deinterlace" : string.Empty;
        }

        /// <summary>
        /// Motion estimation on, the default, adds nothing; off selects the diamond search with
        /// -me_method dia.
        /// </summary>
        private static string GetMotionEstimationSettings(VideoConversionProfile profile)
        {
            return profile.UseMotionEstimation ? string.Empty : "-me_method dia";
        }

        private static string CreateImageFileFromText(VideoConversionProfile profile)
        {
            return string.Empty;
        }

        /// <summary>
        /// Turns a position into an x:y expression for ffmpeg's overlay filter, where W and H are
        /// the main frame and w and h are the overlay. Null, or a value not listed, gives
        /// bottom-right.
        /// </summary>
        private static string ComposeWatermarkPos(ItemPosition? watermarkPosition)
        {
            if (watermarkPosition != null)
            {
                switch (watermarkPosition.GetValueOrDefault())
                {
                    case ItemPosition.TopLeft:
                        return "5:5";

                    case ItemPosition.TopRight:
                        return "(W-w):5";

                    case ItemPosition.BottomLeft:
                        return "5:(H-h)";

                    case ItemPosition.BottomRight:
                        return "(W-w):(H-h)";

                    case ItemPosition.Center:
                        return "(W-w)/2:(H-h)/2";
                }
            }
            return "(W-w):(H-h)";
        }

        private static string GetLogoSettings(VideoConversionProfile profile)
        {
            return string.Empty;
        }

        /// <summary>
        /// When normalization is on, puts the literal marker [NORMALIZE_AUDIO] where [VOL] stood.
        /// This file does not replace the marker.
        /// </summary>
        private static string VolumeOption(VideoConversionProfile profile)
        {
            return profile.NormalizeAudioVolume ? "[NORMALIZE_AUDIO]" : "";             
        }

        /// <summary>
        /// Placeholders are replaced in a fixed chain on the finished text. Helper output must
        /// therefore not contain a later placeholder name. It must also hold no braces besides {0}
        /// and {1}, because GetEncodeCommandline passes every line through string.Format.
        /// </summary>
        private static string[] GetConversionString(VideoConversionProfile profile)
        {
            if (!profile.TwoPassEncoding)
            {
                // Original keeps only -hwaccel auto and the container format, leaving codecs and
                // sizes to ffmpeg's defaults.
                if (profile.TargetDevice == VideoConversionProfile.TargetDevices.Original)
                {
                    return new[] { "[THREADS] -vsync 1 -y [HWACCEL] -i \"{0}\" [VIDEO] [AUDIO] [FORMAT] [VOL] [CROP] [DEINTERLACE] [MOTIONESTIMATION] [LOGO] \"{1}\""
                                     .Replace("[THREADS]", string.Empty)
                                     .Replace("[VIDEO]", string.Empty)
                                     .Replace("[AUDIO]", string.Empty)
                                     .Replace("[FORMAT]", GetFormat(profile.FileFormat))
                                     .Replace("[CROP]", string.Empty)
                                     .Replace("[DEINTERLACE]", string.Empty)
                                     .Replace("[MOTIONESTIMATION]", string.Empty)
                                     .Replace("[LOGO]", string.Empty)
                                     .Replace("[VOL]", string.Empty)
                                     .Replace("[HWACCEL]", "-hwaccel auto")
                                     .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : "-ss " + profile.InitTimeline)
                                     .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : "-t " + profile.DurationTimeline)
                            };
                }

                // In single pass, ogg output takes only the size fragment for video, with no codec
                // or bitrate, and no audio options. Its crop is judged against that same size
                // fragment. Other formats get the full video, audio and format fragments.
                return new[] 
                {
                    profile.FileFormat == "ogg"
                        ? "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] [AUDIO] [FORMAT] [VOL] [CROP] [DEINTERLACE] [MOTIONESTIMATION] [LOGO] \"{1}\""
                            .Replace("[THREADS]", GetThreadsSettings(profile))
                            .Replace("[VIDEO]", GetVideoSize(profile))
                            .Replace("[AUDIO]", string.Empty)
                            .Replace("[FORMAT]", "-f ogg")
                            .Replace("[CROP]", GetCropSettings(profile, GetVideoSize(profile)))
                            .Replace("[DEINTERLACE]", GetDeinterlaceSettings(profile))
                            .Replace("[MOTIONESTIMATION]", GetMotionEstimationSettings(profile))
                            .Replace("[LOGO]", GetLogoSettings(profile))
                            .Replace("[VOL]", VolumeOption(profile))
                            .Replace("[HWACCEL]", "-hwaccel auto")
                            .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : "-ss " + profile.InitTimeline)
                            .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : "-t " + profile.DurationTimeline)
                        : "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] [AUDIO] [FORMAT] [VOL] [CROP] [DEINTERLACE] [MOTIONESTIMATION] [LOGO] \"{1}\""
                            .Replace("[THREADS]", GetThreadsSettings(profile))
                            .Replace("[VIDEO]", GetVideoSettings(profile))
                            .Replace("[AUDIO]", GetAudioSettings(profile))
                            .Replace("[FORMAT]", GetFormat(profile.FileFormat))
                            .Replace("[CROP]", GetCropSettings(profile, GetVideoSettings(profile)))
                            .Replace("[DEINTERLACE]", GetDeinterlaceSettings(profile))
                            .Replace("[MOTIONESTIMATION]", GetMotionEstimationSettings(profile))
                            .Replace("[LOGO]", GetLogoSettings(profile))
                            .Replace("[VOL]", VolumeOption(profile))
                            .Replace("[HWACCEL]", "-hwaccel auto")
                            .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : "-ss " + profile.InitTimeline)
                            .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : "-t " + profile.DurationTimeline)
                };
            }

            // For two passes, every fragment is built once and shared, so both passes encode with
            // identical video settings.
            var threads = GetThreadsSettings(profile);
            var video = GetVideoSettings(profile);
            var audio = GetAudioSettings(profile);
            var format = GetFormat(profile.FileFormat);
            var crop = GetCropSettings(profile, video);
            var deinterlace = GetDeinterlaceSettings(profile);
            var motionEstimation = GetMotionEstimationSettings(profile);
            var logo = GetLogoSettings(profile);
            var volume = VolumeOption(profile);
            string line1;
            string line2;
            if (profile.FileFormat != "ogg")
            {
                // Pass 1 only gathers statistics, so its template has -an and no [AUDIO] or [VOL]
                // slot, and those Replace calls find nothing. It writes to the same output path,
                // which pass 2 then overwrites through -y.
                line1 = "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] -an [FORMAT] [CROP] [DEINTERLACE] [MOTIONESTIMATION] [LOGO] -pass 1 \"{1}\""
                    .Replace("[THREADS]", threads)
                    .Replace("[VIDEO]", video)
                    .Replace("[AUDIO]", audio)
                    .Replace("[FORMAT]", format)
                    .Replace("[CROP]", crop)
                    .Replace("[DEINTERLACE]", deinterlace)
                    .Replace("[MOTIONESTIMATION]", motionEstimation)
                    .Replace("[LOGO]", logo)
                    .Replace("[VOL]", volume)
                    .Replace("[HWACCEL]", "-hwaccel auto")
                    .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : "-ss " + profile.InitTimeline)
                    .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : "-t " + profile.DurationTimeline);

                line2 = "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] [AUDIO] [FORMAT] [VOL] [CROP] [DEINTERLACE] [MOTIONESTIMATION] [LOGO] -pass 2 \"{1}\""
                    .Replace("[THREADS]", threads)
                    .Replace("[VIDEO]", video)
                    .Replace("[AUDIO]", audio)
                    .Replace("[FORMAT]", format)
                    .Replace("[CROP]", crop)
                    .Replace("[DEINTERLACE]", deinterlace)
                    .Replace("[MOTIONESTIMATION]", motionEstimation)
                    .Replace("[LOGO]", logo)
                    .Replace("[VOL]", volume)
                    .Replace("[HWACCEL]", "-hwaccel auto")
                    .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : "-ss " + profile.InitTimeline)
                    .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : "-t " + profile.DurationTimeline);
            }
            else
            {
                // The ogg pair forces -f ogg and empties the audio slot. Unlike the single-pass
                // ogg line, it uses the full video settings.
                line1 = "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] -an [FORMAT] [CROP] [DEINTERLACE] [MOTIONESTIMATION] [LOGO] -pass 1 \"{1}\""
                    .Replace("[THREADS]", threads)
                    .Replace("[VIDEO]", video)
                    .Replace("[AUDIO]", string.Empty)
                    .Replace("[FORMAT]", "-f ogg")
                    .Replace("[CROP]", crop)
                    .Replace("[DEINTERLACE]", deinterlace)
                    .Replace("[MOTIONESTIMATION]", motionEstimation)
                    .Replace("[LOGO]", logo)
                    .Replace("[VOL]", volume)
                    .Replace("[HWACCEL]", "-hwaccel auto")
                    .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : "-ss " + profile.InitTimeline)
                    .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : "-t " + profile.DurationTimeline);

                line2 = "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] [AUDIO] [FORMAT] [VOL] [CROP] [DEINTERLACE] [MOTIONESTIMATION] [LOGO] -pass 2 \"{1}\""
                    .Replace("[THREADS]", threads)
                    .Replace("[VIDEO]", video)
                    .Replace("[AUDIO]", string.Empty)
                    .Replace("[FORMAT]", "-f ogg")
                    .Replace("[CROP]", crop)
                    .Replace("[DEINTERLACE]", deinterlace)
                    .Replace("[MOTIONESTIMATION]", motionEstimation)
                    .Replace("[LOGO]", logo)
                    .Replace("[VOL]", volume)
                    .Replace("[HWACCEL]", "-hwaccel auto")
                    .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : "-ss " + profile.InitTimeline)
                    .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : "-t " + profile.DurationTimeline);
            }

            // Pass 1 comes first. GetEncodeCommandline runs it itself and returns pass 2, which
            // depends on the statistics that pass 1 leaves behind.
            return new[] {line1, line2};
        }
    }
}
