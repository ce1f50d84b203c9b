/*
 * A view that draws a centered image and a centered, tail-truncated title, and can act as a
 * button. A tracking area sized to the bounds reports mouse enter and exit. When IsButton is set,
 * mouse down marks the view as pressed, leaving the view clears the press, and mouse up raises
 * Activated only if the view is still pressed and the pointer is inside. Pressing, hover and
 * selection changes each request a redraw.
 */
using System;
using Xamarin.Mac;
using Foundation;
using AppKit;
using System.Drawing;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// TBIV iew.
	/// </summary>
	[Register("tbIView")]
	public class tbIView : NSView,IControl {
		/// <summary>
		/// 触发事件
		/// </summary>
		public event EventHandler Activated;

		/// <summary>
		/// 关联数据对象
		/// </summary>
		public object Object{ get; set; }

		/// <summary>
		/// 标题
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// 颜色
		/// </summary>
		public NSColor TextColor{ get; set; }

		NSFont _font;
		/// <summary>
		/// Falls back to the theme's regular system font the first time it is read without a value.
		/// </summary>
		public NSFont Font {
			get{ 
				if (_font == null) {
					_font = ThemeFont.SystemFontRegular;
				}
				return _font;
			}
			set{ _font = value;}
		}

		/// <summary>
		/// 是否按钮
		/// </summary>
		public bool IsButton { get; set; }

		NSDictionary _imgAttr;

		bool _blnMouseDown;
		bool IsMouseDown { 
			get { 
				return _blnMouseDown;
			}
			set{ 
				if (_blnMouseDown != value) {
					_blnMouseDown = value;
					NeedsDisplay = true;
				}
			}
		}

		bool _blnMouseEnterd;
		bool IsMouseEnted { 
			get { 
				return _blnMouseEnterd;
			}
			set { 
				if (_blnMouseEnterd != value) {
					_blnMouseEnterd = value;
					NeedsDisplay = true;
				}
			}
		}

		/// <summary>
		/// Built on the first draw that has a title and kept afterward, so it holds TextColor and
		/// Font as they were at that moment.
		/// </summary>
		NSDictionary _textAttr;

		NSColor _selectedTextColor = ThemeColor.White;
		public NSColor SelectedTextColor{ 
			set{ 
				_selectedTextColor = value;

			}
			get{ 
				return _selectedTextColor;
			}
		}

		NSColor _normalTextColor = ThemeColor.Black;
		public NSColor NormalTextColor{ 
			set{ 
				_normalTextColor = value;
			}
			get{ 
				return _normalTextColor;
			}
		}

		bool _isSelected;
		public bool IsSelected
		{ 
			get { return _isSelected; }
			set{ 
				if (_isSelected != value) {
					_isSelected = value;
					NeedsDisplay = true;
				}
				// Deselecting always clears the pressed state, even when the view was already
				// unselected.
				if (!value) {
					this.IsMouseDown = false;
				}
			}
		}

		/// <summary>
		/// 选中图片
		/// </summary>
		NSImage _selectedImage;
		public NSImage SelectedImage{ 
			get{ 
				return _selectedImage;	
			} 
			set{  
				_selectedImage = value;
			}
		}
		/// <summary>
		/// 非选择图片
		/// </summary>
		NSImage _normalImage;
		public NSImage NormalImage {
			get { 
				return _normalImage;
			}
			set{ 
				_normalImage = value;
				NeedsDisplay = true;
			}
		}

		#region IControl implementation

		public string ControlType {
			get { 
				return "Button";
			}
		}

		#endregion

		#region Constructors

		public tbIView()
		{
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public tbIView(IntPtr handle) : base(handle)
		{

		}

		#endregion

		#region public Method



		#endregion

		NSTrackingArea _trackingArea;
		/// <summary>
		/// Created on demand from the current bounds; setting it to null makes the next read build
		/// a new one.
		/// </summary>
		NSTrackingArea TrackingArea
		{
			get {
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea (this.Bounds, 
						NSTrackingAreaOptions.MouseEnteredAndExited |
						NSTrackingAreaOptions.MouseMoved |
						NSTrackingAreaOptions.ActiveInActiveApp |
						NSTrackingAreaOptions.ActiveAlways |
						NSTrackingAreaOptions.InVisibleRect, this, null);
				}
				return _trackingArea;
			}set{ 
				_trackingArea = value;
			}
		}

		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			// The old area is removed before the field is cleared, so the getter rebuilds the area
			// from the current bounds and only one area stays registered.
			this.RemoveTrackingArea (TrackingArea);
			this.TrackingArea = null;
			this.AddTrackingArea (TrackingArea);
		}

		#region Private Methods

		/// <summary>
		/// Draws the view.
		/// </summary>
		/// <param name="dirtyRect">Dirty rect.</param>
		public override void DrawRect(CoreGraphics.CGRect dirtyRect)
		{System.Console.WriteLine ("DrawRect in tbIView");
			try {
				using(new NSAutoreleasePool()){
					var x = this.Bounds;
					var img = NormalImage;
					if (IsSelected && SelectedImage != null) {
						img = SelectedImage;
					}
					if (img != null) {
						var size = img.Size;
						var nimgFrom = new CoreGraphics.CGRect (0, 0, size.Width, size.Height);
						nfloat absX;
						nfloat absY;
						nfloat toWid;
						nfloat toHei;
						// Each axis is clamped independently without keeping proportions. Example
						// with bounds 40x40 and a 60x20 image: x 0 and width 40, so the image is
						// squeezed; y (40-20)/2 = 10 and height 20.
						if (size.Width > x.Width) {//图的宽大于绘制范围
							absX = 0;
							toWid = x.Width;
						} else {
							absX = (int)((x.Width - size.Width) / 2);
							toWid = size.Width;
						}
						if (size.Height > x.Height) {//图的高大于绘制范围
							absY = 0;
							toHei = x.Height;
						} else {
							absY = (int)((x.Height - size.Height) / 2);
							toHei = size.Height;
						}
						CoreGraphics.CGRect nimgTo = new CoreGraphics.CGRect (absX, absY, toWid, toHei);
						if (_imgAttr == null) {
							_imgAttr = new NSDictionary ();
						}
						// A button image is drawn slightly faded at 0.8 alpha and at full opacity
						// while pressed; non-button views are always opaque.
						float alpha = 0.8f;
						if (!IsButton || _blnMouseDown) {
							alpha = 1f;
						}
						img.Draw (nimgTo, nimgFrom, NSCompositingOperation.SourceOver, (nfloat)alpha, true, _imgAttr);
					}

					if (Title.IsNotEmpty ()) {
						if (_textAttr == null) {
							_textAttr = getTextAttrible ();
						}
						using (var str = new NSAttributedString (Title, _textAttr)) {
							CoreGraphics.CGSize size = str.Size;
							// Extra height of the string beyond the font's ascender plus
							// descender. Half of it shifts the title so its glyphs look centered,
							// in the direction that matches the view's flipped coordinates.
							nfloat baselineOffset = size.Height -(Font.Ascender + (nfloat)Math.Abs (Font.Descender));
							nfloat y = (x.Height - size.Height) / 2;
							if (IsFlipped) {
								y -= baselineOffset / 2;
							} else {
								y += baselineOffset / 2;
							}

							str.DrawInRect (new CoreGraphics.CGRect (x.X, y, x.Width, size.Height));
						}
					}
				}
			}catch(Exception ex){
				Log.Warning (ex, "tbIView.DrawRect");
			}
		}

		private NSMutableDictionary getTextAttrible()
		{
			var mp = new NSMutableParagraphStyle ();
			mp.Alignment = NSTextAlignment.Center;
			mp.LineBreakMode =NSLineBreakMode.TruncatingTail;

			var arrTemp =  new NSMutableDictionary () {
				{ NSStringAttributeKey.ForegroundColor, TextColor ?? ThemeColor.Black},
				{ NSStringAttributeKey.ParagraphStyle, mp },
				{ NSStringAttributeKey.Font, Font},
			};

			return arrTemp;
		}



		public override void MouseDown(NSEvent theEvent)
		{
			// Only button views consume the press; other views forward it to the default handling.
			if (!IsButton) {
				base.MouseDown (theEvent);
				return;
			}
			IsMouseDown = true;
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			this.IsMouseEnted = true;
			base.MouseEntered (theEvent);
		}
		public override void MouseExited(NSEvent theEvent)
		{
			this.IsMouseEnted = false;
			// Leaving the view cancels a press, so a release outside the view cannot raise
			// Activated.
			this.IsMouseDown = false;
			base.MouseExited (theEvent);
		}

		public override void MouseUp(NSEvent theEvent)
		{
			// All four conditions must hold: pressed, acting as a button, pointer still inside,
			// and at least one subscriber.
			if (_blnMouseDown && IsButton && 
				_blnMouseEnterd && Activated != null) {
				Activated (this, new System.EventArgs ());
			}
			IsMouseDown = false;
			base.MouseUp (theEvent);
		}


		#endregion
	}
}
