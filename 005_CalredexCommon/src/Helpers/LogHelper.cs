/*
 * Manages the app's text logs under its roaming app-data folder. It writes one timestamped file
 * per backend output into a backends subfolder, bundles recent files from backends and logs into a
 * temporary zip, and removes files older than a given age. Every method rebuilds the same folder
 * paths from the app name it is given. Per-file failures are swallowed, so a locked or vanished
 * file is skipped rather than stopping the whole operation.
 */
using System.IO.Compression;

namespace Calredex.Common.Helpers;

public static class LogHelper
{
    /// <summary>
    /// The folder is created outside the try, so a failure to create it throws to the caller, while
    /// failures writing the file itself are absorbed.
    /// </summary>
    public static void WriteBackendOutput(string appName, string backendName, string logContent, string state)
    {
        const string backendFolderName = "backends";
        string backendFolderPath = Path.Combine(DirectoryHelper.AppDataFolder(appName), backendFolderName);
        if (!Directory.Exists(backendFolderPath))
        {
            Directory.CreateDirectory(backendFolderPath);
        }

        try
        {
            // The name combines backend, state and local time to the millisecond; for example,
            // backend yt with state error gives yt_error_ followed by the stamp and .txt.
            string fileName = $"{backendName}_{state}_{DateTime.Now:yyyy.MM.dd_HH.mm.ss.fff}.txt";
            var filePath = Path.Combine(backendFolderPath, fileName);
            File.WriteAllText(filePath, logContent);
        }
        catch
        {
            // try again
            Thread.Sleep(100);
            try
            {
                // The retry waits 100 ms and recomputes the name, so it gets a fresh timestamp; a
                // second failure drops the log silently.
                string fileName = $"{backendName}_{state}_{DateTime.Now:yyyy.MM.dd_HH.mm.ss.fff}.txt";
                var filePath = Path.Combine(backendFolderPath, fileName);
                File.WriteAllText(filePath, logContent);
            }
            catch
            {
                // cannot write log
            }
        }
    }

    private static string DoCompressFolder(string folderPath)
    {
        // path of temp file
        string tempFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + ".zip";
        
        // Create the zip file
        using (FileStream zipToOpen = File.Open(tempFilePath, FileMode.Create))
        {
            // Passing true for includeBaseDirectory places every entry under the staging folder's
            // own name inside the archive.
            ZipFile.CreateFromDirectory(folderPath, zipToOpen, 
                CompressionLevel.SmallestSize, 
                true);
            
            // Returning from inside the using disposes the stream first, so the zip is closed
            // before the caller reads it.
            return tempFilePath ;
        }
    }

