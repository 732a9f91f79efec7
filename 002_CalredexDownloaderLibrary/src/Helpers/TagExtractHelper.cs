/*
 * Splits a string such as "Artist - Title - Album" into parts, taking part 0 as the artist, part 1
 * as the title and part 2 as the album. It splits on "-" when that gives enough parts, otherwise
 * on ":", and trims each part. Text from a parenthesis on can optionally be cut off. A missing
 * part comes back as an empty string instead of an exception.
 */
using System;

namespace Calredex.Downloader.Library.Helpers;

public static class TagExtractHelper
{
    /// <summary>
    /// Returns false when the separator is absent or the split has too few parts. For example, "A -
    /// B" with index 2 splits into only two parts, so the result is false.
    /// </summary>
    static bool DoGetIndex(
        string str,
        string separator,
        int index,
        out string output)
    {
        output = string.Empty;

        if (str.IndexOf(separator) == -1)
        {
            return false;
        }

        if (string.IsNullOrEmpty(str))
        {
            return false;
        }

        string[] parts = str.Split(separator);

        if (parts.Length <= index)
        {
            return false;
        }

        output = parts[index].Trim();

        return true;
    }

    static string DoDeleteParenthesesContent(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        int start = value.IndexOf("(");
        int end = value.IndexOf(")");

        if (start == -1 || end == -1)
        {
            return value;
        }

        // Keeps only the text before the first "(", provided a ")" also occurs. "Song (Live)"
        // becomes "Song ", and the callers trim the trailing space.
        return value.Substring(0, start);
    }

    static string DoGetValue(
        string str,
        int index,
        bool deleteParenthesesContent)
    {
        if (string.IsNullOrEmpty(str))
        {
            return string.Empty;
        }

        string[] separators = { "-", ":" };

        // The order matters because "-" wins. "A - B: C" yields "A" and "B: C" rather than
        // splitting at the colon.
        foreach (var separator in separators)
        {
            if (DoGetIndex(str, separator, index, out string result))
            {
                if (!deleteParenthesesContent)
                {
                    return result;
                }

                return DoDeleteParenthesesContent(result);
            }
        }

        return string.Empty;
    }

    public static string GetArtist(
        string str,
        bool deleteParenthesesContent)
    {
        string value = DoGetValue(str, 0, deleteParenthesesContent);

        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        return value.Trim();
    }

    public static string FallbackArtist(dynamic root)
    {
        var channel = root.channel;
        // Falls back to the uploader only when the channel is null.
        if (channel == null) { return root.uploader; }
        return root.channel;
    }

    public static string GetAlbum(
       string str,
       bool deleteParenthesesContent)
    {
        string value = DoGetValue(str, 2, deleteParenthesesContent);

        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        return value.Trim();
    }

    public static string GetTitle(
        string str,
        bool deleteParenthesesContent)
    {
        if (string.IsNullOrEmpty(str))
        {
            return string.Empty;
        }

        string value = DoGetValue(str, 1, deleteParenthesesContent);

        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        return value.Trim();
    }

    public static string DeleteParenthesesContent(
        string value)
    {
        return DoDeleteParenthesesContent(value).Trim();
    }
}
