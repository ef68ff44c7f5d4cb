// Stand-in for the product's update server, which can't be had here: a small HTTP server on
// 127.0.0.1, at a port the caller picks, that serves the files of a folder. It answers GET and HEAD
// with Content-Length, Last-Modified, ETag and Accept-Ranges: bytes, and a Range of bytes
// ("bytes=first-" or "bytes=first-last") with 206 and Content-Range; a missing file gives 404.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Brarovo.Stubs
{
    public sealed class UpdateServer : IDisposable
    {
        private readonly string folder;
        private readonly HttpListener listener = new HttpListener();

        public UpdateServer(string folder, int port)
        {
            this.folder = folder ?? throw new ArgumentNullException(nameof(folder));
            Uri = new Uri("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add(Uri.ToString());
            listener.Start();
            Task.Run(ListenAsync);
        }

        public Uri Uri { get; }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task ListenAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var file = new FileInfo(Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'))));
                if (!file.Exists)
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                long first = 0, last = file.Length - 1;
                var range = context.Request.Headers["Range"];
                if (range != null && range.StartsWith("bytes="))
                {
                    var bounds = range.Substring("bytes=".Length).Split('-');
                    first = long.Parse(bounds[0]);
                    if (bounds[1].Length > 0)
                        last = Math.Min(long.Parse(bounds[1]), last);
                    response.StatusCode = (int)HttpStatusCode.PartialContent;
                    response.AddHeader("Content-Range", "bytes " + first + "-" + last + "/" + file.Length);
                }
                response.AddHeader("Accept-Ranges", "bytes");
                response.AddHeader("Last-Modified", file.LastWriteTimeUtc.ToString("R"));
                response.AddHeader("ETag", "\"" + file.LastWriteTimeUtc.Ticks.ToString("x") + "-" + file.Length.ToString("x") + "\"");
                response.ContentLength64 = last - first + 1;
                if (context.Request.HttpMethod != "GET")
                    return;

                using (var stream = file.OpenRead())
                {
                    stream.Position = first;
                    var buffer = new byte[81920];
                    int read;
                    for (var left = last - first + 1; left > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0; left -= read)
                        response.OutputStream.Write(buffer, 0, read);
                }
            }
            finally
            {
                response.Close();
            }
        }
    }
}
