/*
 * Holds the fields of one share request: URL, content, summary, title, site and pictures as
 * strings, plus show count, style, width and height as integers. It has no behaviour beyond
 * storing these values.
 */
namespace quameVik.CoreFoundation;

public class ShareQzomeInfo
{
	private string _url;

	public string StrUrl
	{
		get
		{
			return _url;
		}
		set
		{
			_url = value;
		}
	}

	private int _showCount;

	public int IntShowcount
	{
		get
		{
			return _showCount;
		}
		set
		{
			_showCount = value;
		}
	}

	private string _content;

	public string StrContent
	{
		get
		{
			return _content;
		}
		set
		{
			_content = value;
		}
	}

	private string _summary;

	public string StrSummary
	{
		get
		{
			return _summary;
		}
		set
		{
			_summary = value;
		}
	}

	private string _title;

	public string StrTitle
	{
		get
		{
			return _title;
		}
		set
		{
			_title = value;
		}
	}

	private string _site;

	public string StrSite
	{
		get
		{
			return _site;
		}
		set
		{
			_site = value;
		}
	}

	private string _pics;

	public string StrPics
	{
		get
		{
			return _pics;
		}
		set
		{
			_pics = value;
		}
	}

	private int _style;

	public int IntStyle
	{
		get
		{
			return _style;
		}
		set
		{
			_style = value;
		}
	}

	private int _width;

	public int IntWidth
	{
		get
		{
			return _width;
		}
		set
		{
			_width = value;
		}
	}

	private int _height;

	public int IntHeight
	{
		get
		{
			return _height;
		}
		set
		{
			_height = value;
		}
	}

	/// <summary>
	/// Strings start empty rather than null, and style starts at 101; show count, width and height
	/// stay 0 unless set.
	/// </summary>
	public ShareQzomeInfo()
	{
		_url = "";
		_content = "";
		_summary = "";
		_title = "";
		_site = "";
		_pics = "";
		_style = 101;
	}
}
