/*
 * Rounded-rectangle background view filled with BackgroundColor, or with the theme's light gray
 * when none is set. It also lets the window be dragged by it. Corner radii come from SetStyle or
 * the properties, and a nib-loaded view starts with radius 4 from AwakeFromNib.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    [Register("BackgroundView")]
    public class BackgroundView:NSView
    {
        #region Constructors
        public BackgroundView()
        {
        }

        public BackgroundView(IntPtr handle) : base(handle)
        {
        }

        #endregion

        #region Properties

        public NSColor BackgroundColor { get; set; } = null;

        public float xRadius { get; set; } = 0;

        public float yRadius { get; set; } = 0;

        #endregion

        #region Override

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // With InVisibleRect, AppKit tracks the visible rectangle rather than the bounds
            // passed here. This single area, added at load, therefore keeps matching the view as
            // it resizes.
            NSTrackingArea area = new NSTrackingArea(this.Bounds,
                               NSTrackingAreaOptions.MouseEnteredAndExited |
                               NSTrackingAreaOptions.MouseMoved |
                    NSTrackingAreaOptions.ActiveInActiveApp |
                    NSTrackingAreaOptions.ActiveAlways |
                    NSTrackingAreaOptions.InVisibleRect, this, null);

            this.AddTrackingArea(area);
            // Runs after nib loading, so radii set in code before this point are overwritten with
            // 4; call SetStyle afterwards to change them.
            yRadius = 4;
            xRadius = 4;
        }

        public void SetStyle(NSColor backgroundColor, float xradius, float yradius)
        {
            this.BackgroundColor = backgroundColor;
            this.xRadius = xradius;
            this.yRadius = yradius;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                try
                {
                    const float cornerRadius = 6f;
                    // Zero means unset: a zero radius is replaced by 6 and stored, so square
                    // corners cannot be had by passing 0.
                    if (xRadius == 0)
                    {
                        xRadius = cornerRadius;
                    }
                    if (yRadius == 0)
                    {
                        yRadius = cornerRadius;
                    }
                    NSBezierPath path = NSBezierPath.FromRoundedRect(this.Bounds,xRadius,yRadius);
                    if (BackgroundColor == null)
                    {
                        ThemeColor.LightGray.SetFill();
                    }
                    else
                    {
                        BackgroundColor.SetFill();
                    }
                    path.LineCapStyle = NSLineCapStyle.Round;
                    path.LineJoinStyle = NSLineJoinStyle.Round;
                    path.Flatness = 0.1f;
                    path.Fill();
                    path.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, nameof(BackgroundView) + "." + nameof(DrawRect));
                }
            }
        }

        /// <summary>
        /// Returning true lets a press on the background drag the window.
        /// </summary>
        public override bool MouseDownCanMoveWindow
        {
            get
            {
                return true;
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
        }

        void ReleaseDesignerOutlets()
        {
        }

        #endregion
    }
}
