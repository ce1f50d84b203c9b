/*
 * Formats byte counts for display, walks a directory tree collecting relative paths and total file
 * size, computes MD5 hashes of whole files or their leading bytes, picks non-colliding file names,
 * strips characters not allowed in names, and deletes directory trees bottom-up. Every method is
 * static and works directly on the file system or on the values passed in.
 */
using System;
using AppKit;
using Foundation;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace GarroVik
{
	public class FileHelper
	{
		public FileHelper ()
		{
		}

		/// <summary>
		/// With forLinux the units are powers of 1000; otherwise the divisors are powers of 1024
		/// but the MB and KB thresholds stay at 1,000,000 and 1000, so 1,000,000 bytes shows as
		/// "1.0 MB" (0.95 rounded) and 999 as "999B".
		/// </summary>
		public static string FormatFileSize (long lngsize, bool forLinux = true)
		{
			string strSize = "";
			if (forLinux) {
				if (lngsize >= 1000000000) {
					strSize = string.Format ("{0:F1} GB", (lngsize / (double)1000000000));
				} else if (lngsize >= 1000000) {
					strSize = string.Format ("{0:F1} MB", (lngsize / (double)1000000));
				} else if (lngsize >= 1000) {
					strSize = string.Format ("{0:F1} KB", (lngsize / (double)1000));
				} else {
					strSize = lngsize.ToString ("D") + "B";
				}
			} else {
				if (lngsize >= 1073741824 /*1024 * 1024 * 1024*/) {
					strSize = string.Format ("{0:F1} GB", (lngsize / (double)1073741824 /*1024 * 1024 * 1024*/));
				} else if (lngsize >= 1000000) {
					strSize = string.Format ("{0:F1} MB", (lngsize / (double)1048576 /* 1024 * 1024 */));
				} else if (lngsize >= 1000) {
					strSize = string.Format ("{0:F1} KB", (lngsize / (double)1024));
				} else {
					strSize = lngsize.ToString ("D") + "B";
				}
			}

			return strSize;
		}

		/// <summary>
		/// The KB branch uses integer division, so 1999 bytes gives "1KB", while MB and GB keep one
		/// decimal; no space separates number and unit.
		/// </summary>
		public static string FormatFileSizeForSpeed (long lngsize)
		{
			string strSize = "";
			if (lngsize >= 1000000000) {
				strSize = (lngsize / (double)1000000000).ToString ("F1") + "GB";
			} else if (lngsize >= 1000000) {
				strSize = (lngsize / (double)1000000).ToString ("F1") + "MB";
			} else if (lngsize >= 1000) {
				strSize = (lngsize / 1000).ToString ("D") + "KB";
			} else {
				strSize = lngsize.ToString ("D") + "B";
			}
			return strSize;
		}

		/// <summary>
		/// Appends to lstPath each directory and file as a path relative to the starting
		/// directory's name, e.g. "b" then "b/x.txt" for /a/b, and returns the total bytes of all
		/// files found.
		/// </summary>
		public static long GetChildrenPath (ref List<string> lstPath, string path, string parentPath)
		{
			long lngSize = 0;
			var diripo = new DirectoryInfo (path);

			string currentPath = parentPath.IsEmpty () ? diripo.Name : System.IO.Path.Combine (parentPath, diripo.Name);
			lstPath.Add (currentPath);
			var fileManager = NSFileManager.DefaultManager;
			NSError error;
			string[] childrenNames = fileManager.GetDirectoryContent (path, out error);
			// If listing fails, only the directory's own entry is added and it contributes 0
			// bytes.
			if (error == null) {
				foreach (string element in childrenNames) {
					string fullPath = System.IO.Path.Combine (path, element);
					if (fullPath.StartsWith ("/Volumes", StringComparison.OrdinalIgnoreCase) && string.Compare (element, "Applications", StringComparison.OrdinalIgnoreCase) == 0) {
						//不允许读取系统所在磁盘下的“application”目录
						continue;
					}
					bool blFolder = false;
					// Entries for which FileExists returns false are neither listed nor counted.
					if (fileManager.FileExists (fullPath, ref blFolder)) {
						if (blFolder) {
							lngSize += GetChildrenPath (ref lstPath, fullPath, currentPath);
						} else {
							var fi = new FileInfo (fullPath);
							lngSize += fi.Length;
							lstPath.Add (System.IO.Path.Combine (currentPath, element));
						}
					}
				}
			}
			return lngSize;
		}

		public static string GetFileHash (string strFileName)
		{
			string result;
			// ReadWrite sharing lets the file be hashed while other handles have it open for
			// writing.
			using (FileStream fileStream = new FileStream (strFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)) {
				result = Common.ToHexString (new MD5CryptoServiceProvider ().ComputeHash(fileStream));
			}
			return result;
		}

		/// <summary>
		/// Files shorter than maxLength are hashed whole; otherwise only the first maxLength bytes
		/// read by one Read call are hashed.
		/// </summary>
		public static string GetFileHash (string fileName, long maxLength)
		{
			byte[] ret = null;
			using (FileStream fileStream = new FileStream (fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)) {
				MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider ();
				if (fileStream.Length < maxLength) {
					ret = md5CryptoServiceProvider.ComputeHash (fileStream);
				} else {
					byte[] head = new byte[maxLength];
					fileStream.Read (head, 0, head.Length);
					ret = md5CryptoServiceProvider.ComputeHash (head);
				}
			}
			if (ret != null) {
				return Common.ToHexString (ret);
			}
			return "";
		}

		/// <summary>
		/// Appends _1, _2, … before the extension until no file exists at that path, so "a.txt"
		/// becomes "a_1.txt"; with the dot at index 0 the whole name counts as stem.
		/// </summary>
		public static string GetFileName (string file)
		{
			int index = 1;
			string newFile = file;
			int dot = file.LastIndexOf ('.');
			string ext = string.Empty;
			string subFile = file;
			if (dot > 0) {
				ext = file.Substring (dot);
				subFile = file.Substring (0, dot);
			}

			NSFileManager fileManager = NSFileManager.DefaultManager;
			while (fileManager.FileExists (newFile)) {
				newFile = subFile + string.Format ("_{0}", index) + ext;
				index++;
			}

			return newFile;
		}

		/// <summary>
		/// Every character in either invalid set is removed through a regex character class, and
		/// colons are stripped as well.
		/// </summary>
		public static string RemoveInvalidChars (string value)
		{
			string invalid = new string (System.IO.Path.GetInvalidFileNameChars ()) + new string (System.IO.Path.GetInvalidPathChars ());

			value = new System.Text.RegularExpressions.Regex (string.Format ("[{0}]", System.Text.RegularExpressions.Regex.Escape (invalid))).Replace (
				value, string.Empty).Replace (":", "");

			return value;
		}


		/// <summary>
		/// Deletes subdirectories depth-first, then files, then the directory itself; an exception
		/// is printed and stops only the level where it occurred.
		/// </summary>
		public static void ClearDirectory (string dirname)
		{
			try {
				string[] diritems = Directory.GetDirectories (dirname);
				if (diritems.Length > 0) {
					for (int i = 0; i < diritems.Length; i++) {
						ClearDirectory (diritems [i]);
					}
				}

				string[] fileitems = Directory.GetFiles (dirname);
				if (fileitems.Length > 0) {
					for (int j = 0; j < fileitems.Length; j++) {
						File.Delete (fileitems [j]);
					}
				}
				Directory.Delete (dirname);
			} catch (Exception e) {
				Console.WriteLine (e.ToString ());
			}
		}
	}
}
