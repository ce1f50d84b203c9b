/*
 * Builds new NSImage objects from existing ones by drawing offscreen. Each method sizes an output
 * image, calls LockFocus so drawing goes into it, sets up a clip path or transform, and draws the
 * source with DrawInRect. It may then stroke an outline before calling UnlockFocus. The variants
 * cover a light gray border, rounded corners, circular crops with an optional gray overlay or
 * background, rotation, and count badges drawn over a background. Most methods catch exceptions
 * and hand back the source image or null. Base64ConvertToNSImage uses the shared taskQueue object
 * so that the image is created on the main thread.
 */
using System;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using CoreImage;
using Foundation;
using Serilog;

namespace GarroVik {
	public class ImageHelper {

		/// <summary>
		/// Returns a same-size copy of sourceImage with its bounds stroked in ThemeColor.LightGray.
		/// A zero-size source yields an empty image with nothing drawn. There is no try block, so a
		/// null sourceImage throws to the caller.
		/// </summary>
		public static NSImage DrawLightGrayRect(NSImage sourceImage) {
			NSImage outImage = null;

			// The autorelease pool releases the temporary Cocoa objects created while drawing as
			// soon as the block ends.
			using (new NSAutoreleasePool()) {
				CGRect sourceRect = new CGRect(0, 0, sourceImage.Size.Width, sourceImage.Size.Height);
				CGSize orignSize = sourceRect.Size;
				CGSize newSize = new CGSize(orignSize.Width, orignSize.Height);

				outImage = new NSImage(newSize);
				if (!outImage.Size.IsEmpty) {
					outImage.LockFocus();
					sourceImage.DrawInRect(new CGRect(0, 0, newSize.Width, newSize.Height), new CGRect(0, 0, orignSize.Width, orignSize.Height), NSCompositingOperation.SourceOver, 1);

					ThemeColor.LightGray.Set();
					NSBezierPath.StrokeRect(sourceRect);

					outImage.UnlockFocus();
				}
			}

			return outImage;
		}


		/// <summary>
		/// Clips sourceImage to a hand-built rounded rectangle and draws it at its own size. The
		/// path starts at (radius, top) and runs clockwise, and each corner is a cubic curve whose
		/// two control points both sit on the rectangle's corner. With radius 10 on a 100x60 image,
		/// the top edge runs from x 10 to x 90 and then curves down to (100, 50).
		/// </summary>
		public static NSImage GetCornerImage(NSImage sourceImage, float radius) {

			NSImage outImage = null;
			using (new NSAutoreleasePool()) {
				float roundedRadius = radius;
				NSBezierPath bzPath = new NSBezierPath();
				CGRect sourceRect = new CGRect(0, 0, sourceImage.Size.Width, sourceImage.Size.Height);

				CGSize originSize = sourceRect.Size;
				CGSize thumbnailSize = new CGSize(originSize.Width, originSize.Height);

				outImage = new NSImage(thumbnailSize);
				if (!outImage.Size.IsEmpty) {
					outImage.LockFocus();

					bzPath.MoveTo(new CGPoint(roundedRadius, sourceRect.MaxY()));
					bzPath.LineTo(new CGPoint(sourceRect.MaxX() - roundedRadius, sourceRect.MaxY()));

					var topRightCP = new CGPoint(sourceRect.MaxX(), sourceRect.MaxY());
					bzPath.CurveTo(new CGPoint(sourceRect.MaxX(), sourceRect.MaxY() - roundedRadius), topRightCP, topRightCP);

					bzPath.LineTo(new CGPoint(sourceRect.MaxX(), sourceRect.MinY() + roundedRadius));

					var bottomRightCP = new CGPoint(sourceRect.MaxX(), sourceRect.MinY());
					bzPath.CurveTo(new CGPoint(sourceRect.MaxX() - roundedRadius, sourceRect.MinY()), bottomRightCP, bottomRightCP);

					bzPath.LineTo(new CGPoint(sourceRect.MinX() + roundedRadius, sourceRect.MinY()));

					var bottomLeftCP = new CGPoint(sourceRect.X, sourceRect.Y);
					bzPath.CurveTo(new CGPoint(sourceRect.MinX(), sourceRect.MinY() + roundedRadius), bottomLeftCP, bottomLeftCP);

					bzPath.LineTo(new CGPoint(sourceRect.MinX(), sourceRect.MaxY() - roundedRadius));

					var topLeftCP = new CGPoint(sourceRect.MinX(), sourceRect.MaxY());
					bzPath.CurveTo(new CGPoint(sourceRect.MinX() + roundedRadius, sourceRect.MaxY()), topLeftCP, topLeftCP);
					bzPath.ClosePath();

					bzPath.WindingRule = NSWindingRule.EvenOdd;
					bzPath.AddClip();
					sourceImage.DrawInRect(new CGRect(0, 0, thumbnailSize.Width, thumbnailSize.Height), new CGRect(0, 0, originSize.Width, originSize.Height), NSCompositingOperation.SourceOver, 1);

					outImage.UnlockFocus();

					bzPath.Stroke();
				}
				// The path is disposed even when the output size is empty and nothing was drawn.
				bzPath.Dispose();
			}

			return outImage;
		}
		
