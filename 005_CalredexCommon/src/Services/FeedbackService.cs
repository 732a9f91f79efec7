/*
 * Posts user feedback with a zipped log bundle to the feedback service as JSON, blocking until the
 * reply arrives and throwing on a non-success status.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;
using Calredex.Common.Helpers;
using System.Text;

namespace Calredex.Common.Services
{
    /// <summary>
    /// For HTTP POST Request
    /// </summary>
    internal class FeedbackViewModel
    {
        [Required] public string AppVersion { get; set; }

        [Required] public string Email { get; set; }

        [Required] public string Message { get; set; }

        [Required] public string ZipFileContent { get; set; }
    }

    internal class FeedbackService
    {
        public void SendFeedBack(string email, string message, string tempZipFilePath, string appVersion)
        {
            // The whole zip is read into memory and Base64-encoded, which grows it by about a
            // third; the file is not deleted here, because the caller owns it.
            string encodedFile = Convert.ToBase64String(File.ReadAllBytes(tempZipFilePath));
            // The message is sent as Base64 of its UTF-8 bytes, so "hi" becomes "aGk=", while the
            // email and version are sent as plain text.
            FeedbackViewModel vm = new FeedbackViewModel
            {
                AppVersion = appVersion,
                Email = email,
                Message = Convert.ToBase64String(Encoding.UTF8.GetBytes(message)),
                ZipFileContent = encodedFile
            };

            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(ConstantHelper.FeedbackServiceUrl);
                httpClient.DefaultRequestHeaders.Add("clientId", "YOUR_CLIENT_ID");
                httpClient.DefaultRequestHeaders.Add("clientSecret",
                    "YOUR_CLIENT_SECRET");

                using (HttpResponseMessage response =
                       httpClient.PostAsJsonAsync("api/FeedBack/FeedBack", vm).Result)
                {
                    // Throws HttpRequestException on a non-success status, which the calling
                    // thread turns into an error event.
                    response.EnsureSuccessStatusCode();
                }
            }
        }
    }
}
