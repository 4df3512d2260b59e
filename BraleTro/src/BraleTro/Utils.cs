/*
 * Shared helpers. LOG appends timestamped lines to a daily file under the user's roaming
 * application-data folder. CreateJsonResult builds the JSON reply envelope from a Response, and
 * JArrayToArray flattens a JArray into strings. LOG and CreateJsonResult both catch their own
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraleTro
{
    public class Utils
    {
        private static string pathLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\eSign";
        /// <summary>
        /// The file name (yyyy_MM_dd.txt) is fixed when the class is first initialized, so a
        /// long-running process keeps writing to that first day's file.
        /// </summary>
        private static string pathLogFile = Path.Combine(pathLogFolder, DateTime.Now.ToString("yyyy_MM_dd") + ".txt");

        public static void LOG(string funcName, string log)
        {

            try
            {
                if (!Directory.Exists(pathLogFolder))
                {
                    Directory.CreateDirectory(pathLogFolder);
                }
                // Line format: local timestamp, then "[funcName]: ", then the message.
                string text = System.DateTime.Now.ToString() + "[" + funcName + "]: " + log;
                File.AppendAllText(pathLogFile, text + Environment.NewLine);
            }
            catch { }

        }
        /// <summary>
        /// Example: CreateJsonResult(-1, "Invalid data") gives {"code":-1,"desc":"Invalid data"},
        /// because null data, type and serial are omitted. On a serialization error it logs and
        /// returns null.
        /// </summary>
        public static string CreateJsonResult(int code, string desc = null, string data = null, string type = null, string serial = null)
        {
            var result = new Response(code, desc, data, type, serial);
            try
            {

                return JsonConvert.SerializeObject(result,
                            Formatting.None,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
            }
            catch (Exception e)
            {
                Utils.LOG("CreateJsonResult", e.Message);
            }
            return null;
        }

        public static List<string> JArrayToArray(JArray jArr)
        {
            List<string> args = new List<string>();
            foreach (JToken arg in jArr.Children())
            {
                // The explicit cast turns numbers and booleans into their text and a JSON null
                // into null. A nested array or object throws.
                string text = (string)arg;
                args.Add(text);
            }
            return args;
        }
    }
}
