/*
 * Watches the macOS general pasteboard on a two-second timer. When its change count moves, any
 * text on it is sent to the first connected device that passes the mirroring filter. In the other
 * direction, text from that device, or from SaveContentToPasteboard, is written into the
 * pasteboard. The single instance comes from ShareWatcher. StartPolling must supply a socket
 * before polling or SyncToPasteboard does anything. _changeCount is shared by the poller and both
 * write paths: each write records the new count so the next tick does not send that text back to a
 * device.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.Text;

namespace GarroVik
{
    /// <summary>
    /// 监听Mac的剪贴板
    /// </summary>
    public class PasteboardWatcher : NSObject
    {
        AirSocket _socket;
        static object _locker = new object();
        private NSPasteboard _pasteboard;
        private NSTimer _timer;
        /// <summary>
        /// The last change count seen or produced by this class. Polling compares the live count
        /// against it to detect a copy made on the Mac.
        /// </summary>
        private nint _changeCount;
        
        private static PasteboardWatcher _instance;
        /// <summary>
        /// The whole check-and-create runs under the lock, so only one instance is ever built.
        /// </summary>
        public static PasteboardWatcher ShareWatcher
        {
            get
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new PasteboardWatcher();
                    }
					return _instance;
                }
            }
        }

        /// <summary>
        /// The pasteboard is captured only here. If the first access happens off the main thread,
        /// _pasteboard stays null, isValid stays false, and polling and syncing are no-ops for the
        /// life of the singleton.
        /// </summary>
        PasteboardWatcher()
        {

            if (NSThread.IsMain)
            {
                try
                {
                    _pasteboard = NSPasteboard.GeneralPasteboard;
                    _changeCount = _pasteboard.ChangeCount;

                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "PasteboardWatcher.init");
                }

            }
        }

		public void StartPolling(AirSocket socket)
		{
            // The socket is replaced on every call, even when the timer already runs, so later
            // calls retarget sends without adding a second timer.
            _socket = socket;
			if(_timer != null) return;

			//刷新间隔为两秒
			_timer = NSTimer.CreateRepeatingScheduledTimer(2.0, delegate (NSTimer obj)
			{
				onListenPasteboard();
			});
		}

		public void Stop()
		{
			if (_timer != null)
			{
				_timer.Invalidate();
				_timer.Dispose();
				_timer = null;
			}
		}

        private bool isValid
        {
            get {
                // isValid is re-evaluated on every tick, so setting AutoSyncPasteboard to 0 stops
                // syncing within one interval.
                if (_socket == null || _socket.Invalid() || _pasteboard == null || AirConfig.ShareInstance.AutoSyncPasteboard == 0)
                {
                    return false;
                }
                return true;
            }
        }
		/// <summary>
		/// 监听Mac剪贴板的情况
		/// </summary>
		private void onListenPasteboard()
		{
            if(!isValid) return;
			try
			{
				// A device qualifies when it is activated and running and either uses the
				// AirMirror display mode or has accessibility turned on. Only the first match is
				// used.
				var Devs = _socket.UserDevices.Where(aa => aa.AirMirror.IsActivated && aa.AirMirror.IsRunning && (aa.AirMirror.DisplayMode == AirFeatureTypeEnum.AirMirror || aa.AirMirror.IsAccessibilityOn)).ToList();
				if (Devs == null || Devs.Count == 0)
				{
					return;
				}
                
				var device = Devs[0];
				
				if (_changeCount != _pasteboard.ChangeCount)
				{
					// The count is stored before reading the data, so a failure below does not
					// cause the same change to be retried on the next tick.
					_changeCount = _pasteboard.ChangeCount;
                    Log.Debug("-------> Mac The clipboard is synchronized to the -> Name={0},ChangeCount={1}", device.Name, _pasteboard.ChangeCount);
                    //只监听文本，不监听文本外的东西

                    NSData clipBoardData = _pasteboard.GetDataForType(NSPasteboard.NSStringType.ToString());
                    if (clipBoardData != null)
					{
						string strValue = clipBoardData.ToString();

                        if (strValue.IsNotEmpty())
						{
							sendPasteboard(strValue, device);
                            // Fires once the send has been queued, not when it completes, because
                            // sendPasteboard runs on a separate thread.
                            _socket.OnCallBack(AirMsgType.SendClipData, device); //剪贴板更新后触发分析
                        }
					}


				}
                Devs.Clear();
                Devs = null;

			}
            catch (Exception ex)
            {
                Log.Warning(ex, "onListenPasteboard");
            }
		}

		private void sendPasteboard(string text, AirDevice dev)
		{

			if (dev != null)
			{
				string pstString = text;
				if (pstString.IsNotEmpty())
				{
					ThreadManager.ShareInstance.Start("SendClipboard", () =>
					{
                        var jd = new JObject();
                        // The text is URL-encoded twice, turned into UTF-8 bytes and
                        // Base64-encoded. To recover it, the receiver must decode the Base64 and
                        // then URL-decode twice.
                        string content = Convert.ToBase64String(Encoding.UTF8.GetBytes(WebHelper.ShareInstance.UrlEncode(WebHelper.ShareInstance.UrlEncode(pstString))));
						jd.Add("content", content);

                        var pst = new NameValueCollection();
						// The form field "content" holds compact JSON of the form
						// {"content":"<encoded>"}.
						pst.Add("content", jd.ToString(Newtonsoft.Json.Formatting.None));
						pst.Add("from", "pc");
                        
                        // A blocking call on the worker thread. Its response is logged and then
                        // parsed with the device's content.
                        var res = _socket.GetDataFromPhone(dev, AirPhoneInterface.URL_CLIPBOARD_SET, pst, "sendPasteboard");
                        Log.Information("FileTransControler->btnSendClipboard_Activated -> {0}", res);
                        JsonParser.ParseString(res.ToString().GetJsonContent(dev));
					});
				}
			}

		}


		public void SaveContentToPasteboard(string strContent)
		{
			//确保在主线程
            BeginInvokeOnMainThread(()=>{
                if (_pasteboard != null && strContent.IsNotEmpty())
                {
                    // DeclareTypes clears the previous contents and declares string as the only
                    // type before the text is set.
                    _pasteboard.DeclareTypes(new string[] { NSPasteboard.NSStringType.ToString() }, null);
                    _pasteboard.SetStringForType(strContent, NSPasteboard.NSStringType);
                    // Recording the new count keeps the next poll from treating this write as a
                    // local copy and sending it back.
                    _changeCount = _pasteboard.ChangeCount;
                }
            });
		}

		/// <summary>
		/// iPad接到消息后将数据发送到Mac的剪贴板
		/// </summary>
		/// <param name="content"></param>
		/// <param name="dev"></param>
		public void SyncToPasteboard(string content, AirDevice dev)
		{
            if(!isValid) return;

			base.BeginInvokeOnMainThread(()=>{
				try
				{
					var Devs = _socket.UserDevices.Where(aa => aa.AirMirror.IsActivated && aa.AirMirror.IsRunning && (aa.AirMirror.DisplayMode == AirFeatureTypeEnum.AirMirror || aa.AirMirror.IsAccessibilityOn)).ToList();
					if (Devs == null || Devs.Count == 0)
					{
						return;
					}
					var PCDevice = Devs[0];
					// Text is applied only when the sender is the same first filtered device that
					// the poller sends to.
					if (dev != null && PCDevice != null && dev.DeviceID.Compare(PCDevice.DeviceID))
					{
						if (_pasteboard != null && content.IsNotEmpty())
						{
							Log.Debug("----> The device is synchronized to the clipboard Mac -> {0}, Text = {1}", dev.Name, content);
							_pasteboard.DeclareTypes(new string[] { NSPasteboard.NSStringType.ToString() }, null);
							_pasteboard.SetStringForType(content, NSPasteboard.NSStringType);
							_changeCount = _pasteboard.ChangeCount;
						}
						
					}
				}
				catch (Exception ex)
				{
                    Log.Warning(ex, "SyncToPasteboard");
				}
			});
		}

	}

}
