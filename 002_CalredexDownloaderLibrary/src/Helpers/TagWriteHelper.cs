/*
 * Tags a media file with a title, artist and album. FFmpeg writes a tagged copy into the temp
 * folder, and on success that copy is moved over the original. The call blocks until FFmpeg exits
 * and returns its exit code. A nonzero code leaves the original untouched and deletes any partial
 * copy.
 */
using Calredex.Downloader.Library.CommandLine;
using Calredex.Downloader.Library.Config;
using System;
using System.Diagnostics;
using System.IO;

namespace Calredex.Downloader.Library.Helpers;

public static class TagWriteHelper
{
    public static int WriteTags(string filePath, string title, string artist, string album)
    {
        // The temp name keeps the source extension, so the copy has the same file type as the
        // original.
        var tempFileName = Path.Combine(Path.GetTempPath(),
            Guid.NewGuid().ToString()) + Path.GetExtension(filePath);

        var arguments = CommandlineHelper.GetWriteTagsCommandLine(
            tempFileName, filePath, title, artist, album);

        using Process process = new()
        {
            StartInfo =
            {
                FileName = YoutubeSdkConfig.Instance.FFmpeg,
                Arguments = arguments.Trim(),
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }
        };

        process.Start();
        process.WaitForExit();

        var exitCode = process.ExitCode;

        if (exitCode == 0)
        {
            // Overwrite must be true because the original file still exists at filePath.
            File.Move(tempFileName, filePath, true);
        }
        else
        {
            if (File.Exists(tempFileName))
            {
                File.Delete(tempFileName);
            }
        }

        return exitCode;
    }
}
