/*
 * Builds the yt-dlp argument string for one video. It derives the format and remux options from
 * the selected stream. When the licence is valid it adds account credentials or browser cookies
 * and sponsor removal, then appends proxy, subtitle and output options. The output template points
 * into a new GUID-named temp folder under the real destination. GetDownloadCommandline returns the
 * arguments with both folder paths, and GetFileNameCommandline reuses it and splices in --print
 * filename. Each call loads the account store and creates a directory on disk.
 */
using Calredex.Common.Account;
using Calredex.Common.Helpers;
using Calredex.Downloader.Library.CommandLine;
using Calredex.Downloader.Library.ViewModels;
using Calredex.Downloader.Library.ViewModels.SingleVideo;
using Calredex.LicenceValidator;
using System;
using System.Linq;
using System.Text;

namespace Calredex.VideoDownloader.Library.Commandline;

public class DownloadCommandlineGenerator : IDownloadCommandlineGenerator
{
    /// <summary>
    /// Builds the format part of the arguments from the selected stream. For example, stream 137
    /// that needs a separate video download and is not audio-only gives "137+ba", and an mp4 output
    /// makes it "137+ba --remux mp4".
    /// </summary>
    private string DoGetFormatId(VideoListItem videoItem)
    {
		// Because this local is fixed to true, only audio-only streams reach the separate-audio
		// lookup in the else branch.
		bool embedCoverArt = true;

		string formatId = videoItem.VideoItem.SelectedStream!.FormatId;

        if (videoItem.VideoItem.SelectedStream.NeedsSeperateVideoDownload)
        {
            if (embedCoverArt && videoItem.VideoItem.SelectedStream.StreamType != StreamType.AudioOnly)
            {
                formatId = videoItem.VideoItem.SelectedStream.FormatId + "+ba";
            }
            else
            {
                // Looks for the audio stream named by SeperateAudioFormatId; if there is none, the
                // best-audio selector "+ba" is used instead.
                var separateAudioStream = videoItem.VideoItem.AudioStreams.FirstOrDefault(q => q.FormatId == videoItem.VideoItem.SelectedStream.SeperateAudioFormatId);
                if (separateAudioStream == null)
                {
					formatId = videoItem.VideoItem.SelectedStream.FormatId + "+ba";
				}
                else
                {
					formatId = videoItem.VideoItem.SelectedStream.FormatId + "+" + separateAudioStream.FormatId;
				}

            }
        }

        // Format id "0" means no explicit format, so no -f is given.
        if (formatId == "0")
        {
			formatId = string.Empty;
		}


        // Remux is appended after the format id with a leading space, so an emptied id yields "
        // --remux mp4", which GetDownloadCommandline recognises by that leading space.
        if (videoItem.VideoItem.SelectedStream.OutputFileExt.Equals("mp4", StringComparison.OrdinalIgnoreCase))
        {
            formatId += " --remux mp4";
        }
        else if(videoItem.VideoItem.SelectedStream.OutputFileExt.Equals("webm", StringComparison.OrdinalIgnoreCase))
        {
            formatId += " --remux webm";
        }

        return formatId;
	}

    /// <summary>
    /// Returns a lone space, which adds nothing to the arguments, when no subtitle is selected
    /// (index 0), the stream is audio-only or video is not downloaded; otherwise it embeds the
    /// selected stream's language.
    /// </summary>
    private string DoGetSubtitleCommandLine(VideoListItem videoListItem)
    {
		if (videoListItem.VideoItem.SelectedSubtitleStreamIndex == 0)
		{
			return " ";
		}

		if (videoListItem.VideoItem.SelectedStream!.StreamType == StreamType.AudioOnly)
		{
			return " ";
		}

		if (!videoListItem.VideoItem.DownloadVideo)
		{
			return " ";
		}

		return " --embed-subs --sub-lang " + videoListItem.VideoItem.SelectedSubtitleStream.LanguageCode;
	}

	/// <summary>
	/// Ignores the stream extension and always returns the %(ext)s template field, so the name gets
	/// the extension of the downloaded or remuxed file.
	/// </summary>
	private string DoGetExtension(string streamExtension)
	{
		return "%(ext)s";
	}

	/// <summary>
	/// Wraps a value in double quotes using Windows argument rules. Backslashes stay literal unless
	/// a quote follows, and null becomes "". For example, a\"b becomes "a\\\"b" and C:\dir\ becomes
	/// "C:\dir\\".
	/// </summary>
	private static string DoQuoteArgument(string? value)
	{
		var builder = new StringBuilder("\"");
		int backslashes = 0;

		foreach (char c in value ?? string.Empty)
		{
			if (c == '\\')
			{
				backslashes++;
				continue;
			}

			// Before a quote, pending backslashes are doubled and one more is added to escape the
			// quote; before other characters they are written as counted.
			builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
			builder.Append(c);
			backslashes = 0;
		}

		// Trailing backslashes are doubled so the closing quote is not read as escaped.
		builder.Append('\\', backslashes * 2);
		builder.Append('"');

		return builder.ToString();
	}

