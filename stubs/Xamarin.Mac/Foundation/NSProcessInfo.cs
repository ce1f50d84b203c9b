// Stand-in for macOS (Foundation): NSProcessInfo from the running process and System.Environment.
// OperatingSystemVersion is this machine's own OS version.
using System;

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
    }
}
