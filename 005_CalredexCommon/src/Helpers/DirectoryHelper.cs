/*
 * Builds output and app-data folder paths, sanitising names so they can be used as folder names.
 */
using System;

namespace Calredex.Common.Helpers
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Returns the path even when create is false, so callers can compute it without touching
        /// the disk.
        /// </summary>
        public static string CreateSubFolders(string outputFolderPath, string channel, bool create = true)
        {
            string folderPath = Path.Combine(outputFolderPath, StringHelper.SanitizeForFileName(channel));
            if (create && !Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            return folderPath;
        }

        /// <summary>
        /// Nests album inside artist, with each part sanitised separately;
        /// Directory.CreateDirectory builds both levels in one call.
        /// </summary>
        public static string CreateSubFolders(string outputFolderPath, string artist, string album,
            bool create = true)
        {
            string folderPath = Path.Combine(
                outputFolderPath, StringHelper.SanitizeForFileName(artist), StringHelper.SanitizeForFileName(album));

            if (create && !Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            return folderPath;
        }

        /// <summary>
        /// Only composes the roaming application-data path and creates nothing, so writers such as
        /// LogHelper create their subfolders themselves.
        /// </summary>
        public static string AppDataFolder(string appName)
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string folderPath = Path.Combine(appData, appName);
            return folderPath;
        }
    }
}
