/*
 * Cdecl callback that passes two raw pointers, neither of which is marshalled to a string.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void StringCallback(IntPtr str, IntPtr user);
}
