// Stand-in for macOS (Foundation): NSFileManager over System.IO (file and folder queries, file
// attributes, free space of the volume) and NSSearchPath, which maps the user's standard folders to
// this machine's: Documents, Desktop, Downloads, Music, Pictures and Movies under the home folder,
// Application Support to $XDG_DATA_HOME (~/.local/share), Caches to $XDG_CACHE_HOME (~/.cache).
using System;
using System.IO;
using System.Linq;

namespace Foundation
{
    public enum NSSearchPathDirectory : ulong
    {
        ApplicationDirectory = 1,
        DemoApplicationDirectory = 2,
        DeveloperApplicationDirectory = 3,
        AdminApplicationDirectory = 4,
        LibraryDirectory = 5,
        DeveloperDirectory = 6,
        UserDirectory = 7,
        DocumentationDirectory = 8,
        DocumentDirectory = 9,
        CoreServiceDirectory = 10,
        AutosavedInformationDirectory = 11,
        DesktopDirectory = 12,
        CachesDirectory = 13,
        ApplicationSupportDirectory = 14,
        DownloadsDirectory = 15,
        InputMethodsDirectory = 16,
        MoviesDirectory = 17,
        MusicDirectory = 18,
        PicturesDirectory = 19,
        PrinterDescriptionDirectory = 20,
        SharedPublicDirectory = 21,
        PreferencePanesDirectory = 22,
        ItemReplacementDirectory = 99,
        AllApplicationsDirectory = 100,
        AllLibrariesDirectory = 101,
        TrashDirectory = 102,
    }

    [Flags]
    public enum NSSearchPathDomain : ulong
    {
        None = 0,
        User = 1,
        Local = 2,
        Network = 4,
        System = 8,
        All = 0x0ffff,
    }

    public static class NSSearchPath
    {
        /// <summary>The folders of that kind in the domains (only the user's exist here).</summary>
        public static string[] GetDirectories(NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde = true)
        {
            if ((domainMask & NSSearchPathDomain.User) == 0) return new string[0];
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string rel = UserFolder(directory);
            if (rel == null) return new string[0];
            return new[] { expandTilde ? Path.Combine(home, rel) : "~/" + rel };
        }

        static string Xdg(string variable, string fallback)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string v = Environment.GetEnvironmentVariable(variable);
            string full = !string.IsNullOrEmpty(v) && Path.IsPathRooted(v) ? v : Path.Combine(home, fallback);
            return full.StartsWith(home + "/", StringComparison.Ordinal) ? full.Substring(home.Length + 1) : full;
        }

        /// <summary>The folder relative to the home folder (or absolute).</summary>
        internal static string UserFolder(NSSearchPathDirectory directory)
        {
            switch (directory)
            {
                case NSSearchPathDirectory.DocumentDirectory: return "Documents";
                case NSSearchPathDirectory.DesktopDirectory: return "Desktop";
                case NSSearchPathDirectory.DownloadsDirectory: return "Downloads";
                case NSSearchPathDirectory.MusicDirectory: return "Music";
                case NSSearchPathDirectory.PicturesDirectory: return "Pictures";
                case NSSearchPathDirectory.MoviesDirectory: return "Movies";
                case NSSearchPathDirectory.ApplicationSupportDirectory: return Xdg("XDG_DATA_HOME", ".local/share");
                case NSSearchPathDirectory.CachesDirectory: return Xdg("XDG_CACHE_HOME", ".cache");
                default: return null;
            }
        }

