/*
 * Base for providers that turn a profile into ordered ffmpeg argument templates.
 */
using Calredex.Downloader.Library.Conversion;

namespace Calredex.Downloader.Library.CommandLine.Providers
{
    internal abstract class CommandLineProvider
    {
        public abstract string[] GetCommandLine(VideoConversionProfile videoConversionProfile);
    }
}
