/*
 * Declares sequential-layout structs for a screen point and a mouse input record, so field order
 * matches the native layout when marshaled.
 */
using System;
using System.Runtime.InteropServices;

namespace quameVik.CoreModule
{
    [StructLayout(LayoutKind.Sequential)]
    public struct MousePoint
    {
        public int X;
        public int Y;
    }

  
    [StructLayout(LayoutKind.Sequential)]
    public struct MouseInput
    {
        public int dx;
        public int dy;
        public int mouseData;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }
}
