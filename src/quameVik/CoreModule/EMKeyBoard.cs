using System;
using System.Runtime.InteropServices;

namespace quameVik.CoreModule
{
    /// <summary>
    /// Sequential layout keeps fields in the declared order, so the order must not change.
    /// dwExtraInfo is pointer-sized, so the struct's size differs between 32-bit and 64-bit
    /// processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KeyboardInput
    {
        /* Virtual-Key Codes */
        public ushort wVk;
        /* Hardware Scan Code for key */
        public ushort wScan;
        /* Specifies various aspects of a keystroke. See the KeyEventF 
           enumeration for more information. */
        public uint dwFlags;
        /* The time stamp for the event, in milliseconds. If this parameter 
         is zero, the system will provide its own time stamp. */
        public uint time;
        /* An additional value associated with the key stroke. */
        public IntPtr dwExtraInfo;
    }

    [Flags]
    public enum KeyEventF : uint
    {
        /// <summary>
        /// KeyDown is zero, not a bit, so HasFlag(KeyDown) is always true. A key-down is shown only
        /// by KeyUp being absent.
        /// </summary>
        KeyDown = 0x0000,
        ExtendedKey = 0x0001,
        KeyUp = 0x0002,
        Unicode = 0x0004,
        Scancode = 0x0008,
    }
}
