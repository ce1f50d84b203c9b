/*
 * Holds one user-action record as strings, which TDConnector copies field by field into JSON. Most
 * fields default to "0", value defaults to an empty string, and version has no setter and is
 * filled lazily from the software version on first read.
 */
namespace GarroVik
{
	/// <summary>
	/// 消息中心操作实体类
	/// </summary>
	public class AirOperateActionInfo
	{

		private string _value = "";
		private string _fromtype = "0";
		private string _deviceid = "0";
		private string _sourceModel = "0";
		private string _model = "0";
		private string _dataType = "0";
		private string _operateTime = "0";
		private string _phoneNumber = "0";
		private string _serialnumber = "0";
		private string _modelIndex = "0";
		private string _searchKey = "0";
		private string _businessId = "0";
		/// <summary>
		/// Keeps "0" when the socket reports Invalid, because getOperateActionInfo overwrites it
		/// only for a valid connection; with no user it becomes null.
		/// </summary>
		private string _userId = "0";
		private string _version;
		private string _succeed = "0";
		private string _errormessage = "0";
		/// <summary>
		/// Like userId, stays "0" unless the socket is valid when the record is built.
		/// </summary>
		private string _pcDeviceId = "0";

        /// <summary>
        /// TDConnector replaces an empty value with "-1", and for file-transfer actions with the
        /// device's transfer origin, before assigning it here.
        /// </summary>
        public string value
        {
            get { return _value; }
            set { _value = value; }
        }

		/// <summary>从哪儿操作的，0表示PC端，1表示Web端</summary>
		public string fromtype
		{
			get { return _fromtype; }
			set { _fromtype = value; }
		}

		/// <summary>
		/// 设备ID
		/// </summary>
		public string deviceid
		{
			get { return _deviceid; }
			set { _deviceid = value; }
		}

		/// <summary>
		/// 操作的那个模块
		/// </summary>
		public string sourceModel
		{
			get { return _sourceModel; }
			set { _sourceModel = value; }
		}

		/// <summary>
		/// 其他功能模块
		/// </summary>
		public string model
		{
			get { return _model; }
			set { _model = value; }
		}

		/// <summary>
		/// 操作点
		/// </summary>
		public string dataType
		{
			get { return _dataType; }
			set { _dataType = value; }
		}

		/// <summary>
		/// 操作的时间
		/// </summary>
		public string operateTime
		{
			get { return _operateTime; }
			set { _operateTime = value; }
		}

		/// <summary>
		/// 操作手机号码
		/// </summary>
		public string PhoneNumber
		{
			get { return _phoneNumber; }
			set { _phoneNumber = value; }
		}

		public string SerialNumber
		{
			get { return _serialnumber; }
			set { _serialnumber = value; }
		}

		/// <summary>
		/// 模块索引
		/// </summary>
		public string modelIndex
		{
			get { return _modelIndex; }
			set { _modelIndex = value; }
		}

		/// <summary>
		/// 检索词
		/// </summary>
		public string searchKey
		{
			get { return _searchKey; }
			set { _searchKey = value; }
		}

		public string businessId
		{
			get { return _businessId; }
			set { _businessId = value; }
		}

		/// <summary>
		/// 分析用户Id
		/// </summary>
		public string userId
		{
			get { return _userId; }
			set { _userId = value; }
		}

		/// <summary>
		/// 应用的版本号
		/// </summary>
		public string version
		{
			get
			{
				// A non-empty version is returned as stored; otherwise the lookup runs and its
				// result is cached, so the lookup repeats only while it keeps giving an empty
				// value.
				if (!_version.IsEmpty())
					return _version;
				else
					_version = Common.GetSoftVersion(true);
				return _version;
			}
		}

		/// <summary>
		/// 操作是否成功
		/// </summary>
		public string succeed
		{
			// Holds the integer text of a FunctionSucceed value, e.g. "0" for whichever member has
			// value 0.
			get { return _succeed; }
			set { _succeed = value; }
		}

		/// <summary>
		/// 失败原因
		/// </summary>
		public string errormessage
		{
			// Set to "-1" by TDConnector when no error text is given.
			get { return _errormessage; }
			set { _errormessage = value; }
		}

		/// <summary>
		/// 当前PC连接ID
		/// </summary>
		public string pcDeviceId
		{
			get { return _pcDeviceId; }
			set { _pcDeviceId = value; }
		}
	}
}
