/*
 * Keeps process-wide request identity values: a user-agent string, an alternative user agent, a
 * GSA user agent, a client info string and an iTunesType. The static constructor sets all the
 * strings empty and the type to iTunes11_0_0. The public setters replace a value only when given
 * non-empty or positive input, so a bad call leaves the previous value in place.
 */
using System;

namespace quameVik.CoreFoundation;

public sealed class WininetManager
{
	private static string _userAgent;

	private static iTunesType _iTunesType;

	private static string _userAgentNew;

	private static string _userAgentGsa;

	private static string _clientInfo;

	public static iTunesType iTunesType => _iTunesType;

	public static string UserAgent => _userAgent;

	public static string UserAgentNew => _userAgentNew;

	public static string UserAgentGSA => _userAgentGsa;

	public static string ClientInfo => _clientInfo;

	static WininetManager()
	{
		_userAgent = string.Empty;
		_iTunesType = iTunesType.iTunes11_0_0;
		_userAgentNew = string.Empty;
		_userAgentGsa = string.Empty;
		_clientInfo = string.Empty;
	}

	private static void InitUserAgent(Version version)
	{
		if (version < new Version("10.6.3"))
		{
			_userAgent = "iTunes/10.6.3 (Macintosh; Intel Mac OS X 11.0.0) AppleWebKit/533.19.4";
			_iTunesType = iTunesType.iTunes10_6_3;
		}
		else if (version < new Version("11.1.3.8"))
		{
			_userAgent = "iTunes/11.0.1 (Macintosh; Mac OS X 11.0.0) AppleWebKit/537.73.11";
			_iTunesType = iTunesType.iTunes11_0_0;
		}
		else if (version == new Version("11.1.3.8"))
		{
			_userAgent = "iTunes/11.1.3 (Macintosh; Mac OS X 11.0.0) AppleWebKit/537.73.11";
			_iTunesType = iTunesType.iTunes11_1_3_8;
		}
		else if (version < new Version("11.1.5.5"))
		{
			_userAgent = "iTunes/11.1.3 (Macintosh; OS X 11.0.0) AppleWebKit/537.75.14";
			_iTunesType = iTunesType.iTunes11_1_5_5;
		}
		else if (version < new Version("11.2.0.0"))
		{
			_userAgent = "iTunes/11.1.4 (Macintosh; OS X 11.6) AppleWebKit/537.77.4";
			_iTunesType = iTunesType.iTunes11_2;
		}
		else if (version < new Version("12.0.0.0"))
		{
			_userAgent = "iTunes/12.0.1 (Macintosh; OS X 11.6) AppleWebKit/537.78.2";
			_iTunesType = iTunesType.iTunes12;
		}
		else if (version < new Version("12.1.0.0"))
		{
			_userAgent = "iTunes/12.1.1 (Macintosh; OS X 11.6) AppleWebKit/537.77.4";
			_iTunesType = iTunesType.iTunes12_1;
		}
		else if (version < new Version("12.1.3.0"))
		{
			_userAgent = "iTunes/12.4 (Macintosh; OS X 11.6) AppleWebKit/537.77.4";
			_iTunesType = iTunesType.iTunes12_1_3;
		}
		else
		{
			_userAgent = "iTunes/12.4 (Macintosh; OS X 11.6) AppleWebKit/537.77.4";
			_iTunesType = iTunesType.iTunes12_3_1;
		}
	}

	public static void SetUserAgent(string ua)
	{
		if (!string.IsNullOrEmpty(ua))
		{
			_userAgent = ua;
			// When Common.iTunesIsPE32() returns true, the 64-bit markers are removed from the
			// stored string.
			if (Common.iTunesIsPE32())
			{
				_userAgent = _userAgent.Replace(" (x64)", "").Replace(" (64-bit)", "");
			}
		}
	}

	public static void SetUserAgentNew(string ua)
	{
		if (!string.IsNullOrEmpty(ua))
		{
			_userAgentNew = ua;
			if (Common.iTunesIsPE32())
			{
				_userAgentNew = _userAgentNew.Replace(" (x64)", "").Replace(" (64-bit)", "");
			}
		}
	}

	public static void SetUserAgentGSA(string ua)
	{
		if (!string.IsNullOrEmpty(ua))
		{
			_userAgentGsa = ua;
		}
	}

	public static void SetSrpClientInfo(string clineInfo)
	{
		if (!string.IsNullOrEmpty(clineInfo))
		{
			_clientInfo = clineInfo;
		}
	}

	public static void SetiTunesType(int ver)
	{
		if (ver > 0)
		{
			// The cast has no range check, so any positive number is stored even if iTunesType
			// names no member for it.
			_iTunesType = (iTunesType)ver;
		}
	}
}
