/*
 * Turns a comma-separated split string either into four margins or into a five-by-three grid of
 * source and destination rectangles for drawing a stretched image. With eight values and target
 * bounds, the top, middle and bottom rows and the side columns keep their size in the destination.
 * The centre column widens, and the two centre rows share the spare height, which keeps the middle
 * row centred. The four-value and float constructors fill only Left, Top, Right and Bottom and
 * leave both rectangle arrays null.
 */
using System;
namespace GarroVik
{
    public class SplitHelper
    {
        private float _Left;
        private float _Top;
        private float _Right;
        private float _Bottom;

        /// <summary>
        /// Both arrays hold 15 rectangles in row-major order, index row * 3 + column, five rows by
        /// three columns. They are null unless the eight-value constructor received exactly eight
        /// pieces.
        /// </summary>
        private readonly CoreGraphics.CGRect[] _ImageRects;
        private readonly CoreGraphics.CGRect[] _DrawRects;

        /// <summary>
        /// The number of comma-separated pieces seen, set even when that count matched no form; 0
        /// for a null string and for the float constructor.
        /// </summary>
        private readonly int _SplitCount;

        public float Left
        {
            get => _Left;
            set => _Left = value;
        }

        public float Top
        {
            get => _Top;
            set => _Top = value;
        }

        public float Right
        {
            get => _Right;
            set => _Right = value;
        }

        public float Bottom
        {
            get => _Bottom;
            set => _Bottom = value;
        }

        public CoreGraphics.CGRect[] ImageRects => _ImageRects;

        public CoreGraphics.CGRect[] DrawRects => _DrawRects;

        public int SplitCount => _SplitCount;

        /// <summary>
        /// Only exactly four pieces are parsed; any other count leaves all margins at 0.
        /// float.Parse follows the current culture and throws on a non-numeric piece.
        /// </summary>
        public SplitHelper(string split)
        {

            _Left = 0;
            _Top = 0;
            _Right = 0;
            _Bottom = 0;

            if (split!=null)
            {
                string[] _SplitArray = split.Split(',');
                if (_SplitArray.Length==4)
                {
                    _Left = float.Parse(_SplitArray[0]);
                    _Top = float.Parse(_SplitArray[1]);
                    _Right = float.Parse(_SplitArray[2]);
                    _Bottom = float.Parse(_SplitArray[3]);
                }
                _SplitCount = _SplitArray.Length;
            }

        }

