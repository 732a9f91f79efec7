/*
 * Rebuilds video items on a background thread from a file in the format ExportItemsThread writes.
 * It reads the bytes, decompresses them with StringCompressor, deserializes a list of export
 * models and turns each into a VideoListItem. Each embedded thumbnail is written to a new temp
 * file, and the item's ThumbFilePath is pointed at it. The result goes out through OnDone, or
 * through OnError if reading, decompressing or deserializing throws; Stop sets a flag that is
 * checked before each item.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Calredex.Downloader.Library.ViewModels.Exim;
using Calredex.Downloader.Library.ViewModels;
using Calredex.Common.Helpers;
using Calredex.Common.Threads;

namespace Calredex.Downloader.Library.Threads.Exim
{
    public class ImportItemsThread : IThread
    {
        private readonly Thread _thread;
        private string _inputFilePath = string.Empty;

        public delegate void OnDoneDelegate(object sender, List<VideoListItem> videoListItems);
        public event OnDoneDelegate? OnDone;
        public delegate void OnErrorDelegate(object sender, string errorMessage);
        public event OnErrorDelegate? OnError;
        private bool _stoppedByUser = false;

        public ImportItemsThread()
        {
            _thread = new Thread(DoImport);
        }

        public void Start(string inputFilePath)
        {
            _stoppedByUser = false;
            _inputFilePath = inputFilePath;
            _thread.Start();
        }

        private void DoImport()
        {
            try
            {
                var result = JsonConvert.DeserializeObject<List<EximViewModel>>(StringCompressor.DecompressString(File.ReadAllBytes(_inputFilePath)));
                // A file that deserializes to null is treated as an empty list rather than as an
                // error.
                if(result == null)
                {
                    OnDone?.Invoke(this, []);
                    return;
                }
                var items = new List<VideoListItem>();

                foreach (var v in result)
                {
                    // A stop discards the items already rebuilt and reports an empty list, not a
                    // partial one.
                    if (_stoppedByUser)
                    {
                        OnDone?.Invoke(this, []);
                        return;
                    }
                    try
                    {
                        // A fresh GUID name per item keeps thumbnails from overwriting each other;
                        // if the write fails, the item keeps whatever ThumbFilePath it was
                        // deserialized with.
                        var thumbFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + ".jpg";
                        File.WriteAllBytes(thumbFilePath, v.ImageData);
                        v.VideoItem.ThumbFilePath = thumbFilePath;
                    }
                    catch
                    {
                    }
                    items.Add(new VideoListItem
                    {
                        VideoItem = v.VideoItem,
                        Id = v.Id
                    });
                }
                OnDone?.Invoke(this, items);
                return;
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, e.Message);
                return;
            }
        }
        public void Stop()
        {
            _stoppedByUser = true;
        }
    }
}
