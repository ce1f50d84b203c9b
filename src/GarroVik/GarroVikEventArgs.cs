using System;
using AppKit;
using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// Device status event arguments. Each constructor fills only some members: either Status, or
    /// PropertyName with an optional Value. The rest keep their defaults.
    /// </summary>
    public class AirDeviceStatusArgs : EventArgs
    {
        public string PropertyName { get; set; }

        public AirMsgType MsgType { get; set; }
        public Int32 Value { get; set; }
        public AirDevice Device { get; set; }

        public AirDeviceStatus Status { get; set; }

        public AirDeviceStatusArgs(AirDevice dev, AirDeviceStatus status)
        {
            this.Device = dev;
            this.Status = status;
        }

        public AirDeviceStatusArgs(AirDevice dev, String propName)
        {
            this.Device = dev;
            this.PropertyName = propName;
        }

        /// <summary>
        /// This constructor chains to the property-name constructor, so Device and PropertyName are
        /// set before Value.
        /// </summary>
        public AirDeviceStatusArgs(AirDevice dev, String propName, Int32 value) : this(dev, propName)
        {
            this.Value = value;
        }
    }

#if false // second copy of AirEventArgs, built from src/GarroVik/AirStreamServerNode.cs (this file stays for AirImageArgs)
    /// <summary>
    /// General event arguments. Error and Msg default to an empty string rather than null, and
    /// ErrorCode defaults to 0.
    /// </summary>
    public class AirEventArgs : EventArgs
    {
        private int mErrorCode = 0;
        private AirDevice mDevice = null;
        private AirMsgType mType;
        private int mDeviceCount;
        private string mError = string.Empty;
        private object mMsg = string.Empty;
        public string CallFrom{ get; set;}
        public bool Cancel { set; get; }

        /// <summary>
        /// 返回的值编号
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; set; }

        /// <summary>
        /// Gets the empty.
        /// </summary>
        /// <value>The empty.</value>
        public static AirEventArgs Empty { get { return new AirEventArgs(); } }

        /// <summary>
        /// Inits the.
        /// </summary>
        public AirEventArgs()
        {
        }

        /// <summary>
        /// Inits the.
        /// </summary>
        /// <param name="callFrom">Call from.</param>
        public AirEventArgs(string callFrom)
        {
            CallFrom = callFrom;
        }

        /// <summary>
        /// This constructor sets only the error code and text. Type stays at the enum's default
        /// value.
        /// </summary>
        public AirEventArgs(Int32 errCode, String errMsg)
        {
            this.mErrorCode = errCode;
            this.mError = errMsg;
        }

        public AirEventArgs(AirMsgType t)
        {
            mType = t;
        }

        public AirEventArgs(AirMsgType t, object msg) : this(t)
        {
            mMsg = msg;
        }

        /// <summary>
        /// The constructors chain, each adding one field on top of the shorter form.
        /// </summary>
        public AirEventArgs(AirMsgType t, object msg, AirDevice dev) : this(t, msg)
        {
            mDevice = dev;
        }

        public AirEventArgs(AirMsgType t, object msg, AirDevice dev, string errMsg) : this(t, msg, dev)
        {
            mError = errMsg;
        }

        public int ErrorCode
        {
            get
            {
                return mErrorCode;
            }
            set
            {
                mErrorCode = value;
            }
        }

        public string Error
        {
            get
            {
                return mError;
            }
            set
            {
                mError = value;
            }
        }

        public object Msg
        {
            get
            {
                return mMsg;
            }
            set
            {
                mMsg = value;
            }
        }

        public AirDevice Device
        {
            get
            {
                return mDevice;
            }
            set
            {
                mDevice = value;
            }
        }

        public AirMsgType Type
        {
            get
            {
                return mType;
            }
            set
            {
                mType = value;
            }
        }

        public int DeviceCount
        {
            get
            {
                return mDeviceCount;
            }
            set
            {
                mDeviceCount = value;
            }
        }

    }
#endif

    /// <summary>
    /// Carries an app's apk ID together with its icon.
    /// </summary>
    public class AirImageArgs : EventArgs
    {
        /// <summary>
        /// apk的ID
        /// </summary>
        /// <value>The Bundle ID.</value>
        public string ApkID
        {
            get;
            set;
        }

        /// <summary>
        /// 图标
        /// </summary>
        /// <value>The icon.</value>
        public NSImage Icon
        {
            get;
            set;
        }

        public AirImageArgs(String apkid, NSImage icon)
        {
            this.ApkID = apkid;
            this.Icon = icon;
        }
    }

}