        /// <summary>
        /// The four margin properties stay 0 with this constructor. A null split leaves everything
        /// empty, and a count other than eight sets only SplitCount.
        /// </summary>
        public SplitHelper(string split,CoreGraphics.CGRect drawBounds)
        {
            if (split != null)
            {
                string[] _SplitArray = split.Split(',');
                _SplitCount = _SplitArray.Length;

                // The first five values are heights from top to bottom, and the last three are
                // widths from left to right.
                if (_SplitArray.Length == 8)
                {
                    float _DrawImageTop = float.Parse(_SplitArray[0]);
                    float _DrawImageCenterTop = float.Parse(_SplitArray[1]);
                    float _DrawImageMiddle = float.Parse(_SplitArray[2]);
                    float _DrawImageCenterBottom = float.Parse(_SplitArray[3]);
                    float _DrawImageBottom = float.Parse(_SplitArray[4]);

                    float _DrawImageLeft = float.Parse(_SplitArray[5]);
                    float _DrawImageCenterWidth = float.Parse(_SplitArray[6]);
                    float _DrawImageRight = float.Parse(_SplitArray[7]);

                    _ImageRects = new CoreGraphics.CGRect[15];
                    _DrawRects = new CoreGraphics.CGRect[15];

                    //原始图片的矩形信息
                    ImageRects[0] = new CoreGraphics.CGRect(0, 0, _DrawImageLeft, _DrawImageTop);
                    // Each row's y is the sum of the heights above it, and each column's x is the
                    // sum of the widths to its left, so the source rectangles tile the image
                    // without gaps.
                    ImageRects[1] = new CoreGraphics.CGRect(_DrawImageLeft, 0, _DrawImageCenterWidth, _DrawImageTop);
                    ImageRects[2] = new CoreGraphics.CGRect(_DrawImageLeft + _DrawImageCenterWidth, 0, _DrawImageRight, _DrawImageTop);

                    ImageRects[3] = new CoreGraphics.CGRect(0, _DrawImageTop, _DrawImageLeft, _DrawImageCenterTop);
                    ImageRects[4] = new CoreGraphics.CGRect(_DrawImageLeft, _DrawImageTop, _DrawImageCenterWidth, _DrawImageCenterTop);
                    ImageRects[5] = new CoreGraphics.CGRect(_DrawImageLeft + _DrawImageCenterWidth, _DrawImageTop, _DrawImageRight, _DrawImageCenterTop);

                    ImageRects[6] = new CoreGraphics.CGRect(0, _DrawImageTop + _DrawImageCenterTop, _DrawImageLeft, _DrawImageMiddle);
                    ImageRects[7] = new CoreGraphics.CGRect(_DrawImageLeft, _DrawImageTop + _DrawImageCenterTop, _DrawImageCenterWidth, _DrawImageMiddle);
                    ImageRects[8] = new CoreGraphics.CGRect(_DrawImageLeft + _DrawImageCenterWidth, _DrawImageTop + _DrawImageCenterTop, _DrawImageRight, _DrawImageMiddle);

                    ImageRects[9] = new CoreGraphics.CGRect(0, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle, _DrawImageLeft, _DrawImageCenterBottom);
                    ImageRects[10] = new CoreGraphics.CGRect(_DrawImageLeft, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle, _DrawImageCenterWidth, _DrawImageCenterBottom);
                    ImageRects[11] = new CoreGraphics.CGRect(_DrawImageLeft + _DrawImageCenterWidth, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle, _DrawImageRight, _DrawImageCenterBottom);

                    ImageRects[12] = new CoreGraphics.CGRect(0, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle + _DrawImageCenterBottom, _DrawImageLeft, _DrawImageBottom);
                    ImageRects[13] = new CoreGraphics.CGRect(_DrawImageLeft, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle + _DrawImageCenterBottom, _DrawImageCenterWidth, _DrawImageBottom);
                    ImageRects[14] = new CoreGraphics.CGRect(_DrawImageLeft + _DrawImageCenterWidth, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle + _DrawImageCenterBottom, _DrawImageRight, _DrawImageBottom);

                    //目标图片的矩形信息
                    float DrawOriginY = ((float)drawBounds.Height - _DrawImageTop - _DrawImageMiddle - _DrawImageBottom) / 2;
                    // The centre column takes the target width minus both side columns, e.g. width
                    // 100 with left 8 and right 8 gives 84; bounds narrower than the sides give a
                    // negative width. The x and y of drawBounds are not used, so the destination
                    // rectangles start at 0,0.
                    _DrawImageCenterWidth = (float)drawBounds.Width - _DrawImageLeft - _DrawImageRight;

                    // The source centre-row heights are discarded and the spare height is split in
                    // half. For example, height 60 with top 10, middle 20 and bottom 10 gives 10
                    // for each centre row, placing the middle row at y 20 to 40.
                    _DrawImageCenterTop = DrawOriginY;
                    // Taking the remainder makes the five heights sum exactly to the bounds
                    // height; with an odd spare such as 21, both centre rows get 10.5.
                    _DrawImageCenterBottom = (float)drawBounds.Height - _DrawImageTop - _DrawImageCenterTop - _DrawImageMiddle - _DrawImageBottom;

                    // The destination rectangles reuse the source formulas with the recomputed
                    // centre sizes, so index i here pairs with ImageRects[i].
                    DrawRects[0] = new CoreGraphics.CGRect(0, 0, _DrawImageLeft, _DrawImageTop);
                    DrawRects[1] = new CoreGraphics.CGRect(_DrawImageLeft, 0, _DrawImageCenterWidth, _DrawImageTop);
                    DrawRects[2] = new CoreGraphics.CGRect(_DrawImageLeft + _DrawImageCenterWidth, 0, _DrawImageRight, _DrawImageTop);

                    DrawRects[3] = new CoreGraphics.CGRect(0, _DrawImageTop, _DrawImageLeft, _DrawImageCenterTop);
                    DrawRects[4] = new CoreGraphics.CGRect(_DrawImageLeft, _DrawImageTop, _DrawImageCenterWidth, _DrawImageCenterTop);
                    DrawRects[5] = new CoreGraphics.CGRect(_DrawImageLeft + _DrawImageCenterWidth, _DrawImageTop, _DrawImageRight, _DrawImageCenterTop);

                    DrawRects[6] = new CoreGraphics.CGRect(0, _DrawImageTop + _DrawImageCenterTop, _DrawImageLeft, _DrawImageMiddle);
                    DrawRects[7] = new CoreGraphics.CGRect(_DrawImageLeft, _DrawImageTop + _DrawImageCenterTop, _DrawImageCenterWidth, _DrawImageMiddle);
                    DrawRects[8] = new CoreGraphics.CGRect(_DrawImageLeft + _DrawImageCenterWidth, _DrawImageTop + _DrawImageCenterTop, _DrawImageRight, _DrawImageMiddle);

                    DrawRects[9] = new CoreGraphics.CGRect(0, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle, _DrawImageLeft, _DrawImageCenterBottom);
                    DrawRects[10] = new CoreGraphics.CGRect(_DrawImageLeft, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle, _DrawImageCenterWidth, _DrawImageCenterBottom);
                    DrawRects[11] = new CoreGraphics.CGRect(_DrawImageLeft + _DrawImageCenterWidth, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle, _DrawImageRight, _DrawImageCenterBottom);

                    DrawRects[12] = new CoreGraphics.CGRect(0, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle + _DrawImageCenterBottom, _DrawImageLeft, _DrawImageBottom);
                    DrawRects[13] = new CoreGraphics.CGRect(_DrawImageLeft, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle + _DrawImageCenterBottom, _DrawImageCenterWidth, _DrawImageBottom);
                    DrawRects[14] = new CoreGraphics.CGRect(_DrawImageLeft + _DrawImageCenterWidth, _DrawImageTop + _DrawImageCenterTop + _DrawImageMiddle + _DrawImageCenterBottom, _DrawImageRight, _DrawImageBottom);
                }
            }
            
        }

        /// <summary>
        /// Sets the margins directly; SplitCount stays 0 and the rectangle arrays stay null.
        /// </summary>
        public SplitHelper(float left,float top,float right,float bottom)
        {
            _Left = left;
            _Top = top;
            _Right = right;
            _Bottom = bottom;
        }
    }
}
