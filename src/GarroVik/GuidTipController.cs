/*
 * Shows a tip view, loaded from the "GuidTip" nib, centred inside whatever host view the caller
 * passes, through one lazily created shared controller. Both ShowTip overloads record a
 * millisecond stamp in _currPid and then hop to the main thread. There they detach the view from
 * its previous host, cancel any pending auto-close timer and lay out either a spinner or text
 * pill, or an image with a title and a description. _displayStyle remembers the chosen layout so
 * that Resize can redo it against the host's current size. HideTip compares the caller's stamp
 * with _currPid, so a late hide meant for an older tip leaves a newer one in place; RemoveTip
 * removes the view without that check.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using CoreImage;
using Foundation;
using Serilog;
using WebKit;

namespace GarroVik
{
	[Register("GuidTipController")]
	public class GuidTipController : NSViewController
	{
		#region Constructors
		/// <summary>
		/// Holds the shared controller handed out by ShareInstance; _locker serialises its creation
		/// across threads.
		/// </summary>
		static GuidTipController _instance = null;
			static  object _locker = new object();

		// Called when created from unmanaged code
		public GuidTipController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public GuidTipController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public GuidTipController() : base("GuidTip", NSBundle.MainBundle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}
		#endregion
		/// <summary>
		/// The cast assumes the nib's root view is a GuidTip; any other view type makes this getter
		/// throw InvalidCastException.
		/// </summary>
		public new GuidTip View {
			get { return (GuidTip)base.View; }
		}

		public static GuidTipController Shares => ShareInstance;

		/// <summary>
		/// Creates the controller on first access while holding the lock. If construction throws,
		/// the exception is logged and null is returned, and the next access tries again.
		/// </summary>
		public static GuidTipController ShareInstance
		{
			get
			{
				lock (_locker)
				{
					if (_instance ==null )
					{
						try
						{
							_instance = new GuidTipController();
						}
						catch (Exception ex)
						{
							Log.Warning(ex, "AirSocket.Instance");
						}
					}
				}
				return _instance;
			}
		}
		/// <summary>
		/// Sets the default animated image and a black background once the nib outlets are
		/// connected; any failure is logged and swallowed so loading continues.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			try
			{
				imgGuidTip.Image = ResourcesHelper.GetResourceGifImage("ime_editing.gif", true);
				View.ToObject<WhiteView>().BackgroundColor = ThemeColor.Black;
			}catch (Exception ex){
				Log.Warning(ex, "GuidTipController.AwakeFromNib");
			}
		}
		/// <summary>
		/// Clearing _instance lets the next ShareInstance access build a fresh controller;
		/// base.Dispose only runs while _instance is still set.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_instance !=null)
			{
				_instance = null;
				base.Dispose(disposing);
			}
		}

		public string CloneIdentifier { get; set; }
		/// <summary>
		/// The pending auto-hide timer. At most one exists because every show and hide invalidates
		/// it before anything new is scheduled.
		/// </summary>
		NSTimer _tmrCloseTip = null;

		void setInvalidateTipTimer()
		{
			if (_tmrCloseTip != null)
			{
				_tmrCloseTip.Invalidate ();
				_tmrCloseTip = null;
			}
		}

		/// <summary>
		/// Millisecond timestamp of the latest ShowTip call, returned to the caller and compared in
		/// HideTip.
		/// </summary>
		long _currPid;

		/// <summary>
		/// An empty tip gives a 90x32 spinner box; any other text gives a pill sized to that text.
		/// For example, a 200-high host places the 32-high box at minY = (200 - 32) / 2 = 84.
		/// </summary>
		private void showTip(string fromModule, NSView subView, string tip = "", int showTimer = 0, Action action = null)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => {
					showTip( fromModule, subView, tip, showTimer, action);
				});
				return;
			}
			setInvalidateTipTimer();

			if (View.Superview !=null ) {
				View.RemoveFromSuperview ();
			}
			subView.AddSubview (View);

			lblGuidDescription.Hidden = true;
			// The flag is 1 only for an empty tip; it is stored in the image view's Tag and drives
			// which of the label or image is hidden below.
			var isAnimate = tip.IsEmpty () ? 1 : 0;
			imgGuidTip.Tag = isAnimate;
			imgGuidTip.Animates = isAnimate > 0;
			imgGuidTip.SetFrameSize (new CGSize (40, 16));
			var height = (float)(32);
			var minY = ((float)subView.Frame.Height-height) / 2;
			//「isAnimate == true」则显示旋转小动画
			if (isAnimate >0) {
				_displayStyle = GuidTipStyleEnum.Progress;
				View.SetFrameSize (new CGSize (90, height));
				View.SetFrameOrigin (new CGPoint ((subView.Frame.Width - View.Frame.Width) / 2, minY).ToInt ());
				imgGuidTip.Image = ResourcesHelper.GetResourceGifImage ("ime_editing.gif", true);
				imgGuidTip.SetFrameOrigin (new CGPoint ((View.Frame.Width - imgGuidTip.Frame.Width) / 2, (View.Frame.Height - imgGuidTip.Frame.Height) / 2).ToInt ());
			} else {
				_displayStyle = GuidTipStyleEnum.Text;
				lblGuidTip.StringValue = tip;
				lblGuidTip.Alignment = NSTextAlignment.Center;
				lblGuidTip.SizeToFit ();
				// Text wider than the host minus 40 is wrapped and left aligned. For example, a
				// 400-wide host gives 360, so a 500-wide string is measured with TextBounds(300,
				// 360) and the box height becomes the wrapped text height plus 24.
				var maxWidth = (float)View.Superview.Frame.Width - 40;
				if (lblGuidTip.AttributedStringValue.Size.Width > maxWidth) {
					var size = lblGuidTip.TextBounds (300, maxWidth);
					height = (float)size.Height + 24;
					lblGuidTip.SetFrameSize (new CGSize (size.Width + 10, size.Height).ToInt ());
					lblGuidTip.Alignment = NSTextAlignment.Left;
				}

				var textFrame = lblGuidTip.Frame;
				// Width is the truncated text width plus 20, so a 123.7 text width gives a 143 box
				// with roughly 10 of padding on each side.
				var tipWidth = (nfloat)((int)textFrame.Width+ 20);
				nfloat tipLeft = 0;
				tipLeft = (subView.Frame.Width - tipWidth) / 2;
				View.Frame = new CGRect (tipLeft, minY, tipWidth, height).ToInt ();

				tipLeft = (tipWidth-textFrame.Width) / 2;
				// Centres the label vertically inside the box, nudged by 1.
				minY = (float)(height- textFrame.Height) / 2+1;

				lblGuidTip.SetFrameOrigin (new CGPoint (tipLeft, minY).ToInt ());
			}
			var wb = View.ToObject<WhiteView> ();
			wb.CornerRadius = height > 32 ? 6 : height / 2;
			wb.BackgroundColor = ThemeColor.TipBackgroundColor;
			lblGuidTip.Hidden = isAnimate == 1;
			imgGuidTip.Hidden = isAnimate == 0;

			// The timer interval is in seconds; zero or less leaves the tip up until HideTip or
			// RemoveTip is called.
			if (showTimer >0)
			{
				_tmrCloseTip = NSTimer.CreateScheduledTimer(showTimer, (a) => {
					HideTip("_tmrCloseTip", null);
				});
			}
			// The callback runs synchronously on the main thread once layout is done.
			if (action != null)
			{
				action();
			}
		}

		/// <summary>
		/// The stamp is taken on the caller's thread before any main-thread hop. Pass the returned
		/// value to HideTip so that only this tip, or a newer one, can be closed.
		/// </summary>
		public long ShowTip(string fromModule, NSView subView, string tip = "", int showTimer = 0, Action action = null)
		{
			_currPid = DateTimeHelper.CurrentUnixMilliseconds;
			showTip( fromModule, subView, tip, showTimer, action);
			return _currPid;
		}

		public long ShowTip(NSView subView, GuidTextStyle title, GuidTextStyle descripton, string imageName, CGSize displaySize, CGSize imageSize, int cornerRadius = 6, int showTimer =0, Action action =null, NSColor backgroundColor = null, GuidTipStyleEnum style = GuidTipStyleEnum.ImageTitleDescription)
		{
			_currPid = DateTimeHelper.CurrentUnixMilliseconds;
			showTip( subView, title, descripton, imageName, displaySize, imageSize, cornerRadius, showTimer, action, backgroundColor, style);
			return _currPid;
		}

		/// <summary>
		/// Places an image, a title label and a description label in a box of displaySize, centred
		/// in the host, in one of two vertical orders.
		/// </summary>
		void showTip(NSView subView, GuidTextStyle title, GuidTextStyle descripton, string imageName, CGSize displaySize, CGSize imageSize, int cornerRadius = 6, int showTimer =0, Action action =null, NSColor backgroundColor = null, GuidTipStyleEnum displayStyle = GuidTipStyleEnum.ImageTitleDescription)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => {
					showTip(subView, title, descripton, imageName, displaySize, imageSize, cornerRadius, showTimer, action, backgroundColor, displayStyle);
				});
				return;
			}
			var supFrame = subView.Frame;
			setInvalidateTipTimer();

			if (View.Superview !=null ) {
				View.RemoveFromSuperview ();
			}
			subView.AddSubview (View);

			_displayStyle = displayStyle;

			lblGuidTip.Hidden = title.IsEmpty;
			lblGuidTip.Font = ThemeFont.SystemFontOfSize (title.Size);
			lblGuidTip.StringValue = title.Text;
			lblGuidTip.TextColor = title.Color;
			lblGuidTip.SizeToFit ();

			// The box first widens to fit the title plus 20, then is clamped to the host width
			// minus 20; a title that still overflows is wrapped to the box width minus 20. For
			// example, box 200, title 260 and host 250 gives a box of 280, clamped to 230, with
			// the title wrapped at 210.
			if (lblGuidTip.Frame.Width > displaySize.Width) {
				displaySize = new CGSize (lblGuidTip.Frame.Width + 20, displaySize.Height);
			}
			if (displaySize.Width > supFrame.Width) {
				displaySize.Width = supFrame.Width - 20;
			}
			if (lblGuidTip.Frame.Width > displaySize.Width) {
				var maxWidth = (float)displaySize.Width - 20;
				var size = lblGuidTip.TextBounds (displaySize.Height, maxWidth);
				lblGuidTip.SetFrameSize (new CGSize (maxWidth, size.Height));
			}

			// The description is sized the same way but never widens the box.
			lblGuidDescription.Hidden = descripton.IsEmpty;
			lblGuidDescription.Font = ThemeFont.SystemFontOfSize (descripton.Size);
			lblGuidDescription.StringValue = descripton.Text;
			lblGuidDescription.TextColor = descripton.Color;
			lblGuidDescription.SizeToFit ();
			if (lblGuidDescription.Frame.Width > displaySize.Width) {
				var maxWidth = (float)displaySize.Width - 20;
				var size = lblGuidDescription.TextBounds (displaySize.Height, maxWidth);
				lblGuidDescription.SetFrameSize (new CGSize (maxWidth, size.Height));
			}
			imgGuidTip.Tag = 0;
			// Any name containing ".gif" is loaded as an animated image; any other name is loaded
			// as a still image.
			imgGuidTip.Animates = imageName.Contains (".gif");
			imgGuidTip.Image = imageName.Contains (".gif") ? NSImageExtension.LocalGifImage (imageName, true) : NSImageExtension.LocalImage (imageName);
			imgGuidTip.SetFrameSize (imageSize);
			imgGuidTip.Hidden = false;

			// The frame is centred using displaySize before any height growth below, so that
			// growth never resizes the view itself.
			var left = (supFrame.Width - displaySize.Width) / 2;
			var top = (supFrame.Height - displaySize.Height) / 2;

			View.Frame = new CGRect (left, top, displaySize.Width, displaySize.Height).ToInt ();

			var wb = View.ToObject<WhiteView> ();
			wb.CornerRadius = cornerRadius;
			wb.BackgroundColor = backgroundColor == null ? ThemeColor.TipBackgroundColor : backgroundColor;

			// The stacked content height is the title plus an 8 gap, the image, and an 8 gap plus
			// the description. For example, 20 + 8 + 40 + 8 + 16 = 92, which in a 120-high box
			// gives a starting top of 14.
			var titleHeight = !title.IsEmpty ? lblGuidTip.Frame.Height + 8 : 0;
			nfloat textHeight = titleHeight + imageSize.Height;
			var descriptonHeight = !descripton.IsEmpty ? 8 + lblGuidDescription.Frame.Height : 0;
			textHeight = textHeight + descriptonHeight;
			// When the content is taller than the box, the local height becomes content + 40; this
			// only changes the starting top computed next.
			if (textHeight > displaySize.Height) {
				displaySize = new CGSize (displaySize.Width, textHeight + 40);
			}
			top = ((displaySize.Height - textHeight) / 2);

			// Each branch assigns origins with increasing y, adding each element's height plus 8.
			// The first branch goes description, title, image; the second goes description, image,
			// title. Other styles leave the subviews where they were.
			switch (displayStyle) {
			case GuidTipStyleEnum.ImageTitleDescription:
				if (!descripton.IsEmpty) {
					left = (displaySize.Width - lblGuidDescription.Frame.Width) / 2;
					lblGuidDescription.SetFrameOrigin (new CGPoint (left, top).ToInt ());
					top = top + lblGuidDescription.Frame.Height + 8;
				}

				if (!title.IsEmpty) {
					left = (displaySize.Width -  lblGuidTip.Frame.Width) / 2;
					lblGuidTip.SetFrameOrigin (new CGPoint (left, top ).ToInt());
					top = top + lblGuidTip.Frame.Height + 8;
				}
				left = (displaySize.Width - imageSize.Width) / 2;
				imgGuidTip.SetFrameOrigin (new CGPoint (left , top ).ToInt ());
				break;
			case GuidTipStyleEnum.ImageDescriptionTitle:
				if (!descripton.IsEmpty) {
					left = (displaySize.Width - lblGuidDescription.Frame.Width) / 2;
					lblGuidDescription.SetFrameOrigin (new CGPoint (left, top).ToInt ());
						top = top + lblGuidDescription.Frame.Height + 8;
				}
				left = (displaySize.Width - imageSize.Width) / 2;
				imgGuidTip.SetFrameOrigin (new CGPoint (left, top).ToInt ());
				top = top + imageSize.Height + 8;
			
				if (!title.IsEmpty) {
					left = (displaySize.Width - lblGuidTip.Frame.Width) / 2;
					lblGuidTip.SetFrameOrigin (new CGPoint (left, top ).ToInt());
				}
				break;
			default:
				break;
			}

			if (showTimer > 0) {
				_tmrCloseTip = NSTimer.CreateScheduledTimer (showTimer, (a) => {
					HideTip("_tmrCloseTip", null);
				});
			}
			if (action != null) {
				action ();
			}
		}

		/// <summary>
		/// Starts as Progress, so Resize does nothing until a non-progress tip has been shown.
		/// </summary>
		GuidTipStyleEnum _displayStyle = GuidTipStyleEnum.Progress;
		/// <summary>
		/// Call this after the host changes size; spinner tips and detached views are left alone.
		/// </summary>
		public void Resize()
		{
			if (_displayStyle == GuidTipStyleEnum.Progress)
				return;
			if (View.Superview == null)
				return;
			var supView = View.Superview;
			float height, minY;

			// Repeats the text-pill sizing from showTip, but centres the view's current height and
			// sets the corner radius on the layer directly.
			if (_displayStyle == GuidTipStyleEnum.Text) {
				height = 32;
				minY = (float)(supView.Frame.Height - View.Frame.Height) / 2;

				lblGuidTip.Alignment = NSTextAlignment.Center;
				lblGuidTip.SizeToFit ();
				var maxWidth = (float)View.Superview.Frame.Width - 40;
				if (lblGuidTip.AttributedStringValue.Size.Width > maxWidth) {
					var size = lblGuidTip.TextBounds (300, maxWidth);
					height = (float)size.Height + 24;
					lblGuidTip.SetFrameSize (new CGSize (size.Width + 10, size.Height).ToInt ());
					lblGuidTip.Alignment = NSTextAlignment.Left;
				}

				var textFrame = lblGuidTip.Frame;
				var tipWidth = (nfloat)((int)textFrame.Width+ 20);
				nfloat tipLeft = 0;
				tipLeft = (supView.Frame.Width - tipWidth) / 2;

				View.Frame = new CGRect (tipLeft, minY, tipWidth, height).ToInt ();

				tipLeft = (tipWidth-textFrame.Width) / 2;
				minY = (float)(height- textFrame.Height) / 2+1;

				lblGuidTip.SetFrameOrigin (new CGPoint (tipLeft, minY).ToInt ());

				View.Layer.CornerRadius = height > 32 ? 6 : height / 2;
			} else {
				var displaySize = View.Frame.Size;
				var supFrame = supView.Frame;

				lblGuidTip.SizeToFit ();
				if (lblGuidTip.Frame.Width > displaySize.Width) {
					displaySize = new CGSize (lblGuidTip.Frame.Width + 20, displaySize.Height);
				}
				if (displaySize.Width > supFrame.Width) {
					displaySize.Width = supFrame.Width - 20;
				}
				if (lblGuidTip.Frame.Width > displaySize.Width) {
					var maxWidth = (float)displaySize.Width - 20;
					var size = lblGuidTip.TextBounds (displaySize.Height, maxWidth);
					lblGuidTip.SetFrameSize (new CGSize (maxWidth, size.Height));
				}
				lblGuidDescription.SizeToFit ();
				if (lblGuidDescription.Frame.Width > displaySize.Width) {
					var maxWidth = (float)displaySize.Width - 20;
					var size = lblGuidDescription.TextBounds (displaySize.Height, maxWidth);
					lblGuidDescription.SetFrameSize (new CGSize (maxWidth, size.Height));
				}


				nfloat left, top;
				left = (supFrame.Width - displaySize.Width) / 2;
				top = (supFrame.Height - displaySize.Height) / 2;

				var imageSize = imgGuidTip.Frame.Size;

				View.Frame = new CGRect (left, top, displaySize.Width, displaySize.Height).ToInt ();

				var titleHeight = lblGuidTip.StringValue.IsNotEmpty ()? lblGuidTip.Frame.Height + 8 : 0;
				nfloat textHeight = titleHeight + imageSize.Height;
				var descriptonHeight = lblGuidDescription.StringValue.IsNotEmpty() ? 8 + lblGuidDescription.Frame.Height : 0;
				textHeight = textHeight + descriptonHeight;
				if (textHeight > displaySize.Height) {
					displaySize = new CGSize (displaySize.Width, textHeight + 40);
				}
				top = ((displaySize.Height - textHeight) / 2);
				switch (_displayStyle) {
				case GuidTipStyleEnum.ImageTitleDescription:
					if (lblGuidDescription.StringValue.IsNotEmpty()) {
						left = (displaySize.Width - lblGuidDescription.Frame.Width) / 2;
						lblGuidDescription.SetFrameOrigin (new CGPoint (left, top).ToInt ());
						top = top + lblGuidDescription.Frame.Height + 8;
					}
					if (lblGuidTip.StringValue.IsNotEmpty ()) {
						left = (displaySize.Width -  lblGuidTip.Frame.Width) / 2;
						lblGuidTip.SetFrameOrigin (new CGPoint (left, top ).ToInt());
						top = top + lblGuidTip.Frame.Height + 8;
					}

					left = (displaySize.Width - imageSize.Width) / 2;
					imgGuidTip.SetFrameOrigin (new CGPoint (left , top ).ToInt ());
					break;
				case GuidTipStyleEnum.ImageDescriptionTitle:
					if (lblGuidDescription.StringValue.IsNotEmpty()) {
						left = (displaySize.Width - lblGuidDescription.Frame.Width) / 2;
						lblGuidDescription.SetFrameOrigin (new CGPoint (left, top).ToInt ());
						top = top + lblGuidDescription.Frame.Height + 8;
					}
					left = (displaySize.Width - imageSize.Width) / 2;
					imgGuidTip.SetFrameOrigin (new CGPoint (left, top).ToInt ());
					top = top + imageSize.Height + 8;

					if (lblGuidTip.StringValue.IsNotEmpty ()) {
						left = (displaySize.Width - lblGuidTip.Frame.Width) / 2;
						lblGuidTip.SetFrameOrigin (new CGPoint (left, top ).ToInt());
					}
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// Hides only when pid is 0 or not older than _currPid. For example, if tip A is shown at
		/// 1000 and tip B at 1500, HideTip with pid 1000 is ignored and tip B stays.
		/// </summary>
		public void HideTip(string fromModule, Action action = null, long pid = 0)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => {
					HideTip( fromModule, action, pid);
				});
				return;
			}
			Console.WriteLine("hideGuidTip at: {0} from: {1}, pid: {2}, currpid: {3}", DateTime.Now, fromModule, pid, _currPid);
			if (pid == 0 || pid >= _currPid) {
				setInvalidateTipTimer ();
				View.RemoveFromSuperview ();
				if (action != null) {
					action ();
				}
			}
		}

		/// <summary>
		/// Removes the view and cancels the timer without a stamp check and without any callback.
		/// </summary>
		public void RemoveTip()
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => {
					RemoveTip();
				});
				return;
			}
			setInvalidateTipTimer ();
			View.RemoveFromSuperview();
		}

		[Outlet]
		NSImageView imgGuidTip { get; set; }

		[Outlet]
		NSImageView imgGuidTipBg { get; set; }

		[Outlet]
		NSTextField lblGuidDescription { get; set; }

		[Outlet]
		NSTextField lblGuidTip { get; set; }

		/// <summary>
		/// Disposes each connected outlet and nulls its property, so repeated calls skip outlets
		/// that were already released.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (imgGuidTip != null) {
				imgGuidTip.Dispose ();
				imgGuidTip = null;
			}

			if (imgGuidTipBg != null) {
				imgGuidTipBg.Dispose ();
				imgGuidTipBg = null;
			}

			if (lblGuidDescription != null) {
				lblGuidDescription.Dispose ();
				lblGuidDescription = null;
			}

			if (lblGuidTip != null) {
				lblGuidTip.Dispose ();
				lblGuidTip = null;
			}
		}
	}
}
