/*
 * Exports a list of video items to a compressed JSON file on a background thread. Start copies the
 * items into export models, stores the output path and launches the worker. The worker loads each
 * item's thumbnail bytes, serializes the whole list, compresses it with StringCompressor and
 * writes the file. It then raises OnDone or OnError, both on the worker thread. Stop only sets a
 * flag that is read between items.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Calredex.Downloader.Library.ViewModels.Exim;
using Calredex.Downloader.Library.ViewModels;
using Calredex.Common.Helpers;
using Calredex.Common.Threads;

namespace Calredex.Downloader.Library.Threads.Exim
{
    public class ExportItemsThread : IThread
    {
        /// <summary>
        /// Created once in the constructor, so Start can be called only once per instance; a second
        /// call makes Thread.Start throw ThreadStateException.
        /// </summary>
        private readonly Thread _thread;
        private List<EximViewModel> _videoListItems = [];
        private string _outputFileName = string.Empty;
        public delegate void OnDoneDelegate(object sender, string exportedFilePath);
        public event OnDoneDelegate? OnDone;
        public delegate void OnErrorDelegate(object sender, string errorMessage);
        public event OnErrorDelegate? OnError;
        private bool _stoppedByUser = false;

        public ExportItemsThread()
        {
            _thread = new Thread(DoExport);
        }

        public void Start(List<VideoListItem> items, string outputFilePath)
        {
            _stoppedByUser = false;
            _videoListItems = items.Select(q => new EximViewModel
            {
                Id = q.Id,
                VideoItem = q.VideoItem,
                ImageData = []
            }).ToList();
            _outputFileName = outputFilePath;
            _thread.Start();
        }

        private void DoExport()
        {
            foreach (var v in _videoListItems)
            {
                // A stop ends the export without writing the file and without raising either
                // event.
                if (_stoppedByUser)
                {
                    return;
                }
                // A missing or unreadable thumbnail is ignored, and the item is still exported
                // with empty ImageData.
                try
                {
                    if (File.Exists(v.VideoItem.ThumbFilePath))
                    {
                        v.ImageData = File.ReadAllBytes(v.VideoItem.ThumbFilePath);
                    }
                }
                catch
                {
                }
            }

            try
            {
                var bytes = StringCompressor.CompressString(JsonConvert.SerializeObject(_videoListItems));
                File.WriteAllBytes(_outputFileName, bytes);
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, e.Message);
                return;
            }
            OnDone?.Invoke(this, _outputFileName);
        }
        public void Stop()
        {
            _stoppedByUser = true;
        }
    }
}
