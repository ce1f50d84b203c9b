/*
 * Bit-style values 1, 2, 4, 8 and 128, plus Unknown at 255, so zero has no member.
 */
namespace System
{
    public enum BatteryChargeStatus
    {
        High = 1,
        Low = 2,
        Critical = 4,
        Charging = 8,
        NoSystemBattery = 128,
        Unknown = 255, // 0x000000FF
    }
}
