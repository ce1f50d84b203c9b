/*
 * Builds paths to bundled and extended resources, loads images, and resolves localized strings
 * from .lproj bundles on macOS. Image helpers pick a double-resolution file when the main screen's
 * backing scale factor is 2 and fall back to the plain file. String lookups try the app's own
 * table for the current UI language and then the business table. CheckHtmlResouce compares the
 * hash of a local package with a server-reported hash and downloads a replacement in the
 * background.
 */
using System;
using System.IO;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using Foundation;

namespace GarroVik
{
	public static class ResourcesHelper
	{
		/// <summary>
        /// Icon.
        /// </summary>
		public static string GarroVikBusinessIcon{
			get{
				// The path is relative, made only of "Resource", "Image" and the file name; no
				// bundle root is prepended here.
				return Path.Combine("Resource", "Image", "map-icon.png");
			}
		}

		/// <summary>
        /// Icon.
        /// </summary>
		public static string RemoteSupportIcon{
			get{
				return Path.Combine("Resource", "Image", "rs-icon.png");
			}
		}


        /// <summary>
        /// The warn icon.
        /// </summary>
        public static string WarnIcon{
			get{
				return Path.Combine("Resource", "Image", "notice_icon.png");
			}
		}

		/// <summary>
		/// Resolves the file name against the main bundle's resource directory.
		/// </summary>
		public static string GetImageFile(string filename, bool doubleIcon = true)
		{
			return GetImageFile(Foundation.NSBundle.MainBundle.ResourcePath, filename, doubleIcon);
		}

		public static string GetImageFile(string path, string filename, bool doubleIcon = true)
		{
			// With scale factor 2 and doubleIcon set, "logo.png" becomes "logo_2x.png" under path;
			// if that file does not exist, the plain "logo.png" path is used instead. In every
			// other case the plain path is returned without any existence check.
			string uiname = "";
			// if isDouble
			if (AppKit.NSScreen.MainScreen.BackingScaleFactor == 2 && doubleIcon) 
			{
				string name = System.IO.Path.GetFileNameWithoutExtension(filename) + "_2x";
				string extension = System.IO.Path.GetExtension(filename);
				uiname = Path.Combine(path, name + extension);
				if (!File.Exists(uiname))
				{
					uiname = Path.Combine(path, filename);
				}
			}
			else
			{
				uiname = Path.Combine(path, filename);;
			}
			return uiname;
		}
		public static string GetFile(string subPath, string filename)
		{
			// The subPath and filename are joined with a forward slash first, so ("Resource",
			// "a.zip") gives ResourcePath/Resource/a.zip.
			return Path.Combine(Foundation.NSBundle.MainBundle.ResourcePath, string.Format("{0}/{1}", subPath, filename));
		}

		public static AppKit.NSImage GetImage(string filename)
		{
			AppKit.NSImage img = null;
			try
			{
				using (Foundation.NSAutoreleasePool pool = new Foundation.NSAutoreleasePool())
				{
					// The bundle is searched by the name without its extension, so "icon.png" and
					// "icon.jpg" resolve to the same lookup.
					Foundation.NSUrl url = Foundation.NSBundle.MainBundle.GetUrlForImageResource(System.IO.Path.GetFileNameWithoutExtension(filename));
					if (url != null)
					{
						Foundation.NSData data = Foundation.NSData.FromUrl(url);
						if (data != null)
						{
							img = new AppKit.NSImage(data);
							// The NSData is disposed once the image has been built from it; img
							// stays null when the URL or data is missing or when an exception is
							// logged.
							data.Dispose();
						}
					}
				}
			}
			catch (Exception err) {
				Log.Warning(err, "GarroVik GetImage");
			}
			return img;
		}


		/// <summary>
        /// Gets the resource gif image.
        /// </summary>
        /// <returns>The resource gif image.</returns>
        /// <param name="fileName">File name.</param>
        /// <param name="hdImage">If set to <c>true</c> hd image.</param>
        public static NSImage GetResourceGifImage(string fileName, bool hdImage = true)
        {
            NSImage source = null;

            try
            {
				string name = Path.GetFileNameWithoutExtension(fileName);
                string resourcefile = "";

                nfloat scale = AppKit.NSScreen.MainScreen.BackingScaleFactor;
				if (hdImage)
				{
					if (scale == 2)
					{
						resourcefile = name + "@2x.gif";
					}
					else
					{
						resourcefile = name + ".gif";
					}
				
					resourcefile = Path.Combine(NSBundle.MainBundle.ResourcePath, resourcefile);
					
					// If the chosen full path does not exist, the value falls back to the bare
					// name "spin.gif" with no directory, and that bare name is what
					// NSImageExtension.ToImage receives.
					if (!File.Exists(resourcefile))
					{
						resourcefile = name + ".gif";
					}
				}
				else
				{
					// When hdImage is false, the bare name is used directly and no bundle path is
					// combined.
					resourcefile = name + ".gif";
				}

				source = NSImageExtension.ToImage(resourcefile);
            }
            catch (Exception err)
            { 
                Log.Warning(err, "GarroVik GetResourceGifImage");
            }

            // Returns null if an exception was logged before ToImage produced an image.
            return source;
        }

