/*
 * Wraps the device whose battery message is being reported; Device can be reset later.
 */
namespace GarroVik {
    /// <summary>
    ///  设备电池消息通知
    /// </summary>
    public class DeviceBatteryEventArgs {
        public DeviceBatteryEventArgs(AirDevice device) {
            Device = device;
        }
        public AirDevice Device { get; set; }
    }
}
