/*
 * Runs a local TLS WebSocket/HTTP server on port 3883 and routes console tracing through a
 * coloured, timestamped listener. Main first sets the shared _logger, which KillOtherProcess and
 * the certificate loaders need. It then ends other copies of the program, applies plugin
 * configuration, builds the ServiceFactory and WebServer, and picks one of four certificate
 * loaders from the "cert" app setting. All four loaders run the same pipeline: base64 decode, a
 * per-character shift of -3 in WebsocketConvert, a second base64 decode, then an X509Certificate2
 * load with a password derived the same way. After Listen it may show a brief tray balloon, then
 * blocks for the life of the process, while WebSocketLogger appends every entry to a per-day file.
 */
using PluginProtocol;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BraleTro;
using WebSockets;
using WebSockets.Common;
using WebSocketsCmd.Server;

namespace WebSocketsCmd
{
    /// <summary>
    /// Trace listener that writes each event as one console line, prefixed with local time, the UTC
    /// offset and the managed thread id, with red or yellow text for severe events.
    /// </summary>
    public class CustomConsoleTraceListener : TraceListener
    {
        /// <summary>
        /// Builds the full line from the format and args and picks a console colour from eventType;
        /// eventCache, source and id play no part in the output.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Any placeholder in format without a matching arg makes string.Format throw a
            // FormatException, which reaches the caller of TraceEvent.
            var message = string.Format(format, args);
            // The offset is that of the local time zone at the current moment, so it reflects
            // daylight saving in effect now.
            var utcDiff = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            // The custom TimeSpan format prints the absolute value without a sign, so the sign is
            // worked out here. For example, an offset of -5:30 gives "-" and then "05:30".
            var direction = utcDiff < TimeSpan.Zero ? "-" : "+";
            // Only a non-zero offset gets a suffix: UTC+7 gives " (UTC +07:00)", while UTC itself
            // gives nothing.
            var utcDiffStr = utcDiff.TotalHours != 0
                ? string.Format(" (UTC {0}{1:hh\\:mm})", direction, utcDiff)
                : string.Empty;
            // Example line: "1/2/2024 10:00:00 AM (UTC +07:00) - tid:[5] - text". The date part
            // follows the current culture.
            var formatted = string.Format("{0}{1} - tid:[{2}] - {3}", DateTime.Now, utcDiffStr, Thread.CurrentThread.ManagedThreadId, message);
            // Colour is global console state, so each coloured branch resets it straight after
            // writing; otherwise later output from any thread would keep the colour.
            switch (eventType)
            {
                // Critical falls through to Error, so both print in red.
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(formatted);
                    Console.ResetColor();
                    break;
                // Warning prints in yellow.
                case TraceEventType.Warning:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine(formatted);
                    Console.ResetColor();
                    break;
                // Information, Verbose and all other event types print in the console's current
                // colour.
                default:
                    Console.WriteLine(formatted);
                    break;
            }
        }

