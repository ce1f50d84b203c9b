/*
 * Turns AppKit's superview-driven resizes into a Resize event, which PreviewViewController
 * subscribes to so it can lay out its preview again.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register ("PreviewView")]
    public partial class PreviewView : NSView
    {

        #region event
        public EventHandler Resize = delegate{};
        #endregion

        #region Constructors
        public PreviewView ()
        {
            Initialize();
        }

        public PreviewView (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public PreviewView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }

        /// <summary>
        /// AppKit calls this when the superview changes size. Resize starts as an empty delegate,
        /// so it can be raised before anyone subscribes.
        /// </summary>
        public override void ResizeWithOldSuperviewSize (CoreGraphics.CGSize oldSize)
        {
            this.Resize?.Invoke (this, EventArgs.Empty);
        }
        #endregion
    }
}
