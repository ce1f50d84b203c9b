/*
 * Carries one of several window notification payloads, with one constructor for each combination:
 * a tag, a device, an activation or direction flag, or a wrapped AirEventArgs. Properties a
 * constructor leaves unset keep their default values.
 */
using System;
using AppKit;

namespace GarroVik
{
	public class ICWindowEventArgs : EventArgs
	{
		public int Tag { get; set; }
		public AirDevice Device { get; set; }
		public bool IsActivated { get; set; }
		public bool Downward { get; set; }
		public bool IsFirstLoad { get; set; }
		/// <summary>
		/// 通知通知中心窗口 reload 设备列表
		/// </summary>
		public bool Reload { get; set; }

		public AirEventArgs AirEventArgs { get; set; }
		public int DeviceCount { get; set; }

		public ICWindowEventArgs()
		{

		}

		public ICWindowEventArgs(AirEventArgs e)
		{
			this.AirEventArgs = e;
			// Reads e.DeviceCount immediately, so e must not be null.
			DeviceCount = e.DeviceCount;
		}

		public ICWindowEventArgs(bool downward)
		{
			Downward = downward;
		}

		public ICWindowEventArgs(int tag, bool isActivated)
		{
			Tag = tag;
			IsActivated = isActivated;
		}

		public ICWindowEventArgs(int tag)
		{
			Tag = tag;
		}

		public ICWindowEventArgs(int tag, AirDevice device)
		{
			Tag = tag;
			Device = device;
		}
		/// <summary>
		/// A shared instance whose public setters let any user change it.
		/// </summary>
		public static readonly ICWindowEventArgs Empty = new ICWindowEventArgs();
	}
}
