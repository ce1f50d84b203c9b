/*
 * Finds the Apple components that iTunes depends on and decides whether to use a downloaded plugin
 * copy of the device libraries instead of the installed iTunes. Components are read from the
 * Windows uninstall registry, with a guess from Program Files folders as a fallback. The plugin
 * path downloads a server settings ini, then fetches the plugin zip through the shared downloader,
 * unzips it on a background thread and points the App Paths registry entries at it. Shared static
 * flags (_pluginReady, _hasDownloadSetting, _downloadingSetting) and lazily filled caches link
 * these steps. DownloadConfigThread runs the settings download first, so the plugin URL and
 * expected file count come from the fresh ini.
 */
using quameVik.CoreFoundation;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using GarroVik;

namespace quameVik.CoreFoundation
{
	public class iTunesHelper
	{
		/// <summary>
		/// Cached iTunes executable version, filled on first read of iTunesUsePlugin.
		/// </summary>
		private static Version _iTunesVersion = null;

		/// <summary>
		/// Cached plugin DLL version, filled on first read of iTunesVersionPlugin.
		/// </summary>
		private static Version _iTunesVersionPlugin = null;

		private static string _appleApplicationSupportFolder = string.Empty;

		private static string _appleMobileDeviceSupport = string.Empty;

		private static string _bonjourSupport = string.Empty;

		private static string _iTunesFolder = string.Empty;

		private static string _iTunesExePath = string.Empty;

		/// <summary>
		/// Lookup cache keyed by registry display name, or by file or folder name in the fallback;
		/// null until the first GetiTunesComponentInstallPath call.
		/// </summary>
		private static Dictionary<string, AppInstallInfo> _componentInstallPaths;

		/// <summary>
		/// Set only by CheckPluginIsReady or by a successful unzip; in this class it only ever
		/// changes from false to true.
		/// </summary>
		private static bool _pluginReady = false;

		/// <summary>
		/// True once a downloaded settings file has replaced the local ini.
		/// </summary>
		private static bool _hasDownloadSetting = false;

		/// <summary>
		/// Guards DownloadSettingFile against starting a second download while one runs.
		/// </summary>
		private static bool _downloadingSetting = false;

		/// <summary>
		/// Plugin extraction thread; a new one is started only when this one is not alive.
		/// </summary>
		private static Thread _unzipThread;

		public static void CheckInit()
		{
			
		}

