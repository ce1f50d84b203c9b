/*
 * Plain data carriers passed with device and session events; none of them derives from EventArgs.
 * The device-related classes hold the affected AirDevice, while KnockoutEventArgs and
 * TerminateEventArgs carry nothing.
 */
namespace GarroVik
{
    public class UnbindDeviceEventArgs
    {
        public AirDevice Device { get; set; }
        public bool AllowsShowTip { get; set; }

        /// <summary>
        /// AllowsShowTip keeps its default of false with this constructor.
        /// </summary>
        public UnbindDeviceEventArgs(AirDevice device)
        {
            Device = device;
        }

        public UnbindDeviceEventArgs(AirDevice device, bool allowShowTip)
        {
            Device = device;
            AllowsShowTip = allowShowTip;
        }
    }

    public class DeviceBatteryEventArgs
    {
        public AirDevice Device { get; set; }

        public DeviceBatteryEventArgs(AirDevice device)
        {
            Device = device;
        }
    }

    public class BindNewDeviceEventArgs
    {
        public AirDevice Device { get; set; }
        public BindNewDeviceEventArgs(AirDevice device)
        {
            Device = device;
        }
    }

    public class KnockoutEventArgs
    {
        public KnockoutEventArgs()
        {
        }
    }

    public class TerminateEventArgs
    {
        public TerminateEventArgs()
        {
        }
    }
}