        /// <summary>Where NSUserDefaults keeps its plists ($XDG_CONFIG_HOME, else ~/.config).</summary>
        internal static string PreferencesFolder
        {
            get
            {
                string rel = Xdg("XDG_CONFIG_HOME", ".config");
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), rel, "Preferences");
            }
        }
    }

    public enum NSFileType
    {
        Directory,
        Regular,
        SymbolicLink,
        Socket,
        CharacterSpecial,
        BlockSpecial,
        Unknown,
    }

    public class NSFileAttributes
    {
        public ulong? Size { get; set; }
        public NSDate CreationDate { get; set; }
        public NSDate ModificationDate { get; set; }
        public NSFileType? Type { get; set; }
    }

    public class NSFileSystemAttributes
    {
        public ulong Size { get; internal set; }
        public ulong FreeSize { get; internal set; }
    }

    [Register("NSFileManager", true)]
    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager { get; } = new NSFileManager();

        public bool FileExists(string path) => File.Exists(path) || Directory.Exists(path);

        public bool FileExists(string path, ref bool isDirectory)
        {
            isDirectory = Directory.Exists(path);
            return isDirectory || File.Exists(path);
        }

        public bool IsReadableFile(string path)
        {
            try
            {
                if (Directory.Exists(path)) { Directory.EnumerateFileSystemEntries(path).FirstOrDefault(); return true; }
                using (File.OpenRead(path)) return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException) { return false; }
        }

        /// <summary>The name the Finder shows: the last path component.</summary>
        public string DisplayName(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            string trimmed = path.Length > 1 ? path.TrimEnd('/') : path;
            string name = Path.GetFileName(trimmed);
            return string.IsNullOrEmpty(name) ? trimmed : name;
        }

        public string[] GetDirectoryContent(string path, out NSError error)
        {
            error = null;
            try { return Directory.EnumerateFileSystemEntries(path).Select(Path.GetFileName).ToArray(); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                error = NSError.FromException(e is DirectoryNotFoundException ? new FileNotFoundException(e.Message) : e, path);
                return null;
            }
        }

        public NSFileAttributes GetAttributes(string path) => GetAttributes(path, out _);

        public NSFileAttributes GetAttributes(string path, out NSError error)
        {
            error = null;
            FileSystemInfo info = Directory.Exists(path) ? new DirectoryInfo(path) : (FileSystemInfo)new FileInfo(path);
            if (!info.Exists)
            {
                error = NSError.Make(NSError.CocoaErrorDomain, NSError.FileReadNoSuchFileError, "The file doesn’t exist.", path);
                return null;
            }
            bool link = (info.Attributes & FileAttributes.ReparsePoint) != 0;
            return new NSFileAttributes
            {
                Size = info is FileInfo f ? (ulong)f.Length : 4096UL,
                CreationDate = (NSDate)info.CreationTimeUtc,
                ModificationDate = (NSDate)info.LastWriteTimeUtc,
                Type = link ? NSFileType.SymbolicLink : info is DirectoryInfo ? NSFileType.Directory : NSFileType.Regular,
            };
        }

        /// <summary>Size and free space of the volume that holds the path.</summary>
        public NSFileSystemAttributes GetFileSystemAttributes(string path) => GetFileSystemAttributes(path, out _);

        public NSFileSystemAttributes GetFileSystemAttributes(string path, out NSError error)
        {
            error = null;
            try
            {
                string full = Path.GetFullPath(path);
                var drive = DriveInfo.GetDrives().Where(d => d.IsReady && (full + "/").StartsWith(d.RootDirectory.FullName.TrimEnd('/') + "/", StringComparison.Ordinal))
                                     .OrderByDescending(d => d.RootDirectory.FullName.Length).FirstOrDefault();
                if (drive == null)
                {
                    error = NSError.Make(NSError.CocoaErrorDomain, NSError.FileReadNoSuchFileError, "The file doesn’t exist.", path);
                    return null;
                }
                return new NSFileSystemAttributes { Size = (ulong)drive.TotalSize, FreeSize = (ulong)drive.AvailableFreeSpace };
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                error = NSError.FromException(e, path);
                return null;
            }
        }

        /// <summary>removeItemAtPath:error: — a file, or a folder with its contents.</summary>
        public bool Remove(string path, out NSError error)
        {
            error = null;
            try
            {
                if (Directory.Exists(path) && (new DirectoryInfo(path).Attributes & FileAttributes.ReparsePoint) == 0) Directory.Delete(path, true);
                else if (File.Exists(path) || Directory.Exists(path)) File.Delete(path);
                else
                {
                    error = NSError.Make(NSError.CocoaErrorDomain, NSError.FileNoSuchFileError, "The file doesn’t exist.", path);
                    return false;
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                error = NSError.FromException(e, path);
                return false;
            }
        }

        public bool Remove(NSUrl url, out NSError error) => Remove(url?.Path, out error);
    }
}
