/*
 * Cdecl callback that takes a pointer, a 32-bit code and a second pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void UuidStatusCallback(IntPtr strUUidPtr, Int32 nCode, IntPtr unknow);
}
