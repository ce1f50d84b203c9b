namespace GarroVik
{
	public enum CameraResultEnum : int
	{
		Success = 0, // 打开摄像头成功
		BeingUsed = 1, // 打开摄像头失败 被其他应用所占用
		NotSupported = 2, // 打开摄像头失败 原生设备不支持
		PermissionDenied = 3, // 打开摄像头失败 权限被拒绝
		VersionNotSupport = 4, // 打开摄像头失败 版本不支持
		NotAccessible = 5, // 打开摄像头失败 打开摄像头权限在Android中手动开启抛出异常
		NoCamera = 6, // 打开摄像头及VDS失败 搜索不到摄像头
		CameraCaptureFailed = 7, // 打开摄像头失败
		HasRemoteAccess = 8, // 当前正被Remote Access使用
		RequestHasSent = 9,
		/// <summary>
		/// False is the only negative code.
		/// </summary>
		False= -1,
		Unknow = 99
	}

	/// <summary>
	/// 获取设备摄像头信息返回得结果
	/// </summary>
	public class ExecuteCameraResult
	{
		/// <summary>
		/// 相机是否可用
		/// </summary>
		public CameraResultEnum Code { get; set; }
		/// <summary>
		/// 摄像头数量
		/// </summary>
		public int CameraCount { get; set; }
		/// <summary>
		///Orientatation传 -404， 代表设备不支持摄像头功能
		/// </summary>
		public int Orientation { get; set; }
		/// <summary>
		/// 摄像头Id
		/// </summary>
		public int CameraId { get; set; }
		/// <summary>
		/// 是否支持摄像头
		/// </summary>
		public bool? IsSupport { get; set; }
		/// <summary>
		/// 是否有摄像头权限
		/// </summary>
		public bool? HasPermission { get; set; }

		/// <summary>
		/// 摄像头是否支持闪光
		/// </summary>
		public bool? SupportFlash { get; set; }
		/// <summary>
		/// 远程控制
		/// </summary>
		public bool? HasRemoteAccess { get; set; }

		/// <summary>
		/// mqttKey
		/// </summary>
		public string MqttKey { get; set; }
		public ExecuteCameraResult()
		{
			Code = CameraResultEnum.Unknow;
			CameraCount = 0;
			CameraId = 0;
			// -99 is the default before any reply; -404 means the device has no camera support.
			Orientation = -99;
			IsSupport = false;
			MqttKey = "";
		}
		/// <summary>
		/// This constructor sets only the code; MqttKey stays null and IsSupport unset, unlike the
		/// default constructor.
		/// </summary>
		public ExecuteCameraResult(CameraResultEnum defaultCode)
		{
			Code = defaultCode;
		}
	}
}
