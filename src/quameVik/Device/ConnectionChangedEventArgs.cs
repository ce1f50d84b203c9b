using System;

namespace quameVik.Device
{
    /// <summary>
    /// 设备变化参数.
    /// </summary>
    public class ConnectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// action_
        /// </summary>
        private DeviceAction action_;

        /// <summary>
        /// device_.
        /// </summary>
        private iPhoneDevice device_;

        /// <summary>
        /// notification_id
        /// </summary>
        private uint notification_id;

        /// <summary>
        /// ConnectionChangedEventArgs.
        /// </summary>
        /// <param name="device">Device.</param>
        /// <param name="notificationId">Notification identifier.</param>
        /// <param name="action">Action.</param>
        public ConnectionChangedEventArgs(iPhoneDevice device, uint notificationId, DeviceAction action)
        {
            // The three values are stored as given and never changed afterwards, since every
            // property here is read-only; a null device is kept as null.
            device_ = device;
            notification_id = notificationId;
            action_ = action;
        }

        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <value>The action.</value>
        public DeviceAction Action
        {
            get
            {
                return action_;
            }
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>The device.</value>
        public iPhoneDevice Device
        {
            get
            {
                return device_;
            }
        }

        /// <summary>
        /// Gets the notification identifier.
        /// </summary>
        /// <value>The notification identifier.</value>
        public uint NotificationID
        {
            get
            {
                return notification_id;
            }
        }
    }


    /// <summary>
    /// Connect fail event arguments.
    /// </summary>
    public class ConnectFailedEventArgs : EventArgs
    {
        /// <summary>
        /// is retry.
        /// </summary>
        private bool isRetry = false;
        /// <summary>
        /// The error code.
        /// </summary>
        private kAMDError errorCode;

        /// <summary>
        /// retry.
        /// </summary>
        /// <value><c>true</c> if retry; otherwise, <c>false</c>.</value>
        public bool Retry
        {
            get
            {
                return isRetry;
            }
            set
            {
                // The setter stores the assigned value, so a handler can request or decline
                // a retry.
                isRetry = value;
            }
        }
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public kAMDError ErrorCode
        {
            get
            {
                return errorCode;
            }
            set
            {
                // Like the retry flag, the error code can be replaced by a handler after
                // construction.
                errorCode = value;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="T:quameVik.Device.ConnectFailedEventArgs"/> class.
        /// </summary>
        /// <param name="errCode">Error code.</param>
        public ConnectFailedEventArgs(kAMDError errCode)
        {
            errorCode = errCode;
        }
    }
}
