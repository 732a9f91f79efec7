/*
 * Downloads an image from a link, converts it with FFmpeg to a JPEG of a given width, and returns
 * the path of the new file in the temp folder, or null on failure. The download goes into a
 * temporary input file, which is deleted whether or not the conversion succeeds. The output JPEG
 * is left for the caller to use and remove. Every exception is logged and turned into null, so
 * callers only need a null check.
 */
using Calredex.Common.Helpers;
using Calredex.Downloader.Library.CommandLine;
using Calredex.Downloader.Library.Config;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Http;

namespace Calredex.Downloader.Library.Handlers;

public class ThumbDownloadHandler
{
    readonly ILogger<ThumbDownloadHandler> _logger;

    public ThumbDownloadHandler(ILogger<ThumbDownloadHandler> logger)
    {
        _logger = logger;
    }

    public string? DownloadThumbnail(string thumbnailLink, int imageWidth)
    {
        try
        {
            using var httpClient = new HttpClient();

            httpClient.BaseAddress = new Uri(thumbnailLink);
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(ConstantHelper.UserAgent);

            // BaseAddress holds the full link, so the empty relative URI requests that link
            // itself. Reading .Result blocks the calling thread until all the bytes have arrived.
            byte[] imageBytes = httpClient.GetByteArrayAsync(string.Empty).Result;

            var tempFilePath = Path.GetTempFileName();

            try
            {
                File.WriteAllBytes(tempFilePath, imageBytes);

                var outputImagePath = Path.Combine(Path.GetTempPath(),
                    System.Guid.NewGuid().ToString()) + ".jpg";

                var arguments = CommandlineHelper.GetConvertToJpegCommandLine(tempFilePath, outputImagePath, imageWidth);

                var processOutput = ProcessRunHelper.BlindRun(
                    YoutubeSdkConfig.Instance.FFmpeg, arguments);

                if (processOutput is null)
                {
                    return null;
                }

                if (processOutput.ExitCode != 0)
                {
                    return null;
                }

                return outputImagePath;
            }
            finally
            {
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(DownloadThumbnail));

            return null;
        }
    }
}
