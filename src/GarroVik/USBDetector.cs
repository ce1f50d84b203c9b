/*
 * Keeps adb's vendor list in ~/.android/adb_usb.ini in step with attached USB devices. The
 * found-device callback receives an array of device dictionaries. Each new VendorID other than
 * 0x05ac is appended to both the file and the cached ADBIniContent, and the bundled adb is
 * restarted if any line was added. WriteVidToAdbIni does the same for a single vendor ID without
 * the restart. The lost-device callback only logs.
 */
using System;
using System.IO;
using System.Text;
using Foundation;
using ObjCRuntime;
using System.Runtime.InteropServices;
using Serilog;

namespace GarroVik
{
    public class USBDetector
	{

		#region ADBDelegate

		/// <summary>
		/// The callback signature for native code, with the Cdecl convention. The two fields below
		/// keep these delegate instances referenced for the lifetime of the singleton.
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		internal delegate void USBEventHandler(IntPtr obj);


		private delegate IntPtr USBHandler();

		private USBEventHandler _findUSBDeviceCallback = new USBEventHandler(USBDetector.findUSBDevice);

		private USBEventHandler _lostUSBDeviceCallback = new USBEventHandler(USBDetector.lostUSBDevice);

		[DllImport("/System/Library/Frameworks/AppKit.framework/AppKit", EntryPoint = "NSHomeDirectory")]
		extern static IntPtr NSHomeDirectory();

		private static object _locker = new object();
		private static USBDetector _instance;
		/// <summary>
		/// Double-checked locking: the lock is taken only while the instance is still null.
		/// </summary>
		public static USBDetector ShareInstance
		{
			get
			{
				if (_instance == null) {
					lock (_locker) {
						if (_instance == null) {
							_instance = new USBDetector();
						}
					}
				}
				return USBDetector._instance;
			}
		}

		delegate void USBCallBackHandler (USBEventHandler findCallBack, USBEventHandler lostCallback);

		private USBDetector()
		{
			Common.IsLessOS10x08();
        }

		private static string _ADBIniContent = "";
		public static string ADBIniContent
		{
			get
			{
				// An empty cache triggers a new read on every access, and each read also creates
				// the .android folder. Once the cache is non-empty, the file is not read again.
				if (_ADBIniContent.IsEmpty())
				{
                    var folder = Path.Combine(Foundation.NSString.FromHandle(NSHomeDirectory()), ".android");
                    var adbIniPath = Path.Combine(folder, "adb_usb.ini");
                    Folder.CreateFolder(folder);
					if (File.Exists(adbIniPath))
					{
						_ADBIniContent = File.ReadAllText(adbIniPath);
					}
				}
				return _ADBIniContent;
			}
			set
			{
				_ADBIniContent = value;
			}
		}

        public static bool WriteVidToAdbIni(string vid)
        {
            bool res = false;

			try
            {
				// This check goes through the ADBIniContent getter, which creates the .android
				// folder, so the Append below has a directory to write in.
				if (!vid.Compare("0x05ac") && !ADBIniContent.ContainsEx(vid))
				{
                    var adbIniPath = Path.Combine(Path.Combine(Foundation.NSString.FromHandle(NSHomeDirectory()), ".android"), "adb_usb.ini");

                    var vidLine = vid + "\n";
					ADBIniContent = ADBIniContent + vidLine;

					// FileMode.Append creates the file if it is missing and writes after any
					// existing content.
					using (FileStream streamWriter = new FileStream(adbIniPath, FileMode.Append))
					{
                        byte[] content = Encoding.UTF8.GetBytes(vidLine);
						streamWriter.Write(content, 0, content.Length); 	
						res = true;
					}

                }
            }
			catch (Exception ex)
			{
                Log.Warning(ex, "WriteToADBIni");
			}


            return res;

        }

		private static void catchUSBDevice(NSDictionary[] devices)
        {
			try
			{
				// An empty array does nothing and opens no file.
				if (devices.Length > 0)
				{
                    var adbIniPath = Path.Combine(Path.Combine(Foundation.NSString.FromHandle(NSHomeDirectory()), ".android"), "adb_usb.ini");

					bool reStartAdb = false;
					Folder.CreateFolder(Path.GetDirectoryName(adbIniPath));
					// The file is opened once and all new vendor IDs are appended in one pass.
					using (FileStream streamWriter = new FileStream(adbIniPath, FileMode.Append))
					{
						for (uint i = 0; i < devices.Length; i++)
						{
							string vid = devices[i].ValueForKey(new NSString("VendorID")).ToString();
							if (vid.Compare("0x05ac"))
							{
								continue;
							}

							// The cache is updated per device, so a vendor ID repeated in the same
							// batch is written only once.
							if (ADBIniContent.ContainsEx(vid))
							{
								continue;
							}

							var vidLine = vid + "\n";
							ADBIniContent = ADBIniContent + vidLine;

							byte[] content = Encoding.UTF8.GetBytes(vidLine);
							streamWriter.Write(content, 0, content.Length); //写入内容
							reStartAdb = true;
                        }
					}

					//重启ADB
					if (reStartAdb)
					{
						string adbPath = ResourcesHelper.GetFile("Script", "adb");
						// Runs kill-server, waits one second, then runs start-server. The adb path
						// is single-quoted so spaces in it survive bash.
						string pstr = string.Format("'{0}' kill-server;sleep 1;'{0}' start-server;", adbPath);
						AirHelper.DoTask("/bin/bash", new string[] { "-c", pstr });
					}
				}
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "USBDetector.catchUSBDevice");
            }
        }

		private static void findUSBDevice(IntPtr handle)
		{
			Log.Debug("findUSBDevice");
			// A zero handle is ignored, and a valid one is read as an NSArray of NSDictionary
			// entries.
			if (handle != IntPtr.Zero)
			{
				NSDictionary[] devices = NSArray.ArrayFromHandle<NSDictionary>(handle);
				Log.Debug("USB Info: {0}", devices);

				catchUSBDevice(devices);
			}
		}

		private static void lostUSBDevice(IntPtr handle)
		{
			Log.Debug("lostUSBDevice");
		}

		public void Begin()
		{
		}

        #endregion
    }
}
