/*
 * Maps named device locations to path strings, adjusted for firmware version and jailbreak state
 * fixed at construction. Most properties send a fixed path through CheckPath. Some return raw
 * strings, and some choose between two paths by the device's VersionNumber or by _firmwareVersion.
 * TuiPhotoPath checks through an AFC handle which camera folder actually exists on the device.
 */
using System;

namespace quameVik.Device
{
	public class iPhonePath
	{
		private int _firmwareVersion;

		private bool _isJailBreak;

		private bool _isIPAD;

		private iPhoneDevice _device;

		public iPhonePath(iPhoneDevice dev, int firmwareVersion, bool isJailBreak, bool isIPAD)
		{
			this._isJailBreak = true;
			this._device = dev;
			this._firmwareVersion = firmwareVersion;
			this._isJailBreak = isJailBreak;
			this._isIPAD = isIPAD;
		}

		/// <summary>
		/// Adjusts in two steps. First it swaps between two directory layouts according to
		/// firmware, then, for non-jailbroken devices only, it strips "var/mobile/" and "var/root/"
		/// and forces a leading slash. For example, "var/mobile/Media/DCIM/" stays as is when
		/// jailbroken and becomes "/Media/DCIM/" otherwise.
		/// </summary>
		public string CheckPath(string iPath)
		{
			// The two branches apply inverse replacements, so a path written in either layout
			// comes out in the one that matches the firmware.
			if (this._firmwareVersion >= 113)
			{
				iPath = iPath.Replace("var/root/Titanium/", "var/mobile/Media/Titanium/");
				iPath = iPath.Replace("var/run/lockdown", "var/root/Media/lockdown"); 
			}
			else
			{
				iPath = iPath.Replace("var/mobile/Media/Titanium/", "var/root/Titanium/");
				iPath = iPath.Replace("var/root/Media/lockdown", "var/run/lockdown");
			}
			if (!this._isJailBreak)
			{
				// Replace removes every occurrence, not only a leading one.
				if (iPath.IndexOf("var/mobile/") >= 0 || iPath.IndexOf("var/root/") >= 0)
				{
					iPath = iPath.Replace("var/mobile/", "").Replace("var/root/", "");
				}
				// Paths that already start with "/" are kept as they are, so "/Photos/Sync/..."
				// and "Photos/Sync/..." give the same result here.
				if (!iPath.StartsWith("/"))
				{
					iPath = string.Concat("/", iPath);
				}
			}
			return iPath;
		}

