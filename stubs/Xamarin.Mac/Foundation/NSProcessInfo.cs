// Stand-in for macOS (Foundation): NSProcessInfo from the running process and System.Environment.
// OperatingSystemVersion is this machine's own OS version.
using System;
using System.Diagnostics;

namespace Foundation
{
    public struct NSOperatingSystemVersion
    {
        public nint Major;
        public nint Minor;
        public nint PatchVersion;

        public NSOperatingSystemVersion(nint major, nint minor, nint patchVersion)
        {
            Major = major;
            Minor = minor;
            PatchVersion = patchVersion;
        }

        public override string ToString() => Major + "." + Minor + "." + PatchVersion;
    }

    [Register("NSProcessInfo", true)]
    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        public NSOperatingSystemVersion OperatingSystemVersion
        {
            get
            {
                var v = Environment.OSVersion.Version;
                return new NSOperatingSystemVersion(v.Major, Math.Max(0, v.Minor), Math.Max(0, v.Build));
            }
        }

        public string OperatingSystemVersionString => Environment.OSVersion.VersionString;
        public string ProcessName => Process.GetCurrentProcess().ProcessName;
        public int ProcessIdentifier => Process.GetCurrentProcess().Id;
        public string[] Arguments => Environment.GetCommandLineArgs();
        public string HostName => Environment.MachineName;
        public nint ProcessorCount => Environment.ProcessorCount;
        public string GloballyUniqueString => Guid.NewGuid().ToString().ToUpperInvariant();

        public bool IsOperatingSystemAtLeastVersion(NSOperatingSystemVersion version)
        {
            var v = OperatingSystemVersion;
            return v.Major != version.Major ? v.Major > version.Major
                 : v.Minor != version.Minor ? v.Minor > version.Minor
                 : v.PatchVersion >= version.PatchVersion;
        }
    }
}
