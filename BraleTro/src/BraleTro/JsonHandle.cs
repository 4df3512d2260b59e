/*
 * JSON helpers over Newtonsoft.Json that log failures instead of throwing. The serializers return
 * "" on error, and the deserializer returns default(T). When a deserialization error message
 * mentions a sync-over-async I/O deadlock, the text is written to a temporary file, read back
 * through a streaming JsonSerializer, and the file is deleted afterwards. DeserializeIEnumerableOf
 * streams objects from a file lazily.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using BraleTro;

namespace BraleTro
{
    public class JsonHandle
    {
        /// <summary>
        /// Compact output with null-valued members left out, e.g. {"a":1} rather than
        /// {"a":1,"b":null}.
        /// </summary>
        public static string ConvertObjectToJsonStringIgnoreNull(object obj)
        {
            string text = "";
            try
            {
                text = JsonConvert.SerializeObject(obj, Formatting.None,
                        new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        });
            }
            catch (Exception e)
            {
                Utils.LOG("ConvertObjectToJsonStringIgnoreNull", e.Message);
            }
            return text;
        }
        /// <summary>
        /// Default settings, so null members are written out as null.
        /// </summary>
        public static string ConvertObjectToJsonString(object obj)
        {
            string text = "";
            try
            {
                text = JsonConvert.SerializeObject(obj);
            }
            catch (Exception e)
            {
                Utils.LOG("ConvertObjectToJsonStringIgnoreNull", e.Message);
            }

            return text;
        }
        /// <summary>
        /// For reference types a failure returns null. CamsHandle relies on this null to reject
        /// unparseable requests.
        /// </summary>
        public static T ConvertStringToObject<T>(string text)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<T>(text);
                GC.Collect();
                return obj;
            }
            catch (Exception e)
            {
                Utils.LOG("ConvertStringToObject", e.Message);
                // The fallback is chosen by matching text in the exception message. Any other
                // error falls through to default(T).
                if (e.Message.Contains("Possible I/O deadlock due to sync over async"))
                {
                    string tmpFile = null;
                    try
                    {
                        // A GUID file name keeps concurrent calls from sharing a temporary file.
                        tmpFile = Path.GetTempPath() + Guid.NewGuid().ToString() + ".txt";
                        File.WriteAllText(tmpFile, text);
                        T obj;
                        using (FileStream fileStream = new FileStream(tmpFile, FileMode.Open, FileAccess.Read))
                        {
                            using (StreamReader streamReader = new StreamReader(fileStream))
                            {
                                using (JsonReader jsonReader = new JsonTextReader(streamReader))
                                {
                                    var serializer = new JsonSerializer()
                                    {
                                        NullValueHandling = NullValueHandling.Ignore
                                    };
                                    obj = (T)serializer.Deserialize(jsonReader, typeof(T));
                                }
                            }
                        }
                        if (File.Exists(tmpFile))
                        {
                            File.Delete(tmpFile);
                        }
                        GC.Collect();
                        return obj;
                    }
                    catch (Exception ex)
                    {
                        Utils.LOG("ConvertStringToObject", ex.Message);
                    }
                    // Removes the temporary file when the fallback itself threw after writing it.
                    if (File.Exists(tmpFile))
                    {
                        File.Delete(tmpFile);
                    }
                }
            }
            GC.Collect();

            return default(T);
        }
 

        /// <summary>
        /// Enumeration is lazy: the file is opened on the first MoveNext and closed when
        /// enumeration ends or is disposed. For [{..},{..}] it yields two items.
        /// </summary>
        public static IEnumerable<T> DeserializeIEnumerableOf<T>(string filePath) where T : class
        {
            using (var file = new StreamReader(filePath))
            using (var reader = new JsonTextReader(file))
            {
                var serializer = JsonSerializer.Create();
                while (reader.Read())
                {
                    // Deserialize consumes a whole object, including any nested objects, so only
                    // objects that start outside an earlier one are yielded.
                    if (reader.TokenType != JsonToken.StartObject)
                    {
                        continue;
                    }
                    yield return serializer.Deserialize<T>(reader);
                }
            }
        }
    }
}
