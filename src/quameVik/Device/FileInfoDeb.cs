/*
 * Reads a Debian package's control metadata and, optionally, its icon by unpacking the archive in
 * stages into a temporary folder unique to each instance. LoadDebInfo pulls data.tar.gz and
 * control.tar.gz out of the .deb, expands them, extracts the control file and parses its Package,
 * Version, Depends, Pre-Depends and Icon fields into public fields. GetDebIcon reuses IconPath,
 * calling LoadDebInfo first when it is empty, then unpacks data.tar and loads the named icon file
 * into Icon. Both methods log exceptions instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using AppKit;
using quameVik.CoreFoundation;
using System.IO;

namespace quameVik.Device
{
	/// <summary>
	/// Deb 文件浏览管理器。
	/// </summary>
	public class FileInfoDeb
	{
		/// <summary>
		/// 临时工作目录。
		/// </summary>
		public string PathFolder;

		/// <summary>
		/// 文件路径
		/// </summary>
		public string FilePath;

		#region File Control

		/// <summary>
		/// 控制文件。
		/// </summary>
		public string ControlValue;

		/// <summary>
		///  应用包名称。
		/// </summary>
		public string Identifier;

		/// <summary>
		/// Deb Version
		/// </summary>
		public string Version;

		/// <summary>
		/// Deb 依赖
		/// </summary>
		public string Dependencies;

		/// <summary>
		/// Deb 预依赖
		/// </summary>
		public string PreDepends;

		/// <summary>
		/// Deb 的图标路径
		/// </summary>
		public string IconPath;

		/// <summary>
		/// Deb 的图标文件
		/// </summary>
		public NSImage Icon;
		#endregion
		/// <summary>
		/// 初始化 Deb 文件管理。
		/// </summary>
		/// <param name="strFileName"></param>
		public FileInfoDeb(String strFileName)
		{
			PathFolder = "";
			FilePath = "";
			ControlValue = "";
			Identifier = "";
			Version = "";
			Dependencies = "";
			PreDepends = "";
			IconPath = "";
			FilePath = strFileName;
			// The folder name ends in a fresh GUID, so two instances never share extracted files
			// even for the same package.
			PathFolder = System.IO.Path.Combine(quameVik.CoreFoundation.Folder.TempFolder, "FileInfoDeb" + Path.DirectorySeparatorChar + Guid.NewGuid().ToString());
			quameVik.CoreFoundation.Folder.CheckFolder(PathFolder);

		}

		/// <summary>
		/// 加载 Deb 的文件和信息。
		/// </summary>
		/// <returns></returns>
		public string LoadDebInfo()
		{
			return LoadDebInfo(false);
		}

		/// <summary>
		/// 加载 Deb 的文件和信息，并决定是否加载图标。
		/// </summary>
		/// <returns>control 的内容</returns>
		/// <param name="blnLoadIcon">If set to <c>true</c> bln load icon.</param>
		public string LoadDebInfo(bool blnLoadIcon)
		{
			// 准备临时目录
			// 依次加载 deb - data.tar.gz - control.tar.gz - control

			string strControl = "";
			string strDataGzFile = System.IO.Path.Combine(PathFolder, "data.tar.gz");
			string strControlTarGzFile = System.IO.Path.Combine(PathFolder, "control.tar.gz");
			string strControlTarFile = System.IO.Path.Combine(PathFolder, "control.tar");
			string strControlFile = System.IO.Path.Combine(PathFolder, "control");
			try
			{
				// When the package file is missing, extraction is skipped and later steps only
				// find files left by an earlier call on this instance; otherwise every field
				// parses as empty.
				if (System.IO.File.Exists(FilePath))
				{
					// data.tar.gz and control.tar.gz are pulled out of the outer archive here.
					if (!quameVik.CoreFoundation.Common.SevenZipExtract(FilePath, PathFolder, null, quameVik.CoreFoundation.SevenZip.InArchiveFormat.Deb, new string[] { "data.tar.gz", "control.tar.gz" }))
					{
						// A failed extraction returns an empty string and leaves the metadata
						// fields unchanged.
						return strControl;
					}
				}
				if (System.IO.File.Exists(strDataGzFile))
				{
					if (!quameVik.CoreFoundation.Common.SevenZipExtract(strDataGzFile, PathFolder, quameVik.CoreFoundation.SevenZip.InArchiveFormat.GZip))
					{
						return strControl;
					}
				}
				if (System.IO.File.Exists(strControlTarGzFile))
				{
					if (!quameVik.CoreFoundation.Common.SevenZipExtract(strControlTarGzFile, PathFolder, quameVik.CoreFoundation.SevenZip.InArchiveFormat.GZip))
					{
						return strControl;
					}
				}
				// Only the control entry is taken from control.tar; the rest of that archive is
				// not written to disk.
				if (System.IO.File.Exists(strControlTarFile))
				{
					if (!quameVik.CoreFoundation.Common.SevenZipExtract(strControlTarFile, PathFolder, null, quameVik.CoreFoundation.SevenZip.InArchiveFormat.Tar, new string[] { "control" }))
					{
						return strControl;
					}
				}
				if (System.IO.File.Exists(strControlFile))
				{
					strControl = System.IO.File.ReadAllText(strControlFile);
				}
				// Parsing runs even when no control file was found, so each field is then reset to
				// an empty string.
				Identifier = StringParse(strControl, "Package:");
				Version = StringParse(strControl, "Version:");
				Dependencies = StringParse(strControl, "Depends:");
				PreDepends = StringParse(strControl, "Pre-Depends:");
				IconPath = StringParse(strControl, "Icon:");
				// Loading the icon here does not reload metadata, because IconPath has just been
				// set.
				if (blnLoadIcon)
				{
					GetDebIcon();
				}
			}
			catch (Exception ex)
			{
				quameVik.CoreFoundation.Common.LogException(ex.ToString(), "FileInfoDeb.LoadDebInfo");
			}
			return strControl;
		}

		/// <summary>
		/// Resolves both paths before comparing. Adding a trailing separator to the base stops a
		/// sibling folder whose name merely starts with the same text from passing the check.
		/// </summary>
		private bool IsInsideFolder(string strPath)
		{
			string strBase = System.IO.Path.GetFullPath(PathFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
			return System.IO.Path.GetFullPath(strPath).StartsWith(strBase, StringComparison.Ordinal);
		}

		/// <summary>
		/// Case-insensitive lookup of a field's value up to the end of its line. Except for
		/// "Package:", the key gets a leading newline, so it matches only at the start of a line
		/// and "Depends:" never matches inside "Pre-Depends:". Example: in "Package:
		/// com.x\nVersion: 1.0\n", "Version:" becomes "\nversion:" (9 chars) and is found at 14;
		/// the next newline is at 27, so Substring(23, 4) gives " 1.0", which is trimmed to "1.0".
		/// </summary>
		private string StringParse(string strSource, string paraName)
		{
			string strRe = "";
			int intStart = -1;
			int intEnd = -1;
			if (paraName.ToLower() != "package:")
			{
				paraName = "\n" + paraName.ToLower();
			}
			else
			{
				paraName = paraName.ToLower();
			}
			intStart = strSource.ToLower().IndexOf(paraName);
			if (intStart >= 0)
			{
				intEnd = strSource.ToLower().IndexOf("\n", intStart + 1);
				// A value on the last line with no trailing newline yields an empty string.
				if (intEnd > intStart)
				{
					// The index is found in the lower-cased copy, but the text is cut from the
					// original source, so the value keeps its case.
					strRe = strSource.Substring(intStart + paraName.Length, intEnd - intStart - paraName.Length).Trim();
				}
			}
			return strRe;
		}

		/// <summary>
		/// 加载 DEB 对应的图标
		/// </summary>
		public void GetDebIcon()
		{
			// This path calls the parameterless overload, which does not load the icon, so it
			// cannot call back into this method.
			if (IconPath.Length <= 0)
			{
				LoadDebInfo();
			}
			if (IconPath.Length <= 0)
			{
				return;
			}

			string strDataGzFile = System.IO.Path.Combine(PathFolder, "data.tar.gz");
			string strDataTarFile = System.IO.Path.Combine(PathFolder, "data.tar");
			// Every "./" is removed, so "./usr/icon.png" becomes "usr/icon.png" under the temp
			// folder.
			string strIconFile = System.IO.Path.Combine(PathFolder, IconPath.Replace("./", ""));

			try
			{
				if (System.IO.File.Exists(FilePath))
				{
					quameVik.CoreFoundation.Common.SevenZipExtract(FilePath, PathFolder, null, quameVik.CoreFoundation.SevenZip.InArchiveFormat.Deb, new string[] { "data.tar.gz" });
				}
				if (System.IO.File.Exists(strDataGzFile))
				{
					quameVik.CoreFoundation.Common.SevenZipExtract(strDataGzFile, PathFolder, quameVik.CoreFoundation.SevenZip.InArchiveFormat.GZip);
				}
				if (System.IO.File.Exists(strDataTarFile))
				{
					// The tar entry is chosen by file name only, while the lookup below uses the
					// full relative path.
					quameVik.CoreFoundation.Common.SevenZipExtract(strDataTarFile, PathFolder, null, quameVik.CoreFoundation.SevenZip.InArchiveFormat.Tar, new string[] { System.IO.Path.GetFileName(IconPath) });
				}
				// An icon path that resolves outside the temp folder, for example one containing
				// "..", is never opened.
				if (IsInsideFolder(strIconFile) && System.IO.File.Exists(strIconFile))
				{
					Icon = quameVik.CoreFoundation.Utility.GetImageFormFile(strIconFile);
				}	
			}
			catch (Exception ex)
			{
				quameVik.CoreFoundation.Common.LogException(ex.ToString(), "FileInfoDeb.GetDebIcon");
			}

		}
	}
}
