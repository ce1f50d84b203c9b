/*
 * Lays out the mirrored-screen view and its toolbar. showviewScreenshot works out the image size
 * and _screenZoomScale from the screenshot rectangle, the rotation and the current mode. It then
 * calls setWindowFrame to size the window or inline view, and setViewTools to rebuild the toolbar.
 * setViewTools takes an ordered button list from getToolsButtons and lays out the first showCount
 * buttons across the toolbar. Any remaining buttons go into viewToolsMore behind btnMore.
 * _isFullScreen and _screenZoomScale are shared across these methods, and showviewScreenshot and
 * setbtnQualityState re-dispatch themselves to the main thread before touching views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	public partial class AirMirrorViewController : NSViewController
	{
		/// <summary>
		/// Sizes viewScreenshot and imgScreenshot for a screenshot of the given size.
		/// Remote-support and light modes fill the superview; every other mode derives the window
		/// size from the image scaled by _screenZoomScale plus title, toolbar and margin heights.
		/// </summary>
		void showviewScreenshot (CGRect rtScreenshot, bool refreshTools = true, string fromModule = "")
		{

			if (rtScreenshot.IsEmpty)
			{
				Log.Information("showviewScreenshot rtScreenshot is empty");
				return;
			}

			// Rectangles under 150 on either side are ignored, the same minimum setWindowFrame
			// applies unless called with fromResize.
			if (rtScreenshot.Width < 150 || rtScreenshot.Height < 150)
			{
				Log.Information("showviewScreenshot rtScreenshot is {0}", rtScreenshot);
				return;
			}

			// AppKit frames must be set on the main thread, so the call is re-queued there with
			// the same arguments.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread (() => showviewScreenshot (rtScreenshot, refreshTools, fromModule));
				return;
			}

			try
			{
				var frameView = CGRect.Empty;

				// Normal and Bottom count as portrait; any other rotation swaps the sides. For
				// example, a 1080x1920 rectangle in landscape gives originalWidth 1920 and
				// originalHeight 1080.
				bool isImageVertical = RealRotation == ScreenRotationEnum.Normal || RealRotation == ScreenRotationEnum.Bottom;

				nfloat top = 0;
				nfloat left = 0;
				// 图片原始宽高
				nfloat oriHeight = 0;
				nfloat oriWidth = 0;

				// In full screen a 2-point margin is kept, which later also serves as the minimum
				// top offset of the image.
				nfloat offsetLeft = _isFullScreen ? 2 : 0;

				var toolsheight = toolbarHeight;
				nfloat titleHeight = _isFullScreen ? 0 : _cntTitleHeight;
				//原始图像宽高，始终以截图的方向设置
				nfloat originalHeight = isImageVertical ? rtScreenshot.Height : rtScreenshot.Width;
				nfloat originalWidth = isImageVertical ? rtScreenshot.Width : rtScreenshot.Height;

				// Height budget for the image: the scaled maximum height minus the title, toolbar
				// and margin.
				nfloat maxImageHeight = maxShowHeight * _maxHeightRatio - titleHeight - toolsheight - offsetLeft;
				nfloat maxImageWidth = maxShowWidth;

				nfloat ratewh = 1, ratehw = 1;

				// In these modes the layout follows the superview's frame, or the view's own frame
				// when it has no superview.
				if (Device.IsRemoteSupport || IsLight)
				{
					//VNC和灯光模式由视频自动判定横竖
					var viewSize = new CGRect(0, 0, maxShowWidth, maxShowHeight);
					if (View.Superview==null )
					{
						viewSize = View.Frame;
					}else {
						viewSize = View.Superview.Frame;
					}
					// Suitable mode fits the whole image into the area below the toolbar. Example:
					// view 1000x800, toolbar 40, image 1920x1080; 1.78 > 1000/760, so width is
					// 1000, height 562.5, top 40+98.75, left 0, zoom about 0.52.
					if (_displayImageType == AirMirrorDisplayImageTypeEnum.Suitable)
					{
						//平铺完整显示
						frameView = new CGRect(0, 0, viewSize.Width, viewSize.Height);
						setWindowFrame (frameView, true, "showviewscreenshot");

						viewScreenshot.Frame = frameView;
						maxImageHeight = viewSize.Height - toolsheight;
						maxImageWidth = viewSize.Width;
						if (originalWidth / originalHeight > maxImageWidth / maxImageHeight)
						{
							oriWidth = maxImageWidth;
							oriHeight = originalWidth == 0 ? 0 : originalHeight / originalWidth * oriWidth;
						} else {
							oriHeight = maxImageHeight;
							oriWidth = originalHeight == 0 ? 0 : originalWidth / originalHeight * oriHeight;
						}

						nfloat vHeight = viewSize.Height - toolsheight;

						frameView.Width = oriWidth;
						frameView.Height = oriHeight;
						top = toolsheight + (vHeight - frameView.Height) / 2;
						left = (viewSize.Width - frameView.Width) / 2;
						imgScreenshot.Frame = new CGRect(left, top, oriWidth, oriHeight).ToInt();
						// The stored zoom is reused by the content branch below and by the
						// full-screen path on later calls.
						_screenZoomScale = oriWidth / originalWidth;
					}
					else
					{

						//按内容完整显示
						maxImageHeight = viewSize.Height - toolsheight;
						maxImageWidth = viewSize.Width;
						setWindowFrame (new CGRect(0, 0, maxImageWidth, viewSize.Height), true, "showviewscreenshot");


						// Content mode keeps the current _screenZoomScale, so the image may be
						// larger than the area; it is centered, giving negative offsets when it
						// overflows.
						if (isImageVertical)
						{
							oriWidth = rtScreenshot.Width * _screenZoomScale;
							oriHeight = rtScreenshot.Height * _screenZoomScale;
						}
						else
						{
							oriWidth = rtScreenshot.Height * _screenZoomScale;
							oriHeight = rtScreenshot.Width * _screenZoomScale;
						}
						frameView = new CGRect(0, 0, oriWidth, oriHeight);
						var tmpp = new CGPoint((maxImageWidth - frameView.Width) / 2, (viewSize.Height - toolsheight - frameView.Height) / 2 + toolsheight);
						viewScreenshot.Frame = new CGRect(CGPoint.Empty, new CGSize(maxImageWidth, viewSize.Height)).ToInt();

						imgScreenshot.Frame = new CGRect(tmpp, frameView.Size).ToInt();

					}
					if (refreshTools)
						setViewTools (viewSize.Width, refreshTools);

					// Dragging is enabled only when the laid-out image is larger than the
					// available area.
					displayImageView.CanDragMove = (frameView.Width > maxImageWidth || frameView.Height > maxImageHeight);

					if (_colorTools != null)
						moveColorTools ();

				}
				else
				{
					// When the image is taller than the budget and the view is not inline, the
					// budget grows to the main window's height minus chrome, if that is larger.
					if (maxImageHeight < originalHeight)
					{
						if (!IsInline)
						{
							var app = AppDelegate.ShareDelegate;
							if (app.MC != null && app.MC.Window != null)
							{
								if (maxImageHeight < app.MC.Window.Frame.Height - titleHeight - toolsheight - offsetLeft)
								{
									maxImageHeight = app.MC.Window.Frame.Height - titleHeight - toolsheight - offsetLeft;
								}
							}
						}

						// ratewh and ratehw both start at 1, so the image is only ever scaled
						// down. Example: budget 700 against a height of 1400 gives 0.5; width 720
						// within 800 stays 1; the smaller value, 0.5, is used.
						if (maxImageHeight < originalHeight && originalHeight != 0)
						{
							ratewh = maxImageHeight / originalHeight;
						}

					}
					if (maxImageWidth < originalWidth)
					{
						ratehw = maxImageWidth / originalWidth;
					}
					// Full screen keeps the current zoom unless it is larger than the fitting rate
					// and checkScreenZoomScale returns false; windowed mode always takes the
					// fitting rate.
					if (_isFullScreen)
					{
						var rate = ratehw < ratewh ? ratehw : ratewh;
						if (_screenZoomScale > rate && !checkScreenZoomScale (rtScreenshot, _screenZoomScale))
						{
							_screenZoomScale = ratehw < ratewh ? ratehw : ratewh;
						}
					}
					else
					{
						_screenZoomScale = ratehw < ratewh ? ratehw : ratewh;
					}
					if (!isImageVertical)
					{
						//横屏
						oriWidth = rtScreenshot.Height * _screenZoomScale;
						// oriHeight here is the whole window height: the scaled image plus
						// toolbar, title and margin.
						oriHeight = rtScreenshot.Width * _screenZoomScale + toolsheight + titleHeight + offsetLeft;
					}
					else
					{
						//竖屏
						oriWidth = rtScreenshot.Width * _screenZoomScale;
						oriHeight = rtScreenshot.Height * _screenZoomScale + toolsheight + titleHeight + offsetLeft;
					}
					// Floored to whole points so the window and view frames do not carry
					// fractions.
					oriHeight = (nfloat)Math.Floor(oriHeight);
					oriWidth = (nfloat)Math.Floor(oriWidth);

					frameView.Width = oriWidth;
					frameView.Height = oriHeight;

					// In full screen the frame becomes the main screen's frame and the image
					// column is centered horizontally.
					if (_isFullScreen)
					{
						var screen = NSScreen.MainScreen;
						if (screen != null) {
							frameView = screen.Frame;
						}
						//水平
						left = (frameView.Width - oriWidth) / 2.0f;
					}

					// 窗口高度=图像高度+导航高度+工具栏高度
					setWindowFrame (frameView, false, fromModule);

					// viewScreenshot spans the screen height in full screen, otherwise the window
					// height minus the title.
					nfloat imgHeight = _isFullScreen ? frameView.Height : oriHeight - titleHeight;
					// Inline views are centered vertically inside frameView.
					nfloat topTitle = IsInline ? ((frameView.Height - imgHeight) / 2.0f) : 0.0f;
					viewScreenshot.Frame = new CGRect(new CGPoint(left, topTitle), new CGSize(oriWidth, imgHeight)).ToInt();
					// Height of the image alone. Example: zoom 0.5 on a height of 1920 with
					// toolbar 40 and title 30 gives oriHeight 1030 and imgViewHeight 960.
					nfloat imgViewHeight = oriHeight - titleHeight - toolsheight;
					nfloat imgViewTop = offsetLeft;

					// Full screen centers the image in the space left by the toolbar, truncated to
					// whole points and never above offsetLeft.
					if (_isFullScreen)
					{
						imgViewTop = (imgHeight - toolsheight - imgViewHeight) / 2.0f;
						imgViewTop = (nfloat)(int)(imgViewTop);
					}

					if (imgViewTop < offsetLeft)
					{
						imgViewTop = offsetLeft;
					}

					// The image sits below the toolbar, which occupies the top toolsheight points
					// of viewScreenshot.
					imgScreenshot.Frame = new CGRect(new CGPoint(0.0f, toolsheight + imgViewTop), new CGSize(oriWidth, imgViewHeight));

					if (refreshTools)
						setViewTools (oriWidth, refreshTools);

				}
				// The controller becomes responder after layout, on both layout paths.
				BecomeResponder ();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "showviewScreenshot.2");
			}
			finally
			{
				//存储当前节点，供外部使用
				CurrentView = viewScreenshot;
			}
		}

		/// <summary>
		/// Enables or disables btnQuality, re-queuing itself on the main thread when called from
		/// elsewhere.
		/// </summary>
		void setbtnQualityState (bool state)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread (() => setbtnQualityState (state));
				return;
			}

			btnQuality.Enabled = state;
		}

		/// <summary>
		/// Returns the toolbar buttons in display order for the current mode. setViewTools shows
		/// them from the front and moves the tail into the overflow view, so the order decides
		/// which buttons stay visible.
		/// </summary>
		List<NSButton> getToolsButtons()
		{
			List<NSButton> result = new List<NSButton>();

			if (isCameraMode)
			{

				// The stream and older-version camera lists are the same; only the last list adds
				// btnQuality in second place.
				if (Device.AirMirror.UseStream)
				{
					result = new List<NSButton>()
						{
							btnTurnLeft,
							btnSwitchCamera,
							btnCameraFlash,
							btnPause,
							btnRefresh,
							btnFullScreen,
							btnOpenAudio,
							btnRecord,
							btnScreenshot,
						};
				}
				else if (Device.IsLessVer1012())
				{
					result = new List<NSButton>()
						{
							btnTurnLeft,
							btnSwitchCamera,
							btnCameraFlash,
							btnPause,
							btnRefresh,
							btnFullScreen,
							btnOpenAudio,
							btnRecord,
							btnScreenshot,
						};
				}
				else
				{
					result = new List<NSButton>()
						{
							btnTurnLeft,
							btnQuality,
							btnSwitchCamera,
							btnCameraFlash,
							btnPause,
							btnRefresh,
							btnFullScreen,
							btnOpenAudio,
							btnRecord,
							btnScreenshot,
						};
				}

			}
			else if (isRealVdsMode)
			{
				//真实桌面
				if (Device.IsRemoteSupport)
				{
					// Remote support shows the annotation tools while SOS editing, AR controls for
					// an AR camera, and otherwise the hand, edit and zoom set.
					if (_isSOSEdit)
					{
						result = new List<NSButton>()
						{
							btnSOSSquare,
							btnSOSCircular,
							btnSOSArrow,
							btnSOSPen,
							btnSOSText,
							btnSOSRedo,
							btnSOSCancel,
							btnSOSOk
						};
					}
					else if (Device.AirMirror.IsARCamera)
					{
						result = new List<NSButton>()
						{
							btnExitAR,
							btnARRedo,
							btnARClear,
							btnARMute,
							btnSOSEdit,
							btnTurnLeft,
							btnFitScreen,
							btnZoomOut,
							btnZoomIn,
						};
					}
					else
					{
						result = new List<NSButton>()
						{
							btnSOSHand,
							btnSOSEdit,
							btnRecord,
							btnTurnLeft,
							btnStartAR,
							btnFitScreen,
							btnZoomOut,
							btnZoomIn
						};
					}
				}
				else
				{
					// For the real desktop, the older-version list uses btnResolution where the
					// newer one uses btnQuality; the stream list has neither.
					if (Device.AirMirror.UseStream)
					{
						result = new List<NSButton>()
						{
							btnTurnLeft,
							btnPause,
							btnRefresh,
							btnRecord,
							btnFullScreen,
							btnOpenAudio,
							btnFileManager,
							btnScreenshot
						};
					}
					else if(Device.IsLessVer1012())
					{
						result = new List<NSButton>()
						{
							btnTurnLeft,
							btnResolution,
							btnPause,
							btnRefresh,
							btnRecord,
							btnFullScreen,
							btnOpenAudio,
							btnFileManager,
							btnScreenshot
						};
					}else {
						result = new List<NSButton>()
						{
							btnTurnLeft,
							btnQuality,
							btnPause,
							btnRefresh,
							btnRecord,
							btnFullScreen,
							btnOpenAudio,
							btnFileManager,
							btnScreenshot
						};
					}
				}

			}
			else
			{
				//通用遥控器模式
				if (Device.AirMirror.UseStream)
				{
					// The generic remote lists differ only in their last entry: none with a
					// stream, btnQuality for versions at or above NewVersionNumber, and
					// btnResolution otherwise.
					result = new List<NSButton>()
					{
						btnTurnLeft,
						btnIme,
						btnBack,
						btnHome,
						btnSwitch,
						btnFullScreen,
						btnClipBoard,
						btnLockScreen,
						btnOpenAudio,
						btnRecord,
						btnScrollScreenDown,
						btnVolumnLarge,
						btnRestartDevice,
						btnFileManager,
						btnVolumn,
						btnScrollScreenUp,
						btnScreenshot,
						btnOpenVoip
					};

				}
				else if (Device.AirMirror.Version >= Device.AirMirror.NewVersionNumber)
				{
					result = new List<NSButton>()
					{
						btnTurnLeft,
						btnIme,
						btnBack,
						btnHome,
						btnSwitch,
						btnFullScreen,
						btnClipBoard,
						btnLockScreen,
						btnOpenAudio,
						btnRecord,
						btnScrollScreenDown,
						btnVolumnLarge,
						btnRestartDevice,
						btnFileManager,
						btnVolumn,
						btnScrollScreenUp,
						btnScreenshot,
						btnOpenVoip,
						btnQuality
					};

				}
				else
				{
					result = new List<NSButton>()
					{
						btnTurnLeft,
						btnIme,
						btnBack,
						btnHome,
						btnSwitch,
						btnFullScreen,
						btnClipBoard,
						btnLockScreen,
						btnOpenAudio,
						btnRecord,
						btnScrollScreenDown,
						btnVolumnLarge,
						btnRestartDevice,
						btnFileManager,
						btnVolumn,
						btnScrollScreenUp,
						btnScreenshot,
						btnOpenVoip,
						btnResolution
					};
				}

			}

			// The AR buttons' enabled state is set on every call, even when they are not in the
			// returned list.
			btnARRedo.Enabled = Device.IsSupportAR == true;
			btnARClear.Enabled = Device.IsSupportAR == true;

			// Full screen puts btnExitFull first and then adjusts the order.
			if (_isFullScreen)
			{
				result.Insert(0, btnExitFull);
				if (isVncMode)
				{
					// cb is the index of btnClipBoard; if it is absent, cb is -1 and the inserts
					// below go to the front.
					int cb = result.FindIndex(aa => { return aa.Equals(btnClipBoard); });
					if (Device.AirMirror.UseStream)
					{
						result.RemoveAll(aa => aa.Equals(btnOpenVoip));
						result.Insert(cb + 1, btnOpenVoip);
						result.RemoveAll(aa => aa.Equals(btnLockScreen));
						result.Add(btnLockScreen);
					}
					else
					{
						//根据新旧版本判定
						result.RemoveAll(aa => aa.Equals(btnResolution));
						result.RemoveAll(aa => aa.Equals(btnQuality));

						// Quality or resolution is placed right after the clipboard button and
						// voip right after that, giving clipboard, quality/resolution, voip, with
						// lock screen moved to the end.
						if (Device.AirMirror.Version >= Device.AirMirror.NewVersionNumber)
						{
							result.Insert(cb + 1, btnQuality);
							cb = result.FindIndex(aa => { return aa.Equals(btnQuality); });
						}
						else
						{

							result.Insert(cb + 1, btnResolution);
							cb = result.FindIndex(aa => { return aa.Equals(btnResolution); });
						}

						result.RemoveAll(aa => aa.Equals(btnOpenVoip));

						result.Insert(cb + 1, btnOpenVoip);
						result.RemoveAll(aa => aa.Equals(btnLockScreen));
						result.Add(btnLockScreen);
					}
					// In VNC mode, zoom in and zoom out follow the restart button in that order,
					// when it is present.
					var inDex = result.FindIndex(a => a.Equals(btnRestartDevice)); //重启
					if (inDex != -1)
					{
						result.Insert(inDex + 1, btnZoomIn);
						result.Insert(inDex + 2, btnZoomOut);
					}
				}
				else
				{
					// Both inserts use index+1, so btnZoomOut ends up before btnZoomIn. For
					// example, with the screenshot button at 9, ZoomIn goes to 10, then ZoomOut
					// takes 10 and ZoomIn shifts to 11.
					var index = result.FindIndex(a => a.Equals(btnScreenshot));
					if (index != -1)
					{
						result.Insert(index + 1, btnZoomIn);
						result.Insert(index + 1, btnZoomOut);
					}
				}

			}

			return result;
		}

		/// <summary>
		/// Rebuilds the toolbar at the given width. Visible buttons sit in equal slots; the rest go
		/// into viewToolsMore, laid out in one or two columns.
		/// </summary>
		void setViewTools (nfloat viewWidth, bool isrefreshTools = false)
		{
			// In full screen the toolbar is always 540 wide, whatever width is passed in.
			if (_isFullScreen)
			{
				viewWidth = 540;
				if (viewWidth > View.Frame.Width)
					viewWidth = 540;

			}

			nfloat toolsheight = toolbarHeight;
			// Top offset is 2 in full screen, 1 when Common.IsLessOS10x09 is true, and 0
			// otherwise.
			nfloat offsetTop = _isFullScreen ? 2 : Common.IsLessOS10x09() ? 1 : 0;
			// In full screen the toolbar is centered in the controller's view; otherwise it sits
			// at the left of viewScreenshot.
			NSView cnt = _isFullScreen ? this.View : viewScreenshot;
			CGRect rtview = new CGRect(_isFullScreen ? new CGPoint((cnt.Frame.Width - viewWidth) / 2.0f, offsetTop) : new CGPoint(0, offsetTop), new CGSize(viewWidth, toolsheight)).ToInt();

			// An unchanged frame skips the rebuild unless a refresh is forced.
			if (viewTools.Frame.Equals (rtview) && !isrefreshTools)
			{
				return;
			}

			viewTools.ClearSubView ();
			cnt.AddSubview (viewTools);
			viewTools.Frame = rtview;

			// The operate tip stays just under the toolbar only when both share a parent;
			// otherwise it is removed.
			if (viewOperateTip.Superview != null)
			{
				if (!viewTools.Superview.Equals (viewOperateTip.Superview))
				{
					viewOperateTip.RemoveFromSuperview ();
				}
				else {
					viewOperateTip.Frame = new CGRect (new CGPoint (rtview.X, rtview.Height + rtview.Y), new CGSize (rtview.Width, viewOperateTip.Frame.Height));
				}
			}

			int pW = (int)(viewWidth / 40);
			bool useMore = false;
			nfloat pX = viewWidth / pW;
			nfloat top = (nfloat)((int)((pX - btnScreenshot.Frame.Width) / 2) + 0);
			nfloat yTop = (nfloat)(int)((toolsheight - btnScreenshot.Frame.Height) / 2);
			var buttons = getToolsButtons();

			// Visible slot count by mode. When there are more buttons than slots, btnMore takes
			// the last slot. Example: 19 buttons and 8 slots put btnMore at index 7, leaving 12 in
			// overflow.
			int showCount = Device.IsRemoteSupport ? (_isSOSEdit ? 9 : 7) : (_isFullScreen ? 10 : (isRealVdsMode ? 7 : 8));
			useMore = buttons.Count > showCount;

			if (useMore)
			{
				buttons.Insert(showCount - 1, btnMore);
			}

			if (showCount > buttons.Count)
			{
				showCount = buttons.Count;
			}

			// Slots are equal whole-point widths, and the row is centered. Example: width 540 with
			// 10 slots gives pX 54; with a 24-wide first button, the first x is 15, then 69, 123,
			// and so on.
			pX = (nfloat)(int)(viewWidth / showCount);
			top = (nfloat)(int)((viewWidth - pX * showCount) / 2 + (pX - buttons[0].Frame.Width) / 2);
			nfloat lineWidth = lineTools.Frame.Width;

			// With the SOS tools, the row shifts by half the separator width to make room for
			// lineTools.
			if (buttons.Any (aa => aa.Equals (btnSOSText)))
				top += lineWidth / 2;

			for (int i = 0; i < showCount; i++)
			{

				NSButton btn = buttons[i];
				viewTools.AddSubViewEx (btn);
				btn.Hidden = false;
				btn.Frame = new CGRect (new CGPoint (top, yTop), new CGSize (24, 24));

				btn.NeedsDisplay = true;
				// The separator is drawn at the end of the slot after the text tool or the exit-AR
				// button.
				if (btn.Equals (btnSOSText))
				{
					viewTools.AddSubViewEx (lineTools);
					lineTools.SetFrameOrigin (new CGPoint ((i + 1) * pX + lineWidth / 2, (toolsheight - lineTools.Frame.Height) / 2).ToInt ());
				}
				else if (btn.Equals (btnExitAR))
				{
					viewTools.AddSubViewEx (lineTools);
					lineTools.SetFrameOrigin (new CGPoint ((i + 1) * pX + lineWidth / 2, (toolsheight - lineTools.Frame.Height) / 2).ToInt ());
				}

				NSButton morebtn = null;

				// Screenshot and record get an 8x8 secondary button at their right edge, centered
				// vertically.
				if (btn.Equals (btnScreenshot)) morebtn = btnScreenshotMore;
				else if (btn.Equals (btnRecord))
					morebtn = btnRecordMore;

				if (morebtn != null)
				{
					viewTools.AddSubViewEx (morebtn);
					morebtn.Frame = new CGRect (
						new CGPoint (btn.Frame.Right - 1,
							btn.Frame.Y + (btn.Frame.Height - morebtn.Frame.Height) / 2),
						new CGSize (8, 8)).ToInt ();
				}
				top += pX;
			}
			nfloat btnWidth = 24;

			if (useMore)
			{
				viewToolsMore.ClearSubView ();
				//动态行计算
				var way = buttons.Count - showCount;

				var wr = way >= 10 ? 2 : 1;
				//双列
				var height = way >= 10 ? way - (way / 2) : way;
				viewWidth = 48 * wr;
				yTop = 18;
				viewToolsMore.SetFrameSize (new CGSize (viewWidth, (height + 1) * yTop + height * btnWidth));

				// The existing popover is disposed so it is rebuilt around the new content.
				if (_popoverMore != null)
				{
					_popoverMore.DisposeEx ();
					_popoverMore = null;
				}

				int index = 1;
				int p_index = 1;
				for (int i = showCount; i < buttons.Count; i++)
				{

					// The first column fills top-down, 42 points per row. After that p_index
					// becomes 2 and the second column starts at the last row, moving upward
					// because yTop is decreased. Column x is 12 for a single column, or 14 and 58
					// for two.
					if (index > height && p_index < wr)
					{
						p_index++;
					}
					top = (nfloat)(p_index * (wr > 1 ? 14 : 12) + (p_index - 1) * 30);

					NSButton btn = buttons[i];
					viewToolsMore.AddSubViewEx (btn);
					btn.Frame = new CGRect (
						new CGPoint (top, yTop),
						new CGSize (btnWidth, btnWidth)
						);

					NSButton morebtn = null;

					if (btn.Equals (btnScreenshot)) morebtn = btnScreenshotMore;
					else if (btn.Equals (btnRecord))
						morebtn = btnRecordMore;

					if (morebtn != null)
					{
						viewToolsMore.AddSubViewEx (morebtn);
						morebtn.Frame = new CGRect (
							new CGPoint (btn.Frame.Right - 1,
								btn.Frame.Y + (btn.Frame.Height - morebtn.Frame.Height) / 2),
							new CGSize (8, 8)).ToInt ();
					}
					if (p_index == 1)
					{
						if (index < height)
						{
							yTop += (nfloat)btn.Frame.Height + 18;
						}
					}
					else
					{
						yTop -= (nfloat)btn.Frame.Height + 18;
					}
					index++;

				}
			}


			//显示录制状态

			if ((_videoRecoder != null && btnRecord.Superview != null))
			{
				if (btnRecord.Superview.Equals (viewToolsMore))
					btnMore.ToObject<tbAnimatedButton> ().StartAnimate (1d);
				else
					btnMore.ToObject<tbAnimatedButton> ().SetImageWithFile (ResourcesHelper.GetImageFile ("vnc_ic_more1.png", true), false, 0.1);
			}

			// Each special button in the rebuilt toolbar runs CheckMouseIsRect after being
			// repositioned.
			foreach (NSView v in viewTools.Subviews)
			{
				if (v.IsEqualOrSubclassOf<tbSpecialButton> ())
					(v as tbSpecialButton).CheckMouseIsRect ();
			}
		}

		/// <summary>
		/// 设置全局尺寸
		/// </summary>
		/// <param name="rect">目标区域，区域为空时不处理</param>
		/// <param name="resize">True则缩放窗口，False则设置窗口</param>
		/// <param name="fromModule"></param>
		/// <param name="fromResize"></param>
		void setWindowFrame (CGRect rect, bool resize = false, string fromModule = "", bool fromResize = false)
		{

			// An empty rect or a missing View does nothing; sizes under 150 are ignored unless
			// fromResize is set.
			if (View == null || rect.IsEmpty)
			{
				return;
			}

			if (!fromResize)
			{
				if (rect.Width < 150 || rect.Height < 150)
				{
					return;
				}
			}

			Log.Debug("setWindowFrame->{0},rect={1}", fromModule, rect);
			try
			{
				rect = rect.ToInt();
				// _doResizeWindowFrame is true while the frames are applied and is cleared after
				// ResizeView fires.
				_doResizeWindowFrame = true;

				// Inline mode only sets View.Frame inside the superview: centered when not
				// resizing and the superview is larger, otherwise at the origin.
				if (IsInline)
				{
					if (View.Superview != null)
					{
						CGRect frame = CGRect.Empty;
						nfloat viewWidth = View.Superview.Frame.Width;
						nfloat viewHeight = View.Superview.Frame.Height;
						nfloat rectWidth = rect.Size.Width;
						nfloat rectHeight = rect.Size.Height;

						nfloat posX = 0f;
						nfloat posY = 0f;
						//在列表中，照常居中显示
						if (resize == false && viewWidth > rectWidth)
						{
							posX = (viewWidth - rectWidth) / 2.0f;
						}

						if (resize == false && viewHeight > rectHeight)
						{

							posY = (viewHeight - rectHeight) / 2.0f;
						}

						frame = new CGRect(new CGPoint(posX, posY), new CGSize(rectWidth, rectHeight)).ToInt();
						Console.WriteLine("setWindowFrame.frame.1->{0},View.Superview.Frame={2},fromModule={1}", frame, fromModule, View.Superview.Frame);
						View.Frame = frame.ToInt();
					}

				}
				else
				{
					if (View.Window != null)
					{
						if (!_isFullScreen && View.Window != null)
						{
							var screen = View.Window.Screen;
							if (screen != null)
							{
								var frame = screen.VisibleFrame;

								// A rect at the origin keeps the window's current position, or is
								// centered in the screen's visible frame if the window is also at
								// the origin.
								if (rect.Location == CGPoint.Empty)
								{
									if (!IsInline && View.Window != null)
									{
										if (View.Window.Frame.Location != CGPoint.Empty)
										{
											rect.Location = View.Window.Frame.Location;
										}
										else
										{
											rect.Location = new CGPoint ((frame.Width - rect.Width) / 2.0f, (frame.Height - rect.Height) / 2.0f).ToInt ();
										}
									}
									else
									{
										rect.Location = new CGPoint ((frame.Width - rect.Width) / 2.0f, (frame.Height - rect.Height) / 2.0f).ToInt ();
									}
								}

								//判断坐标是否超出，导致窗口不可见
								if (rect.Right > frame.Right)
								{
									rect.X = frame.Right - rect.Width;
								}
								else if (rect.Left < frame.Left)
								{
									rect.X = frame.Left;
								}

							}
						}

						// Setting MinSize and MaxSize to the same size stops the user from
						// resizing the window.
						View.Window.SetFrame(rect, false, false);
						View.Window.MinSize = rect.Size;
						View.Window.MaxSize = rect.Size;
						// Outside full screen the content view's height excludes _titleHeight.
						View.Frame = new CGRect(CGPoint.Empty, new CGSize(rect.Width, rect.Height - (_isFullScreen ? 0 : _titleHeight)));
					}

				}

				//如果是缩放窗口，则额外通知重置视频的尺寸
				if (resize)
				{
					// Resize callers also notify ResizeView listeners so the video size can
					// follow.
					ResizeView?.Invoke (this, new EventArgs ());
				}
				_doResizeWindowFrame = false;

			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirrorViewController.setWindowFrame");
				return;
			}
		}
	}
}
