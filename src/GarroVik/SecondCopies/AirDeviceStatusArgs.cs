/*
 * Describes a device change in one of two ways, chosen by the constructor: as a whole status
 * object, or as a named property with an optional integer value. The fields the chosen constructor
 * does not set keep their defaults.
 */
using System;
namespace GarroVik {
    public class AirDeviceStatusArgs : EventArgs {
        public AirDeviceStatusArgs(AirDevice dev, AirDeviceStatus status) {
            Device = dev;
            Status = status;
        }

        public AirDeviceStatusArgs(AirDevice dev, string propName) {
            Device = dev;
            PropertyName = propName;
        }
        public AirDeviceStatusArgs(AirDevice dev, string propName, int value)
            : this(dev, propName) {
            Value = value;
        }

        public string PropertyName {
            get;
            set;
        }

        /// <summary>
        /// No constructor sets MsgType; callers assign it separately.
        /// </summary>
        public AirMsgType MsgType {
            get;
            set;
        }

        public int Value {
            get;
            set;
        }
        public AirDevice Device { get; set; }
        public AirDeviceStatus Status { get; set; }
    }
}
