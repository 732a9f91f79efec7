/*
 * Contract for building an encode command line from a conversion profile, licence result and input
 * path.
 */
using Calredex.Downloader.Library.Conversion;
using Calredex.LicenceValidator;

namespace Calredex.Downloader.Library.CommandLine;

public interface IDownloaderEncodeCommandlineGenerator
{
	string GetEncodeCommandline(VideoConversionProfile videoConversionProfile, LicenceResult licenceResult, string inputFilePath);
}
