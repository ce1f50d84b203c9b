/*
 * Packs a list of JSON strings into one JSON text holding "mac" (from Common.GetMacAddress), "ip"
 * and a "list" array, and returns that text rather than binary protobuf. From each input it keeps
 * only the first element of that input's own "list" array. Inputs that are empty, unparsable or
 * lack the array are skipped, and parse failures are logged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    struct AirActionCollectProtobuf
    {
        public static string ConvertJsonToProtobuf(List<string> lstJson, string strIP)
        {
            // Null or empty input returns null; any other input returns JSON text, even when no
            // item contributes.
            if (lstJson == null || lstJson.Count == 0) {
                return null;
            }

            JObject rootObj = new JObject();
            rootObj.Add("mac", Common.GetMacAddress());
            rootObj.Add("ip", strIP);
            var jsonObj = rootObj;
            JArray jsonList = new JArray();
            foreach (var item in lstJson)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    try
                    {
                        // The cast throws when the top-level JSON is an array or a scalar; the
                        // catch below logs it and moves on to the next item.
                        JObject appObject = (JObject)JsonConvert.DeserializeObject(item);
                        if (appObject == null)
                            continue;
                        else
                        {
                            JArray appArray = (JArray)appObject["list"];
                            if (appArray == null)
                                continue;
                            else
                            {
                                // The element is added as a string, so an object ends up in the
                                // output as an escaped JSON string rather than a nested object. An
                                // empty array makes First null and throws, which the catch below
                                // handles.
                                string appString = appArray.First.ToString();
                                jsonList.Add(appString);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "ConvertJsonToProtobuf1");
                    }
                }
            }

            if (jsonList != null)
            {
                jsonObj.Add("list", jsonList);
            }

            return jsonObj.ToString();
        }
    }
}
