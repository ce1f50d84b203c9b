/*
 * Turns local input into messages for the remote device and sends them with SendData, and wraps a
 * few phone requests. Touch and mouse events become tag-length-value byte messages. Characters and
 * function keys become fixed four-field messages. macOS keyboard events become Stream keyboard
 * calls. _lastTouchTime and _lastTouchType are shared across touch calls to drop too-frequent
 * updates, _useStream selects the message layout in several senders, and _heldKeys records which
 * modifiers the remote currently holds until KeyReset releases them. Safe mode, kiosk exit,
 * gesture and action requests format a URL, call _airSocket.GetDataFromPhone and read "result" and
 * "error_code" from the JSON reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AppKit;
using Foundation;
using quameVik.CoreModule;

namespace GarroVik
{
	public partial class AirMirror : NSObject, IDisposable
	{
		/// <summary>
		/// Speed is the time since the last sent touch in 10 ms units, rounded up and capped at
		/// 255. For example, 37 ms gives 3.7, which becomes 4, and 3000 ms gives 300, which becomes
		/// 255. An Update under 10 ms after the last sent event is dropped unless the previous
		/// event was a Press. Only Update events carry the speed; other types send 0. A CrossTime
		/// other than -1 replaces the computed speed outright.
		/// </summary>
		public void SendVncTouchEvent(AirMouseEventArgs theEvent)
		{
			var mouseButton = 0;
			var speed = 0;
			//累加updata的时间
			var now = DateTime.Now;
			var timeLength = (now.Subtract(_lastTouchTime).TotalMilliseconds / 10);
			var previousTouchType = _lastTouchType;
			// The type is stored before the early return, so a dropped Update still becomes the
			// previous type for the next call.
			_lastTouchType = theEvent.TouchType;
			if (theEvent.CrossTime == -1)
			{
				speed = (int) Math.Ceiling(timeLength);
				if (speed > 255)
				{
					speed = 255;
				}
				else if (timeLength < 1 && theEvent.TouchType == TouchEventTypeEnum.Update &&
				         previousTouchType != TouchEventTypeEnum.Press)
				{
					// Returning here skips the _lastTouchTime stamp below, so the next update is
					// measured from the last sent event.
					return;
				}

				speed = (theEvent.TouchType == TouchEventTypeEnum.Update) ? speed : 0;
			}
			else
			{
				speed = theEvent.CrossTime;
			}

			// Stamp this event's time only once it is known to be sent, so a dropped update
			// does not restart the interval.
			_lastTouchTime = now;
			var message = new List<byte>();
			// A null Device falls through to the else branch, which then dereferences Device at
			// the nextTag line.
			if (Device?.IsWinOrMacRS ?? false)
			{
				// Left and other mouse types keep button value 0; only right and middle send their
				// enum value.
				if (theEvent.MouseType == MouseTypeEnum.RightMouse || theEvent.MouseType == MouseTypeEnum.MiddleMouse)
				{
					mouseButton = (int) theEvent.MouseType;
				}

				// Each field is a tag byte, a length byte and the value: 97 type, 101 speed, 98
				// button, 99 X (2 bytes), 100 Y (2 bytes). That is 3+3+3+4+4 = 17 bytes, with no
				// header.
				message.AddRange(97.ToBytes(1));
				message.AddRange(1.ToBytes(1));
				message.AddRange(((int) (theEvent.TouchType)).ToBytes(1));
				message.AddRange(101.ToBytes(1));
				message.AddRange(1.ToBytes(1));
				message.AddRange(speed.ToBytes(1));
				message.AddRange(98.ToBytes(1));
				message.AddRange(1.ToBytes(1));
				message.AddRange(mouseButton.ToBytes(1));
				message.AddRange(99.ToBytes(1));
				message.AddRange(2.ToBytes(1));
				// Coordinates are truncated to int and written in 2 bytes.
				message.AddRange(((int) theEvent.Location.X).ToBytes(2));
				message.AddRange(100.ToBytes(1));
				message.AddRange(2.ToBytes(1));
				message.AddRange(((int) theEvent.Location.Y).ToBytes(2));
			}
			else
			{
				// Payload size is 17 bytes per touch point. One point gives 17, and two points
				// give 34.
				var size = 17 * (theEvent.HasOtherPoint ? 2 : 1);
				// The 8-byte header (257 and the payload size) is written only when _useStream is
				// false. Otherwise the payload is sent without it.
				if (!_useStream)
				{
					message.AddRange(257.ToBytes(4));
					message.AddRange(size.ToBytes(4));
				}

				// Same field layout as above but with tags 1, 5, nextTag, 3 and 4, matching the 17
				// bytes per point counted in size.
				message.AddRange(1.ToBytes(1));
				message.AddRange(1.ToBytes(1));
				message.AddRange(((int) theEvent.TouchType).ToBytes(1));
				//时间的Tag
				message.AddRange(5.ToBytes(1));
				message.AddRange(1.ToBytes(1));
				message.AddRange(speed.ToBytes(1));
				var nextTag = Device.IsWinOrMacRS ? 7 : 2;
				message.AddRange(nextTag.ToBytes(1));
				message.AddRange(1.ToBytes(1));
				message.AddRange(mouseButton.ToBytes(1));
				message.AddRange(3.ToBytes(1));
				message.AddRange(2.ToBytes(1));
				message.AddRange(((int) theEvent.Location.X).ToBytes(2));
				message.AddRange(4.ToBytes(1));
				message.AddRange(2.ToBytes(1));
				message.AddRange(((int) theEvent.Location.Y).ToBytes(2));
				// The second point repeats the block with touch index 1 in place of the button
				// value and OtherLocation as coordinates, bringing the payload to 34 bytes.
				if (theEvent.HasOtherPoint)
				{
					var touchIndex = 1;
					message.AddRange(1.ToBytes(1));
					message.AddRange(1.ToBytes(1));
					message.AddRange(((int) theEvent.TouchType).ToBytes(1));
					//时间的Tag
					message.AddRange(5.ToBytes(1));
					message.AddRange(1.ToBytes(1));
					message.AddRange(speed.ToBytes(1));
					message.AddRange(nextTag.ToBytes(1));
					message.AddRange(1.ToBytes(1));
					message.AddRange(touchIndex.ToBytes(1));
					message.AddRange(3.ToBytes(1));
					message.AddRange(2.ToBytes(1));
					message.AddRange(((int) theEvent.OtherLocation.X).ToBytes(2));
					message.AddRange(4.ToBytes(1));
					message.AddRange(2.ToBytes(1));
					message.AddRange(((int) theEvent.OtherLocation.Y).ToBytes(2));
				}
			}

			SendData(message.ToArray());
			var log = $"[{speed}]发送mouseEvent = {theEvent.TouchType} || {theEvent.Location}";
			if (theEvent.HasOtherPoint)
			{
				log += $" -- OtherLocation = {theEvent.OtherLocation}";
			}

			// Logs the byte count of the message just sent; the list is cleared afterwards.
			Log.Information("VncTouch", Device.Info, log, message.Count);
			message.Clear();
			message = null;
		}

		/// <summary>
		/// Sends one character as its int code in the fourth field. Any exception is logged as a
		/// warning and not rethrown.
		/// </summary>
		public void SendVncKeys(char ckey)
		{
			try
			{
				var buf = new List<byte>();
				// _useStream selects the key message layout: four 4-byte ints, either (17, 2, 0,
				// key) or (3, 16, 3, key).
				if (_useStream)
				{
					buf.AddRange(17.ToBytes(4));
					buf.AddRange(2.ToBytes(4));
					buf.AddRange(0.ToBytes(4));
					buf.AddRange(((int) ckey).ToBytes(4));
				}
				else
				{
					// The same tag array is added twice, as the first and third fields.
					var tag = 3.ToBytes(4);
					buf.AddRange(tag);
					buf.AddRange(16.ToBytes(4));
					buf.AddRange(tag);
					buf.AddRange(((int) ckey).ToBytes(4));
				}

				SendData(buf.ToArray());
				buf.Clear();
				// A zero character is logged without the character argument.
				if (ckey == 0)
				{
					Log.Verbose("VncOtherKey", Device.Info);
				}
				else
				{
					Log.Verbose("VncOtherKey", Device.Info, ckey);
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirMirror::SendVncKeys异常:");
			}
		}

		/// <summary>
		/// Builds a 4-byte message: type 17, 0x02, 0x00, then the key value as one byte.
		/// Convert.ToByte throws for values above 255, and the catch logs it. The stream branch of
		/// SendVncFunctionKeys builds the same layout.
		/// </summary>
		public void SendStreamFunctionKeys(StreamMouseFunctionKey fkKey)
		{
			try
			{
				var fkInt = Convert.ToInt32(fkKey);
				var buf = new List<byte>();
				var messageType = 17;
				buf.Add(Convert.ToByte(messageType));
				buf.Add(0x02);
				buf.Add(0x00);
				buf.Add(Convert.ToByte(fkInt));
				SendData(buf.ToArray());
				buf.Clear();
				Log.Verbose("VncFkKey", Device.Info, fkKey);
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirMirror::SendStreamFunctionKeys异常:");
			}
		}

		/// <summary>
		/// Same 4-byte layout as SendStreamFunctionKeys but with message type 48 and an
		/// ARFunctionKey value.
		/// </summary>
		public void SendStreamARFunctionKeys(ARFunctionKey fkKey)
		{
			try
			{
				var fkInt = Convert.ToInt32(fkKey);
				var buf = new List<byte>();
				var messageType = 48;
				buf.Add(Convert.ToByte(messageType));
				buf.Add(0x02);
				buf.Add(0x00);
				buf.Add(Convert.ToByte(fkInt));
				SendData(buf.ToArray());
				buf.Clear();
				Log.Verbose("VncFkKey", Device.Info, fkKey);
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirMirror::SendStreamFunctionKeys异常:");
			}
		}

		/// <summary>
		/// Returns 1 when the reply's "result" is 1, or otherwise the reply's "error_code". It
		/// stays -99 when the call throws, the reply Code is not 1, or the JSON does not parse.
		/// </summary>
		public int SetSafeMode(SafeModeStatusEnum mode, int showTips, bool canRetry = true, bool ignoreVerify7bb = false,
			string fromModule = "")
		{
			var result = -99;
			try
			{
				// Protocol number: 1 or 2 when stream mirroring is used, otherwise 3 or 4. The
				// higher value of each pair is chosen when _useStream is set.
				var proto = IsUseStreamMirror() ? _useStream ? 2 : 1 : _useStream ? 4 : 3;

				// Placeholders are filled in order: mode value, protocol, device type, device ID,
				// the push key for the current account (or for "" when there is no user), and
				// showTips.
				var url = string.Format(AirPhoneInterface.Url_Set_Safe_Mode, (int) mode, proto,
					AirHelper.Biz_Device_Type, Device.DeviceID, AirHelper.GetPCPushKey(AirSocket.Shares.BizUser?.AccountId ?? ""),
					showTips);
				var phoneResult = _airSocket.GetDataFromPhone(Device, url, canRetry, ignoreVerify7bb, "设置安全模式：");
				Log.Debug("SetSafeMode, result = {0}, code = {1}, {2}", phoneResult.ToString(), phoneResult.Code, fromModule);
				if (phoneResult.Code == 1)
				{
					var obj = JsonParser.ParseString(phoneResult.ToString());
					if (obj != null)
					{
						if (obj.GetInt("result") == 1)
						{
							result = 1;
						}
						else
						{
							result = obj.GetInt("error_code");
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning("设置安全模式：", e);
			}

			return result;
		}

		/// <summary>
		/// 退出kiosk模型
		/// </summary>
		public PhoneInterfaceResult SetExitKioskMode(bool canRetry = true, bool ignoreVerify7bb = false,
			string fromModule = "")
		{
			// On failure or an unparsable reply the caller gets a freshly constructed
			// PhoneInterfaceResult. On a parsed reply all three fields are copied whether or not
			// "result" is 1.
			var result = new PhoneInterfaceResult();
			try
			{
				// Same protocol choice as SetSafeMode. For example, stream mirroring without
				// _useStream gives 1, and neither gives 3.
				var proto = IsUseStreamMirror() ? _useStream ? 2 : 1 : _useStream ? 4 : 3;

				var url = string.Format(AirPhoneInterface.Url_Exit_Kiosk_Mode, proto, AirHelper.Biz_Device_Type,
					Device.DeviceID);
				var phoneResult = _airSocket.GetDataFromPhone(Device, url, canRetry, ignoreVerify7bb, "退出Kiosk模式");
				Log.Debug("SetExitKioskMode, result = {0}, code = {1}, {2}", phoneResult.ToString(), phoneResult.Code,
					fromModule);
				if (phoneResult.Code == 1)
				{
					var obj = JsonParser.ParseString(phoneResult.ToString());
					if (obj != null)
					{
						result.Result = obj.GetInt("result");

						result.Error_Code = obj.GetInt("error_code");
						result.Error_Msg = obj.GetString("error_msg", false);
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning("退出Kiosk模式", e);
			}

			return result;
		}

		/// <summary>
		/// 执行手势
		/// </summary>
		public int SetPerformGesture(int type, int startx, int starty, int endx, int endy, int duration = 0)
		{
			// Returns 1 on "result" 1, otherwise "error_code", or 0 when the reply Code is not 1
			// or the JSON does not parse. With no try/catch here, exceptions from the request
			// reach the caller.
			var result = 0;
			var url = string.Format(AirPhoneInterface.Url_Perform_Gesture, type, startx, starty, endx,
				endy, duration);
			Log.Debug("执行手势：", url);
			var phoneResult = _airSocket.GetDataFromPhone(Device, url, 15, WaitVdsAuthTimeout, true, false, null,
				"", "", true, "执行手势：");
			if (phoneResult.Code == 1)
			{
				var obj = JsonParser.ParseString(phoneResult.ToString());
				if (obj != null)
				{
					if (obj.GetInt("result") == 1)
					{
						result = 1;
					}
					else
					{
						result = obj.GetInt("error_code");
					}
				}
			}

			return result;
		}

		public int SetPerformAction(PerformActionEnum action)
		{
			// Same result rules as SetPerformGesture, and the outcome is logged with the action.
			// The URL uses _airSocket.Biz_DeviceID rather than Device.DeviceID.
			var result = 0;
			var url = string.Format(AirPhoneInterface.Url_Perform_Action, _airSocket.Biz_DeviceID, (int) action);
			var phoneResult = _airSocket.GetDataFromPhone(Device, url, 15, WaitVdsAuthTimeout, true, false, null,
				"", "", true, "执行手势：");
			if (phoneResult.Code == 1)
			{
				var obj = JsonParser.ParseString(phoneResult.ToString());
				if (obj != null)
				{
					if (obj.GetInt("result") == 1)
					{
						result = 1;
					}
					else
					{
						result = obj.GetInt("error_code");
					}
				}
			}

			Log.Information("Perform Action:{0},device:{1},action:{2}", result, Device?.Info, action);
			return result;
		}

		/// <summary>
		/// Following the argument order used in SendWindowKeyCode (key, control, alt, shift,
		/// command), macOS gets Alt+Command+Escape and others get Ctrl+Alt+Delete. Nothing is sent
		/// when Stream is null.
		/// </summary>
		public void SendWindowCAD(bool isMacOS)
		{
			if (isMacOS)
			{
				Stream?.SendCtrlAndKey(Keys.Escape, false, true, false, true, false,
					"发送CAD");
			}
			else
			{
				Stream?.SendCtrlAndKey(Keys.Delete, true, true, false, false, false,
					"发送CAD");
			}
		}

		/// <summary>
		/// Sends KeyUp for each modifier recorded in _heldKeys, then clears every flag. A held
		/// Capital flag is cleared without sending a key-up.
		/// </summary>
		private void KeyReset()
		{
			if (_heldKeys.HasFlag(KeyFlags.Control))
			{
				Stream.SendKeyboard(Keys.ControlKey, EventKeyboard.KeyUp);
			}

			if (_heldKeys.HasFlag(KeyFlags.Alt))
			{
				Stream.SendKeyboard(Keys.Alt, EventKeyboard.KeyUp);
			}

			if (_heldKeys.HasFlag(KeyFlags.Command))
			{
				Stream.SendKeyboard(Keys.LWin, EventKeyboard.KeyUp);
			}

			if (_heldKeys.HasFlag(KeyFlags.Shift))
			{
				Stream.SendKeyboard(Keys.ShiftKey, EventKeyboard.KeyUp);
			}

			_heldKeys = KeyFlags.None;
		}

		public void SendWindowKeyCode(NSEvent theEvent,
			Action<NSData, bool, Action> checkPasteboardAction = null, string fromModule = "")
		{
			var isShift = theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask);
			var isControl = theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask);
			var isAlt = theEvent.ModifierFlags.HasFlag(NSEventModifierMask.AlternateKeyMask);
			var isCommand = theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask);
			// Combinations are sent only on KeyDown. A modified KeyUp falls into the else branch
			// and sends nothing, since only KeyDown and FlagsChanged are handled there.
			if ((isShift || isControl || isAlt || isCommand) && theEvent.Type == NSEventType.KeyDown)
			{
				Action sendKeyCombination = () =>
					Stream?.SendCtrlAndKey(theEvent.GetKeyData(), isControl, isAlt, isShift, isCommand, false,
						fromModule);
				// For Control with key code 9, the send is handed to the pasteboard watcher
				// together with the caller's action instead of being sent directly.
				if (isControl && theEvent.KeyCode == 9)
				{
					PasteboardWatcher.ShareWatcher.CheckPasteboard(checkPasteboardAction, sendKeyCombination);
				}
				else
				{
					sendKeyCombination();
				}
			}
			else
			{
				if (theEvent.Type == NSEventType.KeyDown)
				{
					// An unmodified key sends down and up together on KeyDown, so later KeyUp
					// events need no handling.
					Stream.SendKeyboard(theEvent.GetKeyData(), EventKeyboard.KeyDownAndUp);
				}

				// Modifier changes arrive as FlagsChanged. Each modifier is sent once on the
				// transition into or out of the held state, with _heldKeys tracking what the
				// remote holds.
				if (theEvent.Type == NSEventType.FlagsChanged)
				{
					if (isControl)
					{
						if (_heldKeys.HasFlag(KeyFlags.Control) == false)
						{
							_heldKeys |= KeyFlags.Control;
							Log.Debug("按下ctrl {}", _heldKeys);
							Stream.SendKeyboard(Keys.ControlKey, EventKeyboard.KeyDown);
						}
					}
					else if (_heldKeys.HasFlag(KeyFlags.Control))
					{
						_heldKeys &= ~KeyFlags.Control;
						Log.Debug("抬起ctrl {}", _heldKeys);
						Stream.SendKeyboard(Keys.ControlKey, EventKeyboard.KeyUp);
					}

					if (isAlt)
					{
						if (_heldKeys.HasFlag(KeyFlags.Alt) == false)
						{
							_heldKeys |= KeyFlags.Alt;
							Log.Debug("按下alt {}", _heldKeys);
							Stream.SendKeyboard(Keys.Alt, EventKeyboard.KeyDown);
						}
					}
					else if (_heldKeys.HasFlag(KeyFlags.Alt))
					{
						_heldKeys &= ~KeyFlags.Alt;
						Log.Debug("抬起alt {}", _heldKeys);
						Stream.SendKeyboard(Keys.Alt, EventKeyboard.KeyUp);
					}

					if (isCommand)
					{
						if (_heldKeys.HasFlag(KeyFlags.Command) == false)
						{
							_heldKeys |= KeyFlags.Command;
							Log.Debug("按下command {}", _heldKeys);
							// Command is sent to the remote as the left Windows key.
							Stream.SendKeyboard(Keys.LWin, EventKeyboard.KeyDown);
						}
					}
					else if (_heldKeys.HasFlag(KeyFlags.Command))
					{
						_heldKeys &= ~KeyFlags.Command;
						Log.Debug("抬起command {}", _heldKeys);
						Stream.SendKeyboard(Keys.LWin, EventKeyboard.KeyUp);
					}

					if (isShift)
					{
						if (_heldKeys.HasFlag(KeyFlags.Shift) == false)
						{
							_heldKeys |= KeyFlags.Shift;
							Log.Debug("按下shift {}", _heldKeys);
							Stream.SendKeyboard(Keys.ShiftKey, EventKeyboard.KeyDown);
						}
					}
					else if (_heldKeys.HasFlag(KeyFlags.Shift))
					{
						_heldKeys &= ~KeyFlags.Shift;
						Log.Debug("抬起shift {}", _heldKeys);
						Stream.SendKeyboard(Keys.ShiftKey, EventKeyboard.KeyUp);
					}

					// Key code 57 sets Capital and sends a key-down. A later FlagsChanged with
					// code 255 while Capital is held sends the matching key-up.
					if (theEvent.KeyCode == 57)
					{
						_heldKeys |= KeyFlags.Capital;
						Stream.SendKeyboard(Keys.Capital, EventKeyboard.KeyDown);
					}
					else if (_heldKeys.HasFlag(KeyFlags.Capital) && theEvent.KeyCode == 255)
					{
						_heldKeys &= ~KeyFlags.Capital;
						Stream.SendKeyboard(Keys.Capital, EventKeyboard.KeyUp);
					}
				}
			}
		}

		/// <summary>
		/// In stream mode the key is remapped to its StreamMouseFunctionKey and sent in the 4-byte
		/// type-17 layout. Otherwise the original value goes into four ints: 6, 16, 6, key.
		/// </summary>
		public void SendVncFunctionKeys(MouseFunctionKey fkKey)
		{
			try
			{
				var fkInt = Convert.ToInt32(fkKey);
				var buf = new List<byte>();

				if (_useStream)
				{
					// Values without a case stay FK_Left. Home and Homepage both map to FK_Home,
					// and Esc maps to FK_BACK.
					var streamKey = StreamMouseFunctionKey.FK_Left;
					switch (fkKey)
					{
						case MouseFunctionKey.Left:
							streamKey = StreamMouseFunctionKey.FK_Left;
							break;
						case MouseFunctionKey.Right:
							streamKey = StreamMouseFunctionKey.FK_Right;
							break;
						case MouseFunctionKey.Up:
							streamKey = StreamMouseFunctionKey.FK_Up;
							break;
						case MouseFunctionKey.Down:
							streamKey = StreamMouseFunctionKey.FK_Down;
							break;
						case MouseFunctionKey.Home:
							streamKey = StreamMouseFunctionKey.FK_Home;
							break;
						case MouseFunctionKey.End:
							streamKey = StreamMouseFunctionKey.FK_Move_End;
							break;
						case MouseFunctionKey.Menu:
							streamKey = StreamMouseFunctionKey.FK_Menu;
							break;
						case MouseFunctionKey.Esc:
							streamKey = StreamMouseFunctionKey.FK_BACK;
							break;
						case MouseFunctionKey.Enter:
							streamKey = StreamMouseFunctionKey.FK_Enter;
							break;
						case MouseFunctionKey.Homepage:
							streamKey = StreamMouseFunctionKey.FK_Home;
							break;
						case MouseFunctionKey.TaskList:
							streamKey = StreamMouseFunctionKey.FK_TaskList;
							break;
						case MouseFunctionKey.Delete:
							streamKey = StreamMouseFunctionKey.FK_Delete;
							break;
						case MouseFunctionKey.VoiceVolumn_Up:
							streamKey = StreamMouseFunctionKey.FK_VoiceVolumn_Up;
							break;
						case MouseFunctionKey.VoiceVolumn_Down:
							streamKey = StreamMouseFunctionKey.FK_VoiceVolumn_Down;
							break;
						case MouseFunctionKey.LockScreen:
							streamKey = StreamMouseFunctionKey.FK_LockScreen;
							break;
					}

					fkInt = Convert.ToInt32(streamKey);
				}

				if (_useStream)
				{
					var messageType = 17;

					buf.Add(Convert.ToByte(messageType));
					buf.Add(0x02);
					buf.Add(0x00);
					buf.Add(Convert.ToByte(fkInt));
				}
				else
				{
					var tag = 6.ToBytes(4);
					buf.AddRange(tag);
					buf.AddRange(16.ToBytes(4));
					buf.AddRange(tag);
					buf.AddRange(fkInt.ToBytes(4));
				}

				SendData(buf.ToArray());
				buf.Clear();
				Log.Verbose("VncFkKey", Device.Info, fkKey);
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirMirror::SendVncFunctionKeys异常:");
			}
		}

		/// <summary>
		/// Creates the event unsignaled on first use, and resets an existing one on every read, so
		/// each reader starts from an unsignaled state.
		/// </summary>
		private ManualResetEvent EventWaiting
		{
			get
			{
				if (_eventWaiting == null)
				{
					_eventWaiting = new ManualResetEvent(false);
				}
				else
				{
					_eventWaiting.Reset();
				}

				return _eventWaiting;
			}
		}

		/// <summary>
		/// The timer calls OnHeartBeat immediately and then every 5000 ms. A call while a timer
		/// exists does nothing.
		/// </summary>
		public void StartHeartBeat()
		{
			if (_heartBeatTimer == null)
			{
				Log.Verbose("VncHeartBeat", Device.Info);
				//心跳
				_heartBeatTimer = new System.Threading.Timer(OnHeartBeat, null, 0, 5000);
			}
		}

		/// <summary>
		/// Nulling the field after Dispose lets a later StartHeartBeat create a new timer.
		/// </summary>
		public void StopHeartBeat()
		{
			try
			{
				if (_heartBeatTimer != null)
				{
					_heartBeatTimer.Dispose();
					_heartBeatTimer = null;
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirMirror::StopHeartBeat");
			}
		}
	}
}