		/// <summary>
		/// Rotates about the image centre. For 90 and for angles from 180 to 270 (a negative angle
		/// counts from 360, so -90 is 270), the drawing rect swaps width and height and is offset by
		/// half their difference, so the swapped rect stays centred. Example: 200x100 gives origin
		/// (50,-50), size 100x200.
		/// </summary>
		public static NSImage GetRotateImage(NSImage image, float deg) {
			NSImage outImage = null;
			try {
				NSImage srcImage = image;
				CGSize orignSize = srcImage.Size;
				nfloat srcWidth = orignSize.Width;
				nfloat srcHeight = orignSize.Height;

				CGRect srcDrawRect = CGRect.Empty;
				// turn brings deg into the range 0 to 360: deg -450 gives (-90 + 360) % 360 = 270,
				// and deg 720 gives 0. turn only chooses the draw rect; the transform below
				// rotates by the raw deg.
				float turn = (deg % 360 + 360) % 360;
				if (turn == 90) {
					srcDrawRect = new CGRect(0.5f * (srcWidth - srcHeight), 0.5f * (srcHeight - srcWidth), srcHeight, srcWidth);
				} else if (turn <= 180) {
					srcDrawRect = new CGRect(0, 0, srcWidth, srcHeight);
				} else if (turn <= 270) {
					srcDrawRect = new CGRect(0.5f * (srcWidth - srcHeight), 0.5f * (srcHeight - srcWidth), srcHeight, srcWidth);
				} else if (turn <= 360) {
					srcDrawRect = new CGRect(0, 0, srcWidth, srcHeight);
				}

				// A zero-size source leaves outImage null.
				if (!srcImage.Size.IsEmpty) {
					// Between this LockFocus and UnlockFocus on the source, only the interpolation
					// and antialias settings are applied to the current context. The source is
					// unlocked before the output is drawn.
					srcImage.LockFocus();
					
					if(NSGraphicsContext.CurrentContext != null){
						NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.Medium;
						NSGraphicsContext.CurrentContext.ShouldAntialias = true;
					}

					srcImage.UnlockFocus();

					outImage = new NSImage(srcImage.Size);
					if (!outImage.Size.IsEmpty) {
						outImage.LockFocus();

						// The transform moves the origin to the canvas centre, rotates, and moves
						// back, so the rotation pivots about the centre of a canvas that keeps the
						// source's size.
						NSAffineTransform nsTrans = new NSAffineTransform();
						nsTrans.Translate(0.5f * orignSize.Width, 0.5f * orignSize.Height);
						nsTrans.RotateByDegrees(deg);
						nsTrans.Translate(-0.5f * orignSize.Width, -0.5f * orignSize.Height);
						nsTrans.Concat();

						srcImage.DrawInRect(srcDrawRect, new CGRect(0, 0, orignSize.Width, orignSize.Height), NSCompositingOperation.SourceOver, 1);

						outImage.UnlockFocus();
					}
					// After drawing, the reported size becomes the draw rect's size, so a
					// 90-degree turn of a 200x100 image reports 100x200.
					outImage.Size = new CGSize(srcDrawRect.Width, srcDrawRect.Height);
				}
			} catch (Exception ex) {
				// A failure is logged as a warning, and the method returns whatever outImage held
				// at that point, which may be null.
				Log.Warning(ex, "GetRotateImage error.");
			}

			return outImage;
		}

