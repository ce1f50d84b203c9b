/*
 * Scroll view that raises Resize after each superview-driven resize. When IsSpecial is set, it
 * also hands wheel events to the next responder once the document is scrolled to its top or bottom
 * edge, so an enclosing scrollable view can carry on scrolling.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using CoreText;
using Foundation;

namespace GarroVik
{
    [Register("tbScrollView")]
    public class tbScrollView : NSScrollView
    {
        #region public properties
        public float ContentViewRightOffse { get; set; }

        /// <summary>
        /// 是否是特殊的结构框架，在滚动时，自动修改
        /// </summary>
        public bool IsSpecial { get; set; }

        public bool IsTile { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// Raised after the base class has applied the new frame in ResizeWithOldSuperviewSize.
        /// </summary>
        public event EventHandler Resize;
        #endregion
        #region Constructors
        public tbScrollView() : base()
        {
            Initialize();

        }

        public tbScrollView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Exported as initWithCoder: so instances loaded from a nib or storyboard also run
        /// Initialize.
        /// </summary>
        [Export("initWithCoder:")]
        public tbScrollView(NSCoder coder) : base(coder)
        {
            // Called when created from unmanaged code.
            Initialize();
        }
        #endregion

        #region Private Methods

        void Initialize()
        {
        }

        void ReleaseDesignerOutlets()
        {
        }
        #endregion

        #region Override Methods

        public override void ScrollWheel(NSEvent theEvent)
        {
            // This view scrolls first; when an edge is reached the same event is then forwarded as
            // well.
            base.ScrollWheel(theEvent);
            if (IsSpecial)
            {
                NSView docView = DocumentView.ToObject<NSView>();
                // For positive ScrollingDeltaY, forwarding needs the visible rect at Y <= 0, the
                // document origin.
                if (theEvent.ScrollingDeltaY > 0)
                {
                    if (DocumentVisibleRect.Y <= 0)
                    {
                        NextResponder.ScrollWheel(theEvent);
                    }
                }
                else
                {
                    // This is an exact equality check, so a fractional gap between the visible
                    // bottom and the document height keeps the event here.
                    if (DocumentVisibleRect.Bottom == docView.Frame.Height)
                    {
                        NextResponder.ScrollWheel(theEvent);
                    }
                }
            }
        }

        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            base.ResizeWithOldSuperviewSize(oldSize);
            if (Resize != null)
            {
                Resize(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
