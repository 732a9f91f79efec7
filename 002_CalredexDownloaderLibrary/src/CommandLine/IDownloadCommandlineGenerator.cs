/*
 * Contract for building command lines for one video item; both methods take the same arguments, so
 * callers can pass a single set of options to each.
 */
using Calredex.Downloader.Library.ViewModels;
using Calredex.LicenceValidator;

namespace Calredex.Downloader.Library.CommandLine;

public interface IDownloadCommandlineGenerator
{
	CommandLineResult GetDownloadCommandline(string appName, VideoListItem videoItem, LicenceResult licenceResult, int browserIndex, string outputFolder, bool createSubfolders, bool embedCoverArt, bool skipSponsor, string proxy);
	/// <summary>
	/// Returns a plain string, unlike the download variant's CommandLineResult.
	/// </summary>
	string GetFileNameCommandline(string appName, VideoListItem videoItem, LicenceResult licenceResult, int browserIndex, string outputFolder, bool createSubfolders, bool embedCoverArt, bool skipSponsor, string proxy);
}