		/// <summary>
		/// Treats source as a horizontal strip of count equal-width frames and returns frame index.
		/// For a 300x100 source with count 3 and index 1, each frame is 100 wide, and the region
		/// from x=100 to x=200 is drawn into a new 100x100 image. A null or invalid source returns
		/// null.
		/// </summary>
		public static AppKit.NSImage GetImageFromGroups(AppKit.NSImage source, int index, int count)
		{
			if (source == null)
			{
				return null;
			}

			if (!source.IsValid)
		    {
				return null;
		    }
		    
			NSImage item = null;
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                try
                {
                    // An empty image is assigned first, so if drawing throws and the exception is
                    // logged, the caller gets this empty NSImage rather than null.
                    item = new NSImage();
				    if (source != null)
				    {

                        nfloat width = source.Size.Width / count;
                        nfloat height = source.Size.Height;

                        item = new NSImage(new CGSize(width, height));

					    CGRect destRect = new CGRect(0, 0, width, height);

					    CGRect fromRect = new CGRect(width * index, 0, width, height);

					    // Drawing is skipped when the computed frame size is empty, and the blank
					    // sized image is returned instead.
					    if (!item.Size.IsEmpty)
					    {
						    item.LockFocus();
						    source.Draw(destRect, fromRect, AppKit.NSCompositingOperation.Highlight, 1, true, null);
						    item.UnlockFocus();
					    }
				    }
                }
                catch (Exception err)
                {
                    Log.Warning(err, "GarroVik GetImageFromGroups");
                }
            }
			return item;
		}


		/// <summary>
		/// Resolves under the extended resource folder rather than the app bundle, which is what
		/// GetFile and the image helpers use.
		/// </summary>
		public static string GetHtmlResource(string fileName)
		{
			return Path.Combine(Folder.ExtendResourceFolder, "Resource/" + fileName);
		}



		public static string GetBusinessHtmlResource(string fileName)
		{
            return Path.Combine(Folder.ExtendResourceFolder, "Resource/Business/" + fileName);
		}

        /// <summary>
        /// File内容显示成
        ///      1.44.999.42
        ///        12/5/17
        ///        B1ED9B06D1007AE3D07E60AAE62EFB34
        /// 只需要第一行0.1.24格式的数据
        /// </summary>
        /// <returns>The html version.</returns>
        /// <param name="file">File.</param>
		public static string GetHtmlVersion(string file)
		{
            string version = "";
			try
			{
                // An empty or null file argument means the default version.txt in the extended
                // resource folder. The result is the first line of the file, or "" when the file
                // is missing or empty or reading it fails.
                string path = string.IsNullOrEmpty(file) ? Path.Combine(Folder.ExtendResourceFolder, "Resource/version.txt") : file;
				if (File.Exists(path))
				{
                    string[] arry = File.ReadAllLines(path);
                    if (arry.Length > 0)
				    {
                        version = arry[0];
				    }
				}
			} 
			catch (Exception err)
			{ 
				Log.Warning(err, "GarroVik GetHtmlVersion");
			}

            return version;
		}

