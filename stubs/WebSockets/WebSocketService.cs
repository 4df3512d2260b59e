// Part of the stand-in for the WebSocket server library that the program is written against (no registry
// serves it): the RFC 6455 server side of one connection.
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using WebSockets.Common;
using WebSockets.Server;

namespace WebSockets.Server.WebSocket
{
    public class WebSocketService : IService
    {
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private readonly Stream _stream;
        private readonly string _header;
        private readonly IWebSocketLogger _logger;

        public WebSocketService(Stream stream, TcpClient tcpClient, string header, bool noDelay, IWebSocketLogger logger)
        {
            _stream = stream;
            _header = header;
            _logger = logger;
            tcpClient.NoDelay = noDelay;
        }

        /// <summary>
        /// Answers the handshake, then reads client frames until the client closes the connection.
        /// </summary>
        public void Respond()
        {
            var key = Regex.Match(_header, @"^Sec-WebSocket-Key:(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
            }
            var response = "HTTP/1.1 101 Switching Protocols\r\nConnection: Upgrade\r\nUpgrade: websocket\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n";
            _stream.Write(Encoding.ASCII.GetBytes(response), 0, response.Length);
            try
            {
                while (true)
                {
                    var head = ReadExactly(2);
                    var opcode = head[0] & 0x0F;
                    long length = head[1] & 0x7F;
                    if (length >= 126)
                    {
                        var extended = ReadExactly(length == 126 ? 2 : 8);
                        length = 0;
                        foreach (var b in extended)
                        {
                            length = (length << 8) | b;
                        }
                    }
                    var mask = (head[1] & 0x80) != 0 ? ReadExactly(4) : new byte[4];
                    var payload = ReadExactly((int)length);
                    for (int i = 0; i < payload.Length; i++)
                    {
                        payload[i] ^= mask[i % 4];
                    }
                    switch (opcode)
                    {
                        case 1:
                            OnTextFrame(Encoding.UTF8.GetString(payload));
                            break;
                        case 8:
                            WriteFrame(8, payload);
                            return;
                        case 9:
                            WriteFrame(10, payload);
                            break;
                    }
                }
            }
            catch (EndOfStreamException)
            {
                _logger.Information(GetType(), "{0}", "Client disconnected");
            }
        }

        protected virtual void OnTextFrame(string text)
        {
        }

        public void Send(string text)
        {
            WriteFrame(1, Encoding.UTF8.GetBytes(text));
        }

        private void WriteFrame(int opcode, byte[] payload)
        {
            var frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | opcode));
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                var size = payload.Length <= ushort.MaxValue ? 2 : 8;
                frame.WriteByte((byte)(size == 2 ? 126 : 127));
                for (int shift = (size - 1) * 8; shift >= 0; shift -= 8)
                {
                    frame.WriteByte((byte)((long)payload.Length >> shift));
                }
            }
            frame.Write(payload, 0, payload.Length);
            frame.WriteTo(_stream);
            _stream.Flush();
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = _stream.Read(buffer, read, count - read)) == 0)
                {
                    throw new EndOfStreamException();
                }
            }
            return buffer;
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
