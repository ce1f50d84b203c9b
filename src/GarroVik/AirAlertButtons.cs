/*
 * Defines three fixed native-integer codes, 1000, 1001 and 1002, as static read-only fields.
 */
using System;
namespace GarroVik
{
  public class AirAlertButtons
  {
    public AirAlertButtons()
    {
    }

    public static readonly nint Default = 1000;
    public static readonly nint Alternate = 1001;
    public static readonly nint Other = 1002;
  }
}
