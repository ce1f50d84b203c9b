/*
 * Finds image resources by name in the app bundle's resource folder, chooses @2x files on a
 * scale-2 screen, and caches loaded NSImage objects by path. The static constructor scans the
 * folder once and records each file's extension, so names given without one can be completed. The
 * public GetImage builds a path, loads it through the locked cache, which falls back from @2x to
 * the plain file, and then tries NSImage.ImageNamed. GetImageByIndex slices a horizontal strip
 * into equal frames and caches each frame under the path plus its index.
 */
using System;
using System.IO;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;

namespace quameVik.CoreModule
{
	/// <summary>
	/// My resource.
	/// </summary>
	public static class MyResource
    {
		/// <summary>
		/// The m lock object.
		/// </summary>
		private static object mLockResource;
        /// <summary>
        /// The dictionary resource.
        /// </summary>
		private static Dictionary<string, NSImage> mDictResource;
		/// <summary>
		/// The dictionary name and extension.
		/// </summary>
        private static Dictionary<string, string> mDictNameAndExt;

        /// <summary>
        /// Runs once before first use; when a name occurs with several extensions, the last one
        /// listed by GetFiles wins.
        /// </summary>
        static MyResource()
        {
            mLockResource = new object();
            mDictResource = new Dictionary<string, NSImage>();
            mDictNameAndExt = new Dictionary<string, string>();
            string[] arrFiles = Directory.GetFiles(Folder.ResourceFolder);
            foreach(string file in arrFiles){
                string strName = Path.GetFileNameWithoutExtension(file);
                string strExt  = Path.GetExtension(file);
                mDictNameAndExt[strName] = strExt;
            }
        }

        /// <summary>
        /// Gets the image path.
        /// </summary>
        /// <returns>The image path.</returns>
        /// <param name="resName">Res name.</param>
        /// <param name="resDir">Res dir.</param>
        public static string GetImagePath(string resName, string resDir = "")
        {
			string strImgPath = string.Empty;
			if (string.IsNullOrEmpty (resDir)) {
				resDir = Folder.ResourceFolder;
			}
            string resNameStrE = Path.GetFileNameWithoutExtension(resName);
            string resExt = Path.GetExtension(resName);
            if (NSScreen.MainScreen.BackingScaleFactor == 2.0f)
            {
                resNameStrE += "@2x";
            }
            // The extension is looked up only when resName has none; an unknown name stays without
            // an extension.
            if(string.IsNullOrEmpty(resExt) && mDictNameAndExt.ContainsKey(resName)){
                resExt = mDictNameAndExt[resName];
            }

			strImgPath = Path.Combine (resDir, resNameStrE + resExt);
			return strImgPath;
		}

		/// <summary>
		/// Gets the image.
		/// </summary>
		/// <returns>The image.</returns>
		/// <param name="resName">Res name.</param>
		public static NSImage GetImage(string resName)
		{
			string imgFile = MyResource.GetImagePath (resName);
			// A null source image means look up or load, not store.
			NSImage objImg = MyResource.GetImage (imgFile, null);
			if (objImg == null)
			{
				objImg = MyResource.GetImageNamed(resName);
			}
			return objImg;
		}

		/// <summary>
		/// Gets the image.
		/// </summary>
		/// <returns>The image.</returns>
		/// <param name="imgFile">Image file.</param>
		/// <param name="srcImage">Source image.</param>
		private static NSImage GetImage(string imgFile, NSImage srcImage)
		{
            NSImage objRetImg = null;
			lock (mLockResource)
			{
				try
	            {
                    // A non-null image is stored under imgFile, which GetImageByIndex uses to
                    // cache frames under its own keys.
                    if (srcImage != null)
                    {
                        mDictResource[imgFile] = srcImage;
                        objRetImg = srcImage;
                    }
	                else if (mDictResource.ContainsKey(imgFile))
	                {
                        objRetImg = mDictResource[imgFile];
	                }
	                else if (File.Exists(imgFile))
	                {
                        objRetImg = new NSImage(imgFile);
                        if(objRetImg != null){
                            mDictResource[imgFile] = objRetImg;
                        }
	                }
                    else//支持@2x图片自动缩小
                    {
                        // When the @2x file is missing, the 1x file is loaded and cached under the
                        // 1x path.
                        imgFile = imgFile.Replace("@2x", "");
                        if (File.Exists(imgFile))
                        {
                            objRetImg = new NSImage(imgFile);
                            if (objRetImg != null)
                            {
                                mDictResource[imgFile] = objRetImg;
                            }
                        }
                    }
	            }
	            catch (Exception ex) {
	            	// Exceptions are handed to Common.LogException and not rethrown, so objRetImg
	            	// stays null unless it was set before the failure.
	            	Common.LogException(ex.ToString(), "MyResource.GetImage"); 
                }
			}
			return objRetImg;
		}
		
		/// <summary>
		/// Gets the image named.
		/// </summary>
		/// <returns>The image named.</returns>
		/// <param name="resName">Res name.</param>
        public static NSImage GetImageNamed(string resName)
		{
            NSImage objImg = null;
			try
        	{
                // Looked up by bare name, with any extension stripped.
                objImg = NSImage.ImageNamed(Path.GetFileNameWithoutExtension(resName));
	        }
	        catch (Exception ex) {
	        	Common.LogException(ex.ToString(), "MyResource.GetImageNamed");
	        }
			return objImg;
		}

		/// <summary>
		/// Gets the image by index.
		/// </summary>
		/// <returns>The image by index.</returns>
		/// <param name="resName">Res name.</param>
		/// <param name="index">Index.</param>
		/// <param name="totalCount">Total count.</param>
		public static NSImage GetImageByIndex(string resName, int index, int totalCount)
		{
            NSImage objRetImg = null;
            try
	        {
				string key = MyResource.GetImagePath(resName) + "." + index.ToString();
                if (mDictResource.ContainsKey(key))
                {
                    objRetImg = mDictResource[key];
                }
                else
                {
					NSImage originalImg = MyResource.GetImage(resName);
					// Each frame is the total width divided by totalCount: a 400-wide strip with 4
					// frames gives 100-wide frames. A missing source image throws here and the
					// method returns null.
					objRetImg = new NSImage(new CGSize(originalImg.Size.Width / totalCount, originalImg.Size.Height));

                    objRetImg.LockFocus ();
                    CGRect rectDes = new CGRect (0, 0, objRetImg.Size.Width, objRetImg.Size.Height);
                    // The source rectangle starts at frame width × index, so index 2 of that strip
                    // copies x = 200 to 300.
                    CGRect rectSrc = new CGRect (objRetImg.Size.Width * index, 0, objRetImg.Size.Width, objRetImg.Size.Height);
                    originalImg.DrawInRect (rectDes, rectSrc, NSCompositingOperation.SourceOver, 1.0f);
                    objRetImg.UnlockFocus ();

                    // Stores the frame in the cache so later calls return it without redrawing.
                    MyResource.GetImage(key, objRetImg);
                }
	        }
	        catch (Exception ex) {
	        	Common.LogException(ex.ToString(), "MyResource.GetImageByIndex");
	        }
			return objRetImg;
		}
    }
}
