/*
 * Panel that always reports it can become the key window, so it can take keyboard input whatever
 * its style.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    public class tbPanel : NSPanel
    {
        public tbPanel()
        {
        }
        public tbPanel(IntPtr handle) : base(handle)
        {

        }
        /// <summary>
        /// Passes frame, style, backing and defer flag straight to NSPanel.
        /// </summary>
        public tbPanel(CoreGraphics.CGRect contentRect, AppKit.NSWindowStyle aStyle, AppKit.NSBackingStore bufferingType, bool deferCreation)
            : base(contentRect, aStyle, bufferingType, deferCreation)
        {

        }
        public override bool CanBecomeKeyWindow
        {
            get
            {
                return true;
            }
        }
    }
}
