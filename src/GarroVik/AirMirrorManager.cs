/*
 * Window subclass used only as a process-wide registry of AirMirrorViewController objects, one per
 * AirDevice. ShareInstance creates it lazily. GetItem looks up an entry, creating and storing it
 * when allowed, and Start uses it, so starting an unknown device registers it. Remove finds an
 * entry, can call its WhenClose(false) first, and drops it from the list. The lookup key depends
 * on the device: remote-support devices are matched by RunTimestamp, others by Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register("AirMirrorManager")]
    public class AirMirrorManager : NSWindow
    {
        private static AirMirrorManager _manager = null;
        private static Object _objLocker = new Object();
        /// <summary>
        /// Created only by the parameterless constructor, which is the one ShareInstance uses. The
        /// other constructors leave it null.
        /// </summary>
        private List<AirMirrorViewController> _lstAirMirror;
        private AirSocket _socket = AirSocket.ShareInstance;


        #region Ctor
        public AirMirrorManager()
        {
            _lstAirMirror = new List<AirMirrorViewController>();
            Initialize();
        }

        // Called when created from unmanaged code
        public AirMirrorManager(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AirMirrorManager(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        #endregion

        #region Initialize
        // Shared initialization code
        void Initialize()
        {

        }
        #endregion

        #region ShareInstance

        public static AirMirrorManager ShareInstance
        {
            get
            {
                // Double-checked: the outer test avoids taking the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if (_manager == null)
                {
                    lock (_objLocker)
                    {
                        if (_manager == null) _manager = new AirMirrorManager();

                    }
                }

                return _manager;
            }
        }

        #endregion

        #region GetItem
        public AirMirrorViewController GetItem(AirDevice dev, string windowTitle = "", bool createWhenNotExists = true)
        {
            AirMirrorViewController item = null;

            // Remote-support devices match on RunTimestamp, so a different AirDevice object with
            // the same timestamp finds the existing entry.
            if (dev.IsRemoteSupport)
            {
                item = _lstAirMirror.Find(aa => aa.Device.RunTimestamp == dev.RunTimestamp);
            }
            else
            {
                item = _lstAirMirror.Find(aa => aa.Device.Equals(dev));
            }


            // With createWhenNotExists false, an unknown device returns null. windowTitle matters
            // only when a new entry is created here.
            if (createWhenNotExists && item == null)
            {
                item = new AirMirrorViewController(dev, windowTitle);
                _lstAirMirror.Add(item);
            }

            return item;
        }
        #endregion

        #region Exists
        public bool Exists(AirDevice device)
        {
            // Matches by Equals alone, with no RunTimestamp branch, and skips null entries.
            return _lstAirMirror.Exists(aa => aa != null && aa.Device.Equals(device));
        }
        #endregion

        #region Items
        public List<AirMirrorViewController> Items
        {
            // Returns the live list, not a copy, so a caller's changes alter the registry.
            get { return _lstAirMirror; }
        }
        #endregion

        #region Start
        public void Start(AirDevice dev)
        {
            this.GetItem(dev).Start(AirFeatureTypeEnum.AirMirror);
        }
        #endregion

        #region Remove
        /// <summary>
        /// Finds the entry whose Device.Equals the id string. When close is true it calls
        /// WhenClose(false) before removing it. With no match the list is left as it is.
        /// </summary>
        public void Remove(string devId, bool close = true)
        {
            if (_lstAirMirror != null)
            {
                var item = _lstAirMirror.Find(aa => aa.Device.Equals(devId));
                if (item != null)
                {
                    if (close)
                    {
                        item.WhenClose(false);
                    }

                    _lstAirMirror.Remove(item);
                    item = null;
                }

            }
        }
        public void Remove(AirDevice device, bool close = true)
        {
            if (_lstAirMirror != null)
            {
                AirMirrorViewController item = null;

                // Same key choice as GetItem for remote-support devices. Other devices are
                // compared with Device.Equals on device.DeviceID rather than on the device itself.
                if (device.IsRemoteSupport)
                {
                    item = _lstAirMirror.Find(aa => aa.Device.RunTimestamp == device.RunTimestamp);
                }
                else
                {
                    item = _lstAirMirror.Find(aa => aa.Device.Equals(device.DeviceID));
                }

                if (item != null)
                {
                    if (close)
                    {
                        item.WhenClose(false);
                    }

                    _lstAirMirror.Remove(item);
                    item = null;
                }

            }
        }
        #endregion

        void ReleaseDesignerOutlets()
        {
        }
    }
}
