/*
 * Exposes a file on an iPhoneDevice as a .NET Stream by passing an AFC connection handle and a
 * native file handle to MobileDeviceNative calls. The static Open methods map FileAccess to
 * AfcFileMode, marshal the path as UTF-8 and open a file reference, then wrap the returned handle
 * through the private constructor. After that, Read, Write, Seek, Position, Flush, SetLength and
 * Lock all act on that same handle pair. Length asks the device for file info by the stored path
 * rather than by handle. Close sets the handle to zero, and Dispose goes through Close.
 */
using quameVik;
using quameVik.CoreFoundation;
using quameVik.Device;
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace quameVik.Device
{
	public class iPhoneFile : Stream
	{
		/// <summary>
		/// These values are cast to int and passed as the mode argument of AFCFileRefOpen.
		/// </summary>
		private enum AfcFileMode
		{
			None = 0,
			ReadWrite = 1,
			Read = 2,
			Write = 3
		}

		// Properties
		public override bool CanRead
		{
			get
			{
				// Only Read mode gives true, so a stream opened as ReadWrite reports false here
				// and in CanWrite.
				if (v_Mode == AfcFileMode.Read)
				{
					return true;
				}
				return false;
			}
		}
		
		public override bool CanSeek
		{
			get
			{
				return true;
			}
		}
		
		public override bool CanTimeout 
		{ 
			get 
			{ 
				return true; 
			} 
		}
		
		public override bool CanWrite
		{
			get
			{
				return this.v_Mode == AfcFileMode.Write;
			}
		}

		public override long Length
		{
			get
			{
				return this.GetFileInfo().st_size;
			}
		}

		public override long Position
		{
			get
			{
				long result = 0L;
				// Starts from 0 and returns whatever offset the native tell call writes into
				// result.
				MobileDeviceNative.AFCFileRefTell(this.v_AfcHandle, this.v_Handle, ref result);
				return result;
			}
			set
			{
				this.Seek(value, SeekOrigin.Begin);
			}
		}

		public override void SetLength(long value)
		{
			// The value is cast to uint, so for example 4294967296 becomes 0.
			MobileDeviceNative.AFCFileRefSetFileSize(this.v_AfcHandle, this.v_Handle, (uint)value);
		}

		public iPhoneFileInfo GetFileInfo()
		{
			return this.v_Phone.GetFileInfo(this.v_AfcHandle, this.v_LocalPath);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Close();
			}
			base.Dispose(disposing);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			byte[] array;
			// With offset 0 the native call fills the caller's buffer directly. Otherwise it reads
			// into a temporary array, and num goes in as the requested count and comes back as the
			// bytes read. For example, count 100, offset 10 and 40 bytes read copies into
			// buffer[10..49] and returns 40.
			if (offset == 0)
			{
				array = buffer;
			}
			else
			{
				array = new byte[count];
			}
			uint num = (uint)count;
			int num2 = MobileDeviceNative.AFCFileRefRead(this.v_AfcHandle, this.v_Handle, array, ref num);
			if (num2 != 0)
			{
				throw new IOException("AFCFileRefRead failed: " + num2);
			}
			if (array != buffer)
			{
				Buffer.BlockCopy(array, 0, buffer, offset, Convert.ToInt32(num));
			}
			return Convert.ToInt32(num);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// The native write always starts at index 0, so a nonzero offset first copies the
			// count bytes from that offset into a new array.
			if (offset == 0)
			{
				int status = MobileDeviceNative.AFCFileRefWrite(this.v_AfcHandle, this.v_Handle, buffer, (uint)count);
				if (status != 0)
				{
					throw new IOException("AFCFileRefWrite failed: " + status);
				}
				return;
			}
			byte[] array = new byte[count];
			Buffer.BlockCopy(buffer, offset, array, 0, count);
			int num = MobileDeviceNative.AFCFileRefWrite(this.v_AfcHandle, this.v_Handle, array, (uint)count);
			if (num != 0)
			{
				throw new IOException("AFCFileRefWrite failed: " + num);
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			// The SeekOrigin value (Begin 0, Current 1, End 2) is passed as the origin, and the
			// new offset is read back through Position.
			MobileDeviceNative.AFCFileRefSeek(this.v_AfcHandle, this.v_Handle, offset, Convert.ToUInt32(origin));
			return this.Position;
		}

		public override void Flush()
		{
			MobileDeviceNative.AFCFlushData(this.v_AfcHandle, this.v_Handle);
		}

		public void Lock(int tries)
		{
			// Makes at most tries attempts, stops at the first status of 0 and waits 250 ms after
			// each failure. Three failures take about 750 ms and return without an exception, and
			// a value of zero or less makes no attempt.
			for (int i = 0; i <= tries - 1; i++)
			{
				int num = MobileDeviceNative.AFCFileRefLock(this.v_AfcHandle, this.v_Handle);
				if (num == 0)
				{
					break;
				}
				Thread.Sleep(250);
			}
		}

		public void Unlock()
		{
			MobileDeviceNative.AFCFileRefUnlock(this.v_AfcHandle, this.v_Handle);
		}

		public override void Close()
		{
			// A zero handle means closed, so later Close or Dispose calls do nothing. The AFC
			// connection handle is left open.
			if (this.v_Handle != 0L)
			{
				MobileDeviceNative.AFCFileRefClose(this.v_AfcHandle, this.v_Handle);
				this.v_Handle = 0L;
			}
		}

		public static iPhoneFile Open(iPhoneDevice phone, string path, FileAccess openmode) //path是iPhone上的文件路径。
		{
			return iPhoneFile.Open(phone, phone.GetDefaultAfcHandle(), path, openmode);
		}

		/// <summary>
		/// Any FileAccess value outside the three cases throws before anything is sent to the
		/// device.
		/// </summary>
		public static iPhoneFile Open(iPhoneDevice phone, IntPtr afcHandle, string path, FileAccess openMode)
		{
			long result = 0L;
			AfcFileMode mode = AfcFileMode.None;
			switch (openMode)
			{
				case FileAccess.Read:
					mode = AfcFileMode.Read;
					break;
				case FileAccess.Write:
					mode = AfcFileMode.Write;
					break;
				case FileAccess.ReadWrite:
					mode = AfcFileMode.ReadWrite;
					break;
				default:
					throw new NotImplementedException("openmode.ToString()");
			}
			IntPtr ptr = CoreFoundation.StringToHeap(path, Encoding.UTF8);
			int num = MobileDeviceNative.AFCFileRefOpen(afcHandle, ptr, (int)mode, ref result);
			if (num != 0)
			{
				throw new IOException("AFCFileRefOpen failed: " + num + " - " + path);
			}
			return new iPhoneFile(phone, afcHandle, result, mode, path);
		}

		public static iPhoneFile OpenByAFC(iPhoneDevice phone, string path, FileAccess openMode)
		{
			long result = 0L;
			AfcFileMode mode = AfcFileMode.None;
			IntPtr ptr = IntPtr.Zero;
			switch (openMode)
			{
				case FileAccess.Read:
				case FileAccess.ReadWrite:
					mode = AfcFileMode.Read;
					break;
				case FileAccess.Write:
					mode = AfcFileMode.Write;
					break;
				default:
					throw new NotImplementedException("openmode.ToString()");
			}
			int num = 0;
			IntPtr ptr2 = IntPtr.Zero;
			try
			{
				// First tries MobileAfcHandle with the path as given. If that fails on a
				// Jailbreaked device, it retries on DefaultAfcHandle with the media prefix added,
				// so "DCIM/a.jpg" becomes "/var/mobile/Media/DCIM/a.jpg".
				ptr = phone.MobileAfcHandle;
				ptr2 = CoreFoundation.StringToHeap(path, Encoding.UTF8);
				num = MobileDeviceNative.AFCFileRefOpen(ptr, ptr2, (int)mode, ref result);
				if (num != 0 && phone.Jailbreaked)
				{
					ptr = phone.DefaultAfcHandle;
					path = "/var/mobile/Media/" + path;
					ptr2 = CoreFoundation.StringToHeap(path, Encoding.UTF8);
					num = MobileDeviceNative.AFCFileRefOpen(ptr, ptr2, (int)mode, ref result);
				}
			}
			catch (Exception value)
			{
				// Exceptions are only logged, so control still reaches the status check below.
				quameVik.CoreFoundation.Common.LogException(value.ToString(), "VlNwXdZQnXqdw.ICqeLYogp0Z04");
			}
			if (num != 0)
			{
				throw new IOException("AFCFileRefOpen failed: " + num + " - " + path);
			}
			// Stores the handle and path that were actually opened, so GetFileInfo and Length
			// later query the same connection and full path.
			return new iPhoneFile(phone, ptr, result, mode, path);
		}

		public static iPhoneFile OpenRead(iPhoneDevice phone, string path)
		{
			return iPhoneFile.Open(phone, phone.GetDefaultAfcHandle(), path, FileAccess.Read);
		}

		public static iPhoneFile OpenRead(iPhoneDevice phone, IntPtr afcHandle, string path)
		{
			return iPhoneFile.Open(phone, afcHandle, path, FileAccess.Read);
		}

		public static iPhoneFile OpenWrite(iPhoneDevice phone, string path)
		{
			return iPhoneFile.Open(phone, phone.GetDefaultAfcHandle(), path, FileAccess.Write);
		}

		public static iPhoneFile OpenWrite(iPhoneDevice phone, IntPtr afcHandle, string path)
		{
			return iPhoneFile.Open(phone, afcHandle, path, FileAccess.Write);
		}

		/// <summary>
		/// Private, so instances come only from the Open methods with a handle that opened
		/// successfully.
		/// </summary>
		private iPhoneFile(iPhoneDevice phone, IntPtr afcHandle, long handle, AfcFileMode mode, string strPath)
		{
			this.v_Phone = phone;
			this.v_Mode = mode;
			this.v_Handle = handle;
			this.v_AfcHandle = afcHandle;
			this.v_LocalPath = strPath;
		}
		private AfcFileMode v_Mode;
		private long v_Handle;
		private iPhoneDevice v_Phone;
		private string v_LocalPath = "";
		private IntPtr v_AfcHandle = IntPtr.Zero;
	}
}
