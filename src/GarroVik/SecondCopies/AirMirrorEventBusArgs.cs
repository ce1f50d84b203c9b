/*
 * Carries one event-bus message: the device involved, an event-type string such as "isrunning",
 * and a running flag.
 */
namespace GarroVik
{
    public class AirMirrorEventBusArgs
    {
        public AirDevice Device { get; set; }
        //current event type
        public string EventType { get; set; }
        //current airmirror is running flag
        public bool IsRunning { get; set; }

        public AirMirrorEventBusArgs(AirDevice device, string eventType, bool isRunning)
        {
            Device = device;
            EventType = eventType;
            IsRunning = isRunning;
        }
        /// <summary>
        /// Leaves IsRunning at its default, false.
        /// </summary>
        public AirMirrorEventBusArgs(AirDevice device, string eventType)
        {
            Device = device;
            EventType = eventType;
        }
    }
}
