/*
 * Extension methods that edit a ScreenshotImageDrawItem in place: rescale it, clone or copy it,
 * move it, drag a handle, and hit-test a point. Each method chooses its geometry by DrawType: Pen
 * items change their points, Arrow items their start and end points, and other kinds their Bounds.
 * HitTest stores the hit handle or area in HitOn, and each corner name it gives is the corner the
 * Set method of that name moves. The Set methods can leave a negative width or height, which Reset
 * turns back into a positive rectangle.
 */
using System;
using System.Linq;
using CoreGraphics;

namespace GarroVik
{
    public static class ScreenshotImageDrawItemLocalization
    {
        /// <summary>
        /// Scales the geometry from ScaleSize to newSize by separate X and Y ratios, then records
        /// newSize. Going from 200x100 to 400x50 gives ratios 2 and 0.5, so a point (30, 40)
        /// becomes (60, 20). A zero dimension in ScaleSize makes a ratio infinite or NaN.
        /// </summary>
        public static void Resize(this ScreenshotImageDrawItem aitem, CGSize newSize)
        {
            if (aitem.ScaleSize.Equals(newSize))
            {
                return;
            }

            var oldSize = aitem.ScaleSize;
            float widthRatio = (float)(newSize.Width / oldSize.Width);
            float heightRatio = (float)(newSize.Height / oldSize.Height);
            // Read before branching, so a Pen item must have points even though this value is
            // unused on its path.
            var rect = aitem.Bounds;

            if (aitem.DrawType == ScreenshotImageDrawItemTypeEnum.Pen)
            {
                for (int i = 0; i < aitem.Points.Count; i++)
                {
                    var a = aitem.Points[i];
                    //按坐标占比
                    aitem.Points[i] = new CGPoint(a.X * (nfloat)widthRatio, a.Y * (nfloat)heightRatio);
                }
            }
            else if (aitem.DrawType == ScreenshotImageDrawItemTypeEnum.Arrow)
            {
                // If the stored points are empty, the getters return corners of Bounds, so this
                // stores those scaled corners as explicit points.
                aitem.StartPoint = new CGPoint(aitem.StartPoint.X * (nfloat)widthRatio, aitem.StartPoint.Y * (nfloat)heightRatio);
                aitem.EndPoint = new CGPoint(aitem.EndPoint.X * (nfloat)widthRatio, aitem.EndPoint.Y * (nfloat)heightRatio);
            }
            else
            {
                // Text moves with the image but keeps its width and height.
                if (aitem.DrawType == ScreenshotImageDrawItemTypeEnum.Text)
                {
                    //按坐标占比
                    rect = new CGRect(rect.X * (nfloat)widthRatio, rect.Y * (nfloat)heightRatio, rect.Width, rect.Height);
                }
                else
                {
                    rect = new CGRect(rect.X * (nfloat)widthRatio, rect.Y * (nfloat)heightRatio, rect.Width * (nfloat)widthRatio, rect.Height * (nfloat)heightRatio);
                }
                aitem.Bounds = rect;

            }
            aitem.ScaleSize = newSize;
        }

        /// <summary>
        /// Builds a separate item with the same identity and style. Start and end are read through
        /// their getters, so a source with only bounds gives the clone explicit corner points. The
        /// cached path, text attributes and hit state are not carried over.
        /// </summary>
        public static ScreenshotImageDrawItem Clone(this ScreenshotImageDrawItem item)
        {
            ScreenshotImageDrawItem res = new ScreenshotImageDrawItem(item.ScaleSize, item.Identify)
            {
                Text = item.Text,
                Color = item.Color,
                FontSize = item.FontSize,
                PenLineWidth = item.PenLineWidth,
                Bounds = item.Bounds,
                DrawType = item.DrawType,
                StartPoint = item.StartPoint,
                EndPoint = item.EndPoint,
                IsEdit = item.IsEdit,
            };
            res.Points.AddRange(item.Points);
            return res;
        }

        /// <summary>
        /// Overwrites style and geometry from the source while keeping this item's DrawType, IsEdit
        /// and Identify. The cached path and text attributes are disposed and cleared so none
        /// reflect the old values.
        /// </summary>
        public static void Copy(this ScreenshotImageDrawItem item, ScreenshotImageDrawItem source)
        {
            item.Text = source.Text;
            item.Color = source.Color;
            item.FontSize = source.FontSize;
            item.PenLineWidth = source.PenLineWidth;
            item.Bounds = source.Bounds;
            item.StartPoint = source.StartPoint;
            item.EndPoint = source.EndPoint;
            item.Points.Clear();
            item.Points.AddRange(source.Points);
            if (item.DrawPath != null)
            {
                item.DrawPath.Dispose();
                item.DrawPath = null;
            }
            if (item.DrawTextAttrible != null)
            {
                item.DrawTextAttrible.Dispose();
                item.DrawTextAttrible = null;
			}
            item.ScaleSize = source.ScaleSize;
		}

