/*
 * Turns a conversion profile into ffmpeg argument lines for one input file. A provider, chosen by
 * the profile's target device, returns templates with {0} for the input path and {1} for the
 * output path. All lines but the last are run at once through the configured ffmpeg, and the last
 * is returned. YoutubeSdkConfig.Instance.FFmpeg must therefore be set before a multi-line profile,
 * such as Gif or two-pass, is used.
 */
using System.IO;
using Calredex.Common.Helpers;
using Calredex.Downloader.Library.CommandLine.Providers;
using Calredex.Downloader.Library.Config;
using Calredex.Downloader.Library.Conversion;
using Calredex.LicenceValidator;

namespace Calredex.Downloader.Library.CommandLine
{
    public class DownloaderEncodeCommandlineGenerator : IDownloaderEncodeCommandlineGenerator
    {
        public string GetEncodeCommandline(VideoConversionProfile videoConversionProfile, LicenceResult licenceResult, string inputFilePath)
        {
            string[] rawTransCodes = DoGetRawCommandLine(videoConversionProfile);
            // The output sits beside the input with the profile's extension: C:\v\clip.webm with
            // FileFormat mp4 gives C:\v\clip.mp4. If that name exists, an indexed name from
            // OutputFilePathHelper is used instead. This check also catches an input that already
            // has the target extension.
            var outfilePath = Path.Combine(Path.GetDirectoryName(inputFilePath), Path.GetFileNameWithoutExtension(inputFilePath)) + "." + videoConversionProfile.FileFormat;
            if (File.Exists(outfilePath))
            {
                outfilePath = OutputFilePathHelper.AddIndexToFileName(outfilePath);
            }
            // Every line but the last runs here, in order; the caller runs the last one. An empty
            // template, as for Original, makes this return an empty string.
            for (int index = 0; index < rawTransCodes.Length - 1; index++)
            {
                ProcessRunHelper.Run(YoutubeSdkConfig.Instance.FFmpeg, string.Format(rawTransCodes[index], inputFilePath, outfilePath));
            }
            return string.Format(rawTransCodes[rawTransCodes.Length - 1], inputFilePath, outfilePath);
        }

        /// <summary>
        /// Original and any unlisted device give a single empty template, so no conversion line is
        /// produced.
        /// </summary>
        private static string[] DoGetRawCommandLine(VideoConversionProfile videoConversionProfile)
        {
            switch (videoConversionProfile.TargetDevice)
            {
                case VideoConversionProfile.TargetDevices.Original:
                    return new[] { string.Empty };

                case VideoConversionProfile.TargetDevices.Computer:
                    return new CommandLineProvidePc().GetCommandLine(videoConversionProfile);
                
                case VideoConversionProfile.TargetDevices.ThreeGP:
                    return new CommadLineProvider3Gp().GetCommandLine(videoConversionProfile);

                case VideoConversionProfile.TargetDevices.TV:
                    return new CommandLineProviderTv().GetCommandLine(videoConversionProfile);

                case VideoConversionProfile.TargetDevices.Gif:
                    return new CommandLineProviderGif().GetCommandLine(videoConversionProfile);                

                default:
                    return new[] { string.Empty };
            }
        }

    }
}