		public string MediaFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/");
			}
		}

		/// <summary>
		/// Returned without CheckPath, like Ringtones_LibraryFolder, WallpaperFolder and the other
		/// raw strings below, so it stays relative on every device.
		/// </summary>
		public string UISoundsFolder
		{
			get
			{
				return "iTunes_Control/iTunes/UISounds";
			}
		}

		public string CameraFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/DCIM/");
			}
		}

		public string PhotoDataFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/PhotoData/");
			}
		}

		public string Camera100APPLEFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/DCIM/100APPLE/");
			}
		}

		public string Camera999APPLEFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/DCIM/999APPLE/");
			}
		}

		public string CameraMISCFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/DCIM/MISC/");
			}
		}

		public string PhotosLibraryFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/Photos/");
			}
		}

		public string AirlockMedia
		{
			get
			{
				return this.CheckPath("var/mobile/Media/Airlock_Payloads/Media/");
			}
		}

		public string AirlockRingtone
		{
			get
			{
				return this.CheckPath("var/mobile/Media/Airlock_Payloads/Media/Ringtones/");
			}
		}

		public string AirlockMediaArtwork
		{
			get
			{
				return this.CheckPath("var/mobile/Media/Airlock_Payloads/Media/Album_Artwork/100x100/");
			}
		}

		public string AirlockPhoto
		{
			get
			{
				return this.CheckPath("var/mobile/Media/Airlock_Payloads/Media/Photo_Library/");
			}
		}

		public string iTunesControlSyncMediaFolder
		{
			get
			{
				return this.CheckPath("iTunes_Control/iTunes");
			}
		}

		/// <summary>
		/// Reads VersionNumber from the device on each access; a null device passed to the
		/// constructor makes this throw NullReferenceException.
		/// </summary>
		public string iTunesControlRingtonesSyncFolder
		{
			get
			{
				if (this._device.VersionNumber >= 1300)
				{
					return this.CheckPath("iTunes_Control/Ringtones/");
				}
				return this.CheckPath("Recordings/");
			}
		}

		public string RecordingsSyncFolder
		{
			get
			{
				return this.CheckPath("Recordings/Sync/");
			}
		}

		public string PhotosSyncFolder
		{
			get
			{
				return this.CheckPath("Photos/Sync/");
			}
		}

		public string PhotosThumbsFolder
		{
			get
			{
				return this.CheckPath("Photos/Thumbs/");
			}
		}

		/// <summary>
		/// The leading slash survives CheckPath on both jailbroken and non-jailbroken devices.
		/// </summary>
		public string iTunesSDFolder
		{
			get
			{
				return this.CheckPath("/iTunes_Control/iTunes/SC_Info/");
			}
		}

		public string iTunesControlFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/iTunes_Control/");
			}
		}

		public string iTunesControlMusicFolder
		{
			get
			{
				return this.CheckPath("iTunes_Control/Music/");
			}
		}

		public string iTunesDB
		{
			get
			{
				return this.CheckPath("iTunes_Control/iTunes/iTunesDB");
			}
		}

		public string iTunesCDB
		{
			get
			{
				return this.CheckPath("iTunes_Control/iTunes/iTunesCDB");
			}
		}

		public string iTunesLibrary
		{
			get
			{
				return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/iTunesLibrary.itl");
			}
		}

		public string iTunesArtworkFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/Artwork/Originals/");
			}
		}

		public string iTunesArtworkDB
		{
			get
			{
				return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/Artwork/ArtworkDB");
			}
		}

		public string iTunesPhotoFolder
		{
			get
			{
				return this.CheckPath("/Photos/Sync/iPod_Photo_Cache/");
			}
		}

		public string iTunesPhotoThumbsFolder
		{
			get
			{
				return this.CheckPath("Photos/Thumbs/");
			}
		}

		public string iTunesPhotoDatabase
		{
			get
			{
				return this.CheckPath("/Photos/Sync/Photo Database");
			}
		}

		public string iTunesLock
		{
			get
			{
				return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/iTunesLock/");
			}
		}

		public string iTunesPlayCountsPlist
		{
			get
			{
				return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/PlayCounts.Plist");
			}
		}

		public string iTunesPlayCountsDB
		{
			get
			{
				return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/PlayCounts.imd");
			}
		}

		public string iTunesPhotosFolderAlbums
		{
			get
			{
				return this.CheckPath("/Photos/Sync/Photo Database");
			}
		}

		public string RingtonesPlist
		{
			get
			{
				if (this._device.VersionNumber >= 1300)
				{
					return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/Ringtones.plist");
				}
				return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/Recordings.plist");
			}
		}

		public string RingtonesFolder
		{
			get
			{
				if (this._device.VersionNumber >= 1300)
				{
					return this.CheckPath("var/mobile/Media/iTunes_Control/Ringtones/");
				}
				return this.CheckPath("var/mobile/Media/Recordings/");
			}
		}

		public string Ringtones_LibraryFolder
		{
			get
			{
				return "Library/Ringtones";
			}
		}

		/// <summary>
		/// From firmware 400 the result contains a "{0}" placeholder that the caller must fill with
		/// string.Format before use.
		/// </summary>
		public string WallpaperFolder
		{
			get
			{
				if (this._firmwareVersion >= 400)
				{
					return "Library/SpringBoard/LockBackground" + (this._isIPAD ? "~{0}.cpbitmap" : "~{0}.cpbitmap");
				}
				return "Library/SpringBoard/LockBackground.cpbitmap";
			}
		}

		public string VoiceMemosFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/Voice Memos/");
			}
		}

		public string VoiceMemosDB
		{
			get
			{
				return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/Voice Memos.db");
			}
		}

		public string VoiceMemosPlist
		{
			get
			{
				return this.CheckPath("var/mobile/Media/iTunes_Control/iTunes/Voice Memos.plist");
			}
		}

		public string DocumentsFolder
		{
			get
			{
				return this.CheckPath("Documents");
			}
		}

		public string BooksFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/Books/");
			}
		}

		public string BooksPlist
		{
			get
			{
				return this.CheckPath("var/mobile/Media/Books/BooksMetadata.plist");
			}
		}

		public string BooksPurchasesFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Media/Books/Purchases/");
			}
		}

		public string BooksPurchasesPlist
		{
			get
			{
				return this.CheckPath("var/mobile/Media/Books/Purchases/Purchases.plist");
			}
		}

		public string PxlInstallFolder
		{
			get
			{
				return "Documents/models";
			}
		}

		/// <summary>
		/// Not passed through CheckPath, so the "var/root/" prefix stays even on non-jailbroken
		/// devices, and the same holds for the folder after this one.
		/// </summary>
		public string InstallousFolder
		{
			get
			{
				return "var/root/Media/Installous/Downloads/.tmp";
			}
		}

		public string CydiaInstallFolder
		{
			get
			{
				return "var/mobile/Library/Caches/com.saurik.Cydia/sources";
			}
		}

		public string SystemApplictionFolder
		{
			get
			{
				return "/Applications/";
			}
		}

		/// <summary>
		/// From firmware 800 the containers path is returned with a trailing slash; below that, the
		/// older path without one.
		/// </summary>
		public string UserApplictionFolder
		{
			get
			{
				if (this._firmwareVersion >= 800)
				{
					return "/private/var/mobile/Containers/Bundle/Application/";
				}
				return "/var/mobile/Applications";
			}
		}

		/// <summary>
		/// Returns the first DCIM path that exists through tuiAfc. When the device is jailbroken
		/// and tuiAfc is its default handle, it tries "/private/var/mobile/Media/DCIM" and then
		/// "/var/mobile/Media/DCIM". Otherwise it tries the absolute form and then the relative
		/// one. It returns an empty string for a null device, when no candidate exists, or when
		/// Exists throws, which is logged.
		/// </summary>
		public string TuiPhotoPath(IntPtr tuiAfc)
		{
			string dev;
			string empty = "";
			try
			{
				if (this._device == null)
				{
					dev = empty;
				}
				else if (!this._device.Jailbreaked || !(this._device.DefaultAfcHandle == tuiAfc))
				{
					if (this._device.Exists(tuiAfc, "/var/mobile/Media/DCIM"))
					{
						dev = "/var/mobile/Media/DCIM";
					}
					else if (this._device.Exists(tuiAfc, "var/mobile/Media/DCIM"))
					{
						dev = "var/mobile/Media/DCIM";
					}
					else
					{
						dev = empty;
					}
				}
				else if (this._device.Exists(tuiAfc, "/private/var/mobile/Media/DCIM"))
				{
					dev = "/private/var/mobile/Media/DCIM";
				}
				else if (!this._device.Exists(tuiAfc, "/var/mobile/Media/DCIM"))
				{
					dev = empty;
				}
				else
				{
					dev = "/var/mobile/Media/DCIM";
				}
			}
			catch (Exception exception)
			{
				quameVik.CoreFoundation.Common.LogException(exception.ToString(), "iPhoneAFC.TuiPhotoPath()");
				dev = empty;
			}
			return dev;
		}

		/// <summary>
		/// On a non-jailbroken device this becomes "/Library/Preferences".
		/// </summary>
		public string GarbageCleanFolder
		{
			get
			{
				return this.CheckPath("var/mobile/Library/Preferences");
			}
		}
	}
}