		/// <summary>
		/// After the first call, the cached dictionary is returned even if it is empty, so the
		/// registry and folders are scanned only once per process.
		/// </summary>
		public static Dictionary<string, AppInstallInfo> GetiTunesComponentInstallPath()
		{
			if (_componentInstallPaths != null)
			{
				return _componentInstallPaths;
			}
			StringBuilder stringBuilder = new StringBuilder();
			try
			{
				// The dictionary is created before the scan, so an exception partway through
				// leaves the entries found so far cached.
				_componentInstallPaths = new Dictionary<string, AppInstallInfo>();
				// Matched as case-insensitive prefixes, so a display name such as "Bonjour Print
				// Services" counts as "Bonjour".
				string[] componentNames = new string[7]
				{
					"Apple Application Support",
					"Apple Mobile Device Support",
					"Apple Software Update",
					"Bonjour",
					"iTunes",
					"QuickTime",
					"Windows Media Player"
				};
				string keyName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
				// On a 64-bit OS the 64-bit registry view is read, so uninstall entries written by
				// 64-bit installers are found.
				RegistryKey64.RegWow64Options options = Common.IsOS_Of_64Bit() ? RegistryKey64.RegWow64Options.KEY_WOW64_64KEY : RegistryKey64.RegWow64Options.KEY_WOW64_32KEY;
				RegistryKey64 registryKey = RegistryKey64.OpenKey(RegistryHive.LocalMachine, keyName, false, options);
				if (registryKey == null)
				{
					stringBuilder.AppendLine($"OpenKey Error>[HKLM] {keyName}");
				}
				else
				{
					string[] subKeyNames = registryKey.GetSubKeyNames();
					foreach (string subKeyName in subKeyNames)
					{
						// Only uninstall subkeys that have an InstallProperties child are
						// considered.
						RegistryKey64 propertiesKey = registryKey.OpenSubKey(subKeyName).OpenSubKey("InstallProperties");
						if (propertiesKey != null)
						{
							string displayName = (string)propertiesKey.GetValue("DisplayName");
							bool matched = false;
							foreach (string value in componentNames)
							{
								if (displayName.StartsWith(value, StringComparison.OrdinalIgnoreCase))
								{
									matched = true;
									break;
								}
							}
							if (matched)
							{
								AppInstallInfo appInstallInfo = new AppInstallInfo();
								appInstallInfo.RegPath = keyName + "\\" + subKeyName;
								appInstallInfo.AppName = displayName;
								appInstallInfo.Version = ((string)propertiesKey.GetValue("DisplayVersion")) ?? "";
								appInstallInfo.InstallPath = ((string)propertiesKey.GetValue("InstallLocation")) ?? "";
								// Indexer assignment, so a repeated display name overwrites the
								// earlier entry.
								_componentInstallPaths[displayName] = appInstallInfo;
								stringBuilder.AppendLine($"[{displayName.PadRight(30, ' ')}][{appInstallInfo.Version.PadRight(15, ' ')}][{appInstallInfo.InstallPath}]");
							}
						}
					}
					// The found components are written through LogException as a diagnostic list
					// even when nothing failed.
					Common.LogException(stringBuilder.ToString());
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "获取iTunes相关组件注册表路径异常");
			}
			// The folder guess runs only when the registry scan found nothing, including when it
			// threw.
			if (_componentInstallPaths.Count <= 0)
			{
				stringBuilder.AppendLine("-> 使用默认推测安装路径 <-");
				// The paths are guessed under the 32-bit Program Files folder.
				string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
				string supportFolder = Path.Combine(programFilesX86, "Apple Application Support");
				string qtWebKitPath = Path.Combine(supportFolder, "QtWebKit4.dll");
				// The presence of QtWebKit4.dll marks Apple Application Support; its file version
				// becomes the component version, stored under the key "QtWebKit4".
				if (File.Exists(qtWebKitPath))
				{
					AppInstallInfo qtWebKitInfo = new AppInstallInfo();
					qtWebKitInfo.AppName = Path.GetFileNameWithoutExtension(qtWebKitPath);
					qtWebKitInfo.Version = FileVersionInfo.GetVersionInfo(qtWebKitPath).FileVersion;
					qtWebKitInfo.InstallPath = supportFolder;
					_componentInstallPaths[qtWebKitInfo.AppName] = qtWebKitInfo;
					stringBuilder.AppendLine($"[{qtWebKitInfo.AppName.PadRight(30, ' ')}][{qtWebKitInfo.Version.PadRight(15, ' ')}][{qtWebKitInfo.InstallPath}]");
				}
				else
				{
					stringBuilder.AppendLine($"不存在 ->{qtWebKitPath}");
				}
				string updateFolder = Path.Combine(programFilesX86, "Apple Software Update");
				if (Directory.Exists(updateFolder))
				{
					AppInstallInfo updateInfo = new AppInstallInfo();
					// Applied to a folder path, this returns the last segment, e.g. "Apple
					// Software Update"; no version is recorded for folder-only entries.
					updateInfo.AppName = Path.GetFileNameWithoutExtension(updateFolder);
					updateInfo.InstallPath = updateFolder;
					_componentInstallPaths[updateInfo.AppName] = updateInfo;
					stringBuilder.AppendLine($"[{updateInfo.AppName.PadRight(30, ' ')}][{updateInfo.Version.PadRight(15, ' ')}][{updateInfo.InstallPath}]");
				}
				else
				{
					stringBuilder.AppendLine($"不存在 ->{updateFolder}");
				}
				string bonjourFolder = Path.Combine(programFilesX86, "Bonjour");
				if (Directory.Exists(bonjourFolder))
				{
					AppInstallInfo bonjourInfo = new AppInstallInfo();
					bonjourInfo.AppName = Path.GetFileNameWithoutExtension(bonjourFolder);
					bonjourInfo.InstallPath = bonjourFolder;
					_componentInstallPaths[bonjourInfo.AppName] = bonjourInfo;
					stringBuilder.AppendLine($"[{bonjourInfo.AppName.PadRight(30, ' ')}][{bonjourInfo.Version.PadRight(15, ' ')}][{bonjourInfo.InstallPath}]");
				}
				else
				{
					stringBuilder.AppendLine($"不存在 ->{bonjourFolder}");
				}
				Common.LogException(stringBuilder.ToString());
			}
			return _componentInstallPaths;
		}

