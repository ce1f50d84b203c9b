using System.Runtime.InteropServices;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Windows' MEMORYSTATUS, filled by Utility.GlobalMemoryStatus; sizes in bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MEMORY_INFO
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public uint dwTotalPhys;
        public uint dwAvailPhys;
        public uint dwTotalPageFile;
        public uint dwAvailPageFile;
        public uint dwTotalVirtual;
        public uint dwAvailVirtual;
    }
}
