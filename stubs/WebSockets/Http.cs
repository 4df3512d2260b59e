// Part of the stand-in for the WebSocket server library that the program is written against (no registry
// serves it): plain HTTP answers on the same port.
using System;
using System.IO;
using System.Text;
using System.Web;
using WebSockets.Common;
using WebSockets.Server;

namespace WebSockets.Server.Http
{
    /// <summary>
    /// Answers a GET with the file of that path under the web root, or 404.
    /// </summary>
    public class HttpService : IService
    {
        private readonly Stream _stream;
        private readonly string _path;
        private readonly string _webRoot;
        private readonly IWebSocketLogger _logger;

        public HttpService(Stream stream, string path, string webRoot, IWebSocketLogger logger)
        {
            _stream = stream;
            _path = path;
            _webRoot = webRoot;
            _logger = logger;
        }

        public void Respond()
        {
            var root = Path.GetFullPath(_webRoot);
            var file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(_path.Split('?')[0]).TrimStart('/')));
            if (!file.StartsWith(root) || !File.Exists(file))
            {
                _logger.Warning(GetType(), "File not found: {0}", _path);
                WriteResponse(_stream, "404 Not Found", "text/plain", new byte[0]);
                return;
            }
            WriteResponse(_stream, "200 OK", MimeMapping.GetMimeMapping(file), File.ReadAllBytes(file));
        }

        internal static void WriteResponse(Stream stream, string status, string contentType, byte[] body)
        {
            var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }

    /// <summary>
    /// Answers 400 to a request that no service takes.
    /// </summary>
    public class BadRequestService : IService
    {
        private readonly Stream _stream;
        private readonly IWebSocketLogger _logger;

        public BadRequestService(Stream stream, string header, IWebSocketLogger logger)
        {
            _stream = stream;
            _logger = logger;
        }

        public void Respond()
        {
            _logger.Warning(GetType(), "{0}", "Bad request");
            HttpService.WriteResponse(_stream, "400 Bad Request", "text/plain", new byte[0]);
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
