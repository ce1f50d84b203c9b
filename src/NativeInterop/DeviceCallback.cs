/*
 * Cdecl callback type that takes one raw native pointer argument.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DeviceCallback(IntPtr deviceRef);
}
