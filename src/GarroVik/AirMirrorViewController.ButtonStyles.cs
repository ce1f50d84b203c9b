/*
 * Styles the mirroring view controller's controls and keeps their layout current. It sets hover,
 * exit, disabled and selected images, tooltips from localized keys, theme colors, and keyboard
 * hooks on the AR text view. initControls is the entry point: it styles container views and calls
 * each per-button setter in sequence, while initControlsImage and initControlsTitles fill in
 * static images and localized text. Several methods re-post themselves to the main thread when
 * called from another thread, so from a worker thread their effect arrives later, not on return.
 * view_Resize re-lays out the screen or screenshot view, counting active work in isProgressing.
 */
using System;
using System.Drawing;
using System.Timers;
using System.Text;
using AppKit;
using Foundation;
using CoreAnimation;
using CoreGraphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public partial class AirMirrorViewController : NSViewController
	{
		#region 设置按钮样式
		void setbtnRefresh()
		{
			// Turns off the press and hover background highlights so the state is shown only by
			// swapping the images assigned below.
			var button = btnRefresh.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.MouseHoverImage = ResourcesHelper.GetImage ("camera_refresh_sel_business.png");
			button.MouseExitImage = ResourcesHelper.GetImage ("camera_refresh_nor.png");
			button.DisabledImage = NSImageExtension.LocalImage ("camera_refresh_dis.png");
			button.ToolTip = "Main_Refresh_Button".LocalString();
			// Refresh is enabled only while the mirroring is paused. NeedsDisplay makes the button
			// redraw with the image for its new enabled state.
			btnRefresh.Enabled = Device.AirMirror.IsPause;
			btnRefresh.NeedsDisplay = true;
		}
		/// <summary>
		/// Resize handler. It does nothing while _doResizeWindowFrame is set, so a resize triggered
		/// by the controller's own frame change does not start a second layout pass.
		/// </summary>
		void view_Resize (object sender, EventArgs e)
		{
			if (_doResizeWindowFrame) {
				return;
			}

			try {
				// Marks that layout work is in progress. The matching decrement is in finally, so
				// the counter returns to its previous value even when layout throws.
				isProgressing++;
				if(_guidTip != null)
				{
					// The guide tip is resized only when one exists.
					_guidTip?.Resize ();
				}
				resizelblOperateTip ();

				// In screenshot mode the view is laid out from the stored display rect. When
				// _rtDisplay is empty it falls back to the device's current display resolution.
				if (_isScreenshotView) {
					showviewScreenshot (_rtDisplay.IsEmpty 
						? Device.AirMirror.DisplayResolution : _rtDisplay, true);
				} else {
					resizeAllViews (true);
				}
			} catch (Exception ex) {
				// Errors are logged as warnings and swallowed, so an exception in layout never
				// escapes the resize event.
				Log.Warning (ex.ToString (),"AirMirrorViewController.Resize");
		
			}
			finally {
				isProgressing--;
			}

		}

		/// <summary>
		/// autoSync defaults to 1, which selects the "auto" image set. Any other value stops the
		/// button's animation and uses the plain clipboard images. Both branches use the same gray
		/// disabled image.
		/// </summary>
		void setbtnClipBoard(int autoSync = 1)
		{
			var button = btnClipBoard.ToObject<tbSpecialButton> ();

			if (autoSync == 1) {
				button.MouseHoverImage = ResourcesHelper.GetImage ("airmirror_clipboard_blue_auto.png");
				button.MouseExitImage = ResourcesHelper.GetImage ("airmirror_clipboard_auto.png");
				button.DisabledImage = NSImageExtension.LocalImage ("airmirror_clipboard_gray.png");
			} else {
				button.StopAnimates ();
				button.MouseHoverImage = ResourcesHelper.GetImage ("airmirror_clipboard_blue.png");
				button.MouseExitImage = ResourcesHelper.GetImage ("airmirror_clipboard.png");
				button.DisabledImage = NSImageExtension.LocalImage ("airmirror_clipboard_gray.png");
			}
			button.NeedsDisplay = true;
		}

		void setchkAutosyncPasteboard()
		{
			// The checkbox state mirrors the saved setting: only a value of 1 gives On, and any
			// other value gives Off.
			chkAutosyncPasteboard.State = AirConfig.ShareInstance.AutoSyncPasteboard == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
			var button = chkAutosyncPasteboard.ToObject<tbFlatButton> ();
			button.WordWrap = true;
			button.Image=NSImageExtension.LocalImage ("biz_ic_default.png");
			button.AlternateImage = NSImageExtension.LocalImage ("biz_ic_selected.png");
			button.ImageInterval = 2;
			chkAutosyncPasteboard.Cell.BackgroundColor = ThemeColor.PopoverBackgroundColor;
		}

		void settxtContent()
		{
			
			// Wires the AR input text view: flag changes, key equivalents and key-down events go
			// to the txtContent_* handlers.
			var txtView = txtContent.ToObject<tbTextView>();
			txtView.FlagsChangedEventHandler += txtContent_FlagsChanged;;
			txtView.KeyEquivalentEvent += txtContent_KeyEquivalent;
			txtView.KeyDownEvent += txtContent_KeyDown;
			// Turns off drawing of the text view's insertion point.
			txtView.AllowsDrawInsertionPoint = false;

			// Text changes reach txtContent_TextChange through this delegate, which replaces any
			// delegate set before.
			var txtDelegate = new TBTextViewDelegate (txtContent_TextChange) { AllowsNotReturn=true};
			txtContent.Delegate = txtDelegate;

		}
		#endregion
		void initControls()
		{
			// The display mode starts as Suitable before any button is styled.
			_displayImageType = AirMirrorDisplayImageTypeEnum.Suitable;
			//主窗口
			var color = viewColor.ToObject<BackgroundView> ();
			// Gives the main background view slightly rounded corners with a white fill.
			color.xRadius = 2;
			color.yRadius = 2;
			color.BackgroundColor = ThemeColor.White;

			//底部工具栏按钮
			setbtnBack();
			setchkAutosyncPasteboard ();
		
			settxtContent();
			var btnExitFull = btnExitFullScreen.ToObject<tbFlatButton> ();
			btnExitFull.SetStyle (null, ThemeColor.White, true,false,true);
			var btnNotRootApk = btnNotRootGuid.ToObject<tbFlatButton> ();
			btnNotRootApk.SetStyle (null, ThemeColor.LinkUrlColor, true, false, true);

			setbtnIme (false);
			setbtnScreenshot ();
			setbtnSwitch ();
			setbtnSwitchCamera ();
			setbtnExitFull ();
			setbtnRestartDevice ();
			setbtnRefresh ();
			setbtnVolumn ();
			setbtnFileManager ();
			setbtnZoomIn ();
			setbtnScale ();
			setbtnHome ();
			setbtnCameraFlash ();
			setbtnPause ();
			setbtnOpenAudioState (false);
			setbtnOpenVoipState (false);
			setbtnARRefPoint ();
			setbtnFitScreen ();
			setbtnZoomOut ();
			setbtnClipBoard ();
			setbtnSOSHand ();
			setbtnARRedo ();
			// The AR mute button starts with the sound images and IsSelected set to true.
			setbtnARMute (true);
			setbtnARClear ();
			setbtnStartAR ();
			btnSendClipToPhone.Image= NSImageExtension.LocalImage("airmirror_clipboard_send.png");
			btnSendClipToPhone.Enabled = false;
			btnGetClipFromPhone.Image = NSImageExtension.LocalImage ("airmirror_clipboard_recv.png");
			btnRecord.Image = ResourcesHelper.GetImage("vnc_ic_video.png");
			// The recording tooltip is the first '|'-separated part of the localized string. For a
			// value "A|B" the tooltip is "A".
			btnRecord.ToolTip = "Common_AirMirror_Recording_Tip".LocalString().GetValueFromArray('|' , 0);
			setbtnResolution ();
			setbtnQuality ();
			setbtnVolumn ();
			setbtnVolumnLarge ();
			setbtnLockScreen ();
			setbtnScrollScreenUp ();
			setbtnScrollScreenDown ();
			setbtnFullScreen ();
			setbtnTurnLeft ();
			setbtnTouchRotate ();
			setbtnSOSEdit ();
			setbtnSOSCancel ();
			setbtnExitAR ();
			setbtnSOSOk ();
			setbtnSOSSquare ();
			setbtnSOSArrow ();
			setbtnSOSCircular ();
			setbtnSOSPen ();
			setbtnSOSText ();
			setbtnSOSRedo ();
			btnRecordMore.Image = NSImageExtension.LocalImage ("btn_pen_close_nor.png");
			btnScreenshotMore.Image = NSImageExtension.LocalImage ("btn_pen_close_nor.png");
			lblOperateTip.TextColor = NSColor.FromDeviceWhite (0.8f, 1f);
			viewTools.ToObject<WhiteView>().BackgroundColor = ThemeColor.PopoverBackgroundColor;
			viewExitFullScreenTip.ToObject<WhiteView> ().BackgroundColor = ThemeColor.Black;
			viewOperateTip.ToObject<WhiteView>().BackgroundColor = ThemeColor.TipBackgroundColor;
			// A 60,60,60 gray at 0.7 alpha darkens the first-show AR camera view.
			viewFirstShowARCamera.ToObject<WhiteView>().BackgroundColor = ImageHelper.NSColorFromRgb (60, 60, 60 , 0.7f);
			lblOr.TextColor = ThemeColor.LightGray;
			var bgTitle = viewTitle.ToObject<tbLoginView>();
			// The title view takes the controller's title height, truncated to an int.
			bgTitle.TitleHeight = (int)_titleHeight;
			// The flags enable zoom, close and minimize window buttons together. Only the top
			// corners are rounded, with radius 8.
			bgTitle.StandWindowButtons = StandWindowButtonEnum.Zoom | StandWindowButtonEnum.Close | StandWindowButtonEnum.MiniMize;
			bgTitle.CornerRadius = 8;
			bgTitle.DrawCorner = DrawLineBorder_Enum.Top;
			bgTitle.BackgroundColor = ThemeColor.TitleBackgroundColor;

			// WantsLayer must be set before Layer is used, because in AppKit a view has no backing
			// layer until it is layer-backed.
			viewExitFullScreenTip.WantsLayer = true;
			viewExitFullScreenTip.Layer.CornerRadius = 4;
			viewExitFullScreenTip.Layer.Opacity = 0.7f;

			var showTitleView = viewShowTitle.ToObject<WhiteView> ();
			showTitleView.TextFont = ThemeFont.SystemFontOfSize (13);
			showTitleView.BackgroundColor = ThemeColor.TitleBackgroundColor;

			var fullScreenRecordsTipView = viewFullScreenRecordsTip.ToObject<WhiteView> ();
			fullScreenRecordsTipView.TextFont = ThemeFont.SystemFontOfSize (13);
			fullScreenRecordsTipView.BackgroundColor = ThemeColor.ScreenBackgroundColor.ToAlpha(0.7f);
			fullScreenRecordsTipView.TextColor = ThemeColor.White;

			// ar 的 输入框 
			txtContent.AlphaValue = 0;
			// The AR text view and its scroll view both start fully transparent, so they keep
			// their place in the layout without being seen.
			scrvContent.AlphaValue = 0;


			changeShiftInLocation ();
			btnTextFontSize.SetTextColor (ThemeColor.BlackTextColor);

			lblLineTip.TextColor = ThemeColor.TabItemTextColor;
			// The "got it" button starts hidden. Its title is set later in initControlsTitles.
			btnIKnow.Hidden = true;
		}
		/// <summary>
		/// SOS取消按钮
		/// </summary>
		void setbtnSOSCancel()
		{
			// Cancel uses the same pattern as the other SOS tools: no background highlight on
			// press or hover, and only hover and exit images. Unlike the drawing tools it has no
			// selected image.
			var button = btnSOSCancel.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.MouseHoverImage = ResourcesHelper.GetImage ("ic_sos_cancel_sel.png");
			button.MouseExitImage = ResourcesHelper.GetImage ("ic_sos_cancel_nor.png");
			button.ToolTip = "SOS_Window_Screenshot_Cancel_Button".LocalBString ();
		}
		/// <summary>
		/// SOS回退一步
		/// </summary>
		void setbtnSOSRedo()
		{
			var button = btnSOSRedo.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.MouseHoverImage = ResourcesHelper.GetImage ("btn_return_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage ("btn_return_nor.png");
			button.ToolTip = "SOS_Window_Redo_Tip".LocalBString ();
		}
		/// <summary>
		/// SOS文字按钮
		/// </summary>
		void setbtnSOSText()
		{
			var button = btnSOSText.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.MouseHoverImage = ResourcesHelper.GetImage ("btn_word_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage ("btn_word_nor.png");
			// Drawing tools also get a SelectedImage for when the tool is the active one.
			button.SelectedImage = ResourcesHelper.GetImage ("btn_word_pressed.png");
			button.ToolTip = "SOS_Window_Text_Tip".LocalBString ();
		}
		/// <summary>
		/// SOS画笔按钮
		/// </summary>
		void setbtnSOSPen ()
		{
			var button = btnSOSPen.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.MouseHoverImage = ResourcesHelper.GetImage ("btn_pen_color_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage ("btn_pen_color_nor.png");
			// The pen reuses its hover image as its selected image.
			button.SelectedImage = ResourcesHelper.GetImage ("btn_pen_color_hover.png");
			button.ToolTip = "SOS_Window_Pen_Tip".LocalBString ();
		}
		/// <summary>
		/// SOS圆形按钮
		/// </summary>
		void setbtnSOSCircular()
		{
			var button = btnSOSCircular.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.MouseHoverImage = ResourcesHelper.GetImage ("btn_circular_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage ("btn_circular_nor.png");
			button.SelectedImage = ResourcesHelper.GetImage ("btn_circular_pressed.png");
			button.ToolTip = "SOS_Window_Circular_Tip".LocalBString ();
		}
		/// <summary>
		/// SOS箭头按钮
		/// </summary>
		void setbtnSOSArrow()
		{
			var button = btnSOSArrow.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.MouseHoverImage = ResourcesHelper.GetImage ("btn_arrow_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage ("btn_arrow_nor.png");
			button.SelectedImage = ResourcesHelper.GetImage ("btn_arrow_pressed.png");
			button.ToolTip = "SOS_Window_Arrow_Tip".LocalBString ();
		}
		/// <summary>
		/// SOS矩形按钮
		/// </summary>
		void setbtnSOSSquare()
		{
			var button = btnSOSSquare.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.MouseHoverImage = ResourcesHelper.GetImage ("btn_square_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage ("btn_square_nor.png");
			button.SelectedImage = ResourcesHelper.GetImage ("btn_square_pressed.png");
			button.ToolTip = "SOS_Window_Square_Tip".LocalBString ();
		}
		/// <summary>
		/// 设置SOS 确认按钮
		/// </summary>
		void setbtnSOSOk()
		{
			var button = btnSOSOk.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.MouseHoverImage = ResourcesHelper.GetImage ("ic_sos_done_sel.png");
			button.MouseExitImage = ResourcesHelper.GetImage ("ic_sos_done_nor.png");
			button.ToolTip = "SOS_Window_Screenshot_OK_Button".LocalBString ();
		}
		/// <summary>
		/// 退出AR按钮
		/// </summary>
		void setbtnExitAR()
		{
			var button = btnExitAR.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.MouseHoverImage = ResourcesHelper.GetImage ("btn_quit_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage ("btn_quit_nor.png");
			// Exit AR adds a mouse-down image alongside the hover and exit images.
			button.MouseDownImage = NSImageExtension.LocalImage ("btn_quit_pre.png");
			button.ToolTip = "common_exit".LocalString();
			button.NeedsDisplay = true;
		}
		private void setbtnQuality()
		{
			var button = btnQuality.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.ToolTip = "AirMirror_ChangeQuality_Title".LocalString ();
			// Both quality buttons start with the SD images. setbtnQualityStyle is called again to
			// show a different level.
			setbtnQualityStyle (btnQuality, AirMirrorQualityEnum.SD);
		}

		void setbtnResolution ()
		{
			var button = btnResolution.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.ToolTip = "AirMirror_ChangeQuality_Title".LocalString ();
			// Resolution shares the quality button's tooltip key and starts with the same SD
			// images.
			setbtnQualityStyle (btnResolution, AirMirrorQualityEnum.SD);
		}
		/// <summary>
		/// 高级功能AR按钮
		/// </summary>
		void setbtnStartAR()
		{
			var button = btnStartAR.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			// The AR start button has a disabled image, so it stays recognizable when the feature
			// is unavailable.
			button.DisabledImage = NSImageExtension.LocalImage ("ic_open_ar_dis.png");
			button.MouseHoverImage = NSImageExtension.LocalImage ("ic_open_ar_hover.png");
			button.MouseExitImage = NSImageExtension.LocalImage ("ic_open_ar.png");
			button.ToolTip = "rs_biz_swtich_ar_tips".LocalBString();
			button.NeedsDisplay = true;
		}
		/// <summary>
		/// 高级功能AR清除按钮
		/// </summary>
		void setbtnARClear()
		{
			var button = btnARClear.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			button.DisabledImage = NSImageExtension.LocalImage ("ic_clear_ar_dis.png");
			button.MouseHoverImage = NSImageExtension.LocalImage ("ic_clear_ar_hover.png");
			button.MouseExitImage = NSImageExtension.LocalImage ("ic_clear_ar_nor.png");
			button.MouseDownImage = NSImageExtension.LocalImage ("ic_clear_ar_pre.png");
			button.ToolTip = "Common_clear_all".LocalBString();
			button.NeedsDisplay = true;
		}
		/// <summary>
		/// 设置AR 消音按钮
		/// </summary>
		void setbtnARMute(bool state)
		{
			// When called off the main thread, the method schedules itself on the main thread with
			// the same state and returns at once. The images change only when that queued call
			// runs.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					setbtnARMute(state);
				});
				return;
			}
			var button = btnARMute.ToObject<tbSpecialButton> ();
			button.CanMouseDownBackground = false;
			button.CanMouseHoverBackground = false;
			// When state is true the button shows sound images and the mute tooltip. When false it
			// shows mute images and keeps whatever tooltip it already had.
			if (state) {
				button.DisabledImage = NSImageExtension.LocalImage ("ic_ar_sound_dis.png");
				button.MouseHoverImage = NSImageExtension.LocalImage ("ic_ar_sound_hover.png");
				button.MouseExitImage = NSImageExtension.LocalImage ("ic_ar_sound_nor.png");
				button.MouseDownImage = NSImageExtension.LocalImage ("ic_ar_sound_pre.png");
				button.ToolTip = "Common_mute".LocalBString();
			} else {
				button.DisabledImage = NSImageExtension.LocalImage ("ic_ar_mute_dis.png");
				button.MouseHoverImage = NSImageExtension.LocalImage ("ic_ar_mute_hover.png");
				button.MouseExitImage = NSImageExtension.LocalImage ("ic_ar_mute_nor.png");
				button.MouseDownImage = NSImageExtension.LocalImage ("ic_ar_mute_pre.png");
			}
			// IsSelected follows state, so selection means the sound images are showing.
			button.IsSelected = state;
			button.NeedsDisplay = true;
		}

		/// <summary>
		/// Lazily casts imgScreenshot on the first get and caches it in _imgView. Later gets return
		/// the cached object without casting again.
		/// </summary>
		tbScreenshotImageView displayImageView
		{
			get
			{
				if (_imgView == null) {
					_imgView = imgScreenshot.ToObject<tbScreenshotImageView> ();
				}
				return _imgView;
			}
		}

		void useAccessibility()
		{
			if (!NSThread.IsMain) {
				// Re-posts to the main thread because it touches views.
				BeginInvokeOnMainThread (useAccessibility);
				return;
			}
			// Gestures are enabled on the display view, then titles and tooltips are refreshed
			// with isInitial false, so the authorization prompt text view is not rebuilt.
			displayImageView.CanGestures = true;
			initControlsTitles (false);
		}


		#region 设置各button的状态


		/// <summary>
		/// 设置质量选择按钮的状态
		/// </summary>
		/// <param name="quality">Quality.</param>
		private void setbtnQualityStyle(NSButton button,AirMirrorQualityEnum quality)
		{
			// Re-posts to the main thread with the same button and quality, so callers on other
			// threads see the change only later.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					setbtnQualityStyle (button , quality);
				});
				return;
			}
			var ration = button.ToObject<tbSpecialButton> ();

			NSImage selectedImage = null;
			NSImage disImage = null;
			NSImage  exitImage = null;
			// Each D_ value shares its images with the matching base level. For example, D_HD
			// loads the airmirror_hd_sel, _dis and _nor images.
			switch (quality)
			{

			case AirMirrorQualityEnum.LD:
			case AirMirrorQualityEnum.D_LD:
				selectedImage = NSImageExtension.LocalImage ("airmirror_ld_sel.png");  
				disImage = NSImageExtension.LocalImage ("airmirror_ld_dis.png"); 
				exitImage = NSImageExtension.LocalImage ("airmirror_ld_nor.png"); 
				break;
			case AirMirrorQualityEnum.HD:
			case AirMirrorQualityEnum.D_HD:

				selectedImage = NSImageExtension.LocalImage ("airmirror_hd_sel.png");  
				disImage = NSImageExtension.LocalImage ("airmirror_hd_dis.png"); 
				exitImage = NSImageExtension.LocalImage ("airmirror_hd_nor.png"); 
				break;
			case AirMirrorQualityEnum.SD:
			case AirMirrorQualityEnum.D_SD:

				selectedImage = NSImageExtension.LocalImage ("airmirror_sd_sel.png");  
				disImage = NSImageExtension.LocalImage ("airmirror_sd_dis.png"); 
				exitImage = NSImageExtension.LocalImage ("airmirror_sd_nor.png"); 
				break;

			}
			// A quality outside the six handled values leaves all three images null. The method
			// then returns without touching the button.
			if (selectedImage == null || exitImage == null || disImage == null) {
				return;
			}
			
			// The "_sel" image is used on hover and "_nor" when the pointer leaves.
			ration.MouseHoverImage = selectedImage;
			ration.MouseExitImage = exitImage;
			ration.DisabledImage = disImage;
				
			ration.NeedsDisplay = true;



		}
		#endregion

		void initControlsImage()
		{
			var btnImg = btnMore.ToObject<tbAnimatedButton> ();
			// The six frames run 01, 02, 03, 04, 03, 02, so a repeating cycle goes forward and
			// back without jumping from the last frame to the first.
			btnImg.ImageSources = new NSImage[] {
				NSImageExtension.LocalImage("vnc_ic_more_business_01.png"), 
				NSImageExtension.LocalImage("vnc_ic_more_business_02.png"), 
				NSImageExtension.LocalImage("vnc_ic_more_business_03.png"),
				NSImageExtension.LocalImage("vnc_ic_more_business_04.png"),
				NSImageExtension.LocalImage("vnc_ic_more_business_03.png"),
				NSImageExtension.LocalImage("vnc_ic_more_business_02.png")
			};
			// The more button also gets a still image loaded from file.
			btnImg.SetImageWithFile (ResourcesHelper.GetImageFile("vnc_ic_more1.png"), false, 0.1);

			imgColorTitle.Image = NSImageExtension.LocalImage ("pen_bg_move.png");
			// The connection indicator uses a GIF from the resource helper. The authorization
			// progress uses a local GIF.
			imgConnect.Image =  ResourcesHelper.GetResourceGifImage ("ime_loading.gif");
			imgAuthProgress.Image = NSImageExtension.LocalGifImage("gif_connect.gif");

			btnScreenshotMore.Image = ResourcesHelper.GetImage ("arrow-d.png");
			imgGarroVik.Image = NSImageExtension.LocalImage ("ic_full_airmirror_logo.png");

			// Each color swatch button uses Image for its normal look and AlternateImage for its
			// chosen look.
			btnSOSRed.Image = NSImageExtension.LocalImage ("ic_sos_red_nor.png");
			btnSOSRed.AlternateImage = NSImageExtension.LocalImage ("ic_sos_red_sel.png");

			btnSOSBlue.Image = NSImageExtension.LocalImage ("ic_sos_blue_nor.png");
			btnSOSBlue.AlternateImage = NSImageExtension.LocalImage ("ic_sos_blue_sel.png");

			// The gray, green and custom swatches use unchecked/checked image names, while the
			// others use nor/sel.
			btnSOSGray.Image = NSImageExtension.LocalImage ("ic_sos_gray_unchecked.png");
			btnSOSGray.AlternateImage = NSImageExtension.LocalImage ("ic_sos_gray_checked.png");

			btnSOSGreen.Image = NSImageExtension.LocalImage ("ic_sos_green_unchecked.png");
			btnSOSGreen.AlternateImage = NSImageExtension.LocalImage ("ic_sos_green_checked");

			btnSOSBlack.Image = NSImageExtension.LocalImage ("ic_sos_black_nor.png");
			btnSOSBlack.AlternateImage = NSImageExtension.LocalImage ("ic_sos_black_sel.png");

			btnSOSYellow.Image = NSImageExtension.LocalImage ("ic_sos_yellow_nor.png");
			btnSOSYellow.AlternateImage = NSImageExtension.LocalImage ("ic_sos_yellow_sel.png");

			btnSOSColorPanel.Image = NSImageExtension.LocalImage ("ic_sos_custom_unchecked.png");
			btnSOSColorPanel.AlternateImage = NSImageExtension.LocalImage ("ic_sos_custom_checked.png");

			btnPen4.Image = NSImageExtension.LocalImage ("btn_pen_4_nor.png");
			btnPen4.AlternateImage = NSImageExtension.LocalImage ("btn_pen_4_hover.png");

			btnPen6.Image = NSImageExtension.LocalImage ("btn_pen_6_nor.png");
			btnPen6.AlternateImage = NSImageExtension.LocalImage ("btn_pen_6_hover.png");

			btnPen10.Image = NSImageExtension.LocalImage ("btn_pen_10_nor.png");
			btnPen10.AlternateImage = NSImageExtension.LocalImage ("btn_pen_10_hover");
			// The 4-width pen is marked as the current pen size at startup.
			setPenButtonState (btnPen4);

		}

		void initControlsTitles(bool isInitial)
		{
			// Re-posts to the main thread with the same isInitial flag before touching any view.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					initControlsTitles(isInitial);
				});
				return;
			}
			// The "got it" title goes through setbtnIKnow and not the Title property directly.
			setbtnIKnow ("Common_gotit_tip".LocalBString());
			btnRestartDevice.ToolTip = "AirMirror_Reboot_Button_Tip".LocalBString ();
			chkAutosyncPasteboard.Title = "Business_AutoSync_Pasteboard_Text".LocalBString ();
			// The autosync checkbox reuses its localized title as its tooltip.
			chkAutosyncPasteboard.ToolTip = chkAutosyncPasteboard.Title;
			btnSendClipToPhone.ToolTip = "AirMirror_Business_SendClip_Tip".LocalBString ();
			btnGetClipFromPhone.ToolTip = "AirMirror_Business_GetClip_Tip".LocalBString ();
			txtClip.Cell.PlaceholderString = "AirMirror_Business_Clipboard_Placeholder".LocalBString ();
			btnClipBoard.ToolTip = "AirMirror_Business_Clipboard_Tip".LocalBString ();
			btnExitFullScreen.Title = ResourcesHelper.GetString("AirMirror_FullScreen_Exit");
			lblLineTip.StringValue = ResourcesHelper.GetString ("AirMirror_Connecting");
			if(isInitial)
			{
				// Only the initial call builds the screenshot authorization prompt. Later calls,
				// such as from useAccessibility, leave it as it is.
				var txtView = txtScreenshotAuthPromp.ToObject<tbTextView> ();
				txtView.OriginalValue = "AirMirror_VDS_Author_Prompt".LocalBString ();
				// The localized text is kept in OriginalValue and shown through Value.
				txtView.Value = txtView.OriginalValue;
				txtView.Alignment = NSTextAlignment.Center;
				txtView.Font = ThemeFont.SystemFontRegular;
				txtView.BackgroundColor = ThemeColor.BackgroundColor;
				txtView.TextColor = ThemeColor.TabItemTextColor;
				// FitHeight runs after the text, font and alignment are set, so the size is measured
				// from the final content.
				txtView.FitHeight ();
				// The background is drawn in ThemeColor.BackgroundColor, which was set above.
				txtView.DrawsBackground = true;
			}
			btnIme.ToolTip = "Common_AirMirror_ChangeKeyboard_Tip".LocalString();
			btnMore.ToolTip = "Common_AirMirror_More_Tip".LocalString();
			btnScreenshot.ToolTip = "Common_AirMirror_ScreenShot_Tip".LocalString();
			btnFullScreen.ToolTip = "Common_AirMirror_FullScreen_Tip".LocalString();
			btnRefresh.ToolTip = "Main_Refresh_Button".LocalString();
			btnTurnLeft.ToolTip = "Common_AirMirror_Rotating_Tip".LocalString();

			lblScreenshotAuthTitle.StringValue =  "AirMirror_Screenshot_Guid_Title".LocalString();
			lblScreenshotAuthTitle.TextColor = ThemeColor.TabItemTextColor;
			btnExitFull.ToolTip = "Common_Close".LocalString ();
			btnFileManager.ToolTip = "File_TabPanelItem_Title".LocalString ();
			btnZoomIn.ToolTip = "File_PhotoView_Zoomin_Tip".LocalString ();
			btnZoomOut.ToolTip = "File_PhotoView_Zoomout_Tip".LocalString ();
			// SizeToFit runs first so the next line centers using the width of the new localized
			// title.
			btnExitFullScreen.SizeToFit ();
			// The button is centered horizontally inside the tip view and keeps its Y position.
			// For a 200-wide tip and a 120-wide button the X origin is (200 - 120) / 2 = 40.
			btnExitFullScreen.SetFrameOrigin (new CGPoint ((viewExitFullScreenTip.Frame.Width - btnExitFullScreen.Frame.Width) / 2, btnExitFullScreen.Frame.Y).ToInt ());
			lblOr.StringValue = "Common_or".LocalBString ();
		}
		/// <summary>
		/// Applies one of two looks to a button. When screenIsReady is true it gets a split
		/// background with pressed and normal images and the given image, then returns. Otherwise
		/// it gets a round image rebuilt at the button's width, gray or normal.
		/// </summary>
		private void setButtonStyle(NSButton button, nfloat width , nfloat imagePosition , bool grayImage= false , bool screenIsReady = false , NSImage image =null)
		{
			nfloat buttonWidth = width==0? button.Frame.Width: width;
			NSImage  pressed;
			NSImage exitImage;
			var viewButton = button.ToObject<tbHanderButton>();
			// IsSpecial mirrors screenIsReady and is set before either branch runs.
			viewButton.IsSpecial = screenIsReady;
			// The frame gets buttonWidth, so a width of 0 keeps the button's current width.
			viewButton.SetFrameSize (new CGSize (buttonWidth, viewButton.Frame.Height));
			// The image and imagePosition arguments are used only on this path, and grayImage only
			// on the other path.
			if (screenIsReady) {
				pressed = NSImageExtension.LocalImage ("btn_inviteopen_pre");
				exitImage = NSImageExtension.LocalImage ("btn_inviteopen_nor");
				viewButton.BackgroundImage = exitImage; 
				viewButton.MouseDownBackgroundImage = pressed;

				viewButton.BackgroundImageSpliter = "15,15,15,15";
				viewButton.ImageDrawPosition = imagePosition;
			
				viewButton.TextColor = ThemeColor.White;

				// The split width and the passed image are set before NeedsDisplay, so the button
				// redraws with both.
				viewButton.ImageSplitWidth = 24;
				viewButton.Image = image;

				viewButton.NeedsDisplay = true;
				return;
			}
			// grayImage picks the grey round image with the tab text color. Otherwise the normal
			// round image is used with light blue text.
			var normal = ResourcesHelper.GetImage (grayImage ? "Button_Round_Normal_Grey" : "Button_Round_Normal.png");
			var color = grayImage ? ThemeColor.TabItemTextColor : ThemeColor.LightBlueColor;
			// The round image is built at buttonWidth so it matches the frame size set above.
			viewButton.Image = normal.GetThreePartImage (buttonWidth, 15, 15);
			viewButton.SetTextColor (color);

		}
	}
}
