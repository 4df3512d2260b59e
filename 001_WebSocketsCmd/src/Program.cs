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
    public class CustomConsoleTraceListener : TraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            var message = string.Format(format, args);
            var utcDiff = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            var direction = utcDiff < TimeSpan.Zero ? "-" : "+";
            var utcDiffStr = utcDiff.TotalHours != 0
                ? string.Format(" (UTC {0}{1:hh\\:mm})", direction, utcDiff)
                : string.Empty;
            var formatted = string.Format("{0}{1} - tid:[{2}] - {3}", DateTime.Now, utcDiffStr, Thread.CurrentThread.ManagedThreadId, message);
            switch (eventType)
            {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(formatted);
                    Console.ResetColor();
                    break;
                case TraceEventType.Warning:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine(formatted);
                    Console.ResetColor();
                    break;
                default:
                    Console.WriteLine(formatted);
                    break;
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            this.TraceEvent(eventCache, source, eventType, id, message, new object[0]);
        }

        public override void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        public override void Write(string message)
        {
            Console.Write(message);
        }
    }

    public class Program
    {
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public const string APP_NAME = "NORVOVAN-CA Plugin";
        public const string BRANCH_NAME = "NORVOVAN-CAMS Plugin";
        public static string VERSION = "3.0.0.4";


        private static NotifyIcon notifyIcon;

        private static bool CheckProcessRunning()
        {
            var processes = Process.GetProcessesByName("NORVOVAN-CAMS Plugin");
            if(processes.Length > 1) return true;
            else return false;
        }

        private static void KillOtherProcess(string appname)
        {
            try
            {
                var processes = Process.GetProcessesByName(appname);
                int currentProcess = Process.GetCurrentProcess().Id;

                foreach (var process in processes)
                {
                    if (!process.Id.Equals(currentProcess))
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception ex) { 
                _logger.Error(typeof(Program), ex);
            }
        }

        private static readonly int port = 3883;
        private static IWebSocketLogger _logger;
        private static string WebsocketConvert(string source, short space)
        {
            int max = Convert.ToInt32(char.MaxValue);
            int min = Convert.ToInt32(char.MinValue);
            char[] c = source.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                int dec = Convert.ToInt32(c[i]) + (int)space;
                if (dec > max)
                {
                    dec -= max;
                }
                else if (dec < min)
                {
                    dec += max;
                }
                c[i] = Convert.ToChar(dec);
            }
            return new string(c);
        }

        public static string ConvertToUnsecureString(SecureString securePassword)
        {
            if (securePassword == null)
                throw new ArgumentNullException("securePassword");

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        private static X509Certificate2 GetCertificate()
        {
            var secureCertPath = new SecureString();
            Array.ForEach(("MIIKaQIBAzCCCi8GCSqGSIb3DQEHAaCCCiAEggocMIIKGDCCBfcGCSqGSIb3DQEH" +
                "AaCCBegEggXkMIIF4DCCBdwGCyqGSIb3DQEMCgECoIIE/jCCBPowHAYKKoZIhvcNAQwBAzAOBAgb" +
                "AFxmN0PPSAICB9AEggTYs2N6rLvcmJYuYUe84q737aYh9HVqNOvT0y/pudCQ5RPEePJcQP+Q8tEN" +
                "6EK/YGMy7jLkqHhg1dtBb9VXYBwTrUmCJU1AENs0qp8DpjMFilFc88Nl9KEUSfPzrXBJkWyjcNXM" +
                "VtDg3TBcYaVuKjsxh+rqIiwB6knZbcQuFpEk5SIFNiu5tSymV6ecxric/NFjFII598RF4h7Ua3from" +
                "7e6SKyc+NWkevWGbbyax+6a4zZJZI9hHDeJkeOZ7RnsHNDSxke2AoBHjnh11S0NRFNXshd0T6UiI" +
                "WI6wopijUAEZ0ZDHL8gZ/QEKhKLRp+lq+8B2gg308KEr5Etsa1csR6rmDNx/aXy5fixJ8Gu+IHR3" +
                "WdVjuselBHLryFU2Xdlm0uiMUD8frJUrNHWq84w7AMOdwlMKPiO35QLhxrLlqlREHLk8P58uI3IS" +
                "Nx9HMNH73L0iHsf0/O96fm3KrRuMHkf5o7EJCWNbbFeBWTsznqSs7WfjpqwjRoZ+a0AdrTwD3/U0" +
                "I7VX0HATLab477ItoGShiK3VDRiwq7W7s59yRJYbNizu/cgJH3/nYGaRD2rIIVjf5klyvegofmm" +
                "Rdbs6XHJmfSnWSLQHeCllYPaYJ87ptsfOcXeYUIKUD/23OYydT9xH0UlUHmWVIKJmnPEapLbnA9C" +
                "Z5lJAsqWpIsdIah7u1oP9WzOzrtoGPsSrd9lxvsX6r6XFxB/v2Dev0dBgrBycT2mZEUwFQBMI6lG" +
                "YgA5E+VBiJh4R4gC8lkKNhGdJOh2eGIobLyXiwskVPPIRqDDSlf5zbi5485X+c8ycUU0tWzqw970" +
                "8mL9syY0aatuWZBFjn8ViCwpvre9Luvz/ffSVLIcpI0C+jGNFKmsE3n4HDNTQPcpKrD0cwK2rNkK" +
                "6UskWm3baoSQDBgZsUrJknAOTN0NYR5c0PjbGaHU7EdqWl8CH50VRDxllAMMkZDXNE9wsClH5TFW" +
                "N+rzbKHtkXKU3svxcmbYlHcAdpjkgNIK9Z5fJ6TSFNP/vAYyFcEvfV2clldsMP5F+EF1tSRC6TIM" +
                "owWdocl1ts7LSHs6mTbpzzAO3HQUBCDJMrRP+MLHcof4VrEjA8l/Ppu+U7wXAs5BP6E/SikoZodD" +
                "yZdfKhfamrkLNURTeUk1yb2p1lHn7LVIB672PDDvWM3IbkBrWIDvUQPypQmw8DGB+jATBgkqhkiG" +
                "9w0BCRUxBgQEAQAAADBdBgkqhkiG9w0BCRQxUB5OAHQAZQBtAHAALQBlAGMNADgANgAwAC0ANABh" +
                "AGYANAAtADgAMABmADkALQBiADMANwBkAGYAYwA3AGIAMAA2AGYAYQBmMF0GCSsGAQQBgjcRATFQ" +
                "Hk4ATQBpAGMAcgBvAHMAbwBmAHQAIABTAG8AZgB0AHcAYQByAGUAIABLAGUAeQAgAFMAdABvAHIA" +
                "YQBnAGUAIABQAHIAbwB2AGkAZABlAHIwggSLBgkqhkiG9w0BBwagggR8MIIEeAIBADCCBHEGCSqG" +
                "SIb3DQEHATAcBgoqhkiG9w0BDAEDMA4ECIG75vlzzHlOAgIH0ICCBEQLcXLVjL6cf5hDxHdvdc+c" +
                "ATBoKB/b2KHP7F7QE7bAvcWR3dO2VH11XCF0nCv/UOeDtJx50EHnFG1Zfs4zAb+6SV5Kirp2Xohp" +
                "A/SG9M++bsN+yXbtAK1E1K2i9XsDTN0tItXPlUMac8Z5IKuTgVvhafE5gQaQJDZ0i8F6hMidIC1P" +
                "5dgx/dDRTiOHnA3/Ed2xIXQvdbIhJv9KPwlxOS+MpgKTvXnM8ir06w7KQVAAtFoBtA2MtgfCUOnf" +
                "bjIfsL6BD302Wtdsvuk3/kH4bIZTafMgPFrDfbwL+uwDmU1Q9b9qb3AIMwSBpavb2w7hpxXUKkUN" +
                "aQJ72CiVNVzd3URIzY6JhgTjtO6v/fYgx8AagPtz8Jm7bUbk9bUwlXyFKRI56oHv13jjmg+vZVwF" +
                "nCgJ8JrM7PzpYReaxOv74CsKIX6cwdf7nVWLxy1S3w5eLgVd9r59N0qZTwa+pDtxJxMu7ovWSPka" +
                "uYXZBiy/ak/W9mZul5RkfaLix+bPbqMg7aCSH29qZ7Xd3WVwbVC5ejinIezylNqVuBtvPLiIn0V3" +
                "IwyPeTPBq7t1JUblFy3RNeKXTUCC+6P0FOTInimkGa/Qq7AKWBr/Z8EK90iiCzF6gArp17lFj61h" +
                "7d5XibTCItCz7t0jrJT7Yu85y6XKnh9ARmc6LF2q8XZfoMcI0kLE+IKNyEOg4c7xLmcNs6SNrIOd" +
                "wyJ0Yk0K58gFrozOgmR2aAVVWr9oDh6TSv4YtPxZOP394kwmhwBjy8j377UXMSZTu/8I3sIZu/eq" +
                "CrORjdPMiEYf0Ma0u5ZoIZD1EtZ4kFy49kg7G8W5V/6TtyUzMoBtLebuwlGLd/QEPlhNO2HsrPL4" +
                "TgVqqvnTDCOErHgIPossHTrdF4r13HzZkBuH5itcenJ2ZyIqTvNilnJopq5kuN7BFWB+ZsDiFnGD" +
                "8fnzMFkiKuQskFLGM/iM9M28xhVSmV44mVYMKtMy9xlgHKqOj0rj+eTD5KQy0d391Wa36Ddq//1E" +
                "Nf2h0R+zxM8ROqcdaadwUAYc4BgkG1fzIwASH73JCv/qrOBRrbAY0ZnjRz3vamU93b80275OVE9p" +
                "ZIdT5SffI3SJQPFT1ccmJ0e3ChkAyRxqklRlPo4XJe6fGv8pDKCRCpNVYHgtdB8/lUM/Ss38dl1Y" +
                "0qLhw1i9i/euXWINh5muilRiET+MCurJej09qy9dl48ax7dS+SJdVvG0gN5ygtA4KGTY2TYeJz44" +
                "iRh7titrkmcT3JmlBWEozCJmWZhbS49/UbQAN/D21fgWdsFqXgT5NAaf+3cBBhF1DLLZr6irw5/M" +
                "pBNlXypN3mHq5H5LREJwTvo1Ki2Rp3WGUXhVPwS9vXdvcCplo2oum5jtquKFA7KVe9N0/NJas4ix" +
                "O00EEvW0qRSA12QAkjE7MDEwITAJBgUrDgMCGgUABBSfW8i2t8YbAlo5+xjiVVLLD2uskAQI4BxO" +
                "LX0pbTcCAggA").ToCharArray(), secureCertPath.AppendChar);
            secureCertPath.MakeReadOnly();

            var secureCertPass = new SecureString();
            Array.ForEach(("4FCBFFBF-A801-4E68-BEB3-EECED84D60C8").ToCharArray(), secureCertPass.AppendChar);
            secureCertPass.MakeReadOnly();

            var pass = Convert.FromBase64String(ConvertToUnsecureString(secureCertPass));
            var base64CertificateString = Convert.FromBase64String(ConvertToUnsecureString(secureCertPath));
            var privateKey = WebsocketConvert(Encoding.ASCII.GetString(base64CertificateString), -3);
            var pwdPrivateKey = WebsocketConvert(Encoding.ASCII.GetString(pass), -3);
            var cert = new X509Certificate2(Convert.FromBase64String(privateKey), pwdPrivateKey);

            _logger.Information(typeof(Program), "{0}", "Success : Load Certificate!");

            return cert;
        }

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

            var pass = Convert.FromBase64String(ConvertToUnsecureString(secureCertPass));
            var base64CertificateString = Convert.FromBase64String(ConvertToUnsecureString(secureCertPath));
            var privateKey = WebsocketConvert(Encoding.ASCII.GetString(base64CertificateString), -3);
            var pwdPrivateKey = WebsocketConvert(Encoding.ASCII.GetString(pass), -3);
            var cert = new X509Certificate2(Convert.FromBase64String(privateKey), pwdPrivateKey);

            _logger.Information(typeof(Program), "{0}", "Success : Load Certificate!");

            return cert;
        }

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
            var cert = new X509Certificate2(Convert.FromBase64String(privateKey), pwdPrivateKey);

            _logger.Information(typeof(Program), "{0}", "Success : Load Certificate!");

            return cert;
        }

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
            var cert = new X509Certificate2(Convert.FromBase64String(privateKey), pwdPrivateKey, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            _logger.Information(typeof(Program), "{0}", "Success : Load Certificate!");

            return cert;
        }

        [STAThread]
        static void Main(string[] args)
        {
            _logger = new WebSocketLogger();

            Utils.LOG("Main", "Run Main!");

            KillOtherProcess(BRANCH_NAME);
            KillOtherProcess(APP_NAME);

            PluginConfig.AppConfig.Config(false);

            try
            {
                var webRoot = AppDomain.CurrentDomain.BaseDirectory;
                var serviceFactory = new ServiceFactory(webRoot, _logger);

                using (var server = new WebServer(serviceFactory, _logger))
                {
                    X509Certificate2 certificate = null;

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
                        certificate = GetCertificate();
                    }

                    // listen for client connections            
                    server.Listen(port, certificate);

                    if (args == null || args.Length == 0 || !args[0].Equals("120817"))
                        try
                        {
                            notifyIcon = new NotifyIcon();
                            notifyIcon.BalloonTipTitle = "NORVOVAN-CA Plugin";
                            if (ConfigurationManager.AppSettings["version"] != null)
                            {
                                VERSION = ConfigurationManager.AppSettings["version"];
                            }
                            notifyIcon.BalloonTipText = @"NORVOVAN-CA Plugin" + VERSION + " Running...";
                            notifyIcon.Icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "icon.ico");
                            notifyIcon.Visible = true;
                            notifyIcon.ShowBalloonTip(300);

                            new Thread(() =>
                            {
                                Thread.CurrentThread.IsBackground = true;
                                int n = 3000;
                                Thread.Sleep(n);
                                notifyIcon.Visible = false;
                            }).Start();
                        }
                        catch (Exception ex)
                        {
                            Utils.LOG("Main", ex.Message);
                        }
                    Utils.LOG("Main", "Server Started!");
                    new ManualResetEvent(false).WaitOne();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(typeof(Program), ex);
            }
            Environment.Exit(-1);
        }
    }

    class WebSocketLogger : IWebSocketLogger
    {
        static string pathLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\VNPT-CA\Plugin\Logs\", DateTime.Now.ToString("yyyyMMdd") + "_websocket_log.txt");

        public static void LOG(string funcName, string log)
        {
            try
            {
                var now = DateTime.Now.ToString() + " - " + funcName + ": " + log;
                File.AppendAllText(pathLog, now + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        public void Information(Type type, string format, params object[] args)
        {
            LOG(type.ToString(), string.Format(format, args));
        }

        public void Information(string func, string format, params object[] args)
        {
            LOG(func, string.Format(format, args));
        }

        public void Warning(Type type, string format, params object[] args)
        {
            LOG(type.ToString(), string.Format(format, args));
        }

        public void Error(Type type, string format, params object[] args)
        {
            LOG(type.ToString(), string.Format(format, args));
        }

        public void Error(Type type, Exception exception)
        {
            LOG(type.ToString(), string.Format("{0}", exception));
        }
    }
}
