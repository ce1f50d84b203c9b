using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using AppKit;
using CoreGraphics;
using ICSharpCode.SharpZipLib.Zip;
using quameVik.CoreFoundation;

namespace GarroVik
{
	/// <summary>
	/// The members the library code under quameVik calls on Utility besides those in Utility.cs.
	/// </summary>
	public static partial class Utility
	{
		/// <summary>
		/// Empty reads of a download stream that DownloadSubData retries, 50 ms apart, before it
		/// gives the part up: 100 of them wait 5 s.
		/// </summary>
		public const int DownloadMaxTryCount = 100;

		/// <summary>
		/// The user agent of the program's own downloads: its assembly name and version, e.g.
		/// "GarroVik/1.0.0.0".
		/// </summary>
		public static string GetSvrUserAgent
		{
			get
			{
				var name = typeof(Utility).Assembly.GetName();
				return string.Format("{0}/{1}", name.Name, name.Version);
			}
		}

		/// <summary>
		/// The macOS version (e.g. 10.15.7).
		/// </summary>
		public static Version OSVersion
		{
			get { return new Version(Common.GetOSVersion()); }
		}

		/// <summary>
		/// GarroVik is not the Panda build, so the Panda names and marks are never chosen.
		/// </summary>
		public static bool IsPanda()
		{
			return false;
		}

		/// <summary>
		/// An app is a Tui app when its identifier starts with the Tui SKU for iPhone or for iPad.
		/// </summary>
		public static bool CheckIsTui(string identifier)
		{
			if (string.IsNullOrEmpty(identifier))
			{
				return false;
			}
			return identifier.StartsWith(quameVik.CoreFoundation.Common.GetTuiAppSKU(false), StringComparison.Ordinal)
				|| identifier.StartsWith(quameVik.CoreFoundation.Common.GetTuiAppSKU(true), StringComparison.Ordinal);
		}

		/// <summary>
		/// Windows' GlobalMemoryStatus (kernel32). macOS has no kernel32, so the call throws
		/// (DllNotFoundException or EntryPointNotFoundException) and the callers, which catch it,
		/// report no memory size.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "GlobalMemoryStatus")]
		public static extern void GlobalMemoryStatus(ref MEMORY_INFO meminfo);

