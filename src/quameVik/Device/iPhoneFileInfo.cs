/*
 * Holds stat-style metadata for a file or directory, built from local FileInfo/DirectoryInfo, from
 * a device attribute string of semicolon-separated key=value pairs, or from explicit values plus a
 * caller tag. Times are kept as nanoseconds since 1970-01-01. st_mtime and st_birthtime turn them
 * back into DateTime by whole seconds plus _timeZone seconds. Size is kept as a string and parsed
 * on every read.
 */
using System;
using System.IO;

namespace quameVik.Device
{
	public class iPhoneFileInfo
	{
		private string _size;

		private string _blocks;

		private string _nlink;

		private string _ifmt;

		private string _linkTarget;

		private bool _isDirectory;

		private string _attributes;

		private long _mtime;

		private long _birthtime;

		private int _timeZone;

		private string _filePath;

		private object _tag;

		/// <summary>
		/// Trailing slashes are trimmed so that a directory path such as "/a/b/" yields "b" instead
		/// of an empty name.
		/// </summary>
		public string FileName
		{
			get
			{
				return Path.GetFileName(this._filePath.TrimEnd(new char[] { '/' }));
			}
		}

		public string FilePath
		{
			get
			{
				return this._filePath;
			}
			set
			{
				this._filePath = value;
			}
		}

		public object Tag
		{
			get
			{
				return this._tag;
			}
		}

		public iPhoneFileInfo(DirectoryInfo info)
		{
			this._size = "";
			this._blocks = "";
			this._nlink = "";
			this._ifmt = "";
			this._linkTarget = "";
			this._attributes = "";
			this._filePath = info.FullName;
			this._isDirectory = true;
			// The cast to long drops fractional seconds before scaling to nanoseconds. _timeZone
			// is still zero here, so 90.7 seconds after the epoch is stored as 90,000,000,000.
			this._birthtime = (long)info.CreationTime.Subtract(DateTime.Parse("1970-01-01 00:00:00")).TotalSeconds * 1000000000L - this._timeZone;
			this._mtime = (long)info.LastWriteTime.Subtract(DateTime.Parse("1970-01-01 00:00:00")).TotalSeconds * 1000000000L - this._timeZone;
		}

		public iPhoneFileInfo(FileInfo info)
		{
			this._size = "";
			this._blocks = "";
			this._nlink = "";
			this._ifmt = "";
			this._linkTarget = "";
			this._attributes = "";
			this._filePath = info.FullName;
			this._size = info.Length.ToString();
			this._isDirectory = false;
			this._birthtime = (long)info.CreationTime.Subtract(DateTime.Parse("1970-01-01 00:00:00")).TotalSeconds * 1000000000L - this._timeZone;
			this._mtime = (long)info.LastWriteTime.Subtract(DateTime.Parse("1970-01-01 00:00:00")).TotalSeconds * 1000000000L - this._timeZone;
		}

		public iPhoneFileInfo(string attributes, int timeZone, string filePath) : this(attributes, false, timeZone, filePath)
		{
		}

		public iPhoneFileInfo(string attributes, bool isDirectory, int timeZone, string filePath)
		{
			this._size = "";
			this._blocks = "";
			this._nlink = "";
			this._ifmt = "";
			this._linkTarget = "";
			this._attributes = "";
			this._filePath = string.Empty;
			this._isDirectory = isDirectory;
			this._attributes = attributes;
			this._timeZone = timeZone;
			this._filePath = filePath;
			// Splits on ';' and then on '='. A piece that does not yield exactly two parts is
			// skipped, keys are matched in lowercase, and unknown keys are ignored. For example,
			// "st_size=4096;st_ifmt=S_IFDIR" sets _size to "4096" and _ifmt to "S_IFDIR".
			string[] pairs = attributes.Split(string.Concat(';').ToString().ToCharArray());
			for (int i = 0; i < pairs.Length; i++)
			{
				string[] pair = pairs[i].Split(string.Concat('=').ToString().ToCharArray());
				if (pair.Length == 2)
				{
					string key = pair[0].ToString().ToLower();
					switch (key)
					{
						case "st_size":
							this._size = pair[1];
							break;
						case "st_mtime":
							// Expected in nanoseconds, as st_mtime divides by 10^9. A non-numeric
							// value makes long.Parse throw out of the constructor.
							this._mtime = long.Parse(pair[1]);
							break;
						case "st_blocks":
							this._blocks = pair[1];
							break;
						case "st_nlink":
							this._nlink = pair[1];
							break;
						case "linktarget":
							this._linkTarget = pair[1];
							break;
						case "st_birthtime":
							this._birthtime = long.Parse(pair[1]);
							break;
						case "st_ifmt":
							this._ifmt = pair[1];
							break;
					}
				}
			}
		}

		/// <summary>
		/// _birthtime and _timeZone stay zero on this path, so st_birthtime returns 1970-01-01
		/// 00:00:00.
		/// </summary>
		public iPhoneFileInfo(string filePath, bool isDirectory, long fileSize, DateTime modifyDate, object tag)
		{
			this._size = "";
			this._blocks = "";
			this._nlink = "";
			this._ifmt = "";
			this._linkTarget = "";
			this._attributes = "";
			this._filePath = string.Empty;
			this._isDirectory = isDirectory;
			this._filePath = filePath;
			this._size = fileSize.ToString();
			this._mtime = quameVik.CoreFoundation.Common.ConvertToPhoneTime(modifyDate, DateTime.Parse("1970-01-01 00:00:00")) * 1000000000L;
			this._tag = tag;
		}

		/// <summary>
		/// Common.GetLong parses the stored string on each access, and _size is empty until a
		/// constructor sets it.
		/// </summary>
		public long st_size
		{
			get
			{
				return quameVik.CoreFoundation.Common.GetLong(this._size);
			}
		}

		public string st_blocks
		{
			get
			{
				return this._blocks;
			}
		}

		public string st_nlink
		{
			get
			{
				return this._nlink;
			}
		}

		public string st_ifmt
		{
			get
			{
				return this._ifmt;
			}
		}

		public string LinkTarget
		{
			get
			{
				return this._linkTarget;
			}
		}

		public bool isDirectory
		{
			get
			{
				return this._isDirectory;
			}
		}

		public string Attributes
		{
			get
			{
				return this._attributes;
			}
		}

		public DateTime st_mtime
		{
			get
			{
				// Integer division drops sub-second precision before the offset is added. For
				// example, _mtime 1,500,000,000,000 with _timeZone 3600 gives 1500 + 3600 = 5100
				// seconds, which is 1970-01-01 01:25:00.
				return DateTime.Parse("1970-01-01 00:00:00").AddSeconds((double)(this._mtime / 1000000000L + this._timeZone));
			}
		}

		public DateTime st_birthtime
		{
			get
			{
				return DateTime.Parse("1970-01-01 00:00:00").AddSeconds((double)(this._birthtime / 1000000000L + this._timeZone));
			}
		}
	}
}
