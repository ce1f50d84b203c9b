/*
 * Declares native callback signatures for video frames, planar YUV frames, audio buffers and USB
 * connection events, plus the status codes those events report. Each delegate uses StdCall so
 * native code can invoke it directly.
 */
using quameVik.Device;
using System;
using System.Runtime.InteropServices;

namespace quameVik.CoreModule
{
    public enum USBConnectionStatus
    {
        DEVICE_ADD = 0x01,
        DEVICE_REMOVE = 0x02,
        DEVICE_PAIRED = 0x03
    }

    [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void QT_VideoCallback_Delegate(IntPtr hUserData, string udid, IntPtr hVideoData, int rowSize, int imgWidth, int imgHeight);

    /// <summary>
    /// Each plane comes with its own pitch, the byte length of one row, which can exceed the
    /// visible width, so rows must be stepped by pitch.
    /// </summary>
    [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void QT_VideoYUVCallback_Delegate(
    IntPtr hUserData,
    string udid,
    IntPtr hYPlane,
    int pitchY,  // 添加 Y平面的pitch参数
    IntPtr hUPlane,
    int pitchU,  // 添加 U平面的pitch参数
    IntPtr hVPlane,
    int pitchV   // 添加 V平面的pitch参数
    );

    [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void QT_AudioCallback_Delegate(IntPtr hUserData, string udid, IntPtr hData, int len);



    [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
    public delegate void USBDeviceConnectionStatusCallback(USBConnectionStatus status, String deviceName, String udid, IntPtr callback);
}
