/*
 * Result codes for a VDS request, and a result holder that starts as Unknow with an empty MqttKey.
 */
namespace GarroVik
{
	public enum VDSResultEnum : int
	{
		Success = 0,
		BeingUsed = 1,
		Error = 2, // 内部错误 （Java Native）
		Create = 3,
		Destory = 4,
		NoData = 6,
		Unknow = 99
	}

	public class ExecuteVDSResult
	{
		public VDSResultEnum Code { get; set; }

		public string MqttKey { get; set; }

		public ExecuteVDSResult()
		{
			Code = VDSResultEnum.Unknow;
			MqttKey = "";
		}
	}
}
