/*
 * Shared helpers for the tests. Call wraps an id and its arguments as a page's JSON request with
 * the callback "cb" and hands it to CamsHandle.Handle. Result checks and strips that callback,
 * then parses the JSON. OpenGate sets the licence fields so that licensed ids are handled, and Run
 * starts an external tool and fails the test if the tool exits with a non-zero code. The assembly
 * attribute turns off parallel tests, because the tests share CamsHandle's static fields,
 * environment variables and the certificate store.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraleTro.Tests
{
    static class Helpers
    {
        /// <summary>
        /// A request as a page sends it, through CamsHandle.Handle, with the callback "cb".
        /// </summary>
        public static string Call(int funcId, params string[] args)
        {
            return CamsHandle.Handle(new JObject { ["FUNC_ID"] = funcId, ["ARGS"] = new JArray(args), ["CALLBACK"] = "cb" }.ToString());
        }

        /// <summary>
        /// The JSON result of a reply, checked to end with "&amp;cb".
        /// </summary>
        public static JObject Result(string reply)
        {
            Assert.EndsWith("&cb", reply);
            // Drops the three characters of "&cb"; for example "{\"code\":1}&cb" becomes
            // "{\"code\":1}".
            return JObject.Parse(reply.Substring(0, reply.Length - 3));
        }

        public static void OpenGate()
        {
            CamsHandle.IsLicenseChecked = true;
            // Sets both static fields that the other tests rely on, because those fields persist
            // between tests.
            CamsHandle.domain = "&";
        }

        public static void Run(string fileName, string arguments, string directory = null)
        {
            // A null directory becomes "", so the tool runs in the current directory.
            var start = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = directory ?? "" };
            using (var process = Process.Start(start))
            {
                // Standard output and error are joined so that the assertion message shows
                // everything the tool printed.
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, fileName + " " + arguments + ": " + output);
            }
        }
    }
}
