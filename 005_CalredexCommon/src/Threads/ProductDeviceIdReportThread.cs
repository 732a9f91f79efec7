/*
 * On a worker thread, builds a device identifier from the Windows device id and posts it as JSON,
 * with the user name and product slug, to the configured report address. A success status raises
 * OnDone, and a non-success status or any exception raises OnError with a message, both on the
 * worker thread.
 */
using DeviceId;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Calredex.Common.Contracts;
using Calredex.Common.Helpers;

namespace Calredex.Common.Threads
{
    public class ProductDeviceIdReportThread
    {
        public event OnDoneDelegate OnDone;
        public event OnErrorDelegate OnError;

        public delegate void OnDoneDelegate(object sender);

        public delegate void OnErrorDelegate(object sender, string args);

        private string _userName = string.Empty;
        private string _programSlug = string.Empty;

        public ProductDeviceIdReportThread()
        {
        }

        public void Start(string userName, string programSlug)
        {
            _userName = userName;
            _programSlug = programSlug;

            Thread myThread = new Thread(DoSendDeviceIdReport);
            myThread.Start();
        }

        private void DoSendDeviceIdReport()
        {
            try
            {
                // The builder's ToString yields the identifier text that is sent.
                var deviceId = new DeviceIdBuilder()
                    .OnWindows(windows => windows.AddWindowsDeviceId())
                    .ToString();

                DeviceIdReportRequest request = new DeviceIdReportRequest();
                request.DeviceId = deviceId;
                // The user name is sent in the Email field of the request.
                request.Email = _userName;
                request.ProductSlug = _programSlug;

                using HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(ConstantHelper.DeviceIdReportUrl);
                // The request is serialised with default JsonSerializer options, so property names
                // go out exactly as declared.
                StringContent jsonContent = new StringContent(
                    JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");

                // An empty relative URI posts to the base address itself.
                using var response = httpClient.PostAsync(string.Empty, jsonContent).Result;
                if (response.IsSuccessStatusCode)
                {
                    OnDone?.Invoke(this);
                    return;
                }

                // A non-success status does not throw here; its code is put into the message
                // instead.
                OnError?.Invoke(this, $"Failed to report device ID. Status code: {response.StatusCode}");
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, ex.Message);
            }
        }
    }
}
