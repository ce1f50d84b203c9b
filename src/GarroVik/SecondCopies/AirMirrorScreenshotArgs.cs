/*
 * Decodes one received frame buffer into screenshot properties and an NSData payload. The first
 * byte picks the mode: 16 means virtual display and 32 means camera, and both skip that byte,
 * while any other value means a mirror frame with nothing skipped. Non-camera frames start with a
 * 128-byte UTF-8 text header of name=value pairs, each ended by ',' or ']', and the payload
 * follows it. Errors are logged and leave the object partly filled.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using System.Text;

namespace GarroVik
{
	public class AirMirrorScreenshotArgs : EventArgs
	{
		public bool IsFirst { get; set; }

		public NSData ImageData { get; set; }

		public CGImage CGImage { get; set; }

		public CGRect DisplayRect { get; set; }

		public bool FromStream { get; set; }

		public AirFeatureTypeEnum ImageMode { get; set; }

		/// <summary>
		/// 当前连接状态
		/// </summary>
		public int CurrentConnect { get; set; }

		/// <summary>
		/// 实际屏幕的rect
		/// </summary>
		public CGRect RealScreenRect { get; set; }

		public int DataLength { get; set; }
		public bool LockScreen { get; set; }
		public ScreenRotationEnum Rotation { get; set; }
		public ScreenRotationEnum ImageRotation { get; set; }
		public ScreenRotationEnum ScreenRotation { get; set; }
		public int Scale { get; set; }
		public int Flag { get; set; }
		public int MsgId { get; set; }
		public long Frames { get; set; }
		public AirMirrorQualityEnum Quality { get; set; }

		public AirMirrorScreenshotArgs()
		{

		}


		public AirMirrorScreenshotArgs(byte[] data)
		{
			try
			{
				using (NSAutoreleasePool pool = new NSAutoreleasePool())
				{
					int headLen = 0;

					//头信息的位置
					int startIndex = 128;
					byte inMode = data[0];


					if (inMode == 16)
					{
						//虚拟桌面
						headLen = 1;
						ImageMode = AirFeatureTypeEnum.VirtualDisplay;
					}
					else if (inMode == 32)
					{
						headLen = 1;
						ImageMode = AirFeatureTypeEnum.Camera;
					}
					else
					{
						ImageMode = AirFeatureTypeEnum.AirMirror;
					}

					if (ImageMode == AirFeatureTypeEnum.Camera)
					{
						// Camera frames have no text header, so everything after the mode byte is
						// payload; for example, a 1001-byte buffer gives DataLength 1000, copied
						// from offset 1.
						DataLength = data.Length - headLen;
						startIndex = 0;
					}
					else
					{
						// The header is read from offset headLen for 128 bytes; a buffer shorter
						// than 128 bytes yields an empty header, so nothing is parsed, DataLength
						// stays 0 and ImageData stays null.
						string startHeaderString = data.Length >= startIndex ? Encoding.UTF8.GetString(data, headLen, startIndex) : "";
						if (startHeaderString.Length > 0)
						{
							var ow = getIntValue(startHeaderString, "ow=");
							var oh = getIntValue(startHeaderString, "oh=");

							var dx = getIntValue(startHeaderString, "x=");
							var dy = getIntValue(startHeaderString, "y=");
							var dw = getIntValue(startHeaderString, "w=");
							var dh = getIntValue(startHeaderString, "h=");

							DisplayRect = new CGRect(dx, dy, dw, dh);
							// A missing or zero ow or oh falls back to the display width or
							// height; for example, w=300 with no ow gives a real width of 300.
							RealScreenRect = new CGRect(0, 0, ow == 0 ? dw : ow, oh == 0 ? dh : oh);

							MsgId = getIntValue(startHeaderString, "msgid=");
							IsFirst = MsgId == 1;
							DataLength = getIntValue(startHeaderString, "len=");
							ScreenRotation = (ScreenRotationEnum)getIntValue(startHeaderString, "rotation=");
							Rotation = (ScreenRotationEnum)getIntValue(startHeaderString, "rotation=");
							Quality = (AirMirrorQualityEnum)getIntValue(startHeaderString, "q=");
							Scale = getIntValue(startHeaderString, "scale=");
							Flag = getIntValue(startHeaderString, "flag=");
							// IsFirst is already set from the header's msgid; here, when w and h
							// are both zero, any msgid other than 11 is replaced by 99.
							if (dw == 0 && dh == 0 && MsgId != 11)
							{
								MsgId = 99;
							}
						}
					}
					// The payload is copied only when its declared length fits after the header;
					// for example, a 1128-byte mirror frame with len=1000 copies bytes 128 to
					// 1127, while len=1001 leaves ImageData null.
					if (DataLength > 0 && DataLength <= data.Length - headLen - startIndex)
					{
						byte[] dest = new byte[DataLength];
						Array.Copy(data, headLen + startIndex, dest, 0, DataLength);

						ImageData = NSData.FromArray(dest);
						Array.Clear(dest, 0, dest.Length);
						dest = null;
					}
				}
				if (MsgId == 1)
				{
					Log.Debug("Mode: {6}, MsgId: {0}, Rect: {1}, Length: {2}, Rotation: {3}, Scale: {4}, Flag: {5}, Quality: {7}, RealScreen: {8}", MsgId, DisplayRect, DataLength, Rotation, Scale, Flag, ImageMode, Quality, RealScreenRect);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirrorScreenshotArgs");
			}
		}
		private readonly char[] endIndicate = new char[] { ',', ']' };
		/// <summary>
		/// Finds the first occurrence of property and the next ',' or ']' after it, then converts
		/// the text between them with ToInt32; in "msgid=1,len=512]" the key "len=" starts at 8 and
		/// ends at 15, giving "512". A missing key, a missing terminator or an empty value gives 0.
		/// </summary>
		private int getIntValue(string headerString, string property)
		{
			int result = 0;
			var intIndex = headerString.IndexOf(property);
			if (intIndex != -1)
			{
				var lastIndex = headerString.IndexOfAny(endIndicate, intIndex);
				intIndex += property.Length;
				if (lastIndex > intIndex)
				{
					result = headerString.Substring(intIndex, lastIndex - intIndex).ToInt32();
				}
			}
			return result;
		}

		/// <summary>
		/// Uses the same lookup as getIntValue but returns the raw text, or an empty string.
		/// </summary>
		private string getStringValue(string headerString, string property)
		{
			string result = "";
			var intIndex = headerString.IndexOf(property);
			if (intIndex != -1)
			{
				var lastIndex = headerString.IndexOfAny(endIndicate, intIndex);
				intIndex += property.Length;
				if (lastIndex > intIndex)
				{
					result = headerString.Substring(intIndex, lastIndex - intIndex);
				}
			}
			return result;
		}

		/// <summary>
		/// Nulls both image objects after disposing them, so a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			using (NSAutoreleasePool pool = new NSAutoreleasePool())
			{
				if (ImageData != null)
				{
					ImageData.Dispose();
				}
				ImageData = null;

				if (CGImage != null)
				{
					CGImage.Dispose();
				}

				CGImage = null;
			}
		}
	}
}