		/// <summary>
		/// Shifts the item by (x, y) without resizing: moving by (5, -3) turns Bounds (10, 20, 100,
		/// 50) into (15, 17, 100, 50).
		/// </summary>
		public static void MoveTo(this ScreenshotImageDrawItem item, float x, float y)
		{
			if (item.DrawType == ScreenshotImageDrawItemTypeEnum.Pen)
			{
				for (int i = 0; i < item.Points.Count; i++)
				{
					var point = item.Points[i];
					item.Points[i] = new CGPoint(point.X + (nfloat)x, point.Y + (nfloat)y);
				}
				if (item.Points.Count > 0)
				{
					item.StartPoint = item.Points[0];
				}
			}
			else if (item.DrawType == ScreenshotImageDrawItemTypeEnum.Arrow)
			{
				item.StartPoint = new CGPoint(item.StartPoint.X + (nfloat)x, item.StartPoint.Y + (nfloat)y);
				item.EndPoint = new CGPoint(item.EndPoint.X + (nfloat)x, item.EndPoint.Y + (nfloat)y);
			}
			else
			{
				// Writing Bounds back stores the moved rectangle even when it had been derived
				// from the start and end points.
				var rect = item.Bounds;
				rect.Location = new CGPoint(rect.Location.X + (float)x, rect.Location.Y + (float)y);
				item.Bounds = rect;
			}
		} 

        /// <summary>
        /// Drags the far corner: arrows move their end point, while other kinds grow width and
        /// height by (x, y) with the origin fixed.
        /// </summary>
        public static void SetTopRight(this ScreenshotImageDrawItem item, float x, float y)
        {
            if (item.DrawType == ScreenshotImageDrawItemTypeEnum.Arrow)
            {
                item.EndPoint = new CGPoint(item.EndPoint.X + (nfloat)x, item.EndPoint.Y + (nfloat)y);
                return;
            }
            var rect = item.Bounds;
            nfloat newX = (rect.Width + (nfloat)x);
            nfloat newY = (rect.Height + (nfloat)y);
            rect.Size = new CGSize(newX, newY);

			item.Bounds = rect;
        }

		/// <summary>
		/// Drags the origin corner and keeps the far corner fixed: Bounds (10, 20, 100, 50) moved
		/// by (5, 5) becomes (15, 25, 95, 45), still ending at (110, 70). Arrows move their start
		/// point instead.
		/// </summary>
		public static void SetLeftBottom(this ScreenshotImageDrawItem item, float x, float y)
		{
			if (item.DrawType == ScreenshotImageDrawItemTypeEnum.Arrow)
			{
				item.StartPoint = new CGPoint(item.StartPoint.X + (nfloat)x, item.StartPoint.Y + (nfloat)y);
				return;
			}
			var rect = item.Bounds;
			rect.Location = new CGPoint(rect.Location.X + (nfloat)x, rect.Location.Y + (nfloat)y);
			nfloat newWidth = (rect.Size.Width - (nfloat)x);
			nfloat newHeight = (rect.Size.Height - (nfloat)y);
			rect.Size = new CGSize(newWidth, newHeight);
			item.Bounds = rect;
		}


		/// <summary>
		/// Moves the corner at (Right, Y): width grows by x, and the origin moves by y while height
		/// shrinks by y, so Bottom stays fixed.
		/// </summary>
		public static void SetRightBottom(this ScreenshotImageDrawItem item, float x, float y)
		{
			var rect = item.Bounds;
			rect.Location = new CGPoint(rect.Location.X, rect.Location.Y + (nfloat)y);
			nfloat newX = (rect.Size.Width + (nfloat)x);
			nfloat newY = (rect.Size.Height - (nfloat)y);
			rect.Size = new CGSize(newX, newY);
			item.Bounds = rect;
		}

		/// <summary>
		/// Moves the corner at (X, Bottom): X moves by x and width shrinks by x, keeping Right
		/// fixed, while height grows by y.
		/// </summary>
		public static void SetTopLeft(this ScreenshotImageDrawItem item, float x, float y)
		{
			var rect = item.Bounds;
			rect.Location = new CGPoint(rect.Location.X + (nfloat)x, rect.Location.Y);
			nfloat newX = (rect.Size.Width - (nfloat)x);
			nfloat newY = (rect.Size.Height + (nfloat)y);
			rect.Size = new CGSize(newX, newY);
			item.Bounds = rect;
		}

