using System;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace BraleTro.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartedProgramAnswersOverWss()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NORVOVAN-CAMS Plugin.exe");
            // The path is quoted because the file name contains a space.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" 120817") { UseShellExecute = false };
            // MONO_IOMAP=all lets Mono match file paths whose case or separators differ from the
            // files on disk.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var program = Process.Start(start))
            {
                try
                {
                    string answer;
                    using (var socket = Open("/minteccams", out answer))
                    {
                        Assert.StartsWith("HTTP/1.1 101", answer);
                        // A text frame holding "ping" as a JSON string is answered with "pong" and
                        // no callback.
                        Assert.Equal("\"pong\"", SendText(socket, "\"ping\""));
                        Assert.Equal("3.0.8.22&cb", SendText(socket, "{\"FUNC_ID\":4,\"ARGS\":[],\"CALLBACK\":\"cb\"}"));
                        // A request over 125 bytes comes in a frame with a 16-bit length.
                        Assert.Equal("3.0.8.22&cb", SendText(socket, "{\"FUNC_ID\":4,\"ARGS\":[\"" + new string('x', 300) + "\"],\"CALLBACK\":\"cb\"}"));
                    }
                    // The same server refuses an upgrade on any other path at the HTTP step.
                    using (Open("/other", out answer))
                    {
                        Assert.StartsWith("HTTP/1.1 400", answer);
                    }
                }
                finally
                {
                    // The program is killed even when an assertion fails, so it does not keep port
                    // 3883 open.
                    program.Kill();
                }
            }
        }

        [Fact]
        public void TraceMessageWithBracesIsWrittenAsIs()
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The message has braces that String.Format would reject as a format, so the test
                // checks it is written after " - " exactly as given.
                new WebSocketsCmd.CustomConsoleTraceListener().TraceEvent(null, "Main", TraceEventType.Information, 0, "{\"FUNC_ID\":4}");
            }
            finally
            {
                // Restores the real console before asserting, so a failure still reports normally.
                Console.SetOut(console);
            }
            Assert.Contains(" - {\"FUNC_ID\":4}", output.ToString());
        }

        /// <summary>
        /// Opens a WebSocket over TLS on port 3883, waiting up to 20 s for the program to listen.
        /// </summary>
        private static SslStream Open(string path, out string answer)
        {
            TcpClient client = null;
            // The exception filter lets tries 0 to 39 sleep and retry; a failure on try 40 is
            // thrown. That makes 41 attempts with 40 pauses of 500 ms, about 20 s.
            for (var tries = 0; client == null; tries++)
            {
                try
                {
                    client = new TcpClient("127.0.0.1", 3883);
                }
                catch (SocketException) when (tries < 40)
                {
                    Thread.Sleep(500);
                }
            }
            // The callback accepts any server certificate, so the test does not depend on the
            // certificate the program presents.
            var stream = new SslStream(client.GetStream(), false, delegate { return true; });
            // A reply that never comes fails the test after 10 s instead of hanging it.
            stream.ReadTimeout = 10000;
            stream.AuthenticateAsClient("localhost");
            var request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: localhost\r\nOrigin: https://page.example\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
            stream.Write(request, 0, request.Length);
            var header = new StringBuilder();
            // Reads one byte at a time up to the blank line, so no frame bytes after the header
            // are consumed here.
            while (!header.ToString().EndsWith("\r\n\r\n"))
            {
                header.Append((char)stream.ReadByte());
            }
            answer = header.ToString();
            return stream;
        }

        /// <summary>
        /// Sends one masked text frame and reads the text of the answering frame.
        /// </summary>
        private static string SendText(Stream stream, string text)
        {
            var payload = Encoding.UTF8.GetBytes(text);
            var mask = new byte[] { 0x12, 0x34, 0x56, 0x78 };
            var frame = new MemoryStream();
            // 0x81 is FIN plus opcode 1 (text).
            frame.WriteByte(0x81);
            if (payload.Length < 126)
            {
                // 0x80 sets the mask bit, which client frames carry; the 7-bit length fits
                // payloads of 0 to 125 bytes.
                frame.WriteByte((byte)(0x80 | payload.Length));
            }
            else
            {
                // Length 126 means a 2-byte big-endian length follows; for example 300 bytes gives
                // 0x01 0x2C.
                frame.Write(new byte[] { 0x80 | 126, (byte)(payload.Length >> 8), (byte)payload.Length }, 0, 3);
            }
            frame.Write(mask, 0, 4);
            for (int i = 0; i < payload.Length; i++)
            {
                // Each byte is XORed with mask[i % 4]; bytes 0 and 4 both use 0x12.
                frame.WriteByte((byte)(payload[i] ^ mask[i % 4]));
            }
            frame.WriteTo(stream);
            var head = new byte[2];
            // Server frames are unmasked, and the replies here are shorter than 126 bytes, so the
            // second byte is the payload length.
            stream.Read(head, 0, 2);
            var answer = new byte[head[1]];
            for (int read = 0; read < answer.Length;)
            {
                // Read may return fewer bytes than asked for, so the loop keeps reading until the
                // payload is full.
                read += stream.Read(answer, read, answer.Length - read);
            }
            return Encoding.UTF8.GetString(answer);
        }
    }
}
