// Stand-in for macOS (AppKit): the workspace, running applications, screens and pasteboards.
// One screen (1440x900, Retina); the running applications are this process; opening a URL or a
// file writes one line to stderr instead of starting another program; a pasteboard keeps what
// was written to it, per type, in memory.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    [Register("NSWorkspace", true)]
    public class NSWorkspace : NSObject
    {
        static NSWorkspace shared;
        NSNotificationCenter center;

        public static readonly NSString ActiveSpaceDidChangeNotification = new NSString("NSWorkspaceActiveSpaceDidChangeNotification");
        public static readonly NSString DidWakeNotification = new NSString("NSWorkspaceDidWakeNotification");
        public static readonly NSString WillSleepNotification = new NSString("NSWorkspaceWillSleepNotification");
        public static readonly NSString DidActivateApplicationNotification = new NSString("NSWorkspaceDidActivateApplicationNotification");
        public static readonly NSString SessionDidBecomeActiveNotification = new NSString("NSWorkspaceSessionDidBecomeActiveNotification");
        public static readonly NSString SessionDidResignActiveNotification = new NSString("NSWorkspaceSessionDidResignActiveNotification");

        public static NSWorkspace SharedWorkspace => shared ?? (shared = new NSWorkspace());

        /// <summary>The workspace's own notification center (not the default one), as on macOS.</summary>
        public virtual NSNotificationCenter NotificationCenter => center ?? (center = new NSNotificationCenter());

        public virtual NSRunningApplication[] RunningApplications => new[] { NSRunningApplication.CurrentApplication };
        public virtual NSRunningApplication FrontmostApplication => NSRunningApplication.CurrentApplication;
        public virtual NSRunningApplication MenuBarOwningApplication => NSRunningApplication.CurrentApplication;

        public virtual bool OpenUrl(NSUrl url)
        {
            if (url == null) return false;
            HostScreen.Write("open: " + url.AbsoluteString);
            return true;
        }

        public virtual bool OpenFile(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath)) return false;
            HostScreen.Write("open: " + fullPath);
            return true;
        }

        public virtual bool OpenFile(string fullPath, string appName) => OpenFile(fullPath);
        public virtual bool OpenFile(string fullPath, string appName, bool deactivate) => OpenFile(fullPath);

        public virtual bool SelectFile(string fullPath, string rootFullPath)
        {
            HostScreen.Write("reveal: " + fullPath);
            return true;
        }

        public virtual void ActivateFileViewer(NSUrl[] fileUrls)
        {
            foreach (var u in fileUrls ?? new NSUrl[0]) SelectFile(u.Path, null);
        }

        public virtual bool LaunchApplication(string appName) { HostScreen.Write("launch: " + appName); return false; }
        public virtual string FullPathForApplication(string appName) => null;
        public virtual NSUrl UrlForApplication(string bundleIdentifier) => null;
        public virtual NSImage IconForFileType(string fileType) => new NSImage();
        public virtual NSImage IconForFile(string fullPath) => new NSImage();
        public virtual NSImage IconForFiles(string[] fullPaths) => new NSImage();

        public virtual bool SetDesktopImageUrl(NSUrl url, NSScreen screen, NSDictionary options, NSError error) => false;
        public virtual NSUrl DesktopImageUrl(NSScreen screen) => null;
        public virtual bool IsFilePackageAtPath(string fullPath) => false;
    }

    [Flags]
    public enum NSApplicationActivationOptions : ulong { Default = 0, ActivateAllWindows = 1, ActivateIgnoringOtherWindows = 2 }

    [Register("NSRunningApplication", true)]
    public class NSRunningApplication : NSObject
    {
        static NSRunningApplication current;

        public static NSRunningApplication CurrentApplication => current ?? (current = new NSRunningApplication());

        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
            => CurrentApplication.BundleIdentifier == bundleIdentifier ? new[] { CurrentApplication } : new NSRunningApplication[0];

        public static NSRunningApplication GetRunningApplication(int pid)
            => pid == CurrentApplication.ProcessIdentifier ? CurrentApplication : null;

        public virtual string BundleIdentifier => NSBundle.MainBundle.BundleIdentifier;
        public virtual string LocalizedName => Process.GetCurrentProcess().ProcessName;
        public virtual int ProcessIdentifier => Process.GetCurrentProcess().Id;
        public virtual NSUrl BundleUrl => NSBundle.MainBundle.BundleUrl;
        public virtual NSUrl ExecutableUrl => NSBundle.MainBundle.ExecutableUrl;
        public virtual NSImage Icon => NSApplication.SharedApplication.ApplicationIconImage;
        public virtual bool Active => NSApplication.SharedApplication.Active;
        public virtual bool Hidden => NSApplication.SharedApplication.IsHidden;
        public virtual bool Terminated => false;
        public virtual bool FinishedLaunching => true;
        public virtual NSApplicationActivationPolicy ActivationPolicy => NSApplication.SharedApplication.ActivationPolicy;

        public virtual bool Activate(NSApplicationActivationOptions options) { NSApplication.SharedApplication.ActivateIgnoringOtherApps(true); return true; }
        public virtual bool Hide() { NSApplication.SharedApplication.Hide(null); return true; }
        public virtual bool Unhide() { NSApplication.SharedApplication.Unhide(null); return true; }
        public virtual bool Terminate() { NSApplication.SharedApplication.Terminate(null); return true; }
        public virtual bool ForceTerminate() => Terminate();
    }

    [Register("NSScreen", true)]
    public class NSScreen : NSObject
    {
        static readonly NSScreen main = new NSScreen();

        public static NSScreen MainScreen => main;
        public static NSScreen DeepestScreen => main;
        public static NSScreen[] Screens => new[] { main };
        public static bool ScreensHaveSeparateSpaces => true;

        public virtual CGRect Frame => new CGRect(0, 0, 1440, 900);
        public virtual CGRect VisibleFrame => new CGRect(0, 0, 1440, 877);
        public virtual nfloat BackingScaleFactor => 2;
        public virtual string LocalizedName => "Built-in Display";
        public virtual NSDictionary DeviceDescription => new NSDictionary();
        public virtual CGRect ConvertRectToBacking(CGRect aRect) => new CGRect(aRect.X * 2, aRect.Y * 2, aRect.Width * 2, aRect.Height * 2);
        public virtual CGRect ConvertRectFromBacking(CGRect aRect) => new CGRect(aRect.X / 2, aRect.Y / 2, aRect.Width / 2, aRect.Height / 2);
    }

    public interface INSPasteboardWriting : INativeObject, IDisposable { }
    public interface INSPasteboardReading : INativeObject, IDisposable { }

    /// <summary>What a pasteboard or a pasteboard item holds: per type, a string, data or property list.</summary>
    internal sealed class PasteboardStore
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public string[] Types { get { lock (values) return values.Keys.ToArray(); } }
        public void Clear() { lock (values) values.Clear(); }
        public void Declare(string type, bool keep) { if (type != null) lock (values) if (!keep || !values.ContainsKey(type)) values[type] = null; }

        public bool Put(string type, object value)
        {
            if (type == null) return false;
            lock (values) values[type] = value;
            return true;
        }

        object Get(string type) { lock (values) return type != null && values.TryGetValue(type, out var v) ? v : null; }

        public string GetString(string type)
        {
            var v = Get(type);
            return v as string ?? (v is NSData d ? NSString.FromData(d, NSStringEncoding.UTF8)?.ToString() : (v as NSObject)?.ToString());
        }

        public NSData GetData(string type)
        {
            var v = Get(type);
            return v as NSData ?? (v is string s ? NSData.FromString(s) : null);
        }

        public NSObject GetPropertyList(string type)
        {
            var v = Get(type);
            return v as NSObject ?? (v is string s ? new NSString(s) : null);
        }

        public string Available(string[] types) => types?.FirstOrDefault(t => Get(t) != null);
    }

    [Register("NSPasteboardItem", true)]
    public class NSPasteboardItem : NSObject, INSPasteboardWriting, INSPasteboardReading
    {
        readonly PasteboardStore store = new PasteboardStore();

        public NSPasteboardItem() { }

        public virtual string[] Types => store.Types;
        public virtual bool SetStringForType(string str, string type) => store.Put(type, str);
        public virtual bool SetDataForType(NSData data, string type) => store.Put(type, data);
        public virtual bool SetPropertyListForType(NSObject propertyList, string type) => store.Put(type, propertyList);
        public virtual string GetStringForType(string type) => store.GetString(type);
        public virtual NSData GetDataForType(string type) => store.GetData(type);
        public virtual NSObject GetPropertyListForType(string type) => store.GetPropertyList(type);
        public virtual string GetAvailableTypeFromArray(string[] types) => store.Available(types);
    }

    [Register("NSPasteboard", true)]
    public class NSPasteboard : NSObject
    {
        static readonly Dictionary<string, NSPasteboard> named = new Dictionary<string, NSPasteboard>();
        readonly List<NSPasteboardItem> items = new List<NSPasteboardItem>();
        readonly PasteboardStore store = new PasteboardStore();
        nint changeCount;

        public static readonly NSString NSStringType = new NSString("public.utf8-plain-text");
        public static readonly NSString NSTiffType = new NSString("public.tiff");
        public static readonly NSString NSPdfType = new NSString("com.adobe.pdf");
        public static readonly NSString NSRtfType = new NSString("public.rtf");
        public static readonly NSString NSHtmlType = new NSString("public.html");
        public static readonly NSString NSFilenamesType = new NSString("NSFilenamesPboardType");
        public static readonly NSString NSUrlType = new NSString("public.url");
        public static readonly NSString NSFilesPromiseType = new NSString("Apple files promise pasteboard type");
        public static readonly NSString NSPasteboardTypePNG = new NSString("public.png");
        public static readonly NSString NSPasteboardTypeFileUrl = new NSString("public.file-url");
        public static readonly NSString NSGeneralPasteboardName = new NSString("Apple CFPasteboard general");
        public static readonly NSString NSDragPasteboardName = new NSString("Apple CFPasteboard drag");
        public static readonly NSString NSFindPasteboardName = new NSString("Apple CFPasteboard find");

        NSPasteboard(string name) { Name = name; }

        public static NSPasteboard GeneralPasteboard => FromName(NSGeneralPasteboardName.ToString());

        public static NSPasteboard FromName(string name)
        {
            lock (named)
            {
                if (!named.TryGetValue(name ?? "", out var p)) named[name ?? ""] = p = new NSPasteboard(name);
                return p;
            }
        }

        public static NSPasteboard CreateWithUniqueName() => FromName(Guid.NewGuid().ToString());

        public virtual string Name { get; }
        public virtual nint ChangeCount => changeCount;
        public virtual NSPasteboardItem[] PasteboardItems { get { lock (items) return items.ToArray(); } }

        public virtual string[] Types => store.Types;
        public virtual bool SetStringForType(string str, string type) => store.Put(type, str);
        public virtual bool SetDataForType(NSData data, string type) => store.Put(type, data);
        public virtual bool SetPropertyListForType(NSObject plist, string type) => store.Put(type, plist);
        public virtual string GetStringForType(string type) => store.GetString(type);
        public virtual NSData GetDataForType(string type) => store.GetData(type);
        public virtual NSObject GetPropertyListForType(string type) => store.GetPropertyList(type);
        public virtual string GetAvailableTypeFromArray(string[] types) => store.Available(types);

        public virtual nint ClearContents()
        {
            store.Clear();
            lock (items) items.Clear();
            return ++changeCount;
        }

        public virtual nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            ClearContents();
            foreach (var t in newTypes ?? new string[0]) store.Declare(t, false);
            return changeCount;
        }

        public virtual nint AddTypes(string[] newTypes, NSObject newOwner)
        {
            foreach (var t in newTypes ?? new string[0]) store.Declare(t, true);
            return changeCount;
        }

        public virtual bool WriteObjects(INSPasteboardWriting[] objects)
        {
            foreach (var o in objects ?? new INSPasteboardWriting[0])
            {
                if (o is NSPasteboardItem item) lock (items) items.Add(item);
                else if (o is NSString s) SetStringForType(s.ToString(), NSStringType.ToString());
            }
            changeCount++;
            return true;
        }

        public virtual bool CanReadItemWithDataConformingToTypes(string[] utiTypes) => GetAvailableTypeFromArray(utiTypes) != null;
        public virtual string AvailableTypeFromArray(string[] types) => GetAvailableTypeFromArray(types);
    }
}
