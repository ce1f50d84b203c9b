/*
 * Turns an AirDevice's mirror state into an orientation code from 0 to 3 through one extension
 * method. There are two paths. When the mirror uses a stream, the code comes from video_rotation
 * in degrees. Otherwise it comes from the mirror's CameraOrientation, with cases 0 and 2 swapped
 * for a front camera that is not switched.
 */
using System;
using System.Linq;
using quameVik.Android;
namespace GarroVik
{
    public static class AirExtensionsEx
    {
		/// <summary>
		/// Stream example: video_rotation 90 gives 3, 270 gives 1 and 180 gives 2. Any other value,
		/// including 0, leaves res at 0.
		/// </summary>
		public static int GetCameraOrientation(this AirDevice dev,int video_rotation)
		{
			int res = 0;

			if (dev.AirMirror.UseStream)
			{
                // The device type's enum name is lower-cased before the substring test, so casing
                // does not matter; a matching device always gets 0 whatever the rotation.
                if (!((MqttDeviceType)dev.DeviceType).ToString().ToLower().Contains("portransformer"))
                {
                    if (video_rotation == 90)
                    {
                        res = 3;
                    }
                    else if (video_rotation == 270)
                    {
                        res = 1;
                    }
                    else if (video_rotation == 180)
                    {
                        res = 2;
                    }
                }
            }else
			{
				// A CameraOrientation outside 0 to 3 falls to default and returns 0.
				switch (dev.AirMirror.CameraOrientation)
				{
                    case 0:
                            res = 3;
                            // Example: CameraOrientation 0 with IsRearCamera and IsSwitchCamera
                            // both false gives 1 instead of 3; case 2 mirrors this, giving 3
                            // instead of 1.
                            if (!dev.AirMirror.IsRearCamera && !dev.AirMirror.IsSwitchCamera)
                            res = 1;
						break;
					case 1:
						res = 0;
						break;
					case 2:
                            res = 1;
                            if (!dev.AirMirror.IsRearCamera && !dev.AirMirror.IsSwitchCamera)
                            res = 3;
						break;
					case 3:
						res = 2;
						break;
					default: break;
				}
			}
			return res;

		}        
    }
}