		/// <summary>
		/// Three components, e.g. 12.9.0 for version 12.9.0.167.
		/// </summary>
		public static string iTunesVersionString => iTunesVersion.ToString(3);

		public static Version iTunesVersion => _iTunesVersion;

		public static string iTunesExePath => _iTunesExePath;

		/// <summary>
		/// The plugin files live in an architecture subfolder, x64 or x86, chosen by Common.IsX64.
		/// </summary>
		public static string iTunesFolderPlugin => Path.Combine(Folder.iTunesPlugin, Common.IsX64 ? "x64" : "x86");

		public static string iTunesDllPathPlugin => Path.Combine(iTunesFolderPlugin, "iTunesMobileDevice.dll");

		public static bool iTunesUsePlugin
		{
			get
			{
				bool result = false;
				if (File.Exists(iTunesExePath))
				{
					if (_iTunesVersion == null)
					{
						_iTunesVersion = Common.GetFileVersion(iTunesExePath);
					}
					result = (_iTunesVersion >= new Version("11.2.0.106"));
				}
				return result;
			}
		}

		/// <summary>
		/// All three must hold: iTunes is new enough, the plugin was marked ready, and its
		/// iTunesMobileDevice.dll exists.
		/// </summary>
		public static bool ReadyiTunesPlugin => iTunesUsePlugin && _pluginReady && File.Exists(iTunesDllPathPlugin);

		public static Version iTunesVersionPlugin
		{
			get
			{
				if (_iTunesVersionPlugin == null)
				{
					_iTunesVersionPlugin = Common.GetFileVersion(iTunesDllPathPlugin);
				}
				return _iTunesVersionPlugin;
			}
		}

		public static string iTunesVersionStringPlugin => iTunesVersionPlugin.ToString(4);

		/// <summary>
		/// Swaps the architecture segment, e.g. "C:\AMDS\x64" becomes "C:\AMDS\x86"; a path already
		/// containing "x86" is returned unchanged.
		/// </summary>
		public static string AppleMobileDeviceSupport_x86
		{
			get
			{
				if (AppleMobileDeviceSupport.Contains("x86"))
				{
					return AppleMobileDeviceSupport;
				}
				return AppleMobileDeviceSupport.Replace("x64", "x86");
			}
		}

		public static string AppleApplicationSupportFolder => _appleApplicationSupportFolder;

		public static string AppleMobileDeviceSupport => _appleMobileDeviceSupport;

		public static string BonjourSupport => _bonjourSupport;

		public static string iTunesFolder => _iTunesFolder;

		public static string iTunesDllPath
		{
			get
			{
				if (iTunesVersion >= new Version("12.9"))
				{
					return Path.Combine(iTunesFolder, "iTunesMobileDevice.dll");
				}
				return Path.Combine(iTunesFolder, "iTunesMobileDevice.dll");
			}
		}

		public static string AirTrafficHostDllPath => Path.Combine(AppleMobileDeviceSupport, "atherosx.dll");

		public static bool HasDownloadSetting => _hasDownloadSetting;

