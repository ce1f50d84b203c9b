/*
 * Lets a device object hand off icon lookup, application installation, media import and wallpaper
 * import to whoever subscribes to its events. Each Func method builds an event-args object, raises
 * the matching event synchronously and returns whatever result a handler wrote back into the args.
 * With no subscriber the default comes back: false, an empty dictionary or a null icon.
 * Single-file overloads wrap the path in a one-item list and forward to the list overload. The
 * icon is the only value cached: the first non-null answer is kept for later calls.
 */
using System;
using System.Collections.Generic;

using AppKit;

namespace quameVik.CoreFoundation
{
    public abstract class DeviceFunction
    {
        /// <summary>
        /// Cache for FuncDeviceIcon; while it is null the event is raised again on every call.
        /// </summary>
        private NSImage m_imgDeviceIcon = null; // 设备的icon
        public event EventHandler<FuncDeviceIconEventArgs> DeviceIconEvent;
        public NSImage FuncDeviceIcon()
        {
                      
            if (m_imgDeviceIcon== null)
            {
                FuncDeviceIconEventArgs args = new FuncDeviceIconEventArgs();
                
                if (DeviceIconEvent != null)
                {
                    // Handlers run in subscription order on the same args object, so a later
                    // handler can overwrite an icon set by an earlier one.
                    DeviceIconEvent(this, args);
                }
                // If no handler is attached or none sets DeviceIcon, null is stored here and the
                // next call asks again.
                m_imgDeviceIcon= args.DeviceIcon;
            }
                       
            return m_imgDeviceIcon;
        }

        public event EventHandler<FuncAppFilesEventArgs> InstallApplicationEvent;
        // 安装应用
        public Dictionary<string, string> FuncInstallApplication(string packageFile)
        {
            // Wrapping the single path sends both overloads through the same event, so a handler
            // only has to deal with lists.
            List<string> ipaPackFiles = new List<string>();
            ipaPackFiles.Add(packageFile);
            return FuncInstallApplication(ipaPackFiles);
        }
        // 安装应用
        public Dictionary<string, string> FuncInstallApplication(List<string> listPackageFiles)
        {
            FuncAppFilesEventArgs args = new FuncAppFilesEventArgs();
            args.Files = listPackageFiles;
            if (InstallApplicationEvent != null)
            {
                // Handlers receive the caller's list itself, because assigning the list to Files
                // shares the reference, so a handler that modifies Files also modifies the list
                // the caller passed in.
                InstallApplicationEvent(this, args);
            }
            // Unless a handler replaces it, this is the empty dictionary created by
            // FuncAppFilesEventArgs, so callers get an empty map rather than null when nobody
            // handles the event.
            return args.Result;
        }

        public event EventHandler<FuncMediaFilesEventArgs> AddMediaEvent;
        // 添加媒体数据(音频、视频和图片)
        public bool FuncAddMedia(string strFile, MediaKind kind)
        {
            List<string> liststrFile = new List<string>();
            liststrFile.Add(strFile);
            return FuncAddMedia(liststrFile, kind);
        }
        public bool FuncAddMedia(List<string> listFiles, MediaKind kind)
        {
            FuncMediaFilesEventArgs args = new FuncMediaFilesEventArgs();
            args.Files = listFiles;
            // The kind travels with the files, so a single AddMediaEvent handler has to branch on
            // it to tell audio, video and pictures apart.
            args.MediaKind = kind;
            if (AddMediaEvent != null)
            {
                AddMediaEvent(this, args);
            }
            // Stays false when no handler runs or none sets Result.
            return args.Result;
        }

        public event EventHandler<FuncFilesEventArgs> AddWallpaperEvent;
        // 添加壁纸
        public bool FuncAddWallpaper(string strFile)
        {
            List<string> liststrFile = new List<string>();
            liststrFile.Add(strFile);
            return FuncAddWallpaper(liststrFile);
        }
        public bool FuncAddWallpaper(List<string> listFiles)
        {
            FuncFilesEventArgs args = new FuncFilesEventArgs();
            args.Files = listFiles;
            if (AddWallpaperEvent != null)
            {
                AddWallpaperEvent(this, args);
            }
            // Same default as FuncAddMedia: false unless a handler reports success.
            return args.Result;
        }



    }

    public class FuncDeviceIconEventArgs : System.EventArgs
    {
        

        private NSImage m_imgDeviceIcon = null; // 设备的icon
        public NSImage DeviceIcon
        {
            get
            {
                return m_imgDeviceIcon;
            }

            set
            {
                m_imgDeviceIcon = value;
            }
        }
    }

    public class FuncAppFilesEventArgs : FuncFilesEventArgs
    {
        private Dictionary<string, string> dictResult;
        /// <summary>
        /// The new modifier hides the bool Result of FuncFilesEventArgs; code holding this object
        /// as FuncFilesEventArgs sees the inherited bool, not this dictionary.
        /// </summary>
        public new Dictionary<string, string> Result
        {
            get { return dictResult; }
            set { dictResult = value; }
        }
        public FuncAppFilesEventArgs()
        {
            // Starting with an empty dictionary keeps the FuncInstallApplication result non-null
            // when no handler replaces it.
            dictResult = new Dictionary<string, string>();
        }
    }

    public class FuncMediaFilesEventArgs : FuncFilesEventArgs
    {
        private MediaKind enumMediaKind;
        public MediaKind MediaKind
        {
            get { return enumMediaKind; }
            set { enumMediaKind = value; }
        }
    }

    public class FuncFilesEventArgs : System.EventArgs
    {
        private List<string> liststrFiles;
        public List<string> Files   // 文件列表
        {
            get { return liststrFiles; }
            set { liststrFiles = value; }
        }
        // 处理结果
        private bool bResult = false;
        public bool Result
        {
            get { return bResult; }
            set { bResult = value; }
        }
        public FuncFilesEventArgs()
        {
            // Files starts as an empty list, but every Func method above replaces it with the
            // caller's list before raising its event.
            liststrFiles = new List<string>();
        }
    }



}
