/*
 * Holds one share-code entry and turns its time, name and remark into compact JSON.
 */
using System;

using Newtonsoft.Json.Linq;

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
        public bool IsGroup { get; set; }
        public bool IsEdit { get; set; }

        /// <summary>
        /// Rebuilt on each read; the index, code, group and flags are left out of the JSON.
        /// </summary>
        public string Value
        {
            get
            {
                var root = new JObject();
                root.Add("lastDatetime", this.LastDatetime);
                root.Add("name", this.Name);
                root.Add("remark", this.Remark);
                return root.ToString(Newtonsoft.Json.Formatting.None);
            }
        }
    }
}
