/*
 * Holds one annotation drawn over a screenshot: its shape kind, style, geometry, cached drawing
 * objects and the result of the last hit test. Where the geometry lives depends on DrawType. Pen
 * items use the point list and Arrow items use start and end points. Other kinds use Bounds, which
 * falls back to the rectangle spanned by the start and end fields when none is stored.
 * SelectionRects derives grab handles from that geometry for hit testing. Changing Color or
 * FontSize drops the cached text attributes and inverse color.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using System.Linq;
using Foundation;

namespace GarroVik
{
    public class ScreenshotImageDrawItem : IDisposable
    {
        #region Field

        /// <summary>
        /// Cached inverse of _Color; null means OppositeColor must compute it again.
        /// </summary>
        private NSColor _OppositeColor;
        private List<CGPoint> _Points;

        /// <summary>
        /// Explicitly stored bounds; while empty, the Bounds getter derives a rectangle from
        /// _StartPoint and _EndPoint instead.
        /// </summary>
        private CGRect _bounds = CGRect.Empty;
        private NSColor _Color = ThemeColor.Red;
        private int _FontSize = 13;
        private CGPoint _StartPoint = CGPoint.Empty;
        private CGPoint _EndPoint = CGPoint.Empty;

        #endregion

        public ScreenshotImageDrawItem(CGSize scaleSize)
        {
            Text = "";
            PenLineWidth = DrawPenWidthEnum.Mini;
            FontSize = 13;
            Color = ThemeColor.Red;
            ScaleSize = scaleSize;
            DrawType = ScreenshotImageDrawItemTypeEnum.Square;
            // A fresh identity per item; the two-argument constructor replaces it so a copy can
            // keep its source's identity.
            Identify = DateTimeHelper.CurrentPid.ToString();
        }

        public ScreenshotImageDrawItem(CGSize scaleSize, string identify)
            : this(scaleSize)
        {
            Identify = identify;
        }

        #region Property

        /// <summary>
        /// Handle rectangles, each 6 by 6 and centred on a point of the shape: two for an arrow
        /// (start, end), eight for other kinds. HitTest maps each index to an align value, so
        /// reordering this array changes which edge a drag resizes.
        /// </summary>
        public CGRect[] SelectionRects
        {
            get
            {
                CGRect[] rect = null;
                // If building fails, for example when Bounds throws for a Pen item with no points,
                // the exception is logged and null is returned.
                try
                {
                    CGPoint origin = Bounds.Location;
                    CGPoint bottomRight = new CGPoint(Bounds.Right, Bounds.Bottom);
                    nfloat SelectionSize = 6;
                    if (DrawType == ScreenshotImageDrawItemTypeEnum.Arrow)
                    {
                        origin = StartPoint;
                        bottomRight = EndPoint;
                        rect = new CGRect[2];
                        rect[0] = new CGRect(origin.X - SelectionSize / 2, origin.Y - SelectionSize / 2, SelectionSize, SelectionSize);
                        rect[1] = new CGRect(bottomRight.X - SelectionSize / 2, bottomRight.Y - SelectionSize / 2, SelectionSize, SelectionSize);
                    }
                    else
                    {
                        // Corners and edge midpoints in order around the rectangle, starting at
                        // the Bounds origin. With Bounds (10, 20, 100, 50), handle 0 is (7, 17, 6,
                        // 6) and handle 4 is centred on (110, 70).
                        rect = new CGRect[8];
                        rect[0] = new CGRect(origin.X - SelectionSize / 2, origin.Y - SelectionSize / 2, SelectionSize, SelectionSize);
                        rect[1] = new CGRect(origin.X + Bounds.Width / 2 - SelectionSize / 2, origin.Y - SelectionSize / 2, SelectionSize, SelectionSize);
                        rect[2] = new CGRect(origin.X + Bounds.Width - SelectionSize / 2, Bounds.Y - SelectionSize / 2, SelectionSize, SelectionSize);
                        rect[3] = new CGRect(bottomRight.X - SelectionSize / 2, origin.Y + Bounds.Height / 2 - SelectionSize / 2, SelectionSize, SelectionSize);
                        rect[4] = new CGRect(bottomRight.X - SelectionSize / 2, bottomRight.Y - SelectionSize / 2, SelectionSize, SelectionSize);
                        rect[5] = new CGRect(origin.X + Bounds.Width / 2 - SelectionSize / 2, bottomRight.Y - SelectionSize / 2, SelectionSize, SelectionSize);
                        rect[6] = new CGRect(origin.X - SelectionSize / 2, bottomRight.Y - SelectionSize / 2, SelectionSize, SelectionSize);
                        rect[7] = new CGRect(origin.X - SelectionSize / 2, origin.Y + Bounds.Height / 2 - SelectionSize / 2, SelectionSize, SelectionSize);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
                return rect;
            }
        }

        /// <summary>
        /// Pen bounds are recomputed from the points on every read; other kinds return the stored
        /// rectangle, or one normalised from the start and end fields.
        /// </summary>
        public CGRect Bounds
        {
            get
            {
                if (DrawType == ScreenshotImageDrawItemTypeEnum.Pen)
                {
                    // Needs at least one point, since Min and Max throw on an empty list. Each
                    // side is padded by 4, so points spanning x 10 to 30 give X 6 and Width 28.
                    nfloat xMin = Points.Min(a => a.X);
                    nfloat yMin = Points.Min(a => a.Y);
                    nfloat xMax = Points.Max(a => a.X);
                    nfloat yMax = Points.Max(a => a.Y);
                    return new CGRect(xMin - 4, yMin - 4, xMax - xMin + 8, yMax - yMin + 8);
                }
                if (_bounds.IsEmpty)
                {
                    var result = CGRect.Empty;
                    // Reads the fields rather than StartPoint and EndPoint, whose getters fall
                    // back to Bounds and would recurse back here.
                    var start = _StartPoint;
                    var end = _EndPoint;
                    if (!start.IsEmpty && !end.IsEmpty)
                    {
                        // Normalised so a drag in any direction gives a positive size: start (50,
                        // 40) and end (10, 90) yield (10, 40, 40, 50).
                        float absX = (float)(start.X > end.X ? end.X : start.X);
                        float absY = (float)(start.Y > end.Y ? end.Y : start.Y);
                        float width = (float)(Math.Abs(start.X - end.X));
                        float height = (float)(Math.Abs(start.Y - end.Y));
                        result = new CGRect(absX, absY, width, height);
                    }
                    return result;
                }
                return _bounds;
            }
            set
            {
                _bounds = value;
            }
        }

        public NSBezierPath DrawPath { get; set; }

        public NSColor Color
        {
            get
            {
                return _Color;
            }
            set
            {
                // Only a real change drops the cached inverse color and text attributes.
                if (_Color != value)
                {
                    _Color = value;
                    _OppositeColor = null;
                    DrawTextAttrible = null;
                }
            }
        }

        /// <summary>
        /// 反色
        /// </summary>
        public NSColor OppositeColor
        {
            get
            {
                // Computed once and cached until Color changes; pure red (1, 0, 0) becomes (0, 1,
                // 1).
                if (_OppositeColor == null && Color != null)
                {
                    nfloat red, green, blue;
                    Color.GetRgb(out red, out green, out blue);
                    // GetRgb returns components from 0 to 1, so each inverse component lands
                    // between 0 and 1 before being passed to FromRgb.
                    _OppositeColor = NSColor.FromRgb((nfloat)1 - red, (nfloat)1 - green, (nfloat)1 - blue);
                }
                return _OppositeColor;
            }
        }


        public DrawPenWidthEnum PenLineWidth { get; set; }

        public ScreenshotImageAlignEnum HitOn { get; set; }

        public CGSize ScaleSize { get; set; }

        public int FontSize
        {
            get
            {
                return _FontSize;
            }
            set
            {
                // Clears the cached text attributes so they no longer carry the old size.
                if (_FontSize != value)
                {
                    _FontSize = value;
                    DrawTextAttrible = null;
                }
            }
        }

        public List<CGPoint> Points
        {
            get
            {
                // Created on first access, so after Dispose reading Points yields a new empty list
                // rather than null.
                if (_Points == null)
                {
                    _Points = new List<CGPoint>();
                }
                return _Points;
            }
        }

        public CGPoint StartPoint
        {
            get
            {
                // An empty stored start falls back to the Bounds origin, so items with only bounds
                // still report a start point.
                if (_StartPoint.IsEmpty)
                {
                    return Bounds.Location;
                }
                return _StartPoint;
            }
            set
            {
                _StartPoint = value;
            }
        }

        public CGPoint EndPoint
        {
            get
            {
                // Falls back to the corner at (Right, Bottom) of Bounds.
                if (_EndPoint.IsEmpty)
                {
                    return new CGPoint(Bounds.Right, Bounds.Bottom);
                }
                return _EndPoint;
            }
            set
            {
                _EndPoint = value;
            }
        }

        public ScreenshotImageDrawItemTypeEnum DrawType { get; set; }

        public bool IsEdit { get; set; }

        public string Text { get; set; }

        public NSMutableDictionary DrawTextAttrible { get; set; }

        public CGPoint HitPoint { get; set; }

        /// <summary>
        /// 标示(可以判断此对象是不是经过多次的Resize变化以来的)
        /// </summary>
        public string Identify { get; }

        #endregion

        /// <summary>
        /// Releases the path and text attributes and clears points, text and colors; afterwards
        /// Color and OppositeColor both return null.
        /// </summary>
        public void Dispose()
        {
            Text = "";
            if (_Points != null)
            {
                _Points.Clear();
                _Points = null;
            }
            if (DrawTextAttrible != null)
            {
                DrawTextAttrible.Dispose();
            }
            if (DrawPath != null)
            {
                DrawPath.Dispose();
                DrawPath = null;
            }
            if (_OppositeColor != null)
            {
                _OppositeColor = null;
            }
            if (_Color != null)
            {
                _Color = null;
            }
        }

        public bool IsSelected
        {
            get
            {
                // True whenever the last HitTest found any part of the item, because HitTest
                // resets HitOn to None before testing.
                return HitOn != ScreenshotImageAlignEnum.None;
            }
        }

        public bool CanDragMove
        {
            get
            {
                return DrawType == ScreenshotImageDrawItemTypeEnum.Text
                    || DrawType == ScreenshotImageDrawItemTypeEnum.Circular
                    || DrawType == ScreenshotImageDrawItemTypeEnum.Square
                    || DrawType == ScreenshotImageDrawItemTypeEnum.Arrow
                    || DrawType == ScreenshotImageDrawItemTypeEnum.Pen;
            }
        }

        public bool CanDrawRect
        {
            get
            {
                // False for Arrow and Pen, whose geometry lives in points rather than in Bounds.
                return DrawType != ScreenshotImageDrawItemTypeEnum.Arrow && DrawType != ScreenshotImageDrawItemTypeEnum.Pen;
            }
        }

        public bool CanDrawSelectionRects
        {
            get
            {
                // Builds the whole handle array on each call; false when that build failed, and
                // false for every Pen item.
                return SelectionRects != null && DrawType != ScreenshotImageDrawItemTypeEnum.Pen;
            }
        }
    }
}
