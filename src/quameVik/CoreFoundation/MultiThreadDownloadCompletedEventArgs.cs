/*
 * Carries the state of a finished multi-threaded download to event handlers: the target path, the
 * byte counts received and expected, and cancel and delete flags, with progress and success
 * computed from those counts.
 */
using System;

namespace quameVik.CoreFoundation
{
	public class MultiThreadDownloadCompletedEventArgs : EventArgs
	{
		private string filePath;

		private long resourceSize;

		private long receiveSize;

		private bool cancel;

		private bool isDelete;

		private string lastErrorMsg;

		public string FilePath
		{
			get
			{
				return filePath;
			}
			set
			{
				filePath = value;
			}
		}

		public long ResourceSize
		{
			get
			{
				return resourceSize;
			}
			set
			{
				resourceSize = value;
			}
		}

		public long ReceiveSize
		{
			get
			{
				return receiveSize;
			}
			set
			{
				receiveSize = value;
			}
		}

		public bool Cancel
		{
			get
			{
				return cancel;
			}
			set
			{
				cancel = value;
			}
		}

		/// <summary>
		/// Both derived paths are rebuilt from FilePath on each read, so ConfigPath always extends
		/// TempPath, which in turn extends FilePath.
		/// </summary>
		public string TempPath => FilePath + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(130780);

		public string ConfigPath => TempPath + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(274160);

		public int Progress
		{
			get
			{
				int result = 0;
				// Without a positive size the result stays 0, which avoids dividing by zero.
				if (resourceSize > 0)
				{
					// Integer division truncates, so 1023 of 2048 bytes gives 49.
					result = Convert.ToInt32(receiveSize * 100 / resourceSize);
				}
				return result;
			}
		}

		public string LastErrorMsg => lastErrorMsg;

		public bool IsDelete
		{
			get
			{
				return isDelete;
			}
			set
			{
				isDelete = value;
			}
		}

		/// <summary>
		/// A zero or unknown size never counts as success.
		/// </summary>
		public bool IsSuccessed => resourceSize > 0 && receiveSize >= resourceSize;

		public MultiThreadDownloadCompletedEventArgs()
		{
			WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
			// Starting from an empty path keeps TempPath and ConfigPath from building on null.
			FilePath = string.Empty;
			lastErrorMsg = "";
		}
	}
}
