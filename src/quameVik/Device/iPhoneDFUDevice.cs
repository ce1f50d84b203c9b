/*
 * Wraps a native handle for a device in DFU mode, exposing its location, product, type and ECID
 * values through native calls. ProductType converts the raw hardware code to eight hex digits and
 * maps it through SummaryInfo, caching the name. For the device interface, the ECID serves as the
 * ID, the device is always reported as connected, and no application lists are available.
 */
using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    /// <summary>
    /// DFU模式的设备。
    /// </summary>
    public class iPhoneDFUDevice : IDevice,IUSB
    {
        IntPtr _device;
        String _productType;

        /// <summary>
        /// The handle is stored as given. Every property reads from it, so it has to stay valid
        /// while the object is in use.
        /// </summary>
        internal iPhoneDFUDevice(IntPtr device)
        {
            this._device = IntPtr.Zero;
            this._productType = string.Empty;
            _device = device;
        }

        #region IDFUDevice 成员

        public String LocationID
        {
            get
            {
                return NativeMethods.AMDFUModeDeviceGetLocationID(_device).ToString();
            }
        }

        public String ProductID
        {
            get
            {
                return NativeMethods.AMDFUModeDeviceGetProductID(_device).ToString();
            }
        }

        public String ProductType
        {
            get
            {
                // The name is cached only when it is non-empty. An empty mapping is looked up
                // again on the next read.
                if (_productType.Length > 0)
                {
                    return _productType;
                }
                // Example: a raw value of 0x1234 becomes "00001234" before the lookup.
                String strHardWare = NativeMethods.AMDFUModeDeviceGetProductType(_device).ToString("X").PadLeft(8, '0');
                if (!string.IsNullOrEmpty(strHardWare))
                {
                    _productType = SummaryInfo.GetDeviceType(strHardWare);
                }
                return _productType;
            }
        }

        public String TypeID
        {
            get
            {
                return NativeMethods.AMRecoveryModeDeviceGetTypeID(_device).ToString();
            }
        }

        public String ECID
        {
            get
            {
                // Hex without padding, so leading zeros are dropped.
                return NativeMethods.AMDFUModeDeviceGetECID(_device).ToString("X");
            }
        }

        public IntPtr DevicePtr
        {
            get
            {
                return _device;
            }
        }

        #endregion

        #region IDevice

        public string DeviceID => this.ECID;

        /// <summary>
        /// The setter ignores its value, so the name is always the fixed text.
        /// </summary>
        public string DeviceName { get => "Apple iPhone"; set { } }

        public DeviceType DeviceType => DeviceType.iOS;

        public bool IsConnected => true;

        public Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType)
        {
            // Callers receive null rather than an empty dictionary.
            return null;
        }

        public Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType, bool isRefresh)
        {
            return null;
        }

        #endregion
    }
}