		/// <summary>
		/// Counts every .dll under the plugin folder, subfolders included; 0 when the folder is
		/// absent.
		/// </summary>
		public static int GetiTunesPluginFileCount()
		{
			int result = 0;
			if (Directory.Exists(iTunesFolderPlugin))
			{
				string[] files = Directory.GetFiles(iTunesFolderPlugin, "*.dll", SearchOption.AllDirectories);
				if (files != null)
				{
					result = files.Length;
				}
			}
			return result;
		}

		/// <summary>
		/// Reads a key such as "iTunesPluginDirCountx64" from the [ITUNES] section; when that
		/// yields 0, a built-in count for the architecture is used.
		/// </summary>
		public static int GetiTunesPluginFileCountFromSetting()
		{
			int result = 0;
			string keyName = string.Format("iTunesPluginDirCount{0}", Common.IsX64 ? "x64" : "x86");
			result = Common.GetInteger(IniClass.GetIniSectionKey("ITUNES", keyName, Folder.ConfigServerIniFile));
			if (result == 0)
			{
				if (Common.IsX64)
				{
					result = 1594;
				}
				else
				{
					result = 1603;
				}
			}
			return result;
		}

		/// <summary>
		/// Reacts only to the plugin zip item and then unsubscribes itself, so later completions of
		/// other downloads do not trigger it again.
		/// </summary>
		private static void OnDownloadItemCompleted(object sender, MultiThreadDownloadCompletedEventArgs e)
		{
			if ((sender as MultiThreadDownloadItem).ItemInfo.Type == ResourceType.piTunesZip)
			{
				MultiThreadDownload.Instance().DownloadItemCompleted -= OnDownloadItemCompleted;
				CheckPlugin();
			}
		}

		/// <summary>
		/// The file counts are compared only until the plugin is found complete; after that the
		/// cached true is returned without touching the disk.
		/// </summary>
		public static bool CheckPluginIsReady()
		{
			if (!_pluginReady)
			{
				_pluginReady = (GetiTunesPluginFileCount() >= GetiTunesPluginFileCountFromSetting());
			}
			return _pluginReady;
		}

		/// <summary>
		/// Points the App Paths "Path" values of both device executables at the plugin folder,
		/// writing only when the stored value differs; a missing value reads as "" and so is always
		/// rewritten.
		/// </summary>
		public static void CheckRegistry()
		{
			string serviceKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\AppleMobileDeviceService.exe";
			string processKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\AppleMobileDeviceProcess.exe";
			string name = "Path";
			// On a 32-bit process no registry view flag is passed.
			RegistryKey64.RegWow64Options regWow64Options = Common.IsX64 ? RegistryKey64.RegWow64Options.KEY_WOW64_64KEY : RegistryKey64.RegWow64Options.None;
			string servicePath = Path.Combine(iTunesFolderPlugin, "AppleMobileDeviceService.exe");
			if (RegistryKey64.Load<string>(RegistryHive.LocalMachine, serviceKey, name, "", regWow64Options) != servicePath)
			{
				Common.LogException($"Update iTunes Plugins Registry[HKLM][{serviceKey}][{name}][{servicePath}] ", "CheckRegistry");
				RegistryKey64.Save(RegistryHive.LocalMachine, serviceKey, name, servicePath, regWow64Options);
			}
			string processPath = Path.Combine(iTunesFolderPlugin, "AppleMobileDeviceProcess.exe");
			if (RegistryKey64.Load<string>(RegistryHive.LocalMachine, processKey, name, "", regWow64Options) != processPath)
			{
				Common.LogException($"Update iTunes Plugins Registry[HKLM][{processKey}][{name}][{processPath}] ", "CheckRegistry");
				RegistryKey64.Save(RegistryHive.LocalMachine, processKey, name, processPath, regWow64Options);
			}
		}

		/// <summary>
		/// Starts DownloadConfigThread in the background and returns at once.
		/// </summary>
		public static void DownloadConfig()
		{
			new Thread(DownloadConfigThread)
			{
				IsBackground = true
			}.Start();
		}

