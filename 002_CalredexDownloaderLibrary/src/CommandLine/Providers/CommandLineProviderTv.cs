/*
 * Builds one ffmpeg line in which -target picks container, codecs and size from the profile's
 * Preset name, with optional start and length trims placed before -i.
 */
using Calredex.Downloader.Library.Conversion;

namespace Calredex.Downloader.Library.CommandLine.Providers
{
    internal class CommandLineProviderTv : CommandLineProvider
    {
        public override string[] GetCommandLine(VideoConversionProfile videoConversionProfile)
        {
            return GetConversionString(videoConversionProfile);
        }

        private static string[] GetConversionString(VideoConversionProfile profile)
        {
            // Placed before -i, -ss and -t apply to the input. Empty timeline strings drop them,
            // leaving only spaces.
            return new[] { "-threads 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" -target [TVFORMAT] [VOL] \"{1}\""
                                     .Replace("[TVFORMAT]", profile.Preset)
                                     .Replace("[VOL]", "")
                                     .Replace("[HWACCEL]", "-hwaccel auto")
                                     .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : "-ss " + profile.InitTimeline)
                                     .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : "-t " + profile.DurationTimeline)
            };
        }
    }
}
