/*
 * Image view that reports mouse presses through Activated and pointer entry and exit through
 * MouseOperate. While the pointer is over it, it can show the pointing-hand cursor. A tracking
 * area is built lazily and rebuilt on every UpdateTrackingAreas call, and it is what makes AppKit
 * deliver the enter and exit messages.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("ActionImageView")]
    public class ActionImageView : NSImageView
    {
        public event EventHandler Activated;
        public event EventHandler<MouseOperateEnum> MouseOperate;

        private NSTrackingArea _trackingArea = null;

        public bool AddHandCursor { get; set; } = false;

        public ActionImageView()
        {
        }

        public ActionImageView(CoreGraphics.CGRect frame)
        {
            this.Frame = frame;
        }

        public ActionImageView(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Base handling runs first. Activated is then raised with empty arguments for every mouse
        /// press, with no check of click count or position.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            if (this.Activated != null)
            {
                this.Activated(this, EventArgs.Empty);
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        /// <summary>
        /// The getter builds the area on first read from the current bounds. The InVisibleRect
        /// option makes AppKit track the visible rectangle instead, so the area follows resizes.
        /// </summary>
        private NSTrackingArea TrackingArea
        {
            set
            {
                _trackingArea = value;
            }
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(this.Bounds,
                                   NSTrackingAreaOptions.MouseEnteredAndExited |
                                   NSTrackingAreaOptions.MouseMoved |
                        NSTrackingAreaOptions.ActiveInActiveApp |
                        NSTrackingAreaOptions.ActiveAlways |
                        NSTrackingAreaOptions.InVisibleRect, this, null);

                }
                return _trackingArea;
            }
        }

        /// <summary>
        /// Removes the area in use, clears the cache, then reads the property again so a fresh area
        /// is created and registered. Without the clear, the same object would be added back.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            this.RemoveTrackingArea(this.TrackingArea);
            this.TrackingArea = null;
            this.AddTrackingArea(this.TrackingArea);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (this.AddHandCursor)
            {
                NSCursor.PointingHandCursor.Set();
            }
            this.MouseOperate?.Invoke(this, MouseOperateEnum.Enter);

            base.MouseEntered(theEvent);
        }

        /// <summary>
        /// Left empty so the base cursor-update handling does not run.
        /// </summary>
        [Export("cursorUpdate:")]
        public override void CursorUpdate(NSEvent theEvent)
        {

        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (this.AddHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            this.MouseOperate?.Invoke(this, MouseOperateEnum.Exist);
            base.MouseExited(theEvent);
        }
    }
}
