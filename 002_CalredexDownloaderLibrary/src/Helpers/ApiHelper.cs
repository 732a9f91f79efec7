/*
 * Talks to a remote cache service with WebClient. One call asks for a stored link for a video URL,
 * and the other reports a URL whose extraction failed. Both send the same user agent and client
 * headers, and both swallow every exception, so a network or parsing failure never reaches the
 * caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Text;
using Calredex.Downloader.Library.ViewModels.CacheApi;

namespace Calredex.Downloader.Library.Helpers;

public static class ApiHelper
{
    /// <summary>
    /// This field is public and mutable, so reassigning it redirects both requests.
    /// </summary>
    public static string ServiceUrl = "https://vi.videocache.example";

    public static string GetLinkFromCache(string link)
    {
        using WebClient webClient = new();

        try
        {
            webClient.Headers.Add(HttpRequestHeader.UserAgent, "GarnenixVideoDownloader");
            webClient.Headers.Add("clientId", "<client-id>");
            webClient.Headers.Add("clientSecret", "<client-secret>");
            string downloadUrl = $"{ServiceUrl}/SingleVideo?url={WebUtility.UrlEncode(link)}";
            dynamic jsonResult = JsonConvert.DeserializeObject(webClient.DownloadString(downloadUrl))!;
            // The result is the response's payload property. An empty string from the catch means
            // there was no usable answer.
            return jsonResult.payload.ToString();
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public static void ReportFailedExraction(string videoUrl)
    {
        using WebClient webClient = new();

        try
        {
            webClient.Headers.Add(HttpRequestHeader.UserAgent, "GarnenixVideoDownloader");
            webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
            webClient.Headers.Add("clientId", "<client-id>");
            webClient.Headers.Add("clientSecret", "<client-secret>");

            // Payload is sent empty, so only the URL carries information.
            var viewModel = new FailedExtractionAddViewModel() { Payload = string.Empty, Url = videoUrl };
            var jsonCommand = JsonConvert.SerializeObject(viewModel);

            string downloadUrl = $"{ServiceUrl}/FailedExtractions";
            webClient.UploadData(downloadUrl, "POST", Encoding.UTF8.GetBytes(jsonCommand));
        }
        catch
        {
            return;
        }
    }
}