		/// <summary>
		/// Unlike the two-argument overload, this one sizes the output in pixels when the first
		/// representation is an NSBitmapImageRep. A 100x100-point image backed by a 200x200 bitmap
		/// gives a 200x200 output, with radius applied unscaled in that space. The outline is
		/// stroked in radiusColor over the clipped image.
		/// </summary>
		public static NSImage GetCornerImage(NSImage srcImage, float radius, NSColor radiusColor) {
			NSImage outImage = null;
			// An invalid image is handed back as it is, without drawing a copy.
			if (!srcImage.IsValid) {
				return srcImage;
			}
			try {
				
				CGSize srcSize = srcImage.Size;
				CGSize outSize = new CGSize(srcSize.Width, srcSize.Height);
				
				var rect = new CGRect(CGPoint.Empty, srcImage.Size);
				NSGraphicsContext context = NSGraphicsContext.CurrentContext;
				if (context != null) {
					context.SaveGraphicsState();
				}
				
				// Indexing an empty representation array throws, and the catch then returns
				// srcImage.
				var rep = srcImage.Representations()[0] as NSBitmapImageRep;
				if(rep != null){
					outSize = new CGSize(rep.PixelsWide, rep.PixelsHigh);
				}else{
					outSize = new CGSize(srcSize.Width, srcSize.Height);
				}
				
				outImage = new NSImage(outSize);
				if (!outImage.Size.IsEmpty) {
					outImage.LockFocus();
					if (context != null) {
						context.ImageInterpolation = NSImageInterpolation.Medium;
						context.ShouldAntialias = true;
					}

					// Draw rounded corners
					var roundedCornerPath = NSBezierPath.FromRoundedRect(new CGRect(0,0, outSize.Width, outSize.Height), radius, radius);
					roundedCornerPath.WindingRule = NSWindingRule.EvenOdd;
					roundedCornerPath.AddClip();

					// 将当前矩形内绘制image
					srcImage.DrawInRect(new CGRect(0, 0, outSize.Width, outSize.Height), rect, NSCompositingOperation.SourceOver, 1);
					
					radiusColor.Set();

					roundedCornerPath.Stroke();
					outImage.UnlockFocus();
					roundedCornerPath.Dispose();

					if (context != null) {
						context.RestoreGraphicsState();
					}
				}
			} catch (Exception) {
				// Any exception returns the source image instead of a partial result.
				outImage = srcImage;
			}

			return outImage;
		}


		/// <summary>
		/// The output is a square of side radius*2 with the source scaled into it and clipped to a
		/// circle, outlined in radiusColor when one is given.
		/// </summary>
		public static NSImage GetRoundImage(NSImage srcImage, float radius, NSColor radiusColor, NSImage bgImage) {
			NSImage outImage = null;
			if (!srcImage.IsValid) {
				return srcImage;
			}
			try {

				CGSize srcSize = srcImage.Size;
				CGSize outSize = new CGSize(srcSize.Width, srcSize.Height);
				NSGraphicsContext context = NSGraphicsContext.CurrentContext;
				bool shouldAntialias = false;
				if (context != null) {
					context.SaveGraphicsState();
				}

				// The source's aspect ratio is not kept: a 300x150 source with radius 20 is
				// squeezed into 40x40.
				outSize = new CGSize(radius * 2f, radius * 2f);

				outImage = new NSImage(outSize);
				if (!outImage.Size.IsEmpty) {
					outImage.LockFocus();
					if (context != null) {
						// The context's earlier antialias flag is remembered so it can be put back
						// after RestoreGraphicsState.
						shouldAntialias = context.ShouldAntialias;
						context.ImageInterpolation = NSImageInterpolation.Medium;
						context.ShouldAntialias = true;
					}
					var roundedCornerPath = new NSBezierPath();
					// A full 0 to 360 degree arc centred at (radius, radius) touches all four
					// edges of the square.
					roundedCornerPath.AppendPathWithArc(new CGPoint(radius, radius), radius, 0, 360);
					roundedCornerPath.WindingRule = NSWindingRule.EvenOdd;
					roundedCornerPath.AddClip();

					// 将当前矩形内绘制image
					CGRect outRect = CGRect.Empty;
					CGRect srcRect = CGRect.Empty;

					outRect = new CGRect(0, 0, outSize.Width , outSize.Height);
					srcRect = new CGRect(0, 0, srcSize.Width, srcSize.Height);
					srcImage.DrawInRect(outRect, srcRect, NSCompositingOperation.SourceOver, 1);
					if(radiusColor != null){
						radiusColor.Set();
						roundedCornerPath.Stroke();
					}
					outImage.UnlockFocus();
					roundedCornerPath.Dispose();

					// With a valid background, the result becomes a new canvas the size of
					// bgImage. The circle image is placed in its centre at integer coordinates,
					// and bgImage is then drawn on top with SourceOver. A 50x50 background with
					// radius 20 puts the 40x40 circle at (5, 5).
					if(!bgImage.Invalid()){
						srcSize = bgImage.Size;
						
						NSImage tmpImage = new NSImage(srcSize);
						if (!tmpImage.Size.IsEmpty) {
							tmpImage.LockFocus();

							outRect = new CGRect((srcSize.Width - outSize.Width)/2f, (srcSize.Height - outSize.Height) /2f, outSize.Width, outSize.Height).ToInt();
							srcRect = new CGRect(0, 0, outSize.Width, outSize.Height);
							outImage.DrawInRect(outRect, srcRect, NSCompositingOperation.SourceOver, 1);
						
							outRect = new CGRect(0, 0, srcSize.Width, srcSize.Height);
							srcRect = new CGRect(0, 0, srcSize.Width, srcSize.Height);
							bgImage.DrawInRect(outRect, srcRect, NSCompositingOperation.SourceOver, 1);
							tmpImage.UnlockFocus();
						}
						// outImage is replaced even when the background canvas is empty, and in
						// that case the result is that blank image.
						outImage = tmpImage;
					}
					if (context != null) {
						context.RestoreGraphicsState();
						context.ShouldAntialias = shouldAntialias;
					}
				}
			} catch {
				// Any exception returns srcImage unchanged.
				outImage = srcImage;
			}

			return outImage;
		}


