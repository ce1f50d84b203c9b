/*
 * Shows one image in a padded view that the user can fit, zoom, pan and rotate, and draws a
 * loading pie or a failure message with a retry link instead of the image when those states are
 * set. Setting Image stores the picture and calls SuitSize, which fits it into the padded frame.
 * Every zoom, fit or real-size step works by changing two rectangles: mDrawSrcRect, the part of
 * the image to show, and mDrawDesRect, where that part lands in the view. Each of these steps then
 * calls UpdateImageInfo, which rebuilds the cursor rectangles, and Invalidate, which leads AppKit
 * to call DrawRect and so DrawImage. Mouse drags pan by moving mDrawSrcRect, and the scroll wheel
 * calls ZoomIn or ZoomOut.
 */
using System;
using Foundation;
using AppKit;

using CoreGraphics;

namespace GarroVik
{
	[Register ("tbDrawImageView")]
	public class tbDrawImageView : NSView
	{
        /// <summary>
        /// Horizontal and Vertical are taken off the frame size to get the area that images are
        /// fitted into; Left and Top place the image inside that area in the cases that add them.
        /// </summary>
        protected tbPadding mPadding = tbPadding.Empty;

        /// <summary>
        /// 表示绘制图片的区域
        /// </summary>
        private CGRect mDrawSrcRect = CGRect.Empty;
        /// <summary>
        /// 实际绘制在窗口的区域
        /// </summary>
        private CGRect mDrawDesRect = CGRect.Empty;

        /// <summary>
        /// The image that is actually drawn. It is either the same object as mPicture or a separate
        /// rotated copy, and that identity decides whether the Image setter disposes it on its own.
        /// </summary>
        private NSImage mDrawImage;

        /// <summary>
        /// The picture held by the view. The Image setter disposes it when a new value replaces it.
        /// </summary>
        private NSImage mPicture;

        /// <summary>
        /// Current scale, computed as displayed width divided by source width; 0.5 means an image
        /// 1600 pixels wide is shown 800 points wide.
        /// </summary>
        private nfloat mPersent = 1f;
        /// <summary>
        /// The last mouse point, in view coordinates. MouseDragged subtracts it from the new point
        /// to get the pan delta.
        /// </summary>
        private CGPoint mMouseLocation = CGPoint.Empty;

        /// <summary>
        /// Set by ResetCursorRects. Drag panning and the closed-hand cursor only work while it is
        /// true.
        /// </summary>
        protected bool mCanUseHandCursor = true;

        /// <summary>
        /// Accumulated rotation in steps of 90. RotateImage keeps it within (-360, 360), and the
        /// Image setter applies it to each new picture.
        /// </summary>
        private int mRotateDegree = 0;

        private const float MinRate = 0.2f;
        private const float MaxRate = 50f;
        private const float Rate = 0.2f;

        /// <summary>
        /// Hit area of the retry link from the last drawText call. DrawImage empties it at the
        /// start of each draw, so the link can only be clicked while it is on screen.
        /// </summary>
        private CGRect mButtonRect = CGRect.Empty;

        protected bool mMouseDown;
        protected bool mMouseDwonInDrawDesRect;

        private NSTrackingArea _trackingArea;

        public EventHandler ButtonClick;
        public EventHandler ZoomChanged;

		public tbDrawImageView (IntPtr handle) : base (handle)
		{
            Initialize();
		}

        [Export("initWithCoder:")]
        public tbDrawImageView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {

        }

        #region NSTrackingAreaHelper

        /// <summary>
        /// Created lazily over the current Bounds. Setting it to null forces the next read to build
        /// a new area with the current size.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds,NSTrackingAreaOptions.EnabledDuringMouseDrag | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseEnteredAndExited,this, null);
                }