		/// <summary>
		/// Records the scale and normalises a rectangle inverted by dragging past the opposite
		/// edge: (50, 20, -30, 10) becomes (20, 20, 30, 10). HitPoint is cleared but HitOn is left
		/// as it was.
		/// </summary>
		public static void Reset(this ScreenshotImageDrawItem item, CGSize scaleSize)
		{
			item.ScaleSize = scaleSize;
			CGRect rect1 = item.Bounds;

			if (rect1.Width < 0)
			{
				rect1.X = rect1.X + rect1.Width;
			}

			if (rect1.Height < 0)
			{
				rect1.Y = rect1.Y + rect1.Height;
			}
			rect1.Size = new CGSize(Math.Abs(rect1.Width), Math.Abs(rect1.Height));
			item.Bounds = rect1;
			item.HitPoint = CGPoint.Empty;
		}

		/// <summary>
		/// HitTest - Returns a value indicating which portion of a given image view (& drawing) item
		/// was hit.
		/// </summary>
		/// <returns>The test.</returns>
		/// <param name="item">Item.</param>
		/// <param name="point">Point.</param>
		public static ScreenshotImageAlignEnum HitTest(this ScreenshotImageDrawItem item, CGPoint point)
        {
            item.HitOn = ScreenshotImageAlignEnum.None;
            ScreenshotImageAlignEnum align = ScreenshotImageAlignEnum.None;
            //hit on buttons
            if (item.DrawType == ScreenshotImageDrawItemTypeEnum.Arrow)
            {
                // Every handle is tested without breaking, so where handles overlap the later
                // index wins. With start and end together, the end handle is reported.
                for (int i = 0; i < item.SelectionRects.Length; i++)
                {
                    var selectionRect = item.SelectionRects[i];
                    if (selectionRect.Contains(point))
                    {
                        switch (i)
                        {
                            case 0:
                                // Index 0 is the start point, which SetLeftBottom moves; index 1
                                // is the end point, which SetTopRight moves.
                                align = ScreenshotImageAlignEnum.LeftBottom;
                                break;
                            case 1:
                                align = ScreenshotImageAlignEnum.TopRight;
                                break;
                        }
                    }
                }
                // The path is tested only when no handle was hit and a path has been assigned.
                if (align == ScreenshotImageAlignEnum.None && item.DrawPath != null)
                {
                    align = item.DrawPath.Contains(point) ? ScreenshotImageAlignEnum.Inside : ScreenshotImageAlignEnum.None;
                }
            }
            else if (item.DrawType == ScreenshotImageDrawItemTypeEnum.Pen)
            {
                if (item.DrawPath != null)
                {
                    align = item.DrawPath.Contains(point) ? ScreenshotImageAlignEnum.Inside : ScreenshotImageAlignEnum.None;
                }
            }
            else
			{
				// Indices follow the SelectionRects order; on a very small rectangle, overlapping
				// handles resolve to the last one hit.
				for (int i = 0; i < item.SelectionRects.Length; i++)
				{
					var selectionRect = item.SelectionRects[i];
					if (selectionRect.Contains(point))
					{
						switch (i)
						{
							case 0:
								align = ScreenshotImageAlignEnum.LeftBottom;
								break;
							case 1:
								align = ScreenshotImageAlignEnum.BottomMiddle;
								break;
							case 2:
								align = ScreenshotImageAlignEnum.RightBottom;
								break;
							case 3:
								align = ScreenshotImageAlignEnum.RightMiddle;
								break;
							case 4:
								align = ScreenshotImageAlignEnum.TopRight;
								break;
							case 5:
								align = ScreenshotImageAlignEnum.TopMiddle;
								break;
							case 6:
								align = ScreenshotImageAlignEnum.TopLeft;
								break;
							case 7:
								align = ScreenshotImageAlignEnum.LeftMiddle;
								break;
						}
					}
				}
				// Handles take priority over the body. Because handles reach 3 points past each
				// edge, a click just outside Bounds can still select the item.
				if (align == ScreenshotImageAlignEnum.None)
				{
					//hit on inside
					if (item.Bounds.Contains(point))
					{
						align = ScreenshotImageAlignEnum.Inside;
					}
				}
			}

            // A hit stores the align and the point; a miss clears HitPoint, with HitOn already
            // None.
            if (align != ScreenshotImageAlignEnum.None)
            {
                item.HitOn = align;
                item.HitPoint = point;
            }
            else
            {
                item.HitPoint = CGPoint.Empty;
            }
			return align;
		}

	}



}
