/*
 * Chooses the display name of the stream that fits the preferred format and quality, and returns
 * an empty string when nothing fits. The three Best options only check that a stream with a fixed
 * display name exists and then return that name. Mp4 and Webm scan the streams for one with a
 * matching extension whose resolution equals or starts with the entry in the quality map. Despite
 * its name, the method returns a display name, not an index.
 */
using Stream = Calredex.Downloader.Library.ViewModels.SingleVideo.Stream;

namespace Calredex.VideoDownloader.Library.Settings;

public static class PreferedFormatHelper
{
    /// <summary>
    /// preferedQuality is used only for Mp4 and Webm; an empty stream list always yields an empty
    /// string.
    /// </summary>
    public static string GetPreferedFormatIndex(List<Stream> videoStreams, PreferedFormat preferedFormat, PreferedQuality preferedQuality)
    {
        if (videoStreams.Count == 0)
        {
            return string.Empty;
        }
        else if (preferedFormat == PreferedFormat.BestMp4)
        {
            // FindIndex serves only as an existence test; the result is the fixed name itself, not
            // the position.
            var streamIndex = videoStreams.FindIndex(s => s.DisplayName == "Best Quality - MP4");

            if (streamIndex == -1)
            {
                return string.Empty;
            }

            return "Best Quality - MP4";
        }
        else if (preferedFormat == PreferedFormat.BestWebm)
        {
            var streamIndex = videoStreams.FindIndex(s => s.DisplayName == "Best Quality - WEBM");

            if (streamIndex == -1)
            {
                return string.Empty;
            }

            return "Best Quality - WEBM";
        }
        else if (preferedFormat == PreferedFormat.Best)
        {
            var streamIndex = videoStreams.FindIndex(s => s.DisplayName == "Best Quality");

            if (streamIndex == -1)
            {
                return string.Empty;
            }

            return "Best Quality";
        }
        else
        {
            // Every PreferedQuality value has an entry in the map, so this lookup cannot miss for
            // the enum's defined values.
            var res = _qualityResolutionMap[preferedQuality];
            // Streams are checked in list order and the first match wins, so list order decides
            // among several streams of the same resolution and extension.
            foreach (var stream in videoStreams)
            {
                if (preferedFormat == PreferedFormat.Mp4 && stream.OutputFileExt.Equals("mp4", StringComparison.OrdinalIgnoreCase))
                {
                    if (stream.Resolution.Equals( res, StringComparison.OrdinalIgnoreCase)
                        || stream.Resolution.StartsWith(res, StringComparison.OrdinalIgnoreCase))
                    {
                        return stream.DisplayName;
                    }
                }

                if (preferedFormat == PreferedFormat.Webm && stream.OutputFileExt.Equals("webm", StringComparison.OrdinalIgnoreCase))
                {
                    if (stream.Resolution.Equals(res, StringComparison.OrdinalIgnoreCase)
                        || stream.Resolution.StartsWith(res, StringComparison.OrdinalIgnoreCase))
                    {
                        return stream.DisplayName;
                    }
                }
            }

            // Reached when no stream has the wanted extension and resolution, e.g. Mp4 at 720p
            // with only webm streams of 1280x720.
            return string.Empty;
        }
    }

    /// <summary>
    /// Entries are written as yt-dlp writes a stream's Resolution ("7680x4320"), which they must
    /// equal or start.
    /// </summary>
    private static Dictionary<PreferedQuality, string> _qualityResolutionMap = new()
    {
        { PreferedQuality._8K, "7680x4320" },
        { PreferedQuality._4K, "3840x2160" },
        { PreferedQuality._2K, "2048x1080" },
        { PreferedQuality._1080p, "1920x1080" },
        { PreferedQuality._720p, "1280x720" },
        { PreferedQuality._520p, "960x540" },
        { PreferedQuality._480p, "854x480" },
        { PreferedQuality._360p, "640x360" }
    };
}
