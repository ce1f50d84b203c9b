/*
 * Turns screenshot frames for a mirrored device into the image shown in the mirror view. A frame
 * is handed to the main thread and dropped if it is stale or belongs to another mode or
 * connection. The first frame sets the display rect and resolution and runs one-time setup through
 * setFirstScreenshotStatus. Later frames either replace imgScreenshotObj or are drawn into it as
 * tiles. displayImage then rotates it and hands it to the view and the recording cache. The other
 * parts lay out the window and its views, show the AR camera guide and the sync tip, and check
 * whether a zoom scale fits the screen.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;
using Serilog;

namespace GarroVik
{
	// 根据后台返回的ImageData，画图片
	public partial class AirMirrorViewController
	{
		/// <summary>The last screenshot drawn, kept for saving and for redrawing it turned.</summary>
		NSImage imgScreenshotObj;

		/// <summary>
		/// Frames are dropped when they are older than _currFrames, in another display mode, from
		/// another connection, or arrive after mirroring stopped. Any exception is logged and
		/// swallowed. The args are always disposed at the end, so the caller must not use e after
		/// this call.
		/// </summary>
		private void doTransAirMirrorScreenshot(AirMirrorScreenshotArgs e)
		{
			// The return comes before the try block, so the finally that disposes e does not run
			// here. The re-queued main-thread call is the one that disposes it.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					doTransAirMirrorScreenshot(e);
				});
				return;
			}
			try
			{
				// A frame equal to the last count still passes: with _currFrames at 10, frame 9 is
				// dropped and frame 10 is drawn. Early returns inside the try still reach the
				// finally.
				if (e.Frames < _currFrames)
				{
					return;
				}

				if (e.ImageMode != _displayMode)
				{
					return;
				}

				if (Device.AirMirror.IsStopped)
				{
					Log.Information("doTransAirMirrorScreenshot->Device.AirMirror.IsStopped:{0}",
								   Device.AirMirror.IsStopped);
					return;
				}

				if (e.CurrentConnect != Device.AirMirror.CurrentConnect)
				{
					Log.Information("doTransAirMirrorScreenshot->e.CurrentConnect:{0},Device.AirMirror.CurrentConnect:{1}",
								   e.CurrentConnect, Device.AirMirror.CurrentConnect);
					return;
				}

				if (e != null && e.ImageMode != _displayMode)
				{
					Log.Information("doTransAirMirrorScreenshot->e.ImageMode:{0},_displayMode:{1}", e.ImageMode, _displayMode);
					return;
				}

				// _isTransScreenshot marks a frame in progress until the finally clears it.
				_currFrames = e.Frames;
				_isTransScreenshot = true;

				// The first accepted frame moves the status from Connect to Display; later frames
				// leave it alone.
				if (Device.AirMirror.Status == AirMirrorStatusEnum.Connect)
				{
					Device.AirMirror.Status = AirMirrorStatusEnum.Display;
				}
			
				var fromModule = "doTransAirMirrorScreenshot";
				using (var pool = new NSAutoreleasePool())
				{
					// A tile anchored at the origin (0,0) that arrives while the screenshot view
					// is not showing is treated as a full first frame. This rebuilds the display
					// state instead of merging.
					if (!e.IsFirst && !_isScreenshotView && e.DisplayRect.Location.IsEmpty)
					{
						e.IsFirst = true;
					}
					if (hasError)
					{
						throw new Exception("doTransAirMirrorScreenshot-> has error");
					}

					if (e.IsFirst)
					{
						// Only origin-anchored first frames reset the display state. _rtDisplay
						// changes only when it is empty or differs from the frame rect, but
						// setFirstScreenshotStatus runs for every such frame.
						if (e.DisplayRect.Location.IsEmpty)
						{
							if (_rtDisplay.IsEmpty || !_rtDisplay.Equals(e.DisplayRect))
							{
                                currentRotation = e.Rotation;
								_rtDisplay = e.DisplayRect;
								screenRotation = e.ScreenRotation;
								// _realResolution is filled once, while it is empty, and is never
								// overwritten here.
								if (_realResolution.IsEmpty)
								{
									if (Device.AirMirror.IsAccessibilityOn)
									{
										// With accessibility on and the screen turned Left or
										// Right, width and height are swapped: a 1080x1920
										// RealScreenRect is stored as 1920x1080.
										switch (e.ScreenRotation)
										{
											case ScreenRotationEnum.Left:
											case ScreenRotationEnum.Right:
												_realResolution = new CGRect(0, 0, e.RealScreenRect.Height, e.RealScreenRect.Width);
												break;
											default:
												_realResolution = e.RealScreenRect;
												break;
										}
									}
									else
									{
										_realResolution = e.RealScreenRect;
									}
								}
							}
							fromModule += string.Format(".1.currentRotation={0},e.Rotation={1},_rtDisplay={2},e.DisplayRect={3}",
                                                        currentRotation, e.Rotation, _rtDisplay, e.DisplayRect);
							setFirstScreenshotStatus(e, fromModule);
						}
					}

					// IsRunning is first set in setFirstScreenshotStatus. Until then every frame
					// is aborted through the catch block.
					if (!Device.AirMirror.IsRunning)
					{
						throw new Exception("doTransAirMirrorScreenshot->isrunning is false");
					}

					// Clearing _rtOldDisplay makes the operate tip hide only once, on the first
					// full frame after it was set.
					if (e.IsFirst && !_rtOldDisplay.IsEmpty)
					{
						hideviewOperateTip();
						_rtOldDisplay = CGRect.Empty;
					}

					// A rotation change is applied only from an origin-anchored frame. Passing
					// refreshWindow true re-lays out the window even when the rect is unchanged.
					if (_currentRotation != e.Rotation && !_rtDisplay.IsEmpty)
					{
						if (e.DisplayRect.Location.IsEmpty)
						{
							fromModule += string.Format(".2.currentRotation={0},e.Rotation={1},_rtDisplay={2},e.DisplayRect={3}",
                                                        currentRotation, e.Rotation, _rtDisplay, e.DisplayRect);
							currentRotation = e.Rotation;
							refreshDisplay(e.DisplayRect, fromModule, true);
						}
					}

					// 如果画面发生变化，就刷新窗体显示范围
					if (Device.AirMirror.UseStream && _rtDisplay.IsNotEmpty() && !_rtDisplay.Equals(e.DisplayRect))
					{
						refreshDisplay(e.DisplayRect, fromModule);
					}

					// Outside camera mode, both a display rect and a previous image must already
					// exist; otherwise the frame is aborted into the catch.
					if (!isCameraMode)
					{
						if (_rtDisplay.IsEmpty || imgScreenshotObj == null)
						{
							throw new Exception(string.Format("_rtScreenshot is {0} or _imgScreenshot is {1}, IsFirst={2}", _rtDisplay.IsEmpty ? "empty" : _rtDisplay.ToString(), imgScreenshotObj == null ? "null" : "has value", e.IsFirst));
						}
					}

					// A ready CGImage is preferred and sized to DisplayRect; otherwise the raw
					// ImageData is decoded.
					var imgTemp = e.CGImage != null ? new NSImage(e.CGImage, e.DisplayRect.Size) : e.ImageData.ToImage();
					if (imgTemp.IsValid())
					{
						// In stream mode each frame is a whole picture, so it replaces the stored
						// image outright.
						if (Device.AirMirror.UseStream)
						{
							imgScreenshotObj = (NSImage)imgTemp.Copy();
						}
						else
						{
							// With no usable base image, there is nothing to merge onto, so the
							// tile is kept as a full frame.
							if (imgScreenshotObj == null || imgScreenshotObj.Size.IsEmpty)
							{
								e.IsFirst = true;
							}

							var bCombinImage = !e.IsFirst;
							// In camera mode the frame's own size defines the display rect, and
							// frames are never merged.
							if (isCameraMode)
							{
								var rt = new CGRect(CGPoint.Empty, imgTemp.Size);
								if (_rtDisplay.Width != rt.Width || _rtDisplay.Height != rt.Height)
								{
									refreshDisplay(rt, fromModule);
								}
								bCombinImage = false;
							}

							if (bCombinImage)
							{
								combinImage(e, imgTemp);
							}
							else
							{
								imgScreenshotObj = (NSImage)imgTemp.Copy();
							}
						}
						// RealRotation decides how the stored image is turned before it is shown
						// and recorded.
						displayImage(RealRotation);
					}
					else
					{
						Log.Information("doTransAirMirrorScreenshot-> imgTemp Invalid");
						throw new Exception("doTransAirMirrorScreenshot-> imgTemp invalid");
					}
					// imgTemp can be released here because the stored image is a copy or was drawn
					// from it.
					imgTemp?.DisposeEx();
					imgTemp = null;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "doTransAirMirrorScreenshot");
			}
			finally
			{
				// This runs even on the early returns above, so the flag never stays set.
				_isTransScreenshot = false;
				e.Dispose();
			}
		}

		/// <summary>
		/// An empty rect is ignored. Otherwise _rtDisplay is updated and setFirstScreenshotStatus
		/// runs with null args, so only its layout step and finally run. refreshWindow forces this
		/// even when the rect is unchanged.
		/// </summary>
		private void refreshDisplay(CGRect rect, string fromModule, bool refreshWindow = false)
		{
			if (rect.IsEmpty)
			{
				return;
			}

			if (!_rtDisplay.Equals(rect) || refreshWindow)
			{
				_rtDisplay = rect;
				setFirstScreenshotStatus(null, fromModule);
			}
		}

        /// <summary>
        /// Draws a new tile into imgScreenshotObj while its focus is locked. Nothing is drawn if
        /// the stored image has no size.
        /// </summary>
        private void combinImage(AirMirrorScreenshotArgs e, NSImage image)
        {
			// 将当前新画格合并到原图上
            var fromRect = CGRect.Empty;
			CGRect rect = _rtDisplay;
            // The attributes dictionary is created once and reused for every draw.
            _imgAttr = _imgAttr ?? new NSDictionary();
            if (!imgScreenshotObj.Size.IsEmpty)
            {
                imgScreenshotObj.LockFocus();
				if (Device.AirMirror.UseStream)
				{
					// In stream mode the whole incoming frame is scaled onto the whole display
					// rect.
					rect = new CGRect(0, 0, _rtDisplay.Width, _rtDisplay.Height);
					fromRect = new CGRect(0, 0, e.DisplayRect.Width, e.DisplayRect.Height);
				}
				else
				{
					// The Y coordinate is flipped because AppKit drawing starts at the bottom left
					// while tile positions count from the top. With a display height of 1920, a
					// tile at Y 100 with height 200 is drawn at Y 1620.
					rect = new CGRect(e.DisplayRect.X, _rtDisplay.Height - e.DisplayRect.Y - e.DisplayRect.Height, 
                                      e.DisplayRect.Width, e.DisplayRect.Height);
					fromRect = new CGRect(0, 0, e.DisplayRect.Width, e.DisplayRect.Height);
				}

                image.Draw(rect, fromRect, NSCompositingOperation.SourceOver, 1, true, _imgAttr);
                imgScreenshotObj.UnlockFocus();
            }
        }

        /// <summary>
        /// The image is copied when upright and turned otherwise. It is placed in the view unless
        /// _isScreenshot is set, which refreshImage overrides. addRecording false keeps redraws out
        /// of the recording cache. The autorelease pool frees temporaries from each call.
        /// </summary>
        private void displayImage(ScreenRotationEnum screenRotation, bool refreshImage = false, bool addRecording = true)
        {
            if (imgScreenshotObj == null)
            {
				return;
            }

			NSImage imgRotate = null;
            using (var pool = new NSAutoreleasePool())
            {
                imgRotate = screenRotation == ScreenRotationEnum.Normal ? 
                            (NSImage)imgScreenshotObj.Copy() : 
                            getRotateImage(imgScreenshotObj, screenRotation, "displayImage");
                if (!_isScreenshot || refreshImage)
                {
                    displayImageView.ImageObject = imgRotate;
                }
                if (addRecording)
                {
					//画图之前的图片缓存，用于Rec状态下发送Stop Rec数据
					addRecordsImage(imgRotate);
                }
              
            }
		}

		/// <summary>
		/// Returns a copy scaled by _screenZoomScale and rounded to whole units, turned to match
		/// the rotation. It returns null for a null or empty image. After an exception it returns
		/// whatever image was built so far, or null.
		/// </summary>
		private NSImage getRotateImage(NSImage image, ScreenRotationEnum rotation, string fromModule)
		{
			if (image == null || image.Size.IsEmpty) return null;

			NSImage imgReturn = null;
			try
			{
				var rtDisplay = new CGRect(CGPoint.Empty,
				                           new CGSize(image.Size.Width * _screenZoomScale,
				                                      image.Size.Height * _screenZoomScale)).ToInt();
				// An empty source rect in DrawInRect draws the whole image.
				if (rotation == ScreenRotationEnum.Normal)
				{
					imgReturn = new NSImage(rtDisplay.Size);
					if (!imgReturn.Size.IsEmpty)
					{
						imgReturn.LockFocus();
						image.DrawInRect(rtDisplay, CGRect.Empty, NSCompositingOperation.Copy, 1);
						imgReturn.UnlockFocus();
					}
				}
				else
				{
					// Any other rotation value leaves nRotate at 0.
					float nRotate = 0;
					switch (rotation)
					{
						case ScreenRotationEnum.Left:
							nRotate = 90;
							break;
						case ScreenRotationEnum.Bottom:
							nRotate = -180;
							break;
						case ScreenRotationEnum.Right:
							nRotate = -90;
							break;
					}
					//根据旋转角度生成新的矩形路径
					var rot = new NSAffineTransform();
					// Rotating a path of the target rect and taking its bounds gives the canvas
					// size. Turning by 90 or -90 swaps width and height, and -180 keeps them.
					var path = NSBezierPath.FromRect(rtDisplay);
					rot.RotateByDegrees(nRotate);
					path.TransformUsingAffineTransform(rot);
					rot.Dispose();
					rot = null;

					var rtNew = new CGRect(CGPoint.Empty, path.Bounds.Size);
					imgReturn = new NSImage(rtNew.Size);
					// The scaled rect is centred on the new canvas. For a 100x200 image turned
					// Left, the canvas is 200x100 and the rect starts at (50,-50), so its centre
					// is (100,50).
					rtDisplay.X = (rtNew.X + rtNew.Width) / 2 - rtDisplay.Width / 2;
					rtDisplay.Y = (rtNew.Y + rtNew.Height) / 2 - rtDisplay.Height / 2;

					rot = new NSAffineTransform();
					// Translate, rotate and translate back turns the drawing about the canvas
					// centre, so the rotated picture exactly fills the canvas.
					rot.Translate(rtNew.Width / 2, rtNew.Height / 2);
					rot.RotateByDegrees(nRotate);
					rot.Translate(rtNew.Width / 2 * -1, rtNew.Height / 2 * -1);

					if (!imgReturn.Size.IsEmpty)
					{
						imgReturn.LockFocus();
						rot.Concat();
						image.DrawInRect(rtDisplay, CGRect.Empty, NSCompositingOperation.Copy, 1);
						imgReturn.UnlockFocus();
					}
					rot.Dispose();
					path.Dispose();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex,"getRotateImage");
			}
			return imgReturn;
		}

		/// <summary>
		/// Pending frames are cleared first, so nothing queued is drawn after the worker thread
		/// under doTransScreenshotThreadKey is aborted.
		/// </summary>
		private void abortTransAirMirrorScreenshotThread()
		{
			if (_queueOfScreenshot != null && _queueOfScreenshot.Count > 0)
			{
				_queueOfScreenshot?.Clear();
			}
			var threadKey = doTransScreenshotThreadKey;
			ThreadManager.ShareInstance.Abort(threadKey, "abortTransAirMirrorScreenshotThread");
		}

		/// <summary>
		/// Refreshs the screenshot.
		/// </summary>
		/// <param name="refresh">If set to <c>true</c> refresh.</param>
		/// <param name="fromModule">From module.</param>
		public void RefreshScreenshot(bool refresh = false, string fromModule = "", bool refreshTools = true)
		{
			// With a stored image, or when refresh is forced, the screenshot view is shown again
			// at _rtDisplay and redrawn without recording. Otherwise the window goes back to its
			// default size. The title height is added when not inline, and remote support keeps
			// the current frame.
			if (imgScreenshotObj != null || refresh)
			{
				showviewScreenshot(_rtDisplay,refreshTools,string.Format("RefreshScreenshot.{0}", fromModule));
				displayImage(RealRotation, true, false);
			}
			else
			{
				var rt = Device.IsRemoteSupport ? View.Frame : new CGRect(View.Frame.Location, new CGSize( _windowSize.Width, _windowSize.Height + (IsInline ? 0 : _titleHeight)));
				setWindowFrame(rt, false, string.Format("RefreshScreenshot.{0}", fromModule), false);
			}
		}
	}

	// 主窗口大小变化导致的相应变化
	public partial class AirMirrorViewController
	{
		/// <summary>
		/// Centres the init and fail views at the inline or online size inside the current view.
		/// For a view 800 tall and a size 600 tall, yOffset is 100. When inline the current size
		/// equals that size, so both offsets are 0.
		/// </summary>
		private void resizeAllViews(bool showviewFail = true)
		{
			var windowHeight = IsInline ? _inLineSize.Height : _onLineSize.Height;
			var windowWidth = IsInline ? _inLineSize.Width : _onLineSize.Width;

			var currentHeight = IsInline ? windowHeight : View.Frame.Height;
			var currentWidth = IsInline ? windowWidth : View.Frame.Width;

			var yOffset = currentHeight > windowHeight ? (currentHeight - windowHeight) / 2 : 0;
			var xOffset = currentWidth > windowWidth ? (currentWidth - windowWidth) / 2 : 0;
			var point = new CGPoint(xOffset, yOffset);
			var size = new CGSize(windowWidth, windowHeight);
			var rect = new CGRect(point, size);
			viewInit.Frame = rect.ToInt();
			viewFail.Frame = rect.ToInt();
			// The fail view is shown again with its last error, so its contents follow the new
			// frame.
			if (CurrentView == viewFail && showviewFail)
			{
				showViewFail(_currError, "", _currMsgType);
			}
			setWindowFrame(new CGRect(View.Frame.Location, new CGSize(_windowSize.Width, _windowSize.Height + (IsInline ? 0 : viewTitle.Frame.Height))), false, "resizeAllViews", true);
		}
	}

	// viewScreenshot添加的AR相机步骤说明
	public partial class AirMirrorViewController
	{
		/// <summary>
		/// The overlay is removed and its animation stopped only while it is attached, so repeated
		/// calls do nothing.
		/// </summary>
		private void hideviewFirstShowARCamera()
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(hideviewFirstShowARCamera);
				return;
			}

			if (viewFirstShowARCamera.Superview != null)
			{
				viewFirstShowARCamera.RemoveFromSuperview();
				imgFirstARCamera.ToObject<tbAnimateImageView>().StopAnimate(true);
			}
		}

		private void canUseARCamera(bool state)
		{
			// IsSupportAR is compared with == true, so the AR clear and redo buttons are enabled
			// only by an exact true.
			btnARClear.Enabled = state && (Device.IsSupportAR == true);
			btnARRedo.Enabled = state && (Device.IsSupportAR == true);
			btnARMute.Enabled = state;
			btnSOSEdit.Enabled = state;
			btnTurnLeft.Enabled = state;
			btnMore.Enabled = state;
		}

		/// <summary>
		/// Hides any current overlay first, so it is never added twice. The first step is placed
		/// below the tools view and later steps above it.
		/// </summary>
		private void showviewFirstShowARCamera(bool isFirstStep)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					showviewFirstShowARCamera(isFirstStep);
				});
				return;
			}		
            hideviewFirstShowARCamera();
			if (isFirstStep)
			{
				viewScreenshot.AddSubview(viewFirstShowARCamera, NSWindowOrderingMode.Below, viewTools);
			}
			else {
				viewScreenshot.AddSubview(viewFirstShowARCamera, NSWindowOrderingMode.Above, viewTools);
			}
		
			viewFirstShowARCamera.Frame = viewScreenshot.Frame;
            if (isFirstStep)
            {
                lblFirstARCamera.StringValue = ObjectExtension.LocalBString("rs_biz_wait_anchor", true);
            }
            else
            {
				lblFirstARCamera.StringValue = ObjectExtension.LocalBString("rs_ar_guide_drop_arrow", true);
            }

			var rt = lblFirstARCamera.TextBounds(200, (float)lblFirstARCamera.Frame.Width);
			var rt1 = lblFirstARCamera.Frame;
			// The label's height is measured for its text at the current width, and it is placed
			// at the image's Y less that height less 28.
			lblFirstARCamera.Frame = new CGRect(rt1.Left, this.imgFirstARCamera.Frame.Y - rt.Height - 28, rt1.Width, rt.Height).ToInt();

			rt1 = btnIKnow.Frame;
			// The button is centred horizontally in its superview and offset 28 beyond the label.
			// It is hidden on the first step.
			btnIKnow.Frame = new CGRect((btnIKnow.Superview.Frame.Width - rt1.Width) / 2, lblFirstARCamera.Frame.Y - rt1.Height - 28, rt1.Width, rt1.Height).ToInt();
			btnIKnow.Hidden = isFirstStep;

			var imageView = imgFirstARCamera.ToObject<tbAnimateImageView>();
            imageView.LoadImages(isFirstStep ? "WaitObjectImages" : "PlaceArrowImages");
			// The animation starts only when images were loaded, at an interval of 1/25.
			if (imageView.ImageSources != null && imageView.ImageSources.Length > 0)
			{
				imageView.StartAnimate((1f / 25));
			}
		}

		/// <summary>
		/// AR buttons react only while the guide overlay is not attached.
		/// </summary>
		private bool allowClickARButton => viewFirstShowARCamera.Superview == null;

		/// <summary>
		/// The background is at least 100 wide and grows to the title width, stretched as a
		/// three-part image with 15-unit caps.
		/// </summary>
		private void setbtnIKnow(string title)
		{
			var bg = ResourcesHelper.GetImage("btn_white_box.png");
			var clr = ThemeColor.White;
            const int widthDefault = 100;
			nfloat widthReal = widthDefault;

			btnIKnow.Title = title;
			if (btnIKnow.AttributedTitle.Size.Width > widthReal)
			{
				widthReal = btnIKnow.AttributedTitle.Size.Width;
			}
			bg = bg.GetThreePartImage(widthReal, 15, 15);
			btnIKnow.Image = bg;
			btnIKnow.SetTextColor(clr);
		}
	}

	// 主界面提示窗体
	public partial class AirMirrorViewController
	{
		private void showSyncTip()
		{
			try
			{
				// The flag is cleared before showing, so the tip appears once. It is restored on
				// failure, so a later first frame tries again.
				AirConfig.ShareInstance.IsFirstShowAccessibilityOn = false;
				var controller = new SyncTipController();
				controller.ShowWindow(this);
				controller.ToCenter(View.Window);
				View.Window.AddChildWindow(controller.Window, NSWindowOrderingMode.Above);
			}
			catch (Exception ex)
			{
				AirConfig.ShareInstance.IsFirstShowAccessibilityOn = true;
				Log.Warning(ex, "showSyncTip");
			}
		}
	}

	// 画图后，对屏幕采集成功做统计；统计画质；第一次图片接收成功后，对它做初始化操作
	public partial class AirMirrorViewController
	{
		/// <summary>
		/// Skipped under remote support. The statistic sent depends on the mode. VDS mode keeps
		/// ScreenShotNormalModel as the model.
		/// </summary>
		private void postRecvImageStat()
		{
			//记录打开App
			if (!Device.IsRemoteSupport)
			{
				AirModelKey model = AirModelKey.ScreenShotNormalModel;
				if (isVdsMode)
				{
					sendVDSStat(MCSErrorEnum.RecvImage);
				}
				else if (isCameraMode)
				{
					setCameraButtonState(true);
					sendCameraStat(MCSErrorEnum.RecvImage);
					model = AirModelKey.CameraNormalModel;
				}
				else {
					sendVncStat(MCSErrorEnum.RecvImage);
					model = AirModelKey.AirMirrorNormalModel;
				}

				TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, model);
			}
		}

		private void setQualityStyle(AirMirrorScreenshotArgs e)
		{
			// Quality buttons are set only when not streaming. Camera mode always shows SD.
			// Devices where IsLessVer1012 is true use btnResolution instead of btnQuality.
			if (!Device.AirMirror.UseStream)
			{
				if (isCameraMode)
				{
					if (Device.IsLessVer1012())
					{
						setbtnQualityStyle(btnResolution, AirMirrorQualityEnum.SD);
					}
					else {
						setbtnQualityStyle(btnQuality, AirMirrorQualityEnum.SD);
					}
				}
				else
				{
					if (Device.IsLessVer1012())
					{
						setbtnQualityStyle(btnResolution, e.Quality);
					}
					else {
						setbtnQualityStyle(btnQuality, e.Quality);
					}
				}

			}
		}

		/// <summary>
		/// When called from refreshDisplay with null args, the gates that read e are skipped and
		/// the method goes straight to showviewScreenshot. setwaitVDSAuth(false) runs in the
		/// finally, so every exit clears it, early returns included.
		/// </summary>
		private void setFirstScreenshotStatus(AirMirrorScreenshotArgs e, string fromModule)
		{
			try
			{
				if (Device.IsRemoteSupport && !_startScreensharing)
				{
					return;
				}

				if (Device.AirMirror.IsStopped)
				{
					Log.Information("setFirstScreenshotStatus->Device.AirMirror.IsStopped:{0}",
								   Device.AirMirror.IsStopped);
					return;
				}
				if (e != null && e.CurrentConnect != Device.AirMirror.CurrentConnect)
				{
					Log.Information("setFirstScreenshotStatus->e.CurrentConnect:{0},Device.AirMirror.CurrentConnect:{1}", 
				              		e.CurrentConnect, Device.AirMirror.CurrentConnect);
					return;
				}

				if (e != null && e.ImageMode != _displayMode)
				{
					Log.Information("setFirstScreenshotStatus->e.ImageMode:{0},_displayMode:{1}", e.ImageMode, _displayMode);
					return;
				}

				if (e != null && Device.IsRemoteSupport && e.IsFirst && Device.AirMirror.IsARCamera && Device.IsSupportAR == true && !_allowARCameraAirrow)
				{
					showviewFirstShowARCamera(true);
				}

				// _imgScreenshot is null only before the first image, so this setup runs once per
				// image set, and never for null args.
				if (_imgScreenshot == null && e != null)
				{
					//做一些初始化工作
					_imgScreenshot = e.CGImage != null ? new NSImage(e.CGImage, e.DisplayRect.Size) : e.ImageData.ToImage();
					// The first-image tip, quality style and statistics are tied to IsRunning
					// flipping to true, so they run once per run.
					if (!Device.AirMirror.IsRunning)
					{
						Device.AirMirror.IsRunning = true;
						Log.Information("Receive Image->{0},UseStream:{1},fromModule:{2},mode:{3}",
						                Device.Info, Device.AirMirror.UseStream, fromModule, 
						                Device.AirMirror.DisplayMode);
						if (!Device.IsRemoteSupport)
						{
							if (Device.AirMirror.IsAccessibilityOn && AirConfig.ShareInstance.IsFirstShowAccessibilityOn)
							{
								showSyncTip();
							}
							setQualityStyle(e);
						}
						postRecvImageStat();
					}

					if (Device.AirMirror.IsARCamera && Device.IsSupportAR == false && Device.IsSupport2D_Camera == true)
					{
						TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSOpen2DARSuccess);
					}

					// Outside the VDS and camera modes, without accessibility, a background task
					// switches the input method and turns off brightness. Failures there are only
					// logged.
					if (isRealVdsMode)
					{
						Device.AirMirror.VDSStatus = VDSResultEnum.RecvImage;
					}
					else if (isCameraMode)
					{
						Device.AirMirror.CameraStatus = CameraResultEnum.RecvImage;
					}
					else if (!Device.AirMirror.IsAccessibilityOn)
					{

						ThreadManager.ShareInstance.Add(getDeviceId("firstImage."), () =>
						{
							try
							{
								Device.AirMirror.SwitchIme(1, false);
								Device.AirMirror.TurnOffBrightness();
							}
							catch (Exception sex)
							{
								Log.Warning(sex,"SwitchIme");
							}
						});
					}
				}

                Log.Debug("showviewScreenshot->{0},fromModule:{1}", _rtDisplay, fromModule);
				showviewScreenshot(_rtDisplay, true, fromModule + "->setFirstScreenshotStatus");
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirrorWindowController.setFirstScreenshotStatus");
			}finally{
				setwaitVDSAuth(false);
			}
		}

		/// <summary>
		/// The limits are the maximum height times _maxHeightRatio, less _titleHeight when not full
		/// screen, less toolbarHeight, and less 2 in full screen. For a height of 1000, a ratio of
		/// 0.9, a title of 22 and a toolbar of 40, that gives 838. In Normal or Bottom rotation the
		/// screenshot height is checked against maxHeight and its width against maxWidth; otherwise
		/// the two are swapped.
		/// </summary>
		private bool checkScreenZoomScale(CGRect rtScreenshot, nfloat screenZoomScale)
		{
			bool isPortrait = RealRotation == ScreenRotationEnum.Normal || RealRotation == ScreenRotationEnum.Bottom;
			var channel = _isFullScreen ? 2 : 0;
			nfloat titleHeight = toolbarHeight;
			nfloat toolbar = _isFullScreen ? 0 : _titleHeight;
			var maxHeight = maxShowHeight * _maxHeightRatio - toolbar - titleHeight - channel;
			var maxWidth = maxShowWidth;

			nfloat nHeight = 0;
			nfloat nWidth = 0;

			if (!isPortrait)
			{
				nHeight = rtScreenshot.Height * screenZoomScale;
				nWidth = rtScreenshot.Width * screenZoomScale;
			}
			else
			{
				nHeight = rtScreenshot.Width * screenZoomScale;
				nWidth = rtScreenshot.Height * screenZoomScale;
			}

			if (maxWidth < nHeight || maxHeight < nWidth)
			{
				return false;
			}

			return true;
		}
	}
}