    /// <summary>
    /// Compress log folders into a zip file
    /// </summary>
    public static string CompressLogFolders(string appName, bool onlyNewFiles = true)
    {
        const string backendFolderName = "backends";
        string backendFolderPath = Path.Combine(DirectoryHelper.AppDataFolder(appName), backendFolderName);
        
        const string logFolderName = "logs";
        string logFolderPath = Path.Combine(DirectoryHelper.AppDataFolder(appName), logFolderName);
        
        // Files are staged in a fresh temp subfolder so that the zip holds only the selected
        // copies.
        DirectoryInfo tempFolder = Directory.CreateTempSubdirectory(null);
        
        // copy all files that did not exceed 50; a missing folder gives no files
        string[] backendFiles = Directory.Exists(backendFolderPath) ? Directory.GetFiles(backendFolderPath, "*.txt") : [];
        string[] logFiles = Directory.Exists(logFolderPath) ? Directory.GetFiles(logFolderPath, "*.txt") : [];
        
        // The cap of 50 applies to each folder separately, because the counter is reset before the
        // logs loop, so at most 100 files are zipped.
        const int maxFileCount = 50;
        int copiedCount = 0;
        // Only files created within the last 24 hours, measured from this moment in local time,
        // are eligible.
        DateTime dayAgo = DateTime.Now.AddDays(-1);
        for (int i = 0; i < backendFiles.Length; i++)
        {
            if (copiedCount >= maxFileCount)
            {
                break;
            }

            var backendFile = backendFiles[i];
            
            try
            {
                var creationTime = File.GetCreationTime(backendFile);
                if (creationTime > dayAgo)
                {
                    var destFilePath = Path.Combine(tempFolder.FullName, Path.GetFileName(backendFile));
                    // Both folders copy into the same staging folder with overwrite on, so a log
                    // file with the same name as a backend file replaces it.
                    File.Copy(backendFile, destFilePath, true);
                    copiedCount++;
                }
            }
            catch (Exception)
            {
                
            }
        }
        
        // logs
        copiedCount = 0;
        foreach (var logFile in logFiles)
        {
            if (copiedCount >= maxFileCount)
            {
                break;
            }
            
            try
            {
                var creationTime = File.GetCreationTime(logFile);
                if (creationTime > dayAgo)
                {
                    // if file size exceeds 10MB, skip
                    FileInfo fi = new FileInfo(logFile);
                    // The limit is 10 × 1024 × 1024 = 10,485,760 bytes; it applies to log files
                    // only, and a skipped file does not count toward the 50.
                    if (fi.Length > 10*1024*1024)
                    {
                        continue;
                    }
                    
                    var destFilePath = Path.Combine(tempFolder.FullName, Path.GetFileName(logFile));
                    File.Copy(logFile, destFilePath, true);
                    copiedCount++;
                }
            }
            catch (Exception)
            {
                
            }
        }
        
        // finally compress temp folder, then delete it
        string zipFilePath = DoCompressFolder(tempFolder.FullName);
        tempFolder.Delete(true);
        // The zip stays in the system temp folder, and the caller must delete it.
        return zipFilePath;
    }
    
    // delete log older than maxLogAgeInDays
    public static List<string> DeleteOldLogs(string appName, int maxLogAgeInDays)
    {
        // Collects only the paths that were actually deleted.
        List<string> ret = [];

        const string backendFolderName = "backends";
        string backendFolderPath = Path.Combine(DirectoryHelper.AppDataFolder(appName), backendFolderName);

        const string logFolderName = "logs";
        string logFolderPath = Path.Combine(DirectoryHelper.AppDataFolder(appName), logFolderName);

        if (!Directory.Exists(backendFolderPath) && !Directory.Exists(logFolderPath))
        {
            return [];
        }

        string[] backendFiles = Directory.Exists(backendFolderPath) ? Directory.GetFiles(backendFolderPath, "*.txt") : [];
        string[] logFiles = Directory.Exists(logFolderPath) ? Directory.GetFiles(logFolderPath, "*.txt") : [];
        
        // For maxLogAgeInDays 7 the cutoff is seven days before now, and only files created
        // strictly earlier are removed; a value of 0 takes every file created before this moment.
        DateTime cutoffDate = DateTime.Now.AddDays(maxLogAgeInDays*-1);
        List<string> toBeDeleted = [];
        foreach (var backendFile in backendFiles)
        {
            try
            {
                var creationTime = File.GetCreationTime(backendFile);
                if (creationTime < cutoffDate)
                {
                    toBeDeleted.Add(backendFile);
                }
            }
            catch (Exception)
            {
                
            }
        }
        
        foreach (var logFile in logFiles)
        {
            try
            {
                var creationTime = File.GetCreationTime(logFile);
                if (creationTime < cutoffDate)
                {
                    toBeDeleted.Add(logFile);
                }
            }
            catch (Exception)
            {
                
            }
        }

        foreach (var deletedFile in toBeDeleted)
        {
            try
            {
                // A file that is already gone is skipped, and a failed delete is left out of the
                // result.
                if (File.Exists(deletedFile))
                {
                    File.Delete(deletedFile);
                    ret.Add(deletedFile);
                }
            }
            catch (Exception)
            {
                
            }
        }

        return ret;
    }
}
