/*
 * Builds a two-step ffmpeg GIF conversion. The first line writes a palette image named as the
 * output path plus _pal.png. The second reads the input and that palette and writes the GIF
 * through paletteuse. Both lines share the same frame-rate and scale prefix.
 */
using System.IO;
using Calredex.Downloader.Library.Conversion;

namespace Calredex.Downloader.Library.CommandLine.Providers
{
    internal class CommandLineProviderGif : CommandLineProvider
    {
        public override string[] GetCommandLine(VideoConversionProfile videoConversionProfile)
        {
            return GetConversionString(videoConversionProfile);
        }

        private static string[] GetConversionString(VideoConversionProfile profile)
        {
            var tempdir = Path.GetTempPath();
            return new[]
                    {
                        "-i \"{0}\" -vf [VIDEO]palettegen -y \"{1}_pal.png\""
                        .Replace("[VIDEO]", GetVideoSettings(profile))
                        .Replace("[TEMPFOLDER]", tempdir),
                        
                        "-i \"{0}\" -i \"{1}_pal.png\" -lavfi [VIDEO]paletteuse -y \"{1}\""
                        .Replace("[VIDEO]", GetVideoSettings(profile))
                        .Replace("[TEMPFOLDER]", tempdir)
                    };
        }

        /// <summary>
        /// Returns a filter prefix ending in a comma, or nothing. For example, Fps 10, Width 480
        /// and Height 0 give fps=10,scale=480:-1:flags=lanczos, so the first line filters with that
        /// prefix then palettegen. A -1 side keeps the aspect ratio. All zeros leave plain
        /// palettegen.
        /// </summary>
        private static string GetVideoSettings(VideoConversionProfile profile)
        {
            var command = string.Empty;

            if (profile.Fps != 0)
            {
                command += $"fps={profile.Fps}";
            }

            if (profile.Width != 0 || profile.Height != 0)
            {
                if (!string.IsNullOrEmpty(command))
                {
                    command += ",";
                }
            }

            if (profile.Width != 0 && profile.Height != 0)
            {
                command += $"scale={profile.Width}:{profile.Height}:flags=lanczos";
            }
            else if (profile.Width != 0)
            {
                command += $"scale={profile.Width}:-1:flags=lanczos";
            }
            else if (profile.Height != 0)
            {
                command += $"scale=-1:{profile.Height}:flags=lanczos";
            }

            if (!string.IsNullOrEmpty(command))
            {
                command += ",";
            }

            return command;
        }
    }
}