		/// <summary>
		/// Appends text and a line end to the log file at path, creating its folder. Errors are
		/// swallowed: a log that cannot be written must not stop the caller.
		/// </summary>
		public static void CallWriteLog(string path, string text)
		{
			try
			{
				lock (logLock)
				{
					string dir = Path.GetDirectoryName(path);
					if (!string.IsNullOrEmpty(dir))
					{
						Directory.CreateDirectory(dir);
					}
					File.AppendAllText(path, text + Environment.NewLine, Encoding.UTF8);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		static readonly object logLock = new object();

		/// <summary>
		/// At exit the program's log is flushed and closed.
		/// </summary>
		public static void LogExit()
		{
			Serilog.Log.CloseAndFlush();
		}

		/// <summary>
		/// Deletes the folder with everything in it; a missing folder counts as deleted. Failures
		/// are logged and give false.
		/// </summary>
		public static bool DeleteDirectory(string path)
		{
			try
			{
				if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
				return true;
			}
			catch (Exception ex)
			{
				LogException(ex, "DeleteDirectory");
				return false;
			}
		}

		/// <summary>
		/// The text at url, decoded with encoding; "" when it cannot be read.
		/// </summary>
		public static string GetContentStringFromUrl(string url, Encoding encoding)
		{
			string comment = string.Empty;
			return GetContentStringFromUrl(url, encoding, 20000, string.Empty, ref comment, null, null);
		}

		/// <summary>
		/// GETs url, or POSTs postData with contentType when postData is given, and returns the reply
		/// decoded with encoding. timeout is in milliseconds; referer is sent when not empty. On a
		/// failure the result is "" and comment holds the error.
		/// </summary>
		public static string GetContentStringFromUrl(string url, Encoding encoding, int timeout, string referer, ref string comment, byte[] postData, string contentType)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Timeout = timeout;
				request.ReadWriteTimeout = timeout;
				request.UserAgent = GetSvrUserAgent;
				if (!string.IsNullOrEmpty(referer))
				{
					request.Referer = referer;
				}
				if (postData != null)
				{
					request.Method = "POST";
					request.ContentType = string.IsNullOrEmpty(contentType) ? "application/x-www-form-urlencoded" : contentType;
					request.ContentLength = postData.Length;
					using (Stream body = request.GetRequestStream())
					{
						body.Write(postData, 0, postData.Length);
					}
				}
				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding ?? Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				comment = ex.Message;
				LogException(url + " " + ex.Message, "GetContentStringFromUrl");
				return string.Empty;
			}
		}

		/// <summary>
		/// Every match of every pattern as a row, with one column per group name holding that
		/// group's text ("" for a group the pattern lacks).
		/// </summary>
		public static DataTable GetMatchStrings(string text, string[] patterns, string[] groupNames)
		{
			DataTable table = new DataTable();
			foreach (string name in groupNames)
			{
				table.Columns.Add(name, typeof(string));
			}
			if (string.IsNullOrEmpty(text))
			{
				return table;
			}
			foreach (string pattern in patterns)
			{
				foreach (Match match in Regex.Matches(text, pattern))
				{
					DataRow row = table.NewRow();
					foreach (string name in groupNames)
					{
						row[name] = match.Groups[name].Value;
					}
					table.Rows.Add(row);
				}
			}
			return table;
		}

		/// <summary>
		/// The value of name in a header or query text of name/value pairs separated by ';', '&amp;'
		/// or ',' and split at delimiter, e.g. "a.ipa" for filename in
		/// <c>attachment; filename="a.ipa"</c>. Names compare without case; trimQuotes takes the
		/// quotes off the value. "" when the name is absent.
		/// </summary>
		public static string GetParamValueFromQuery(string name, string text, string delimiter, bool trimQuotes)
		{
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			foreach (string pair in text.Split(new char[] { ';', '&', ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int pos = pair.IndexOf(delimiter, StringComparison.Ordinal);
				if (pos <= 0 || string.Compare(pair.Substring(0, pos).Trim().Trim('\u00a0'), name, StringComparison.OrdinalIgnoreCase) != 0)
				{
					continue;
				}
				string value = pair.Substring(pos + delimiter.Length).Trim().Trim('\u00a0');
				return trimQuotes ? value.Trim('"', '\'') : value;
			}
			return string.Empty;
		}

		/// <summary>
		/// The value of name inside the value of section (e.g. a field of a cookie whose own value
		/// is a query), both found as by GetParamValueFromQuery with '='; the section's value is
		/// URL-decoded first. "" when either is absent.
		/// </summary>
		public static string GetParamValueFromQuery(string name, string text, string section)
		{
			string sectionValue = GetParamValueFromQuery(section, text, Delimiters.Equal, true);
			return GetParamValueFromQuery(name, WebUtility.UrlDecode(sectionValue), Delimiters.Equal, true);
		}

		/// <summary>
		/// The picture in the file, read through memory so that the file is not kept open;
		/// disposeMemoryStream frees that memory once the image holds its data. Null when the file
		/// is missing or no picture.
		/// </summary>
		public static NSImage GetImageFormFile(string file, bool disposeMemoryStream = false)
		{
			if (string.IsNullOrEmpty(file) || !File.Exists(file))
			{
				return null;
			}
			MemoryStream stream = null;
			try
			{
				stream = new MemoryStream(File.ReadAllBytes(file));
				return NSImage.FromStream(stream);
			}
			catch (Exception ex)
			{
				LogException(ex, "GetImageFormFile");
				return null;
			}
			finally
			{
				if (disposeMemoryStream && stream != null)
				{
					stream.Dispose();
				}
			}
		}

		/// <summary>
		/// A copy of image drawn into size: stretched, or scaled to fit when keepRatio; an image
		/// smaller than size keeps its own size unless allowEnlarge; center puts it in the middle,
		/// otherwise at the origin; backColor fills the rest.
		/// </summary>
		public static NSImage GetThumbnail(NSImage image, CGSize size, bool keepRatio, bool allowEnlarge, bool center, NSColor backColor)
		{
			if (image == null || size.Width <= 0 || size.Height <= 0)
			{
				return image;
			}
			double srcWidth = image.Size.Width, srcHeight = image.Size.Height;
			double width = size.Width, height = size.Height;
			if (srcWidth > 0 && srcHeight > 0)
			{
				if (keepRatio)
				{
					double scale = Math.Min(width / srcWidth, height / srcHeight);
					if (!allowEnlarge)
					{
						scale = Math.Min(scale, 1);
					}
					width = srcWidth * scale;
					height = srcHeight * scale;
				}
				else if (!allowEnlarge)
				{
					width = Math.Min(width, srcWidth);
					height = Math.Min(height, srcHeight);
				}
			}
			double x = center ? (size.Width - width) / 2 : 0;
			double y = center ? (size.Height - height) / 2 : 0;
			NSImage thumb = new NSImage(size);
			thumb.LockFocus();
			if (backColor != null)
			{
				backColor.SetFill();
				NSGraphics.RectFill(new CGRect(CGPoint.Empty, size));
			}
			image.DrawInRect(new CGRect(x, y, width, height), CGRect.Empty, NSCompositingOperation.SourceOver, 1);
			thumb.UnlockFocus();
			return thumb;
		}

		/// <summary>
		/// Extracts every file of the archive into folder, keeping the paths. The number of files
		/// written, -1 when the archive cannot be read.
		/// </summary>
		public static int unzip(string zipFile, string folder)
		{
			return unzip(zipFile, folder, null, null, true, true, false, null);
		}

		/// <summary>
		/// Extracts the archive's files that match filters into folder and adds each written path
		/// to files. A filter is an entry name (matching an entry of that path or ending in "/"
		/// and that name) or, when its value is true, a regular expression on the entry's path;
		/// no filters means every file. keepPath keeps the entry's folders under folder, otherwise
		/// the file goes straight into folder; an existing file is replaced only with overwrite
		/// (else kept and counted); stopWhenAllFound ends the walk once every filter has matched.
		/// Entries that would land outside folder are skipped. Returns the number of files, -1 when
		/// the archive cannot be read.
		/// </summary>
		public static int unzip(string zipFile, string folder, Dictionary<string, bool> filters, List<string> files, bool overwrite, bool keepPath, bool stopWhenAllFound, UnZipEventHandler handler)
		{
			int count = 0;
			try
			{
				string root = Path.GetFullPath(folder);
				HashSet<string> found = new HashSet<string>();
				using (ZipFile zip = new ZipFile(zipFile))
				{
					foreach (ZipEntry entry in zip)
					{
						if (!entry.IsFile)
						{
							continue;
						}
						string filter = null;
						if (filters != null && filters.Count > 0)
						{
							filter = MatchZipFilter(entry.Name, filters);
							if (filter == null)
							{
								continue;
							}
						}
						string relative = keepPath ? entry.Name : Path.GetFileName(entry.Name);
						string target = Path.GetFullPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));
						if (!target.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
						{
							continue;
						}
						if (handler != null)
						{
							UnzipEventArgs args = new UnzipEventArgs(entry.Name, target, true);
							handler(zipFile, args);
							if (args.CancelUnzip)
							{
								break;
							}
							if (!args.MustUnzip)
							{
								continue;
							}
						}
						if (overwrite || !File.Exists(target))
						{
							Directory.CreateDirectory(Path.GetDirectoryName(target));
							using (Stream input = zip.GetInputStream(entry))
							using (FileStream output = File.Create(target))
							{
								input.CopyTo(output);
							}
						}
						count++;
						if (files != null)
						{
							files.Add(target);
						}
						if (filter != null)
						{
							found.Add(filter);
							if (stopWhenAllFound && found.Count == filters.Count)
							{
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "unzip");
				return -1;
			}
			return count;
		}

		/// <summary>
		/// Whether the archive holds an entry named name, at its top or in any folder.
		/// </summary>
		public static bool zipContains(string zipFile, string name)
		{
			try
			{
				using (ZipFile zip = new ZipFile(zipFile))
				{
					foreach (ZipEntry entry in zip)
					{
						if (entry.Name == name || entry.Name.EndsWith("/" + name, StringComparison.Ordinal))
						{
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "zipContains");
			}
			return false;
		}

		static string MatchZipFilter(string entryName, Dictionary<string, bool> filters)
		{
			foreach (KeyValuePair<string, bool> filter in filters)
			{
				bool matched = filter.Value
					? Regex.IsMatch(entryName, filter.Key)
					: entryName == filter.Key || entryName.EndsWith("/" + filter.Key, StringComparison.Ordinal);
				if (matched)
				{
					return filter.Key;
				}
			}
			return null;
		}
	}
}
