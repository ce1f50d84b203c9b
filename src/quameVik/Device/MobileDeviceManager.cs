/*
 * Tracks iOS devices and turns native connect and disconnect callbacks into .NET events plus a
 * shared list of connected device objects. There are two listening paths. StartListen subscribes
 * through MobileDeviceApi on a dedicated thread that may block in a CoreFoundation run loop.
 * StartListenEx registers one callback with libMobileDevice.dll. In both, an add notification
 * starts a BackgroundWorker that connects, retries while ConnectFailed handlers ask for it, adds
 * the device to connectedDevices and then raises ConnectionChanged; a remove notification drops
 * the device, raises ConnectionChanged and detaches that worker. Recovery and DFU callbacks only
 * wrap the native ref and raise their own events.
 */
using quameVik;
using quameVik.CoreFoundation;
using MobileDeviceInterop;
using RuntimeSupport;
using StringResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace quameVik.Device
{
	/// <summary>
	/// Usable through the lazily created Instance(), though the public constructor also allows
	/// separate instances; the static listening flag is shared by all of them.
	/// </summary>
	public class MobileDeviceManager : IMobileDeviceManager
	{
		/// <summary>
		/// Connect worker per native device ref from the StartListen path, so a disconnect can
		/// detach the handlers of the worker started for the same ref.
		/// </summary>
		private Dictionary<IntPtr, BackgroundWorker> deviceRefWorkers;

		/// <summary>
		/// The native callbacks are kept in fields so the delegates stay reachable for as long as
		/// native code may call them.
		/// </summary>
		private DeviceNotificationCallback deviceNotificationCallback;

		private RecoveryNotificationCallback recoveryConnectedCallback;

		private RecoveryNotificationCallback recoveryDisconnectedCallback;

		private DFUNotificationCallback dfuConnectedCallback;

		private DFUNotificationCallback dfuDisconnectedCallback;

		/// <summary>
		/// Also serves as the lock object for every access to the list's contents inside this
		/// class.
		/// </summary>
		private List<iPhoneDevice> connectedDevices;

		private IntPtr notificationHandle;

		public event EventHandler DetectDevice;

		public event EventHandler<ConnectFailedEventArgs> ConnectFailed;

		public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

		public event EventHandler<RecoveryConnectionChangedEventArgs> RecoveryConnectionChanged;

		public event EventHandler<DFUConnectionChangedEventArgs> DFUConnectionChanged;

		/// <summary>
		/// Static, so only the first StartListen call in the process starts a listener thread,
		/// whichever instance makes it.
		/// </summary>
		private static bool listening = false;

		private static object instanceLock = new object();

		private static MobileDeviceManager instance;

		public const string PathLibMobile = "libMobileDevice.dll";

		private DeviceNotificationCallbackEx notificationCallbackEx;

		/// <summary>
		/// Connect worker per udid for the StartListenEx path, the counterpart of deviceRefWorkers.
		/// </summary>
		private Dictionary<string, BackgroundWorker> udidWorkers;

		[DllImport("libMobileDevice.dll", EntryPoint = "do_initialize", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DoInitialize(DeviceNotificationCallbackEx callback, IntPtr context);

		static MobileDeviceManager()
		{
			RuntimeSetup.Initialize();
		}

		public MobileDeviceManager()
		{
			RuntimeSetup.Initialize();
			deviceRefWorkers = new Dictionary<IntPtr, BackgroundWorker>();
			notificationHandle = IntPtr.Zero;
			udidWorkers = new Dictionary<string, BackgroundWorker>();
			connectedDevices = new List<iPhoneDevice>();
		}

		public void StartListen()
		{
			// Later calls return without effect once the flag is set; nothing here clears it
			// again.
			if (!listening)
			{
				listening = true;
				Thread thread = new Thread(ListenProc);
				thread.IsBackground = true;
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
			}
		}

		/// <summary>
		/// Runs on the background STA thread. If the support directory is missing it returns before
		/// subscribing, so no device events are ever raised.
		/// </summary>
		private void ListenProc(object state)
		{
			try
			{
				Console.WriteLine(CoreFoundation.InitDllSuccess);
				if (!Directory.Exists(iTunesHelper.AppleMobileDeviceSupport))
				{
					return;
				}
				deviceNotificationCallback = new DeviceNotificationCallback(OnDeviceNotification);
				recoveryConnectedCallback = new RecoveryNotificationCallback(OnRecoveryConnected);
				recoveryDisconnectedCallback = new RecoveryNotificationCallback(OnRecoveryDisconnected);
				dfuConnectedCallback = new DFUNotificationCallback(OnDFUConnected);
				dfuDisconnectedCallback = new DFUNotificationCallback(OnDFUDisconnected);
				try
				{
					// Receives the subscription handle, which is copied to notificationHandle only
					// after both registrations succeed so the finalizer has it to unsubscribe.
					IntPtr value = IntPtr.Zero;
					int num = 1;
					kAMDError kAMDError = (kAMDError)MobileDeviceApi.AMDeviceNotificationSubscribe(deviceNotificationCallback, 0u, (uint)num, 0u, ref value);
					if (kAMDError != 0)
					{
						deviceNotificationCallback = null;
						// A nonzero error code aborts the listener: the outer catch logs the
						// exception and the thread ends with no recovery or DFU registration.
						throw new Exception(StringTable.Get(170930) + kAMDError);
					}
					IntPtr zero = default(IntPtr);
					kAMDError = (kAMDError)MobileDeviceApi.AMRestoreRegisterForDeviceNotifications(dfuConnectedCallback, recoveryConnectedCallback, dfuDisconnectedCallback, recoveryDisconnectedCallback, 0u, ref zero);
					if (kAMDError != 0)
					{
						recoveryConnectedCallback = null;
						recoveryDisconnectedCallback = null;
						throw new Exception(StringTable.Get(171030) + kAMDError);
					}
					notificationHandle = value;
					// When a run loop is required this call blocks the listener thread for as long
					// as the loop runs, so callbacks can be delivered on it.
					if (MobileDeviceApi.RequiresRunLoop())
					{
						CoreFoundation.CFRunLoopRun();
					}
				}
				catch (DllNotFoundException ex2)
				{
					Common.LogException(ex2.ToString(), StringTable.Get(171150));
				}
			}
			catch (Exception ex3)
			{
				Common.LogException(ex3.ToString(), StringTable.Get(171234));
			}
		}

		/// <summary>
		/// Unsubscribes only if the subscription handle was stored and not later cleared by a
		/// notification of an unknown kind.
		/// </summary>
		~MobileDeviceManager()
		{
			if (notificationHandle != IntPtr.Zero)
			{
				MobileDeviceApi.AMDeviceNotificationUnsubscribe(notificationHandle);
				notificationHandle = IntPtr.Zero;
			}
			deviceNotificationCallback = null;
		}

		/// <summary>
		/// Returns the live list, not a copy; callers that iterate it should lock on it as this
		/// class does.
		/// </summary>
		public List<iPhoneDevice> ConnectedDevices
		{
			get
			{
				return connectedDevices;
			}
		}

		/// <summary>
		/// Case-insensitive match by lowercasing both sides; the first match wins and null is
		/// returned when none matches.
		/// </summary>
		public iPhoneDevice DeviceWithIdentifier(string identifier)
		{
			iPhoneDevice result = null;
			lock (connectedDevices)
			foreach (iPhoneDevice connectedDevice in ConnectedDevices)
			{
				if (connectedDevice.Identifier.ToLower() == identifier.ToLower())
				{
					result = connectedDevice;
					break;
				}
			}
			return result;
		}

		public iPhoneDevice DeviceWithDeviceRef(IntPtr deviceRef)
		{
			iPhoneDevice result = null;
			lock (connectedDevices)
			foreach (iPhoneDevice connectedDevice in ConnectedDevices)
			{
				if (connectedDevice.DeviceRef == deviceRef)
				{
					result = connectedDevice;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the result of Disconnect, or false when no device has that identifier; the
		/// device is removed from the list whatever Disconnect returns.
		/// </summary>
		public bool RemoveDeviceWithIdentifier(string identifier)
		{
			bool result = false;
			iPhoneDevice iPhoneDevice = DeviceWithIdentifier(identifier);
			if (iPhoneDevice != null)
			{
				result = iPhoneDevice.Disconnect();
				lock (connectedDevices) ConnectedDevices.Remove(iPhoneDevice);
			}
			return result;
		}

		public bool RemoveDeviceWithDeviceRef(IntPtr deviceRef)
		{
			bool result = false;
			iPhoneDevice iPhoneDevice = DeviceWithDeviceRef(deviceRef);
			if (iPhoneDevice != null)
			{
				result = iPhoneDevice.Disconnect();
				lock (connectedDevices) ConnectedDevices.Remove(iPhoneDevice);
			}
			return result;
		}

		/// <summary>
		/// Disconnects the instance even when it is not in the list; only the removal is
		/// conditional.
		/// </summary>
		public bool RemoveDeviceWithDeviceInstance(iPhoneDevice deviceInstance)
		{
			bool result = false;
			if (deviceInstance != null)
			{
				result = deviceInstance.Disconnect();
				lock (connectedDevices)
				if (ConnectedDevices.Contains(deviceInstance))
				{
					ConnectedDevices.Remove(deviceInstance);
				}
			}
			return result;
		}

		/// <summary>
		/// Called by native code for each device notification in the StartListen path, so it must
		/// return quickly; the connect itself runs on a BackgroundWorker.
		/// </summary>
		private void OnDeviceNotification(ref DeviceNotificationInfo info)
		{
			Console.WriteLine(string.Format(StringTable.Get(171358), info.NotificationID.ToString().PadLeft(10, ' '), info.Message.ToString().PadLeft(10, ' '), info.DeviceRef.ToString().PadLeft(15, ' ')));
			switch (info.Message)
			{
			case ConnectNotificationMessage.Connected:
			{
				ConnectMode arg = ConnectMode.USB;
				try
				{
					// A Wi-Fi interface ends the case here, so wireless connections raise no
					// DetectDevice and start no worker. If the query throws, the default USB mode
					// is used and connecting goes ahead.
					arg = (ConnectMode)MobileDeviceApi.AMDeviceGetInterfaceType(info.DeviceRef);
					if (arg == ConnectMode.WIFI)
					{
						break;
					}
				}
				catch (Exception ex)
				{
					Common.LogException(ex.ToString(), StringTable.Get(171390));
				}
				if (this.DetectDevice != null)
				{
					this.DetectDevice(this, EventArgs.Empty);
				}
				BackgroundWorker backgroundWorker = new BackgroundWorker();
				backgroundWorker.DoWork += ConnectWorker_DoWork;
				backgroundWorker.RunWorkerCompleted += ConnectWorker_RunWorkerCompleted;
				// Replaces any earlier worker stored for the same ref.
				deviceRefWorkers[info.DeviceRef] = backgroundWorker;
				// The notification struct is boxed into the argument array, so the worker gets a
				// copy of it.
				backgroundWorker.RunWorkerAsync(new object[2]
				{
					info,
					arg
				});
				break;
			}
			case ConnectNotificationMessage.Disconnected:
			{
				iPhoneDevice iPhoneDevice = DeviceWithDeviceRef(info.DeviceRef);
				if (iPhoneDevice == null)
				{
					// An unknown ref ends here, so its worker entry stays in deviceRefWorkers.
					break;
				}
				OnRemoveDevice(iPhoneDevice, info.NotificationID);
				BackgroundWorker backgroundWorker2 = deviceRefWorkers[info.DeviceRef];
				// Detaching RunWorkerCompleted means a worker still connecting this ref will not
				// report through ConnectWorker_RunWorkerCompleted; removing DoWork has no effect
				// on a worker already running.
				if (backgroundWorker2 != null)
				{
					backgroundWorker2.DoWork -= ConnectWorker_DoWork;
					backgroundWorker2.RunWorkerCompleted -= ConnectWorker_RunWorkerCompleted;
				}
				if (deviceRefWorkers.ContainsKey(info.DeviceRef))
				{
					deviceRefWorkers.Remove(info.DeviceRef);
				}
				break;
			}
			default:
				notificationHandle = IntPtr.Zero;
				break;
			}
		}

		private void ConnectWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// The argument order, info then mode, must match the array built in
				// OnDeviceNotification.
				DeviceNotificationInfo info = (DeviceNotificationInfo)(e.Argument as object[])[0];
				ConnectMode connMode = (ConnectMode)(e.Argument as object[])[1];
				DateTime now = DateTime.Now;
				// An instance already in the list for this ref is reconnected rather than
				// replaced.
				iPhoneDevice iPhoneDevice = DeviceWithDeviceRef(info.DeviceRef);
				ConnectFailedEventArgs connectFailedEventArgs;
				// A success adds the device and ends the loop. Too-low iTunes is logged and ends
				// it without ConnectFailed. Any other error raises ConnectFailed with the device
				// as sender, and the loop repeats only when a handler sets Retry.
				do
				{
					if (iPhoneDevice != null)
					{
						iPhoneDevice.Reconnect(info.DeviceRef, connMode);
					}
					else
					{
						iPhoneDevice = new iPhoneDevice(info.DeviceRef, connMode);
					}
					if (iPhoneDevice.ConnectError == kAMDError.kAMDSuccess)
					{
						lock (connectedDevices) ConnectedDevices.Add(iPhoneDevice);
						break;
					}
					if (iPhoneDevice.ConnectError == kAMDError.kAMDiTunesVersionTooLow)
					{
						Common.LogException(string.Format(StringTable.Get(170046), iPhoneDevice.Identifier, iPhoneDevice.ConnectError.ToString()));
						break;
					}
					connectFailedEventArgs = new ConnectFailedEventArgs(iPhoneDevice.ConnectError);
					if (this.ConnectFailed != null)
					{
						this.ConnectFailed(iPhoneDevice, connectFailedEventArgs);
					}
				}
				while (connectFailedEventArgs.Retry);
				Console.WriteLine(StringTable.Get(171462) + new TimeSpan(DateTime.Now.Ticks - now.Ticks).TotalMilliseconds);
				// NotificationID is boxed as a uint here because ConnectWorker_RunWorkerCompleted
				// unboxes it with a uint cast.
				e.Result = new object[2]
				{
					iPhoneDevice,
					info.NotificationID
				};
			}
			catch (Exception ex)
			{
				// After an exception e.Result stays null, so the completion handler fails on its
				// cast, logs that, and raises no ConnectionChanged.
				Common.LogException(ex.ToString(), StringTable.Get(171482));
			}
		}

		private void ConnectWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				iPhoneDevice arg = (e.Result as object[])[0] as iPhoneDevice;
				uint notificationID = (uint)(e.Result as object[])[1];
				// Any error left after the loop, for example a declined retry or
				// kAMDiTunesVersionTooLow, is reported as kDisConnected with the failed device
				// instance.
				DeviceAction action = ((arg.ConnectError == kAMDError.kAMDSuccess) ? DeviceAction.kConnected : DeviceAction.kDisConnected);
				if (this.ConnectionChanged != null)
				{
					this.ConnectionChanged(this, new ConnectionChangedEventArgs(arg, notificationID, action));
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), StringTable.Get(171542));
			}
		}

		/// <summary>
		/// Removes the device before raising the event and disconnects it only afterwards, so
		/// listeners still get a device that has not yet been disconnected.
		/// </summary>
		public void OnRemoveDevice(iPhoneDevice device, uint notificationID)
		{
			if (device != null)
			{
				lock (connectedDevices) ConnectedDevices.Remove(device);
				if (this.ConnectionChanged != null)
				{
					this.ConnectionChanged(this, new ConnectionChangedEventArgs(device, notificationID, DeviceAction.kDisConnected));
				}
				device.Disconnect();
			}
		}

		/// <summary>
		/// Only raises the event; recovery devices are not kept in any list.
		/// </summary>
		public void OnRemoveDeviceRecovery(iPhoneRecoveryDevice device)
		{
			if (device != null && this.RecoveryConnectionChanged != null)
			{
				this.RecoveryConnectionChanged(this, new RecoveryConnectionChangedEventArgs(device, DeviceAction.kDisConnected));
			}
		}

		/// <summary>
		/// Writes a multi-line property dump to the console, one labelled line per property, then
		/// reports the connection.
		/// </summary>
		private void OnRecoveryConnected(IntPtr deviceRef)
		{
			iPhoneRecoveryDevice iPhoneRecoveryDevice = new iPhoneRecoveryDevice(deviceRef);
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(StringTable.Get(171628) + iPhoneRecoveryDevice.DeviceID);
			stringBuilder.AppendLine(StringTable.Get(171652) + iPhoneRecoveryDevice.DeviceName);
			stringBuilder.AppendLine(StringTable.Get(171680) + iPhoneRecoveryDevice.DeviceType);
			stringBuilder.AppendLine(StringTable.Get(171708) + iPhoneRecoveryDevice.ECID);
			stringBuilder.AppendLine(StringTable.Get(171724) + iPhoneRecoveryDevice.IMEI);
			stringBuilder.AppendLine(StringTable.Get(171740) + iPhoneRecoveryDevice.LocationID);
			stringBuilder.AppendLine(StringTable.Get(171768) + iPhoneRecoveryDevice.ProductID);
			stringBuilder.AppendLine(StringTable.Get(171794) + iPhoneRecoveryDevice.ProductType);
			stringBuilder.AppendLine(StringTable.Get(171824) + iPhoneRecoveryDevice.SerialNumber);
			stringBuilder.AppendLine(StringTable.Get(171856) + iPhoneRecoveryDevice.TypeID);
			stringBuilder.AppendLine(StringTable.Get(171876) + iPhoneRecoveryDevice.Version);
			Console.WriteLine(stringBuilder.ToString());
			if (this.RecoveryConnectionChanged != null)
			{
				this.RecoveryConnectionChanged(this, new RecoveryConnectionChangedEventArgs(iPhoneRecoveryDevice, DeviceAction.kConnected));
			}
		}

		private void OnRecoveryDisconnected(IntPtr deviceRef)
		{
			// Listeners get a new wrapper built from the ref, not an instance kept from the
			// connect callback.
			iPhoneRecoveryDevice iPhoneRecoveryDevice = new iPhoneRecoveryDevice(deviceRef);
			if (this.RecoveryConnectionChanged != null)
			{
				this.RecoveryConnectionChanged(this, new RecoveryConnectionChangedEventArgs(iPhoneRecoveryDevice, DeviceAction.kDisConnected));
			}
		}

		private void OnDFUConnected(IntPtr deviceRef)
		{
			// Same dump as for recovery devices but without the IMEI, serial number and version
			// lines.
			iPhoneDFUDevice iPhoneDFUDevice = new iPhoneDFUDevice(deviceRef);
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(StringTable.Get(171628) + iPhoneDFUDevice.DeviceID);
			stringBuilder.AppendLine(StringTable.Get(171652) + iPhoneDFUDevice.DeviceName);
			stringBuilder.AppendLine(StringTable.Get(171680) + iPhoneDFUDevice.DeviceType);
			stringBuilder.AppendLine(StringTable.Get(171708) + iPhoneDFUDevice.ECID);
			stringBuilder.AppendLine(StringTable.Get(171740) + iPhoneDFUDevice.LocationID);
			stringBuilder.AppendLine(StringTable.Get(171768) + iPhoneDFUDevice.ProductID);
			stringBuilder.AppendLine(StringTable.Get(171794) + iPhoneDFUDevice.ProductType);
			stringBuilder.AppendLine(StringTable.Get(171856) + iPhoneDFUDevice.TypeID);
			Console.WriteLine(stringBuilder.ToString());
			if (this.DFUConnectionChanged != null)
			{
				this.DFUConnectionChanged(this, new DFUConnectionChangedEventArgs(iPhoneDFUDevice, DeviceAction.kConnected));
			}
		}

		private void OnDFUDisconnected(IntPtr deviceRef)
		{
			iPhoneDFUDevice iPhoneDFUDevice = new iPhoneDFUDevice(deviceRef);
			Debug.Print(iPhoneDFUDevice.DeviceID);
			if (this.DFUConnectionChanged != null)
			{
				this.DFUConnectionChanged(this, new DFUConnectionChangedEventArgs(iPhoneDFUDevice, DeviceAction.kDisConnected));
			}
		}

		public static MobileDeviceManager Instance()
		{
			// Double-checked locking: the unlocked test skips the lock once the instance exists,
			// and the second test inside the lock stops two racing threads from each creating one.
			if (instance == null)
			{
				lock (instanceLock)
				{
					if (instance == null)
					{
						instance = new MobileDeviceManager();
					}
				}
			}
			return instance;
		}

		/// <summary>
		/// Does not check or set the listening flag, so nothing here stops both listening paths
		/// from being active at once.
		/// </summary>
		public void StartListenEx()
		{
			// The callback is stored in a field so the delegate stays reachable while the native
			// library holds it.
			notificationCallbackEx = OnDeviceNotificationCallback;
			DoInitialize(notificationCallbackEx, IntPtr.Zero);
		}

		public iPhoneDevice DeviceWithDeviceID(string udid)
		{
			iPhoneDevice result = null;
			lock (connectedDevices)
			foreach (iPhoneDevice connectedDevice in ConnectedDevices)
			{
				// Exact, case-sensitive match on DeviceID, unlike the lowercased comparison in
				// DeviceWithIdentifier.
				if (!(connectedDevice.DeviceID != udid))
				{
					result = connectedDevice;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// In this path the mode is always USB; no interface type is queried.
		/// </summary>
		public void OnDeviceNotificationCallback(ConnectionStatus status, string deviceName, string udid, IntPtr callback)
		{
			switch (status)
			{
			case ConnectionStatus.DEVICE_ADD:
			{
				ConnectMode arg = ConnectMode.USB;
				if (this.DetectDevice != null)
				{
					this.DetectDevice(this, EventArgs.Empty);
				}
				BackgroundWorker backgroundWorker = new BackgroundWorker();
				backgroundWorker.DoWork += ConnectWorkerEx_DoWork;
				backgroundWorker.RunWorkerCompleted += ConnectWorker_RunWorkerCompleted;
				udidWorkers[udid] = backgroundWorker;
				// The argument order, udid then name then mode, must match the reads in
				// ConnectWorkerEx_DoWork.
				backgroundWorker.RunWorkerAsync(new object[3]
				{
					udid,
					deviceName,
					arg
				});
				break;
			}
			case ConnectionStatus.DEVICE_REMOVE:
			{
				iPhoneDevice iPhoneDevice = DeviceWithDeviceID(udid);
				if (iPhoneDevice == null)
				{
					// An unknown udid ends here and leaves its worker entry in udidWorkers.
					break;
				}
				// This notification carries no notification ID, so 0 is reported.
				OnRemoveDevice(iPhoneDevice, 0u);
				// Looked up with the indexer, so this expects a worker stored for the udid by an
				// earlier add.
				BackgroundWorker backgroundWorker2 = udidWorkers[udid];
				if (backgroundWorker2 != null)
				{
					backgroundWorker2.DoWork -= ConnectWorkerEx_DoWork;
					backgroundWorker2.RunWorkerCompleted -= ConnectWorker_RunWorkerCompleted;
				}
				if (udidWorkers.ContainsKey(udid))
				{
					udidWorkers.Remove(udid);
				}
				break;
			}
			default:
				notificationHandle = IntPtr.Zero;
				break;
			}
		}

		private void ConnectWorkerEx_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				object[] args = e.Argument as object[];
				string udid = args[0] as string;
				string deviceName = args[1] as string;
				ConnectMode connMode = (ConnectMode)args[2];
				DateTime now = DateTime.Now;
				iPhoneDevice iPhoneDevice = DeviceWithDeviceID(udid);
				ConnectFailedEventArgs connectFailedEventArgs;
				do
				{
					// An existing instance whose last connect succeeded is reused as it is.
					if (iPhoneDevice == null || iPhoneDevice.ConnectError != kAMDError.kAMDSuccess)
					{
						// In this path a new instance is created for each attempt, so a retry
						// connects again instead of re-reading the previous error.
						iPhoneDevice = new iPhoneDevice("", udid, deviceName);
					}
					if (iPhoneDevice.ConnectError == kAMDError.kAMDSuccess)
					{
						lock (connectedDevices) ConnectedDevices.Add(iPhoneDevice);
						break;
					}
					if (iPhoneDevice.ConnectError == kAMDError.kAMDiTunesVersionTooLow)
					{
						Common.LogException(string.Format(StringTable.Get(170046), iPhoneDevice.Identifier, iPhoneDevice.ConnectError.ToString()));
						break;
					}
					connectFailedEventArgs = new ConnectFailedEventArgs(iPhoneDevice.ConnectError);
					if (this.ConnectFailed != null)
					{
						this.ConnectFailed(iPhoneDevice, connectFailedEventArgs);
					}
				}
				while (connectFailedEventArgs.Retry);
				Debug.Print(StringTable.Get(171462) + new TimeSpan(DateTime.Now.Ticks - now.Ticks).TotalMilliseconds);
				// 0u keeps the boxed value a uint, which the uint unboxing cast in
				// ConnectWorker_RunWorkerCompleted requires; a plain 0 would box an int and that
				// cast would throw.
				e.Result = new object[2]
				{
					iPhoneDevice,
					0u
				};
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), StringTable.Get(171482));
			}
		}
	}
}
