/*
 * Process-wide holder of the downloader, ffmpeg and ffprobe paths; the encode generator reads
 * FFmpeg from here.
 */
namespace Calredex.Downloader.Library.Config
{
    public sealed class YoutubeSdkConfig
    {
        private static YoutubeSdkConfig instance = null;
        private static readonly object padlock = new object();

        private YoutubeSdkConfig() { }

        /// <summary>
        /// Creates the single instance on first use; locking on every read keeps concurrent first
        /// calls on one object.
        /// </summary>
        public static YoutubeSdkConfig Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new YoutubeSdkConfig();
                    }

                    return instance;
                }


            }
        }
        public string YoutubeDlPath { get; set; }
        public string FFmpeg { get; set; } = string.Empty;
        public string FFProbe { get; set; } = string.Empty;
    }    
}
