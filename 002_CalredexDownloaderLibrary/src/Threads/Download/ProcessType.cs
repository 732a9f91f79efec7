/*
 * Separates a download step from an encode step; Download is 0, Encode is 1.
 */
namespace Calredex.Downloader.Library.Threads.Download;

public enum ProcessType
{
	Download,
	Encode
}
