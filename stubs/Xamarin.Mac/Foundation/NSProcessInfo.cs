// Stand-in for macOS (Foundation): NSProcessInfo from the running process and System.Environment.
// OperatingSystemVersion: this host stands in for macOS 10.15.7 (the machine's own kernel version
// is no macOS version, and the code branches on macOS versions).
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
            get { return new NSOperatingSystemVersion(10, 15, 7); }
        }
    }
}
