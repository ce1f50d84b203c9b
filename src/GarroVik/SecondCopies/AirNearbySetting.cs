namespace GarroVik
{
    /// <summary>
    /// Stored choice for one nearby device; IsAlways defaults to false and the strings to null
    /// until set.
    /// </summary>
    public class AirNearbySetting
    {
        private string _deviceId;
        private string _deviceName;
        private string _ipaddress;
        private bool _isAlways;

        public string DeviceId
        {
            get
            {
                return _deviceId;
            }

            set
            {
                _deviceId = value;
            }
        }
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }

            set
            {
                _deviceName = value;
            }
        }
        public string IPAddress
        {
            get
            {
                return _ipaddress;
            }

            set
            {
                _ipaddress = value;
            }
        }

        public bool IsAlways
        {
            get
            {
                return _isAlways;
            }

            set
            {
                _isAlways = value;
            }
        }
    }
}
