/*
 * Watches the macOS general pasteboard and moves text between it and a connected device. A monitor
 * timer (StartMonitor, ResumeMonitor) compares ChangeCount every 2 seconds and reports new text or
 * TIFF images through listenAction. A separate polling timer (StartPolling) does the same check
 * for text only and sends it to the first highlighted device whose mirror is running. Device text
 * is written back by SaveContentToPasteboard or SyncToPasteboard, which also move both stored
 * change counts so neither timer treats that write as a local copy. One lazily created instance is
 * reached through ShareWatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppKit;
using Foundation;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// Deriving from NSObject provides the InvokeOnMainThread and BeginInvokeOnMainThread calls
    /// used to move pasteboard work onto the main thread.
    /// </summary>
    public class PasteboardWatcher : NSObject
    {
        AirSocket socketObj;
        static PasteboardWatcher share;
        /// <summary>
        /// Guards the lazy creation of share.
        /// </summary>
        static object lockObj = new object();
        NSPasteboard generalPasteboard;
        NSTimer timer;
        NSTimer timerMonitor;
        /// <summary>
        /// First argument is 1 when the content fits the sync limit and 2 when it is too large; the
        /// second is 0 for text and 1 for image; the third is the string, the NSData or null.
        /// </summary>
        Action<int, int, object> listenAction;
        /// <summary>
        /// Seen by the polling timer only, while monitorChangeCount is seen by the monitor timer,
        /// so each timer detects changes independently.
        /// </summary>
        nint currentChangeCount = 0;
        nint monitorChangeCount = 0;
        /// <summary>
        /// Last text written to the pasteboard for each device ID, read back by
        /// GetPasteboardContent.
        /// </summary>
        Dictionary<string, string> currentPasteboardString;
        bool bDisposed = false;

        public static PasteboardWatcher ShareWatcher
        {
            get
            {
                // The lock makes concurrent first calls create a single instance.
                lock (lockObj)
                {
                    if (share == null)
                        share = new PasteboardWatcher();
                }

                return share;
            }
        }

        PasteboardWatcher()
        {
            this.currentPasteboardString = new Dictionary<string, string>();
            // The pasteboard is only fetched when the instance is built on the main thread;
            // otherwise generalPasteboard stays null and CanCheckPasteboard and the write paths
            // skip their work.
            if (NSThread.IsMain)
            {
                try
                {
                    this.generalPasteboard = NSPasteboard.GeneralPasteboard;
                    // Seeding the count means content already on the pasteboard at startup is not
                    // synced on the first tick.
                    this.currentChangeCount = this.generalPasteboard.ChangeCount;
                }
                catch (Exception e)
                {
                    Log.Warning(e, "NSPasteboard.GeneralPasteboard Exception!");
                }
            }
        }

        public void StartMonitor(Action<int, int, object> listenAction)
        {
            // A second call while the monitor runs is ignored and keeps the first callback.
            if (this.timerMonitor != null)
                return;

            // Clearing the flag lets a monitor stopped with StopMonitor(true) start again.
            this.bDisposed = false;
            this.listenAction = listenAction;
            ResumeMonitor();
        }

        public void GetPasteboardData()
        {
            // Content carrying the dragging key is not reported.
            if (this.generalPasteboard.GetStringForType(AirHelper.DraggingPasteboardKey).IsNotEmpty())
                return;
            
            var strType = NSPasteboard.NSStringType.ToString(); //public.utf32-plain-text  public.tiff

            var clipboardstring = this.generalPasteboard.GetStringForType(strType);
            if(clipboardstring.IsNotEmpty()){
			 	// With a limit of 1000, a 1200-character string produces (2, 0, null). Text and
			 	// image are checked separately, so one change can raise two callbacks.
			 	if (clipboardstring.Length <= AirConfig.Shares.PasteboardDataSyncMaxLength)
                {
                    listenAction?.Invoke(1, 0, clipboardstring);  //string
                }
				else
                {
                    listenAction?.Invoke(2, 0, null);   //悄悄提示 文本超过可发送的长度
                }
            }
            var imageData = generalPasteboard.GetDataForType(NSPasteboard.NSTiffType.ToString());
            if (imageData != null && imageData.Length > 0)
            {
				if (imageData.Length <= AirConfig.Shares.PasteboardDataSyncMaxLength)
                {
                    listenAction?.Invoke(1, 1, imageData);   //image
                }
				else
                {
                    listenAction?.Invoke(2, 1, null);  //悄悄提示 图片超过可发送的大小
                }
            }
        }

        public void ResumeMonitor()
        {
            if (this.bDisposed)    // 如果被 Dispose 了无法再启动了，只能重新初始化
                return;

            // The timer is scheduled on the current run loop, so the call is moved to the main
            // thread first.
            if (!NSThread.IsMain)
            {
                this.InvokeOnMainThread(ResumeMonitor);
                return;
            }

            //reset count
            this.monitorChangeCount = this.generalPasteboard.ChangeCount;
            this.timerMonitor = NSTimer.CreateRepeatingScheduledTimer(2, this.CheckPasteboardCount);
            this.timerMonitor.Run(NSRunLoopMode.ModalPanel);
        }

        /// <summary>
        /// Decides what to do before the key action runs: drag content calls sendKeyAction at once;
        /// oversized text or image goes to action together with sendKeyAction, with true marking an
        /// image; anything else calls sendKeyAction.
        /// </summary>
        public void CheckPasteboard(Action<NSData, bool, Action> action = null, Action sendKeyAction = null)
        {
            var drag = this.generalPasteboard.GetDataForType(AirHelper.DraggingPasteboardKey);
            if (drag != null)
            {
                drag?.DisposeEx();
                sendKeyAction?.Invoke();
                return;
            }
            
            var textData = this.generalPasteboard.GetDataForType(NSPasteboard.NSStringType.ToString());
            if (textData != null)
            {
                // Text size is taken from the length of the NSData's string form.
                if (textData.ToString().Length > AirConfig.Shares.PasteboardDataSyncMaxLength)
                {
                    action?.Invoke(textData, false, sendKeyAction);
                    return;
                }
            }

            var imageData = this.generalPasteboard.GetDataForType(NSPasteboard.NSTiffType.ToString());
            if (imageData != null && imageData.Length > 0 && imageData.Length > AirConfig.Shares.PasteboardDataSyncMaxLength)
            {
                action?.Invoke(imageData, true, sendKeyAction);
                return;
            }

            sendKeyAction?.Invoke();
        }

        /// <summary>
        /// StopMonitor(true) blocks ResumeMonitor until StartMonitor runs again; without it the
        /// monitor is only paused.
        /// </summary>
        public void StopMonitor(bool? disposed = null)
        {
            if (disposed == true)
                this.bDisposed = true;

            if (this.timerMonitor != null)
            {
                this.timerMonitor.Invalidate();
                this.timerMonitor.Dispose();
                // Clearing the field lets StartMonitor and ResumeMonitor create a new timer.
                this.timerMonitor = null;
            }
        }

        public void StartPolling(AirSocket socket)
        {
            // The socket is replaced even when the timer already runs, so a later call retargets
            // the sync.
            this.socketObj = socket;
            
            if (this.timer != null)
            {
                return;
            }
            this.timer = NSTimer.CreateRepeatingScheduledTimer(2, this.CheckPasteboardTimer);
            this.timer.Run(NSRunLoopMode.ModalPanel);
        }

        /// <summary>
        /// Stops only the polling timer; the monitor timer is stopped by StopMonitor.
        /// </summary>
        public void Stop()
        {
            if (this.timer != null)
            {
                this.timer.Invalidate();
                this.timer.Dispose();
                this.timer = null;
            }
        }

		/// <summary>
		/// Syncing needs a live socket, a pasteboard and AutoSyncPasteboard set to 1.
		/// </summary>
		private bool CanCheckPasteboard => this.socketObj != null && !this.socketObj.Invalid() && this.generalPasteboard != null && AirConfig.Shares.AutoSyncPasteboard == 1;

		void CheckPasteboardTimer(NSTimer a)
        {
            // Ticks from a timer that is no longer the current one are ignored.
            if (!a.Equals(this.timer))
                return;

            if (!this.CanCheckPasteboard)
                return;

            try
            {
                // The target is the first highlighted device whose mirror is running;
                // SyncToPasteboard picks it the same way.
                var devices = this.socketObj.BizDevices.Where(aa => aa.IsHighlight && aa.ControlMirror?.IsRunning == true).ToList();
                if (devices == null || devices.Count == 0)
                    return;

                var device = devices[0];
                // The count only moves once a target device exists, so a change made with no
                // device attached is still sent when one appears.
                if (currentChangeCount != this.generalPasteboard.ChangeCount)
                {
                    currentChangeCount = this.generalPasteboard.ChangeCount;
                    Log.Debug("NSPasteboard 有内容变化:", device.Name, this.generalPasteboard.ChangeCount);

                    var data = this.generalPasteboard.GetDataForType(NSPasteboard.NSStringType.ToString());
                    if (data != null)
                    {
                        var pstString = data.ToString();
                        if (pstString.IsNotEmpty())
                        {
                            SyncPasteboardToPhone(pstString, device);

                            // The callback fires once the background send has started, not when it
                            // finishes.
                            this.socketObj.OnCallBack(AirMsgType.SendClipData, device);
                        }
                    }
                }
                devices.Clear();
                devices = null;
            }
            catch (Exception e)
            {
                Log.Warning(e, "CheckPasteboardTimer Exception");
            }
        }

        void SyncPasteboardToPhone(string a, AirDevice b)
        {
            if (b != null && a.IsNotEmpty())
            {
                // The request runs on a named background thread so the phone round trip does not
                // block the main-thread timer.
                ThreadManager.Shares.Start("SyncPasteboardToPhoneAction", new System.Threading.ThreadStart(() =>
                {
                    var root = new JObject();
                    // The text is URL-encoded twice, then its UTF-8 bytes are Base64-encoded into
                    // the data field.
                    var strBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(WebHelper.Shares.UrlEncode(WebHelper.Shares.UrlEncode(a))));
                    root.Add(AirKeys.Data, strBase64);
                    var postData = new System.Collections.Specialized.NameValueCollection
                    {
                        { AirKeys.Data, root.ToString(Newtonsoft.Json.Formatting.None) },
                        { AirKeys.Version, AirKeys.Version2 }
                    };

                    var ret = this.socketObj.GetDataFromPhone(b, AirPhoneInterface.URL_CLIPBOARD_SET, postData);
                    Log.Information("SyncPasteboardToPhone Result:", ret);

                    var objJson = JsonParser.ParseString(ret.ToString().GetJsonContent(b));
                }));
            }
        }

        public void SaveContentToPasteboard(string strContent, string deviceId)
        {
            // Pasteboard writes are posted to the main thread, so this returns before the write
            // happens.
            this.BeginInvokeOnMainThread(() =>
            {
                if (this.generalPasteboard != null && strContent.IsNotEmpty())
                {
                    // DeclareTypes clears earlier content before the string is set.
                    this.generalPasteboard.DeclareTypes(new string[] { NSPasteboard.NSStringType.ToString() }, null);
                    this.generalPasteboard.SetStringForType(strContent, NSPasteboard.NSStringType);
                    // Moving both counts to the new value keeps the timers from sending this text
                    // back to a device.
                    this.currentChangeCount = this.generalPasteboard.ChangeCount;
                    this.monitorChangeCount = this.generalPasteboard.ChangeCount;
                }

                if (strContent.IsNotEmpty() && deviceId.IsNotEmpty())
                {
                    // The text is stored per device even when the pasteboard is unavailable.
                    this.currentPasteboardString[deviceId] = strContent;
                }
            });
        }

        public void SyncToPasteboard(string content, AirDevice dev)
        {
            if (!this.CanCheckPasteboard)
                return;

            this.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var devices = this.socketObj.BizDevices.Where(aa => aa.IsHighlight && aa.ControlMirror?.IsRunning == true).ToList();
                    if (devices == null || devices.Count == 0)
                        return;

                    var device = devices[0];
                    // Content is only written when it comes from the current target device; text
                    // from any other device is dropped.
                    if (dev != null && device != null && dev.DeviceID.Compare(device.DeviceID))
                    {
                        if (this.generalPasteboard != null && content.IsNotEmpty())
                        {
                            Log.Debug("同步设备", dev.Name, "的剪贴板 Content:", content);
                            this.generalPasteboard.DeclareTypes(new string[] { NSPasteboard.NSStringType.ToString() }, null);
                            this.generalPasteboard.SetStringForType(content, NSPasteboard.NSStringType);
                            this.currentChangeCount = this.generalPasteboard.ChangeCount;
                            this.monitorChangeCount = this.generalPasteboard.ChangeCount;

                            this.currentPasteboardString[dev.DeviceID] = content;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "SyncToPasteboard Exception");
                }
            });
        }

        /// <summary>
        /// An unknown device ID yields an empty string.
        /// </summary>
        public string GetPasteboardContent(string deviceId)
        {
            var strContent = "";
            if (this.currentPasteboardString.ContainsKey(deviceId))
                strContent = this.currentPasteboardString[deviceId];

            return strContent;
        }

        /// <summary>
        /// Unlike SaveContentToPasteboard, this leaves the stored counts alone, so both running
        /// timers treat the write as a new local change.
        /// </summary>
        public void SetTextToClipboard(string strValue)
        {
            if (!NSThread.IsMain)
            {
                NSBundle.MainBundle.BeginInvokeOnMainThread(() =>
                {
                    PasteboardWatcher.ShareWatcher.SetTextToClipboard(strValue);
                });
            }
            else
            {
                NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
                pasteboard.DeclareTypes(new string[] { NSPasteboard.NSStringType }, null);
                pasteboard.SetStringForType(strValue, NSPasteboard.NSStringType);
            }
        }

        public void SetImageToClipboard(NSImage img)
        {
            if (!NSThread.IsMain)
            {
                NSBundle.MainBundle.BeginInvokeOnMainThread(() =>
                {
                    PasteboardWatcher.ShareWatcher.SetImageToClipboard(img);
                });
            }
            else
            {
                NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
                pasteboard.DeclareTypes(new string[] { NSPasteboard.NSTiffType }, null);
                pasteboard.SetDataForType(img.AsTiff(), NSPasteboard.NSTiffType);
            }
        }

        /// <summary>
        /// Monitor tick: reports content only when ChangeCount differs from the last value seen.
        /// </summary>
        void CheckPasteboardCount(NSTimer a)
        {
            if (!a.Equals(this.timerMonitor))
                return;

            if (this.timerMonitor == null || this.bDisposed)
            {
                return;
            }

            if (this.monitorChangeCount != this.generalPasteboard.ChangeCount)
            {
                // The count is updated before reading, so a failure in GetPasteboardData is logged
                // once and not retried on every tick.
                this.monitorChangeCount = this.generalPasteboard.ChangeCount;

                //pasteboard content has been changed
                try
                {
                    this.GetPasteboardData();
                }
                catch (Exception e)
                {
                    Log.Warning(e, "copying to clipboard operation is disturbed by other programs!");
                }
            }
        }
    }
}
