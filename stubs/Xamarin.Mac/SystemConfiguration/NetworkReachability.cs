// Stand-in for macOS (SystemConfiguration): NetworkReachability, answered from .NET's view of the
// network interfaces; a scheduled reachability calls its notification on its run loop when the
// machine's addresses change.
using System;
using System.Net;
using System.Net.NetworkInformation;
using CoreFoundation;
using Foundation;

namespace SystemConfiguration
{
    [Flags]
    public enum NetworkReachabilityFlags : uint
    {
        TransientConnection = 1 << 0,
        Reachable = 1 << 1,
        ConnectionRequired = 1 << 2,
        ConnectionOnTraffic = 1 << 3,
        InterventionRequired = 1 << 4,
        ConnectionOnDemand = 1 << 5,
        IsLocalAddress = 1 << 16,
        IsDirect = 1 << 17,
        IsWWAN = 1 << 18,
        ConnectionAutomatic = ConnectionOnTraffic,
    }

    public enum StatusCode
    {
        OK = 0,
        Failed = 1001,
    }

    public class NetworkReachability : NativeObject
    {
        public delegate void Notification(NetworkReachabilityFlags flags);

        readonly IPAddress address;
        Notification callback;
        RunLoopCore loop;

        public NetworkReachability(IPAddress ip) { address = ip ?? throw new ArgumentNullException(nameof(ip)); }

        public bool TryGetFlags(out NetworkReachabilityFlags flags)
        {
            flags = Flags();
            return true;
        }

        public StatusCode GetFlags(out NetworkReachabilityFlags flags)
        {
            flags = Flags();
            return StatusCode.OK;
        }

        NetworkReachabilityFlags Flags()
        {
            if (IPAddress.IsLoopback(address)) return NetworkReachabilityFlags.Reachable | NetworkReachabilityFlags.IsLocalAddress | NetworkReachabilityFlags.IsDirect;
            return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachabilityFlags.Reachable : 0;
        }

        public StatusCode SetNotification(Notification callback)
        {
            this.callback = callback;
            return StatusCode.OK;
        }

        /// <summary>Schedules on the calling thread's run loop.</summary>
        public bool Schedule() => Schedule(CFRunLoop.Current, CFRunLoop.ModeDefault);

        public bool Schedule(CFRunLoop runLoop, string mode)
        {
            if (loop == null) NetworkChange.NetworkAddressChanged += Changed;
            loop = runLoop.Core;
            return true;
        }

        void Changed(object sender, EventArgs e)
        {
            var l = loop;
            var c = callback;
            if (l != null && c != null) l.Post(() => c(Flags()));
        }

        protected override void Dispose(bool disposing)
        {
            NetworkChange.NetworkAddressChanged -= Changed;
            base.Dispose(disposing);
        }
    }
}
