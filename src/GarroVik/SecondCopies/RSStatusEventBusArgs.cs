/*
 * Carries a device ID, an AirMirrorStatusEnum status and a source string as settable properties.
 */
using System;

namespace GarroVik
{
  public class RSStatusEventBusArgs
  {
    public String DeviceID { get; set; }

    public AirMirrorStatusEnum Status { get; set; }

    public String From { get; set; }

    public RSStatusEventBusArgs()
    {
    }
  }
}
