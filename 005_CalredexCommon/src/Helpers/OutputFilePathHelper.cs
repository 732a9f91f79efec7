namespace Calredex.Common.Helpers
{
    public static class OutputFilePathHelper
    {
        /// <summary>
        /// Returns the first free "name (n).ext" in the folder of the given path, n counting from 1.
        /// </summary>
        public static string AddIndexToFileName(string filePath)
        {
            string folderPath = Path.GetDirectoryName(filePath) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(filePath);
            string extension = Path.GetExtension(filePath);

            for (int index = 1; ; index++)
            {
                string indexedFilePath = Path.Combine(folderPath, $"{name} ({index}){extension}");
                if (!File.Exists(indexedFilePath))
                {
                    return indexedFilePath;
                }
            }
        }
    }
}
