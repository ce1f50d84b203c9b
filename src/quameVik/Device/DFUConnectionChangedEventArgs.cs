using System;

namespace quameVik.Device
{
    /// <summary>
    /// DFU device connection changed event arguments.
    /// </summary>
    public class DFUConnectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The action.
        /// </summary>
        DeviceAction action_;

        /// <summary>
        /// The device.
        /// </summary>
        iPhoneDFUDevice device_;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:quameVik.Device.DFUConnectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="device">Device.</param>
        /// <param name="action">Action.</param>
        internal DFUConnectionChangedEventArgs(iPhoneDFUDevice device, DeviceAction action)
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
                // The action is returned unchanged from construction.
                return action_;
            }
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>The device.</value>
        public iPhoneDFUDevice Device
        {
            get
            {
                return device_;
            }
        }
    }
}
