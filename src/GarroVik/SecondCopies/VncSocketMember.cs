/*
 * Tracks a WebSocket endpoint for one feature mode. Setting the URL splits it into an IP and a
 * port, and switching to another mode clears everything.
 */
using System;

namespace GarroVik
{
    public class VncSocketMember
    {
        AirFeatureTypeEnum _mode = AirFeatureTypeEnum.AirMirror;

        public string IP { get { return _ip; } }

        private int _port;

        public int Port { get { return _port; } }

        private string _ip = "";

        private string _url = "";

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                if (_url.IsNotEmpty())
                {
                    var components = _url.TrimStart("wss://")
                                         .TrimStart("ws://")
                                         .Split(':');
                    if (components != null && components.Length == 2)
                    {
                        _ip = components[0];
                        _port = components[1].ToInt32();
                    }
                }
            }
        }

        public bool IsEmpty()
        {
            return Url.IsEmpty();
        }

        /// <summary>
        /// Setting Url to "" alone would not reset IP and port, because the setter only updates
        /// them for non-empty text. That is why they are cleared explicitly.
        /// </summary>
        public void SetEmpty()
        {
            Url = "";
            _ip = "";
            _port = 0;
        }

        /// <summary>
        /// The same mode keeps the current endpoint; a different mode empties it before switching.
        /// </summary>
        public void Init(AirFeatureTypeEnum mode)
        {
            if (_mode != mode)
            {
                SetEmpty();
                _mode = mode;
            }
        }
    }
}
