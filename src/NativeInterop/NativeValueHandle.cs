/*
 * Struct that pairs a private 32-bit unsigned value with a private native pointer.
 */
using System;

namespace NativeInterop
{
    internal struct NativeValueHandle
    {
        private UInt32 value;

        private IntPtr pointer;
    }
}
