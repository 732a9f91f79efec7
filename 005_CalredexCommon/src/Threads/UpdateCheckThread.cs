/*
 * Fetches the latest-version record as JSON from a given URL on a worker thread and raises
 * OnSuccess with it, or OnError with a message, on that thread.
 */
using System.Net.Http.Json;
using Calredex.Common.Models;
using Microsoft.Extensions.Logging;

namespace Calredex.Common.Threads
{
    public class UpdateCheckThread
    {
        public event OnErrorDelegate OnError;
        public event OnSuccessDelegate OnSuccess;

        public delegate void OnErrorDelegate(object sender, string args);
        public delegate void OnSuccessDelegate(object sender, ProductLatestVersionInfo args);

        private readonly ILogger<UpdateCheckThread> _logger;

        public UpdateCheckThread(ILogger<UpdateCheckThread> logger)
        {
            _logger = logger;
        }

        private string _updateUrl = string.Empty;

        public void Start(string url)
        {
            // The URL is kept in a field for the worker thread to read, so it is set before the
            // thread starts.
            _updateUrl = url;
            
            Thread myThread = new Thread(DoCheckForUpdate);
            myThread.Start();
        }

        private void DoCheckForUpdate()
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(_updateUrl);
                    // GetFromJsonAsync throws on a non-success status or unreadable JSON, and
                    // returns null only for a literal JSON null body.
                    var response = httpClient.GetFromJsonAsync<ProductLatestVersionInfo>(string.Empty).Result;
                    if (response == null)
                    {
                        OnError?.Invoke(this, "Unable to get response from server.");    
                        return;
                    }
                    
                    OnSuccess?.Invoke(this, response);
                }

            }
            catch (Exception e)
            {
                // Errors are logged before handlers run, and because of .Result they arrive
                // wrapped in an AggregateException.
                _logger.LogError(e, "Error");
                OnError?.Invoke(this, e.Message);
            }
        }
    }
}
