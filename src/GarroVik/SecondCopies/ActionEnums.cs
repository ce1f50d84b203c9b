namespace GarroVik
{
	/// <summary>
	/// ARFunction按键
	/// </summary>
	public enum ARFunctionKey : ushort
	{
		/// <summary>
		/// The explicit values and the ushort backing type must stay fixed if these keys are
		/// exchanged as numbers.
		/// </summary>
		Clear = 1,
		Undo = 2,
		Flashlight = 3,
		FeaturePoint = 4
	}

	/// <summary>
	/// action数据采集类型
	/// </summary>
	public enum ActionDataType
	{
		/// <summary>
		/// action的视图
		/// </summary>
		View = 1,
		/// <summary>
		/// 按钮事件
		/// </summary>
		Click = 2,

		/// <summary>
		/// 下载事件
		/// </summary>
		Download = 3,

		/// <summary>
		/// 搜索
		/// </summary>
		Search = 4,

		/// <summary>
		/// 安装
		/// </summary>
		Install = 5

	}

	/// <summary>
	/// The explicit numbers start at 1, so a default value of 0 matches no member.
	/// </summary>
	public enum AirAccountType
	{
		/// <summary>
		/// 会员
		/// </summary>
		Premium = 1,
		/// <summary>
		/// 免费
		/// </summary>
		Free = 2,

		Unlock = 3,

		GarroVikTeam = 4,

		NotAccountLogin = 5
	}
}
