using System.IO;
using Calredex.Common.Helpers;
using Calredex.Downloader.Library.CommandLine.Providers;
using Calredex.Downloader.Library.Conversion;
using Calredex.LicenceValidator;

namespace Calredex.Downloader.Library.CommandLine
{
    public class DownloaderEncodeCommandlineGenerator : IDownloaderEncodeCommandlineGenerator
    {
        public string GetEncodeCommandline(VideoConversionProfile videoConversionProfile, LicenceResult licenceResult, string intputFilePath)
        {
            string rawTransCode = DoGetRawCommandLine(videoConversionProfile);
            // The output keeps the input folder and base name and takes FileFormat as the
            // extension; an existing file gets an index added.
            var outfilePath = Path.Combine(Path.GetDirectoryName(intputFilePath), Path.GetFileNameWithoutExtension(intputFilePath)) + "." + videoConversionProfile.FileFormat;
            if (File.Exists(outfilePath))
            {
                outfilePath = OutputFilePathHelper.AddIndexToFileName(outfilePath);
            }
            // An empty template, as for Original, makes this return an empty string.
            return string.Format(rawTransCode, intputFilePath, outfilePath);
        }

        private static string DoGetRawCommandLine(VideoConversionProfile videoConversionProfile)
        {
            switch (videoConversionProfile.TargetDevice)
            {
                case VideoConversionProfile.TargetDevices.Original:
                    return string.Empty;

                case VideoConversionProfile.TargetDevices.Computer:
                    // Only the first line is used, so a two-pass PC profile loses its second pass
                    // and a GIF gets only the palette step.
                    return new CommandLineProvidePc().GetCommandLine(videoConversionProfile)[0];
                
                case VideoConversionProfile.TargetDevices.ThreeGP:
                    return new CommadLineProvider3Gp().GetCommandLine(videoConversionProfile)[0];

                case VideoConversionProfile.TargetDevices.TV:
                    return new CommandLineProviderTv().GetCommandLine(videoConversionProfile)[0];

                case VideoConversionProfile.TargetDevices.Gif:
                    return new CommandLineProviderGif().GetCommandLine(videoConversionProfile)[0];                

                default:
                    return string.Empty;
            }
        }

    }
}
