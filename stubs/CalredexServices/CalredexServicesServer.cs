// Stand-in for the servers that the Calredex libraries talk to, which cannot be had here: the
// video sites that yt-dlp reads and the maker's web services (update information, feedback,
// exception and device-id reports, video cache API). One HttpListener on 127.0.0.1 over a folder:
// - GET/HEAD serve the folder's files, with a content type by extension and single byte ranges;
// - GET /SingleVideo?url=... answers {"payload": ...} from the payload stored for that link in
//   SingleVideo/<the link, escaped>.json, and 404 when there is none;
// - every POST body is stored as posts/<order>_<path>.txt, so a test or a person can read what
//   arrived. Nothing is answered from canned text.
using System.Net;
using System.Text;

namespace CalredexServices
{
    public class CalredexServicesServer : IDisposable
    {
        private static readonly Dictionary<string, string> ContentTypes = new(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".xml", "application/rss+xml" },
            { ".rss", "application/rss+xml" }, { ".json", "application/json" }, { ".vtt", "text/vtt" },
            { ".mpd", "application/dash+xml" }, { ".mp4", "video/mp4" }, { ".m4s", "video/iso.segment" },
            { ".m4a", "audio/mp4" }, { ".webm", "video/webm" }, { ".mp3", "audio/mpeg" },
            { ".jpg", "image/jpeg" }, { ".png", "image/png" }, { ".txt", "text/plain" }
        };

        private readonly HttpListener _listener = new();
        private readonly string _folderPath;
        private int _postCount;

        public string BaseUrl { get; }
        public string FolderPath => _folderPath;

        public CalredexServicesServer(string folderPath, int port)
        {
            _folderPath = Path.GetFullPath(folderPath);
            BaseUrl = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public void Start()
        {
            Directory.CreateDirectory(_folderPath);
            _listener.Start();
            new Thread(DoListen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void DoListen()
        {
            while (_listener.IsListening)
            {
                try
                {
                    var context = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => DoHandle(context));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void DoHandle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                if (request.HttpMethod == "POST")
                {
                    DoStorePost(path, request);
                }
                else if (path == "/SingleVideo")
                {
                    DoAnswerPayload(request.QueryString["url"] ?? string.Empty, response);
                }
                else if (request.HttpMethod is "GET" or "HEAD")
                {
                    DoServeFile(path, request, response);
                }
                else
                {
                    response.StatusCode = 405;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{request.HttpMethod} {request.Url}: {e.Message}");
                try
                {
                    response.StatusCode = 500;
                }
                catch (InvalidOperationException)
                {
                    // the headers have gone out already
                }
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        private void DoStorePost(string path, HttpListenerRequest request)
        {
            string postsFolderPath = Path.Combine(_folderPath, "posts");
            Directory.CreateDirectory(postsFolderPath);
            int order = Interlocked.Increment(ref _postCount);
            string fileName = $"{order:D4}{path.Replace('/', '_')}.txt";
            using var file = File.Create(Path.Combine(postsFolderPath, fileName));
            request.InputStream.CopyTo(file);
        }

        private void DoAnswerPayload(string link, HttpListenerResponse response)
        {
            string payloadFilePath = Path.Combine(_folderPath, "SingleVideo", Uri.EscapeDataString(link) + ".json");
            if (!File.Exists(payloadFilePath))
            {
                response.StatusCode = 404;
                return;
            }

            byte[] body = Encoding.UTF8.GetBytes("{\"payload\": " + File.ReadAllText(payloadFilePath) + "}");
            response.ContentType = "application/json";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private void DoServeFile(string path, HttpListenerRequest request, HttpListenerResponse response)
        {
            string filePath = Path.GetFullPath(Path.Combine(_folderPath, path.TrimStart('/')));
            if (!filePath.StartsWith(_folderPath) || !File.Exists(filePath))
            {
                response.StatusCode = 404;
                return;
            }

            using var file = File.OpenRead(filePath);
            long start = 0, end = file.Length - 1;
            string? range = request.Headers["Range"];
            if (range != null && range.StartsWith("bytes=") && !range.Contains(","))
            {
                string[] bounds = range.Substring(6).Split('-');
                if (bounds[0].Length > 0) start = long.Parse(bounds[0]);
                if (bounds[1].Length > 0) end = Math.Min(end, long.Parse(bounds[1]));
                if (start > end)
                {
                    response.StatusCode = 416;
                    response.Headers["Content-Range"] = $"bytes */{file.Length}";
                    return;
                }

                response.StatusCode = 206;
                response.Headers["Content-Range"] = $"bytes {start}-{end}/{file.Length}";
            }

            response.ContentType = ContentTypes.TryGetValue(Path.GetExtension(filePath), out var type)
                ? type : "application/octet-stream";
            response.Headers["Accept-Ranges"] = "bytes";
            response.ContentLength64 = end - start + 1;
            if (request.HttpMethod == "HEAD")
            {
                return;
            }

            file.Position = start;
            var buffer = new byte[81920];
            long left = end - start + 1;
            int read;
            while (left > 0 && (read = file.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
            {
                response.OutputStream.Write(buffer, 0, read);
                left -= read;
            }
        }
    }
}
