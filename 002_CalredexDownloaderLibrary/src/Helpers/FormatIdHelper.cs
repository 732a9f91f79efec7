using Calredex.Downloader.Library.ViewModels.SingleVideo;
using System.Linq;

namespace Calredex.Downloader.Library.Helpers;

static class FormatIdHelper
{
    /// <summary>
    /// Yt-dlp does not detect formatid correctly. This method does that 
    /// manually.
    /// </summary>
    public static string GetBestVideoFormatId(string extension, VideoItem videoItem)
    {
        // Get only streams with the same extension and order them by bitrate.
        var filteredStreams = videoItem.VideoStreams
            .Where(q => q.OutputFileExt.Equals(extension, System.StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(q => q.Bitrate)
            .ToList();

        if (filteredStreams.Count == 0)
        {
            // No filtered stream is available, so get default values.
            return "bestvideo*+bestaudio/best";
        }
    
        // Use the first element as best stream and return its value.
        return $"{filteredStreams[0].FormatId}+bestaudio/best";
    }
 
    /// <summary>
    /// Returns the format id for the specified extension
    /// </summary>
    public static string GetBestVideoFormatId(string extension)
    {
        // Null or empty extension gets the generic selector, the same as an unknown one.
        if (string.IsNullOrEmpty(extension))
        {
            return "bestvideo*+bestaudio/best";
        }

        // Comparisons are exact and case-sensitive: "MP4" falls through to the fallback.
        if (extension == "mp4")
        {
            return "bestvideo[ext=mp4]+bestaudio*/best";
        }
        else if (extension == "webm")
        {
            // The webm and m4a branches return sort options ("-S") rather than a plain format
            // selector, so callers must place the result where command-line options are accepted.
            return "-S ext:webm,lang:en,br";
        }
        else if (extension == "m4a")
        {
            return "-S ext:m4a,lang:en,br -f bestaudio";
        }

        // Fallback 
        return "bestvideo*+bestaudio/best";
    }

    /// <summary>
    /// Audio counterpart of GetBestVideoFormatId, with the same empty and unknown handling giving
    /// plain "bestaudio".
    /// </summary>
    public static string GetBestAudioFormatId(string extension)
    {
        if (string.IsNullOrEmpty(extension))
        {
            return "bestaudio";
        }

        if (extension == "mp4")
        {
            return "-S ext:mp4,br -f bestaudio";
        }
        else if (extension == "webm")
        {
            // Only webm also filters by extension; mp4 and m4a just sort by it and still accept
            // any best audio.
            return "-S ext:webm,br -f bestaudio[ext=webm]";
        }
        else if (extension == "m4a")
        {
            return "-S ext:m4a,br -f bestaudio";
        }

        // Fallback 
        return "bestaudio";
    }
}
