using System.Diagnostics;

namespace Calredex.Common.Helpers
{
    public class ProcessRunResult
    {
        public int ExitCode { get; set; }
        public string Output { get; set; } = string.Empty;
        public string ErrorOutput { get; set; } = string.Empty;
    }

    public static class ProcessRunHelper
    {
        /// <summary>
        /// Runs a program to its end and returns its exit code and outputs. The file name may come
        /// wrapped in quotes; started is handed the running process, so a caller can end it.
        /// </summary>
        public static ProcessRunResult Run(string fileName, string arguments, Action<Process>? started = null)
        {
            using var process = new Process
            {
                StartInfo =
                {
                    FileName = fileName.Trim('"'),
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            process.Start();
            started?.Invoke(process);
            var errorOutput = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            errorOutput.Wait();

            return new ProcessRunResult { ExitCode = process.ExitCode, Output = output, ErrorOutput = errorOutput.Result };
        }

        /// <summary>
        /// As Run, but null when the program cannot be run at all.
        /// </summary>
        public static ProcessRunResult? BlindRun(string fileName, string arguments)
        {
            try
            {
                return Run(fileName, arguments);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