		/// <summary>
		/// Downloads to a .bak file beside the ini, keeps it only if it has an [ITUNES] section,
		/// then replaces the ini; _hasDownloadSetting becomes true only after the final move
		/// succeeds.
		/// </summary>
		public static void DownloadSettingFile()
		{
			try
			{
				if (!_hasDownloadSetting && !_downloadingSetting)
				{
					_downloadingSetting = true;
					string tempFile = Folder.ConfigServerIniFile + ".bak";
					if (Common.DownloadImage(WebUrl.ServerSettings, 20000, tempFile))
					{
						string content = string.Empty;
						using (StreamReader streamReader = new StreamReader(tempFile, Utility.CheckFileEncoding(tempFile)))
						{
							content = streamReader.ReadToEnd();
						}
						// A file without the section leaves the current ini in place, and the .bak
						// file stays on disk.
						if (!content.Contains("ITUNES"))
						{
							Common.LogException("更新的ServerSetting配置文件无[ITUNES]段落", "DownloadSettingFile");
							return;
						}
						if (!string.IsNullOrEmpty(content))
						{
							// The content is written back to the .bak file in ASCII before it
							// replaces the ini.
							using (StreamWriter streamWriter = new StreamWriter(tempFile, append: false, Encoding.ASCII))
							{
								streamWriter.Write(content);
							}
						}
						if (File.Exists(Folder.ConfigServerIniFile))
						{
							try
							{
								// When Common.IsSetReadOnly() is false, a ReadOnly attribute is
								// cleared first so that the delete can succeed.
								if (!Common.IsSetReadOnly())
								{
									try
									{
										FileInfo fileInfo = new FileInfo(Folder.ConfigServerIniFile);
										if (fileInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
										{
											fileInfo.Attributes = FileAttributes.Normal;
										}
									}
									catch
									{
									}
								}
								File.Delete(Folder.ConfigServerIniFile);
							}
							catch
							{
							}
						}
						try
						{
							// File.Move throws when the target exists, which is why the old ini is
							// deleted first; a failed move is ignored and the flag stays false.
							File.Move(tempFile, Folder.ConfigServerIniFile);
							_hasDownloadSetting = true;
						}
						catch
						{
						}
					}
					else
					{
						Common.LogException("下载ServerSetting 文件失败", "DownloadSettingFile");
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "DownloadSettingFile");
			}
			finally
			{
				_downloadingSetting = false;
			}
		}

		/// <summary>
		/// After refreshing settings, it takes one of three paths: an already complete plugin only
		/// gets its registry entries checked, an existing zip is extracted, and otherwise the zip
		/// is downloaded.
		/// </summary>
		public static void DownloadConfigThread()
		{
			DownloadSettingFile();
			Folder.CheckFolder(Folder.iTunesPlugin);
			string urlKey = $"iTunesPluginUrl{(Common.IsX64 ? "x64" : "x86")}";
			string url = IniClass.GetIniSectionKey("ITUNES", urlKey, Folder.ConfigServerIniFile);
			// Falls back to a built-in URL for the architecture when the ini has no plugin URL.
			if (string.IsNullOrEmpty(url))
			{
				if (Common.IsX64)
				{
					url = "http://download.vendor.example/portal/download/piTun_X64_20180611.zip";
				}
				else
				{
					url = "http://download.vendor.example/portal/download/piTun_X86_20180611.zip";
				}
			}
			// The zip keeps the URL's last path segment as its name; the MD5 check in
			// ThreadUnzipPlugin expects that name to contain the file's hash.
			string fileName = Path.GetFileName(url);
			string zipFile = Path.Combine(Folder.iTunesPlugin, fileName);
			bool isMd5CheckNeeded = true;
			if (CheckPluginIsReady())
			{
				CheckRegistry();
			}
			else if (File.Exists(zipFile))
			{
				StartUnzipPlugin(zipFile, isMd5CheckNeeded);
			}
			else
			{
				MultiThreadDownload multiThreadDownload = MultiThreadDownload.Instance();
				// Subscribed before the task starts so that its completion is not missed.
				multiThreadDownload.DownloadItemCompleted += OnDownloadItemCompleted;
				List<MultiThreadDownloadItem> items = multiThreadDownload.GetItems(ResourceClass.Plugins, ResourceType.piTunesZip, TaskState.All);
				MultiThreadDownloadItem multiThreadDownloadItem = null;
				foreach (MultiThreadDownloadItem item in items)
				{
					// An existing task for the same URL is restarted instead of adding a duplicate
					// download.
					if (item.ItemInfo.Url == url)
					{
						multiThreadDownloadItem = item;
						break;
					}
				}
				if (multiThreadDownloadItem == null)
				{
					MultiThreadDownloadItemInfo multiThreadDownloadItemInfo = new MultiThreadDownloadItemInfo();
					multiThreadDownloadItemInfo.SaveFolder = Folder.iTunesPlugin;
					multiThreadDownloadItemInfo.Class = ResourceClass.Plugins;
					multiThreadDownloadItemInfo.Type = ResourceType.piTunesZip;
					multiThreadDownloadItemInfo.Name = fileName;
					for (int i = 1; i <= 2; i++)
					{
						multiThreadDownloadItemInfo.ListUrl.Add(new KeyValuePair<string, string>(url, string.Empty));
					}
					multiThreadDownload.NewTask(multiThreadDownloadItemInfo);
				}
				else
				{
					multiThreadDownloadItem.StartDownload();
				}
			}
		}

		public static void CheckPlugin()
		{
		}

		/// <summary>
		/// The zip path and MD5 flag are passed as a two-element object array to the parameterized
		/// thread start; a call made while extraction is running is dropped.
		/// </summary>
		private static void StartUnzipPlugin(string zipFile, bool checkMd5)
		{
			if (!Utility.CheckThreadIsAlive(_unzipThread))
			{
				_unzipThread = new Thread(ThreadUnzipPlugin);
				_unzipThread.IsBackground = true;
				_unzipThread.Start(new object[2]
				{
					zipFile,
					checkMd5
				});
			}
		}

		/// <summary>
		/// With the MD5 flag set, the lowercase hex MD5 of the zip must appear in its lowercased
		/// path, e.g. "...\plugin_&lt;md5&gt;.zip"; otherwise the zip is deleted and nothing is
		/// extracted.
		/// </summary>
		public static void ThreadUnzipPlugin(object para)
		{
			try
			{
				object[] args = para as object[];
				if (args != null && args.Length >= 2)
				{
					string zipFile = (string)args[0];
					if ((bool)args[1])
					{
						string md5 = Common.GetMd5HexFromFile(zipFile).ToLower();
						if (!zipFile.ToLower().Contains(md5))
						{
							zipFile.DeleteFile();
							CheckPlugin();
							return;
						}
					}
					// Extracts into a sibling folder with a "_" suffix, e.g. "...\x64_", cleared
					// first, so the current plugin folder is replaced only after unzip reports
					// more than 0 entries.
					string tempFolder = iTunesFolderPlugin + "_";
					Utility.DeleteDirectory(tempFolder);
					Folder.CheckFolder(tempFolder);
					if (Utility.unzip(zipFile, tempFolder) > 0)
					{
						if (Directory.Exists(iTunesFolderPlugin))
						{
							Directory.Delete(iTunesFolderPlugin, recursive: true);
						}
						// The old folder is removed and the new one moved into place; only then
						// are the registry entries updated and the plugin marked ready.
						Directory.Move(tempFolder, iTunesFolderPlugin);
						CheckRegistry();
						_pluginReady = true;
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure is logged and _pluginReady keeps its previous value.
				Common.LogException(ex.ToString(), "ThreadUnzipPlugin");
			}
		}
	}
}
