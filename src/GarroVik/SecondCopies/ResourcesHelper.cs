/*
 * Locates bundled resources and localized text for the macOS app. The image helpers choose "@2x"
 * files when the main screen's backing scale factor is 2 and cut single frames out of horizontal
 * sprite strips. CheckHtmlResouce compares the hash of the local web package with the server's,
 * downloads a newer one into the resource cache on a ThreadManager thread, and passes its path to
 * a callback once the hash matches. The string lookups read the table for the UI language and try
 * the business table when a key is missing, each falling back to English.
 */
using System;
using System.Drawing;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    public static class ResourcesHelper
    {
        public static string GetImageFile(string filename, bool doubleIcon = true)
        {
            return GetImageFile(NSBundle.MainBundle.ResourcePath, filename, doubleIcon);
        }

        public static string GetImageFile(string path, string filename, bool doubleIcon = true)
        {
            var file = Path.GetFileNameWithoutExtension(filename);
            var suffix = Path.GetExtension(filename);
            if (NSScreen.MainScreen.BackingScaleFactor == 2 && doubleIcon) {
                file += "@2x";
            }

            return Path.Combine(path, file + suffix);
        }

        public static string GetFile(string subPath, string filename)
        {
            // subPath and filename are joined with "/" before combining, so subPath may itself
            // hold several segments.
            return Path.Combine(NSBundle.MainBundle.ResourcePath, string.Format("{0}/{1}", subPath, filename));
        }

        public static NSImage GetImage(string filename)
        {
            NSImage image = null;

            try {
                // The lookup uses the bare name, so "logo.png" and "logo.jpg" both resolve to the
                // image named "logo". A missing image is logged and null is returned.
                image = NSImage.ImageNamed(Path.GetFileNameWithoutExtension(filename));

                if (image == null) {
                    Log.Information("GetResourceImage {0} Image is null", filename);
                }
            }
            catch (Exception e) {
                Log.Warning(e, "GetResourceImage");
            }

            return image;
        }

        public static NSImage GetResourceGifImage(string fileName, bool hdImage = true)
        {
            NSImage image = null;
            try {
                var name = Path.GetFileNameWithoutExtension(fileName);
                var strFile = "";
                var scaleFactor = NSScreen.MainScreen.BackingScaleFactor;
                if (hdImage) {
                    if (scaleFactor == 2) {
                        strFile = name + "@2x.gif";
                    }
                    else {
                        strFile = name + ".gif";
                    }

                    strFile = Path.Combine(NSBundle.MainBundle.ResourcePath, strFile);
                    if (!System.IO.File.Exists(strFile)) {
                        strFile = name + ".gif";
                    }
                }
                else {
                    strFile = name + ".gif";
                }

                image = strFile.ToImage();
            }
            catch (Exception e) {
                Log.Warning(e, "GetResourceGifImage");
            }
            return image;
        }

        /// <summary>
        /// Treats source as count frames of equal width laid side by side and copies the zero-based
        /// frame index into a new image. For example, with a 300-point-wide strip and count 3,
        /// index 1 copies the 100-point band starting at x = 100. Null or invalid sources give
        /// null.
        /// </summary>
        public static NSImage GetImageFromGroups(NSImage source, int index, int count)
        {
            //index 为序号位,从零开始
            if (source == null) {
                return null;
            }

            if (!source.IsValid) {
                return null;
            }

            NSImage imgReturn = null;

            using (var autorelease = new NSAutoreleasePool()) {
                try {
                    // An empty image is created first, so an exception in the later steps still
                    // returns a non-null image with nothing drawn.
                    imgReturn = new NSImage();
                    if (source != null) {
                        var newWidth = source.Size.Width / count;
                        var newHeight = source.Size.Height;
                        //新建目标图片
                        imgReturn = new NSImage(new CGSize(newWidth, newHeight));
                        var newRect = new CGRect(0, 0, newWidth, newHeight);
                        var fromRect = new CGRect(newWidth * index, 0, newWidth, newHeight);
                        // A zero-sized frame is returned without drawing.
                        if (!imgReturn.Size.IsEmpty) {
                            //开启绘图环境
                            imgReturn.LockFocus();

                            // LockFocus directs drawing into imgReturn, and the selected frame is
                            // painted at its origin at full opacity before UnlockFocus ends it.
                            using (var hints = new NSDictionary())
                                source.Draw(newRect, fromRect, NSCompositingOperation.Highlight, 1.0f, true, hints);

                            //关闭绘图环境   
                            imgReturn.UnlockFocus();
                        }
                    }
                }
                catch (Exception ex) {
                    Log.Warning(ex, "GetImageFromGroups");
                }
            }
            return imgReturn;
        }

        public static string GetHtmlResource(string fileName)
        {
            return Path.Combine(Folder.ExtendResourceFolder, "views/module/" + fileName);
        }

        public static string GetBusinessHtmlResource(string fileName)
        {
            return Path.Combine(Folder.ExtendResourceFolder, "biz/" + fileName);
        }

        /// <summary>
        /// Returns the first line of file, or of version.asp in the extended resource folder when
        /// file is null or empty. A missing or empty file, or a read error, yields "".
        /// </summary>
        public static string GetHtmlVersion(string file)
        {
            string result = "";
            try
            {
                string htmlVersionFile = string.IsNullOrEmpty(file) ? Path.Combine(Folder.ExtendResourceFolder, "version.asp") : file;
                if (File.Exists(htmlVersionFile))
                {
                    string[] lines = File.ReadAllLines(htmlVersionFile);
                    if (lines.Length > 0)
                    {
                        result = lines[0];
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "GetHtmlVersion");
            }

            return result;
        }

        /// <summary>
        /// The work runs on a worker thread started through ThreadManager.Start, so callBack is
        /// invoked on that thread, with a null sender and the downloaded package path. It is not
        /// invoked when nothing changed or when any step fails.
        /// </summary>
        public static void CheckHtmlResouce(EventHandler<ExecuteResultArgs> callBack)
        {
            ThreadManager.ShareInstance.Start("CheckHtmlResouce", () =>
            {
                try
                {
                    // The cached package takes precedence over the copy in the bundle's Script
                    // folder. With neither present, hash stays empty, which forces a download.
                    string filePath = Path.Combine(Folder.ResourceCacheFolder, "garrovik");
                    string hash = "";
                    if (!File.Exists(filePath)) {
                        filePath = GetFile("Script", "garrovik");
                    }

                    if (File.Exists(filePath)) {
                        hash = FileHelper.GetFileHash(filePath);
                    }

                    var url = String.Format(AirSetting.UrlUpgradeWebPackage, Common.GetVersionNumber(), Common.GetSoftVersion(true), AirHelper.Biz_Device_Type);
                    ExecuteResult result = WebHelper.ShareInstance.GetString(url);
                    if (result.NoError)
                    {
                        var retjson = JsonParser.ParseString(result.ToString());
                        if (retjson.GetInt("code") == 1)
                        {
                            JsonObject retdata = retjson.GetObject("data");
                            string dataHash = retdata.GetString("hash");
                            url = retdata.GetString("url");
                            // Downloads when there is no local hash or it differs from the
                            // server's, provided the server returned a URL.
                            if ((hash.IsEmpty() || !hash.Compare(dataHash)) && !url.IsEmpty())
                            {
                                string tempPath = Path.Combine(Folder.ResourceCacheFolder, "garrovik");
                                Log.Information("CheckHtmlResouce -> begin download resource");
                                try
                                {
                                    // The cached package is deleted before downloading into the
                                    // same path, so a failed download leaves only the bundled copy
                                    // for the next check.
                                    File.Delete(tempPath);
                                    if (WebHelper.ShareInstance.DownloadFileForSync(url, tempPath))
                                    {
                                        // filePath is still the path chosen above. When neither
                                        // copy existed, it is the absent bundled file, so this
                                        // test fails and no callback is raised for that download.
                                        if (File.Exists(filePath))
                                        {
                                            hash = FileHelper.GetFileHash(tempPath);
                                            // The download is accepted only when its hash equals
                                            // the server's; otherwise it is deleted.
                                            if (hash.Compare(dataHash))
                                            {
                                                Log.Information("CheckHtmlResouce -> download resource end");
                                                callBack?.Invoke(null, new ExecuteResultArgs(tempPath));
                                            }
                                            else
                                            {
                                                tempPath.DeleteFile();
                                            }
                                        }
                                    }
                                }
                                catch (IOException e)
                                {
                                    Log.Warning(e, "CheckHtmlResouce");
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Information("CheckHtmlResouce-> Code={0},Message={1}", result.ReturnCode, result.Message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "CheckHtmlResouce");
                }
            });
        }

        public static string GetString(string key)
        {
            // A result matching key means the UI-language table has no entry, because NSBundle
            // returns the key for unknown keys, so the business table is tried next.
            var text = GetString(key, AirConfig.ShareInstance.CurrentUILanguage);
            if (text.Compare(key)) {
                text = GetBusinessString(key);
            }

            return text;
        }

        public static string GetString(string key, string locale)
        {
            string text = key;
            try {
                var bundlePath = NSBundle.MainBundle.PathForResource(locale, "lproj");
                // Falls back to en.lproj when the locale has no .lproj folder. On an exception,
                // the key itself is returned, trimmed.
                var bundle = (bundlePath != null ? NSBundle.FromPath(bundlePath) : null) ?? NSBundle.FromPath(NSBundle.MainBundle.PathForResource("en", "lproj"));
                if (bundle != null) {
                    text = (string)bundle.GetLocalizedString(key);
                }
            }
            catch (Exception e) {
                Log.Warning("error={0},locale={1},key={2}", e.ToString(), locale, key);
            }

            return text.Trim();
        }

        public static string GetBusinessString(string key)
        {
            return GetBusinessString(key, AirConfig.ShareInstance.CurrentUILanguage);
        }

        public static string GetBusinessString(string key, string locale)
        {
            string text = key;
            try
            {
                // Same lookup as GetString(key, locale), but in "<locale>-business.lproj", with
                // "en-business.lproj" as the fallback.
                var bundlePath = NSBundle.MainBundle.PathForResource(string.Format("{0}-business", locale), "lproj");
                var bundle = (bundlePath != null ? NSBundle.FromPath(bundlePath) : null) ?? NSBundle.FromPath(NSBundle.MainBundle.PathForResource("en-business", "lproj"));
                if (bundle != null)
                {
                    text = (string)bundle.GetLocalizedString(key);
                }
            }
            catch (Exception e)
            {
                Log.Warning("error={0},locale={1},key={2}", e.ToString(), locale, key);
            }

            return text.Trim();
        }
    }
}