		/// <summary>
		/// Shorthand for a 40x40 circle with a light gray outline.
		/// </summary>
		public static NSImage GetRoundImage(NSImage sourceImage, bool grayIcon = false){
			return GetRoundImage(sourceImage, 20, ThemeColor.LightGray, grayIcon);
		}		
		/// <summary>
		/// Uses the same circular crop as the overload above, but without a background. When
		/// grayIcon is set, the colour FromRgb(115, 115, 115, 0.6f) is filled over the circle after
		/// the outline, which covers the whole icon.
		/// </summary>
		public static NSImage GetRoundImage(NSImage sourceImage, float radius, NSColor radiusColor, bool grayIcon = false) {
			NSImage outImage = null;
			if (sourceImage.Invalid()) {
				return sourceImage;
			}
			try {

				CGSize orignSize = sourceImage.Size;
				CGSize thumbnailSize = new CGSize(orignSize.Width, orignSize.Height);
				NSGraphicsContext context = NSGraphicsContext.CurrentContext;
				bool shouldAntialias = false;
				if (context != null) {
					context.SaveGraphicsState();
				}

				thumbnailSize = new CGSize(radius * 2f, radius * 2f);

				outImage = new NSImage(thumbnailSize);
				if (!outImage.Size.IsEmpty) {
					outImage.LockFocus();
					if (context != null) {
						shouldAntialias = context.ShouldAntialias;
						context.ImageInterpolation = NSImageInterpolation.Medium;
						context.ShouldAntialias = true;
					}
					// Draw rounded corners
					var roundedCornerPath = new NSBezierPath();
					roundedCornerPath.AppendPathWithArc(new CGPoint(radius, radius), radius, 0, 360);
					roundedCornerPath.WindingRule = NSWindingRule.EvenOdd;
					roundedCornerPath.AddClip();

					// 将当前矩形内绘制image
					sourceImage.DrawInRect(new CGRect(0, 0, thumbnailSize.Width, thumbnailSize.Height), new CGRect(0, 0, orignSize.Width, orignSize.Height), NSCompositingOperation.SourceOver, 1);
					if(radiusColor != null){
						radiusColor.Set();
						roundedCornerPath.Stroke();
					}
					if(grayIcon){
						ThemeColor.FromRgb(115, 115, 115, 0.6f).Set();
						roundedCornerPath.Fill();
					}
					outImage.UnlockFocus();
					roundedCornerPath.Dispose();

					if (context != null) {
						context.RestoreGraphicsState();
						context.ShouldAntialias = shouldAntialias;
					}
				}
			} catch (Exception) {
				outImage = sourceImage;
			}

			return outImage;
		}
		
