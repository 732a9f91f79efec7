/*
 * Keeps one process-wide Settings instance in a static field and persists it as config.json in the
 * application's data folder. LoadSettings replaces that instance with the stored file, resetting
 * window placement when the screen name differs. Without a file, it builds defaults centered on
 * the given screen and saves them at once. SaveSettings writes the current instance back,
 * overwriting the file. Every use of the path checks the data folder and creates it if missing.
 */
using Calredex.Common.Helpers;
using Calredex.VideoDownloader.Library.Constants;
using Newtonsoft.Json;
using System.Drawing;

namespace Calredex.VideoDownloader.Library.Settings;

public static class SettingsManager
{
    public static Settings Settings = new Settings();

    /// <summary>
    /// Recomputed on every access, so the data folder is recreated if it was removed between calls.
    /// </summary>
    private static string _configFilePath => DoGetConfigFilePath(VideoDownloaderConstants.AppName);

    private static string DoGetConfigFilePath(string appName)
    {
        if (!Directory.Exists(DirectoryHelper.AppDataFolder(appName)))
        {
            Directory.CreateDirectory(DirectoryHelper.AppDataFolder(appName));
        }

        return Path.Combine(DirectoryHelper.AppDataFolder(appName), "config.json");
    }

    public static void LoadSettings(int screenWidth, int screenHeight, string screenName)
    {
        if (File.Exists(_configFilePath))
        {
            // The file's contents replace the whole instance.
            Settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(_configFilePath))!;

		    if (screenName != Settings.ScreenName)
		    {
                Size defaultFormSize = new Size(1110, 615);

				// Centers the default window on the screen with integer division; on 1920x1080 the
				// location is ((1920-1110)/2, (1080-615)/2) = (405, 232).
				Settings.FormLocation = new Point((screenWidth - defaultFormSize.Width) / 2,(screenHeight - defaultFormSize.Height) / 2);
                Settings.ScreenName = screenName;
                Settings.FormSize = defaultFormSize;
				Settings.FormMaximized = false;
				Settings.FormMinimized = false;

			}
		}
        else
        {
            Size defaultFormSize = new Size(1110, 615);

			// Defaults match the class initializers except the output folder, which is the AppName
			// folder under the user's Videos folder.
			Settings = new Settings()
            {
                CreateSubfolders = true,
                DownloadThreadCount = 2,
                OutputFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), VideoDownloaderConstants.AppName),
                CheckUpdateOnStart = true,
                SendStats = true,
                Browser = 0,
                FormMaximized =false,
                FormMinimized = false,                
                FormLocation = new Point((screenWidth - defaultFormSize.Width) / 2,(screenHeight - defaultFormSize.Height) / 2),
                FormSize = defaultFormSize,
                ScreenName = screenName

			};

			// Saved at once so the next start finds a file and keeps these defaults.
			SaveSettings();
        }
    }

    public static void SaveSettings()
    {
        var json = JsonConvert.SerializeObject(Settings);

        File.WriteAllText(_configFilePath, json);
    }
}
