/*
 * Holds one row of the share-code list, either an entry or a group header marked by IsGroup. Value
 * packs LastDatetime, Name and Remark into single-line JSON under the keys datetime, name and
 * mark.
 */
using Newtonsoft.Json.Linq;
using System;

namespace GarroVik
{
    public class ShareCodeItem
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string ShareCode { get; set; }
        public string GroupBy { get; set; }
        public DateTime LastDatetime { get; set; }
        public bool IsGroup{ get; set; }
        public string Value
        {
            get
            {
                var jo = new JObject();
                jo.Add("datetime", LastDatetime);
                jo.Add("name", Name);
                jo.Add("mark", Remark);
                return jo.ToString(Newtonsoft.Json.Formatting.None);
            }
        }

    }
}
