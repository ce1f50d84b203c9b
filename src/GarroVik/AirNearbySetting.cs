/*
 * Holds a nearby device's ID, name and IP address plus an IsAlways flag, all as plain settable
 * properties.
 */
using System;
using AppKit;
using Serilog;

namespace GarroVik
{
    public class AirNearbySetting
    {
        public String DeviceId { get; set; }
        public String DeviceName { get; set; }
        public String IPAddress { get; set; }
        public Boolean IsAlways { get; set; }
        public AirNearbySetting()
        {
        }
    }
}
