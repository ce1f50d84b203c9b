using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using System;
using System.Linq;
using ObjCRuntime;
using CoreFoundation;
using Metal;
using GarroVik;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// tbButton 的摘要描述。
	/// </summary>
	[Register("tbButton")]
	public class tbButton : NSButton, IResizeControl 
	{
		
		NSTimer _tmrAnimation;
		NSThread _thdTimer;
		bool _blnHasAnimation = false;
		float _value = 0;

		/// <summary>
		/// The _dict background
		/// </summary>
		NSDictionary _dictBackground = new NSDictionary();

		/// <summary>
		/// The _text color
		/// </summary>
		NSColor _textColor = ThemeColor.Black;

		/// <summary>
		/// The _disable text color
		/// </summary>
		NSColor _disableTextColor = ThemeColor.Black;

		/// <summary>
		/// The _attr enable text
		/// </summary>
		NSMutableDictionary _attrEnableText;

		/// <summary>
		/// The _attr disable text
		/// </summary>
		NSMutableDictionary _attrDisableText;

		/// <summary>
		/// The _bln mouse down
		/// </summary>
		bool _blnMouseDown = false;

		/// <summary>
		/// The _bln mouse entered
		/// </summary>
		bool _blnMouseEntered = false;

		/// <summary>
		/// The _bln is special button
		/// </summary>
		bool _blnIsSpecialButton = false;

		NSImage _newEnabledBgImage;
		NSImage _newDisableBgImage;
		NSImage _newEnabledAlternateBgImage;

		/// <summary>
		/// The rt of progress
		/// </summary>
		CGRect _rtOfProgress = CGRect.Empty;

		/// <summary>
		/// The rt old frame
		/// </summary>
		CGRect _rtOldFrame = CGRect.Empty;
		/// <summary>
		/// Gets or sets a value indicating whether this instance is selected.
		/// </summary>
		/// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
		public bool IsSelected { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [add hand cursor].
		/// </summary>
		/// <value><c>true</c> if [add hand cursor]; otherwise, <c>false</c>.</value>
		public bool AddHandCursor { get; set; }
		/// <summary>
		/// Gets or sets the action code.
		/// </summary>
		/// <value>The action code.</value>
		public int ActionCode { get; set; }
		/// <summary>
		/// Gets or sets the radian.
		/// </summary>
		/// <value>The radian.</value>
		public float Radian { get; set; }
		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public float Value
		{
			get { return _value; }
			set { 
				if (_value != value) {
					_value = value;
					// Values above 100 wrap back to 0, which makes the arc rotate endlessly when
					// RunAnimation keeps incrementing; the check follows the assignment, so 100
					// itself is kept.
					if (_value > 100)
						_value = 0;
					if (!_rtOfProgress.IsEmpty)
						BeginInvokeOnMainThread(() => { 
							SetNeedsDisplayInRect(_rtOfProgress); 
						});
				}
			}
		}
		/// <summary>
		/// Gets or sets the color of the line.
		/// </summary>
		/// <value>The color of the line.</value>
		public NSColor LineColor { get; set; }
		/// <summary>
		/// Gets or sets the radius.
		/// </summary>
		/// <value>The radius.</value>
		public float Radius { get; set; }
		/// <summary>
		/// Gets or sets the width of the line.
		/// </summary>
		/// <value>The width of the line.</value>
		public float LineWidth { get; set; }
		/// <summary>
		/// Gets or sets the interval.
		/// </summary>
		/// <value>The interval.</value>
		public double Interval { get; set; }
		/// <summary>
		/// Gets or sets the angle.
		/// </summary>
		/// <value>The angle.</value>
		public float Angle { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance is clockwise.
		/// </summary>
		/// <value><c>true</c> if this instance is clockwise; otherwise, <c>false</c>.</value>
		public bool IsClockwise { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance has animation style.
		/// </summary>
		/// <value><c>true</c> if this instance has animation style; otherwise, <c>false</c>.</value>
		public bool HasAnimationStyle { get; set; }
		/// <summary>
		/// Gets or sets the enable background image.
		/// </summary>
		/// <value>The enable background image.</value>
		public NSImage EnableBackgroundImage
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the enable alternate image.
		/// </summary>
		/// <value>The enable alternate image.</value>
		public NSImage EnableAlternateImage
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the disable background image.
		/// </summary>
		/// <value>The disable background image.</value>
		public NSImage DisableBackgroundImage
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the disable image.
		/// </summary>
		/// <value>The disable image.</value>
		public NSImage DisableImage
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the press compositing operation.
		/// </summary>
		/// <value>The press compositing operation.</value>
		public NSCompositingOperation PressCompositingOperation { get; set; }
		/// <summary>
		/// Gets or sets the compositing operation.
		/// </summary>
		/// <value>The compositing operation.</value>
		public NSCompositingOperation CompositingOperation { get; set; }
		/// <summary>
		/// Gets or sets the image split.
		/// </summary>
		/// <value>The image split.</value>
		public string ImageSplit { get; set; }

		#region AllowsImageDarker
		/// <summary>
		/// The _allows image darker
		/// </summary>
		bool _allowsImageDarker = true;
		/// <summary>
		/// Gets or sets a value indicating whether [allows image darker].
		/// </summary>
		/// <value>
		///     <c>true</c> if [allows image darker]; otherwise, <c>false</c>.
		/// </value>
		public bool AllowsImageDarker { get { return _allowsImageDarker; } set { _allowsImageDarker = value; } }

		/// <summary>
		/// Gets or sets a value indicating whether the draw middle background.
		/// </summary>
		/// <value>
		///   <c>true</c> if [draw middle background]; otherwise, <c>false</c>.
		/// </value>
		public bool DrawMiddleBackground { get; set; }
		#endregion

		#region BackgroundImageIsReversal
		/// <summary>
		/// Gets or sets a value indicating whether this instance is reversal.
		/// </summary>
		/// <value>
		///     <c>true</c> if [background image is reversal]; otherwise, <c>false</c>.
		/// </value>
		public bool BackgroundImageIsReversal { get; set; }
		#endregion
		#region TitleLeftOffset
		/// <summary>
		/// Gets or sets the title left offset.
		/// </summary>
		/// <value>The title left offset.</value>
		public float TitleLeftOffset { get; set; }
		#endregion
		#region TitleRightOffset
		/// <summary>
		/// Gets or sets the title right offset.
		/// </summary>
		/// <value>The title right offset.</value>
		public float TitleRightOffset { get; set; }
		#endregion

		#region ExtendValue
		/// <summary>
		/// The extend value
		/// </summary>
		string _ExtendValue = "";
		/// <summary>
		/// Gets or sets the extend value.
		/// </summary>
		/// <value>The extend value.</value>
		public string ExtendValue
		{
			get
			{
				if (string.IsNullOrEmpty(_ExtendValue))
					return "";
				else
					return _ExtendValue;
			}
			set
			{
				_ExtendValue = value;
			}
		}
		#endregion

		#region IsSpecialButton
		/// <summary>
		///   針對Button所在的View重疊的狀況，設定是否為特殊按鈕
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is special button; otherwise, <c>false</c>.
		/// </value>
		public bool IsSpecialButton
		{
			get { return _blnIsSpecialButton; }
			set { _blnIsSpecialButton = value; }
		}
		#endregion

		#region Refresh
		/// <summary>
		/// 更新
		/// </summary>
		public void Refresh()
		{
			// Dropping the cached stretched images makes the next draw rebuild them from the
			// current background images, which is needed after the source images change.
			if (_newEnabledBgImage != null)
				_newEnabledBgImage.Dispose();
			if (_newEnabledAlternateBgImage != null)
				_newEnabledAlternateBgImage.Dispose();
			if (_newDisableBgImage != null)
				_newDisableBgImage.Dispose();
			_newEnabledBgImage = null;
			_newEnabledAlternateBgImage = null;
			_newDisableBgImage = null;

			NeedsDisplay = true;
		}
		#endregion

		#region TextColor
		/// <summary>
		/// Gets or sets the color of the text.
		/// </summary>
		/// <value>The color of the text.</value>
		public NSColor TextColor
		{
			get { return _textColor == null ? ThemeColor.Black : _textColor; }
			set
			{
                if (_textColor != value)
                {
                    _textColor = value;
                    // The cached attribute dictionary is updated in place so the new colour is
                    // used on the next draw without rebuilding it.
                    if (_attrEnableText != null)
                    {
                        _attrEnableText.SetValueForKey(value, NSStringAttributeKey.ForegroundColor);
                    }
                }
			}
		}
		#endregion

		#region DisableTextColor
		/// <summary>
		/// Gets or sets the color of the disable text.
		/// </summary>
		/// <value>The color of the disable text.</value>
		public NSColor DisableTextColor
		{
			get { return _disableTextColor == null ? NSColor.DarkGray : _disableTextColor; }
			set
			{
				if (_disableTextColor != value)
				{
					_disableTextColor = value;
					if (_attrDisableText != null)
						_attrDisableText.SetValueForKey(value, NSStringAttributeKey.ForegroundColor);
				}
			}
		}
		#endregion

		#region ProgressIndicatorLeft
		/// <summary>
		/// The progress indicator left
		/// </summary>
		public float ProgressIndicatorLeft = 4;
		#endregion
		#region PressAlpha
		/// <summary>
		/// Gets or sets the press alpha.
		/// </summary>
		/// <value>The press alpha.</value>
		public float PressAlpha { get; set; }
		#endregion

		#region MinimumSize
		/// <summary>
		/// Gets or sets the size of the minimum.
		/// </summary>
		/// <value>The size of the minimum.</value>
		public CGSize MinimumSize { get; set; }
		#endregion

		#region RightSideControl
		/// <summary>
		/// Gets or sets the right side control.
		/// </summary>
		/// <value>The right side control.</value>
		public object RightSideControl { get; set; }
		#endregion

		#region LeftSideControl
		/// <summary>
		/// Gets or sets the left side control.
		/// </summary>
		/// <value>The left side control.</value>
		public object LeftSideControl { get; set; }
		#endregion

		#region DockMargin
		/// <summary>
		/// Gets or sets the dock margin.
		/// </summary>
		/// <value>The dock margin.</value>
		public CGRect DockMargin { get; set; }
		#endregion

		#region TitleSize
		/// <summary>
		/// Gets the size of the title.
		/// </summary>
		/// <value>The size of the title.</value>
		public CGSize TitleSize
		{
			get
			{
				CGSize szTemp = CGSize.Empty;
				
				// The temporary string and attribute dictionary are released right away, since
				// this getter may be called often during layout.
				using (new NSAutoreleasePool())
				{
					var dict = getTextAttrible(TextColor);
					var nsTitle = new NSString(Title);
					szTemp = nsTitle.StringSize(dict);
					nsTitle.Dispose();
					dict.Dispose();
				}
				return szTemp;
			}
		}
		#endregion

		#region AutoSize
		/// <summary>
		/// Gets or sets a value indicating whether [automatic size].
		/// </summary>
		/// <value><c>true</c> if [automatic size]; otherwise, <c>false</c>.</value>
		public bool AutoSize { get; set; }
		#endregion

		#region Title
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public new string Title
		{
			get
			{
				return base.Title;
			}
			set
			{
				base.Title = value;
				onResize();
			}
		}
		#endregion

		#region onResize
		/// <summary>
		/// Called when [resize].
		/// </summary>
		private void onResize()
		{
			// The Resize event is raised only when AutoSize is on, letting the container refit the
			// button to its new caption.
			if (AutoSize && Resize != null)
				Resize(this, EventArgs.Empty);
		}
		#endregion

		#region Event
		/// <summary>
		/// Occurs when [resize].
		/// </summary>
		public event EventHandler Resize = delegate { };
		#endregion

		#region TrackingArea
		/// <summary>
		/// Gets or sets the tracking area.
		/// </summary>
		/// <value>The tracking area.</value>
		private NSTrackingArea TrackingArea
		{
			get
			{
				if (_trackingArea == null)
				{
					_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveInActiveApp, this, null);
				}
				return _trackingArea;
			}
			set {
				_trackingArea = value;
			}
		}
		/// <summary>
		/// The _tracking area
		/// </summary>
		NSTrackingArea _trackingArea;
		#endregion
		/// <summary>
		/// The run loop
		/// </summary>
		CFRunLoop _runLoop = NSRunLoop.Current.GetCFRunLoop();
		public tbButton(IntPtr handle)
			: base(handle)
		{
			ExtendValue = "";
		}

		public tbButton()
		{
		}

		/// <summary>
		/// Updates the tracking areas.
		/// </summary>
		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();

			// The cached tracking area was sized to the old bounds, so it is removed, cleared and
			// rebuilt from the current Bounds on every update.
			RemoveTrackingArea(TrackingArea);
			TrackingArea = null;
			AddTrackingArea(TrackingArea);
		}

		/// <summary>
		/// Cursors the update.
		/// </summary>
		/// <param name="theEvent">The event.</param>
		public override void CursorUpdate(NSEvent theEvent)
		{

		}
		/// <summary>
		/// Awakes from nib.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			_attrEnableText = getTextAttrible(TextColor);
			_attrDisableText = getTextAttrible(DisableTextColor);

			CompositingOperation = NSCompositingOperation.SourceOver;
			// Pressed drawing defaults to darkening the background, and PressAlpha 1 means fully
			// opaque.
			PressCompositingOperation = NSCompositingOperation.PlusDarker;
			PressAlpha = 1;
		}

		/// <summary>
		/// Others the mouse up.
		/// </summary>
		/// <param name="theEvent">The event.</param>
		public override void OtherMouseUp(NSEvent theEvent)
		{
			base.OtherMouseUp(theEvent);
		}

		/// <summary>
		/// Called when a button is presse.
		/// </summary>
		/// <param name="theEvent">The event.</param>
		public override void MouseDown(NSEvent theEvent)
		{
			if (!Enabled)
				return;

			// Ordinary buttons use the standard tracking of the base class; special buttons and
			// hidden buttons run the manual loop below instead.
			if (!_blnIsSpecialButton && !Hidden)
			{
				base.MouseDown(theEvent);
				return;
			}

			bool blnInside = true;
			bool blnMouseUpButtonInside = true;
			CGPoint p;
			CGRect rcSelf = Bounds;
			IsMouseDown = true;
			while (blnInside)
			{
                if (Window == null)
                {
                    break;
                }

				// This loop blocks and pulls drag and mouse-up events itself, so the button's
				// action fires only from the mouse-up and only when the release lands inside the
				// bounds.
				theEvent = Window.NextEventMatchingMask((NSEventMask.LeftMouseDragged) | (NSEventMask.LeftMouseUp));
				//判斷滑鼠是否在按鈕範圍之內，由於是在Mouse up的時後，所以最後才會觸發按鈕事件。
				p = ConvertPointFromView(theEvent.LocationInWindow, null);
				blnMouseUpButtonInside = IsMouseInRect(p, rcSelf);
				switch (theEvent.Type)
				{
					case NSEventType.LeftMouseUp:
						//當mouse up的時候跳出迴圈
						blnInside = false;
						IsMouseDown = false;
						
						if (!blnMouseUpButtonInside)
							return;
						if (Hidden)
							return;
						
						// Passing the mouse-up event to the base handler is what fires the
						// button's action.
						base.MouseDown(theEvent);
						return;
					case NSEventType.LeftMouseDragged:
						// While dragging, the hover flag follows the pointer, so the pressed look
						// is shown only while the pointer stays over the button.
						isMouseEntered = blnMouseUpButtonInside;
						break;
				}
			}
		}

		/// <summary>
		/// 判斷滑鼠是否Mouse Entered
		/// </summary>
		bool isMouseEntered
		{
			get
			{

				return _blnMouseEntered;
			}
			set
			{
				if (_blnMouseEntered != value)
				{
					_blnMouseEntered = value;
					NeedsDisplay = true;
				}
			}
		}

		/// <summary>
		/// 判斷是否Enable按鈕
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				if (base.Enabled != value)
				{
					base.Enabled = value;
					NeedsDisplay = true;
				}
			}
		}

		/// <summary>
		/// Called when a mouse exited map.
		/// </summary>
		/// <param name="theEvent">The event.</param>
		public override void MouseExited(NSEvent theEvent)
		{
			// The cursor is switched only when it differs, and only for buttons that asked for a
			// hand cursor.
			if (AddHandCursor && !NSCursor.CurrentCursor.Equals(NSCursor.ArrowCursor))
				NSCursor.ArrowCursor.Set();
			isMouseEntered = false;
			base.MouseExited(theEvent);
		}

		/// <summary>
		/// Called when the mouse entered.
		/// </summary>
		/// <param name="theEvent">The event.</param>
		public override void MouseEntered(NSEvent theEvent)
		{
			if (AddHandCursor && !NSCursor.CurrentCursor.Equals(NSCursor.PointingHandCursor))
				NSCursor.PointingHandCursor.Set();
			isMouseEntered = true;
			base.MouseEntered(theEvent);
		}

		/// <summary>
		/// 判斷Mouse是否Down
		/// </summary>
		bool IsMouseDown
		{
			get
			{
				// The pressed state counts only while the pointer is also inside, so dragging out
				// of the button draws the normal background again.
				if (_blnMouseDown && _blnMouseEntered)
					return true;
				return false;
			}
			set
			{
				if (_blnMouseDown == value)
					return;

				_blnMouseDown = value;
				NeedsDisplay = true;
			}
		}

		/// <summary>
		/// Gets the text attrible.
		/// </summary>
		/// <returns>The text attrible.</returns>
		/// <param name="textColor">Text color.</param>
		private NSMutableDictionary getTextAttrible(NSObject textColor)
		{
			NSMutableDictionary dict = new NSMutableDictionary();

			try
			{

				NSMutableParagraphStyle paragraph = new NSMutableParagraphStyle();
                paragraph.Alignment = Alignment;
				paragraph.LineBreakMode = Cell.LineBreakMode;
                dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
				dict.SetValueForKey(paragraph, NSStringAttributeKey.ParagraphStyle);
				dict.SetValueForKey(NSFont.FromFontName(Font.FamilyName, Font.PointSize), NSStringAttributeKey.Font);
			}
			catch (Exception e)
			{
				Log.Warning(e, "tbButton.getTextAttrible");
			}
			return dict;
		}

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			try
			{
				if (_newEnabledBgImage != null)
				{
					_newEnabledBgImage.Dispose();
					_newEnabledBgImage = null;
				}
				if (_newDisableBgImage != null)
				{
					_newDisableBgImage.Dispose();
					_newDisableBgImage = null;
				}
				if (_newEnabledAlternateBgImage != null)
				{
					_newEnabledAlternateBgImage.Dispose();
					_newEnabledAlternateBgImage = null;
				}

				if (_attrEnableText != null)
					_attrEnableText.Dispose();
				if (_attrDisableText != null)
					_attrDisableText.Dispose();
                if (_dictBackground != null)
                    _dictBackground.Dispose();
			}
			catch
			{

			}
		}
		#endregion

		#region MinWidth
		/// <summary>
		/// Minimums the width.
		/// </summary>
		/// <returns>The width.</returns>
		public nfloat MinWidth()
		{
			nfloat wd = Frame.Width;
			try
			{
				// Widths add the caption, a 4-point gap, the icon and 8 points of padding; a
				// 50-point caption with a 16-point icon needs 78 points. With neither, the current
				// width is returned.
				if (Image != null && Title.IsNotEmpty())
					wd = AttributedTitle.Size.Width + 4 + Image.Size.Width + 8;
				else if (Image != null)
					wd = Image.Size.Width + 8;
				else if (Title.IsNotEmpty())
					wd = AttributedTitle.Size.Width + 8;
			}
			catch (Exception e)
			{
				Log.Warning(e, "tbButton.MinWidth");
			}
			return wd;
		}

		/// <summary>
		/// The width the title and image need (MinWidth).
		/// </summary>
		public nfloat MinimumWidth
		{
			get { return MinWidth(); }
		}
		#endregion

		/// <summary>
		/// Draws the rect.
		/// </summary>
		/// <param name="dirtyRect">Dirty rect.</param>
		public override void DrawRect(CGRect dirtyRect)
		{
			try
			{
				using (new NSAutoreleasePool())
				{
					CGRect rcTemp = new CGRect(0, 0, 0, 0);
					CGRect rcPick = new CGRect(0, 0, 0, 0);
					
					CGRect rcSelf = Bounds;
					NSGraphicsContext graphics = NSGraphicsContext.CurrentContext;

					bool oldAntialias = graphics.ShouldAntialias;
					graphics.ShouldAntialias = true;

					NSImage fillImage = _newEnabledBgImage;
				
					// When no disabled background was set, it is filled with the enabled one, and
					// that assignment persists after this draw.
					if (DisableBackgroundImage == null)
						DisableBackgroundImage = EnableBackgroundImage;

					if(Enabled){
						if (IsMouseDown)
							fillImage = _newEnabledAlternateBgImage;
						else
							fillImage = _newEnabledBgImage;
					}else{
						fillImage = _newDisableBgImage;
					}

					// Background images are nine-part stretched to the current frame, so any
					// change in width or height drops all three cached images and rebuilds only
					// the one for the current state.
					if (_rtOldFrame.Width != Frame.Width || _rtOldFrame.Height != Frame.Height)
					{
						_rtOldFrame = Frame;
						fillImage = null;

						_newEnabledAlternateBgImage.DisposeEx();
						_newEnabledBgImage.DisposeEx();
						_newDisableBgImage.DisposeEx();

						_newEnabledAlternateBgImage = null;
						_newEnabledBgImage = null;
						_newDisableBgImage = null;
					}
					if (fillImage == null)
					{

						NSImage backgroundImage = null;
							if (Enabled)
							{
								if (IsMouseDown)
									backgroundImage = EnableAlternateImage;
								else
									backgroundImage = EnableBackgroundImage;
							}
							else
							{
								backgroundImage = DisableBackgroundImage;
							}
							// A missing pressed or disabled image falls back to the enabled
							// background; if that is also null, this stretch call throws and the
							// catch below logs it.
							if (backgroundImage == null)
								backgroundImage = EnableBackgroundImage;
						// The cache is filled lazily per state: enabled, pressed and disabled each
						// get their own stretched image the first time that state is drawn at this
						// size.
						fillImage = backgroundImage.GetNinePartImage(Frame, ImageSplit);

						if (Enabled)
						{
							if (IsMouseDown)
								_newEnabledAlternateBgImage = fillImage;
							else
								_newEnabledBgImage = fillImage;
						}
						else
						{
							_newDisableBgImage = fillImage;
						}

					}
					//draw button background
					rcTemp = new CGRect(0, 0, rcSelf.Width, rcSelf.Height).ToInt();

					if (!fillImage.Invalid())
						fillImage.Draw(rcTemp, rcTemp, CompositingOperation, 1, BackgroundImageIsReversal, _dictBackground);
					
					#region draw image
					nfloat x = 0, y = 0, left = 0;
					CGSize titleSize = AttributedTitle.Size;
					nfloat titleWidth = titleSize.Width + 4;

					NSImage image = !Enabled ? (DisableImage ?? Image) : Image;
					CGSize imageSize = image == null ? CGSize.Empty : image.Size;	//取得image的size

					if ((image != null) && ImagePosition != NSCellImagePosition.NoImage)
					{
						// This default places the image at the right edge, leaving 8 points when
						// there is a title; if that would go negative it is centred instead.
						x = rcSelf.Width - imageSize.Width - (Title.IsEmpty() ? 0 : 8);
						if (x < 0)
							x = (rcSelf.Width - imageSize.Width) / 2;

						switch (ImagePosition)
						{
							case NSCellImagePosition.ImageLeft:
								// The image and the title plus the 8-point gap are centred as a
								// group; with width 100, title 40 (36 plus 4) and image 16, x is
								// (100 - 40 - 16 - 8) / 2 = 18.
								x = (nfloat)(int)((rcSelf.Width - titleWidth - imageSize.Width - 8) / 2);
								break;
							case NSCellImagePosition.ImageRight:
								x = rcSelf.Width - imageSize.Width - (nfloat)(int)((rcSelf.Width - titleWidth - imageSize.Width - 8) / 2);
								break;
							case NSCellImagePosition.ImageOnly:
							case NSCellImagePosition.ImageOverlaps:
								x = (rcSelf.Width - imageSize.Width) / 2;
								break;
							default:
								break;
						}

						y = (nfloat)(int)((Frame.Height - imageSize.Height) / 2);
						rcTemp = new CGRect(x, y, imageSize.Width, imageSize.Height).ToInt();
						rcPick = new CGRect(0, 0, imageSize.Width, imageSize.Height);
						if (AllowsImageDarker && _blnMouseDown && _blnMouseEntered)
						{

							image.Draw(rcTemp, rcPick, NSCompositingOperation.PlusDarker, 1, true, _dictBackground);
						}
						else
						{
							image.Draw(rcTemp, rcPick, NSCompositingOperation.SourceOver, 1, true, _dictBackground);
						}
					}
					#endregion
					#region draw the title string
					if (Title.Length > 0)
					{
						CGRect rc = CGRect.Empty;

						y = (nfloat)(int)((rcSelf.Height - titleSize.Height) / 2);
						if (Image != null && ImagePosition != NSCellImagePosition.NoImage)
						{
							left = rcSelf.Width - 8 + Image.Size.Width - (nfloat)TitleRightOffset;
							switch (ImagePosition)
							{
								case NSCellImagePosition.ImageLeft:
									// The title starts after the image and an 8-point gap; with
									// the example above it begins at 18 + 16 + 8 = 42.
									x += Image.Size.Width + 8;
									left = titleWidth;
									break;
								case NSCellImagePosition.ImageRight:
									x -= titleWidth + 8;
									left = titleWidth + 4;
									break;
								default:
									break;
							}
							rc = new CGRect(x, y, left, rcSelf.Height);
						}
						else
						{
							rc = new CGRect((nfloat)TitleLeftOffset, y, rcSelf.Width - (nfloat)TitleRightOffset - (nfloat)TitleLeftOffset, rcSelf.Height);
						}

						// The cached text attributes are only created in AwakeFromNib, so buttons
						// made in code build them here on their first draw.
						if (_attrEnableText == null)
							_attrEnableText = getTextAttrible(TextColor);
						if (_attrDisableText == null)
							_attrDisableText = getTextAttrible(DisableTextColor);

						NSString nsTitle = new NSString(Title);
						if (this.Enabled)
							nsTitle.DrawString(rc.ToInt(), _attrEnableText);
						else
							nsTitle.DrawString(rc.ToInt(), _attrDisableText);
						nsTitle.Dispose();
					}
					#endregion
					#region startAnimation
					if (_blnHasAnimation)
					{
						rcSelf = Bounds;
						float startAngle = 0;
						float endAngle = 0;
						float radius = Radius;
						//NOTE: NSBezierPath angles are expressed in degrees.
						float degree = Value * 3.6f;
						CGPoint center = CGPoint.Empty;
						//自訂圓心位置及半徑
						if (ProgressIndicatorLeft == 0)
							x = rcSelf.Width / 2;
						else
							x = (nfloat)(ProgressIndicatorLeft + radius);
						center = new CGPoint(x, (rcSelf.Y + rcSelf.Height) / 2).ToInt();
						// This rect covers the arc plus the stroke on both sides and the full
						// height; Value and updateValue repaint only this area, and it stays empty
						// until the first animated draw, so nothing is invalidated before then.
						_rtOfProgress = new CGRect(x - (nfloat)radius - (nfloat)LineWidth, 0, (nfloat)(radius * 2 + LineWidth * 2), rcSelf.Height);
						// The arc starts at Angle plus the progress offset and always spans Radian
						// degrees, so it rotates as Value grows while keeping the same length;
						// with Angle 0, Value 25 and Radian 90 it is drawn from 90 to 180 degrees.
						startAngle = Angle + degree;
						endAngle = startAngle + Radian;
						using (NSBezierPath path = new NSBezierPath())
						{
							path.LineWidth = (nfloat)LineWidth;
							path.Flatness = 0.1F;
							path.AppendPathWithArc(center, (nfloat)radius, startAngle, endAngle);
							if (LineColor != null)
								LineColor.Set();
							path.Stroke();
						}
					}
					#endregion
					graphics.ShouldAntialias = oldAntialias;
					graphics.Dispose();
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "tbButton.DrawRect");
			}
		}

		public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton)
		{
			DrawMiddleBackground = drawMiddleBackground;
			ImageSplit = imageSplit;
			TextColor = textColor;
			DisableTextColor = disableTextColor;
			IsSpecialButton = isSpecialbutton;
		}

		public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, bool allowHandCursor)
		{
			DrawMiddleBackground = drawMiddleBackground;
			ImageSplit = imageSplit;
			TextColor = textColor;
			DisableTextColor = disableTextColor;
			IsSpecialButton = isSpecialbutton;
			AddHandCursor = allowHandCursor;
		}

		public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage)
		{
			EnableBackgroundImage = enableBgImage;
			DisableBackgroundImage = disableBgImage;
			EnableAlternateImage = enableAlternateBgImage;
			DrawMiddleBackground = drawMiddleBackground;
			ImageSplit = imageSplit;
			TextColor = textColor;
			DisableTextColor = disableTextColor;
			IsSpecialButton = isSpecialbutton;
		}

		public void SetStyle(bool drawMiddleBackground, string imageSplit, bool isSpecialbutton, NSImage buttonImage, NSImage disableButtonImage, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage)
		{
			EnableBackgroundImage = enableBgImage;
			DisableBackgroundImage = disableBgImage;
			EnableAlternateImage = enableAlternateBgImage;
			DrawMiddleBackground = drawMiddleBackground;
			ImageSplit = imageSplit;
			IsSpecialButton = isSpecialbutton;
			DisableImage = disableButtonImage;
			Image = buttonImage;
		}

		public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage, bool allowHandCursor)
		{
			EnableBackgroundImage = enableBgImage;
			EnableAlternateImage = enableAlternateBgImage;
			DisableBackgroundImage = disableBgImage;
			DrawMiddleBackground = drawMiddleBackground;
			ImageSplit = imageSplit;
			TextColor = textColor;
			DisableTextColor = disableTextColor;
			IsSpecialButton = isSpecialbutton;
			AddHandCursor = allowHandCursor;
		}

		public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage, bool allowHandCursor, NSImage buttonImage)
		{
			EnableBackgroundImage = enableBgImage;
			EnableAlternateImage = enableAlternateBgImage;
			DisableBackgroundImage = disableBgImage;
			DrawMiddleBackground = drawMiddleBackground;
			ImageSplit = imageSplit;
			TextColor = textColor;
			DisableTextColor = disableTextColor;
			IsSpecialButton = isSpecialbutton;
			AddHandCursor = allowHandCursor;
			Image = buttonImage;
		}

		public void ReSetStyle(NSColor textColor, NSImage enableBgImage, NSImage enableAlternateBgImage)
		{ 
			TextColor = textColor;
			EnableBackgroundImage = enableBgImage;
			EnableAlternateImage = enableAlternateBgImage;
			// Refresh is required here because the cached stretched images would otherwise keep
			// showing the previous backgrounds.
			Refresh();
		}

		public void SetAnimation(NSColor lineColor, nfloat indicatorLeft, float lineWidth, float radius, float radian)
		{
			HasAnimationStyle = true;
			ProgressIndicatorLeft = (float)indicatorLeft;
			LineColor = lineColor;
			LineWidth = lineWidth;
			Radius = radius;
			Radian = radian;
		}

		/// <summary>
		/// Starts the animation.
		/// </summary>
		public void StartAnimation()
		{
			
			// A previous animation thread and timer are cancelled and cleared first, so that only
			// one timer drives Value.
			if (_thdTimer != null)
			{
				_thdTimer.Cancel();
				_thdTimer = null;
			}
			if (_tmrAnimation != null)
			{
				_tmrAnimation.Invalidate();
				_tmrAnimation = null;
			}

			_blnHasAnimation = true;
            _thdTimer = new NSThread(this, new Selector("timerStart"), null);
			_thdTimer.Start();
		}

		/// <summary>
		/// Gets a value indicating whether this instance is animation.
		/// </summary>
		/// <value><c>true</c> if this instance is animation; otherwise, <c>false</c>.</value>
		public bool IsAnimation { get { return _blnHasAnimation; } }

		/// <summary>
		/// Gets or sets a value indicating whether this instance has initialize.
		/// </summary>
		/// <value><c>true</c> if this instance has initialize; otherwise, <c>false</c>.</value>
		public bool HasInitialize { get; set; }

		/// <summary>
		/// Timers the start.
		/// </summary>
		[Export("timerStart")]
		void timerStart()
		{
			try
			{
				// A zero Interval would make a timer fire continuously, so 0.02 seconds is used in
				// its place.
				if (Interval == 0)
					Interval = .02;
                Console.WriteLine("---------->timerStart.start");
                // The timer is created on the background thread started by StartAnimation, so it
                // joins that thread's current run loop; the loop below serves it until
                // StopAnimation or a new StartAnimation cancels this thread.
                _tmrAnimation = NSTimer.CreateScheduledTimer(Interval, this, new Selector("runAnimation"), null, true);
				// _runLoop is taken from this timer thread here, so StopAnimation's Stop acts on
				// the loop that holds the timer.
				_runLoop = NSRunLoop.Current.GetCFRunLoop();
				while (!NSThread.Current.IsCancelled)
					NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(Interval));
                Console.WriteLine("---------->timerStart.end");
			}
			catch (Exception e)
			{
				Log.Warning(e.ToString(), "tbButton.timerStart");
			}
		}

		/// <summary>
		/// Stops the animation.
		/// </summary>
		public void StopAnimation()
		{
			// Clearing the flag first makes any tick still pending add nothing, and the last
			// redraw below drops the arc.
			_blnHasAnimation = false;
			if (_runLoop != null)
				_runLoop.Stop();
			if (_thdTimer != null)
			{
				if (_thdTimer != null)
					_thdTimer.Cancel();
				if (_thdTimer != null)
					_thdTimer.Dispose();
				_thdTimer = null;
			}
			if (_tmrAnimation != null)
			{
				if (_tmrAnimation != null)
					_tmrAnimation.Invalidate();
				if (_tmrAnimation != null)
					_tmrAnimation.Dispose();
				_tmrAnimation = null;
			}
            this.NeedsDisplay = true;
		}
		[Export("updateValue")]
		void updateValue() 
		{ 
			if (!_rtOfProgress.IsEmpty)
				SetNeedsDisplayInRect(_rtOfProgress);
		}


		/// <summary>
		/// Runs the animation.
		/// </summary>
		[Export("runAnimation")]
		void RunAnimation()
		{
			// Each timer tick adds 1 to Value; at the default interval of 0.02 seconds one full 0
			// to 100 cycle takes about two seconds.
			if (_blnHasAnimation)
				Value++;
		}

        private void ReleaseDesignerOutlets() {
        }
    }
}
