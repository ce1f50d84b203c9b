/*
 * Tracks network reachability on iOS through one shared instance that wraps a
 * SystemConfiguration.NetworkReachability watcher for any address. The private constructor records
 * the current IP address and time. Then, on the main thread, it creates the watcher, registers
 * UpdaeteAddressOfIp as its callback, schedules it and reads the first flags. Each callback
 * compares the IP address with the last one seen and raises IpAddressChanged on a change. It then
 * refreshes IsNetworkConnected and raises NetworkConnectChanged. Reading NetworkIsConnected also
 * re-reads the flags, at most once every 30 seconds.
 */
using Foundation;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace GarroVik
{
    public class SCNetworkReachability : NSObject
    {
#region unirang

        public event EventHandler NetworkConnectChanged;
        public event EventHandler IpAddressChanged;

        /// <summary>
        /// Creation is guarded by _syncLock, so concurrent first calls build only one instance.
        /// </summary>
        public static SCNetworkReachability Shares
        {
            get
            {
                lock (_syncLock)
                {
                    if (_instance == null)
                    {
                        _instance = new SCNetworkReachability();
                    }
                }
                
                return _instance;
            }
        }

        public static SCNetworkReachability ShareInstance => Shares;

        public void Start(EventHandler eventHandler)
        {
            // Assignment replaces any handler already attached instead of adding to it, and the
            // two setters below behave the same way.
            NetworkConnectChanged = eventHandler;
            
        }

        public void SetNetworkConnectChanged(EventHandler eventHandler)
        {
            NetworkConnectChanged = eventHandler;
        }

        public void SetIpAddressChaned(EventHandler eventHandler)
        {
            IpAddressChanged = eventHandler;
        }

#endregion

        #region C# Setterb

        private static readonly object _syncLock;

        private SCNetworkReachability()
        {
            // Stored so that the first callback raises IpAddressChanged only if the address
            // differs from this one.
            oldIp = Common.GetIPAddress();

            // Starting the clock here means GetFlags re-reads the flags only once 30 seconds have
            // passed since construction.
            oldChangedDate = DateTime.Now;
            InvokeOnMainThread( _CreateWork);
        }
        static SCNetworkReachability()
        {
             _syncLock = new object();
            _instance = null;
        }

        private void _CreateWork()
        {
            mReachability = new SystemConfiguration.NetworkReachability(System.Net.IPAddress.Any);
            mReachability.SetNotification(UpdaeteAddressOfIp);
            mReachability.Schedule();
            SystemConfiguration.NetworkReachabilityFlags flags;
            mReachability.TryGetFlags(out flags);
            _UpdateFlags(flags);

        }
        #endregion

        public void GetFlags()
        {
            
            // Within 30 seconds of the last refresh, the cached IsNetworkConnected stands
            // unchanged.
            if(DateTime.Now.Subtract(oldChangedDate).TotalSeconds > 30)
            {
                oldChangedDate = DateTime.Now;
                SystemConfiguration.NetworkReachabilityFlags flags;
                mReachability.GetFlags(out flags);
                _UpdateFlags(flags);
            }
        }

        public bool IsNetworkConnected { set; get; }

        public bool NetworkIsConnected
        {
            get
            {
                GetFlags();
                return IsNetworkConnected;
            }
            set
            {
                IsNetworkConnected = value;
            }
        }

        private void _UpdateFlags(SystemConfiguration.NetworkReachabilityFlags flags)
        {
            // Connected means reachable without first having to set up a connection. Any other
            // flag combination counts as offline.
            if(flags.HasFlag(SystemConfiguration.NetworkReachabilityFlags.Reachable) && !flags.HasFlag(SystemConfiguration.NetworkReachabilityFlags.ConnectionRequired))
            {

                IsNetworkConnected = true;
            }
            else
            {
                IsNetworkConnected = false;
                
            }
        }

        private void UpdaeteAddressOfIp(SystemConfiguration.NetworkReachabilityFlags flags)
        {
            var ipAddressStr = Common.GetIPAddress();
            // A null or empty address is ignored, so losing the address neither replaces oldIp nor
            // raises IpAddressChanged.
            if (!string.IsNullOrEmpty(ipAddressStr))
            {
                if (string.Compare(oldIp, ipAddressStr, true) != 0)
                {
                    oldIp = ipAddressStr;
                    if (IpAddressChanged != null)
                    {
                        IpAddressChanged(this, new EventArgs());
                    }
                }
            }
            
            _UpdateFlags(flags);
            if (NetworkConnectChanged != null)
            {
                NetworkConnectChanged(this, new EventArgs());
            }
        }
        

        private static SCNetworkReachability _instance;
        private SystemConfiguration.NetworkReachability mReachability;

        private string oldIp;

        private DateTime oldChangedDate;
    }
}
