/*
 * Event data for a device connection change: whether the device connected, whether the event is a
 * refresh, and which USBDevice it concerns. Each value stays at its default (false or null) until
 * it is set.
 */
using System;

namespace GarroVik
{
	/// <summary>
	/// Usb 设备连接事件参数
	/// </summary>
	public class USBDeviceConnectEventArgs : EventArgs
	{
		private bool connected;
	    private bool isRefresh;
		private USBDevice device;

		public bool Connected
		{
			get
			{
				return this.connected;
			}
			set
			{
				this.connected = value;
			}
		}

	    public bool IsRefresh
	    {
	        get
	        {
	            return this.isRefresh;
	        }
	        set
	        {
	            this.isRefresh = value;
	        }
	    }

        public USBDevice Device
		{
			get
			{
				return this.device;
			}
			set
			{
				this.device = value;
			}
		}
	}
}
