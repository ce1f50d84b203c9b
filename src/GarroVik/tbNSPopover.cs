/*
 * Draws a popover's background as a filled outline with an arrow pointing at the anchor. When
 * Common.IsLessOS10x10 returns true, tbNSPopover.Show converts the anchor view's frame to screen
 * coordinates and maps the preferred edge onto DrawArrowEdgeenum. It passes both values to the
 * content view through ChangeStyle before calling the base Show. tbPopoverView keeps those values
 * and, each time it enters a window, places a tbPopoverBackgroundView under the window's content
 * view with them, its colour and its image. That background view draws the arrow outline or, when
 * no arrow edge is set, a plain fill with an optional stretched image.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    public class tbNSPopover : NSPopover
    {
        public override void Show(CGRect relativePositioningRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            // Otherwise the popover is shown with no arrow settings passed to its content view.
            if (Common.IsLessOS10x10())
            {
                
                // positioningView needs a superview and a window here; its frame goes from
                // superview to window coordinates and then to screen coordinates, the same space
                // in which the background view later measures itself.
                var parent = positioningView.Superview;
                var rect = parent.ConvertRectToView(positioningView.Frame, null);
                rect = positioningView.Window.ConvertRectToScreen(rect);
                var realEdge = DrawArrowEdgeenum.None;
                // Edges map as MaxX to Right, MinX to Left, MaxY to Bottom and MinY to Top; any
                // other value leaves None, which draws a plain rectangle.
                switch (preferredEdge)
                {
                    case NSRectEdge.MaxXEdge:
                        realEdge = DrawArrowEdgeenum.Right;
                        break;
                    case NSRectEdge.MinXEdge:
                        realEdge = DrawArrowEdgeenum.Left;
                        break;
                    case NSRectEdge.MaxYEdge:
                        realEdge = DrawArrowEdgeenum.Bottom;
                        break;
                    case NSRectEdge.MinYEdge:
                        realEdge = DrawArrowEdgeenum.Top;
                        break;
                }

                // 先强行将view的DrawArrowEdge的值，使得popover显示出来小箭头的样子。
                // 之后再重新设置真正的Edge
                ContentViewController.View.ToObject<tbPopoverView>().
                ChangeStyle(realEdge, rect);
            }
            // ChangeStyle runs before base.Show, so the values are already stored when the content
            // view moves into the popover's window and builds its background view.
            base.Show(relativePositioningRect, positioningView, preferredEdge);
        }
    }

    #region  ccustom nsview
    public class tbPopoverView : NSView
    {
        /// <summary>
        /// Kept so that a background view created later in ViewDidMoveToWindow receives the same
        /// image.
        /// </summary>
        NSImage _MLayerBackgroundImage = null;
        NSView _bgView = null;

        public NSColor BackgroundColor { get; set; }
        /// <summary>
        /// Write-only; a null value is stored, but an existing background view keeps its current
        /// image.
        /// </summary>
        public NSImage MLayerBackgroundImage { set {

                _MLayerBackgroundImage = value;

                if (value != null && _bgView != null)
                {
                    _bgView.ToObject<tbPopoverBackgroundView>().MLayerBackgroundImage = value;
                    _bgView.NeedsDisplay = true;
                }
            }
        }
        /// <summary>
        /// Arrow edge and anchor rectangle in screen coordinates, stored by ChangeStyle and handed
        /// to each new background view.
        /// </summary>
        private DrawArrowEdgeenum _DrawArrowEdge { get; set; }
        private CGRect _Positioning { get; set; }
        
        public tbPopoverView()
        {
            BackgroundColor = ThemeColor.White;
        }

        public tbPopoverView(CGRect frame)
        {
            Frame = frame;
            BackgroundColor = ThemeColor.White;
        }

        public tbPopoverView(CGRect frame, NSColor backgroundColor)
        {
            Frame = frame;
            BackgroundColor = backgroundColor;
        }

        public override void ViewDidMoveToWindow()
        {
            // Leaving a window does nothing, so the old background view stays in place until the
            // view next moves into a window.
            if (Window == null)
            {
                return;
            }

            if (_bgView != null)
            {
                _bgView.RemoveFromSuperview();
            }

            // The background goes into the superview of the window's content view, ordered below,
            // and its autoresizing mask keeps it the size of that superview as it resizes.
            var contentView = Window.ContentView;
            var superView = contentView.Superview;
            
            _bgView = new tbPopoverBackgroundView(superView.Bounds, BackgroundColor, _DrawArrowEdge, _Positioning)
            {
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable
            };

            // Each move into a window replaces the previous background view; the field keeps only
            // the newest.
            superView.AddSubview(_bgView, NSWindowOrderingMode.Below, superView);

            _bgView.ToObject<tbPopoverBackgroundView>().MLayerBackgroundImage = _MLayerBackgroundImage;

            base.ViewDidMoveToWindow();
        }

        // 将这些成员变量保存起来，如果CperView存在直接修改
        public void ChangeStyle(DrawArrowEdgeenum drawArrowEdge, CGRect poistioning)
        {
            // Stored even when no background view exists, so one built later starts with these
            // values.
            _DrawArrowEdge = drawArrowEdge;
            _Positioning = poistioning;

            if (_bgView == null)
            {
                return;
            }

            // When a background view is in place, the values are copied to it and a redraw is
            // requested.
            _bgView.ToObject<tbPopoverBackgroundView>().DrawArrowEdge = drawArrowEdge;
            _bgView.ToObject<tbPopoverBackgroundView>().Positioning = poistioning;
            _bgView.NeedsDisplay = true;
        }
    }

    public class tbPopoverBackgroundView : NSView
    {
        public NSColor BackgroundColor { get; set; }
        public NSImage MLayerBackgroundImage { get; set; }
        public DrawArrowEdgeenum DrawArrowEdge { get; set; }
        public CGRect Positioning { get; set; }
        
        
        /// <summary>
        /// DrawRect draws the colour, edge and anchor given here; MLayerBackgroundImage is used
        /// only when the edge is None.
        /// </summary>
        public tbPopoverBackgroundView(CGRect frame, NSColor backgroundColor, DrawArrowEdgeenum drawArrowEdge, CGRect poistioning)
        {
            Frame = frame;
            BackgroundColor = backgroundColor;

            DrawArrowEdge = drawArrowEdge;
            Positioning = poistioning;
        }

        /// <summary>
        /// Chooses the edge to draw, flipping it when the anchor lies on the other side of this
        /// view on screen, then draws the outline.
        /// </summary>
        void drawArrowBackground()
        {
            var rect = this.Bounds;
            var parent = Superview;
            // Bounds are converted through the superview into window and then screen coordinates
            // so they can be compared with Positioning.
            var windowParent = parent.ConvertRectToView(rect, null);
            windowParent = Window.ConvertRectToScreen(windowParent);
            var drawEdge1 = DrawArrowEdge;
            // Example: with Left requested, Positioning.X = 500 and the view starting at screen X
            // 300, the anchor is to the right of the view's origin, so Right is drawn.
            if(drawEdge1 == DrawArrowEdgeenum.Left)
            {
                if(Positioning.X > windowParent.X)
                {
                    drawEdge1 = DrawArrowEdgeenum.Right;
                }
            }else if(drawEdge1 == DrawArrowEdgeenum.Right)
            {
                if (Positioning.X < windowParent.X)
                {
                    drawEdge1 = DrawArrowEdgeenum.Left;
                }
            }else if(drawEdge1 == DrawArrowEdgeenum.Top)
            {
                if(Positioning.Y < windowParent.Y)
                {
                    drawEdge1 = DrawArrowEdgeenum.Bottom;
                }
            }else if(drawEdge1 == DrawArrowEdgeenum.Bottom)
            {
                if(Positioning.Y > windowParent.Y)
                {
                    drawEdge1 = DrawArrowEdgeenum.Top;
                }
            }
            drawArrowBackground(drawEdge1, windowParent);
        }
        
        /// <summary>
        /// Builds the outline in view coordinates: the body is inset sp (12) from every edge, the
        /// arrow's base is 2 × recty (24) wide on the inset line sy, and its tip touches the view
        /// edge at position sx along that edge.
        /// </summary>
        void drawArrowBackground(DrawArrowEdgeenum drawEdge, CGRect viewscreen)
        {
            var rect = this.Bounds;
            nfloat sx = 0;          nfloat sy = 8;
            nfloat recty = 12;
            nfloat radius = 2;
            nfloat sp = 12;
            CGPoint last = CGPoint.Empty;
            CGPoint one = CGPoint.Empty;
            
            // The whole view is cleared first so the area outside the outline, including around
            // the arrow, is transparent.
            NSColor.Clear.Set();
            NSGraphics.RectFill(this.Bounds);

            if (BackgroundColor !=null)
            {
                BackgroundColor.Set();
            }
        
            var path = new NSBezierPath
            {
                LineCapStyle = NSLineCapStyle.Round,
                LineJoinStyle = NSLineJoinStyle.Round // arrow path
            };
            switch (drawEdge)
            {
                case DrawArrowEdgeenum.Bottom:
                case DrawArrowEdgeenum.Top:
                    // sx is the anchor's centre relative to the view's screen origin, kept between
                    // 36 and Width - 36. Example: Positioning X 400 and width 40 with the view at
                    // screen X 300 give sx 120; in a 200-wide view the range is 36 to 164, so 120
                    // is kept.
                    sx = Positioning.X + Positioning.Width / 2 - viewscreen.X;
                    if (sx < sp * 3)
                    {
                        sx = sp * 3;
                    }else if(sx > rect.Width -  sp * 3)
                    {
                        sx = rect.Width - sp * 3;
                    }
                    // With y growing upward in this view, Bottom puts the body's lower edge at 12
                    // and Top puts its upper edge at Height - 12.
                    sy = drawEdge == DrawArrowEdgeenum.Bottom ? sp: this.Bounds.Height - sp;
                    break;
                case DrawArrowEdgeenum.Left:
                case DrawArrowEdgeenum.Right:
                    // For side arrows sx runs along y from the anchor's vertical centre and is
                    // raised to at least 36; sy is the x of the body edge, 12 for Left and Width -
                    // 12 for Right.
                    sx = Positioning.Y + Positioning.Height / 2 - viewscreen.Y;
                    if (sx < sp * 3)
                    {
                        sx = sp * 3;
                    }
                    sy = drawEdge == DrawArrowEdgeenum.Left ? sp : this.Bounds.Width - sp;
                    break;
            }
            switch (drawEdge)
            {
                case DrawArrowEdgeenum.Bottom:
                    // From the tip at y 0 the path goes to the left end of the base, round the
                    // four sides of the body and to the right end of the base; ClosePath then
                    // draws the last arrow side back to the tip.
                    one = new CGPoint(sx, 0);
                    path.MoveTo(one);
                    path.LineTo(new CGPoint(sx - recty, sy));

                    last = new CGPoint(radius + sp, sy);
                    path.LineTo(last);
                    // Each CurveTo turns a corner over radius 2, using the current point as both
                    // control points.
                    path.CurveTo(new CGPoint(sp, radius + sy), last, last);
                    last = new CGPoint(sp, rect.Height - radius - sp);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(sp + radius, rect.Height - sp), last, last);
                    last = new CGPoint(rect.Width - sp - radius, rect.Height - sp);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(rect.Width - sp, rect.Height - radius - sp), last, last);
                    last = new CGPoint(rect.Width - sp, radius + sy);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(rect.Width - sp - radius, sy), last, last);

                    path.LineTo(new CGPoint(sx + recty, sy));
                    break;
                case DrawArrowEdgeenum.Top:
                    one = new CGPoint(sx, rect.Height);
                    path.MoveTo(one);
                    path.LineTo(new CGPoint(sx - recty, sy));

                    last = new CGPoint(radius + sp, sy);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(sp, sy - radius), last, last);
                    last = new CGPoint(sp, radius + sp);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(sp + radius, sp), last, last);
                    last = new CGPoint(rect.Width - sp - radius, sp);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(rect.Width - sp, radius + sp), last, last);
                    last = new CGPoint(rect.Width - sp, sy - radius);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(rect.Width - sp - radius, sy), last, last);

                    path.LineTo(new CGPoint(sx + recty, sy));
                    path.LineTo(one);
                    break;
                case DrawArrowEdgeenum.Left:
                    one = new CGPoint(0, sx);
                    path.MoveTo(one);
                    path.LineTo(new CGPoint(sy, sx + recty));

                    last = new CGPoint(sy, rect.Height - radius - sp);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(sy + radius, rect.Height - sp), last, last);
                    last = new CGPoint(rect.Width - radius - sp, rect.Height - sp);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(rect.Width - sp , rect.Height - sp - radius), last, last);
                    last = new CGPoint(rect.Width - sp, sp + radius);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(rect.Width - sp - radius, sp), last, last);
                    last = new CGPoint(sy + radius, sp);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(sy, sp + radius), last, last);

                    path.LineTo(new CGPoint(sy, sx - recty));
                    path.LineTo(one);
                    break;
                case DrawArrowEdgeenum.Right:
                    one = new CGPoint(rect.Width, sx);
                    path.MoveTo(one);
                    path.LineTo(new CGPoint(sy, sx + recty));

                    last = new CGPoint(sy, rect.Height - sp - radius);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(sy - radius, rect.Height - sp), last, last);
                    last = new CGPoint(sp + radius, rect.Height - sp);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(sp, rect.Height - sp - radius), last, last);
                    last = new CGPoint(sp, sp + radius);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(sp + radius, sp), last, last);
                    last = new CGPoint(sy - radius, sp);
                    path.LineTo(last);
                    path.CurveTo(new CGPoint(sy, sp + radius), last, last);

                    path.LineTo(new CGPoint(sy, sx - recty));
                    path.LineTo(one);
                    break;
            }
            // The path is filled with BackgroundColor when one is set; its outline is not stroked.
            path.ClosePath();
            path.Fill();
            path.Dispose();
         }

        
        public override void DrawRect(CGRect dirtyRect)
        {
            // With an arrow edge set, the outline replaces the plain fill and
            // MLayerBackgroundImage is not drawn.
            if(DrawArrowEdge != DrawArrowEdgeenum.None)
            {
                drawArrowBackground();
                return;
            }

            if (BackgroundColor != null)
            {
                BackgroundColor.Set();
            }
            NSGraphics.RectFill(this.Bounds);

           
            if (MLayerBackgroundImage != null)
            {
                // The whole image is scaled into Bounds over the fill, whatever its own aspect
                // ratio.
                var bgnativeImgSize = MLayerBackgroundImage.Size;
                // background image
                MLayerBackgroundImage.DrawInRect(Bounds, new CGRect(0, 0, bgnativeImgSize.Width, bgnativeImgSize.Height),
                    NSCompositingOperation.SourceOver, 1);
            }
        }
    }
    #endregion
}
