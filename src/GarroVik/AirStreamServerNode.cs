/*
 * Plain data carriers and event-argument types that pass state between parts of the program:
 * server-node settings, results of VDS and camera commands, a VNC endpoint parsed from a URL, and
 * the payloads of login, result, unbind and USB events. Most members are simple get/set properties
 * with no checks. The logic is in VncSocketMember, where setting Url also fills IP, Port and
 * UrlPerfix, and Init clears the endpoint when the mode changes. The constructors set the defaults
 * that readers see before any property is assigned.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GarroVik;

public class AirStreamServerNode
{
	private string _uri;

	private string[] _uris;

	private string _userName;

	private string _password;

	private string _client;

	private JObject _data;

	private AirFeatureTypeEnum _featureType;

	private bool _state;

	private int _ttl;

	public string Uri
	{
		get
		{
			return _uri;
		}
		set
		{
			_uri = value;
		}
	}

	public string[] Uris
	{
		get
		{
			return _uris;
		}
		set
		{
			_uris = value;
		}
	}

	public string UserName
	{
		get
		{
			return _userName;
		}
		set
		{
			_userName = value;
		}
	}

	public string Password
	{
		get
		{
			return _password;
		}
		set
		{
			_password = value;
		}
	}

	public string Client
	{
		get
		{
			return _client;
		}
		set
		{
			_client = value;
		}
	}

	public JObject Data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
		}
	}

	public AirFeatureTypeEnum Featuretype
	{
		get
		{
			return _featureType;
		}
		set
		{
			_featureType = value;
		}
	}

	public bool State
	{
		get
		{
			return _state;
		}
		set
		{
			_state = value;
		}
	}

	public int TTL
	{
		get
		{
			return _ttl;
		}
		set
		{
			_ttl = value;
		}
	}

	/// <summary>
	/// Only State and Featuretype are set here, so Uri, Uris, the credentials and Data stay null
	/// and TTL stays 0 until a caller assigns them.
	/// </summary>
	public AirStreamServerNode(bool state, AirFeatureTypeEnum featuretyp)
	{
		State = state;
		Featuretype = featuretyp;
	}
}
public class ExecuteVDSResult
{
	private VDSResultEnum _code;

	private string _mqttKey;

	private bool _isSafeMode;

	public VDSResultEnum Code
	{
		get
		{
			return _code;
		}
		set
		{
			_code = value;
		}
	}

	public string MqttKey
	{
		get
		{
			return _mqttKey;
		}
		set
		{
			_mqttKey = value;
		}
	}

	public bool IsSafeMode
	{
		get
		{
			return _isSafeMode;
		}
		set
		{
			_isSafeMode = value;
		}
	}

	/// <summary>
	/// Gives an unset result a known form: code Unknow, an empty MqttKey instead of null, and safe
	/// mode off.
	/// </summary>
	public ExecuteVDSResult()
	{
		Code = VDSResultEnum.Unknow;
		MqttKey = "";
		IsSafeMode = false;
	}

	/// <summary>
	/// Returns only the enum name of Code, so log lines built from this object leave out MqttKey
	/// and IsSafeMode.
	/// </summary>
	public override string ToString()
	{
		return Code.ToString();
	}
}
public class ExecuteCameraResult
{
	private CameraResultEnum _code;

	private int _cameraCount;

	private int _orientation;

	private int _cameraId;

	private bool? _isSupport;

	private bool? _hasPermission;

	private bool? _supportFlash;

	private bool? _hasRemoteAccess;

	private bool _cameraDisable;

	private string _mqttKey;

	/// <summary>
	/// The default constructor sets Orientation to -99, not 0, and sets IsSupport to false rather
	/// than leaving it null.
	/// </summary>
	public ExecuteCameraResult()
	{
		Code = CameraResultEnum.Unknow;
		CameraCount = 0;
		CameraId = 0;
		Orientation = -99;
		IsSupport = false;
		MqttKey = "";
	}

	/// <summary>
	/// Sets only Code, so the other fields keep type defaults: Orientation 0, IsSupport null and
	/// MqttKey null. This differs from the parameterless constructor.
	/// </summary>
	public ExecuteCameraResult(CameraResultEnum defaultCode)
	{
		Code = defaultCode;
	}

	public CameraResultEnum Code
	{
		get
		{
			return _code;
		}
		set
		{
			_code = value;
		}
	}

	public int CameraCount
	{
		get
		{
			return _cameraCount;
		}
		set
		{
			_cameraCount = value;
		}
	}

	public int Orientation
	{
		get
		{
			return _orientation;
		}
		set
		{
			_orientation = value;
		}
	}

	public int CameraId
	{
		get
		{
			return _cameraId;
		}
		set
		{
			_cameraId = value;
		}
	}

	public bool? IsSupport
	{
		get
		{
			return _isSupport;
		}
		set
		{
			_isSupport = value;
		}
	}

	public bool? HasPermission
	{
		get
		{
			return _hasPermission;
		}
		set
		{
			_hasPermission = value;
		}
	}

	public bool? SupportFlash
	{
		get
		{
			return _supportFlash;
		}
		set
		{
			_supportFlash = value;
		}
	}

	public bool? HasRemoteAccess
	{
		get
		{
			return _hasRemoteAccess;
		}
		set
		{
			_hasRemoteAccess = value;
		}
	}

	public bool CameraDisable
	{
		get
		{
			return _cameraDisable;
		}
		set
		{
			_cameraDisable = value;
		}
	}

	public string MqttKey
	{
		get
		{
			return _mqttKey;
		}
		set
		{
			_mqttKey = value;
		}
	}

	public override string ToString()
	{
		return Code.ToString();
	}
}
public class VncSocketMember
{
	private AirFeatureTypeEnum _mode;

	private string _ip;

	private int _port;

	private string _url;

	private string _urlPerfix;

	public string IP => _ip;

	public int Port => _port;

	/// <summary>
	/// Setting Url also derives IP, Port and UrlPerfix. Reading only returns the stored string.
	/// </summary>
	public string Url
	{
		get
		{
			return _url;
		}
		set
		{
			_url = value;
			// On an empty value the method returns early, so IP, Port and UrlPerfix keep their
			// earlier values.
			if (!_url.IsNotEmpty())
			{
				return;
			}
			int schemeEnd = _url.IndexOf("://", StringComparison.Ordinal);
			string[] hostAndPort = ((schemeEnd >= 0) ? _url.Substring(schemeEnd + 3) : _url).Split(':');
			// The prefix is set before the split is checked, so it changes even when host and port
			// cannot be taken.
			UrlPerfix = (_url.StartsWithEx("rfb") ? "rfb" : "vnc");
			// A split into any count other than two parts, such as a missing port or extra colons,
			// leaves IP and Port at their previous values.
			if (hostAndPort != null && hostAndPort.Length == 2)
			{
				_ip = hostAndPort[0];
				_port = hostAndPort[1].ToInt32();
			}
		}
	}

	public string UrlPerfix
	{
		get
		{
			return _urlPerfix;
		}
		private set
		{
			_urlPerfix = value;
		}
	}

	/// <summary>
	/// Checks only Url, so an object whose IP and Port are still set counts as empty once Url is
	/// blank.
	/// </summary>
	public bool IsEmpty()
	{
		return Url.IsEmpty();
	}

	/// <summary>
	/// Writes the fields directly and skips the Url setter, so UrlPerfix keeps its last value.
	/// </summary>
	public void SetEmpty()
	{
		_url = "";
		_ip = "";
		_port = 0;
	}

	/// <summary>
	/// Clears the endpoint only when the mode changes, so repeated calls with the same mode keep
	/// the parsed address. A new instance starts in AirMirror, so Init(AirMirror) on it changes
	/// nothing.
	/// </summary>
	public void Init(AirFeatureTypeEnum mode)
	{
		if (_mode != mode)
		{
			SetEmpty();
			_mode = mode;
		}
	}

	public VncSocketMember()
	{
		_mode = AirFeatureTypeEnum.AirMirror;
		_ip = "";
		_url = "";
		_urlPerfix = "vnc";
	}
}
/// <summary>
/// Adds no members of its own. Each constructor forwards to the matching AirEventArgs constructor.
/// </summary>
public class AirLoginEventArgs : AirEventArgs
{
	public AirLoginEventArgs(AirMsgType t)
		: base(t)
	{
	}

	public AirLoginEventArgs(AirMsgType t, object msg)
		: base(t, msg)
	{
	}

	public AirLoginEventArgs(AirMsgType t, object msg, AirDevice dev)
		: base(t, msg, dev)
	{
	}

	public AirLoginEventArgs(AirMsgType t, object msg, AirDevice dev, string errMsg)
		: base(t, msg, dev, errMsg)
	{
	}
}
public class AirEventArgs : EventArgs
{
	private string _callFrom;

	private bool _cancel;

	private object _value;

	private int _errorCode;

	private string _error;

	private object _msg;

	private AirDevice _device;

	private AirMsgType _type;

	private int _deviceCount;

	public string CallFrom
	{
		get
		{
			return _callFrom;
		}
		set
		{
			_callFrom = value;
		}
	}

	public bool Cancel
	{
		get
		{
			return _cancel;
		}
		set
		{
			_cancel = value;
		}
	}

	public object Value
	{
		get
		{
			return _value;
		}
		set
		{
			_value = value;
		}
	}

	/// <summary>
	/// Hides EventArgs.Empty and builds a new instance on each access, so changes made to one
	/// returned object never show up in another.
	/// </summary>
	public new static AirEventArgs Empty => new AirEventArgs();

	public int ErrorCode
	{
		get
		{
			return _errorCode;
		}
		set
		{
			_errorCode = value;
		}
	}

	public string Error
	{
		get
		{
			return _error;
		}
		set
		{
			_error = value;
		}
	}

	public object Msg
	{
		get
		{
			return _msg;
		}
		set
		{
			_msg = value;
		}
	}

	public AirDevice Device
	{
		get
		{
			return _device;
		}
		set
		{
			_device = value;
		}
	}

	public AirMsgType Type
	{
		get
		{
			return _type;
		}
		set
		{
			_type = value;
		}
	}

	public int DeviceCount
	{
		get
		{
			return _deviceCount;
		}
		set
		{
			_deviceCount = value;
		}
	}

	/// <summary>
	/// Every constructor starts Error and Msg as empty strings, so they are non-null unless a later
	/// assignment sets them to null.
	/// </summary>
	public AirEventArgs()
	{
		_error = string.Empty;
		_msg = string.Empty;
	}

	public AirEventArgs(string callFrom)
	{
		_error = string.Empty;
		_msg = string.Empty;
		CallFrom = callFrom;
	}

	public AirEventArgs(int errCode, string errMsg)
	{
		_error = string.Empty;
		_msg = string.Empty;
		_errorCode = errCode;
		_error = errMsg;
	}

	public AirEventArgs(AirMsgType t)
	{
		_error = string.Empty;
		_msg = string.Empty;
		_type = t;
	}

	/// <summary>
	/// The constructors chain (t, msg, dev, errMsg) to (t, msg, dev) to (t, msg) to (t). Each step
	/// sets one more field on top of the defaults from the step before it.
	/// </summary>
	public AirEventArgs(AirMsgType t, object msg)
		: this(t)
	{
		_msg = msg;
	}

	public AirEventArgs(AirMsgType t, object msg, AirDevice dev)
		: this(t, msg)
	{
		_device = dev;
	}

	public AirEventArgs(AirMsgType t, object msg, AirDevice dev, string errMsg)
		: this(t, msg, dev)
	{
		_error = errMsg;
	}
}
public class ExecuteResultArgs : EventArgs
{
	private long _errorCode;

	private string _errorMsg;

	private object _value;

	private AirDevice _device;

	public long ErrorCode
	{
		get
		{
			return _errorCode;
		}
		set
		{
			_errorCode = value;
		}
	}

	public string ErrorMsg
	{
		get
		{
			return _errorMsg;
		}
		set
		{
			_errorMsg = value;
		}
	}

	public object Value
	{
		get
		{
			return _value;
		}
		set
		{
			_value = value;
		}
	}

	public AirDevice Device
	{
		get
		{
			return _device;
		}
		set
		{
			_device = value;
		}
	}

	public ExecuteResultArgs()
	{
		ErrorCode = 0L;
		ErrorMsg = "";
		Value = null;
	}

	/// <summary>
	/// Runs the parameterless constructor first, so ErrorCode is 0 and ErrorMsg is empty, and then
	/// stores the string as Value.
	/// </summary>
	public ExecuteResultArgs(string value)
		: this()
	{
		Value = value;
	}
}
/// <summary>
/// Does not derive from EventArgs, unlike the other argument types here.
/// </summary>
public class UnbindDeviceEventArgs
{
	private AirDevice _device;

	private bool _allowsShowTip;

	public AirDevice Device
	{
		get
		{
			return _device;
		}
		set
		{
			_device = value;
		}
	}

	public bool AllowsShowTip
	{
		get
		{
			return _allowsShowTip;
		}
		set
		{
			_allowsShowTip = value;
		}
	}

	/// <summary>
	/// Leaves AllowsShowTip false. Use the two-argument constructor to allow the tip.
	/// </summary>
	public UnbindDeviceEventArgs(AirDevice device)
	{
		Device = device;
	}

	public UnbindDeviceEventArgs(AirDevice device, bool allowShowTip)
	{
		Device = device;
		AllowsShowTip = allowShowTip;
	}
}
public class IOUSBStruct
{
	private string _product;

	private string _vendor;

	private string _vendorId;

	private string _serialNumber;

	public string Product
	{
		get
		{
			return _product;
		}
		set
		{
			_product = value;
		}
	}

	public string Vendor
	{
		get
		{
			return _vendor;
		}
		set
		{
			_vendor = value;
		}
	}

	public string VendorId
	{
		get
		{
			return _vendorId;
		}
		set
		{
			_vendorId = value;
		}
	}

	public string SerialNumber
	{
		get
		{
			return _serialNumber;
		}
		set
		{
			_serialNumber = value;
		}
	}

	/// <summary>
	/// Starts every identifier as an empty string, so readers can compare values without checking
	/// for null first.
	/// </summary>
	public IOUSBStruct()
	{
		_product = "";
		_vendor = "";
		_vendorId = "";
		_serialNumber = "";
	}
}
