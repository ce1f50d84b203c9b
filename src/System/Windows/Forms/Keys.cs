// Stands in for WinForms' Keys on the Mac (the project's System.Windows.Forms folder): the keys the
// program sends to a device, with WinForms' virtual-key values.
namespace System.Windows.Forms
{
    public enum Keys
    {
        Capital = 0x14,
        Escape = 0x1B,
        Delete = 0x2E,
        LWin = 0x5B,
        ShiftKey = 0x10,
        ControlKey = 0x11,
        /// <summary>The ALT modifier key.</summary>
        Alt = 0x40000,
    }
}
