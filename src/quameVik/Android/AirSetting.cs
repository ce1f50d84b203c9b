/*
 * Static settings shared across the app. They cover a device-type code, identity and RSA key
 * strings kept in the config INI file, and service URLs. Each URL is chosen from the product
 * variant (Folder.IsGarroVikCast or Folder.IsGarroVikBusiness) and IsTestMode, which follows
 * GarroVik.Common.IsDebug. The RSA key strings are DES-encrypted through CoreFoundation.Common
 * before they are written and decrypted after they are read, with mEncryptKey as both key and IV.
 */
using quameVik.CoreFoundation;
using System;

namespace quameVik.Android
{
	public class AirSetting
	{
		public static bool InChina
		{
			get
			{
				return GarroVik.AirSetting.InChina;
			}
		}

		/// <summary>
		/// Used as both the DES key and the IV for the RSAKEY entries. Changing it leaves the
		/// values already stored unreadable through the getters.
		/// </summary>
		public static string mEncryptKey = "ENCRYPTION_KEY_PLACEHOLDER";

		public static string PC_DEVICE_TYPE
		{
			get
			{
				// Cast is checked before Business, so CastMac wins if both flags are set. The
				// enum's integer value is returned as a string.
				skDeviceType skDeviceType = skDeviceType.Mac;
				if (Folder.IsGarroVikCast)
				{
					skDeviceType = skDeviceType.CastMac;
				}
				else if (Folder.IsGarroVikBusiness)
				{
					skDeviceType = skDeviceType.BIZ_Mac;
				}
				return ((int)skDeviceType).ToString();
			}
		}

		public static string UniqueID
		{
			get
			{
				// When the INI entry is missing or empty, a new 32-hex-digit GUID ("N" format, no
				// hyphens) is returned without being saved. Each read then gives a different ID
				// until the setter stores one.
				string uniqueId = IniClass.GetIniSectionKey("Info", "UniqueID", Folder.ConfigIniFile);
				if (string.IsNullOrEmpty(uniqueId))
				{
					uniqueId = Guid.NewGuid().ToString("N");
				}
				return uniqueId;
			}
			set
			{
				// Calling ToString on the value means a null value throws a
				// NullReferenceException.
				IniClass.SetIniSectionKey("Info", "UniqueID", value.ToString(), Folder.ConfigIniFile);
			}
		}

		public static string PrivateKey
		{
			get
			{
				string privateKey = IniClass.GetIniSectionKey("RSAKEY", "PriKey", Folder.ConfigIniFile);
				// A missing or empty entry is returned as it is, because only non-empty text goes
				// through DES decryption.
				if (!string.IsNullOrEmpty(privateKey))
				{
					privateKey = quameVik.CoreFoundation.Common.DecryptDES(privateKey, mEncryptKey, mEncryptKey);
				}
				return privateKey;
			}
			set
			{
				// Encrypted with the same key and IV that the getter uses to decrypt, so a set
				// followed by a get returns the original text.
				IniClass.SetIniSectionKey("RSAKEY", "PriKey", quameVik.CoreFoundation.Common.EncryptDES(value, mEncryptKey, mEncryptKey), Folder.ConfigIniFile);
			}
		}

		public static string PublicKey
		{
			get
			{
				// Same read-and-decrypt rule as PrivateKey, but under the PubKey entry.
				string publicKey = IniClass.GetIniSectionKey("RSAKEY", "PubKey", Folder.ConfigIniFile);
				if (!string.IsNullOrEmpty(publicKey))
				{
					publicKey = quameVik.CoreFoundation.Common.DecryptDES(publicKey, mEncryptKey, mEncryptKey);
				}
				return publicKey;
			}
			set
			{
				IniClass.SetIniSectionKey("RSAKEY", "PubKey", quameVik.CoreFoundation.Common.EncryptDES(value, mEncryptKey, mEncryptKey), Folder.ConfigIniFile);
			}
		}