    public CommandLineResult GetDownloadCommandline(string appName, VideoListItem videoItem, LicenceResult licenceResult, int browserIndex, string outputFolder, bool createSubfolders, bool embedCoverArt, bool skipSponsor, string proxy)
    {
        var result = new CommandLineResult();

        StringBuilder commandLineBuilder = new StringBuilder();

        // Fixed leading options that limit the download to the first playlist item and keep file
        // names valid on Windows.
        commandLineBuilder.Append("-i --no-playlist --playlist-start 1 --playlist-end 1 --windows-filenames ");

		var formatId = DoGetFormatId(videoItem);

        // A sort expression ("-S …") goes in as is instead of after -f, and so does a remux option
        // with no format id before it.
        if (formatId.StartsWith("-S") || formatId.Length == 0 || formatId.StartsWith(" "))
        {
            commandLineBuilder.Append($" {formatId}");
        }
        else
        {
			// A plain format id goes after -f, e.g. " -f 137+ba --remux mp4".
			commandLineBuilder.Append(" -f ");
			commandLineBuilder.Append(formatId);
        }

		AccountManager accountManager = new AccountManager(appName);

        accountManager.LoadAccounts();

		// Credentials are looked up only for a valid licence; otherwise account stays null and no
		// login options are added.
		var account = licenceResult == LicenceResult.Valid ? accountManager?.GetFromUrl(videoItem.VideoItem.Url) : null;

		string userName = account?.UserName ?? string.Empty;
		string password = account?.Password ?? string.Empty;

		if (account != null)
		{
			if (account.AccountType == AccountType.Browser)
			{
				// The browser name is read at position account.Browser + 1 of
				// ConstantHelper.Browsers and lowercased.
				commandLineBuilder.Append($" --cookies-from-browser {ConstantHelper.Browsers[account.Browser + 1].ToLower()}");
			}
			else if(!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
			{
				// Login options need both user name and password to be non-empty; each is quoted
				// because it may contain spaces or quotes.
				commandLineBuilder.Append($" -u {DoQuoteArgument(userName)} -p {DoQuoteArgument(password)}");
			}
		}

		// Sponsor removal also requires a valid licence.
		if (licenceResult == LicenceResult.Valid && skipSponsor == true)
		{
			commandLineBuilder.Append(" --sponsorblock-remove all");
		}

		string proxyArg = !string.IsNullOrEmpty(proxy) ? " --proxy " + DoQuoteArgument(proxy) : string.Empty;
		commandLineBuilder.Append(proxyArg);

		commandLineBuilder.Append(DoGetSubtitleCommandLine(videoItem));

		// Subfolders are named from the uploader, plus the album for playlist items, and replace
		// outputFolder for all later steps.
		if (createSubfolders)
		{
			if (!videoItem.VideoItem.IsInPlaylist)
			{
				outputFolder = DirectoryHelper.CreateSubFolders(outputFolder, videoItem.VideoItem.Uploader, true);
			}
			else
			{
				outputFolder = DirectoryHelper.CreateSubFolders(outputFolder, videoItem.VideoItem.Uploader, videoItem.VideoItem.Album, true);
			}
		}

        // The real path is the final destination, while the download itself goes into a GUID-named
        // folder created beneath it.
        result.RealOutputFolderPath = outputFolder;

        var subFolderName = Guid.NewGuid().ToString();
		outputFolder = Path.Combine(outputFolder, subFolderName);
		Directory.CreateDirectory(outputFolder);
		result.TempFolderPath = outputFolder;

		// GetFileNameCommandline finds this exact text to insert --print filename, so changing it
		// here breaks that method.
		commandLineBuilder.Append($" -N 4 -v -c -w");

		if (videoItem.VideoItem.PlaylistIndex.HasValue)
		{
			// The playlist index is padded to two digits, so index 3 gives "03 - %(title)s -
			// %(id)s.%(ext)s"; the quoted URL always comes last.
			commandLineBuilder.Append($" -o \"{outputFolder}{Path.DirectorySeparatorChar}{videoItem.VideoItem.PlaylistIndex.Value.ToString("D2")} - %(title)s - %(id)s.{DoGetExtension(videoItem.VideoItem.SelectedStream!.OutputFileExt)}\" {DoQuoteArgument(videoItem.VideoItem.Url)}");
		}
		else
		{
			commandLineBuilder.Append($" -o \"{outputFolder}{Path.DirectorySeparatorChar}%(title)s - %(id)s.{DoGetExtension(videoItem.VideoItem.SelectedStream!.OutputFileExt)}\" {DoQuoteArgument(videoItem.VideoItem.Url)}");
		}

        result.CommandLine = commandLineBuilder.ToString();

		return result;
	}

    /// <summary>
    /// Reuses the download command and inserts --print filename before its " -N 4 -v -c -w"
    /// options; it also creates a temp folder.
    /// </summary>
    public string GetFileNameCommandline(string appName, VideoListItem videoItem, LicenceResult licenceResult, int browserIndex, string outputFolder, bool createSubfolders, bool embedCoverArt, bool skipSponsor, string proxy)
    {
        return GetDownloadCommandline(appName, videoItem, licenceResult, browserIndex, outputFolder, createSubfolders, embedCoverArt, skipSponsor, proxy)
            .CommandLine
            .Replace(" -N 4 -v -c -w", " --print filename -N 4 -v -c -w");
    }
}