		/// <summary>
		/// Runs the whole check on a worker started through ThreadManager, so this method returns
		/// at once. callBack is raised, with a null sender and the downloaded file path, only after
		/// a download whose hash matches the server's.
		/// </summary>
		public static void CheckHtmlResouce(EventHandler<ExecuteResultArgs> callBack)
		{
			ThreadManager.Shares.Start("CheckHtmlResouce", () => {
				try
				{
					// 先取本地文件
					string localFilePath = Path.Combine(Folder.ResourceCacheFolder, "GarroVikn.zip");

					string localHash = "";

                    // The cached zip is preferred; the copy shipped in the bundle's Resource
                    // folder is hashed only when no cached copy exists.
                    if (!File.Exists(localFilePath))
                    {
                        localFilePath = ResourcesHelper.GetFile("Resource", "GarroVikn.zip");
                    }

					if (File.Exists(localFilePath))
					{
						localHash = FileHelper.GetFileHash(localFilePath);
					}
				   // 获取远程HASH
					string url = string.Format(AirSetting.UrlUpgradeWebPackage, Common.GetVersionNumber(), Common.GetSoftVersion(), AirHelper.Biz_Device_Type);

					var result = WebHelper.Shares.GetString(url);
					if (result.NoError)
					{
						JsonObject reply = result.JsonObject == null ? JsonParser.ParseString(result.ToString()) : result.JsonObject;
						// A reply code of 1 is the only case that reads a hash and URL; any other
						// code leaves the local files untouched.
						if (reply.GetCodeValue() == 1)
						{
							JsonObject data = reply.GetDataObject();

							string hash = data.GetString("hash", false);
							url = data.GetString("url", false);

							// hash不同，需要下载
							if (localHash.IsEmpty() || !localHash.Compare(hash))
							{
								if (!url.IsEmpty())
								{
									// The download target is the same cache path checked first, so
									// it is deleted and then overwritten by the new package.
									string temp_file = Path.Combine(Folder.ResourceCacheFolder, "GarroVikn.zip" );

									Log.Information("##dev##Resource 开始下载新文件");
									try
									{
										File.Delete(temp_file);
										if (WebHelper.Shares.DownloadFileForSync(url, temp_file))
										{
											if (File.Exists(localFilePath))
											{
												// The downloaded file is rehashed; on a mismatch it
												// is deleted and no callback fires.
												localHash = FileHelper.GetFileHash(temp_file);
												if (!localHash.Compare(hash))
												{
													temp_file.DeleteFile();
												}
												else
												{
													Log.Information("##dev##Resource new file success");
													callBack?.Invoke(null, new ExecuteResultArgs(temp_file));
												}
											}
										}
									}
									catch (System.IO.IOException err) 
									{
										Log.Warning(err, "GarroVik CheckHtmlResouce");
									}
								}
							}
						}
					}
					else
					{
						Log.Information("##dev##Resource request info", result.ReturnCode, result.Message);
					}
				}
				catch (Exception err)
				{
					Log.Warning(err, "GarroVik CheckHtmlResouce");
				}
			});
		}

		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="key">Key.</param>
		public static string GetString(string key) 
		{
			// Looks in the app's own strings for the current UI language first. A result that
			// Compare matches to the key is taken as "not found", and the business strings are
			// consulted instead.
			string value = GetString(key, AirConfig.Shares.CurrentUILanguage);
			if (value.Compare(key))
			{ 
				value = GetBusinessString(key); 
			}
			return value;
		}

		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="key">Key.</param>
		/// <param name="locale">Locale.</param>
		public static string GetString(string key, string locale)
		{
			// Starts as the key so that a missing bundle or an exception yields the key itself,
			// trimmed.
			string retStr = key;
			try
			{
				string sPath = Foundation.NSBundle.MainBundle.PathForResource(locale, "lproj");
				// Uses locale.lproj from the main bundle, for example "de" gives de.lproj.
				// Base.lproj is used when that folder is missing or cannot be opened as a bundle.
				Foundation.NSBundle bundle = sPath != null ? Foundation.NSBundle.FromPath(sPath) ?? Foundation.NSBundle.FromPath (Foundation.NSBundle.MainBundle.PathForResource ("Base", "lproj")) : Foundation.NSBundle.FromPath (Foundation.NSBundle.MainBundle.PathForResource ("Base", "lproj"));

				if (bundle != null)
				{
					retStr = bundle.GetLocalizedString(key, null, null);
				}
			}
		    catch (Exception err)
		    { 
		   		Log.Warning("GarroVik GetString", err.ToString(), locale, key);
		    }
			return retStr.Trim();
		}

		/// <summary>
		/// Gets the business string.
		/// </summary>
		/// <returns>The business string.</returns>
		/// <param name="key">Key.</param>
		public static string GetBusinessString(string key)
		{
			return GetBusinessString(key, AirConfig.Shares.CurrentUILanguage);
		}

		/// <summary>
		/// Gets the business string.
		/// </summary>
		/// <returns>The business string.</returns>
		/// <param name="key">Key.</param>
		/// <param name="locale">Locale.</param>
		public static string GetBusinessString(string key, string locale)
		{
			string retStr = key;
			try
			{
				// For locale "fr" this looks for
				// Business_LocalizableStrings/Business_LocalizableStrings_fr.lproj, falling back
				// to the _en folder when it is absent or fails to load.
				string sPath = Foundation.NSBundle.MainBundle.PathForResource(string.Format("Business_LocalizableStrings/Business_LocalizableStrings_{0}", locale), "lproj");
                Foundation.NSBundle bundle = sPath != null ? Foundation.NSBundle.FromPath(sPath) ?? Foundation.NSBundle.FromPath(Foundation.NSBundle.MainBundle.PathForResource("Business_LocalizableStrings/Business_LocalizableStrings_en", "lproj")) : Foundation.NSBundle.FromPath(Foundation.NSBundle.MainBundle.PathForResource("Business_LocalizableStrings/Business_LocalizableStrings_en", "lproj"));

                if (bundle != null)
				{
                    retStr = bundle.GetLocalizedString(key, null, null);
				}
			}
			catch (Exception err) 
			{
                Log.Warning("GarroVik GetBusinessString", err.ToString(), locale, key);
			}

			return retStr.Trim();
		}

	}
}
