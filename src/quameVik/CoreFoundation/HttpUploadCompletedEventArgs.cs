/*
 * Carries the outcome of an upload to the completed callback: an info text, the exception if one
 * was caught, the file paths, a tag, and the inherited Cancel flag.
 */
using System;
using System.ComponentModel;

namespace quameVik.CoreFoundation;

public class HttpUploadCompletedEventArgs : CancelEventArgs
{
	private string _info;

	private Exception _error;

	private string _pcPath;

	private string _phonePath;

	private object _tag;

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

	public Exception Error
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

	public HttpUploadCompletedEventArgs(string text)
		: this(text, cancel: false, null)
	{
	}

	public HttpUploadCompletedEventArgs(string text, bool cancel)
		: this(text, cancel, null)
	{
	}

	/// <summary>
	/// The shorter constructors delegate here with Cancel false and no error; the paths start empty
	/// and Tag starts null.
	/// </summary>
	public HttpUploadCompletedEventArgs(string info, bool cancel, Exception ex)
	{
		_info = string.Empty;
		_pcPath = string.Empty;
		_phonePath = string.Empty;
		base.Cancel = cancel;
		_info = info;
		_error = ex;
	}
}
