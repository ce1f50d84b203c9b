/*
 * A single byte held in a sequential layout with one-byte packing.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct PackedByte
    {
        internal Byte value;
    }
}
