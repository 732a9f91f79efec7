namespace Calredex.Common.Helpers
{
    public static class StringHelper
    {
        private static readonly char[] InvalidFileNameChars = "<>:\"/\\|?*".ToCharArray();

        /// <summary>
        /// Replaces the characters that Windows does not allow in a file name with '_' and drops
        /// trailing dots and spaces, so the result is a valid name on Windows too. An empty name
        /// stays empty, so no subfolder is made for it.
        /// </summary>
        public static string SanitizeForFileName(string value)
        {
            var chars = (value ?? string.Empty)
                .Select(c => c < 32 || InvalidFileNameChars.Contains(c) ? '_' : c)
                .ToArray();
            return new string(chars).Trim().TrimEnd('.', ' ');
        }
    }
}
