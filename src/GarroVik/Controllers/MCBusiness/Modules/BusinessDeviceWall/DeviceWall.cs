/*
 * An empty class carrying the DeviceWall registration name, with no state or behavior.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using System.Timers;

namespace GarroVik.Controllers.MCBusiness.Modules.BusinessDeviceWall
{
	[Register ("DeviceWall")]
	public class DeviceWall
	{
		public DeviceWall ()
		{
		}
	}
}
