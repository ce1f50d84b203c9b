/*
 * A text field that paints its own content instead of relying on the cell: an optional image and
 * the string value are laid out by Alignment and ImagePosition. IsSelected chooses between the
 * normal and selected image and text color. Text attributes are cached per state and dropped when
 * the matching color changes, so the next DrawRect rebuilds them.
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
	/// TBIL abel.
	/// </summary>
	[Register("tbILabel")]
	public class tbILabel : NSTextField,IControl {

		/// <summary>
		/// 图片是否显示在文字左边
		/// </summary>
		public NSCellImagePosition ImagePosition { get; set; }
		/// <summary>
		/// 是否支持多行
		/// </summary>
		public bool MultiLine { get; set; }

		/// <summary>
		/// 关联数据对象
		/// </summary>
		public object TagObject { get; set; }

		/// <summary>
		/// 是否是选中状态
		/// </summary>
		bool _isSelected;
		/// <summary>
		/// Changing selection requests a redraw because the image and text attributes both depend
		/// on it.
		/// </summary>
		public bool IsSelected
		{ 
			get { return _isSelected; }
			set{ 
				if (_isSelected != value) {
					_isSelected = value;
					this.NeedsDisplay = true;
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
				this.NeedsDisplay = true;
			}
		}
		/// <summary>
		/// 设置字体颜色
		/// </summary>
		/// <value>The color of the selected text.</value>
		/// 

		NSColor _selectedTextColor = NSColor.ControlHighlight;
		public NSColor SelectedTextColor{ 
			set{ 
				// Clearing the cached selected attributes makes the next selected draw rebuild
				// them with the new color.
				if (_selectedTextColor != value) {
					_selectedTextAttr = null;
				}
				_selectedTextColor = value;
			}
			get{ 
				return _selectedTextColor;
			}
		}

		NSColor _normalTextColor = ThemeColor.Black;
		public NSColor NormalTextColor{ 
			set{ 
				// Same cache reset as SelectedTextColor, for the unselected text attributes.
				if (_normalTextColor != value) {
					_normalTextAttr = null;
				}
				_normalTextColor = value;
			}
			get{ 
				return _normalTextColor;
			}
		}

		NSDictionary _imgAttr;

		/// <summary>
		/// Lazily built by getTextAttrible on the first draw in each state and reused until the
		/// matching color setter clears it.
		/// </summary>
		NSMutableDictionary _selectedTextAttr;
		NSMutableDictionary _normalTextAttr;

		#region IControl implementation

		public string ControlType {
			get { 
				return "Label";
			}
		}

		#endregion

		#region Constructors

		public tbILabel()
		{
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public tbILabel(IntPtr handle) : base(handle)
		{

		}

		#endregion

		#region public Method



		#endregion

		#region Private Methods

		/// <summary>
		/// Draws the view.
		/// </summary>
		/// <param name="dirtyRect">Dirty rect.</param>
		public override void DrawRect(CoreGraphics.CGRect dirtyRect)
		{
			using (new Foundation.NSAutoreleasePool ()) {
				try{
					// Layout uses the frame size; origins are computed relative to the view
					// itself.
					var x = Frame;
					var img = NormalImage;
					var size = CoreGraphics.CGSize.Empty;
					var gap = 5f;
					if (IsSelected) {
						img = SelectedImage;
					}

					if (img != null) {
						size = img.Size;
					}

					// Combined width of image and text, used to position the pair as one block.
					var wid = size.Width +AttributedStringValue.Size.Width;

					nfloat absX;
					nfloat absY;
					nfloat absX2 = 0;

					// Example with frame width 100, wid 40 and gap 5: Left gives 5, Right gives
					// 100 - 40 - 10 = 50, and Center gives (100 - 40 - 5) / 2 = 27.5, truncated to
					// 27.
					switch (Alignment) {
					case NSTextAlignment.Left:
						absX = gap;
						break;
					case NSTextAlignment.Right:
						absX = x.Width - wid - gap * 2;
						break;
					case NSTextAlignment.Center:
						absX = (int)((x.Width - wid - gap) / 2);
						break;
					default:
						absX = 0;
						break;
					}

					if (img != null) {
						var namgFrom = new CoreGraphics.CGRect (0, 0, size.Width, size.Height);
						var nImgTo = CoreGraphics.CGRect.Empty;

						// Centers the image vertically, truncating to whole points.
						absY = (int)((x.Height - size.Height) / 2);

						// For any ImagePosition other than left or right, absX2 stays 0 and the
						// image is drawn at the left edge.
						if (ImagePosition == NSCellImagePosition.ImageLeft) {
							absX2 = absX;
						} else if(ImagePosition == NSCellImagePosition.ImageRight) {
							// When image plus text plus gap overflows the frame, the image is
							// pinned flush to the right edge instead of following the text.
							if (wid + gap > x.Width) {
								absX2 = x.Width - size.Width;
							} else {
								absX2 = absX + AttributedStringValue.Size.Width + gap;
							}
						}

						nImgTo = new CoreGraphics.CGRect (absX2, absY, size.Width, size.Height);
						if (_imgAttr == null) {
							_imgAttr = new NSDictionary ();
						}
						img.Draw (nImgTo.ToInt (), namgFrom, NSCompositingOperation.SourceOver, 1f, true, _imgAttr);
					}
						
					var text = StringValue;
					if (text.IsNotEmpty ()) {
						using (var str = new NSString (text)) {
							NSMutableDictionary arrAttr = null;
							if (IsSelected) {
								if (_selectedTextAttr == null) {
									_selectedTextAttr = getTextAttrible (SelectedTextColor);
								}
								arrAttr = _selectedTextAttr;
							} else {
								if (_normalTextAttr == null) {
									_normalTextAttr = getTextAttrible (NormalTextColor);
								}
								arrAttr = _normalTextAttr;
							}

							CoreGraphics.CGRect nTextTo;

							// Multi-line text ignores the image layout and fills the whole bounds,
							// wrapping and truncating its last visible line.
							if (MultiLine) {
								nTextTo = Bounds;
							} else if (img != null) {
								if (ImagePosition == NSCellImagePosition.ImageLeft) {
									// With the image on the left, the text starts 5 points after
									// it; otherwise the text starts at the block origin and the
									// image sits after it.
									absX2 = absX + size.Width + 5;
								} else {
									absX2 = absX;
								}

								absY = (int)((x.Height - AttributedStringValue.Size.Height) / 2);
								// The text width is the bounds width less the image width, and its
								// height is one line of the attributed string.
								nTextTo = new CoreGraphics.CGRect (absX2, absY, Bounds.Width - size.Width, AttributedStringValue.Size.Height).ToInt ();
							} else {
								nTextTo = Bounds;
							}

							if (MultiLine) {
								str.DrawString (nTextTo, NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.TruncatesLastVisibleLine, arrAttr);
							} else {
								AppKit.NSStringDrawing_NSString.DrawInRect (str, nTextTo, arrAttr);
							}
						}
					}

				}catch(Exception ex){
					Log.Warning (ex, "tbILabel.DrawRect");
				}
			}
		}

		/// <summary>
		/// Copies the cell's alignment and line break mode into a paragraph style, so the custom
		/// drawing follows the same settings. If an exception occurs, the dictionary is returned
		/// with whatever keys were set before it.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSObject textColor)
		{
			var mdicAttribute = new NSMutableDictionary ();
			try{


				var mp = new NSMutableParagraphStyle ();
				mp.Alignment = (Cell).Alignment;
				mp.LineBreakMode =(Cell).LineBreakMode;

				mdicAttribute.SetValueForKey (textColor, NSStringAttributeKey.ForegroundColor);
				mdicAttribute.SetValueForKey (mp, NSStringAttributeKey.ParagraphStyle);
				mdicAttribute.SetValueForKey (Font, NSStringAttributeKey.Font);
			}catch(Exception ex){
				Log.Warning (ex, "getTextAttrible");
			}
			return mdicAttribute;
		}
		#endregion
	}
}
