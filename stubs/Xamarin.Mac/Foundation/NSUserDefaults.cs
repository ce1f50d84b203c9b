// Stand-in for macOS (Foundation): NSUserDefaults. Each domain (the app's bundle identifier, else
// its name; NSGlobalDomain) is an XML property list in $XDG_CONFIG_HOME/Preferences (~/.config/
// Preferences), written back at once on every change, as macOS's cfprefsd would on synchronize.
// Lookups go: the app's domain, then NSGlobalDomain.
using System;
using System.IO;
using System.Linq;

namespace Foundation
{
    [Register("NSUserDefaults", true)]
    public class NSUserDefaults : NSObject
    {
        const string GlobalDomain = "NSGlobalDomain";

        static NSUserDefaults standard;
        readonly object gate = new object();
        readonly string domain;
        NSMutableDictionary values;

        NSUserDefaults(string domain) { this.domain = domain; }

        public static NSUserDefaults StandardUserDefaults
        {
            get
            {
                if (standard != null) return standard;
                var b = NSBundle.MainBundle;
                string id = b.BundleIdentifier ?? b.InfoDictionary.ObjectForKey(new NSString("CFBundleName"))?.ToString() ?? "app";
                return standard = new NSUserDefaults(id);
            }
        }

        public static void ResetStandardUserDefaults() => standard = null;

        static string FileOf(string domainName)
        {
            string name = domainName == GlobalDomain ? ".GlobalPreferences" : domainName;
            return Path.Combine(NSSearchPath.PreferencesFolder, name + ".plist");
        }

        NSMutableDictionary Values
        {
            get { lock (gate) return values ?? (values = PropertyList.ReadFile(FileOf(domain), true) as NSMutableDictionary ?? new NSMutableDictionary()); }
        }

        void Save()
        {
            lock (gate)
            {
                Directory.CreateDirectory(NSSearchPath.PreferencesFolder);
                PropertyList.ToXml(Values)?.Save(FileOf(domain), true);
            }
        }

        // ---- reading ----

        public NSObject ObjectForKey(string defaultName)
        {
            var key = new NSString(defaultName ?? throw new ArgumentNullException(nameof(defaultName)));
            lock (gate)
            {
                var v = Values.ObjectForKey(key);
                if (v == null && domain != GlobalDomain) v = PersistentDomainForName(GlobalDomain)?.ObjectForKey(key);
                return v;
            }
        }

        public NSObject this[string key]
        {
            get => ObjectForKey(key);
            set => SetValueForKey(value, new NSString(key));
        }

        public string StringForKey(string defaultName)
        {
            var v = ObjectForKey(defaultName);
            return v is NSString || v is NSNumber ? v.ToString() : null;
        }

        public nint IntForKey(string defaultName) => Number(defaultName, n => n.NIntValue, s => (nint)s.LongValue(), 0);
        public double DoubleForKey(string defaultName) => Number(defaultName, n => n.DoubleValue, s => s.DoubleValue(), 0);
        public bool BoolForKey(string defaultName) => Number(defaultName, n => n.BoolValue, s => s.BoolValue(), false);

        T Number<T>(string key, Func<NSNumber, T> fromNumber, Func<string, T> fromString, T otherwise)
        {
            var v = ObjectForKey(key);
            return v is NSNumber n ? fromNumber(n) : v is NSString s ? fromString(s.ToString()) : otherwise;
        }

        // ---- writing ----

        public override void SetValueForKey(NSObject value, NSString key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                if (value == null) Values.Take(key);
                else Values.Put(key, value);
                Save();
            }
        }

        public void SetString(string value, string defaultName) => SetValueForKey(value == null ? null : new NSString(value), new NSString(defaultName));
        public void SetInt(nint value, string defaultName) => SetValueForKey(new NSNumber(value), new NSString(defaultName));
        public void SetDouble(double value, string defaultName) => SetValueForKey(new NSNumber(value), new NSString(defaultName));
        public void SetBool(bool value, string defaultName) => SetValueForKey(new NSNumber(value), new NSString(defaultName));
        public void RemoveObject(string defaultName) => SetValueForKey(null, new NSString(defaultName));

        public override NSObject ValueForKey(NSString key) => ObjectForKey(key);

        /// <summary>Changes are written at once; this only reports success.</summary>
        public bool Synchronize() => true;

        // ---- domains ----

        /// <summary>The stored contents of a domain (NSGlobalDomain always exists; another is null
        /// when never written).</summary>
        public NSDictionary PersistentDomainForName(string domainName)
        {
            if (domainName == domain) lock (gate) return (NSDictionary)Values.Copy();
            var d = PropertyList.ReadFile(FileOf(domainName), false) as NSDictionary;
            return d ?? (domainName == GlobalDomain ? new NSDictionary() : null);
        }
    }

    internal static class DefaultsText
    {
        public static long LongValue(this string s)
        {
            long.TryParse(new string(s.Trim().TakeWhile((c, i) => char.IsDigit(c) || (i == 0 && (c == '-' || c == '+'))).ToArray()),
                System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long l);
            return l;
        }

        public static double DoubleValue(this string s)
        {
            double.TryParse(s.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d);
            return d;
        }

        public static bool BoolValue(this string s)
        {
            string t = s.Trim();
            return t.Length > 0 && ("YyTt".IndexOf(t[0]) >= 0 || LongValue(t) != 0);
        }
    }
}
