/*
 * Cdecl callback type that receives a CallbackInfo by reference from native code.
 */
using System.Runtime.InteropServices;

namespace NativeInterop
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void CallbackInfoHandler(
        ref CallbackInfo callback_info);
}