		/// <summary>
		/// The radius is scaled by rate = output width / 42. For example, a bitmap 84 pixels wide
		/// gives rate 2, so radius 6 becomes 12. Like the three-argument GetCornerImage, this uses
		/// pixel dimensions when the first representation is an NSBitmapImageRep.
		/// </summary>
		public static NSImage GetRadiusImage(NSImage sourceImage, float radius, NSColor radiusColor) {
			NSImage outImage = null;
			if (!sourceImage.IsValid) {
				return sourceImage;
			}
			try {
				var rate = sourceImage.Size.Width / 42f;
				

				CGSize orignSize = sourceImage.Size;
				CGSize thumbnailSize = new CGSize(orignSize.Width, orignSize.Height);
				NSGraphicsContext context = NSGraphicsContext.CurrentContext;
				if (context != null) {
					context.SaveGraphicsState();
				}
				
				

				var rep = (sourceImage.Representations()[0] as NSBitmapImageRep);
				if(rep != null){
					thumbnailSize = new CGSize(rep.PixelsWide, rep.PixelsHigh);
				}else{
					thumbnailSize = new CGSize(orignSize.Width, orignSize.Height);
				}

				outImage = new NSImage(thumbnailSize);

				rate = (thumbnailSize.Width / 42f);
				if (!outImage.Size.IsEmpty) {
					outImage.LockFocus();
					if (context != null) {
						context.ImageInterpolation = NSImageInterpolation.Medium;
						context.ShouldAntialias = true;
					}

					CGRect rect = new CGRect(0, 0, thumbnailSize.Width, thumbnailSize.Height);

					// Draw rounded corners
					var roundedCornerPath = new NSBezierPath();
					roundedCornerPath.AppendPathWithRoundedRect(rect, (radius * rate), (radius * rate));
					roundedCornerPath.WindingRule = NSWindingRule.EvenOdd;

					roundedCornerPath.AddClip();
					// 将当前矩形内绘制image
					sourceImage.DrawInRect(new CGRect(0, 0, thumbnailSize.Width, thumbnailSize.Height), new CGRect(0, 0, orignSize.Width, orignSize.Height), NSCompositingOperation.SourceOver, 1);
					// A null radiusColor throws here, and the catch then returns sourceImage.
					radiusColor.Set();

					roundedCornerPath.Stroke();
					outImage.UnlockFocus();
					roundedCornerPath.Dispose();

					if (context != null) {
						context.RestoreGraphicsState();
					}
				}
			} catch (Exception) {
				outImage = sourceImage;
			}

			return outImage;
		}

		/// <summary>
		/// Builds centred text attributes for the badge numbers. The caller owns the returned
		/// dictionary and disposes it.
		/// </summary>
		private static NSMutableDictionary GetTipCountImageAttribute(NSObject colorValue, NSObject fontValue){
			NSMutableDictionary attr = new NSMutableDictionary();
			NSMutableParagraphStyle paragragh = new NSMutableParagraphStyle();
			paragragh.Alignment = NSTextAlignment.Center;
            attr.SetValueForKey(colorValue, NSStringAttributeKey.ForegroundColor);
            attr.SetValueForKey(fontValue, NSStringAttributeKey.Font);
			attr.SetValueForKey(paragragh, NSStringAttributeKey.ParagraphStyle);
			return attr;
		}
		
