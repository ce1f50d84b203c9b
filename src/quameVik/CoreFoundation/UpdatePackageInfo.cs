/*
 * Holds the descriptive and update-related data for one package on top of PackageInfo, as plain
 * get/set properties over private fields plus two public flag fields. The constructor sets the
 * string fields to empty, picks Mac and iOS as the ad return type and device type, and creates the
 * per-type dictionary of SoftUpdatePara, so AddSoftUpdatePara can be called on a fresh instance
 * without a null check. Entries in that dictionary are keyed by each SoftUpdatePara's Type value,
 * and only the first entry for a given Type is kept.
 */
using System;
using System.Collections.Generic;

namespace quameVik.CoreFoundation
{
	public class UpdatePackageInfo : PackageInfo
	{
		private string m_sID;
		public string wID
		{
			get
			{
				return m_sID;
			}
			set
			{
				m_sID = value;
			}
		}

		private string m_sFileName;
		public string wFileName
		{
			get
			{
				return m_sFileName;
			}
			set
			{
				m_sFileName = value;
			}
		}

		private string m_sType;
		public string wType
		{
			get
			{
				return m_sType;
			}
			set
			{
				m_sType = value;
			}
		}

		private string m_sPopularize;
		public string wPopularize
		{
			get
			{
				return m_sPopularize;
			}
			set
			{
				m_sPopularize = value;
			}
		}

		private string m_sMd5;
		public string wMd5
		{
			get
			{
				return m_sMd5;
			}
			set
			{
				m_sMd5 = value;
			}
		}

		private string m_sIconUrl;
		public string wIconUrl
		{
			get
			{
				return m_sIconUrl;
			}
			set
			{
				m_sIconUrl = value;
			}
		}

		private string m_sDownloadUrl;
		public string wDownloadUrl
		{
			get
			{
				return m_sDownloadUrl;
			}
			set
			{
				m_sDownloadUrl = value;
			}
		}

		private RegionState m_RegionState;
		public RegionState wRegion
		{
			get
			{
				return m_RegionState;
			}
			set
			{
				m_RegionState = value;
			}
		}

		private AdReturnType m_AdReturnType;
		public AdReturnType wAdReturnType
		{
			get
			{
				return m_AdReturnType;
			}
			set
			{
				m_AdReturnType = value;
			}
		}

		private bool m_bIsRealTime;
		public bool wIsRealTime
		{
			get
			{
				return m_bIsRealTime;
			}
			set
			{
				m_bIsRealTime = value;
			}
		}

		private bool m_bCheck2Install;
		public bool wCheck2Install
		{
			get
			{
				return m_bCheck2Install;
			}
			set
			{
				m_bCheck2Install = value;
			}
		}

		private SupportOSVersion m_SupportOSVersion;
		public SupportOSVersion wSupportOSVersion
		{
			get
			{
				return m_SupportOSVersion;
			}
			set
			{
				m_SupportOSVersion = value;
			}
		}

		private DeviceType m_DeviceType;
		public DeviceType wDeviceType
		{
			get
			{
				return m_DeviceType;
			}
			set
			{
				m_DeviceType = value;
			}
		}

		private bool m_bIsNewAreaApp;
		public bool wIsNewAreaApp
		{
			get
			{
				return m_bIsNewAreaApp;
			}
			set
			{
				m_bIsNewAreaApp = value;
			}
		}

		/// <summary>
		/// These two are plain public fields rather than properties, and the constructor leaves
		/// both false.
		/// </summary>
		public bool IgnoreUpdate;
		public bool UpdateFromAppStore;

		private string m_sUpdateLog;
		/// <summary>
		/// 更新日志
		/// </summary>
		public string UpdateLog
		{
			get
			{
				return m_sUpdateLog;
			}
			set
			{
				m_sUpdateLog = value;
			}
		}

		private string m_sOldVersion;
		/// <summary>
		/// 安装包的旧的版本号
		/// </summary>
		public string OldVersion
		{
			get
			{
				return m_sOldVersion;
			}
			set
			{
				m_sOldVersion = value;
			}
		}

		private long m_lOldVersionId;
		/// <summary>
		/// 安装包的旧的版本所对应的软件包Id
		/// </summary>
		public long OldVersionId
		{
			get
			{
				return m_lOldVersionId;
			}
			set
			{
				m_lOldVersionId = value;
			}
		}

		private string m_sOldPackagePath;
		public string OldPackagePath
		{
			get
			{
				return m_sOldPackagePath;
			}
			set
			{
				m_sOldPackagePath = value;
			}
		}

		private SoftUpdatePara m_SoftUpdatePara; //老服务器

		public SoftUpdatePara SoftUpdatePara
		{
			get
			{
				return m_SoftUpdatePara;
			}
			set
			{
				m_SoftUpdatePara = value;
			}
		}

		/// <summary>
		/// The constructor creates this dictionary. Setting it to null through the setter would
		/// make AddSoftUpdatePara throw on its ContainsKey call.
		/// </summary>
		private Dictionary<string, SoftUpdatePara> m_DicSoftUpdatePara;

		public Dictionary<string, SoftUpdatePara> DicSoftUpdatePara
		{
			get
			{
				return m_DicSoftUpdatePara;
			}
			set
			{
				m_DicSoftUpdatePara = value;
			}
		}

		private SoftUpdateSource m_SoftUpdateSource; //软件包下载源

		public SoftUpdateSource SoftUpdateSource
		{
			get
			{
				return m_SoftUpdateSource;
			}
			set
			{
				m_SoftUpdateSource = value;
			}
		}

		#region 方法
		/// <summary>
		/// Adds the entry under its Type key and returns true. It returns false and changes nothing
		/// when the argument is null or an entry with that Type is already present. Example: adding
		/// two paras whose Type is both "x" stores the first and returns true, then returns false
		/// for the second, which is dropped rather than overwriting. A null Type makes the
		/// Dictionary lookup throw.
		/// </summary>
		public bool AddSoftUpdatePara(SoftUpdatePara SoftUpdatePara)
		{
			bool bRet = false;
			if (SoftUpdatePara == null)
			{
				return bRet;
			}
			if (!m_DicSoftUpdatePara.ContainsKey(SoftUpdatePara.Type))
			{
				bRet = true;
				m_DicSoftUpdatePara[SoftUpdatePara.Type] = SoftUpdatePara;
			}
			return bRet;
		}
		#endregion

		/// <summary>
		/// OldVersionId stays 0 and every boolean stays false. RegionState, SupportOSVersion,
		/// SoftUpdatePara and SoftUpdateSource keep their default values.
		/// </summary>
		public UpdatePackageInfo()
		{
			m_sID = "";
			m_sFileName = "";
			m_sType = "";
			m_sPopularize = "";
			m_sMd5 = "";
			m_sDownloadUrl = "";
			m_AdReturnType = AdReturnType.Mac;//默认为Mac的
			m_sIconUrl = "";
			m_DeviceType = DeviceType.iOS;//默认为iOS的

			m_sUpdateLog = string.Empty;
			m_sOldVersion = string.Empty;
			m_sOldPackagePath = string.Empty;

			// This is the only collection created here; the single SoftUpdatePara property stays
			// unset.
			m_DicSoftUpdatePara = new Dictionary<string, SoftUpdatePara>();
		}
	}
}
