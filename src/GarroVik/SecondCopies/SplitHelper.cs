/*
 * Turns a comma-separated split string into either four edge values or a grid of five rows by
 * three columns. For each grid cell it gives both the cell's rectangle in the source image and a
 * stretched rectangle that fills a drawing bounds. Each constructor fills a different set of
 * properties. The string-only constructor sets the edges, the string-plus-bounds constructor
 * builds the two rectangle arrays, and the four-float constructor sets the edges directly.
 */
using System;
using CoreGraphics;

namespace GarroVik
{
	public class SplitHelper
	{
		public float Left { get; set; }

		public float Top { get; set; }

		public float Right { get; set; }

		public float Bottom { get; set; }

		/// <summary>
		/// Fifteen source cells indexed row * 3 + column, with rows ordered top to bottom; null
		/// unless the bounds constructor received exactly eight values.
		/// </summary>
		public CGRect[] ImageRects { get; }

		/// <summary>
		/// Destination cells with the same indexing as ImageRects, sized to fill the bounds passed
		/// to the constructor.
		/// </summary>
		public CGRect[] DrawRects { get; }

		/// <summary>
		/// Number of comma-separated pieces in the split string, whether or not they were used; 0
		/// when built from null or from four floats.
		/// </summary>
		public int SplitCount { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroVik.SplitHelper"/> class.
		/// </summary>
		/// <param name="split">Split.</param>
		public SplitHelper (string split)
		{
			Left = 0;
			Top = 0;
			Right = 0;
			Bottom = 0;
			// A null string leaves every edge at 0 and SplitCount at 0.
			if (split != null) {
				string[] gridArray = split.Split (',');
				// Any count other than four keeps the edges at 0 but still records the count
				// below; float.Parse follows the current culture and throws on text that is not a
				// number.
				if (gridArray.Length == 4) {
					Left = float.Parse (gridArray[0]);
					Top = float.Parse (gridArray [1]);
					Right = float.Parse (gridArray [2]);
					Bottom = float.Parse (gridArray [3]);
				}
				SplitCount = gridArray.Length;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroVik.SplitHelper"/> class.
		/// </summary>
		/// <param name="split">Split.</param>
		/// <param name="drawBounds">Draw bounds.</param>
		public SplitHelper (string split, CGRect drawBounds)
		{
			if (split != null) {
				string[] gridArray = split.Split (',');
				SplitCount = gridArray.Length;
				// The first five values are row heights from top to bottom and the last three are
				// column widths from left to right.
				if (gridArray.Length == 8) {
					float leftTop = float.Parse (gridArray[0]);
					float lefMiddle = float.Parse (gridArray [1]);
					float lefBottom = float.Parse (gridArray [2]);
					float middleBottom = float.Parse (gridArray [3]);
					float rightBottom = float.Parse (gridArray [4]);
					float left = float.Parse (gridArray [5]);
					float middle = float.Parse (gridArray [6]);
					float right = float.Parse (gridArray [7]);
					// Source rows start at the sum of the heights above them; columns start at 0,
					// left, and left + middle.
					ImageRects = new CGRect[15];
					DrawRects = new CGRect[15];
					ImageRects [0] = new CGRect (0, 0, left, leftTop);
					ImageRects [1] = new CGRect (left, 0, middle, leftTop);
					ImageRects [2] = new CGRect (left + middle, 0, right, leftTop);
					ImageRects [3] = new CGRect (0, leftTop, left, lefMiddle);
					ImageRects [4] = new CGRect (left, leftTop, middle, lefMiddle);
					ImageRects [5] = new CGRect (left + middle, leftTop, right, lefMiddle);
					ImageRects [6] = new CGRect (0, leftTop + lefMiddle, left, lefBottom);
					ImageRects [7] = new CGRect (left, leftTop + lefMiddle, middle, lefBottom);
					ImageRects [8] = new CGRect (left + middle, leftTop + lefMiddle, right, lefBottom);
					ImageRects [9] = new CGRect (0, leftTop + lefMiddle + lefBottom, left, middleBottom);
					ImageRects [10] = new CGRect (left, leftTop + lefMiddle + lefBottom, middle, middleBottom);
					ImageRects [11] = new CGRect (left + middle, leftTop + lefMiddle + lefBottom, right, middleBottom);
					ImageRects [12] = new CGRect (0, leftTop + lefMiddle + lefBottom + middleBottom, left, rightBottom);
					ImageRects [13] = new CGRect (left, leftTop + lefMiddle + lefBottom + middleBottom, middle, rightBottom);
					ImageRects [14] = new CGRect (left + middle, leftTop + lefMiddle + lefBottom + middleBottom, right, rightBottom);

					// Rows 1 and 3 stretch, splitting equally the height left after the three
					// fixed rows, and the middle column takes the width left after the two side
					// columns. Example: bounds 100 by 60 with fixed heights 10, 10, 10 and side
					// widths 10 and 10 give stretched rows of 15 and a middle width of 80.
					float newMiddle = ((float)drawBounds.Height - leftTop - lefBottom - rightBottom) / 2.0f;
					float newRight = (float)drawBounds.Width - left - right;
					float newLefMiddle = newMiddle;
					// Taken as the remainder rather than reusing newMiddle, so the five row
					// heights add up exactly to the bounds height.
					float newMiddleBottom = (float)drawBounds.Height - leftTop - newLefMiddle - lefBottom - rightBottom;

					DrawRects [0] = new CGRect (0, 0, left, leftTop);
					DrawRects [1] = new CGRect (left, 0, newRight, leftTop);
					DrawRects [2] = new CGRect (left + newRight, 0, right, leftTop);
					DrawRects [3] = new CGRect (0, leftTop, left, newMiddle);
					DrawRects [4] = new CGRect (left, leftTop, newRight, newMiddle);
					DrawRects [5] = new CGRect (left + newRight, leftTop, right, newMiddle);
					DrawRects [6] = new CGRect (0, leftTop + newLefMiddle, left, lefBottom);
					DrawRects [7] = new CGRect (left, leftTop + newLefMiddle, newRight, lefBottom);
					DrawRects [8] = new CGRect (left + newRight, leftTop + newLefMiddle, right, lefBottom);
					DrawRects [9] = new CGRect (0, leftTop + newLefMiddle + lefBottom, left, newMiddleBottom);
					DrawRects [10] = new CGRect (left, leftTop + newLefMiddle + lefBottom, newRight, newMiddleBottom);
					DrawRects [11] = new CGRect (left + newRight, leftTop + newLefMiddle + lefBottom, right, newMiddleBottom);
					DrawRects [12] = new CGRect (0, leftTop + newLefMiddle + lefBottom + newMiddleBottom, left, rightBottom);
					DrawRects [13] = new CGRect (left, leftTop + newLefMiddle + lefBottom + newMiddleBottom, newRight, rightBottom);
					DrawRects [14] = new CGRect (left + newRight, leftTop + newLefMiddle + lefBottom + newMiddleBottom, right, rightBottom);
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroVik.SplitHelper"/> class.
		/// </summary>
		/// <param name="left">Left.</param>
		/// <param name="top">Top.</param>
		/// <param name="right">Right.</param>
		/// <param name="bottom">Bottom.</param>
		public SplitHelper (float left, float top, float right, float bottom)
		{
			// Sets only the edges; SplitCount stays 0 and both rectangle arrays stay null.
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

	}

}
