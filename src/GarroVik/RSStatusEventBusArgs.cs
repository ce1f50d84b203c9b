/*
 * Carries a device ID, its mirror status and a source string, all settable.
 */
namespace GarroVik {
    public class RSStatusEventBusArgs {
        public RSStatusEventBusArgs() {
        }
        public string DeviceID { get; set; }
        public AirMirrorStatusEnum Status { get; set; }
        public string From { get; set; }
    }
}
