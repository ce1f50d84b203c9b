/*
 * An image view that lets a mouse-down on it drag the window, by returning true from
 * MouseDownCanMoveWindow.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// Image view.
    /// </summary>
    [Register("tbImageView")]
    public class tbImageView : AppKit.NSImageView
    {
        public tbImageView()
        {
        }

        public tbImageView(IntPtr handle) : base(handle)
        {
        }

        public override bool MouseDownCanMoveWindow
        {
            get
            {
                return true;
            }
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
