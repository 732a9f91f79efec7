/*
 * Holds a command line together with its temporary and final output folder paths.
 */
namespace Calredex.Downloader.Library.CommandLine
{
    public class CommandLineResult
    {
        public string CommandLine { get; set; } = string.Empty;
        public string TempFolderPath {  get; set; } = string.Empty;
        public string RealOutputFolderPath {  get; set; } = string.Empty;
        

    }
}
