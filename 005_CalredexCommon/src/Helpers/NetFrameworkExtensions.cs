/*
 * Adds two System.IO.Compression members for net48. CompressionLevel.SmallestSize maps to Optimal.
 * ZipFile.CreateFromDirectory gets an overload that writes every file under a folder, including
 * subfolders, into a zip on a caller's stream.
 */
using System.IO.Compression;

namespace Calredex.Common.Helpers
{
    /// <summary>
    /// Members of newer .NET that net48 lacks.
    /// </summary>
    internal static class NetFrameworkExtensions
    {
        extension(CompressionLevel)
        {
            public static CompressionLevel SmallestSize => CompressionLevel.Optimal;
        }

        extension(ZipFile)
        {
            public static void CreateFromDirectory(string sourceDirectoryName, Stream destination,
                CompressionLevel compressionLevel, bool includeBaseDirectory)
            {
                var source = new DirectoryInfo(sourceDirectoryName);
                // With includeBaseDirectory, names are made relative to the parent folder, so
                // C:\a\logs\x.txt becomes logs/x.txt. Without it, the name is x.txt.
                string basePath = includeBaseDirectory ? source.Parent!.FullName : source.FullName;
                // leaveOpen is true, so the destination stays open after the archive is written.
                using var archive = new ZipArchive(destination, ZipArchiveMode.Create, true);
                foreach (var file in source.GetFiles("*", SearchOption.AllDirectories))
                {
                    // Entry names use '/' separators. Only files are enumerated, so empty folders
                    // get no entries.
                    string entryName = file.FullName.Substring(basePath.Length).TrimStart(Path.DirectorySeparatorChar)
                        .Replace(Path.DirectorySeparatorChar, '/');
                    archive.CreateEntryFromFile(file.FullName, entryName, compressionLevel);
                }
            }
        }
    }
}
