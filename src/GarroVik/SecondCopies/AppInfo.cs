using System;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// Installed-app record sent as JSON; defaults keep every field non-null so ToString can
    /// serialise them.
    /// </summary>
    public class AppInfo
    {
        public AppInfo()
        {
            Name = "";
            // The Unix epoch, so an unset date serialises as 0 milliseconds.
            Date = DateTime.Parse("1970-01-01T00:00:00Z");
            Size = "0";
            Ver = "";
            IconMd5 = "";
        }
        private string _name;
        private DateTime _date;
        private String _size;
        private string _ver;
        private string _iconMd5;

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }
        public DateTime Date
        {
            get
            {
                return _date;
            }

            set
            {
                _date = value;
            }
        }
        public string Size
        {
            get
            {
                return _size;
            }

            set
            {
                _size = value;
            }
        }
        public string Ver
        {
            get
            {
                return _ver;
            }

            set
            {
                _ver = value;
            }
        }

        public string IconMd5
        {
            get
            {
                return _iconMd5;
            }

            set
            {
                _iconMd5 = value;
            }
        }

        /// <summary>
        /// Returns JSON, not a readable label, with lowercase keys and the date as Unix
        /// milliseconds.
        /// </summary>
        public override string ToString()
        {
            var message = new JObject();
            message.Add("name", JToken.FromObject(Name));
            message.Add("date", JToken.FromObject(Date.ToUnixMilliseconds()));
            message.Add("size", JToken.FromObject(Size));
            message.Add("ver", JToken.FromObject(Ver));
            message.Add("iconmd5", JToken.FromObject(IconMd5));
            return message.ToString();
        }

    }
}
