/*
 * Static AppKit helpers that each build a new NSImage by locking focus on a fresh canvas,
 * optionally clipping to a rounded or circular path or applying a rotation transform, drawing the
 * source scaled onto the canvas, then stroking a border, filling a tint or drawing text before
 * unlocking. The rounded and circular variants check the input first and return the source
 * unchanged when it is invalid or when drawing throws, while the rotate and count-badge helpers
 * log the exception and return whatever was built, possibly null. The round and radius variants
 * save the context that is current at call time before drawing and restore it afterwards. The
 * class also converts byte-valued and packed integer colours to NSColor and decodes base64 text
 * into an image.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	public class ImageHelper
	{
		public ImageHelper ()
		{
		}

		/// <summary>
		/// Used only as the object whose InvokeOnMainThread runs image creation in
		/// Base64ConvertToNSImage.
		/// </summary>
		static Foundation.NSObject _invoker = new Foundation.NSObject ();

		/// <summary>
		/// Returns a same-size copy of the image with a one-path light gray outline stroked along
		/// its full bounds; a zero-size source yields an empty image with nothing drawn.
		/// </summary>
		public static NSImage DrawLightGrayRect (NSImage sourceImage)
		{
			NSImage imgDestination = null;
			using (var pool = new NSAutoreleasePool ()) {
				var rect_source = new CGRect ((nfloat)0.0f, (nfloat)0.0f, sourceImage.Size.Width, sourceImage.Size.Height);
				CGSize sourceSize = rect_source.Size;
				var sizeDestination = new CGSize (sourceSize.Width, sourceSize.Height);
				imgDestination = new NSImage (sizeDestination);
				// An empty canvas cannot take focus, so the blank image is returned before
				// LockFocus.
				if (imgDestination.Size.IsEmpty) {
					return imgDestination;
				}
				imgDestination.LockFocus ();
				sourceImage.DrawInRect (new CGRect (0, 0, sizeDestination.Width, sizeDestination.Height), new CGRect (0, 0, sourceSize.Width, sourceSize.Height), NSCompositingOperation.SourceOver, 1.0f);
				(GarroVik.ThemeColor.LightGray).Set ();
				NSBezierPath.StrokeRect (rect_source);
				imgDestination.UnlockFocus ();
			}
			return imgDestination;
		}

		/// <summary>
		/// Clips a same-size canvas to a rectangle with rounded corners of radius points and draws
		/// the source inside it, so pixels outside the corner curves stay transparent.
		/// </summary>
		public static NSImage GetCornerImage (NSImage sourceImage, float radius)
		{
			float defaultCornerRadius = radius;
			NSImage imgDestination = null;
			using (var pool = new NSAutoreleasePool ()) {
				using (NSBezierPath bezierPath = new NSBezierPath ()) {
					var rect_source = new CGRect ((nfloat)0.0f, (nfloat)0.0f, sourceImage.Size.Width, sourceImage.Size.Height);
					CGSize sourceSize = rect_source.Size;
					var sizeDestination = new CGSize (sourceSize.Width, sourceSize.Height);
					imgDestination = new NSImage (sizeDestination);
					if (imgDestination.Size.IsEmpty) {
						return imgDestination;
					}
					imgDestination.LockFocus ();
					// The path runs clockwise from the top edge; each CurveTo ends radius points
					// along the next edge and puts both control points on the rectangle's corner,
					// which gives a curve bulging toward that corner.
					bezierPath.MoveTo (new CGPoint ((nfloat)defaultCornerRadius, rect_source.MaxY ()));
					bezierPath.LineTo (new CGPoint (rect_source.MaxX () - (nfloat)defaultCornerRadius, rect_source.MaxY ()));
					CGPoint maxxy = new CGPoint (rect_source.MaxX (), rect_source.MaxY ());
					bezierPath.CurveTo (new CGPoint (rect_source.MaxX (), rect_source.MaxY () - (nfloat)defaultCornerRadius), maxxy, maxxy);
					bezierPath.LineTo (new CGPoint (rect_source.MaxX (), rect_source.MinY () + (nfloat)defaultCornerRadius));
					CGPoint maxxminxy = new CGPoint (rect_source.MaxX (), rect_source.MinY ());
					bezierPath.CurveTo (new CGPoint (rect_source.MaxX () - (nfloat)defaultCornerRadius, rect_source.MinY ()), maxxminxy, maxxminxy);
					bezierPath.LineTo (new CGPoint (rect_source.MinX () + (nfloat)defaultCornerRadius, rect_source.MinY ()));
					CGPoint minxminxy = new CGPoint (rect_source.X, rect_source.Y);
					bezierPath.CurveTo (new CGPoint (rect_source.MinX (), rect_source.MinY () + (nfloat)defaultCornerRadius), minxminxy, minxminxy);
					bezierPath.LineTo (new CGPoint (rect_source.MinX (), rect_source.MaxY () - (nfloat)defaultCornerRadius));
					CGPoint minxmaxxy = new CGPoint (rect_source.MinX (), rect_source.MaxY ());
					bezierPath.CurveTo (new CGPoint (rect_source.MinX () + (nfloat)defaultCornerRadius, rect_source.MaxY ()), minxmaxxy, minxmaxxy);

					bezierPath.ClosePath ();
					// With a single closed outline, even-odd and nonzero fill the same region, so
					// the clip is the rounded shape.
					bezierPath.WindingRule = NSWindingRule.EvenOdd;
					bezierPath.AddClip ();
					sourceImage.DrawInRect (new CGRect (0, 0, sizeDestination.Width, sizeDestination.Height), new CGRect (0, 0, sourceSize.Width, sourceSize.Height), NSCompositingOperation.SourceOver, 1.0f);
					imgDestination.UnlockFocus ();
					bezierPath.Stroke ();
				}
			}
			return imgDestination;
		}

		/// <summary>
		/// Rotates the image by deg about its centre on a canvas of the source's size and returns
		/// it, or null when the source is empty or drawing throws.
		/// </summary>
		public static NSImage GetRotateImage (NSImage image, float deg)
		{
			NSImage imgDestination = null;
			try {
				NSImage imgSource = image;
				//产生旋转后的点
				CGSize size = imgSource.Size;
				nfloat width = size.Width;
				nfloat height = size.Height;
				CGRect rectDraw = CGRect.Empty;
				// For 90 and for angles from 180 to 270 (a negative angle counts from 360, so -90
				// is 270) the draw rect swaps width and height and is centred on the same midpoint;
				// for example a 200x100 image gets a 100x200 rect at (50, -50).
				float turn = (deg % 360 + 360) % 360;
				// A turn of exactly 90 swaps width and height like the 180 to 270 range; other
				// turns up to 180, and those above 270, draw at the original size.
				if (turn == 90) {
					rectDraw = new CGRect ((nfloat)0.5 * (width - height), (nfloat)0.5 * (height - width), height, width);
				} else if (turn <= 180) {
					rectDraw = new CGRect ((nfloat)0, (nfloat)0, width, height);
				} else if (turn <= 270) {
					rectDraw = new CGRect ((nfloat)0.5 * (width - height), (nfloat)0.5 * (height - width), height, width);
				} else if (turn <= 360) {
					rectDraw = new CGRect ((nfloat)0, (nfloat)0, width, height);
				}
				if (!imgSource.Size.IsEmpty) {
					// Focus is taken on the source only to set interpolation and antialiasing on
					// the context current while it is locked.
					imgSource.LockFocus ();
					if (NSGraphicsContext.CurrentContext != null) { //高保真模式
						NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.Medium;
						NSGraphicsContext.CurrentContext.ShouldAntialias = true;
					}
					imgSource.UnlockFocus ();

					imgDestination = new NSImage (imgSource.Size);
					if (!imgDestination.Size.IsEmpty) {
						imgDestination.LockFocus ();
						//从坐标原点移动到需要旋转点
						NSAffineTransform transForm = new NSAffineTransform ();
						// Translate, rotate, translate back: the composed transform rotates about
						// the canvas centre, e.g. (100, 50) for a 200x100 image, rather than about
						// the origin.
						transForm.Translate ((nfloat)0.5 * size.Width, (nfloat)0.5 * size.Height); //从坐标原点移动到需要旋转点
						transForm.RotateByDegrees (deg);
						transForm.Translate ((nfloat)(-0.5) * size.Width, (nfloat)(-0.5) * size.Height); //旋转后坐标原点移动到需要绘制的坐标点
						// Concat applies the transform to the focused destination canvas, so it
						// affects only the DrawInRect that follows.
						transForm.Concat ();

						imgSource.DrawInRect (rectDraw, new CGRect ((nfloat)0, (nfloat)0, size.Width, size.Height), NSCompositingOperation.SourceOver, 1.0f);
						imgDestination.UnlockFocus ();
					}
					// The returned image reports the draw rect's size, so a quarter-turned 200x100
					// image is labelled 100x200 while its canvas was drawn at 200x100.
					imgDestination.Size = new CGSize (width: rectDraw.Width, height: rectDraw.Height);
				}
			} catch (Exception error) {
				Log.Warning (error, "tbCommon.GetRotateImage");
			}
			return imgDestination;
		}

		/// <summary>
		/// Clips the image to a rounded rectangle of the given radius and strokes the outline in
		/// radiusColor; on an invalid source or any exception the source itself is returned.
		/// </summary>
		public static NSImage GetCornerImage (NSImage srcImage, float radius, NSColor radiusColor)
		{
			NSImage imgDestination = null;
			if (!srcImage.IsValid) {
				return srcImage;
			}
			try {
				CGSize sourceSize = srcImage.Size;
				CGSize pixels = new CGSize (sourceSize.Width, sourceSize.Height);

				CGRect rectSrc = new CGRect (CGPoint.Empty, srcImage.Size);

				var currentContext = NSGraphicsContext.CurrentContext;
				if (currentContext != null) {
					currentContext.SaveGraphicsState ();
				}
				// When the first representation is a bitmap the canvas uses its pixel dimensions,
				// so a 100x100-point image backed by 200x200 pixels gives a 200x200 result;
				// otherwise the point size is used.
				NSBitmapImageRep rep = srcImage.Representations () [0] as NSBitmapImageRep;
				if (rep != null) {
					pixels = new CGSize (rep.PixelsWide, rep.PixelsHigh);
				} else {
					pixels = new CGSize (sourceSize.Width, sourceSize.Height);
				}
				imgDestination = new NSImage (pixels);
				if (!imgDestination.Size.IsEmpty) {

					imgDestination.LockFocus ();
					if (currentContext != null) {
						currentContext.ImageInterpolation = NSImageInterpolation.Medium;
						currentContext.ShouldAntialias = true;
					}
					// The radius is applied in canvas units, so on a pixel-sized canvas it is in
					// pixels, not source points.
					NSBezierPath bezier = NSBezierPath.FromRoundedRect (new CGRect (0, 0, pixels.Width, pixels.Height), radius, radius);
					bezier.WindingRule = NSWindingRule.EvenOdd;
					bezier.AddClip ();
					// The source is drawn over the whole canvas, which may be larger in pixels
					// than its point size, so it fills the clip.
					srcImage.DrawInRect (new CGRect (0, 0, pixels.Width, pixels.Height), rectSrc, NSCompositingOperation.SourceOver, 1.0f);
					radiusColor.Set ();
					bezier.Stroke ();
					imgDestination.UnlockFocus ();
					bezier.Dispose ();

					if (currentContext != null) {
						currentContext.RestoreGraphicsState ();
					}
				}
			} catch (Exception) {
				imgDestination = srcImage;
			}
			return imgDestination;
		}

		/// <summary>
		/// Draws the source scaled into a 2*radius square clipped to a circle, optionally ringed in
		/// radiusColor; if bgImage is valid the circle is then placed centred on a bgImage-sized
		/// canvas with bgImage drawn over it.
		/// </summary>
		public static NSImage GetRoundImage (NSImage srcImage, float radius, NSColor radiusColor, NSImage bgImage)
		{
			NSImage imgDestination = null;
			if (!srcImage.IsValid) {
				return srcImage;
			}
			try {
				CGSize sourceSize = srcImage.Size;
				CGSize pixels = new CGSize (sourceSize.Width, sourceSize.Height);
				var currentContext = NSGraphicsContext.CurrentContext;
				// Keeps the context's antialias flag so it can be put back after drawing forces it
				// on.
				bool antialias = false;
				if (currentContext != null) {
					currentContext.SaveGraphicsState ();
				}
				// The output size comes from the radius alone; the source is stretched into it
				// whatever its aspect ratio.
				pixels = new CGSize (radius * 2, radius * 2);
				imgDestination = new NSImage (pixels);
				if (!imgDestination.Size.IsEmpty) {

					imgDestination.LockFocus ();
					if (currentContext != null) {
						antialias = currentContext.ShouldAntialias;
						currentContext.ImageInterpolation = NSImageInterpolation.Medium;
						currentContext.ShouldAntialias = true;
					}
					NSBezierPath bezier = new NSBezierPath ();
					bezier.AppendPathWithArc (new CGPoint (radius, radius), radius, 0f, 360f);
					bezier.WindingRule = NSWindingRule.EvenOdd;
					bezier.AddClip ();
					CGRect rectDest = CGRect.Empty;
					CGRect rectSrc = CGRect.Empty;
					rectDest = new CGRect (0f, 0.0f, pixels.Width, pixels.Height);
					rectSrc = new CGRect (0f, 0.0f, sourceSize.Width, sourceSize.Height);
					srcImage.DrawInRect (rectDest, rectSrc, NSCompositingOperation.SourceOver, 1.0f);
					// A null radiusColor skips the ring, leaving only the clipped circle.
					if (radiusColor != null) {
						radiusColor.Set ();
						bezier.Stroke ();
					}
					imgDestination.UnlockFocus ();
					bezier.Dispose ();


					if (!NSImageExtension.Invalid (bgImage)) {
						sourceSize = bgImage.Size;
						NSImage fullBgImage = new NSImage (sourceSize);
						if (!fullBgImage.Size.IsEmpty) {

							fullBgImage.LockFocus ();
							// Centring example: a 100x100 background and radius 20 give a 40x40
							// circle placed at (30, 30); ToInt is applied to that rect.
							rectDest = ((new CGRect ((sourceSize.Width - pixels.Width) / 2, (sourceSize.Height - pixels.Height) / 2, pixels.Width, pixels.Height)).ToInt ());
							rectSrc = new CGRect ((nfloat)0, (nfloat)0.0f, pixels.Width, pixels.Height);
							imgDestination.DrawInRect (rectDest, rectSrc, NSCompositingOperation.SourceOver, 1.0f);
							rectDest = new CGRect ((nfloat)0, (nfloat)0.0f, sourceSize.Width, sourceSize.Height);
							rectSrc = new CGRect ((nfloat)0, (nfloat)0.0f, sourceSize.Width, sourceSize.Height);
							// The background is drawn after the circle with SourceOver, so its
							// opaque pixels cover the circle and only its transparent areas let
							// the circle show.
							bgImage.DrawInRect (rectDest, rectSrc, NSCompositingOperation.SourceOver, 1.0f);
							fullBgImage.UnlockFocus ();
						}
						// The composed background-sized image replaces the bare circle as the
						// result.
						imgDestination = fullBgImage;
					}
					if (currentContext != null) {
						currentContext.RestoreGraphicsState ();
						currentContext.ShouldAntialias = antialias;
					}
				}
			} catch {
				imgDestination = srcImage;
			}
			return imgDestination;
		}


		/// <summary>
		/// Shortcut for a 20-point-radius circle ringed in the theme's light gray.
		/// </summary>
		public static NSImage GetRoundImage (NSImage sourceImage, bool grayIcon = false)
		{
			return GetRoundImage (sourceImage, 20f, GarroVik.ThemeColor.LightGray, grayIcon);
		}

		/// <summary>
		/// Same circular clip and optional ring as the overload above without a background;
		/// grayIcon additionally washes the whole circle with translucent gray.
		/// </summary>
		public static NSImage GetRoundImage (NSImage sourceImage, float radius, NSColor radiusColor, bool grayIcon = false)
		{
			NSImage imgDestination = null;
			// Unlike the other round and corner variants, validity is checked through the Invalid
			// extension, so the source is returned whenever that check fails.
			if (NSImageExtension.Invalid (sourceImage)) {
				return sourceImage;
			} else {
				try {
					CGSize sourceSize = sourceImage.Size;
					CGSize pixels = new CGSize (sourceSize.Width, sourceSize.Height);
					var currentContext = NSGraphicsContext.CurrentContext;
					bool antialias = false;
					if (currentContext != null) {
						currentContext.SaveGraphicsState ();
					}
					pixels = new CGSize (radius * 2, radius * 2);
					imgDestination = new NSImage (pixels);
					if (!imgDestination.Size.IsEmpty) {
						imgDestination.LockFocus ();
						if (currentContext != null) {
							antialias = currentContext.ShouldAntialias;
							currentContext.ImageInterpolation = NSImageInterpolation.Medium;
							currentContext.ShouldAntialias = true;
						}
						NSBezierPath bezier = new NSBezierPath ();
						bezier.AppendPathWithArc (new CGPoint (radius, radius), radius, 0f, 360f);
						bezier.WindingRule = NSWindingRule.EvenOdd;
						bezier.AddClip ();
						sourceImage.DrawInRect (new CGRect (0, 0, pixels.Width, pixels.Height), new CGRect (0, 0, sourceSize.Width, sourceSize.Height), NSCompositingOperation.SourceOver, 1.0f);
						if (radiusColor != null) {
							radiusColor.Set ();
							bezier.Stroke ();
						}
						// The gray fill runs after the ring stroke, so the translucent gray
						// (115,115,115 at 0.6 alpha) dims both the picture and the ring.
						if (grayIcon) {
							ImageHelper.NSColorFromRgb (115, 115, 115, 0.6f).Set ();
							bezier.Fill ();
						}
						imgDestination.UnlockFocus ();
						bezier.Dispose ();

						if (currentContext != null) {
							currentContext.RestoreGraphicsState ();
							currentContext.ShouldAntialias = antialias;
						}
					}
				} catch (Exception avp) {
					imgDestination = sourceImage;
				}
			}
			return imgDestination;
		}

		/// <summary>
		/// Rounds the corners with a radius scaled to the canvas width, so the same radius argument
		/// gives proportionally the same rounding at any resolution.
		/// </summary>
		public static NSImage GetRadiusImage (NSImage sourceImage, float radius, NSColor radiusColor)
		{
			NSImage imgDestination = null;
			if (!sourceImage.IsValid) {
				return sourceImage;
			} else {
				try {
					nfloat maxSize = sourceImage.Size.Width / 42;
					var iconSize = sourceImage.Size;
					CGSize pixels = new CGSize (iconSize.Width, iconSize.Height);
					var currentContext = NSGraphicsContext.CurrentContext;
					if (currentContext != null) {
						currentContext.SaveGraphicsState ();
					}

					NSBitmapImageRep rep = sourceImage.Representations () [0] as NSBitmapImageRep;
					if (rep != null) {
						pixels = new CGSize (rep.PixelsWide, rep.PixelsHigh);
					} else {
						pixels = new CGSize (iconSize.Width, iconSize.Height);
					}
					imgDestination = new NSImage (pixels);
					// The scale is recomputed from the pixel width, replacing the point-based
					// value set before: e.g. an 84-pixel-wide bitmap and radius 5 give corners of
					// 5 * 84 / 42 = 10.
					maxSize = pixels.Width / 42;
					if (!imgDestination.Size.IsEmpty) {
						imgDestination.LockFocus ();
						if (currentContext != null) {
							currentContext.ImageInterpolation = NSImageInterpolation.Medium;
							currentContext.ShouldAntialias = true;
						}
						var rectFile = new CGRect (0f, 0.0f, pixels.Width, pixels.Height);
						NSBezierPath bezier = new NSBezierPath ();
						bezier.AppendPathWithRoundedRect (rectFile, radius * maxSize, radius * maxSize);
						bezier.WindingRule = NSWindingRule.EvenOdd;
						bezier.AddClip ();

						sourceImage.DrawInRect (new CGRect (0, 0, pixels.Width, pixels.Height), new CGRect (0, 0, iconSize.Width, iconSize.Height), NSCompositingOperation.SourceOver, 1.0f);
						radiusColor.Set ();
						bezier.Stroke ();

						imgDestination.UnlockFocus ();
						bezier.Dispose ();
						if (currentContext != null) {
							currentContext.RestoreGraphicsState ();
						}
					}
				} catch (Exception avp) {
					imgDestination = sourceImage;
				}
			}
			return imgDestination;
		}

		/// <summary>
		/// Builds the string attributes used for the badge number: the given colour and font with
		/// centred paragraph alignment.
		/// </summary>
		static NSMutableDictionary getTextAttrible (NSObject textColor, NSObject font)
		{
			//text writing settings
			NSMutableDictionary dictionaryAttr = new NSMutableDictionary ();
			NSMutableParagraphStyle paraStyle = new NSMutableParagraphStyle ();
			paraStyle.Alignment = NSTextAlignment.Center;

			//text color
			dictionaryAttr.SetValueForKey (textColor, NSStringAttributeKey.ForegroundColor);
			//text size
			dictionaryAttr.SetValueForKey (font, NSStringAttributeKey.Font);
			//Align
			dictionaryAttr.SetValueForKey (paraStyle, NSStringAttributeKey.ParagraphStyle);

			return dictionaryAttr;
		}

		/// <summary>
		/// Draws tipCount centred over the background image at the background's size; counts above
		/// 99 show as "99", and the font is 10 points when the count is above 10, otherwise 11.
		/// </summary>
		public static NSImage GetTipCountImage (NSImage backgroupImage, int tipCount, NSColor textColor)
		{
			NSImage imgDestination = null;
			using (var pool = new NSAutoreleasePool ()) {
				try {
					NSImage nsimageSrc = backgroupImage;
					CGSize sourceSize = nsimageSrc.Size;
					NSMutableDictionary textAttr = null;
					NSDictionary hints = null;

					CGRect rectDest = CGRect.Empty;
					CGRect rectSrc = CGRect.Empty;

					imgDestination = new NSImage (sourceSize);
					if (!imgDestination.Size.IsEmpty) {
						imgDestination.LockFocus ();

						rectSrc = new CGRect (0.0f, 0.0f, sourceSize.Width, sourceSize.Height);
						rectDest = new CGRect (0.0f, 0.0f, sourceSize.Width, sourceSize.Height);
						nsimageSrc.Draw (rectDest, rectSrc, NSCompositingOperation.SourceOver, 1.0f, true, hints);

						// Example: tipCount 10 uses 11 points, 11 uses 10 points, and 150 draws
						// "99" at 10 points.
						textAttr = getTextAttrible (textColor, ThemeFont.SystemFontOfSize (tipCount > 10 ? 10 : 11));

						var strNumber = new NSString (tipCount > 99 ? "99" : tipCount.ToString ());
						CGSize nsStringSize = strNumber.StringSize (textAttr);
						// Centring uses the measured string size, so a 20x20 badge and a 7x13
						// string draw at (6.5, 3.5).
						CGPoint drawPosition = new CGPoint (rectDest.X + (sourceSize.Width - nsStringSize.Width) / 2f, rectDest.Y + (sourceSize.Height - nsStringSize.Height) / 2f);
						strNumber.DrawString (drawPosition, textAttr);

						imgDestination.UnlockFocus ();
						strNumber.Dispose ();
						if (textAttr != null) {
							textAttr.Dispose ();
						}
						if (hints != null) {
							hints.Dispose ();
						}
						if (nsimageSrc != null) {
							// The background passed in is disposed here, so callers must not use
							// that image after this call.
							nsimageSrc.Dispose ();
						}

						hints = null;
						nsimageSrc = null;
						textAttr = null;
					}
				} catch (Exception error) {
					Log.Warning (error, "TBTableViewDataSourceForDevice.getTipCountImage");
				}
			}
			return imgDestination;
		}

		/// <summary>
		/// Same badge drawing as the overload above, using the bundled number-tip.png background
		/// and white text, with the text position passed through ToInt.
		/// </summary>
		public static NSImage GetTipCountImage (int tipCount)
		{
			NSImage imgDestination = null;
			using (var pool = new NSAutoreleasePool ()) {
				try {
					NSImage nsimageSrc = ResourcesHelper.GetImage ("number-tip.png");
					CGSize sourceSize = nsimageSrc.Size;
					NSMutableDictionary textAttr = null;
					NSDictionary hints = null;
					CGRect rectDest = CGRect.Empty;
					CGRect rectSrc = CGRect.Empty;
					imgDestination = new NSImage (sourceSize);
					if (!imgDestination.Size.IsEmpty) {
						imgDestination.LockFocus ();
						rectSrc = new CGRect (0, 0, sourceSize.Width, sourceSize.Height);
						rectDest = new CGRect (0, 0, sourceSize.Width, sourceSize.Height);
						nsimageSrc.Draw (rectDest, rectSrc, NSCompositingOperation.SourceOver, 1.0f, true, hints);
						textAttr = getTextAttrible (ThemeColor.White, ThemeFont.SystemFontOfSize (tipCount > 10 ? 10 : 11));
						var strNumber = new NSString (tipCount > 99 ? "99" : tipCount.ToString ());
						CGSize nsStringSize = strNumber.StringSize (textAttr);
						CGPoint drawPosition = (new CGPoint (rectDest.X + (sourceSize.Width - nsStringSize.Width) / 2f, rectDest.Y + (sourceSize.Height - nsStringSize.Height) / 2f)).ToInt ();
						strNumber.DrawString (drawPosition, textAttr);
						imgDestination.UnlockFocus ();
						strNumber.Dispose ();
						if (textAttr != null) {
							textAttr.Dispose ();
						}
						if (hints != null) {
							hints.Dispose ();
						}
						if (nsimageSrc != null) {
							nsimageSrc.Dispose ();
						}
						hints = null;
						nsimageSrc = null;
						textAttr = null;
					}
				} catch (Exception error) {
					Log.Warning (error, "TBTableViewDataSourceForDevice.getTipCountImage");
				}
			}
			return imgDestination;
		}

		/// <summary>
		/// Decodes base64 text into an image; returns null for empty or short input (10 characters
		/// or fewer), for an empty decode, for an image that fails the Invalid check, or after
		/// logging an exception.
		/// </summary>
		public static NSImage Base64ConvertToNSImage (string strValue)
		{
			NSImage img = null;
			try {
				if (!strValue.IsEmpty () && strValue.Length > 10) {
					byte[] bytes = strValue.FromBase64String ();
					if (bytes != null && bytes.Length > 0) {
						NSData data = NSData.FromArray (bytes);
						// Only the NSImage construction runs on the main thread;
						// InvokeOnMainThread waits for the block, so img is set before it is
						// returned.
						_invoker.InvokeOnMainThread (() => {
							img = data.ToImage ();
							if (img.Invalid ()) {
								img = null;
							}
						});
					}
				}
			} catch (Exception error) {
				Log.Warning (error, "AirHelper.ConvertToImage");
			}
			return img;
		}

		/// <summary>
		/// Converts 0–255 channel values to device RGB fractions, e.g. 115 becomes 115 / 255 ≈
		/// 0.451; if creation throws, the error is logged and null is returned.
		/// </summary>
		public static NSColor NSColorFromRgb (int red, int green, int blue, float alpha = 1f)
		{
			NSColor color = null;
			try {
				color = NSColor.FromDeviceRgba (red / 255f, green / 255f, blue / 255f, alpha);
			} catch (Exception error) {
				Log.Warning (error, "ImageHelper.NSColorFromRgb r: {0}, g: {1}, b: {2}, a:{3}", red, green, blue, alpha);
			}
			return color;
		}

		/// <summary>
		/// Reads a packed 0xRRGGBB value: 0x336699 gives red 51, green 102 and blue 153, each then
		/// divided by 255; bits above the low 24 are ignored and alpha is always 1.
		/// </summary>
		public static NSColor NSColorFromInt (int colorValue)
		{
			float blue = colorValue & 0xFF;
			float green = (colorValue & 0xFF00) >> 8;
			float red = (colorValue & 0xFF0000) >> 16;
			return NSColor.FromRgba ((nfloat)red / 255f, green / 255f, blue / 255f, 1);
		}
	}
}
