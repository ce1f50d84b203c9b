using System.Collections.Generic;

namespace GarroVik
{
    /// <summary>
    /// One file adapter per device, made on first request and kept until Dispose.
    /// </summary>
    public class AirFileManager
    {
        private static readonly AirFileManager _shareInstance = new AirFileManager();

        private readonly Dictionary<string, AirFileAdapter> _items = new Dictionary<string, AirFileAdapter>();

        public static AirFileManager ShareInstance
        {
            get { return _shareInstance; }
        }

        /// <summary>
        /// The device's adapter; null without a device.
        /// </summary>
        public AirFileAdapter GetItem(AirDevice device)
        {
            if (device == null)
            {
                return null;
            }
            lock (_items)
            {
                AirFileAdapter adapter;
                if (!_items.TryGetValue(device.DeviceID ?? string.Empty, out adapter))
                {
                    adapter = new AirFileAdapter(device);
                    _items[device.DeviceID ?? string.Empty] = adapter;
                }
                return adapter;
            }
        }

        public void Dispose()
        {
            List<AirFileAdapter> adapters;
            lock (_items)
            {
                adapters = new List<AirFileAdapter>(_items.Values);
                _items.Clear();
            }
            foreach (AirFileAdapter adapter in adapters)
            {
                adapter.Dispose();
            }
        }
    }
}
