using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// The sidebar's remote-support screen ("mc.sos"): a list of the account's remote-support
	/// devices and, below it, the RSHeadController page of the chosen one, from which a session
	/// (BusinessSOSMirrorController) is opened.
	/// </summary>
	[Register("RemoteSupportController")]
	public class RemoteSupportController : NSViewController, IBusinessItemView
	{
		const float _cntDevicesHeight = 36;
		List<AirDevice> _devices = new List<AirDevice>();
		NSPopUpButton _popDevices;
		RSHeadController _head;

		public RemoteSupportController(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public RemoteSupportController(NSCoder coder) : base(coder)
		{
		}

		public RemoteSupportController() : base("RemoteSupport", NSBundle.MainBundle)
		{
		}

		public new RemoteSupport View
		{
			get { return (RemoteSupport)base.View; }
		}

		/// <summary>
		/// Fills the device list again and shows the chosen device, the first when the chosen one
		/// is gone.
		/// </summary>
		void loadDevices()
		{
			var frame = View.Bounds;
			if (_popDevices == null)
			{
				_popDevices = new NSPopUpButton(new CGRect(16, frame.Height - _cntDevicesHeight + 6, 260, 24), false);
				_popDevices.AutoresizingMask = NSViewResizingMask.MinYMargin;
				_popDevices.Activated += (sender, e) => showDevice(selectedDevice);
				View.AddSubview(_popDevices);
			}
			var current = _head?.CurrentDevice;
			_devices = AirSocket.Shares.RSDevices?.ToList() ?? new List<AirDevice>();
			_popDevices.RemoveAllItems();
			foreach (var device in _devices)
			{
				_popDevices.Menu.AddItem(new NSMenuItem(device.Name ?? device.DeviceID));
			}
			var index = current == null ? -1 : _devices.FindIndex(d => d.Equals(current));
			if (_devices.Count > 0)
			{
				_popDevices.SelectItem(index < 0 ? 0 : index);
			}
			showDevice(selectedDevice);
		}

		AirDevice selectedDevice
		{
			get
			{
				var index = (int)_popDevices.IndexOfSelectedItem;
				return index >= 0 && index < _devices.Count ? _devices[index] : null;
			}
		}

		void showDevice(AirDevice device)
		{
			if (_head != null && device != null && device.Equals(_head.CurrentDevice))
			{
				return;
			}
			closeDevice();
			if (device == null)
			{
				return;
			}
			var frame = View.Bounds;
			_head = new RSHeadController(device);
			_head.View.Frame = new CGRect(0, 0, frame.Width, frame.Height - _cntDevicesHeight);
			_head.View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			View.AddSubview(_head.View);
			_head.Active(ICWindowEventArgs.Empty);
		}

		void closeDevice()
		{
			if (_head != null)
			{
				_head.View.RemoveFromSuperview();
				_head.Dispose();
				_head = null;
			}
		}

		public void Active(ICWindowEventArgs e)
		{
			loadDevices();
		}

		public void Deactivate(ICWindowEventArgs e)
		{
			_head?.Deactivate(e);
		}

		/// <summary>
		/// "reset_remotesupport" (the remote-support account changed) builds the page again.
		/// </summary>
		public void SendAction(string actionName, params object[] args)
		{
			if (actionName.Compare(AirKeys.ResetRemoteSupportKey))
			{
				closeDevice();
				loadDevices();
			}
		}

		public void BecomeResponder()
		{
			_head?.BecomeResponder();
		}
	}
}
