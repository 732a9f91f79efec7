/*
 * Reads the version of the entry assembly, or of this library's assembly when there is no entry
 * assembly, such as under unmanaged hosts. Empty when no version is set.
 */
using System.Reflection;

namespace Calredex.Common.Helpers
{
    public static class VersionHelper
    {
        /// <summary>
        /// The running program's version, e.g. "1.2.0.0".
        /// </summary>
        public static string GetExeVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version?.ToString() ?? string.Empty;
        }
    }
}
