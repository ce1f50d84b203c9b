using System.Collections.Generic;

namespace GarroVik
{
    /// <summary>
    /// Builds the upload of collected actions, laid out as AirActionCollectProtobuf lays out the
    /// other copy's: this Mac's address, its IP and the list of collected entries, here the
    /// eventinfo entries of every stored record. Records that are not JSON are skipped; with no
    /// entry at all the result is null.
    /// </summary>
    public static class CDHelper
    {
        public static string GetCollectJson(List<string> actionJson, string ip)
        {
            JsonArray list = new JsonArray();
            foreach (string item in actionJson ?? new List<string>())
            {
                JsonArray events = JsonParser.ParseString(item).GetArray("eventinfo");
                if (events == null)
                {
                    continue;
                }
                foreach (IJsonType entry in events)
                {
                    list.Add(entry);
                }
            }
            if (list.Count == 0)
            {
                return null;
            }
            JsonObject root = new JsonObject
            {
                { "mac", Common.GetMacAddress() },
                { "ip", ip },
                { "list", list }
            };
            return JsonParser.SaveString(root);
        }
    }
}
