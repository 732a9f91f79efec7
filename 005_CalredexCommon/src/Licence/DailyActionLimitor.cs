/*
 * Keeps a per-day action counter for an app in the current user's registry, storing the count and
 * the day it belongs to as strings encrypted through EncryptionHelper. IncreaseDailyActionCount
 * bumps the count, GetDailyActionCount reads it, and GetRemainingActionCount turns it into what is
 * left under a limit. The count starts over, at 1 for an increase and at 0 for a read, whenever
 * the stored date differs from today's local yyyyMMdd or either value is missing, empty or not an
 * integer. The date is kept in one LastActionDate value per app, shared by every counter name.
 */
using Calredex.Common.Helpers;
using Microsoft.Win32;

namespace Calredex.Common.Licence
{
    public class DailyActionLimitor
    {
        /// <summary>
        /// Returns the count including this action; for example, a stored 3 dated today is
        /// rewritten as 4, and 4 is returned.
        /// </summary>
        public int IncreaseDailyActionCount(string appName, string valueName, int maxCount)
        {
            string key = "YOUR_16_CHAR_KEY";
            // Registry.GetValue returns null when the key or value is absent, and
            // Registry.SetValue creates the key on the first write.
            string regPath = @"HKEY_CURRENT_USER\Software\CalredexSoft\" + appName;

            // Retrieve stored values
            object? storedValue = Registry.GetValue(regPath, valueName, null);
            object? storedDate = Registry.GetValue(regPath, "LastActionDate", null);

            // If values are missing, reset
            if (storedValue == null || storedDate == null)
            {
                Registry.SetValue(regPath, valueName, EncryptionHelper.EncryptString(key, "1"));
                Registry.SetValue(regPath, "LastActionDate",
                    EncryptionHelper.EncryptString(key, DateTime.Now.ToString("yyyyMMdd")));
                return 1; // First download of the day
            }

            string lastActionDate = DateTime.Now.ToString("yyyyMMdd");
            // Stored text that is not valid Base64 or does not decrypt throws here, and the
            // exception reaches the caller.
            string decryptedLastActionDate = EncryptionHelper.DecryptString(key, storedDate.ToString());

            // Reset counter if a new day has started
            if (lastActionDate != decryptedLastActionDate)
            {
                Registry.SetValue(regPath, valueName, EncryptionHelper.EncryptString(key, "1"));
                Registry.SetValue(regPath, "LastActionDate",
                    EncryptionHelper.EncryptString(key, lastActionDate));
                return 1;
            }

            string decryptedDownloadCount = EncryptionHelper.DecryptString(key, storedValue.ToString());

            // If decryption results in an empty string, reset
            if (string.IsNullOrEmpty(decryptedDownloadCount))
            {
                Registry.SetValue(regPath, valueName, EncryptionHelper.EncryptString(key, "1"));
                Registry.SetValue(regPath, "LastActionDate",
                    EncryptionHelper.EncryptString(key, lastActionDate));
                return 1;
            }

            // Parse the decrypted download count
            if (int.TryParse(decryptedDownloadCount, out int downloadCount))
            {
                downloadCount++; // Increment the download count
                // The date is rewritten alongside the count so the two values stay a pair.
                Registry.SetValue(regPath, valueName, EncryptionHelper.EncryptString(key, downloadCount.ToString()));
                Registry.SetValue(regPath, "LastActionDate",
                    EncryptionHelper.EncryptString(key, lastActionDate));
                return downloadCount;
            }
            else
            {
                // If parsing failed, reset
                Registry.SetValue(regPath, valueName, EncryptionHelper.EncryptString(key, "1"));
                Registry.SetValue(regPath, "LastActionDate",
                    EncryptionHelper.EncryptString(key, DateTime.Now.ToString("yyyyMMdd")));
                return 1; // Reset to first download of the day
            }
        }

        /// <summary>
        /// Runs the same checks as IncreaseDailyActionCount without the increment, and still writes
        /// both values on every path, so a read creates or resets them.
        /// </summary>
        public int GetDailyActionCount(string appName, string valueName, int maxCount)
        {
            string key = "YOUR_16_CHAR_KEY";
            string regPath = @"HKEY_CURRENT_USER\Software\CalredexSoft\" + appName;

            // Retrieve stored values
            object? storedValue = Registry.GetValue(regPath, valueName, null);
            object? storedDate = Registry.GetValue(regPath, "LastActionDate", null);

            // If values are missing, reset
            if (storedValue == null || storedDate == null)
            {
                Registry.SetValue(regPath, valueName, EncryptionHelper.EncryptString(key, "0"));
                Registry.SetValue(regPath, "LastActionDate",
                    EncryptionHelper.EncryptString(key, DateTime.Now.ToString("yyyyMMdd")));
                return 0; // First download of the day
            }

            string lastActionDate = DateTime.Now.ToString("yyyyMMdd");
            string decryptedLastActionDate = EncryptionHelper.DecryptString(key, storedDate.ToString());

            // Reset counter if a new day has started
            if (lastActionDate != decryptedLastActionDate)
            {
                Registry.SetValue(regPath, valueName, EncryptionHelper.EncryptString(key, "0"));
                Registry.SetValue(regPath, "LastActionDate",
                    EncryptionHelper.EncryptString(key, lastActionDate));
                return 0;
            }

            string decryptedDownloadCount = EncryptionHelper.DecryptString(key, storedValue.ToString());

            // If decryption results in an empty string, reset
            if (string.IsNullOrEmpty(decryptedDownloadCount))
            {
                Registry.SetValue(regPath, valueName, EncryptionHelper.EncryptString(key, "0"));
                Registry.SetValue(regPath, "LastActionDate",
                    EncryptionHelper.EncryptString(key, lastActionDate));
                return 0;
            }

            // Parse the decrypted download count
            if (int.TryParse(decryptedDownloadCount, out int downloadCount))
            {
                // The unchanged count is written back, re-encrypted, together with today's date.
                Registry.SetValue(regPath, valueName,
                    EncryptionHelper.EncryptString(key, downloadCount.ToString()));
                Registry.SetValue(regPath, "LastActionDate",
                    EncryptionHelper.EncryptString(key, lastActionDate));

                return downloadCount;
            }
            else
            {
                // If parsing failed, reset
                Registry.SetValue(regPath, valueName, EncryptionHelper.EncryptString(key, "0"));
                Registry.SetValue(regPath, "LastActionDate",
                    EncryptionHelper.EncryptString(key, DateTime.Now.ToString("yyyyMMdd")));
                return 0; // Reset to first download of the day
            }
        }

        /// <summary>
        /// Reads through GetDailyActionCount, so it may reset the day first; for example, a maximum
        /// of 5 with 3 used gives 2, and 7 used gives 0 rather than -2.
        /// </summary>
        public int GetRemainingActionCount(string appName, string valueName, int maxCount)
        {
            int downloadCount = GetDailyActionCount(appName, valueName, maxCount);

            if (downloadCount >= maxCount)
            {
                return 0;
            }

            return maxCount - downloadCount;
        }
    }
}