                return _trackingArea;
            }

            set
            {
                _trackingArea = value;
            }
        }

        #region 鼠标跟踪区 上级区域记得对我的调用也是一层上升
        /// <summary>
        /// 更新鼠标跟踪区域
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            // Drops the old area and adds a new one, so tracking follows the view's current bounds
            // after a resize; any exception here is swallowed.
            try
            {
                base.UpdateTrackingAreas();
                RemoveTrackingArea(TrackingArea);
                TrackingArea = null;
                AddTrackingArea(TrackingArea);
            }
            catch
            {
            }
        }
        #endregion
        #endregion

        public nfloat ImageScale
        {
            get { return mPersent; }
        }

        /// <summary>
        /// Refusing first-responder status keeps keyboard focus off this view; mouse and scroll
        /// events still arrive.
        /// </summary>
        public override bool AcceptsFirstResponder()
        {
            return false;
        }

        /// <summary>
        /// 计算源区域和光区域
        /// </summary>
        public void SuitSize()
        {
            try
            {
                // With no image, only a redraw is requested. Otherwise the source is the whole
                // image, and an image that fits is centred at 100%, e.g. 400x300 in 800x600 with
                // no padding gives a destination of (200,150,400,300).
                if(mDrawImage != null)
                {
                    mDrawSrcRect = new CGRect(0,0,mDrawImage.Size.Width,mDrawImage.Size.Height);

                    if (mDrawImage.Size.Width <= (Frame.Width-mPadding.Horizontal) && mDrawImage.Size.Height <= (Frame.Height-mPadding.Vertical))
                    {
                        mDrawDesRect = new CGRect((Frame.Width-mPadding.Horizontal - mDrawImage.Size.Width) / 2,(Frame.Height-mPadding.Vertical - mDrawImage.Size.Height) / 2,mDrawImage.Size.Width, mDrawImage.Size.Height);
                        mPersent = 1;

                       if(mDrawDesRect.Y<mPadding.Vertical)
                       {
                           mDrawDesRect.Y = mPadding.Vertical;
                       }
                    }
                    else
                    {
                        int desWidth = 0, desHeight = 0;
                        // Compares aspect ratios to decide which side limits the fit. Example:
                        // 1600x900 in 800x600: 1.78 > 1.33, so width is 800 and height is
                        // 900/1600*800 = 450, giving a destination of (0,75,800,450) and a scale
                        // of 0.5. The int casts drop any fractions.
                        if (mDrawImage.Size.Width / mDrawImage.Size.Height > (Frame.Width - mPadding.Horizontal) / (Frame.Height - mPadding.Vertical))
                        {
                            desWidth = (int)(Frame.Width - mPadding.Horizontal);
                            desHeight = (int)(mDrawImage.Size.Height / mDrawImage.Size.Width * desWidth);
                        }
                        else
                        {
                            desHeight = (int)(Frame.Height - mPadding.Vertical);
                            desWidth = (int)(mDrawImage.Size.Width / mDrawImage.Size.Height * desHeight);
                        }
                        mDrawDesRect = new CGRect(mPadding.Left+(Frame.Width-mPadding.Horizontal - desWidth) / 2, mPadding.Top+(Frame.Height-mPadding.Vertical - desHeight) / 2, desWidth, desHeight);
                        mPersent = mDrawDesRect.Width / mDrawImage.Size.Width;
                    }

                    // Rebuilds the cursor rectangles, because whether panning is possible depends
                    // on the new rectangles.
                    UpdateImageInfo();
                }

                Invalidate();

            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "tbImageViewForm.SuitSize");
            }
        }

        /// <summary>
        /// 放大级别
        /// </summary>
        public void ZoomIn()
        {
            try
            {
                if (mDrawImage == null)
                {
                    return;
                }

                // Once the visible source is under 50 pixels on either side, zooming stops when
                // each source pixel spans more than 150 points.
                if (mDrawSrcRect.Width <= 50 || mDrawSrcRect.Height <= 50)
                {
                    if (mDrawDesRect.Width / mDrawSrcRect.Width > 150)
                    {
                        return;
                    }
                }
				// If the destination already fills the padded area exactly, zooming crops the
				// source to 80% around its centre. The destination stays the same size, and the
				// scale is recomputed from the two widths.
				if (mDrawDesRect.Width == Frame.Width-mPadding.Horizontal && mDrawDesRect.Height == Frame.Height-mPadding.Vertical)
				{
					CGPoint mid = new CGPoint(mDrawSrcRect.X + mDrawSrcRect.Width / 2, mDrawSrcRect.Y + mDrawSrcRect.Height / 2);
					CGPoint point = new CGPoint(mid.X - mDrawSrcRect.Width * 0.8f / 2, mid.Y - mDrawSrcRect.Height * 0.8f / 2);
					mDrawSrcRect = new CGRect(point.X, point.Y, (mid.X - point.X) * 2, (mid.Y - point.Y) * 2);
					mPersent = mDrawDesRect.Size.Width / mDrawSrcRect.Size.Width;
				}
				else
				{
					// Otherwise the destination grows by 1.2 around its centre. Example:
					// (0,75,800,450) gives a centre of (400,300) and a new destination of
					// (-80,30,960,540).
					mPersent *= 1.2f;
					CGPoint mid = new CGPoint(mDrawDesRect.X + mDrawDesRect.Width / 2, mDrawDesRect.Y + mDrawDesRect.Height / 2);
					CGPoint point = new CGPoint(mid.X - mDrawDesRect.Width * 1.2f / 2, mid.Y - mDrawDesRect.Height * 1.2f / 2);
					mDrawDesRect = new CGRect(point.X, point.Y, (mid.X - point.X) * 2, (mid.Y - point.Y) * 2);
					if (mDrawDesRect.X < mPadding.Left)
					{
						// The overflow past the left padding is turned into source pixels and
						// trimmed from both sides. Continuing the example: 1600*80/960 = 133, so
						// the source becomes (133,0,1334,900) and the destination becomes
						// (0,30,800,540).
						int deltaX = (int)((mDrawSrcRect.Width * Math.Abs(mPadding.Left - mDrawDesRect.X)) / mDrawDesRect.Width);
						mDrawSrcRect = new CGRect(mDrawSrcRect.X + deltaX, mDrawSrcRect.Y, mDrawSrcRect.Width - deltaX * 2, mDrawSrcRect.Height);
						mDrawDesRect = new CGRect(mPadding.Left, mDrawDesRect.Y, Frame.Width - mPadding.Horizontal, mDrawDesRect.Height);
					}
					if (mDrawDesRect.Y < mPadding.Top)
					{
						int deltaY = (int)((mDrawSrcRect.Height * Math.Abs(mPadding.Top - mDrawDesRect.Y)) / mDrawDesRect.Height);
						mDrawSrcRect = new CGRect(mDrawSrcRect.X, mDrawSrcRect.Y + deltaY, mDrawSrcRect.Width, mDrawSrcRect.Height - deltaY * 2);
						mDrawDesRect = new CGRect(mDrawDesRect.X, mPadding.Top, mDrawDesRect.Width, Frame.Height - mPadding.Vertical);
					}
				}

				UpdateImageInfo();
                Invalidate();

                if(ZoomChanged!=null)
                {
                    ZoomChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "tbImageViewForm.ZoomIn");
            }
        }
        public string ZoomPersent
        {
            get
            {
                return string.Format("{0}%",(int)(mPersent*100));
            }
        }
        /// <summary>
        /// 缩小级别
        /// </summary>
        public void ZoomOut()
        {
            try
            {
                if (mDrawImage == null)
                {
                    return;
                }
                // Stops shrinking once the displayed image is 50 points or less on either side.
                if (mDrawDesRect.Width <= 50 || mDrawDesRect.Height <= 50)
                {
                    return;
                }


				// While the image is smaller than the padded area in both dimensions, only the
				// destination shrinks to 80% around its centre, and the scale follows by the same
				// factor.
				if (mDrawDesRect.Width < Frame.Width-mPadding.Horizontal && mDrawDesRect.Height < Frame.Height-mPadding.Vertical)
				{
					CGPoint mid = new CGPoint(mDrawDesRect.X + mDrawDesRect.Width / 2, mDrawDesRect.Y + mDrawDesRect.Height / 2);
					CGPoint point = new CGPoint(mid.X - mDrawDesRect.Width * 0.8f / 2, mid.Y - mDrawDesRect.Height * 0.8f / 2);
					mDrawDesRect = new CGRect(point.X, point.Y, (mid.X - point.X) * 2, (mid.Y - point.Y) * 2);
					mPersent *= 0.8f;
				}
				else
				{
					// Otherwise the source widens by 1.2 around its centre to show more of the
					// image, and each edge that passes the image bounds is corrected below.
					CGPoint mid = new CGPoint(mDrawSrcRect.X + mDrawSrcRect.Width / 2, mDrawSrcRect.Y + mDrawSrcRect.Height / 2);
					CGPoint point = new CGPoint(mid.X - mDrawSrcRect.Width * 1.2f / 2, mid.Y - mDrawSrcRect.Height * 1.2f / 2);
					mDrawSrcRect = new CGRect(point.X, point.Y, (mid.X - point.X) * 2, (mid.Y - point.Y) * 2);
					// If the widened source still fits inside the image, it is only shifted back
					// inside. If it is wider than the image, it is clamped to the full width and
					// the destination shrinks by the same proportion, split evenly between both
					// sides.
					if(mDrawSrcRect.Left<0)
					{
						if (mDrawSrcRect.Width <= mDrawImage.Size.Width)
						{
							mDrawSrcRect = new CGRect(0, mDrawSrcRect.Top, mDrawSrcRect.Width, mDrawSrcRect.Height);
						}
						else
						{
							// Example: source (133,0,1334,900) widens to (-0.4,-90,1600.8,1080).
							// The excess of 0.8 maps to 800*0.8/1600.8, about 0.4 points, so the
							// destination becomes about (0.2,30,799.6,540).
							nfloat deltaWidth = mDrawSrcRect.Width - mDrawImage.Size.Width;
							nfloat desDeltaWidth = mDrawDesRect.Width * deltaWidth / mDrawSrcRect.Width;
							mDrawSrcRect = new CGRect(0, mDrawSrcRect.Top, mDrawImage.Size.Width, mDrawSrcRect.Height);
							mDrawDesRect = new CGRect(mDrawDesRect.Left + desDeltaWidth / 2, mDrawDesRect.Top, mDrawDesRect.Width - desDeltaWidth, mDrawDesRect.Height);
						}
					}
					if(mDrawSrcRect.Right>mDrawImage.Size.Width)
					{
						if (mDrawSrcRect.Width <= mDrawImage.Size.Width)
						{
							mDrawSrcRect = new CGRect(mDrawImage.Size.Width-mDrawSrcRect.Width, mDrawSrcRect.Top, mDrawSrcRect.Width, mDrawSrcRect.Height);
						}
						else
						{
							nfloat deltaWidth = mDrawSrcRect.Width - mDrawImage.Size.Width;
							nfloat desDeltaWidth = mDrawDesRect.Width * deltaWidth / mDrawSrcRect.Width;
							mDrawSrcRect = new CGRect(0, mDrawSrcRect.Top, mDrawImage.Size.Width, mDrawSrcRect.Height);
							mDrawDesRect = new CGRect(mDrawDesRect.Left + desDeltaWidth / 2, mDrawDesRect.Top, mDrawDesRect.Width - desDeltaWidth, mDrawDesRect.Height);
						}
					}
					// The same rule on the vertical axis. In the example, the excess height of 180
					// maps to 540*180/1080 = 90 points, so the source becomes (0,0,1600,900) and
					// the destination about (0.2,75,799.6,450).
					if (mDrawSrcRect.Top < 0)
					{
						if (mDrawSrcRect.Height <= mDrawImage.Size.Height)
						{
							mDrawSrcRect = new CGRect(mDrawSrcRect.Left, 0, mDrawSrcRect.Width, mDrawSrcRect.Height);
						}
						else
						{
							nfloat deltaHeight = mDrawSrcRect.Height - mDrawImage.Size.Height;
							nfloat desDeltaHeight = mDrawDesRect.Height * deltaHeight / mDrawSrcRect.Height;
							mDrawSrcRect = new CGRect(mDrawSrcRect.Left, 0, mDrawSrcRect.Width, mDrawImage.Size.Height);
							mDrawDesRect = new CGRect(mDrawDesRect.Left, mDrawDesRect.Top + desDeltaHeight / 2, mDrawDesRect.Width, mDrawDesRect.Height - desDeltaHeight);
						}
					}
					if (mDrawSrcRect.Bottom > mDrawImage.Size.Height)
					{
						if (mDrawSrcRect.Height <= mDrawImage.Size.Height)
						{
							mDrawSrcRect = new CGRect(mDrawSrcRect.Left, mDrawImage.Size.Height-mDrawSrcRect.Height, mDrawSrcRect.Width, mDrawSrcRect.Height);
						}
						else
						{
							nfloat deltaHeight = mDrawSrcRect.Height - mDrawImage.Size.Height;
							nfloat desDeltaHeight = mDrawDesRect.Height * deltaHeight / mDrawSrcRect.Height;
							mDrawSrcRect = new CGRect(mDrawSrcRect.Left, 0, mDrawSrcRect.Width, mDrawImage.Size.Height);
							mDrawDesRect = new CGRect(mDrawDesRect.Left, mDrawDesRect.Top + desDeltaHeight / 2, mDrawDesRect.Width, mDrawDesRect.Height - desDeltaHeight);
						}
					}
					// The scale is recomputed from the final rectangles; the example gives about
					// 799.6/1600, roughly 0.5.
					mPersent = mDrawDesRect.Width / mDrawSrcRect.Width;
				}

				UpdateImageInfo();
                Invalidate();

                if (ZoomChanged != null)
                {
                    ZoomChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "tbImageViewForm.ZoomOut");
            }
        }

        /// <summary>
        /// 左转
        /// </summary>
        public void Turnleft()
        {
            try
            {
                if (mDrawImage == null)
                {
                    return;
                }
                // Cloning first keeps mDrawImage a separate object from mPicture, which is what
                // the Image setter checks before it disposes mDrawImage on its own.
                if (mPicture == mDrawImage)
                {
					mDrawImage = mPicture.Clone();
                }

                mDrawImage = mDrawImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                // Refits the view to the dimensions of the turned image and resets any zoom or
                // pan.
                SuitSize();
                Invalidate();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "tbImageViewForm.RotateLeft");
            }
        }
        /// <summary>
        /// 右转
        /// </summary>
        public void TurnRight()
        {
            try
            {
                if (mDrawImage == null)
                {
                    return;
                }
				if (mPicture == mDrawImage)
				{
					mDrawImage = mPicture.Clone();
				}

                mDrawImage = mDrawImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                SuitSize();
                Invalidate();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "tbImageViewForm.RotateRight");
            }
        }

        /// <summary>
        /// Maps the accumulated rotation to the angle passed to RotateFlip: -90 and 270 give 90, 90
        /// and -270 give 270, ±180 gives 180, and any other value gives 0.
        /// </summary>
        private nfloat GetRotateDegree()
        {
            nfloat realDegree = 0;
            if (mRotateDegree == -90 || mRotateDegree == 270)
            {
                realDegree = 90;
            }
            else if (mRotateDegree == 90 || mRotateDegree == -270)
            {
                realDegree = 270;
            }
            else if (mRotateDegree == 180 || mRotateDegree == -180)
            {
                realDegree = 180;
            }
            return realDegree;
        }
        /// <summary>
        /// 旋转图片
        /// </summary>
        /// <param name="rotateLeft">true:左旋转 false:右旋转</param>
        private void RotateImage(bool rotateLeft)
        {
            try
            {
                if (mDrawImage == null)
                {
                    return;
                }

                // C# remainder keeps the sign of the left side, so the value stays within (-360,
                // 360); for example 270 + 90 gives 0, and -270 - 90 also gives 0.
                mRotateDegree += rotateLeft ? -90 : 90;
                mRotateDegree %= 360;

				NSImage temp = mDrawImage;
				// Each turn rotates mPicture again from scratch instead of turning the previous
				// result, and the earlier draw image is disposed only when it is a separate
				// object.
				mDrawImage = mPicture.RotateFlip(GetRotateDegree());
				if (temp!=mPicture)
				{
					temp.Dispose();    
				}

                SuitSize();
                Invalidate();
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "tbImageViewForm.RotateImage");
            }
        }

        public void RealSize()
        {
            try
            {
                if (mDrawImage == null)
                {
                    return;
                }
                mPersent = 1;
                // Shows pixels at 1:1. An image that fits is centred whole; a larger one is
                // cropped around its centre to the padded size.
                if (mDrawImage.Size.Width <= (Frame.Width-mPadding.Horizontal) && mDrawImage.Size.Height <= (Frame.Height-mPadding.Vertical))
                {
                    mDrawSrcRect = new CGRect(0, 0, mDrawImage.Size.Width, mDrawImage.Size.Height);
                    mDrawDesRect = new CGRect((Frame.Width-mPadding.Horizontal - mDrawImage.Size.Width) / 2, (Frame.Height-mPadding.Vertical - mDrawImage.Size.Height) / 2, mDrawImage.Size.Width, mDrawImage.Size.Height);
                    if(mDrawDesRect.Y<mPadding.Vertical)
                    {
                        mDrawDesRect.Y = mPadding.Vertical;
                    }
                }
                else
                {
                    // Example: 1600x900 in an 800x600 frame with no padding gives a destination of
                    // (0,0,800,600) and a source of (400,150,800,600).
                    mDrawDesRect = new CGRect(mPadding.Left,mPadding.Top,Frame.Width-mPadding.Horizontal,Frame.Height-mPadding.Vertical);
                    mDrawSrcRect = new CGRect((mDrawImage.Size.Width - (Frame.Width-mPadding.Horizontal)) / 2, (mDrawImage.Size.Height - (Frame.Height-mPadding.Vertical)) / 2, Frame.Width-mPadding.Horizontal, Frame.Height-mPadding.Vertical);
                }
                UpdateImageInfo();
                Invalidate();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "tbImageViewForm.RealSize");
            }
        }

        public NSImage DrawPicture
        {
            get{return mDrawImage;}
        }


        /// <summary>
        /// Background for the loading pie. drawProgress loads it again if it is missing or invalid.
        /// </summary>
        private NSImage _pressbackground = NSImageExtension. LocalImage("load_press.png");
        public NSImage Image
        {
            get
            {
                return mPicture;
            }
            set
            {
                // Disposes the previous draw image only when it is separate from mPicture, so the
                // same object is not disposed twice; then mPicture itself is disposed.
                if (mDrawImage != null && mDrawImage != mPicture)
                { 
                    mDrawImage.Dispose();
                    mDrawImage = null;
                }
                if (mPicture != null)
                {
                    mPicture.Dispose();
                    mPicture = null;
                }

                if (value != null)
                {
                    mPicture = value;
                    // A rotation set beforehand through RotateDegree is applied to each new
                    // picture, and mPicture then refers to the rotated result.
                    if (mRotateDegree != 0)
                    {
                        mPicture = ImageHelper.GetRotateImage(mPicture, mRotateDegree);
                    }
                    mDrawImage = mPicture;
                }
                else
                {
                    mPicture = null;
                    mDrawImage = null;
                }
                // Runs for null as well, in which case SuitSize only requests a redraw.
                SuitSize();
            }
        }
        public int RotateDegree
        {
            get
            {
                return mRotateDegree;
            }
            set
            {
                mRotateDegree = value;
            }
        }
        private bool _IsLoadImage = false;
        public bool IsLoadImage
        {
            get
            {
                return _IsLoadImage;
            }
            set
            {
                // On a change, the progress resets to 0 and a redraw is requested. Each time it is
                // set to true, the draw image reference is also cleared.
                if (_IsLoadImage != value)
                {
                    _IsLoadImage = value;
                    ProgressValue = 0;
                    Invalidate();
                }
                if (value)
                    mDrawImage = null;
            }
        }
        private string _loadingTip = "";
        public string LoadingTip
        {
            get
            {
                return _loadingTip;
            }
            set
            {
                _loadingTip = value;
            }
        }
        public int ProgressValue
        {
            get;
            set;
        }
        private string _loadFailTip = "";
        public string LoadFailTip
        {
            get
            {
                return _loadFailTip;
            }
            set
            {
                _loadFailTip = value;

                // Clearing the failure message also hides the retry link.
                if (value.IsEmpty())
                {
                    CanRetry = false;
                }
            }
        }
        public bool CanRetry
        {
            get;
            set;
        }

        /// <summary>
        /// Marks the whole bounds as needing redraw, which leads AppKit to call DrawRect.
        /// </summary>
        public void Invalidate()
        {
            NeedsDisplay = true;
            SetNeedsDisplayInRect(Bounds);
        }

        /// <summary>
        /// 更新光标 和 图片更新情况。
        /// </summary>
        private void UpdateImageInfo()
        {
            // Calling ResetCursorRects directly recomputes mCanUseHandCursor as soon as the
            // rectangles change.
            ResetCursorRects();
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            DrawImage();
        }

        private void drawText(string text, float fontSize)
        {
            // Centres the message in the frame. It is measured at fontSize but drawn at 13; the
            // only caller passes 13, so the two match.
            var size = GuiHelper.MeasureText(text, ThemeFont.SystemFontOfSize(fontSize));
            var x = (Frame.Width - size.Width) / 2;
            var y = (Frame.Height - size.Height) / 2;
            var area = new CGRect(x, y, size.Width, size.Height);
            GuiHelper.DrawText(text, ThemeColor.White, ThemeFont.SystemFontOfSize(13f), area.ToInt(), NSTextAlignment.Center, NSLineBreakMode.Clipping);

            if (CanRetry)
            {
                var btnStr = "Common_Retry".LocalString();
                // The retry link is placed 8 points right of the message, on the same baseline
                // row.
                x = x + size.Width + 8;
                size = GuiHelper.MeasureText(btnStr, ThemeFont.SystemFontOfSize(fontSize));
                area = new CGRect(x, y, size.Width, size.Height);
                GuiHelper.DrawText(btnStr, ImageHelper.NSColorFromRgb(55,163,255), ThemeFont.SystemFontOfSize(13f), area.ToInt(), NSTextAlignment.Center, NSLineBreakMode.Clipping,false,true);
                // Saved so that MouseUp can hit-test the link.
                mButtonRect = area;
            }
        }

        private void drawProgress(int value)
        {
            try
            {
                // A progress of 0 is drawn as 1, so a thin wedge is visible as soon as loading
                // starts.
                if (value == 0)
                    value = 1;

                Console.WriteLine("tbDrawImageView->drawProgress->{0}",value);

                // One reload attempt; if the background is still unavailable, nothing is drawn.
                if (_pressbackground == null || !_pressbackground.IsValid())
                {
                    _pressbackground = NSImageExtension.LocalImage("load_press.png");
                }
                if (_pressbackground == null || !_pressbackground.IsValid())
                {
                    return;
                }
                CGPoint centre = CGPoint.Empty;
                // Each percent is 3.6 degrees. For value 25 the sweep is 90 degrees, so the arc
                // runs clockwise from 90 down to 0.
                float progress = value * 3.6f;
                float startAngle = 90 - progress;
                float radius = 0;

                var grayColor = ImageHelper.NSColorFromRgb(255, 255, 255, 0.4f);
                var oriImge = _pressbackground;
                // The background and the pie are composed in an offscreen image of the same size,
                // which is then drawn once.
                var srcImage = new NSImage(oriImge.Size);
                var size = oriImge.Size;
                if (!srcImage.Size.IsEmpty)
                {
                    // Lock Bitmap, and make this a Graphics variable
                    srcImage.LockFocus();

                    // Do some drawing on the Bitmap
                    oriImge.Draw(new CGPoint(0, 0), new CGRect(0, 0, size.Width, size.Height), NSCompositingOperation.SourceOver, 1);

                    centre = new CGPoint(size.Width / 2, size.Height / 2).ToInt();
                    // The wedge radius is half the background height minus 4 points, which leaves
                    // a margin inside the background.
                    radius = (float)size.Height / 2-4;

                    grayColor.Set();
                    using (NSBezierPath path = new NSBezierPath())
                    {
                        path.LineWidth = 2;
                        path.Flatness = 0.1f;
                        path.MoveTo(centre);
                        path.AppendPathWithArc(centre, radius, 90f, startAngle, true);
                        path.ClosePath();
                        path.Fill();
                    }

                    // Unlock Bitmap
                    srcImage.UnlockFocus();

                    // The composed image is centred in the view's frame.
                    var re = Frame;
                    var x = (re.Width - size.Width) / 2;
                    var y = (re.Height - size.Height) / 2;
                    srcImage.Draw(new CGPoint(x, y), new CGRect(0, 0, size.Width, size.Height), NSCompositingOperation.SourceOver, 1);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "drawProgress");
            }
        }

        private void DrawImage()
        {
            // Emptying the rectangle here disables the retry hit area unless drawText sets it
            // again during this pass.
            mButtonRect = CGRect.Empty;
            // Drawing priority: the loading pie first, then the failure message, then the image.
            if (IsLoadImage)
            {
                drawProgress(this.ProgressValue);
                return;
            }
            if (LoadFailTip.IsNotEmpty())
            {
                drawText(LoadFailTip, 13);
                return;
            }
            if (mDrawImage == null)
            {
                return;
            }

            // A source left empty falls back to a rectangle at the origin with the destination's
            // size, which draws at 1:1.
            if (mDrawSrcRect.IsEmpty)
            {
                mDrawSrcRect = new CGRect(0, 0, mDrawDesRect.Size.Width, mDrawDesRect.Size.Height);
            }
            // Both rectangles are converted with ToInt before drawing.
            mDrawImage.Draw(mDrawDesRect.ToInt(),mDrawSrcRect.ToInt(),
                NSCompositingOperation.SourceOver, 1, true, null);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            // The press point becomes the starting point for the pan deltas in MouseDragged.
            var pointF = LocationInView(theEvent);
            mMouseLocation = pointF;
            if (mCanUseHandCursor && mDrawDesRect.Contains(pointF))
            {
                mMouseDwonInDrawDesRect = true;
                NSCursor.ClosedHandCursor.Set();
            }
        }
        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);
            var pointF = LocationInView(theEvent);
            // The open hand returns only when the release happens over the image; otherwise the
            // cursor is left unchanged.
            if (mCanUseHandCursor && mMouseDwonInDrawDesRect)
            {
                mMouseDwonInDrawDesRect = false;
                if (mDrawDesRect.Contains(pointF))
                {
                    NSCursor.OpenHandCursor.Set();
                }
            }
            // Checked on release rather than press, and only while the retry link is currently
            // drawn.
            if (!mButtonRect.IsEmpty && mButtonRect.Contains(pointF))
            {
                if(ButtonClick!=null)
                {
                    ButtonClick(this, EventArgs.Empty);
                }
            }
        }

        public override void ScrollWheel(NSEvent theEvent)
        {
            base.ScrollWheel(theEvent);
            if (mDrawImage == null)
            {
                return;
            }

            // Positive DeltaY zooms in, negative zooms out, and zero does nothing.
            if (theEvent.DeltaY > 0)
            {
                ZoomIn();
            }
            else if (theEvent.DeltaY < 0)
            {
                ZoomOut();
            }
        }
        public override void MouseDragged(NSEvent theEvent)
        {
            base.MouseDragged(theEvent);
            var pointF = LocationInView(theEvent);
            if (mDrawImage != null && mDrawDesRect.Contains(pointF) && mCanUseHandCursor)
            {
                var oldPoint = mDrawSrcRect.Location;
                // The source moves opposite to the mouse, so the content follows the pointer; the
                // delta is applied in view points, whatever the current scale.
                mDrawSrcRect = new CGRect(mDrawSrcRect.X - (pointF.X - mMouseLocation.X), mDrawSrcRect.Y - (pointF.Y - mMouseLocation.Y), mDrawSrcRect.Width, mDrawSrcRect.Height);
                // Passing an image edge is undone by restoring the old coordinate, unless the
                // source already spans past the opposite edge. For example, with a source at X 133
                // and 1334 wide, a 200-point drag to the right would give -67 and is dropped
                // whole.
                if (mDrawSrcRect.X < 0)
                {
                    if (mDrawSrcRect.Right < mDrawImage.Size.Width)
                    {
                        mDrawSrcRect = new CGRect(oldPoint.X, mDrawSrcRect.Y, mDrawSrcRect.Width, mDrawSrcRect.Height);
                    }
                }
                if (mDrawSrcRect.Y < 0)
                {
                    if (mDrawSrcRect.Bottom < mDrawImage.Size.Height)
                    {
                        mDrawSrcRect = new CGRect(mDrawSrcRect.X, oldPoint.Y, mDrawSrcRect.Width, mDrawSrcRect.Height);
                    }
                }
                if (mDrawSrcRect.Right > mDrawImage.Size.Width && mDrawSrcRect.X > 0)
                {
                    mDrawSrcRect = new CGRect(oldPoint.X, mDrawSrcRect.Y, mDrawSrcRect.Width, mDrawSrcRect.Height);
                }
                if (mDrawSrcRect.Bottom > mDrawImage.Size.Height && mDrawSrcRect.Y > 0)
                {
                    mDrawSrcRect = new CGRect(mDrawSrcRect.X, oldPoint.Y, mDrawSrcRect.Width, mDrawSrcRect.Height);
                }
                // Updated only when a pan step ran, so a drag that starts outside the image does
                // not pan.
                mMouseLocation = pointF;
                Invalidate();
            }
            // Keeps the closed hand on screen during a drag that started on the image.
            if (mCanUseHandCursor && mMouseDwonInDrawDesRect)
            {
                if (NSCursor.CurrentCursor != NSCursor.ClosedHandCursor)
                {
                    NSCursor.ClosedHandCursor.Set();
                }
            }
        }

        public override void ResetCursorRects()
        {
            base.ResetCursorRects();
            if (mDrawImage != null)
            {
                // Panning is enabled only when the destination spans the full frame width or
                // height and the source is offset into the image; otherwise an arrow cursor is set
                // and panning is turned off.
                if (mDrawDesRect.Width == Frame.Width || mDrawDesRect.Height == Frame.Height)
                {
                    if (mDrawSrcRect.X > 0 || mDrawSrcRect.Y > 0)
                    {
                        mCanUseHandCursor = true;
                        AddCursorRect(mDrawDesRect, NSCursor.OpenHandCursor);
                        return;
                    }
                }
            }
            mCanUseHandCursor = false;
            AddCursorRect(mDrawDesRect, NSCursor.ArrowCursor);
        }

        private CGPoint LocationInView (NSEvent theEvent)
        {
            // Passing null converts from window coordinates into this view's coordinates.
            return ConvertPointFromView(theEvent.LocationInWindow, null);
        }

        void ReleaseDesignerOutlets ()
        {
           
        }
    }
}
