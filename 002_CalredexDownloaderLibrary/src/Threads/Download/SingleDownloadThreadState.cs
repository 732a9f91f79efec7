/*
 * States of a single download thread; values follow declaration order, from Queue as 0.
 */
namespace Calredex.Downloader.Library.Threads.Download;
public enum SingleDownloadThreadState
{
	Queue,
	Downloading,
	Encoding,
	Done,
	Error,
	Stopped
}