		/// <summary>
		/// Draws backgroupImage at its own size and centres the count on it. Counts above 10 use a
		/// 10-point font and all others 11, and counts above 99 show "N" instead of digits. For
		/// example, 7 draws "7" at 11 points and 150 draws "N" at 10 points.
		/// </summary>
		public static NSImage GetTipCountImage(NSImage backgroupImage, int tipCount, NSColor textColor) {
			NSImage retImage = null;
			using (new NSAutoreleasePool()) {
                try{
					NSImage redPoint = backgroupImage;
					CGSize bgSize = redPoint.Size;
					NSMutableDictionary countDictc = null;
					CGRect rectAll = CGRect.Empty;
					CGRect rectPic = CGRect.Empty;

					retImage = new NSImage(bgSize);
					if (!retImage.Size.IsEmpty) {
						retImage.LockFocus();
						rectPic = new CGRect(0, 0, bgSize.Width, bgSize.Height);
				
						rectAll = new CGRect(0, 0, bgSize.Width, bgSize.Height);
						redPoint.Draw(rectAll, rectPic, NSCompositingOperation.SourceOver, 1, true, null);

						countDictc = GetTipCountImageAttribute(textColor, ThemeFont.SystemFontOfSize((tipCount>10)?10:11));
						NSString strCount = new NSString(tipCount > 99?"N":tipCount.ToString());
						CGSize strSize = strCount.StringSize(countDictc);
						// The origin is offset by half the leftover width and height so the
						// string's box is centred. Unlike the other overload, it is not rounded to
						// integers.
						CGPoint pt = new CGPoint(rectAll.X+(bgSize.Width-strSize.Width)/2, rectAll.Y+(bgSize.Height-strSize.Height)/2);
						strCount.DrawString(pt, countDictc);

						retImage.UnlockFocus();
						strCount.Dispose();
						countDictc?.Dispose();
						// The caller's background image is disposed here, so it must not be used
						// after this call.
						redPoint?.Dispose();
						redPoint = null;
						countDictc = null;
					}
				}
				catch(Exception ex)
				{
					// The warning is logged and retImage is returned as it stands, which is null
					// if the exception came before it was created.
					Log.Warning(ex, "GetTipCountImage error.");
				}
			}
			return retImage;
		}
		
		/// <summary>
		/// Draws the same badge as the overload above, using the TipRed.png resource as background
		/// and white text, with the text origin rounded to integers by ToInt.
		/// </summary>
		public static NSImage GetTipCountImage(int tipCount) {
			NSImage retImage = null;
			using (new NSAutoreleasePool()) {
                try{
					NSImage redPoint = ResourcesHelper.GetImage("TipRed.png");
					CGSize bgSize = redPoint.Size;
					NSMutableDictionary countDictc = null;
					CGRect rectAll = CGRect.Empty;
					CGRect rectPic = CGRect.Empty;

					retImage = new NSImage(bgSize);
					if (!retImage.Size.IsEmpty) {
						retImage.LockFocus();
						rectPic = new CGRect(0, 0, bgSize.Width, bgSize.Height);
				
						rectAll = new CGRect(0, 0, bgSize.Width, bgSize.Height);
						redPoint.Draw(rectAll, rectPic, NSCompositingOperation.SourceOver, 1, true, null);

						countDictc = GetTipCountImageAttribute(ThemeColor.White, ThemeFont.SystemFontOfSize((tipCount>10)?10:11));
						NSString strCount = new NSString(tipCount > 99?"N":tipCount.ToString());
						CGSize strSize = strCount.StringSize(countDictc);
						CGPoint pt = new CGPoint(rectAll.X+(bgSize.Width-strSize.Width)/2, rectAll.Y+(bgSize.Height-strSize.Height)/2).ToInt();
						strCount.DrawString(pt, countDictc);

						retImage.UnlockFocus();
						strCount.Dispose();
						countDictc?.Dispose();
						redPoint?.Dispose();
						redPoint = null;
						countDictc = null;
					}
				}
				catch(Exception ex)
				{
					Log.Warning(ex, "GetTipCountImage error.");
				}
			}
			return retImage;
		}


		/// <summary>
		/// Returns null for empty input, for strings of 10 characters or fewer, for data that
		/// decodes to no bytes, for an image reported invalid, and when decoding throws.
		/// </summary>
		public static NSImage Base64ConvertToNSImage(string strValue) {
			NSImage outImg = null;
			try {
				if (!strValue.IsEmpty() && strValue.Length > 10) {
					byte[] bts = strValue.FromBase64String();
					if (bts != null && bts.Length >0) {
						var data = NSData.FromArray(bts);
						//需要设置成主线程显示，否者图片显示的位置会偏移
						taskQueue.InvokeOnMainThread(()=>{
							outImg = data.ToImage();
							if (outImg.Invalid()) {
								outImg = null;
							}
						});
					}
				}
			} catch (Exception ex) {
				Log.Warning(ex, "SaveBase64String file error.");
			}
			return outImg;
		}

		/// <summary>
		/// A shared NSObject used only as the receiver for InvokeOnMainThread calls.
		/// </summary>
		private static NSObject taskQueue = new NSObject();
	}
}
