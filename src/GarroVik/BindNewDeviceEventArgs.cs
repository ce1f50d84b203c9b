/*
 * Wraps the newly bound device passed in when the object is built; Device can still be set
 * afterwards.
 */
namespace GarroVik {
    /// <summary>
    /// 绑定新设备
    /// </summary>
    public class BindNewDeviceEventArgs {
        public BindNewDeviceEventArgs(AirDevice device) {
            Device = device;
        }
        public AirDevice Device { get; set; }
    }
}
