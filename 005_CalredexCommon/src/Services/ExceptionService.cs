/*
 * Sends an exception report to the feedback service as JSON, blocking until the response arrives
 * and throwing on a non-success status.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;
using Calredex.Common.Helpers;

namespace Calredex.Common.Services
{
    /// <summary>
    /// For HTTP POST Request
    /// </summary>
    public class ExceptionViewModel
    {
        /// <summary>
        /// Property names become the JSON field names, and the Required attributes are not checked
        /// by PostAsJsonAsync, which serialises whatever values are set.
        /// </summary>
        [Required] public string AppVersion { get; set; }

        [Required] public string ExceptionPayload { get; set; }
    }

    internal class ExceptionService
    {
        public void SendException(string exceptionPayload, string appVersion)
        {
            ExceptionViewModel vm = new ExceptionViewModel
            {
                AppVersion = appVersion,
                ExceptionPayload = exceptionPayload
            };

            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(ConstantHelper.FeedbackServiceUrl);
                // The client id and secret are sent as default headers on this per-call client.
                httpClient.DefaultRequestHeaders.Add("clientId", "YOUR_CLIENT_ID");
                httpClient.DefaultRequestHeaders.Add("clientSecret",
                    "YOUR_CLIENT_SECRET");

                // .Result blocks the calling thread, which is why ExceptionSendThread calls this
                // from its own thread.
                using (HttpResponseMessage response =
                       httpClient.PostAsJsonAsync("api/FeedBack/Exception", vm).Result)
                {
                    response.EnsureSuccessStatusCode();
                }
            }
        }
    }
}
