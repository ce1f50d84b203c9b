/*
 * View that, in draw mode, fills a rounded box with a small upward-pointing arrow centred on its
 * top edge, using the theme's view background colour. Outside draw mode it draws as a plain view.
 * It also lets the window be dragged by its background and raises OnDragFile whenever a drag
 * enters it.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("ArrowBackgroundView")]
    public class ArrowBackgroundView : NSView
    {
        #region Constructors

        public ArrowBackgroundView()
        {
            Initialize();
        }

        public ArrowBackgroundView(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ArrowBackgroundView(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
        #endregion

        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    if (this.IsDrawMode)
                    {
                        // The arrow is 10 points tall and 20 wide, and corners use the fixed
                        // 10-point radius.
                        float height = 10;
                        float arrawWidth = 20;
                        const float cornerRadius = 10f;

                        if (this.xRadius == 0)
                        {
                            this.xRadius = cornerRadius;
                        }

                        if (this.yRadius == 0)
                        {
                            this.yRadius = cornerRadius;
                        }

                        CoreGraphics.CGRect bounds = this.Bounds;
                        // Traces clockwise from the arrow tip. For 200 by 100 bounds the tip is at
                        // (100, 100), the arrow's base runs from (110, 90) round to (90, 90), and
                        // the box fills y from 0 to 90.
                        var centerX = (int)(bounds.Width / 2);
                        NSBezierPath path = new NSBezierPath
                        {
                            Flatness = 0.1f
                        };

                        path.MoveTo(new CoreGraphics.CGPoint(centerX, bounds.MaxY()));
                        path.LineTo((new CoreGraphics.CGPoint(centerX + (arrawWidth / 2), bounds.MaxY() - height)).ToInt());
                        path.LineTo(new CoreGraphics.CGPoint(bounds.MaxX() - cornerRadius, bounds.MaxY() - height));
                        var c1 = new CoreGraphics.CGPoint(bounds.MaxX(), bounds.MaxY() - height);
                        // Each corner is a curve whose two control points both sit on the box's
                        // true corner, rounding it off between points 10 away on either edge.
                        path.CurveTo(new CoreGraphics.CGPoint(bounds.MaxX(), bounds.MaxY() - height - cornerRadius), c1, c1);
                        path.LineTo(new CoreGraphics.CGPoint(bounds.MaxX(), bounds.MinY() + cornerRadius));
                        var c2 = new CoreGraphics.CGPoint(bounds.MaxX(), bounds.MinY());
                        path.CurveTo(new CoreGraphics.CGPoint(bounds.MaxX() - cornerRadius, bounds.MinY()), c2, c2);
                        path.LineTo(new CoreGraphics.CGPoint(bounds.MinX() + cornerRadius, bounds.MinY()));
                        var c3 = new CoreGraphics.CGPoint(bounds.X, bounds.Y);
                        path.CurveTo(new CoreGraphics.CGPoint(bounds.MinX(), bounds.MinY() + cornerRadius), c3, c3);
                        path.LineTo(new CoreGraphics.CGPoint(bounds.MinX(), bounds.MaxY() - height - cornerRadius));
                        var c4 = new CoreGraphics.CGPoint(bounds.MinX(), bounds.MaxY() - height);
                        path.CurveTo(new CoreGraphics.CGPoint(bounds.MinX() + cornerRadius, bounds.MaxY() - height), c4, c4);
                        path.LineTo((new CoreGraphics.CGPoint(centerX - (arrawWidth / 2), bounds.MaxY() - height)).ToInt());
                        path.ClosePath();
                        ThemeColor.NSViewBackgroundColor.SetFill();
                        path.Fill();
                        path.Dispose();
                    }
                    else
                    {
                        base.DrawRect(dirtyRect);
                    }
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Returning true lets a press on this view drag the window.
        /// </summary>
        public override bool MouseDownCanMoveWindow
        {
            get
            {
                return true;
            }
        }

        public EventHandler OnDragFile;

        /// <summary>
        /// The drag info is passed as the event sender, and the base decides the drag operation.
        /// </summary>
        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            this.OnDragFile?.Invoke(sender, EventArgs.Empty);
            return base.DraggingEntered(sender);
        }

        #region Private Methods

        void ReleaseDesignerOutlets()
        {
        }
        #endregion

        #region Properties

        public NSColor BackgroupColor { get; set; } = null;

        /// <summary>
        /// Off by default, so the view draws as a plain NSView until this is turned on.
        /// </summary>
        public bool IsDrawMode { get; set; } = false;

        /// <summary>
        /// Zero is replaced by 10 on the first draw-mode pass.
        /// </summary>
        public float xRadius { get; set; } = 0;

        public float yRadius { get; set; } = 0;

        #endregion
    }
}
