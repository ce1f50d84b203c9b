/*
 * NSView subclass that raises Resize whenever its superview resizes it and when a live resize
 * ends, so the owner can relay out its content.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using System.Net.Sockets;
using CoreGraphics;

namespace GarroVik
{
    [Register("AirMirrorView")]
    public class AirMirrorView : NSView
    {

        /// <summary>
        /// A public delegate field, not an event, so any caller can replace or invoke it.
        /// </summary>
        public EventHandler Resize;

        #region Ctor
        public AirMirrorView()
        {
            Initialize();
        }

        // Called when created from unmanaged code
        public AirMirrorView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AirMirrorView(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        #endregion

        #region Initialize
        // Shared initialization code
        void Initialize()
        {

        }
        #endregion

        #region ViewDidEndLiveResize
        /// <summary>
        /// Base is not called, so the autoresizing mask does not change this view's frame here.
        /// Only the Resize handler reacts.
        /// </summary>
        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            if (Resize != null)
            {
                Resize(this, EventArgs.Empty);
            }
        }

        public override void ViewDidEndLiveResize()
        {
            base.ViewDidEndLiveResize();

            if (Resize != null)
            {
                Resize(this, EventArgs.Empty);
            }
        }
        #endregion

        void ReleaseDesignerOutlets()
        {
        }
    }
}
