using System.Globalization;
using System.Text.RegularExpressions;
using Calredex.Common.Models;

namespace Calredex.Common.Helpers
{
    /// <summary>
    /// Reads the progress lines of yt-dlp and FFmpeg. A line that is no progress line gives an
    /// empty ProgressInfo; an unknown value is written as "Unknown", as yt-dlp does.
    /// </summary>
    public static class ProgressParser
    {
        private static readonly Regex YtDlpProgressRegex = new(@"^\[download\]\s+(?<percentage>\d+(\.\d+)?)%(?<rest>.*)$");
        private static readonly Regex YtDlpSpeedRegex = new(@"\bat\s+(?<speed>\d+(\.\d+)?)(?<unit>[KMGT]?i?B)/s");
        private static readonly Regex FFmpegTimeRegex = new(@"time=\s*(?<hours>\d+):(?<minutes>\d+):(?<seconds>\d+(\.\d+)?)");
        private static readonly Regex FFmpegSpeedRegex = new(@"speed=\s*(?<speed>\d+(\.\d+)?)x");

        /// <summary>
        /// "[download]  45.3% of 10.00MiB at 1.23MiB/s ETA 00:05" gives 45 percent, the text after
        /// "[download]" and the speed in bytes per second. The line at 100% forces an update.
        /// </summary>
        public static YtdlpOutputParsed ParseYtDlpProgress(string line)
        {
            var parsed = new YtdlpOutputParsed();
            var match = YtDlpProgressRegex.Match(line ?? string.Empty);
            if (!match.Success)
            {
                return parsed;
            }

            double percentage = double.Parse(match.Groups["percentage"].Value, CultureInfo.InvariantCulture);
            parsed.Percentage = (int)Math.Min(100, percentage);
            parsed.ProgressInfo = Regex.Replace(match.Groups["percentage"].Value + "%" + match.Groups["rest"].Value, @"\s+", " ").Trim();
            parsed.ForceUpdate = percentage >= 100;

            var speedMatch = YtDlpSpeedRegex.Match(match.Groups["rest"].Value);
            if (speedMatch.Success)
            {
                double speed = double.Parse(speedMatch.Groups["speed"].Value, CultureInfo.InvariantCulture);
                int power = "BKMGT".IndexOf(speedMatch.Groups["unit"].Value[0]);
                bool binary = speedMatch.Groups["unit"].Value.Contains("i");
                parsed.Speed = speed * Math.Pow(binary ? 1024 : 1000, power);
            }

            return parsed;
        }

        /// <summary>
        /// "time=00:00:04.00 ... speed=2.0x" against a duration of 8 seconds gives 50 percent and a
        /// speed of 2. Without a duration the percentage is "Unknown".
        /// </summary>
        public static FFmpegOutputParsed ParseFFmpegOutput(string line, double durationSeconds)
        {
            var parsed = new FFmpegOutputParsed();
            var match = FFmpegTimeRegex.Match(line ?? string.Empty);
            if (!match.Success)
            {
                return parsed;
            }

            double seconds = int.Parse(match.Groups["hours"].Value) * 3600
                             + int.Parse(match.Groups["minutes"].Value) * 60
                             + double.Parse(match.Groups["seconds"].Value, CultureInfo.InvariantCulture);
            string percentageText = "Unknown";
            if (durationSeconds > 0)
            {
                parsed.Percentage = (int)Math.Min(100, seconds * 100 / durationSeconds);
                parsed.ForceUpdate = parsed.Percentage >= 100;
                percentageText = parsed.Percentage + "%";
            }

            string speedText = "Unknown";
            var speedMatch = FFmpegSpeedRegex.Match(line);
            if (speedMatch.Success)
            {
                parsed.Speed = double.Parse(speedMatch.Groups["speed"].Value, CultureInfo.InvariantCulture);
                speedText = speedMatch.Groups["speed"].Value + "x";
            }

            parsed.ProgressInfo = $"Encoding {percentageText} at {speedText}";
            return parsed;
        }
    }
}
