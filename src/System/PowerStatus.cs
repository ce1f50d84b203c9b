/*
 * Holds power and battery status values. A new instance reports unknown line power and no system
 * battery, with the battery figures left at zero until set.
 */
namespace System
{
	/// <summary>
	/// 系统能量信息接口
	/// </summary>
	public class PowerStatus
	{
		public PowerStatus()
		{
			this.PowerLineStatus = PowerLineStatus.Unknown;
			this.BatteryChargeStatus = BatteryChargeStatus.NoSystemBattery;
		}

		public PowerLineStatus PowerLineStatus { get; set; }

		public BatteryChargeStatus BatteryChargeStatus { get; set; }

		public int BatteryFullLifetime { get; set; }

		public float BatteryLifePercent { get; set; }

		public int BatteryLifeRemaining { get; set; }
	}
}
