/*
 * Copies a file into a folder under its own name and returns the destination path, or null when
 * the source is missing or the copy throws.
 */
namespace Calredex.Common.Helpers;

public static class BackendHelper
{
    public static string? CopyToAppData(string sourceFilePath, string appDataFolderPath, bool overwrite)
    {
        if (!File.Exists(sourceFilePath))
        {
            return null;
        }

        try
        {
            string fileName = Path.GetFileName(sourceFilePath);
            string destinationFilePath = Path.Combine(appDataFolderPath, fileName);

            // With overwrite false, an existing file is kept and its path is still returned.
            if (File.Exists(destinationFilePath) && overwrite == false)
            {
                return destinationFilePath;
            }

            File.Copy(sourceFilePath, destinationFilePath, true);

            return destinationFilePath;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