		/// <summary>
		/// Every URL property below reads this flag, so all of them switch between the production
		/// and test hosts together.
		/// </summary>
		public static bool IsTestMode
		{
			get
			{
				return GarroVik.Common.IsDebug;
			}
		}

		/// <summary>
		/// Defaults to false; no code in this class reads it.
		/// </summary>
		public static bool IsPrivatizationDeployment
		{
			get;
			set;
		} = false;


		/// <summary>
		/// The business variant has its own load-balancer hosts; both Cast and the default variant
		/// use the main hosts.
		/// </summary>
		public static string UrlPushLB
		{
			get
			{
				if (Folder.IsGarroVikBusiness)
				{
					if (!IsTestMode)
					{
						return "http://prod-lb.biz.example/lb/addr/ios";
					}
					return "http://test-lb.biz.example/lb/addr/ios";
				}
				if (!IsTestMode)
				{
					return "http://prod-lb.main.example/lb/addr/ios";
				}
				return "http://test-lb.main.example/lb/addr/ios";
			}
		}

		/// <summary>
		/// The Cast variant has its own share-code hosts; the path ends in ios here and in mac in
		/// UrlShareCodeShare.
		/// </summary>
		public static string UrlShareCodeNew
		{
			get
			{
				if (Folder.IsGarroVikCast)
				{
					if (!IsTestMode)
					{
						return "http://sharecode-cast.main.example/create/cast-ios";
					}
					return "http://test-sharecode-cast.test.example/create/cast-ios";
				}
				if (!IsTestMode)
				{
					return "http://sharecode.main.example/create/ios";
				}
				return "http://test-sharecode.test.example/create/ios";
			}
		}

		public static string UrlShareCodeShare
		{
			get
			{
				if (Folder.IsGarroVikCast)
				{
					if (!IsTestMode)
					{
						return "http://sharecode-cast.main.example/create/cast-mac";
					}
					return "http://test-sharecode-cast.test.example/create/cast-mac";
				}
				if (!IsTestMode)
				{
					return "http://sharecode.main.example/create/mac";
				}
				return "http://test-sharecode.test.example/create/mac";
			}
		}

		public static string URLTurnServer
		{
			get
			{
				if (Folder.IsGarroVikBusiness)
				{
					if (!IsTestMode)
					{
						return "http://prod-lb.biz.example/lb/turn";
					}
					return "http://test-lb.biz.example/lb/turn";
				}
				if (!IsTestMode)
				{
					return "http://prod-lb.main.example/lb/turn";
				}
				return "http://test-lb.biz.example/lb/turn";
			}
		}

		/// <summary>
		/// This URL and the ones after it depend only on IsTestMode, not on the product variant.
		/// </summary>
		public static string UrlWebRtcUploadData
		{
			get
			{
				if (!IsTestMode)
				{
					return "http://robot.main.example/data/upload";
				}
				return "http://test-robot.test.example/data/upload";
			}
		}

		public static string UrlConfigGetBatch
		{
			get
			{
				if (!IsTestMode)
				{
					return "http://robot.main.example/config/get_batch";
				}
				return "http://test-robot.test.example/config/get_batch";
			}
		}

		public static string UrlLogin
		{
			get
			{
				if (!IsTestMode)
				{
					return "http://websocket4.main.example/login";
				}
				return "http://test-websocket.test.example/login";
			}
		}

		public static string UrlFriend
		{
			get
			{
				if (!IsTestMode)
				{
					return "http://friends.main.example/api/v2/contacts";
				}
				return "http://test-friends.test.example/api/v2/contacts";
			}
		}

		public static string UrlSaveGarroVikTeamMsg
		{
			get
			{
				if (!IsTestMode)
				{
					return "http://splash.push.example/do_cmd15";
				}
				return "http://splash-cn.push-test.example/do_cmd15";
			}
		}
	}
}
