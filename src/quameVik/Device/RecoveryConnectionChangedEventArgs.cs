using System;

namespace quameVik.Device
{
    /// <summary>
    /// Recovery device connection changed event arguments.
    /// </summary>
    public class RecoveryConnectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The action.
        /// </summary>
        DeviceAction action_;

        /// <summary>
        /// The device.
        /// </summary>
        iPhoneRecoveryDevice device_;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:quameVik.Device.RecoveryConnectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="device">Device.</param>
        /// <param name="action">Action.</param>
        internal RecoveryConnectionChangedEventArgs(iPhoneRecoveryDevice device, DeviceAction action)
        {
            // Stored as given with no null check; both properties are read-only, so the pair is
            // fixed for the life of the object.
            device_ = device;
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
                // The same action type is used for normal, recovery and firmware-update
                // connections, so a handler can branch on it alike.
                return action_;
            }
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>The device.</value>
        public iPhoneRecoveryDevice Device
        {
            get
            {
                return device_;
            }
        }
    }
}
