/*
 * Holds nib outlets for a device-selection tip label, a device table and a title view. It declares
 * no base class and no members beyond these outlets and their release method.
 */
using Foundation;
using AppKit;
using CoreGraphics;
using System.Timers;

namespace GarroVik
{
    /// <summary>
    /// AirMirror管理器
    /// </summary>
    [Register("AirMirrorManagerController")]
    internal class AirMirrorManagerController
    {
        #region UI
        [Outlet]
        NSTextField lblSelectDeviceTip { get; set; }

        [Outlet]
        NSTableView tbvDevices { get; set; }

        [Outlet]
        NSView viewTitle { get; set; }


        /// <summary>
        /// Disposes each connected outlet and clears the reference. Null outlets are skipped.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (lblSelectDeviceTip != null)
            {
                lblSelectDeviceTip.Dispose();
                lblSelectDeviceTip = null;
            }
            if (tbvDevices != null)
            {
                tbvDevices.Dispose();
                tbvDevices = null;
            }
            if (viewTitle != null)
            {
                viewTitle.Dispose();
                viewTitle = null;
            }
        }
        #endregion
    }
}
