/*
 * Paints its Image as a horizontally scrolling band that wraps around. Each DrawRect call moves a
 * stored offset left by RollTimer and redraws the image as up to three slices laid side by side.
 * The offset lives in _rectBounds, which persists between draws and restarts at the view's left
 * edge once the image has scrolled fully out. SplitValue moves each following slice left, so
 * neighbouring copies overlap by that many points.
 */
using SeldeVia;
using CoreGraphics;
using Foundation;
using System;
using AppKit;

namespace GarroVik
{
    [Register("tbRollImageView")]
    public class tbRollImageView : NSImageView
    {
        public nfloat SplitValue { get; set; }
        public nfloat RollTimer { get; set; }

        /// <summary>
        /// Holds the scroll offset in X and the image width in Width; Empty means not yet set, so
        /// the first draw seeds it from Bounds and the image size.
        /// </summary>
        CGRect _rectBounds = CGRect.Empty;

        public tbRollImageView() : base()
        {

        }

        public tbRollImageView(IntPtr handle) : base(handle)
        {

        }

        public override void DrawRect(CGRect dirtyRect)
        {
            Console.WriteLine("DrawRect in tbRollImageView");
            try
            {
                if (Image == null)
                {
                    return;
                }

                using (var pool = new NSAutoreleasePool())
                {
                    CGSize imagesize = Image.Size;

                    if (_rectBounds.Equals(CGRect.Empty))
                    {
                        _rectBounds = new CGRect(Bounds.X, Bounds.Y, imagesize.Width, Bounds.Height);
                    }

                    // When the image's right edge reaches the left edge (X + Width <= 0) the band
                    // restarts; otherwise it moves by RollTimer points per draw, so speed depends
                    // on how often the view is redrawn.
                    if (_rectBounds.X + _rectBounds.Width <= 0)
                    {
                        _rectBounds = new CGRect(Bounds.X, Bounds.Y, imagesize.Width, Bounds.Height);
                    }
                    else
                    {
                        _rectBounds.X -= RollTimer;
                    }

                    CGRect drawRect = _rectBounds;
                    drawRect.X = drawRect.X + drawRect.Width - SplitValue;
                    CGRect drawFromRect = CGRect.Empty;

                    CGRect drawToRect = CGRect.Empty;
                    // With image width 100 and X = -30, the destination is 0..70, filled from
                    // image x 30..100: the part of the shifted copy that is still visible.
                    drawToRect = new CGRect(0f, 0f, imagesize.Width - (0f - _rectBounds.X), imagesize.Height);

                    drawFromRect = new CGRect(0f - _rectBounds.X, 0, imagesize.Width - (0f - _rectBounds.X), imagesize.Height);

                    Image.DrawInRect(drawToRect, drawFromRect, NSCompositingOperation.Copy, 1);

                    // The next copy starts where the first ended minus SplitValue and is clipped
                    // to Bounds.Width; with image 100, view 150 and SplitValue 0 it spans 70..150,
                    // filled from image x 0..80.
                    nfloat rectDx = drawToRect.Width - SplitValue;
                    if (rectDx + imagesize.Width > Bounds.Width)
                    {
                        drawToRect = new CGRect(rectDx, 0, Bounds.Width - rectDx, imagesize.Height);
                        drawFromRect = new CGRect(0f, 0f, Bounds.Width - rectDx, imagesize.Height);
                    }
                    else
                    {
                        drawToRect = new CGRect(rectDx, 0f, imagesize.Width, imagesize.Height);
                        drawFromRect = new CGRect(0f, 0f, imagesize.Width, imagesize.Height);
                    }

                    Image.DrawInRect(drawToRect, drawFromRect, NSCompositingOperation.Copy, 1);

                    // A third slice fills any gap still left at the right edge when the view is
                    // wider than the first two slices cover.
                    if (drawToRect.Left + drawToRect.Width < Bounds.Width)
                    {
                        rectDx = drawToRect.Left + drawToRect.Width - SplitValue;
                        drawToRect = new CGRect(rectDx, 0f, Bounds.Width - rectDx, imagesize.Height);
                        drawFromRect = new CGRect(0f, 0f, Bounds.Width - rectDx, imagesize.Height);
                        Image.DrawInRect(drawToRect, drawFromRect, NSCompositingOperation.Copy, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Drawing exceptions are logged here rather than rethrown to AppKit.
                Log.Warning(ex, "tbRollImageView.DrawRect");
            }
        }

        /// <summary>
        /// Returning true lets AppKit treat a mouse-down drag in this view as a window move.
        /// </summary>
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
