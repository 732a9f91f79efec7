/*
 * Builds a single ffmpeg line that re-encodes to a 3gp container using the profile's codecs,
 * bitrates, frame rate, channel count and volume. The placeholders of one template are replaced in
 * a chain, leaving {0} and {1} for the input and output paths.
 */
using System.Globalization;
using Calredex.Downloader.Library.Conversion;

namespace Calredex.Downloader.Library.CommandLine.Providers
{
    internal class CommadLineProvider3Gp : CommandLineProvider
    {
        public override string[] GetCommandLine(VideoConversionProfile videoConversionProfile)
        {
            return GetConversionString(videoConversionProfile);
        }

        private static string GetVideoSize(VideoConversionProfile profile)
        {
            if (!profile.IgnoreAspectRatio)
            {
                // Landscape input (iw>ih) gets the profile Width and an even height; other input
                // gets the profile Height and an even width. For example, 1920x1080 with Width 320
                // gives trunc(320/1.778/2)*2 = 180, so the output is 320x180.
                return string.Format("-vf scale=\"'if(gt(iw,ih),{0})+ifnot(gt(iw,ih),trunc(oh*a/2)*2)':'if(gt(iw,ih),trunc(ow/a/2)*2)+ifnot(gt(iw,ih),{1})'\"", profile.Width, profile.Height);
            }

            return string.Format("-s {0}x{1}", profile.Width, profile.Height);
        }

        private static string[] GetConversionString(VideoConversionProfile profile)
        {
            var codes = new[] { string.Empty };

            // libfaac is swapped for the built-in aac encoder, which this form enables with
            // -strict experimental. -ac is 1 for mono and 2 otherwise.
            codes[0] = "-threads 1 -vsync 1 -y [HWACCEL] -i \"{0}\" -r [FPS] -vcodec [VCODEC] [VSIZE] [VBITRATE] -acodec [ACODEC] [ABITRATE] -ac [ACHANNELS] -ar [ASAMPLERATE] [AVOLUME] -f 3gp \"{1}\""
                .Replace("[VCODEC]", profile.VideoCodec)
                .Replace("[VSIZE]", GetVideoSize(profile))
                .Replace("[VBITRATE]", string.Format("-b:v {0}k", profile.VideoBitrate))
                .Replace("[ACODEC]", profile.AudioCodec == "libfaac" ? "aac -strict experimental" : profile.AudioCodec)
                .Replace("[ABITRATE]", string.Format("-b:a {0}k", profile.AudioBitrate))
                .Replace("[ACHANNELS]", profile.IsMono ? "1" : "2")
                .Replace("[ASAMPLERATE]", profile.AudioSampleRate.ToString(CultureInfo.InvariantCulture))
                .Replace("[AVOLUME]", string.Format("-vol {0}", profile.VolumeLevel))
                .Replace("[FPS]", profile.Fps.ToString(CultureInfo.InvariantCulture))
                .Replace("[HWACCEL]", "-hwaccel auto");

            return codes;
        }
    }
}
