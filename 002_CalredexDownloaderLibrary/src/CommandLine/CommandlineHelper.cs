/*
 * Builds argument strings for two outside tools. The ffmpeg-style lines turn a file into one JPEG
 * frame or copy it with new title, artist and album tags. The youtube-dl-style lines fetch
 * playlist or single-video metadata as JSON without downloading. Each method only returns text,
 * and the caller runs the tool. Login and cookie options are added only when the licence result is
 * Valid. User text placed inside double quotes goes through EscapeArgument first, so embedded
 * quotes and trailing backslashes survive Windows argument parsing.
 */
using Calredex.Common.Helpers;
using Calredex.LicenceValidator;
using System.Linq;
using System.Text;

namespace Calredex.Downloader.Library.CommandLine
{
    public class CommandlineHelper
    {
            /// <summary>
            /// -y lets the tool overwrite the destination, and scale={width}:-1 keeps the aspect
            /// ratio: width 320 on a 1280x720 source gives a 320x180 image.
            /// </summary>
            public static string GetConvertToJpegCommandLine(string sourceFilePath, string destinationFilePath, int imageWidth)
            {
                var sb = new StringBuilder();
                sb.Append($" -y -i \"{sourceFilePath}\"");
                sb.Append(" -f image2");
                sb.Append(" -c:v mjpeg");
                sb.Append(" -q:v 2");
                sb.Append($" -filter:v scale={imageWidth}:-1");
                sb.Append($" \"{destinationFilePath}\"");
                return sb.ToString();
            }

            public static string GetPlaylistJsonCommandline(string playlistLink, string userName, string password, string proxy, string browser, LicenceResult licenceResult, int browserIndex)
            {
                string userPasswordCommandAddon = string.Empty;


                // Username and password win over browser cookies. With any licence result but
                // Valid, neither is added and the query goes out without credentials.
                if (!string.IsNullOrEmpty(userName) &&
                    !string.IsNullOrEmpty(password) &&
                    licenceResult == LicenceResult.Valid)
                {
                    userPasswordCommandAddon = $"-u \"{EscapeArgument(userName)}\" -p \"{EscapeArgument(password)}\"";
                }
                else if (browserIndex > 0 && licenceResult == LicenceResult.Valid)
                {

                    // browserIndex 0 means no cookies; any higher value picks the browser name
                    // from ConstantHelper.Browsers by that index.
                    userPasswordCommandAddon = $"--cookies-from-browser \"{ConstantHelper.Browsers[browserIndex]}\"";
                }

                string proxyAddon = !string.IsNullOrEmpty(proxy) ? $" --proxy \"{EscapeArgument(proxy)}\"" : string.Empty;

                // -J with --flat-playlist prints one JSON document listing the entries without
                // resolving each video. Empty addons only leave extra spaces between the options.
                return $"-i -s --skip-download --flat-playlist -J {proxyAddon} {userPasswordCommandAddon} \"{EscapeArgument(playlistLink)}\"";
            }

            public static string GetSingleVideoJsonCommandline(string link, string userName, string password, string proxy, string browser, LicenceResult licenceResult)
            {
                string userPasswordCommandAddon = string.Empty;


                if (!string.IsNullOrEmpty(userName) &&
                    !string.IsNullOrEmpty(password) &&
                    licenceResult == LicenceResult.Valid)
                {
                    userPasswordCommandAddon = $"-u \"{EscapeArgument(userName)}\" -p \"{EscapeArgument(password)}\"";
                }
                else if (!string.IsNullOrEmpty(browser) && licenceResult == LicenceResult.Valid)
                {
                    userPasswordCommandAddon = $"--cookies-from-browser \"{EscapeArgument(browser)}\"";
                }

                string proxyAddon = !string.IsNullOrEmpty(proxy) ? $" --proxy \"{EscapeArgument(proxy)}\"" : string.Empty;


                // --no-playlist plus start and end 1 keeps the query to one video even when the
                // link also names a playlist, and -j prints that video's JSON.
                return $"--all-subs -j --no-playlist --playlist-start 1 --playlist-end 1 {proxyAddon} {userPasswordCommandAddon} \"{EscapeArgument(link)}\"";
            }

            /// <summary>
            /// Copies every audio, video and subtitle stream unchanged and writes the result to
            /// tempFilePath, so filePath itself is only read. Tags with empty values are left out,
            /// not cleared.
            /// </summary>
            public static string GetWriteTagsCommandLine(string tempFilePath, string filePath, string title, string artist, string album)
            {
                var sb = new StringBuilder();
                sb.Append($" -y -i \"{filePath}\" -c:a copy -c:v copy -c:s copy");

                if (!string.IsNullOrEmpty(title))
                {
                    sb.Append($" -metadata title=\"{EscapeArgument(title)}\"");
                }

                if (!string.IsNullOrEmpty(artist))
                {
                    sb.Append($" -metadata artist=\"{EscapeArgument(artist)}\"");
                }

                if (!string.IsNullOrEmpty(album))
                {
                    sb.Append($" -metadata album=\"{EscapeArgument(album)}\"");
                }

                // The output path must come last, after all -metadata options, because the tool
                // applies options to the output named after them.
                sb.Append($" \"{tempFilePath}\"");
                return sb.ToString();
            }

            /// <summary>
            /// Follows the Windows rule for quoted arguments: backslashes are literal unless they
            /// run into a quote. A run of n backslashes before a quote becomes 2n+1, so the quote
            /// itself is escaped. A run at the end is doubled because callers add the closing
            /// quote. For example, C:\dir\ becomes C:\dir\\, and a\"b becomes a\\\"b. Null or empty
            /// input comes back unchanged.
            /// </summary>
            private static string EscapeArgument(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return value;
                }

                var sb = new StringBuilder();
                int backslashes = 0;
                foreach (var c in value)
                {
                    if (c == '\\')
                    {
                        backslashes++;
                        continue;
                    }

                    if (c == '"')
                    {
                        sb.Append('\\', backslashes * 2 + 1);
                    }
                    else
                    {
                        sb.Append('\\', backslashes);
                    }

                    backslashes = 0;
                    sb.Append(c);
                }

                sb.Append('\\', backslashes * 2);
                return sb.ToString();
            }
        
    }
}
