/*
 * Drives backup and restore of a connected device, either over a service socket or through a
 * native backup call. mb2_Backup prepares the target folder and writes a fresh info plist through
 * CreateInfoPlist, then chooses backupIosBySystem or BackupOrRestore according to
 * mb2_CheckUseSystemBackup. mb2_Restore validates a status plist in the backup folder, may rewrite
 * it, builds an options dictionary and calls BackupOrRestore in restore mode. BackupOrRestore
 * starts the service, negotiates and exchanges protocol versions, then hands the transfer to
 * Backup. Progress and completion reach callers through the shared backupRestoreArgs and
 * backupRestoreHandler fields, and mb2_SvrClose cancels a session by closing backupSocket.
 */
using quameVik.CoreFoundation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace quameVik.Device
{
	public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
	{
		/// <summary>
		/// Returns true only when the plist named by the string table exists under fullPath, parses
		/// to a dictionary, contains the expected key, and has uniqueID among its values.
		/// ContainsValue is matched against every value in the dictionary, so uniqueID may sit
		/// under any key. Read or parse failures are logged and give false.
		/// </summary>
		private bool CheckPlist(string fullPath, string uniqueID)
		{
			bool result = false;
			try
			{
				string text = Path.Combine(fullPath, StringTable.Get(115816));
				if (File.Exists(text))
				{
					Dictionary<object, object> dictionary = CoreFoundation.ReadPlist_managed(text) as Dictionary<object, object>;
					if (dictionary != null && dictionary.ContainsKey(StringTable.Get(146408)) && dictionary.ContainsValue(uniqueID))
					{
						result = true;
					}
				}
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), StringTable.Get(146528));
			}
			return result;
		}

		/// <summary>
		/// Frames a plist for the backup socket by serializing it to a plist string and encoding it
		/// as UTF-8. It sends the byte length first through MobileBackup2SendCmd, then the payload.
		/// The length is the UTF-8 byte count rather than the character count, so non-ASCII text is
		/// framed correctly. Returns false if either send fails.
		/// </summary>
		private bool MobileBackup2SendRawPlist(int socket, object plist)
		{
			bool result = false;
			string s = CoreFoundation.CreatePlistString(plist);
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			if (MobileBackup2SendCmd(socket, bytes.Length) && MobileBackup2Send(socket, bytes, bytes.Length))
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sends a two-element message and reads the reply. The message is a command string
		/// followed by a dictionary that offers versions 2.0 and 2.1 plus one more entry. The reply
		/// must be an array whose element at index 1 is a dictionary, and success means that
		/// dictionary has the status key set to 0. A reply of any other shape throws, which is
		/// caught below and gives false.
		/// </summary>
		private bool Mobilebackup2VersionExchange(int socket)
		{
			bool result = false;
			try
			{
				Dictionary<object, object> dictionary = new Dictionary<object, object>();
				dictionary.Add(StringTable.Get(146594), new object[]
				{
					2.0,
					2.1
				});
				dictionary.Add(StringTable.Get(145640), StringTable.Get(146648));
				List<object> list2 = new List<object>();
				list2.Add(StringTable.Get(145738));
				list2.Add(dictionary);
				object obj = null;
				if (send_message_managed(socket, list2) && (obj = receive_message(socket)) != null)
				{
					Dictionary<object, object> dictionary2 = (Dictionary<object, object>)(obj as Array).GetValue(1);
					// Convert.ToInt64 accepts the numeric types a plist parser can produce, so a
					// status of 0 compares equal whether it is stored as an int, a long or a
					// double.
					if (dictionary2.ContainsKey(StringTable.Get(146360)) && Convert.ToInt64(dictionary2[StringTable.Get(146360)]) == 0L)
					{
						result = true;
					}
				}
				dictionary.Clear();
				dictionary = null;
				list2.Clear();
				list2 = null;
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), StringTable.Get(146662));
			}
			return result;
		}

		/// <summary>
		/// Runs a whole session over backupSocket. It starts the service with a one-entry options
		/// dictionary, reads the device's first message, negotiates a version, performs the version
		/// exchange, then delegates the transfer to Backup with processType. An empty identifier
		/// falls back to the device's own Identifier. If the service cannot start, the failure goes
		/// to statusCallback through backupRestoreArgs instead of being thrown. The final log line
		/// records result whether or not an exception occurred.
		/// </summary>
		private bool BackupOrRestore(BackupType processType, string rootDir, BackupRestoreHandler statusCallback, string identifier = "", string sourceIdentifier = "", object options = null)
		{
			bool result = false;
			try
			{
				object fromData = null;
				if (string.IsNullOrEmpty(identifier))
				{
					identifier = Identifier;
				}
				if (StartService(StringTable.Get(146756), ref backupSocket, false, new Dictionary<object, object>
				{
					{
						StringTable.Get(146722),
						true
					}
				}))
				{
					fromData = receive_message(backupSocket);
					if (fromData != null)
					{
						// 100 is the value passed to negotiation when the first message is not a
						// list or has fewer than two elements.
						int num = 100;
						if (fromData is IList<object>)
						{
							IList<object> list = fromData as IList<object>;
							if (list.Count >= 2 && list[1] != null)
							{
								// GetInteger parses the element's string form, so the version may
								// arrive as either a number or a string.
								num = Common.GetInteger(list[1].ToString());
							}
							if (list.Count >= 3 && list[2] != null)
							{
								Common.GetInteger(list[2].ToString());
							}
						}
						fromData = Mobilebackup2VersionNegotiate(backupSocket, num);
						if (fromData != null)
						{
							if (Mobilebackup2VersionExchange(backupSocket))
							{
								result = Backup(backupSocket, rootDir, processType, statusCallback, identifier, sourceIdentifier, options);
							}
							// These reports run after the transfer even if the version exchange
							// failed, but only for Backup_Weixin, and always before the socket is
							// closed.
							if (processType == BackupType.Backup_Weixin)
							{
								InstalledPackages(rootDir);
								InstalledApps(rootDir);
								ApplicationInformation(rootDir);
								CheckDownloadingAssets(rootDir);
							}
							CloseSocket(ref backupSocket);
						}
					}
				}
				else
				{
					// backupRestoreArgs is shared state; creating it lazily here lets the error
					// reach the callback even on the first call.
					if (backupRestoreArgs == null)
					{
						backupRestoreArgs = new BackupRestoreEventArgs();
					}
					backupRestoreArgs.Command = processType.ToString();
					backupRestoreArgs.ErrorMsg = StringTable.Get(146806);
					OnHandData(statusCallback);
				}
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), StringTable.Get(146848));
			}
			Common.LogException(StringTable.Get(146874) + result);
			return result;
		}

		/// <summary>
		/// Replaces two fixed files in backupPath with copies of two other files. It first deletes
		/// the targets, then copies each source that exists. The delete has to come first because
		/// File.Copy without overwrite throws when the destination already exists. Delete failures
		/// and copy failures are logged separately, so a failed delete does not stop the copy from
		/// being attempted.
		/// </summary>
		private void CheckweChatFilesPath(string backupPath)
		{
			string path = Path.Combine(backupPath, StringTable.Get(106360));
			string text = Path.Combine(backupPath, StringTable.Get(146940));
			string path2 = Path.Combine(backupPath, StringTable.Get(106390));
			string text2 = Path.Combine(backupPath, StringTable.Get(146980));
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				if (File.Exists(path2))
				{
					File.Delete(path2);
				}
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), StringTable.Get(147016));
			}
			try
			{
				if (File.Exists(text))
				{
					File.Copy(text, path);
				}
				if (File.Exists(text2))
				{
					File.Copy(text2, path2);
				}
			}
			catch (Exception e2)
			{
				Common.LogException(e2.ToString(), StringTable.Get(147078));
			}
		}

		/// <summary>
		/// Follows the same delete-then-copy sequence as CheckweChatFilesPath and writes to the
		/// same two target names, but reads its sources from two different names.
		/// </summary>
		private void CheckiWechatFilesPath(string backupPath)
		{
			string path = Path.Combine(backupPath, StringTable.Get(106360));
			string text = Path.Combine(backupPath, StringTable.Get(147140));
			string path2 = Path.Combine(backupPath, StringTable.Get(106390));
			string text2 = Path.Combine(backupPath, StringTable.Get(147184));
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				if (File.Exists(path2))
				{
					File.Delete(path2);
				}
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), StringTable.Get(147016));
			}
			try
			{
				if (File.Exists(text))
				{
					File.Copy(text, path);
				}
				if (File.Exists(text2))
				{
					File.Copy(text2, path2);
				}
			}
			catch (Exception e2)
			{
				Common.LogException(e2.ToString(), StringTable.Get(147078));
			}
		}

		/// <summary>
		/// Passes OutputApplicationInformation a flag that is true when VersionNumber is at least
		/// 1000, along with ProductVersion, and returns its result. For example, 1230 gives true
		/// and 934 gives false.
		/// </summary>
		private bool ApplicationInformation(string backupPath)
		{
			bool flag = false;
			if (VersionNumber >= 1000)
			{
				flag = true;
			}
			return OutputApplicationInformation(backupPath, flag, ProductVersion);
		}

		/// <summary>
		/// Writes one line per backupFileSizes entry to a fixed file in backupPath, formatting a
		/// relative path with the size. The path is made relative by removing backupPath and any
		/// leading separator, so backupPath C:\b with key C:\b\x\y.db yields x\y.db. Nothing is
		/// written when the map is empty, which leaves any earlier file as it was.
		/// ReadInstalledAppsInfo reads this file back.
		/// </summary>
		private void InstalledApps(string backupPath)
		{
			try
			{
				if (backupFileSizes != null && backupFileSizes.Count > 0)
				{
					string path = Path.Combine(backupPath, StringTable.Get(147224));
					StringBuilder stringBuilder = new StringBuilder();
					foreach (string text in backupFileSizes.Keys)
					{
						stringBuilder.AppendLine(string.Format(StringTable.Get(147268), text.Replace(backupPath, "").TrimStart(new char[]
						{
							Path.DirectorySeparatorChar
						}), backupFileSizes[text]));
					}
					try
					{
						File.WriteAllText(path, stringBuilder.ToString(), Encoding.UTF8);
					}
					catch (Exception e)
					{
						Common.LogException(e.ToString(), StringTable.Get(147286));
					}
				}
			}
			catch (Exception e2)
			{
				Common.LogException(e2.ToString(), StringTable.Get(147354));
			}
		}

		/// <summary>
		/// Refills backupFileSizes from the file that InstalledApps writes, keying each entry by
		/// the relative path combined again with backupPath. Lines that do not split on '|' into
		/// exactly two parts are skipped, and a duplicate path keeps the last line's size. Sizes
		/// are parsed as decimal and truncated, so 1024.9 becomes 1024. An unparsable size throws
		/// and ends the loop, but entries already read stay in the map.
		/// </summary>
		private void ReadInstalledAppsInfo(string backupPath)
		{
			try
			{
				string path = Path.Combine(backupPath, StringTable.Get(147224));
				if (File.Exists(path))
				{
					string[] array = File.ReadAllLines(path);
					for (int i = 0; i < array.Length; i++)
					{
						string[] array2 = array[i].Split(new char[]
						{
							'|'
						}, StringSplitOptions.None);
						if (array2.Length == 2)
						{
							string key = Path.Combine(backupPath, array2[0]);
							long value = 0L;
							value = (long)Convert.ToDecimal(array2[1]);
							backupFileSizes[key] = value;
						}
					}
				}
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), StringTable.Get(147422));
			}
		}

		/// <summary>
		/// True when the device VersionNumber is at least 1230 and the host OS version is below the
		/// version parsed from the string table. Any error, such as an unparsable version string,
		/// gives false.
		/// </summary>
		public bool mb2_CheckUseSystemBackup()
		{
			bool result = false;
			try
			{
				if (VersionNumber >= 1230 && Common.OSVersion < new Version(StringTable.Get(147490)))
				{
					result = true;
				}
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), StringTable.Get(147504));
			}
			return result;
		}

		/// <summary>
		/// Builds the info plist written at the start of a backup. It deletes any existing file,
		/// then collects device properties, a new GUID and the current local time. It adds ICCID
		/// and phone number only when they are non-empty, plus one file read from the device and a
		/// nested dictionary holding up to ten more. Files missing on the device are skipped rather
		/// than failing the build. Returns WritePlist's result, or false on any exception.
		/// </summary>
		private bool CreateInfoPlist(string infoPath)
		{
			bool flag = false;
			try
			{
				if (File.Exists(infoPath))
				{
					File.Delete(infoPath);
				}
				object deviceValue;
				Dictionary<object, object> dictionary = new Dictionary<object, object>();
				dictionary.Add(StringTable.Get(116010), GetDeviceValue(DeviceInfoKey.BuildVersion));
				dictionary.Add(StringTable.Get(115864), deviceName);
				dictionary.Add(StringTable.Get(115890), deviceName);
				// A new GUID is generated on each call, so this value differs between backups of
				// the same device.
				dictionary.Add(StringTable.Get(147558), Guid.NewGuid().ToString(StringTable.Get(53810)));
				if (!string.IsNullOrEmpty(ICCID))
				{
					dictionary.Add(StringTable.Get(147570), ICCID);
				}
				dictionary.Add(StringTable.Get(147584), GetDeviceValue(DeviceInfoKey.InternationalMobileEquipmentIdentity));
				dictionary.Add(StringTable.Get(115918), DateTime.Now);
				deviceValue = GetDeviceValue(DeviceInfoKey.PhoneNumber);
				if (deviceValue != null && deviceValue.ToString().Length > 0)
				{
					dictionary.Add(StringTable.Get(147596), deviceValue.ToString());
				}
				dictionary.Add(StringTable.Get(116040), productType);
				dictionary.Add(StringTable.Get(106674), productVersionText);
				dictionary.Add(StringTable.Get(116068), serialNumber);
				dictionary.Add(StringTable.Get(116098), Identifier);
				dictionary.Add(StringTable.Get(147624), StringTable.Get(147650));
				dictionary.Add(StringTable.Get(147666), GetDeviceValue(DeviceInfoKey.UniqueDeviceID));
				MemoryStream memoryStream = ReadFileFromPhone(mobileAfcHandle, StringTable.Get(147704), null);
				if (memoryStream != null)
				{
					dictionary.Add(StringTable.Get(147756), memoryStream.ToArray());
					memoryStream.Close();
					memoryStream.Dispose();
				}
				memoryStream = null;
				Dictionary<object, object> dictionary2 = new Dictionary<object, object>();
				string[] array = new string[]
				{
					StringTable.Get(147786),
					StringTable.Get(147826),
					StringTable.Get(147854),
					StringTable.Get(147882),
					StringTable.Get(147922),
					StringTable.Get(147958),
					StringTable.Get(147996),
					StringTable.Get(148032),
					StringTable.Get(148076),
					StringTable.Get(148102)
				};
				for (int i = 0; i < array.Length; i++)
				{
					// Each device path is a fixed prefix plus the entry name, and the entry name
					// alone becomes the key in the nested dictionary.
					string text = StringTable.Get(148140) + array[i];
					MemoryStream memoryStream2 = ReadFileFromPhone(mobileAfcHandle, text, null);
					if (memoryStream2 != null)
					{
						dictionary2.Add(array[i], memoryStream2.ToArray());
						memoryStream2.Close();
						memoryStream2.Dispose();
					}
					memoryStream2 = null;
				}
				dictionary.Add(StringTable.Get(148190), dictionary2);
				deviceValue = GetDeviceValue(StringTable.Get(148218), null);
				if (deviceValue != null)
				{
					dictionary.Add(StringTable.Get(148254), deviceValue);
				}
				string iTunesVersionString = iTunesHelper.iTunesVersionString;
				// CompareVer below zero means the helper's version is lower, so the larger of the
				// two is recorded; a helper value of 12.0 against a configured 12.5 records 12.5.
				if (quameVik.CoreFoundation.Common.CompareVer(iTunesVersionString, DeviceIni.GetiTunesVersion()) < 0)
				{
					iTunesVersionString = DeviceIni.GetiTunesVersion();
				}
				dictionary.Add(StringTable.Get(148288), iTunesVersionString);
				flag = CoreFoundation.WritePlist(dictionary, infoPath);
				dictionary2.Clear();
				dictionary2 = null;
				dictionary.Clear();
				dictionary = null;
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), StringTable.Get(148320));
			}
			return flag;
		}

		/// <summary>
		/// Calls the native backup with a path string, the device Identifier and the plist read
		/// from backupPath converted to a CoreFoundation object, passing NotifyBackupProcess for
		/// progress. A fresh backupRestoreArgs is created before the call so that progress lands in
		/// a clean object. At the end, Completed is set and the handler notified whatever the
		/// result.
		/// </summary>
		private bool backupIosBySystem(string backupPath)
		{
			bool result = false;
			try
			{
				IntPtr tStrPath = CoreFoundation.StringToCFString(StringTable.Get(80600));
				IntPtr tStrSourceUUID = CoreFoundation.StringToCFString(Identifier);
				IntPtr ptr = CoreFoundation.CFTypeFromManagedType(CoreFoundation.ReadPlist_managed(backupPath));
				MobileBackup2.BackupNotify func = new MobileBackup2.BackupNotify(NotifyBackupProcess);
				backupRestoreArgs = new BackupRestoreEventArgs();
				kAMDError kAMDError = (kAMDError)Native_MobileBackupV2.Back_Up(tStrPath, tStrSourceUUID, ptr, IntPtr.Zero, func, IntPtr.Zero);
				result = Convert.ToBoolean((kAMDError == kAMDError.kAMDSuccess) ? 1 : 0);
				if (kAMDError != kAMDError.kAMDSuccess)
				{
					Common.LogException(StringTable.Get(148392) + kAMDError);
				}
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), StringTable.Get(148410));
			}
			backupRestoreArgs.Completed = true;
			OnHandData(backupRestoreHandler);
			return result;
		}

		/// <summary>
		/// Progress callback from native code; it stores the reported value in the shared args and
		/// forwards it to backupRestoreHandler.
		/// </summary>
		private void NotifyBackupProcess(IntPtr client, int progress, IntPtr data)
		{
			backupRestoreArgs.Progress = progress;
			OnHandData(backupRestoreHandler);
		}

		/// <summary>
		/// Cancels a running session by setting Cancel and closing backupSocket if it is open. It
		/// sends a final Completed notification only when one has not already been sent, so a
		/// session that has already reported completion is not reported twice.
		/// </summary>
		public void mb2_SvrClose()
		{
			if (backupRestoreArgs != null)
			{
				backupRestoreArgs.Cancel = true;
			}
			if (backupSocket > 0)
			{
				CloseSocket(ref backupSocket);
			}
			if (backupRestoreArgs != null && !backupRestoreArgs.Completed)
			{
				backupRestoreArgs.Completed = true;
				OnHandData(backupRestoreHandler);
			}
		}

		/// <summary>
		/// Entry point for backup. A full backup wipes the folder first, except on the native path,
		/// and folder errors are swallowed so they never abort the call. Only if the info plist is
		/// written does it record the handler, clear backupFileSizes and pick the native or socket
		/// path. EndSync runs even after an exception because the catch does not rethrow.
		/// </summary>
		public bool mb2_Backup(string strBackupFolder, BackupRestoreHandler statusCallback, bool blnIsFullBackup)
		{
			bool result = false;
			StartSync();
			try
			{
				try
				{
					if (blnIsFullBackup && Directory.Exists(strBackupFolder) && !mb2_CheckUseSystemBackup())
					{
						Directory.Delete(strBackupFolder, true);
					}
					Folder.CheckFolder(strBackupFolder);
				}
				catch
				{
				}
				quameVik.CoreFoundation.Common.LogException(string.Format(StringTable.Get(148456), blnIsFullBackup, strBackupFolder), StringTable.Get(148518));
				string text = Path.Combine(strBackupFolder, StringTable.Get(109256));
				if (CreateInfoPlist(text))
				{
					backupRestoreHandler = statusCallback;
					backupFileSizes.Clear();
					if (mb2_CheckUseSystemBackup())
					{
						result = backupIosBySystem(text);
					}
					else
					{
						result = BackupOrRestore(BackupType.Backup, strBackupFolder, statusCallback, Identifier, "", null);
					}
				}
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), StringTable.Get(148542));
			}
			EndSync();
			return result;
		}

		/// <summary>
		/// Entry point for restore; it needs the folder and a status plist inside it. If the
		/// plist's status entry differs from the expected value, the file is copied to a
		/// timestamp-suffixed name and rewritten with that value. The second check continues only
		/// when the in-memory entry matches. If the copy fails, the entry was never changed and the
		/// restore stops; if only the write fails, the restore still goes ahead.
		/// </summary>
		public bool mb2_Restore(string strBackupFolder, BackupRestoreHandler statusCallback, string strPwd, bool blnRestoreSystemFile)
		{
			bool result = false;
			if (Directory.Exists(strBackupFolder))
			{
				string text = Path.Combine(strBackupFolder, StringTable.Get(115816));
				if (File.Exists(text))
				{
					Dictionary<object, object> dictionary = CoreFoundation.ManagedPropertyListFromXMLData(text) as Dictionary<object, object>;
					if (dictionary != null && dictionary.ContainsKey(StringTable.Get(146408)) && dictionary[StringTable.Get(146408)].ToString() != StringTable.Get(146438))
					{
						try
						{
							File.Copy(text, text + DateTime.Now.ToString(StringTable.Get(109184)));
							dictionary[StringTable.Get(146408)] = StringTable.Get(146438);
							CoreFoundation.WritePlist(dictionary, text);
						}
						catch (Exception e)
						{
							Common.LogException(e.ToString(), StringTable.Get(148566));
						}
					}
					if (dictionary != null && dictionary.ContainsKey(StringTable.Get(146408)) && !(dictionary[StringTable.Get(146408)].ToString() != StringTable.Get(146438)))
					{
						string text2 = Path.Combine(strBackupFolder, StringTable.Get(106650));
						if (File.Exists(text2))
						{
							Dictionary<object, object> dictionary2 = CoreFoundation.ManagedPropertyListFromXMLData(text2) as Dictionary<object, object>;
							// A second plist must carry at least one of two id keys, and
							// GetUniqueID decides which of them is used.
							if (dictionary2 != null && (dictionary2.ContainsKey(StringTable.Get(116098)) || dictionary2.ContainsKey(StringTable.Get(147666))))
							{
								string uniqueID = GetUniqueID(dictionary2);
								try
								{
									Dictionary<object, object> dictionary3 = new Dictionary<object, object>();
									// With blnRestoreSystemFile a single option is set; otherwise
									// five flags are read from DeviceIni.
									if (blnRestoreSystemFile)
									{
										dictionary3.Add(StringTable.Get(148638), true);
									}
									else
									{
										bool restoreSystemFiles = DeviceIni.GetRestoreSystemFiles();
										bool restoreDontCopyBackup = DeviceIni.GetRestoreDontCopyBackup();
										bool restorePreserveSettings = DeviceIni.GetRestorePreserveSettings();
										bool restoreShouldReboot = DeviceIni.GetRestoreShouldReboot();
										bool removeItemsNotRestored = DeviceIni.GetRemoveItemsNotRestored();
										dictionary3.Add(StringTable.Get(148684), restoreSystemFiles);
										dictionary3.Add(StringTable.Get(148638), restoreDontCopyBackup);
										dictionary3.Add(StringTable.Get(148724), restorePreserveSettings);
										dictionary3.Add(StringTable.Get(148774), restoreShouldReboot);
										dictionary3.Add(StringTable.Get(148816), removeItemsNotRestored);
									}
									// When a marker file exists in the folder, the options chosen
									// above are replaced by a fixed set of four, though the
									// password below is still added.
									if (File.Exists(Path.Combine(strBackupFolder, StringTable.Get(148864))))
									{
										dictionary3.Clear();
										dictionary3.Add(StringTable.Get(148684), true);
										dictionary3.Add(StringTable.Get(148638), true);
										dictionary3.Add(StringTable.Get(148724), true);
										dictionary3.Add(StringTable.Get(148816), false);
									}
									if (!string.IsNullOrEmpty(strPwd))
									{
										dictionary3.Add(StringTable.Get(82868), strPwd);
									}
									Dictionary<object, object> dictionary4 = new Dictionary<object, object>();
									if (dictionary3.Count > 0)
									{
										// The options are nested under a single key before being
										// passed to BackupOrRestore as its options argument.
										dictionary4.Add(StringTable.Get(148890), dictionary3);
									}
									result = BackupOrRestore(BackupType.Restore, strBackupFolder, statusCallback, Identifier, uniqueID, dictionary4);
								}
								catch (Exception e2)
								{
									Debug.Print(e2.ToString());
									Common.LogException(e2.ToString(), StringTable.Get(148908));
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Prefers the first id key's value and falls back to the second key only when that value
		/// is absent or empty. The fallback is truncated to 40 characters, so a 44-character value
		/// keeps only its first 40. A null dict gives an empty string.
		/// </summary>
		private string GetUniqueID(Dictionary<object, object> dict)
		{
			string result = "";
			if (dict == null)
			{
				return result;
			}
			if (dict.ContainsKey(StringTable.Get(147666)))
			{
				result = dict[StringTable.Get(147666)].ToString();
			}
			if (result.Length <= 0 && dict.ContainsKey(StringTable.Get(116098)))
			{
				result = dict[StringTable.Get(116098)].ToString();
				if (result.Length > 40)
				{
					result = result.Substring(0, 40);
				}
			}
			return result;
		}

		/// <summary>
		/// Calls the two-argument mb2_Check_Decrypted with false as its second argument.
		/// </summary>
		public static bool mb2_Check_Decrypted(string strBackupFolder)
		{
			return mb2_Check_Decrypted(strBackupFolder, false);
		}
	}
}
