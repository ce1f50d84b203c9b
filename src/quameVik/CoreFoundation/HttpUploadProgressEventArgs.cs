/*
 * Carries upload progress to the progress callback: bytes sent so far against the total, an info
 * text, the paths and tag, and the inherited Cancel flag that the uploader polls between chunks to
 * stop sending.
 */
using System.ComponentModel;

namespace quameVik.CoreFoundation;

public class HttpUploadProgressEventArgs : CancelEventArgs
{
	private long _send;

	private long _total;

	private string _info;

	private string _pcPath;

	private string _phonePath;

	private object _tag;

	public long Send
	{
		get
		{
			return _send;
		}
		set
		{
			_send = value;
		}
	}

	public long Total
	{
		get
		{
			return _total;
		}
		set
		{
			_total = value;
		}
	}

	public string Info
	{
		get
		{
			return _info;
		}
		set
		{
			_info = value;
		}
	}

	public string PcPath
	{
		get
		{
			return _pcPath;
		}
		set
		{
			_pcPath = value;
		}
	}

	public string PhonePath
	{
		get
		{
			return _phonePath;
		}
		set
		{
			_phonePath = value;
		}
	}

	public object Tag
	{
		get
		{
			return _tag;
		}
		set
		{
			_tag = value;
		}
	}

	/// <summary>
	/// Takes int counts but stores them as long; Cancel starts false.
	/// </summary>
	public HttpUploadProgressEventArgs(int send, int total, string info)
	{
		_info = string.Empty;
		_pcPath = string.Empty;
		_phonePath = string.Empty;
		_send = send;
		_total = total;
		_info = info;
		base.Cancel = false;
	}
}