        /// <summary>
        /// Message-only overload: it sends the message as an argument to a "{0}" format, so braces
        /// in the text are printed as they are and are never parsed as placeholders.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            this.TraceEvent(eventCache, source, eventType, id, "{0}", message);
        }

        /// <summary>
        /// Raw Write and WriteLine calls skip the timestamp, thread and colour handling and go
        /// straight to the console.
        /// </summary>
        public override void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        public override void Write(string message)
        {
            Console.Write(message);
        }
    }

    /// <summary>
    /// Process entry point plus helpers for ending duplicate processes and building the server
    /// certificate.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Native Windows console and window functions are declared here; no method in this class
        /// calls them.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Process names used by KillOtherProcess; APP_NAME is also the tray balloon title and the
        /// prefix of its text.
        /// </summary>
        public const string APP_NAME = "NORVOVAN-CA Plugin";
        public const string BRANCH_NAME = "NORVOVAN-CAMS Plugin";
        /// <summary>
        /// Default version for the balloon text; Main replaces it when the "version" app setting
        /// exists.
        /// </summary>
        public static string VERSION = "3.0.0.4";


        /// <summary>
        /// Tray icon, created only when the launch argument check in Main allows it; the background
        /// thread started there hides it.
        /// </summary>
        private static NotifyIcon notifyIcon;

        /// <summary>
        /// Returns true only when more than one process has the BRANCH_NAME name. If this process
        /// runs under that name, it is one of them, so true means at least one other copy.
        /// </summary>
        private static bool CheckProcessRunning()
        {
            // GetProcessesByName matches the executable name without its extension, so a renamed
            // executable is not counted.
            var processes = Process.GetProcessesByName(BRANCH_NAME);
            if(processes.Length > 1) return true;
            else return false;
        }

        /// <summary>
        /// Kills every process named appname except the current one. Main calls it with both names
        /// before the server binds port 3883.
        /// </summary>
        private static void KillOtherProcess(string appname)
        {
            try
            {
                // An empty result, when no process has that name, just skips the loop.
                var processes = Process.GetProcessesByName(appname);
                // The current process id is read once, so this process is never killed even if its
                // name matches.
                int currentProcess = Process.GetCurrentProcess().Id;

                foreach (var process in processes)
                {
                    // Only other processes are killed. A Kill failure, such as access denied or a
                    // process that has already exited, jumps to the catch, so any remaining
                    // matches in the array are left running.
                    if (!process.Id.Equals(currentProcess))
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception ex) { 
                // Needs _logger to be set already; Main assigns it before the first call, and a
                // call made earlier would throw a NullReferenceException in this catch.
                _logger.Error(typeof(Program), ex);
            }
        }

        /// <summary>
        /// Port passed to WebServer.Listen in Main.
        /// </summary>
        private static readonly int port = 3883;
        /// <summary>
        /// Shared logger, set once at the start of Main and used by every method here that logs.
        /// </summary>
        private static IWebSocketLogger _logger;
        /// <summary>
        /// Shifts the code of each character by space, wrapping around the 0..65535 char range. The
        /// certificate loaders call it with -3 on both the certificate text and the password text.
        /// </summary>
        private static string WebsocketConvert(string source, short space)
        {
            // char.MaxValue is 65535 and char.MinValue is 0; wrapping adds or subtracts 65535, not
            // 65536.
            int max = Convert.ToInt32(char.MaxValue);
            int min = Convert.ToInt32(char.MinValue);
            char[] c = source.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // For example, 'D' (68) with space -3 gives 65, which is 'A'.
                int dec = Convert.ToInt32(c[i]) + (int)space;
                // Overflow wraps down: 65534 with space +3 gives 65537, and 65537 - 65535 = 2.
                if (dec > max)
                {
                    dec -= max;
                }
                else if (dec < min)
                {
                    // Underflow wraps up: code 1 with space -3 gives -2, and -2 + 65535 = 65533.
                    dec += max;
                }
                // After the wrap the value is always within 0..65535, so Convert.ToChar does not
                // throw for a short shift.
                c[i] = Convert.ToChar(dec);
            }
            return new string(c);
        }

        /// <summary>
        /// Copies a SecureString into a managed string by going through an unmanaged Unicode
        /// buffer. The returned string stays in managed memory until the garbage collector reclaims
        /// it.
        /// </summary>
        public static string ConvertToUnsecureString(SecureString securePassword)
        {
            // Null input is rejected before any unmanaged memory is allocated.
            if (securePassword == null)
                throw new ArgumentNullException("securePassword");

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // The SecureString is copied into unmanaged memory, and PtrToStringUni then reads
                // up to the terminating null character.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // The buffer is zeroed and freed in finally, so it is released whether or not the
                // string conversion succeeds.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Default certificate loader, used when the "cert" setting is missing or matches none of
        /// the named values.
        /// </summary>
        private static X509Certificate2 GetCertificate()
        {
            // The embedded text is added one character at a time to a SecureString, which is then
            // made read-only before ConvertToUnsecureString reads it back.
            var secureCertPath = new SecureString();
            Array.ForEach(("UExMTWRUTEVEfUZGRlY7SkZWdEpWTGU2R1RIS0RkRkZGVkRIampuZlBMTE1KR0ZG" +
                "RDs7SkZWdEpWTGU2R1RIS0V0RkZEO0R6ampSO0RqSERQTExHd1RcTU5yXUxreWZRRFRmRVBFekpG" +
                "bHRKVkxlNkdUSFBEVFB6R2pUTFBxSU12SWZyZ1s3RkRqakRqTExHbEVlLlk2Lmdzd3RRVjhceDVu" +
                "OmdKdmV7R3JxbThJZi53ezVybWhKU0ZrdXpqfFY1XW5ZZnJmdGd8VjRcaDVNN1ZoVy5RNUtzNG1M" +
                "Skc8Mm9RWlhNUjg0blpWfGRLWFdqO11Tejk8UHhXcE1dPGVqa3dwWExXallXM0pST1hmODNWe0xL" +
                "VGh8UERLTldYSHI2OnRaUWx0NEVPfUlQU1E8eV1TfVZST0xFbnJ1SE5EN1I5OUplenxuO2Q8XHFV" +
                "WjROdTRcdUw1WV19aFBXfHU2a1BHOUtJSzR7NVltVntTaEd5SlpMai4yW1RcWFZyTGd5VWpMe31n" +
                "cUo8OHdZZlxFcUxLa046RE58bTdsZk1yVnlcWDNFcVNnUnY3dHJlcWh5OTVnZFVvMn14anVyNmsz" +
                "WjJzRVc2ZnNnZDx8eTg1U0RYbFFrRzd2XVF2Njg0ZVN2e2tdNUVTVm40T29QWi4uN3ZTSWdacTtX" +
                "eEd6b1NGTVpNaF0uOFdPZXNVdWtZR0c7fVVJM3V8bi5deHxOUk99R1M0fVNrTTVPUC5TOUpoR21y" +
                "VXRZeFNaZS5uSHE2fFVQazg8ZHxHPEVWNUhtbGUyeHZqR3Z4Om9NRX1MVWtzWUlQeVRqOklRW0dJ" +
                "OERZZEpsT3hvZG1yV2ZwTGxHRzRqbk43e1l9NjszOkxMc0dneWdnMmhkfElyRk43bmRmO21se1RN" +
                "UztmcmRKRE5ZamhqLjM0T3FsfThXSk98OlRWSHhGNkhualRlcDc3WHc6eXs7ZmhkaW5oRzJ8eFd0" +
                "RDlJSDg7Sjo2VWZ4UHc6O2VJVnx4dHxqNnBJbWtJbW9YaklcR0Rva1g6UVA2Vm5nS240VFtPcHJX" +
                "R2hWR1A7VE5ycDt0O0Z7fC5XRXNYWnVMe1EyXHhQcE1QaGxIOjw1ZmZRXU9UTy5PdHhvZkxuRkls" +
                "UHlFdkdRZ0VteVhKXTRuTXFROX1JdVVTSzpWaTYuZ1hOd3xrbXE4O01Qak48TlpsZltwS0ZHeXlK" +
                "VF05UnREXXk2e3Fke0ZpS1dRUn01aVF0UGxMXVpabXE5OHhrbHxkNWhMTC4yeWd6OXtMUmhdO09I" +
                "Tnd0dWtnaTtaa1tmVWRufXJObGlpeEY5M3FdO1N4aFNSezZ6NHtFfTJXZ241UjV0WllvOEs3NFVK" +
                "VVtIbUx3WFpnWlh6bEdHUE5pfXRmW2xrZ2hUNTVPOWdnSjdcSHtOfGdHaUpOeV0uU0h9NXU4a2xO" +
                "OFU3dFQ7SU1OT1x7Zi5TanJ0cnY1TlQ7NUtEdDl5S3p5PDd9O2xXXTczTWhafDk6VU08fVNnT3tO" +
                "WXZcfVVrcVJ4Vjw2e29Felw3Zkl3W085XVZba01Vc3lRNUwuMk1xRVZ2dzZaV25nSXF7SllMVlo0" +
                "TUQ3THwuNXJWOG40PHRraHg2TVByZjhLO3JlN0xlWzlWTWhvVlNsXXo2RHVsenlubGdKVjc1cWkz" +
                "c1taR046aFM8TldxbHxmV3lzfVxYbWtnazV9eUhOVUY1bHF7bDJVUkx0VTs3RUVWMlJtfERUTkVJ" +
                "NkdUMnc5RVJXNnc0bUlOUHB8amldd1p5UnA5UXFMMzN4N1U6Tk5LXVdSUERPV2RJM3pqallFRWpu" +
                "dGtubEo8ejNFRXpKampqWHxFTExJT21GRkVWcnpqalhwRWp2dGtubEo8ejNFR0RyRUR0RkZFUjd6" +
                "ampXdFBFekpGbHRKVkxlNkdUSFBEVFB6R2pUTHE5bFM0b3FycFxQRkRqakRFTExIfFBUOX00UnM6" +
                "U0xLVjtZV3BwdF1PNHsySXZyRVBta29tfW1JOVtKRkhTTmY2WHhWSlxLNU1LVVA7Umk0S0lVRVJZ" +
                "bnVkb0hOVUdzTTV0PGU6czY4SER3NllPblg5Mn1IaWkydFNJbXIueDtoO3g8XXhzOkxZbldLSnBE" +
                "fW9uNktVdUxXaEVraXhmVjh7aU47XE02cGpxR2tIU31dRXc4NTtYO1tVW3NpUHU2ZnxOWm83djdZ" +
                "S095ZHBRO21rfDtKcXJwTDxvSExzTnpJfUU1aE53VlU3dWxYfHFSZjJZfFhOTnM0bnldfTNTLlxZ" +
                "e3BLXGVMO3RdM1oubUpNNjtrZ3szSXM7dHdsPHZ0czJ8c1h8PHMzeF1ZUkRrc3RHSXZ0VnFQVXJ5" +
                "elE6OHVoeDd7ZnxVOHVxT3FVblVNc2tFRG5vNHk2N3JOcG1ZcW14cTpRPG5yeWVkb3tqTHV9PEZT" +
                "Njs3VUw7b1lwR09QNGQ2eWRpRkV3azxLcnVNS11rMlB7WHdbRWV6RWx8ODR1fE47e1EyTFZlXX04" +
                "aVdYSm1yU0V1d0ZKTk5TdF1RSFtpOnk1LlBsS3syczhwRWpsRjZcdjtTUzVGa05WbjJ4ZzlweHxk" +
                "ejs6Okx8bHVrfUR2VXBVSk1lPGg8XUVwUlpQU1JrVHJZTDR7M2tubmVTXHMyR1NTd25rOVNpeFt1" +
                "b3JnXWVxblNPdGxOangud2lYblVLTi5uS3xKVE43dXBNcmdybVc7dG9LcVhYTzddXHpkN0RbO11Z" +
                "SXhcbTtOanR7TktuOWs7U2ZNSGhSN096cltMSnprRE1RRGwubEw8RHZSVzpJaFdcZ1E0VzRqc2Rn" +
                "dFYzNXg0cUt3dnRMblpNbTguSktsTmRJaXN0VW9wdDxvanldWlAucktndFk0Oi5FU1hFVWpFTWdp" +
                "aXE2VHB7Uk5UV054aEppfVBrenJaSm1HNWpVNjgzUFVdVHRScHF8bnNTa3lHWHNkfE1zNjx6SU46" +
                "LklFOX08azp6Unt0djZlajN3SjM0OTJsOWU3bm1SLmlYVTJKU316NjlmcH1TRjJJUThIfHtdVXpY" +
                "a2s2LklpWnVZe2pJPGllbzRySmd8VHJSOkZ8M0VsbGttc0doSERmS3BwTHdORGlRTktoZm45XW9a" +
                "SERZRldJOndbdTs3bns5U1M6aFZxXFF9fHs8S0dNPC54TTpTRDN8NUV5ZDVOOUlXRUVFWFI6WWVM" +
                "RmZWXFF5aVFdW1RycUxJTjw1enFOdmp2VktxN3RSc2lVa0loblE6RGZ2LnlsbVdnd2wycGtVRzNJ" +
                "T0tScDc3elhnLk1TTVVJbEp4aEdsZ0Y7bUpRfGhSVFgyWH1uN0h4U3hzWTRwSzZvRlAzTTNpU05J" +
                "ODQ3RklHVUZ9dXxzdkk1ZlJXd1d1R3htZk93Zi5TWzdsSVJcbFRnSTtOWTlsR1d0UVlNWDhPbHJ6" +
                "fUZOW1h6Zm1YWjNYeU5JOzJGT01bVG5LZzY8bG42eEp6RWxQUWZbeWhdXTVbODk4MzlYVU9xeFNP" +
                "RH10LndbUTJyUDhbZXJ2OWpLdjhsZ3RYW3BKeDI1cH14SmQ6dHJ6Oll3TU1NajhrLnJYRFBIeDRr" +
                "cjZ1NHdzSUxcTFhxa1I7cjR4MldvVGxQcnw7XVt1ZnE0aUdTU0xcWTd5N3xFOlxXWGVdcGw0OklT" +
                "OHtYd3J7e2RaZjl6c3I4XDY6cXB2NnE1UFpKUjpzc0hOW0xZXVJrdDZnTGw7SWwyaHVSOlhNVS5s" +
                "fDRyclRKUlB8b2RMNG90Snl1ODw6cmhRMi5tSlUub0xvbjMyRTlEUjw5XDhSV2V6RX17TDIubTJ2" +
                "RXBLWkdJNmZ7dDt9VlN4aGRuLmZ0OzZVUm5ydnkudzpZfDkudnMybDdaUFQ1cjtnSE1SfGlxOng3" +
                "UFNxVTtYclhdeDxZT2hENlY6b1RtOElwUGozeDc0OmZrbWk2UEsuZEVHdkguSnJUfEtZSFx8Zi5b" +
                "ZldVV2RGS0Q7cm07dGpobC5bblxTd11KMm9Me3V1UXhcZEtwUnpFVVJuXC52XXt4cGV8els1W1w7" +
                "OmV4VnU2aFVQTzdVbXlVdkpdOnxFdH03MlVTdTd5NTtKR0RXZHlFTFdXUXNoSTV8dl1zenVtRHRI" +
                "UTt9d2RadVRKVTg8SHQ1SVxvcWh9OkRpdTwud21Ib1BGUEpGVnRKVkxlNkdUSE1JV0haRUVWRDdI" +
                "NW0yM2ZZOGdUWXVwNWQ4LjZ3XTM8XWR9RHtQRkh6RlRcSU56N0dEa3JJRERUWExodE1UZn1vNkVE" +
                "R3NsZ2p1VVxlbjhGRkRbekhGR1lkTXRvUWQ8eS5EakxMRERAQA==").ToCharArray(), secureCertPath.AppendChar);
            secureCertPath.MakeReadOnly();

            // The password text goes through the same SecureString round trip as the certificate
            // text.
            var secureCertPass = new SecureString();
            Array.ForEach(("M2Q5NTpoZTw8NjQ6ZTM8aTQ6aDVmZWk0").ToCharArray(), secureCertPass.AppendChar);
            secureCertPass.MakeReadOnly();

            // The password is first base64 decoded; text that is not valid base64 throws a
            // FormatException, which reaches Main's outer catch.
            var pass = Convert.FromBase64String(ConvertToUnsecureString(secureCertPass));
            // First decode of the certificate text, giving bytes that are then read as ASCII.
            var base64CertificateString = Convert.FromBase64String(ConvertToUnsecureString(secureCertPath));
            // The ASCII text is shifted by -3 character by character, which must give a valid
            // base64 string for the second decode on the next lines.
            var privateKey = WebsocketConvert(Encoding.ASCII.GetString(base64CertificateString), -3);
            // The password goes through the same decode-then-shift steps as the certificate.
            var pwdPrivateKey = WebsocketConvert(Encoding.ASCII.GetString(pass), -3);
            // The second base64 decode gives PKCS#12 bytes, which are loaded with the derived
            // password using default key storage flags; a wrong password or bad data throws a
            // CryptographicException.
            var cert = new X509Certificate2(Convert.FromBase64String(privateKey), pwdPrivateKey);

            // Logged only after the certificate object has been built, so this entry marks a
            // successful load.
            _logger.Information(typeof(Program), "{0}", "Success : Load Certificate!");

            return cert;
        }

        /// <summary>
        /// Loader selected when the "cert" setting is exactly "sha256_2"; it uses the same pipeline
        /// as GetCertificate with different embedded data.
        /// </summary>
        private static X509Certificate2 GetCertificate_SHA256_2()
        {
            var secureCertPath = new SecureString();
            Array.ForEach(("MIIKXwIBAzCCChsGCSqGSIb3DQEHAaCCCgwEggoIMIIJ/DCCBgEGCSqGSIb3DQEH" +
                    "AaCCBfIEggXuMIIF6jCCBeYGCyqGSIb3DQEMCgECoIIE/jCCBPowHAYKKoZIhvcNAQwBAzAOBAhI" +
                    "RD9cEgK6AgIH0ASCBNhcybRi/+5CmwlGqAeXA3q3+vtIWaWq+WbK7YKzqo4+YXOjhWFaJ/WMywXe" +
                    "CBWq1v0WFu+8CWwChGD9scFFRrAQpH67IFFPLqSvRUaEBEVWxahi2Jizbpi2b2UujlLDkDar6WC7" +
                    "7GDAYoZ0rAMpyPBCADwo/hRy/hwbZWBWRZfFpTs1VfLLG/xphuogd8e+MQ4qIZRol9UM8w1TG+9k" +
                    "pyvXJ5C/AA1Ytxhfp88oCp/t9J6DLzzk5ADggB4n4CKCDm+JJrKf8djz0AHE8J+QxvQaVjm2yg1g" +
                    "XWX4X+lf5xnxnEplUKhfHJom0ZbNdl+wjZvE+kF2XhRB5j6hjxGTI+2IXFUadl1ag4/qLWLxjEVq" +
                    "2ExOVfwWlbhkJo4l3F6AYW4NPc6j7hXjo603bh9JGU05e0r4djViD2B5pvZTTkfQNbx3aYeEOlFC" +
                    "OKO9MA+bT852pA/VJeRnHE5EUff6iOd66WYnYylT15qtlBoQ+PzYkiV+0xOM4T4Sa6qdBx11OU0A" +
                    "OLC/K75BcgW+PDu4WGRmO1z0SjNEz2p6fNmZGHXkEngzdnRQGsdnFgm18OErdypofLnNS5KYrytN" +
                    "hR9E4fqanrko+9HZI9K1LrUAcPAZFkuvXHCUlMafjLgSJMz0EIX6fjpHPqVM1LQ84iaMtZjF3Wus" +
                    "G7P7cXo5HlvdOcMoG9aeUE4GUQaRC3XWUFjU9hIXLkQWJn6hVwcIXXoF99W+lIVBi9KRDk7Cs2SQ" +
                    "b4pKSmOQ1KrMfUrGCistT9aDlfLp3OHBR9GS1JaNQkgTcQLsDHyhXBT0Y6rztQ7fpVF4H9nS0NYR" +
                    "l+vWxsOJivkoqeXekCBfHkvCGPzTFpbENxe3PFZ5vLqMtAA26qzKuDEwEb+hIXHWxE0JFJgWrRdO" +
                    "31tpJ2LofRBPVWSbwCYU+EQuuj9hqUMIOT85H5FVQt8f3aEwtUh+Tof7Hfwy9RrGXeBvj25VlRkf" +
                    "rxWKgWrWMYNamlyAHdgSe7ZjtQvLheSmMB3IxV6HQ2wOXOZvPP4vgrpR6Doj2zhL0v9xbvehGN2C" +
                    "eM83u8idoIRuf4KQbV+PiY7uUgQ9x2EkuBEuZYWc68EyWbiw8L4H2GlvaFB1CDvSWpZYwPlWmIqG" +
                    "UurgERalys5Ktf0KM1ManA634Rofyh5QC81OepXuHgAQYOW1j5sXQCiGShhWWcHKqDVZrFf0Jn8/" +
                    "PRFYT2Wp+ngJIeaw5MY3ddEIs9ghmcL57U/hAOj/bV5jrY3rGb7ALMfS6A0gmzR9Sz/U3j9iHqG0" +
                    "bNhU01tk08pOGB4Sfsn+e+uwqfgWa1LqSPRMFK89x0x8+2d0npO25v1e5VUDzeCwB70YIPjUzADa" +
                    "G0/TDbomNKuwbP/p3S9LWfV9303fBW8FwSbLfJjl21RQaULgdaY8gaZCEyRGk+61buFDYBpR3dkA" +
                    "p688pZFm4TB0giLOzpSCJt4QdjlrXZJTWIdeTnqXufc2Zw1A8611IKtvVjYqucYPgnJJ6hxD+mT4" +
                    "QhGQj9teM7+7emZ/IG7nQuBkjtuAsWSVBqZj74YuLnKTTUzUm1S9P2Pbph/W3YTO1k6oULATBgkq" +
                    "hkiG9w0BCRUxBgQEAQAAADA+BgkqhkiG9w0BCRQxMR4vAFMASABBADEAXwBTAFAASAAyAF8AcABy" +
                    "AGkAdgBhAHQAZQBfAGsAZQB5AF8AMQDNADAwXQYJKwYBBAGCNxEBMVAeTgBNAGkAYwByAG8AcwBv" +
                    "AGYAdAAgAFMAbwBmAHQAdwBhAHIAZQAgAEsAZQB5ACAAUwB0AG8AcgBhAGcAZQAgAFAAcgBvAHYA" +
                    "aQBkAGUAcgAwggQRBgkqhkiG9w0BBwagggQCMIID/gIBADCCA/cGCSqGSIb3DQEHATAcBgoqhkiG" +
                    "9w0BDAEDMA4ECKmj8LKjJaTPAgIH0ICCA8gkVNIewChLePFZHY+T8pj7vPdVxpwJuoqSh3OFakeL" +
                    "BNbz2SsGciBoZ5twBrER+2Ni/vGaU31OvaPiJLmriW84mPAWOxqhf/c9vsi4+n7WyUoVg9rbxyhv" +
                    "eLSUppX93be6SJA1aGPQE/40BPjSXUqD07SeF936DlbFEnKYm+tn3KNU9mSbxOOYY0gI7fpaSmqs" +
                    "S0Uk4yPwJy0uzrABu9QLqsaX2cB2iMln3PdnXAY5Adfup5r0vnL8Bh0c9uPUKyDLrPRP3U/WuQG+" +
                    "mb/3MtD0MCMVCJQGXItcmMMQnAu/siYPBKkmmsyufkAhvWSvfsnHAOxGlUU+v/DZqVqetJ/5KieA" +
                    "j/OLcQE/kiep3sgGwsWkvuP2579fkpJlIqhp7tXK9Oyg4487auND6Q0csAtXKd9gUOHJFy7BZ9hu" +
                    "lFcGobR94IsR8me/63k3cz4p9pCNlOi4ZAzKWCg0xYKNqWZkXOhEQ9Q6FLztqNHWW0IyFa5nFiwA" +
                    "+oxz7Io1g9PaJ3zYK9qTpOqvrU6nhAocSnRNbSnY075XXjMpWq549C8FX7gH/FRd/2FNJ7NNif4y" +
                    "l5BJU8qt0Qz5canHRG8OByQUKzAGOLJtctBt17Z0hjj4uaX+8d/4Yi36vj3Ka/2FbyL8QmIsvarV" +
                    "Hmy0niXKFxT4GlqjSOTsGatIi/AZwjCJDgTpFEXNAvR+H7ZFxgf4B9r8dz3bWnLSv7rxDBROq0j2" +
                    "9He4/2Zqy54SsKFBDA5tcbeY33PTmVNfnqg5ADVP/QTK0Dvx7YIl/vq7fRYzxXogY2wJ1exZq+C6" +
                    "MK6Iv8bLV4XIOsbz0IkkZnY/0isTqrUOVVf+7khJ8m6jK4mA7/p4NqOs2VzqoTz1JKE3oQ4WjUsU" +
                    "boKBdY9rZ0lKJw97my8TQi+Eo9D05L3320wt2TTXvQXmpU/Bakg7CNYNYr0xl+CkZ45hI5LqT2Uo" +
                    "lcSb4A0Y/JMWePnczGdJgqKJfZsvsQm0kwA+qYQKRAHjecx8w/67E380BRMBXOoF3CMgOKEMM7PR" +
                    "sDARLukEj1QF75//3YQK1K2gXvWsJx+18XU8+zrAnX8RlR3qUA97eikkAF0SQf+fpd/0skMCwmHq" +
                    "TWWowyAX21CPy+Zo7r0IiVuLtgBrySO5aQUbhwHOyKGNfH6CExezYbwa5woCDY7ge1bOskv0r/qG" +
                    "a+3EDyf6yh9aLVKK8Oj5b9Vr+tbKI7Mw2PvLZbt/F5r5iOH7f1uABQAEGzNxPb6uDJS+/GWg/442" +
                    "FjSJHZfCA5Nlel2D4m6qdOu9eVvzU/C0RANUZq0s+xfSgOfBxuFco74IULrOzLsKpff5nc57W0ow" +
                    "JTAjBgkqhkiG9w0BCRUxFgQUFrpoISCYmJ2iRrc41uLvWBUg6lIwOwYJKoZIhvcNAQkUMS4eLABD" +
                    "AG4AdAAgAE0AYQBpACAAYQAgAGMAdABjAHMAXwBGAFQAXwBIAE4AQQAwggds4S9JNoR1AgIH0A==").ToCharArray(), secureCertPath.AppendChar);
            secureCertPath.MakeReadOnly();

            var secureCertPass = new SecureString();
            Array.ForEach(("4FCBFFBF-A801-4E68-BEB3-EECED84D60C8").ToCharArray(), secureCertPass.AppendChar);
            secureCertPass.MakeReadOnly();

            // The password literal goes through the same base64 decode as the other loaders before
            // its shift.
            var pass = Convert.FromBase64String(ConvertToUnsecureString(secureCertPass));
            var base64CertificateString = Convert.FromBase64String(ConvertToUnsecureString(secureCertPath));
            var privateKey = WebsocketConvert(Encoding.ASCII.GetString(base64CertificateString), -3);
            var pwdPrivateKey = WebsocketConvert(Encoding.ASCII.GetString(pass), -3);
            // Same default-flag PKCS#12 load as GetCertificate.
            var cert = new X509Certificate2(Convert.FromBase64String(privateKey), pwdPrivateKey);

            _logger.Information(typeof(Program), "{0}", "Success : Load Certificate!");

            return cert;
        }

        /// <summary>
        /// Loader selected when the "cert" setting is exactly "sha1"; it uses the same pipeline as
        /// GetCertificate with its own embedded data.
        /// </summary>
        private static X509Certificate2 GetCertificate_SHA1()
        {
            var secureCertPath = new SecureString();
            Array.ForEach(("MIIQWQIBAzCCEB8GCSqGSIb3DQEHAaCCEBAEghAMMIIQCDCCC7wGCSqGSIb3DQEH" +
                    "AaCCC60EggupMIILpTCCC6EGCyqGSIb3DQEMCgECoIILfjCCC3owHAYKKoZIhvcNAQwBAzAOBAiR" +
                    "RMhl5A+UUgICB9AEggtYjLIp41HgsoGgWc3WCsQNaaw9UCrU507OBzTjPksfoVEFPNl5LfS8Sik8" +
                    "pzzOIcLXWwLkwgxIszCdDZ9jm2SXvB59wetHXHBnB7M5M1vjJ0eIPC+zO+LN2XblnzoApDfwRw2L" +
                    "yAHoo+q358B9JYOB6isCNc0PdZQlWZOnaQhLxLRLh1YY2UrvucaEUHa942TVQFdyL71gJwD3qQC9" +
                    "Q9fBSmjTRKIUCN+L4EUzWJ+tEgett8RriKDDkQLe1jenRgSQT9DRSL8ZjEaF/Y9jIb9ECIrq8UBZ" +
                    "Bv73yBVv4JdrU2bLd3SR8Kxk0UshDq/eOpa6opG2RueAXh4GCLz2nF54DBKfH6CBkY4+85nVT4kX" +
                    "7Rr+wR44CVmraCgGLry5cRrEP1nTauqvfgghmLVTIB0Yz9yUoiIU+Rp6Wp6IRiCrB/q0gIQl2EZv" +
                    "OQqw2KP7YMqedBzgyyIHzqSREpWh/PZjTCuy8GdgVBND0xLeBKU8kLR1aF4Jg+2EwA8aVDCbnpxM" +
                    "7++IYa1vEQTob0jsIj1MoiNHwQsvJ1rE45TETxTgSW/tp4hSWx25bMhosoUnpjCbLcRxvlKxMDjN" +
                    "0KIdS+8PKS9vmdG9BShEE+aSX22N2WFR1RqNwSojfj/wR8PUXJ+CapenJUq3NTkM/ChRCP/IMa1M" +
                    "FUsREkj3P8Wt0U2KsUXVwHvJSgASRgNBUlqRU0MXyEqZZHx1RCHsSWJy1lB0Zv5vG0SFERu0xMRp" +
                    "43sRy/1iahVeZpx9fbvWi2Wou5KT5LgCxta+zmBe76fmkApL/D+xOeHn8KglIC8EK4flNSoBUylt" +
                    "4gqiTJzoHukCTfGJvc8hWFZLVlWfwZGqK1jZ5ok2F2Gp3n7gTZgg4B+hLIf5n5TpS+5cRdd45Flm" +
                    "7WCZiad5D/IBvDQw/qRLJngPNU6ydHcxYlLrH/kMVhEbgjNBKf9jRMtK3SBxIiGgyb6hmLOgp5p5" +
                    "LwKhyl0uIrYtelE8Ib6eq2ZnSEFUxwXK4/Qo6CNdMbqtzb0s5INqlWVQFzFUjxjVdw8jttIqSKO9" +
                    "qLGjHAuGtwLjGGZFICITNJzO7zTkR6DPZJjw1vYeAE310Sd1uo/++iIOTJmhJNu+4WuEG/8cU8t1" +
                    "8sl9//TXIfOfBLk+tj5fbHytbIQb1cKE57AF09SoW5xFo/vx310cwQmiL80CyXyvwaXTy39uj9lX" +
                    "iQZO/vzEDpwCs/0BTfSZ5mV0rAcSbYz1h2Wy9BbP6hNpqy1cB6ywdHyb0NF9J/fzcQwKbeG//rVT" +
                    "gILiC0Wa+iPJJNiwqZzEPPyCiAR+VqoSubXEbIaAlvMc/SJYEdIiofexm8p7zKkcqBeo36PItTsn" +
                    "eOn95bUZ/gPIP8+cCbZqGQ4Lt8fqKAs7tj1dGc3O7GO0Qx9kYp4tGLf3t17kJFynH9iulFAYlIzP" +
                    "S7XGHO6n8ovMeJ/cgeSNCzMq4Ui10xkSq+FX7GEV2AOWV29lQnPSaL2Wnc+tnl3uE1e2DH5qicg+" +
                    "UhIjchMM1FXN7eiXLfPl4RYJ1I9A+AMz3kJqHVGjlZ699FnRnxt/EE+8wowBQ9iwHckca0+SqXrW" +
                    "XtOZHiLwgGNShkmXyrCXBbIyoggXcxuce8rxkRHGcK569WQ+LmkxedE1Pf51Q/wjMX09Y+b/NixI" +
                    "zXaFG83wFDyzY4AlBirKTRqrPT/IYLf08GVR1TbASTTm2kRrN8LUYfzfWkwmstPl9mvMwxUgzHf8" +
                    "jhY59QtEz5x8XVipn13RRoeXiOcmsoBW29ucuKpOPnwRW2dkl1qrHOCnQQ9zBrIHnAfMKmTiZSzv" +
                    "8CE8Q9fSDFRC3avOFOiplshTzBDgG1vnRwjXrJrUncWtlnDzh5t57G51fZkcLcW4jne2g8cpyl/o" +
                    "f9GCztMddsTsmZQtBrfiOfnG5ORITz0wEFAs2wAeM8jEdeJtVwGU+WhSoBhiB+dmwOXRCJclW5sF" +
                    "19yiLHET4AYM5IqAa4UEKU5wQ/lCdGQ41eIPRMA+3fSRa7qiOIFSpQH8d2sDb5vFy4nG5wYCDrlX" +
                    "BGITTwyq0qGyryNWIJfzTlMmJ9r8QXeReI2JBtsHuds3fm/teU5hSxqfRfI11TDKuEGQs+1E5UlT" +
                    "UC03DVUKFPSwBaOli5jmOi/9YI5WFe/2R25WTcLy9xrD5LZysQ8txmCHY/9nz27s/AE+/yl4jZkg" +
                    "unZurnvlcnOMFIaewsO/b0RynHV/FpTjGDhKNaURPv4mfg50fQffUTaMCYU/PVhiZozrSVeJ06Em" +
                    "2iLFvCGV8e80ERZZgIu8/Rn4gjU8DvbFaPGIedJ9lGgexUVzFmHZrh2LHHtkl8QXNrWVylLHtMJl" +
                    "+YBhEXTm0NznT/Ian30gxfc6Z6po3F75UpGdENe9xS3hw4PV8RmFYdvLKj3ffIO8ZfFFVINEBof8" +
                    "C60H1GD1ZF0bUO+uuMFqpVefa0EVKlMTpMPj4dQEm8LgWkSIYOCsOAx0ur729wcB5e+MF2zuX3yf" +
                    "vfjRuR/9Eevulk/NyQ9m3VajGwZjHk1JxshQrob+1mSg4QbrLWdy9JA4N7bf/ZmfHyJRanW/eUPV" +
                    "feJ0LYTWPxwFk6ZWeUHIakiDq3Dxh2MujMHLPeqH/9lgJ8w1reZmEjoGlQVLt4BDX//Z7d2NUPvz" +
                    "dg9LnMN0XiGVqEB1fGLa5KihhZBoyjPiNQwpLiLOynURbTI5P6RPU0YUMjpknpJPJxkJ0ynZwods" +
                    "oX/YolIK3H9q8qFmpOdrKBXnK1H3dWXGRHNtBdbBDSSLAODEZuogFP9JMEoj8N8RFZkgBlfN1Y8F" +
                    "iJvltrFgqOtadmm1+6ZO/Npqe5opzierfTvsu4FXdFS+bGNjSPOOQI0eU6c+rx833ZmEeMMP0ODE" +
                    "WYD1Co6D1OxNUOm5AhL/HBeRHFse605DkTW+m9ymL74UJufFWHTIoMc6GdBRurFDcBD0T6u07ThL" +
                    "x0TMiCzw19/AkM4shpQcZxCS0R8rS7hOz3f3x3pbI81iQopPOioOhfs6UwtJQrtArbfCPNAE8yXf" +
                    "fyT2XroXCw5QhUspNPpAqVQwROqYS97f0QVKw2paeU/8L6VMN4end5+UDplZ55LYHJ8Z9Nn2Yifj" +
                    "khwfFcqFTy7cE/3d/IZBrfQLpx6SZyCGLw/949xuAM1XLMXhKI8wMZkLYqq/qpT/9XiC9Z6OZh+a" +
                    "90JGX1ucZQDqluhEZjNajrUkGQ7Sax2L33fz/nAdOAw8vHQvUPPVujf9KamJ5J336bPuF+fkOCcR" +
                    "v58d77ksD3v5qfs5BUvIVR2ep8KJc1+HoH+6NRjc0DNXwmHhJShlrObo4+UmV5zvOYWjJ1VB5hLR" +
                    "ieQYjPTe9d23tk4gQ7pMCOBJ4fy+JHaQ0PbU3wUOieqO6h4gi/GNyfkwk70NbkbnpeUc1VdXQkwy" +
                    "EMNzXvG18auTz7ouyAZhN5YzEP16r2il2GaQOShfgVnHjYZX+edEmvDveVOyn1J4xwwGo7hA9Vbr" +
                    "SI/umeNcVUmSndlU78cKVe8AWYB1ayMzKAnb8gPZphJsX5BRF2NO5ivE01QWH1G441W+b61OEwyW" +
                    "DPnXapDhUMAsGJXRGMnFH5CQgij6ByHkfMdrzooEKlznPVf840Ntr4aRMVmRWV7Klh8EwJYW4HtO" +
                    "seZReKb6W7ibt6COSciu/8h+XlO2SD4X1YVJoAaAv6lEXW5HOh/GzhB3CNIZZ+LO5CqGukSidcar" +
                    "1dqlK1T/03XuPlhQd842X1MYL9R6YeL+Sg860Xz6H41ap8A49GNEVbKuHUHeLuqj3RjLBZSrK6G0" +
                    "G5XAt6goEHEKteY/izoCKwKuYXHBZPTZJ+tjsgxmPlPOLIn34MKOSSzazytBOcORX7VxNbVr1x/5" +
                    "KuZVkCdfLKylzKzOulJ4raP6BtthepANvpPFC/PCp4rirAZ/xW4gg4Gf74OjULG7mIKla6OPqsMp" +
                    "tHkvI0+cQt/UTwMaHX8SkPy8/pmVKLqNEIMQ4VNQr1Dn0BIJDXUXb08GSSsiYpuoeHH/15RQFdpF" +
                    "484Re1yL2eEOaNzWgM84FrLYABtrKmvyNWProO8+rENIvQnO3KyEZjyubrEDKXh6Pc6s8uRmosqr" +
                    "bObi4MmEeuW1nmwSed/uulIDYE+KexdwTMpUpAdsyp7Pqh+9PycomTWJmZFwxAE3Mit/iqg8KpUp" +
                    "Oo0l2139ko7tUevkmSM7BtGy3AtUSRVdc+HFn67Hxn7n6eInbVmIl1Cd68MLLYPUJboC+1xxaJk7" +
                    "2PhKhj3BfNipt78l7U0DBQjjYlxd/wQGC6AVOxF3jauOBdXpFxBZPFVrLkwvIUQ/7m1Q1cNbv+bI" +
                    "wnCxePxFOfSUrmwwRDiToidL8g/RDbkDGggG3Jz+YANLOU2Yr5THICzBzcBeg78t194mgtoAlxNU" +
                    "ep3qfANaOR77jWI3Cr1SwKfCgguy/tyxGNFLaRfIxXMWZgFkTgEwvH8HDE4E2YPh8RO2B8Ivs4yI" +
                    "W6BitlVXCn8/kcmLS6shobOeSTQUxZ8BZxKnt/VAPb/U9kZ2TIDUzy+dgk8WqxzgemsdYjUZXpWm" +
                    "901RAceBbQHK7aS+x9mkp6SNg0NYZ7W+OqfmRfCBYbkNVp+p14iFTNhzg9SacswCowcGkh6+MCkx" +
                    "ITAJBgUrDgMCGgUABBTNyd2QY/Mbtf+QYRJ1JNQat2qceQQUuJHP/YM7l5RqtTQqUrRe7o7P5ocC" +
                    "AggA").ToCharArray(), secureCertPath.AppendChar);
            secureCertPath.MakeReadOnly();

            var secureCertPass = new SecureString();
            Array.ForEach(("4FCBFFBF-A801-4E68-BEB3-EECED84D60C8").ToCharArray(), secureCertPass.AppendChar);
            secureCertPass.MakeReadOnly();

            var pass = Convert.FromBase64String(ConvertToUnsecureString(secureCertPass));
            var base64CertificateString = Convert.FromBase64String(ConvertToUnsecureString(secureCertPath));
            var privateKey = WebsocketConvert(Encoding.ASCII.GetString(base64CertificateString), -3);
            var pwdPrivateKey = WebsocketConvert(Encoding.ASCII.GetString(pass), -3);
            // Loaded with default key storage flags, like GetCertificate.
            var cert = new X509Certificate2(Convert.FromBase64String(privateKey), pwdPrivateKey);

            _logger.Information(typeof(Program), "{0}", "Success : Load Certificate!");

            return cert;
        }

        /// <summary>
        /// Loader selected when the "cert" setting is exactly "sha256_advanced"; it differs from
        /// the others only in its data and in the key storage flags used on load.
        /// </summary>
        private static X509Certificate2 GetCertificate_SHA256_Advanced()
        {
            var secureCertPath = new SecureString();
            Array.ForEach(("MIIKXwIBAzCCChsGCSqGSIb3DQEHAaCCCgwEggoIMIIJ/DCCBgEGCSqGSIb3DQEH" +
                    "AaCCBfIEggXuMIIF6jCCBeYGCyqGSIb3DQEMCgECoIIE/jCCBPowHAYKKoZIhvcNAQwBAzAOBAhI" +
                    "RD9cEgK6AgIH0ASCBNhcybRi/+5CmwlGqAeXA3q3+vtIWaWq+WbK7YKzqo4+YXOjhWFaJ/WMywXe" +
                    "CBWq1v0WFu+8CWwChGD9scFFRrAQpH67IFFPLqSvRUaEBEVWxahi2Jizbpi2b2UujlLDkDar6WC7" +
                    "7GDAYoZ0rAMpyPBCADwo/hRy/hwbZWBWRZfFpTs1VfLLG/xphuogd8e+MQ4qIZRol9UM8w1TG+9k" +
                    "pyvXJ5C/AA1Ytxhfp88oCp/t9J6DLzzk5ADggB4n4CKCDm+JJrKf8djz0AHE8J+QxvQaVjm2yg1g" +
                    "XWX4X+lf5xnxnEplUKhfHJom0ZbNdl+wjZvE+kF2XhRB5j6hjxGTI+2IXFUadl1ag4/qLWLxjEVq" +
                    "2ExOVfwWlbhkJo4l3F6AYW4NPc6j7hXjo603bh9JGU05e0r4djViD2B5pvZTTkfQNbx3aYeEOlFC" +
                    "OKO9MA+bT852pA/VJeRnHE5EUff6iOd66WYnYylT15qtlBoQ+PzYkiV+0xOM4T4Sa6qdBx11OU0A" +
                    "OLC/K75BcgW+PDu4WGRmO1z0SjNEz2p6fNmZGHXkEngzdnRQGsdnFgm18OErdypofLnNS5KYrytN" +
                    "hR9E4fqanrko+9HZI9K1LrUAcPAZFkuvXHCUlMafjLgSJMz0EIX6fjpHPqVM1LQ84iaMtZjF3Wus" +
                    "G7P7cXo5HlvdOcMoG9aeUE4GUQaRC3XWUFjU9hIXLkQWJn6hVwcIXXoF99W+lIVBi9KRDk7Cs2SQ" +
                    "b4pKSmOQ1KrMfUrGCistT9aDlfLp3OHBR9GS1JaNQkgTcQLsDHyhXBT0Y6rztQ7fpVF4H9nS0NYR" +
                    "l+vWxsOJivkoqeXekCBfHkvCGPzTFpbENxe3PFZ5vLqMtAA26qzKuDEwEb+hIXHWxE0JFJgWrRdO" +
                    "31tpJ2LofRBPVWSbwCYU+EQuuj9hqUMIOT85H5FVQt8f3aEwtUh+Tof7Hfwy9RrGXeBvj25VlRkf" +
                    "rxWKgWrWMYNamlyAHdgSe7ZjtQvLheSmMB3IxV6HQ2wOXOZvPP4vgrpR6Doj2zhL0v9xbvehGN2C" +
                    "eM83u8idoIRuf4KQbV+PiY7uUgQ9x2EkuBEuZYWc68EyWbiw8L4H2GlvaFB1CDvSWpZYwPlWmIqG" +
                    "UurgERalys5Ktf0KM1ManA634Rofyh5QC81OepXuHgAQYOW1j5sXQCiGShhWWcHKqDVZrFf0Jn8/" +
                    "PRFYT2Wp+ngJIeaw5MY3ddEIs9ghmcL57U/hAOj/bV5jrY3rGb7ALMfS6A0gmzR9Sz/U3j9iHqG0" +
                    "bNhU01tk08pOGB4Sfsn+e+uwqfgWa1LqSPRMFK89x0x8+2d0npO25v1e5VUDzeCwB70YIPjUzADa" +
                    "G0/TDbomNKuwbP/p3S9LWfV9303fBW8FwSbLfJjl21RQaULgdaY8gaZCEyRGk+61buFDYBpR3dkA" +
                    "p688pZFm4TB0giLOzpSCJt4QdjlrXZJTWIdeTnqXufc2Zw1A8611IKtvVjYqucYPgnJJ6hxD+mT4" +
                    "QhGQj9teM7+7emZ/IG7nQuBkjtuAsWSVBqZj74YuLnKTTUzUm1S9P2Pbph/W3YTO1k6oULATBgkq" +
                    "hkiG9w0BCRUxBgQEAQAAADA+BgkqhkiG9w0BCRQxMR4vAFMASABBADEAXwBTAFAASAAyAF8AcABy" +
                    "AGkAdgBhAHQAZQBfAGsAZQB5AF8AMQDNADAwXQYJKwYBBAGCNxEBMVAeTgBNAGkAYwByAG8AcwBv" +
                    "AGYAdAAgAFMAbwBmAHQAdwBhAHIAZQAgAEsAZQB5ACAAUwB0AG8AcgBhAGcAZQAgAFAAcgBvAHYA" +
                    "aQBkAGUAcgAwggQRBgkqhkiG9w0BBwagggQCMIID/gIBADCCA/cGCSqGSIb3DQEHATAcBgoqhkiG" +
                    "9w0BDAEDMA4ECKmj8LKjJaTPAgIH0ICCA8gkVNIewChLePFZHY+T8pj7vPdVxpwJuoqSh3OFakeL" +
                    "BNbz2SsGciBoZ5twBrER+2Ni/vGaU31OvaPiJLmriW84mPAWOxqhf/c9vsi4+n7WyUoVg9rbxyhv" +
                    "eLSUppX93be6SJA1aGPQE/40BPjSXUqD07SeF936DlbFEnKYm+tn3KNU9mSbxOOYY0gI7fpaSmqs" +
                    "S0Uk4yPwJy0uzrABu9QLqsaX2cB2iMln3PdnXAY5Adfup5r0vnL8Bh0c9uPUKyDLrPRP3U/WuQG+" +
                    "mb/3MtD0MCMVCJQGXItcmMMQnAu/siYPBKkmmsyufkAhvWSvfsnHAOxGlUU+v/DZqVqetJ/5KieA" +
                    "j/OLcQE/kiep3sgGwsWkvuP2579fkpJlIqhp7tXK9Oyg4487auND6Q0csAtXKd9gUOHJFy7BZ9hu" +
                    "lFcGobR94IsR8me/63k3cz4p9pCNlOi4ZAzKWCg0xYKNqWZkXOhEQ9Q6FLztqNHWW0IyFa5nFiwA" +
                    "+oxz7Io1g9PaJ3zYK9qTpOqvrU6nhAocSnRNbSnY075XXjMpWq549C8FX7gH/FRd/2FNJ7NNif4y" +
                    "l5BJU8qt0Qz5canHRG8OByQUKzAGOLJtctBt17Z0hjj4uaX+8d/4Yi36vj3Ka/2FbyL8QmIsvarV" +
                    "Hmy0niXKFxT4GlqjSOTsGatIi/AZwjCJDgTpFEXNAvR+H7ZFxgf4B9r8dz3bWnLSv7rxDBROq0j2" +
                    "9He4/2Zqy54SsKFBDA5tcbeY33PTmVNfnqg5ADVP/QTK0Dvx7YIl/vq7fRYzxXogY2wJ1exZq+C6" +
                    "MK6Iv8bLV4XIOsbz0IkkZnY/0isTqrUOVVf+7khJ8m6jK4mA7/p4NqOs2VzqoTz1JKE3oQ4WjUsU" +
                    "boKBdY9rZ0lKJw97my8TQi+Eo9D05L3320wt2TTXvQXmpU/Bakg7CNYNYr0xl+CkZ45hI5LqT2Uo" +
                    "lcSb4A0Y/JMWePnczGdJgqKJfZsvsQm0kwA+qYQKRAHjecx8w/67E380BRMBXOoF3CMgOKEMM7PR" +
                    "sDARLukEj1QF75//3YQK1K2gXvWsJx+18XU8+zrAnX8RlR3qUA97eikkAF0SQf+fpd/0skMCwmHq" +
                    "TWWowyAX21CPy+Zo7r0IiVuLtgBrySO5aQUbhwHOyKGNfH6CExezYbwa5woCDY7ge1bOskv0r/qG" +
                    "a+3EDyf6yh9aLVKK8Oj5b9Vr+tbKI7Mw2PvLZbt/F5r5iOH7f1uABQAEGzNxPb6uDJS+/GWg/442" +
                    "FjSJHZfCA5Nlel2D4m6qdOu9eVvzU/C0RANUZq0s+xfSgOfBxuFco74IULrOzLsKpff5nc57W0ow" +
                    "JTAjBgkqhkiG9w0BCRUxFgQUFrpoISCYmJ2iRrc41uLvWBUg6lIwOwYJKoZIhvcNAQkUMS4eLABD" +
                    "aABLAFMASQBHAE4ARQBSAF8AQQBEAFYAQQBOAEMARQBEAF8ARgBUAF8ASABOAEEwggds4S9JNoR1" +
                    "AgIH0A==").ToCharArray(), secureCertPath.AppendChar);
            secureCertPath.MakeReadOnly();

            var secureCertPass = new SecureString();
            Array.ForEach(("4FCBFFBF-A801-4E68-BEB3-EECED84D60C8").ToCharArray(), secureCertPass.AppendChar);
            secureCertPass.MakeReadOnly();

            var pass = Convert.FromBase64String(ConvertToUnsecureString(secureCertPass));
            var base64CertificateString = Convert.FromBase64String(ConvertToUnsecureString(secureCertPath));
            var privateKey = WebsocketConvert(Encoding.ASCII.GetString(base64CertificateString), -3);
            var pwdPrivateKey = WebsocketConvert(Encoding.ASCII.GetString(pass), -3);
            // MachineKeySet stores the private key in the machine key store, Exportable allows it
            // to be exported, and PersistKeySet keeps the key after the certificate object is
            // disposed.
            var cert = new X509Certificate2(Convert.FromBase64String(privateKey), pwdPrivateKey, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            _logger.Information(typeof(Program), "{0}", "Success : Load Certificate!");

            return cert;
        }

        /// <summary>
        /// The Windows Forms NotifyIcon used below expects a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Must come first: KillOtherProcess and every certificate loader log through _logger.
            _logger = new WebSocketLogger();

            Utils.LOG("Main", "Run Main!");

            // Both names are cleared before the server binds port 3883, so an older copy still
            // holding the port is ended first.
            KillOtherProcess(BRANCH_NAME);
            KillOtherProcess(APP_NAME);

            // Plugin configuration is applied before the web root, factory and server are set up.
            PluginConfig.AppConfig.Config(false);

            try
            {
                // The application's base directory becomes the root that ServiceFactory hands to
                // HttpService for plain HTTP requests.
                var webRoot = AppDomain.CurrentDomain.BaseDirectory;
                var serviceFactory = new ServiceFactory(webRoot, _logger);

                // The using block only ends through an exception, because the WaitOne below never
                // returns on its own.
                using (var server = new WebServer(serviceFactory, _logger))
                {
                    X509Certificate2 certificate = null;

                    // The setting is compared case-sensitively; a value such as "SHA1" does not
                    // match and falls through to GetCertificate.
                    if (ConfigurationManager.AppSettings["cert"] != null && ConfigurationManager.AppSettings["cert"].Equals("sha1"))
                    {
                        certificate = GetCertificate_SHA1();
                    }
                    else if (ConfigurationManager.AppSettings["cert"] != null && ConfigurationManager.AppSettings["cert"].Equals("sha256_2"))
                    {
                        certificate = GetCertificate_SHA256_2();
                    }
                    else if (ConfigurationManager.AppSettings["cert"] != null && ConfigurationManager.AppSettings["cert"].Equals("sha256_advanced"))
                    {
                        certificate = GetCertificate_SHA256_Advanced();
                    }
                    else
                    {
                        // The default loader is used when the setting is absent or has any other
                        // value.
                        certificate = GetCertificate();
                    }

                    // listen for client connections            
                    server.Listen(port, certificate);

                    // The tray balloon is skipped only when a first argument exists and equals
                    // this exact literal; with no arguments it is always shown.
                    if (args == null || args.Length == 0 || !args[0].Equals("120817"))
                        try
                        {
                            // Any failure while setting up the tray icon, such as a missing
                            // icon.ico, is caught just below, so the server keeps running without
                            // the icon.
                            notifyIcon = new NotifyIcon();
                            notifyIcon.BalloonTipTitle = APP_NAME;
                            // A "version" app setting overrides the built-in VERSION for the
                            // balloon text.
                            if (ConfigurationManager.AppSettings["version"] != null)
                            {
                                VERSION = ConfigurationManager.AppSettings["version"];
                            }
                            notifyIcon.BalloonTipText = APP_NAME + VERSION + " Running...";
                            // The icon is read from icon.ico in the base directory; a missing file
                            // throws and is logged by the catch.
                            notifyIcon.Icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "icon.ico");
                            notifyIcon.Visible = true;
                            // The balloon timeout is given as 300 milliseconds; Windows may apply
                            // its own minimum display time.
                            notifyIcon.ShowBalloonTip(300);

                            // A separate thread hides the icon after three seconds, so no message
                            // loop is needed on the main thread.
                            new Thread(() =>
                            {
                                // A background thread cannot keep the process alive on its own,
                                // although here the process is kept alive by the wait below
                                // anyway.
                                Thread.CurrentThread.IsBackground = true;
                                Thread.Sleep(3000);
                                notifyIcon.Visible = false;
                            }).Start();
                        }
                        catch (Exception ex)
                        {
                            // Tray errors go to the Utils log rather than _logger.
                            Utils.LOG("Main", ex.Message);
                        }
                    Utils.LOG("Main", "Server Started!");
                    // This event is never signalled, so the main thread blocks here for good while
                    // the server handles connections.
                    new ManualResetEvent(false).WaitOne();
                }
            }
            catch (Exception ex)
            {
                // Startup failures are logged here, including a certificate that fails to load or
                // a port that cannot be bound.
                _logger.Error(typeof(Program), ex);
            }
            // Exit code -1 is reached only after an exception, because the normal path never gets
            // past WaitOne.
            Environment.Exit(-1);
        }
    }

    /// <summary>
    /// Logger that appends every entry, whatever its level, to one text file per day; Information,
    /// Warning and Error entries are written in the same way with no level marker.
    /// </summary>
    class WebSocketLogger : IWebSocketLogger
    {
        /// <summary>
        /// The path is built once, when the type is first used. A process that keeps running past
        /// midnight keeps writing to the first day's file.
        /// </summary>
        static string pathLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\VNPT-CA\Plugin\Logs\", DateTime.Now.ToString("yyyyMMdd") + "_websocket_log.txt");

        /// <summary>
        /// Appends one line of the form "time - funcName: log". Any error, such as a missing log
        /// folder or a locked file, is swallowed and the entry is lost.
        /// </summary>
        public static void LOG(string funcName, string log)
        {
            try
            {
                var now = DateTime.Now.ToString() + " - " + funcName + ": " + log;
                // AppendAllText opens and closes the file for each entry and does not create
                // missing directories.
                File.AppendAllText(pathLog, now + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The type name stands in for the function name, and the message is formatted before it is
        /// written.
        /// </summary>
        public void Information(Type type, string format, params object[] args)
        {
            LOG(type.ToString(), string.Format(format, args));
        }

        public void Information(string func, string format, params object[] args)
        {
            LOG(func, string.Format(format, args));
        }

        /// <summary>
        /// Warnings use the same output as Information, so they cannot be told apart in the file.
        /// </summary>
        public void Warning(Type type, string format, params object[] args)
        {
            LOG(type.ToString(), string.Format(format, args));
        }

        public void Error(Type type, string format, params object[] args)
        {
            LOG(type.ToString(), string.Format(format, args));
        }

        /// <summary>
        /// Writes the exception's ToString output, which includes the message and stack trace, and
        /// can span several lines.
        /// </summary>
        public void Error(Type type, Exception exception)
        {
            LOG(type.ToString(), string.Format("{0}", exception));
        }
    }
}
