// Part of the stand-in for the WebSocket server library that the program is written against (no registry
// serves it): accepts TLS clients on the loopback, reads each request header and runs the service that the
// factory picks for it.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WebSockets.Common;
using WebSockets.Server;

namespace WebSockets
{
    public class WebServer : IDisposable
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly IWebSocketLogger _logger;
        private X509Certificate2 _sslCertificate;
        private TcpListener _listener;

        public WebServer(IServiceFactory serviceFactory, IWebSocketLogger logger)
        {
            _serviceFactory = serviceFactory;
            _logger = logger;
        }

        public void Listen(int port, X509Certificate2 sslCertificate)
        {
            _sslCertificate = sslCertificate;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
            _logger.Information(GetType(), "Server started listening on port {0}", port);
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    var tcpClient = _listener.AcceptTcpClient();
                    new Thread(() => HandleClient(tcpClient)) { IsBackground = true }.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                // The listener was stopped.
            }
        }

        private void HandleClient(TcpClient tcpClient)
        {
            try
            {
                using (tcpClient)
                {
                    var stream = new SslStream(tcpClient.GetStream(), false);
                    stream.AuthenticateAsServer(_sslCertificate, false, SslProtocols.Tls12, false);
                    var header = ReadHeader(stream);
                    var path = Regex.Match(header, @"^GET (\S+)").Groups[1].Value;
                    var origin = Regex.Match(header, @"^Origin:(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    ConnectionDetails.domainConnect = origin.Success ? origin.Groups[1].Value.Trim() : null;
                    var connectionType = path.Length == 0 ? ConnectionType.Unknown
                        : Regex.IsMatch(header, @"^Upgrade:\s*websocket", RegexOptions.Multiline | RegexOptions.IgnoreCase) ? ConnectionType.WebSocket
                        : ConnectionType.Http;
                    using (var service = _serviceFactory.CreateInstance(new ConnectionDetails(stream, tcpClient, path, connectionType, header)))
                    {
                        service.Respond();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(GetType(), ex);
            }
        }

        /// <summary>
        /// Reads byte by byte up to the blank line, so nothing after the header is taken from the stream.
        /// </summary>
        private static string ReadHeader(Stream stream)
        {
            var header = new StringBuilder();
            int b;
            while ((header.Length < 4 || header.ToString(header.Length - 4, 4) != "\r\n\r\n") && (b = stream.ReadByte()) != -1)
            {
                header.Append((char)b);
            }
            return header.ToString();
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                _listener.Stop();
            }
        }
    }
}
