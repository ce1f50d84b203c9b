// Stand-in for macOS (Foundation): NSBundle over a folder. The main bundle is the folder of the
// entry assembly (GarroVik.exe); an .app layout (Contents/Resources) is honoured when present.
// InfoDictionary is the bundle's Info.plist, completed from the entry assembly's name and version.
// Localized strings come from <lang>.lproj/<table>.strings; a missing key gives the value passed
// in, else the key, as on macOS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Foundation
{
    [Register("NSBundle", true)]
    public class NSBundle : NSObject
    {
        static NSBundle main;
        readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
        NSDictionary info;

        NSBundle(string path) { BundlePath = path; }

        public static NSBundle MainBundle
        {
            get
            {
                if (main != null) return main;
                var asm = Assembly.GetEntryAssembly();
                string dir = asm != null ? Path.GetDirectoryName(asm.Location) : AppDomain.CurrentDomain.BaseDirectory;
                // In an .app layout the executable sits in Contents/MacOS (or Contents/MonoBundle).
                var d = new DirectoryInfo(dir);
                if (d.Parent != null && d.Parent.Name == "Contents" && d.Parent.Parent != null && d.Parent.Parent.Name.EndsWith(".app", StringComparison.Ordinal))
                    dir = d.Parent.Parent.FullName;
                return main = new NSBundle(dir.TrimEnd('/'));
            }
        }

        /// <summary>The bundle at that folder; null when there is no such folder.</summary>
        public static NSBundle FromPath(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            return Directory.Exists(path) ? new NSBundle(Path.GetFullPath(path).TrimEnd('/')) : null;
        }

        public string BundlePath { get; }
        public NSUrl BundleUrl => NSUrl.FromFilename(BundlePath);

        bool IsApp => Directory.Exists(Path.Combine(BundlePath, "Contents"));

        public string ResourcePath => IsApp ? Path.Combine(BundlePath, "Contents", "Resources") : BundlePath;

        public string ExecutablePath
        {
            get
            {
                if (this == main && Assembly.GetEntryAssembly() is Assembly a) return a.Location;
                var exe = InfoDictionary.ObjectForKey(new NSString("CFBundleExecutable"))?.ToString();
                return exe == null ? null : Path.Combine(IsApp ? Path.Combine(BundlePath, "Contents", "MacOS") : BundlePath, exe);
            }
        }
        public NSUrl ExecutableUrl => ExecutablePath is string p ? NSUrl.FromFilename(p) : null;

        public string BundleIdentifier => InfoDictionary.ObjectForKey(new NSString("CFBundleIdentifier"))?.ToString();

        public NSDictionary InfoDictionary
        {
            get
            {
                if (info != null) return info;
                var d = PropertyList.ReadFile(Path.Combine(BundlePath, "Contents", "Info.plist"), true) as NSMutableDictionary
                        ?? PropertyList.ReadFile(Path.Combine(BundlePath, "Info.plist"), true) as NSMutableDictionary
                        ?? new NSMutableDictionary();
                var asm = this == main ? Assembly.GetEntryAssembly() : null;
                if (asm != null)
                {
                    var name = asm.GetName();
                    string shortVersion = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                                          ?? name.Version.ToString(3);
                    void Default(string key, string value)
                    {
                        if (!d.ContainsKey(new NSString(key))) d.Add(new NSString(key), new NSString(value));
                    }
                    Default("CFBundleName", name.Name);
                    Default("CFBundleExecutable", Path.GetFileName(asm.Location));
                    Default("CFBundleShortVersionString", shortVersion);
                    Default("CFBundleVersion", name.Version.ToString());
                }
                return info = d;
            }
        }

        // ---- resources ----

        IEnumerable<string> SearchFolders(string inDirectory)
        {
            string root = inDirectory == null ? ResourcePath : Path.Combine(ResourcePath, inDirectory);
            yield return root;
            foreach (var lang in PreferredLanguages())
                yield return Path.Combine(root, lang + ".lproj");
            yield return Path.Combine(root, "Base.lproj");
        }

        static IEnumerable<string> PreferredLanguages()
        {
            var c = System.Globalization.CultureInfo.CurrentUICulture;
            if (!string.IsNullOrEmpty(c.Name)) { yield return c.Name; yield return c.TwoLetterISOLanguageName; }
            yield return "en";
        }

        public string PathForResource(string name, string ofType) => PathForResource(name, ofType, null);

        public string PathForResource(string name, string ofType, string inDirectory)
        {
            if (name == null) return null;
            string file = string.IsNullOrEmpty(ofType) ? name : name + "." + ofType.TrimStart('.');
            foreach (var dir in SearchFolders(inDirectory))
            {
                string p = Path.Combine(dir, file);
                if (File.Exists(p) || Directory.Exists(p)) return p;
            }
            return null;
        }

        /// <summary>URLForImageResource: the image file with that name and any image extension.</summary>
        public NSUrl GetUrlForImageResource(string name)
        {
            if (name == null) return null;
            foreach (var ext in new[] { "png", "tiff", "tif", "jpg", "jpeg", "gif", "icns", "pdf", "bmp" })
                if (PathForResource(name, ext) is string p) return NSUrl.FromFilename(p);
            return null;
        }

        // ---- localized strings ----

        public NSString GetLocalizedString(NSString key, NSString value = null, NSString table = null)
            => key == null ? new NSString(value ?? "") : new NSString(GetLocalizedString((string)key, (string)value, (string)table));

        public string GetLocalizedString(string key, string value = null, string table = null)
        {
            if (key == null) return value ?? "";
            var t = Table(string.IsNullOrEmpty(table) ? "Localizable" : table);
            if (t.TryGetValue(key, out var s)) return s;
            return string.IsNullOrEmpty(value) ? key : value;
        }

        Dictionary<string, string> Table(string table)
        {
            lock (tables)
            {
                if (tables.TryGetValue(table, out var t)) return t;
                t = new Dictionary<string, string>();
                // Base.lproj and the bundle's own folder first, so the preferred language wins.
                foreach (var dir in SearchFolders(null).Reverse())
                {
                    string p = Path.Combine(dir, table + ".strings");
                    if (File.Exists(p)) foreach (var kv in ReadStrings(p)) t[kv.Key] = kv.Value;
                }
                return tables[table] = t;
            }
        }

        static readonly Regex stringsEntry = new Regex(
            "\"((?:[^\"\\\\]|\\\\.)*)\"\\s*=\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*;|/\\*.*?\\*/|//[^\\n]*", RegexOptions.Singleline);

        /// <summary>A .strings file: an XML property list, or "key" = "value"; lines.</summary>
        static IEnumerable<KeyValuePair<string, string>> ReadStrings(string path)
        {
            if (PropertyList.ReadFile(path, false) is NSDictionary d)
                return d.Select(kv => new KeyValuePair<string, string>(kv.Key.ToString(), kv.Value.ToString())).ToList();
            string text = File.ReadAllText(path, Encoding.UTF8);
            return stringsEntry.Matches(text).Cast<Match>().Where(m => m.Groups[1].Success && m.Value.StartsWith("\"", StringComparison.Ordinal))
                .Select(m => new KeyValuePair<string, string>(Unquote(m.Groups[1].Value), Unquote(m.Groups[2].Value))).ToList();
        }

        static string Unquote(string s) => Regex.Replace(s, @"\\(U[0-9A-Fa-f]{4}|.)", m =>
        {
            string e = m.Groups[1].Value;
            switch (e[0])
            {
                case 'n': return "\n";
                case 't': return "\t";
                case 'r': return "\r";
                case 'U': return ((char)Convert.ToInt32(e.Substring(1), 16)).ToString();
                default: return e;
            }
        });
    }
}
