/*
 * Draws a progress arc onto a copy of an icon, cuts rectangles out of images, and stretches skin
 * images by slicing them into three or nine pieces, so that fixed caps keep their size while the
 * middle scales to a target size. Each drawing method creates a new NSImage, brackets its drawing
 * with LockFocus and UnlockFocus on it, and copies source rectangles into it with DrawInRect or
 * Draw. The slicing methods return a null or zero-size source as it is. The string overloads take
 * a split string, documented as left|top|right|bottom, and read it through SplitHelper before
 * using the same geometry as the numeric overloads. The other members load images from resources,
 * files or data, copy images through TIFF, write JPEG or PNG files, and rotate images about their
 * centre.
 */
using System;
using System.Drawing;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    public static class NSImageExtension
    {
        /// <summary>
        /// Strokes a 2-point arc over a copy of image and returns the copy, with value read as a
        /// percentage at 3.6 degrees per unit. A null image gives null, and an empty one gives its
        /// copy without disposing the original.
        /// </summary>
        public static NSImage ToDrawRoundProgress(this NSImage image, int value, NSColor outlineColor = null)
        {
            // The copy is taken first because the caller's image is disposed below, so all drawing
            // goes onto the copy.
            NSImage drawImage = image?.Copy() as NSImage;

            try
            {
                if (drawImage != null)
                {
                    if (!drawImage.Size.IsEmpty)
                    {
                        // Only a non-empty copy reaches this line, so the caller's image is
                        // disposed only in that case and must not be used after the call.
                        image.Dispose();

                        var drawSize = drawImage.Size;

                        //圆心
                        CGPoint cgPoint = CGPoint.Empty;

                        //进度
                        var sweepRatio = value * 3.6f;
                        // Example: value 25 gives a sweepRatio of 90 and an xAngle of 0, so the
                        // arc runs clockwise from 90 degrees (the top in unflipped coordinates) to
                        // 0 (the right), a quarter circle. Value 100 gives an xAngle of -270, a
                        // full turn.
                        var xAngle = (90 - sweepRatio);

                        // The radius comes from the width alone, so on a non-square image the arc
                        // fits the width, not the height.
                        var radius = drawSize.Width / 2;

                        //保存原始状态
                        var context = NSGraphicsContext.CurrentContext;
                        // The context's antialias flag is saved here and written back after
                        // drawing, so the caller's setting survives this call.
                        var shouldAntialias = false;
                        if (context != null)
                        {
                            shouldAntialias = context.ShouldAntialias;
                            context.ShouldAntialias = true;
                        }

                        if (outlineColor == null)
                        {
                            outlineColor = ThemeColor.FromRgb(79, 142, 232);
                        }

                        //开始绘画
                        drawImage.LockFocus();
                        // The centre is half the copy's size, passed through ToInt, for example
                        // (16,16) for a 32×32 icon.
                        cgPoint = new CGPoint(drawSize.Width / 2, drawSize.Height / 2).ToInt();

                        using (NSBezierPath path = new NSBezierPath())
                        {
                            path.LineWidth = 2;

                            // A low flatness makes AppKit approximate the curve with more
                            // segments, so the arc looks smoother.
                            path.Flatness = 0.1f;

                            // A 2-point line is centred on the path, so a radius of radius - 1
                            // keeps the outer edge of the stroke on the image border. For a
                            // 32-wide image the path lies at 15 and the stroke covers 14 to 16.
                            path.AppendPathWithArc(cgPoint, radius - 1, 90, xAngle, true);

                            // Set makes outlineColor the current stroke color of the focused copy,
                            // so it must come before Stroke.
                            outlineColor.Set();
                            path.Stroke();
                        }

                        // This closes the LockFocus above; drawing into the copy ends here.
                        drawImage.UnlockFocus();

                        //恢复状态
                        if (context != null)
                        {
                            context.ShouldAntialias = shouldAntialias;
                            context.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while drawing is only logged, and the copy is still returned, possibly
                // without the arc.
                Log.Warning(ex, "ToDrawRoundProgress Error");
            }

            return drawImage;
        }


        /// <summary>
        /// A null or empty key gives null without calling ResourcesHelper; any other key is looked
        /// up by ResourcesHelper.GetImage.
        /// </summary>
        public static NSImage LocalImage(this string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            return ResourcesHelper.GetImage(key);
        }

        /// <summary>
        /// Unlike the one-argument overload, this does no empty check. It passes subPath first and
        /// key second to ResourcesHelper.GetFile and hands the result straight to the NSImage file
        /// constructor.
        /// </summary>
        public static NSImage LocalImage(this string key, string subPath)
        {
            return new NSImage(ResourcesHelper.GetFile(subPath,key));
        }

        /// <summary>
        /// The key is checked with the IsEmpty extension, and hdImage, true by default, is passed
        /// to ResourcesHelper unchanged.
        /// </summary>
        public static NSImage LocalGifImage(this string key, bool hdImage = true)
        {
            if (key.IsEmpty())
            {
                return null;
            }

            return ResourcesHelper.GetResourceGifImage(key, hdImage);
        }


        /// <summary>
        /// Returns a resource file path rather than an image, always passing true as the second
        /// argument of GetImageFile.
        /// </summary>
        public static string LocalImageFile(this string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            return ResourcesHelper.GetImageFile(key, true);
        }

        /// <summary>
        /// 拆分图片
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="splitImage">left|top|right|bottom</param>
        /// <returns></returns>
        public static NSImage GetPartImage(this NSImage sourceImage, string splitImage)
        {
            // Copies one rectangle of the source into a new image whose size is the split's Right
            // and Bottom; here those two values act as width and height, not insets. Example:
            // split 10|20|50|40 on a 100×100 source copies the source rectangle at (10,20) of size
            // 50×40 into a new 50×40 image. With Right 150 the source width is clamped to 100 but
            // the target stays 150 wide, so the piece is stretched.
            var image = sourceImage;

            if (sourceImage != null)
            {
                if (!sourceImage.Size.IsEmpty)
                {
                    // Objects autoreleased while drawing are released when this block ends.
                    using (new NSAutoreleasePool())
                    {
                        var splitHelper = new SplitHelper(splitImage);
                        // drawSize is read only to clamp the source rectangle to the image.
                        var drawSize = sourceImage.Size;

                        var drawRect = new CGRect(0, 0, splitHelper.Right, splitHelper.Bottom);

                        var imageRect = new CGRect(splitHelper.Left, splitHelper.Top,
                            splitHelper.Right > drawSize.Width ? drawSize.Width : splitHelper.Right,
                            splitHelper.Bottom > drawSize.Height ? drawSize.Height : splitHelper.Bottom);

                        image = new NSImage(drawRect.Size);
                        image.LockFocus();
                        // DrawInRect takes the target rectangle first and the source rectangle
                        // second, composited with SourceOver at full opacity.
                        sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);

                        image.UnlockFocus();
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Null-safe: true only for a non-null image whose own IsValid is true.
        /// </summary>
        public static bool IsValid(this NSImage imageObject)
        {
            return imageObject != null && imageObject.IsValid;
        }

        public static NSImage GetFifteenPartImage(this NSImage sourceImage, CGRect drawBound, string splitImage)
        {
            // Builds an image of drawBound's size from pairs of rectangles that SplitHelper
            // computes from the split string and drawBound. Each ImageRects[i] of the source is
            // drawn into DrawRects[i]. The loop counts ImageRects, so DrawRects needs at least as
            // many entries.
            var image = sourceImage;

            if (sourceImage != null)
            {
                if (!sourceImage.Size.IsEmpty)
                {
                    using (new NSAutoreleasePool())
                    {
                        var splitHelper = new SplitHelper(splitImage, drawBound);
                        var drawRect = CGRect.Empty;
                        var imageRect = CGRect.Empty;

                        var drawSize = sourceImage.Size;

                        image = new NSImage(drawBound.Size);
                        image.LockFocus();

                        for (int i = 0; i < splitHelper.ImageRects.Length; i++)
                        {
                            drawRect = splitHelper.DrawRects[i];
                            imageRect = splitHelper.ImageRects[i];

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        image.UnlockFocus();
                    }
                }
            }

            return image;
        }

        public static NSImage GetNinePartImage(this NSImage sourceImage, CGRect drawBound, string splitImage)
        {
            // Nine-slice stretch to drawBound's size. The four corners are copied at their own
            // size, the edges stretch along one axis, and the centre stretches both ways. A corner
            // is drawn only when both of its insets are positive, an edge only when its inset is
            // positive, and the centre always. Only drawBound's width and height are used, not its
            // origin.
            var image = sourceImage;

            // Here the pool also wraps the null and size checks, and it releases objects
            // autoreleased while drawing when the block ends.
            using (new NSAutoreleasePool())
            {
                if (sourceImage != null)
                {
                    if (!sourceImage.Size.IsEmpty)

                    {
                        //创建九宫格
                        var splitHelper = new SplitHelper(splitImage);
                        var drawRect = CGRect.Empty;
                        var imageRect = CGRect.Empty;

                        // drawBound2 is only read, so its width and height are always drawBound's.
                        var drawBound2 = drawBound;
                        var drawSize = sourceImage.Size;

                        // Every piece below is placed against the canvas's width and height and
                        // cut against the source's drawSize. Example: a 30×30 source with split
                        // 10|10|10|10 and a 100×60 bound.
                        image = new NSImage(drawBound.Size);
                        image.LockFocus();

                        //四角
                        //左上
                        if (splitHelper.Left > 0 && splitHelper.Top > 0)
                        {
                            // The corner at the origin uses the same rectangle in source and
                            // target, so it is copied 1:1 at Left×Top.
                            drawRect = new CGRect(0, 0, splitHelper.Left, splitHelper.Top);
                            imageRect = new CGRect(0, 0, splitHelper.Left, splitHelper.Top);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //左
                        if (splitHelper.Left > 0)
                        {
                            // Edge pieces use Top as the y offset, the same as the corners and
                            // the centre, so the pieces line up even when Top and Bottom differ.
                            drawRect = new CGRect(0, splitHelper.Top, splitHelper.Left,
                                drawBound2.Height - splitHelper.Top - splitHelper.Bottom);
                            imageRect = new CGRect(0, splitHelper.Top, splitHelper.Left,
                                drawSize.Height - splitHelper.Top - splitHelper.Bottom);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //左下
                        if (splitHelper.Left > 0 && splitHelper.Bottom > 0)
                        {
                            // This corner is anchored at Height - Bottom in each image, so it
                            // follows the target height but keeps its size. In the example, source
                            // y 20 goes to target y 50.
                            drawRect = new CGRect(0, drawBound2.Height - splitHelper.Bottom, splitHelper.Left,
                                splitHelper.Bottom);
                            imageRect = new CGRect(0, drawSize.Height - splitHelper.Bottom, splitHelper.Left,
                                splitHelper.Bottom);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //下
                        if (splitHelper.Bottom > 0)
                        {
                            // The width stretches from the source's Width - Left - Right to the
                            // bound's, while the height stays Bottom. In the example, 10 wide
                            // becomes 80 wide.
                            drawRect = new CGRect(splitHelper.Left, drawBound2.Height - splitHelper.Bottom,
                                drawBound2.Width - splitHelper.Left - splitHelper.Right, splitHelper.Bottom);
                            imageRect = new CGRect(splitHelper.Left, drawSize.Height - splitHelper.Bottom,
                                drawSize.Width - splitHelper.Left - splitHelper.Right, splitHelper.Bottom);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //右下
                        if (splitHelper.Right > 0 && splitHelper.Bottom > 0)
                        {
                            // The corner opposite the origin is anchored to both far edges of each
                            // image, so it is copied at its own size wherever the bound's corner
                            // lies.
                            drawRect = new CGRect(drawBound2.Width - splitHelper.Right, drawBound2.Height -
                                                                                        splitHelper.Bottom,
                                splitHelper.Right, splitHelper.Bottom);
                            imageRect = new CGRect(drawSize.Width - splitHelper.Right, drawSize.Height -
                                                                                       splitHelper.Bottom,
                                splitHelper.Right, splitHelper.Bottom);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //右
                        if (splitHelper.Right > 0)
                        {
                            // The height stretches from the source's Height - Top - Bottom to the
                            // bound's, while the width stays Right. In the example, 10 high
                            // becomes 40 high.
                            drawRect = new CGRect(drawBound2.Width - splitHelper.Right, splitHelper.Top,
                                splitHelper.Right, drawBound2.Height - splitHelper.Bottom - splitHelper.Top);
                            imageRect = new CGRect(drawSize.Width - splitHelper.Right, splitHelper.Top,
                                splitHelper.Right, drawSize.Height - splitHelper.Top - splitHelper.Bottom);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //右上
                        if (splitHelper.Right > 0 && splitHelper.Top > 0)
                        {
                            drawRect = new CGRect(drawBound2.Width - splitHelper.Right, 0, splitHelper.Right,
                                splitHelper.Top);
                            imageRect = new CGRect(drawSize.Width - splitHelper.Right, 0, splitHelper.Right,
                                splitHelper.Top);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //上
                        if (splitHelper.Top > 0)
                        {
                            drawRect = new CGRect(splitHelper.Left, 0,
                                drawBound2.Width - splitHelper.Left - splitHelper.Right, splitHelper.Top);
                            imageRect = new CGRect(splitHelper.Left, 0,
                                drawSize.Width - splitHelper.Left - splitHelper.Right, splitHelper.Top);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //中间
                        drawRect = new CGRect(splitHelper.Left, splitHelper.Top,
                            drawBound2.Width - splitHelper.Left - splitHelper.Right,
                            drawBound2.Height - splitHelper.Top - splitHelper.Bottom);
                        // Left + Right and Top + Bottom must stay below both the source size and
                        // the bound size; otherwise the centre and edges get zero or negative
                        // extents. In the example, (10,10,10,10) of the source fills
                        // (10,10,80,40).
                        imageRect = new CGRect(splitHelper.Left, splitHelper.Top,
                            drawSize.Width - splitHelper.Left - splitHelper.Right,
                            drawSize.Height - splitHelper.Top - splitHelper.Bottom);
                        sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);

                        // Only the new image is returned; nothing is drawn into the source.
                        image.UnlockFocus();
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Same nine-slice geometry as the string overload, with the insets given directly as
        /// NSEdgeInsets and no autorelease pool around the drawing.
        /// </summary>
        public static NSImage GetNinePartImage(this NSImage sourceImage, CGRect drawBound, NSEdgeInsets edgeInsets)
        {
            var image = sourceImage;
            if (sourceImage != null)
            {
                if (!sourceImage.Size.IsEmpty)
                {
                    {
                        //创建九宫格
                        var drawRect = CGRect.Empty;
                        var imageRect = CGRect.Empty;

                        var drawBound2 = drawBound;
                        var drawSize = sourceImage.Size;

                        image = new NSImage(drawBound.Size);
                        image.LockFocus();

                        //四角
                        //左上
                        if (edgeInsets.Left > 0 && edgeInsets.Top > 0)
                        {
                            drawRect = new CGRect(0, 0, edgeInsets.Left, edgeInsets.Top);
                            imageRect = new CGRect(0, 0, edgeInsets.Left, edgeInsets.Top);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //左
                        if (edgeInsets.Left > 0)
                        {
                            drawRect = new CGRect(0, edgeInsets.Top, edgeInsets.Left,
                                drawBound2.Height - edgeInsets.Top - edgeInsets.Bottom);
                            imageRect = new CGRect(0, edgeInsets.Top, edgeInsets.Left,
                                drawSize.Height - edgeInsets.Top - edgeInsets.Bottom);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //左下
                        if (edgeInsets.Left > 0 && edgeInsets.Bottom > 0)
                        {
                            drawRect = new CGRect(0, drawBound2.Height - edgeInsets.Bottom, edgeInsets.Left,
                                edgeInsets.Bottom);
                            imageRect = new CGRect(0, drawSize.Height - edgeInsets.Bottom, edgeInsets.Left,
                                edgeInsets.Bottom);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //下
                        if (edgeInsets.Bottom > 0)
                        {
                            drawRect = new CGRect(edgeInsets.Left, drawBound2.Height - edgeInsets.Bottom,
                                drawBound2.Width - edgeInsets.Left - edgeInsets.Right, edgeInsets.Bottom);
                            imageRect = new CGRect(edgeInsets.Left, drawSize.Height - edgeInsets.Bottom,
                                drawSize.Width - edgeInsets.Left - edgeInsets.Right, edgeInsets.Bottom);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //右下
                        if (edgeInsets.Right > 0 && edgeInsets.Bottom > 0)
                        {
                            drawRect = new CGRect(drawBound2.Width - edgeInsets.Right, drawBound2.Height -
                                                                                       edgeInsets.Bottom,
                                edgeInsets.Right, edgeInsets.Bottom);
                            imageRect = new CGRect(drawSize.Width - edgeInsets.Right, drawSize.Height -
                                                                                      edgeInsets.Bottom,
                                edgeInsets.Right, edgeInsets.Bottom);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //右
                        if (edgeInsets.Right > 0)
                        {
                            drawRect = new CGRect(drawBound2.Width - edgeInsets.Right, edgeInsets.Top,
                                edgeInsets.Right, drawBound2.Height - edgeInsets.Bottom - edgeInsets.Top);
                            imageRect = new CGRect(drawSize.Width - edgeInsets.Right, edgeInsets.Top,
                                edgeInsets.Right, drawSize.Height - edgeInsets.Top - edgeInsets.Bottom);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //右上
                        if (edgeInsets.Right > 0 && edgeInsets.Top > 0)
                        {
                            drawRect = new CGRect(drawBound2.Width - edgeInsets.Right, 0, edgeInsets.Right,
                                edgeInsets.Top);
                            imageRect = new CGRect(drawSize.Width - edgeInsets.Right, 0, edgeInsets.Right,
                                edgeInsets.Top);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //上
                        if (edgeInsets.Top > 0)
                        {
                            drawRect = new CGRect(edgeInsets.Left, 0,
                                drawBound2.Width - edgeInsets.Left - edgeInsets.Right, edgeInsets.Top);
                            imageRect = new CGRect(edgeInsets.Left, 0,
                                drawSize.Width - edgeInsets.Left - edgeInsets.Right, edgeInsets.Top);

                            sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //中间
                        drawRect = new CGRect(edgeInsets.Left, edgeInsets.Top,
                            drawBound2.Width - edgeInsets.Left - edgeInsets.Right,
                            drawBound2.Height - edgeInsets.Top - edgeInsets.Bottom);
                        imageRect = new CGRect(edgeInsets.Left, edgeInsets.Top,
                            drawSize.Width - edgeInsets.Left - edgeInsets.Right,
                            drawSize.Height - edgeInsets.Top - edgeInsets.Bottom);
                        sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);

                        image.UnlockFocus();
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Only Top and Bottom of the split string are used, and they are passed to the numeric
        /// overload.
        /// </summary>
        public static NSImage GetThreePartVerticalImage(this NSImage sourceImage, nfloat toHeight, string buttonSplit)
        {
            SplitHelper splitHelper = new SplitHelper(buttonSplit);
            return sourceImage.GetThreePartVerticalImage(toHeight, splitHelper.Top, splitHelper.Bottom);
        }

        public static NSImage GetThreePartVerticalImage(this NSImage sourceImage, nfloat toHeight, nfloat top,
            nfloat bottom)
        {
            // Stretches the source vertically to toHeight and keeps its width. The bands at the
            // top and bottom keep their heights, and the band between them is scaled. Example: a
            // 20×30 source with top 8, bottom 6 and toHeight 100 sends source y 22–30 to target y
            // 92–100, stretches source y 6–22 to target y 6–92, and copies y 0–6 as it is.
            var image = sourceImage;
            if (sourceImage != null)
            {
                if (!sourceImage.Size.IsEmpty)
                {
                    var drawBound = sourceImage.Size;

                    image = new NSImage(new CGSize(drawBound.Width, toHeight));
                    image.LockFocus();
                    {
                        //上
                        if (top > 0)
                        {
                            CGRect drawRect =
                                new CGRect(0, drawBound.Height - top, drawBound.Width, top).ToInt();
                            CGRect drawRect2 =
                                new CGRect(0, toHeight - top, drawBound.Width, top).ToInt();

                            // Draw takes the target first, so drawRect2 (ending at toHeight)
                            // receives drawRect (ending at the source's height). A true
                            // respectContextIsFlipped makes AppKit honour a flipped context.
                            sourceImage.Draw(drawRect2, drawRect, NSCompositingOperation.SourceOver, 1, true, null);
                        }

                        //中
                        nfloat middleHeight = toHeight - top - bottom;
                        // When toHeight is at most top + bottom, the middle is skipped and the two
                        // caps are still drawn, so they overlap.
                        if (middleHeight > 0)
                        {
                            CGRect drawRect =
                                new CGRect(0, bottom, drawBound.Width, drawBound.Height - top - bottom).ToInt();
                            CGRect drawRect2 =
                                new CGRect(0, bottom, drawBound.Width, middleHeight).ToInt();

                            sourceImage.Draw(drawRect2, drawRect, NSCompositingOperation.SourceOver, 1, true, null);
                        }

                        //下
                        if (bottom > 0)
                        {
                            CGRect drawRect =
                                new CGRect(0, 0, drawBound.Width, bottom).ToInt();

                            // The band at y 0 has the same rectangle in source and target, so it
                            // is copied 1:1.
                            sourceImage.Draw(drawRect, drawRect, NSCompositingOperation.SourceOver, 1, true, null);
                        }
                    }
                    image.UnlockFocus();
                }
            }

            return image;
        }

        /// <summary>
        /// Only Left and Right of the split string are used, and they are passed to the numeric
        /// overload.
        /// </summary>
        public static NSImage GetThreePartImage(this NSImage sourceImage, nfloat toWidth, string buttonSplit)
        {
            SplitHelper splitHelper = new SplitHelper(buttonSplit);
            return sourceImage.GetThreePartImage(toWidth, splitHelper.Left, splitHelper.Right);
        }

        public static NSImage GetThreePartImage(this NSImage sourceImage, nfloat toWidth, nfloat leftCap,
            nfloat rightCap)
        {
            // Horizontal counterpart of the vertical stretch: the width becomes toWidth, the
            // height stays, the caps keep their widths and the middle is scaled. Example: a
            // 30-wide source with caps 10 and 10 and toWidth 120 keeps x 0–10, stretches source x
            // 10–20 to 10–110, and moves source x 20–30 to 110–120.
            var image = sourceImage;
            if (sourceImage != null)
            {
                if (!sourceImage.Size.IsEmpty)
                {
                    var drawBound = sourceImage.Size;

                    image = new NSImage(new CGSize(toWidth, drawBound.Height));
                    image.LockFocus();
                    {
                        //左
                        if (leftCap > 0)
                        {
                            CGRect drawRect =
                                new CGRect(0, 0, leftCap, drawBound.Height).ToInt();

                            sourceImage.DrawInRect(drawRect, drawRect, NSCompositingOperation.SourceOver, 1);
                        }

                        //中
                        var middleWidth = toWidth - leftCap - rightCap;
                        if (middleWidth > 0)
                        {
                            CGRect drawRect =
                                new CGRect(leftCap, 0, middleWidth, drawBound.Height).ToInt();
                            CGRect drawRect2 =
                                new CGRect(leftCap, 0, drawBound.Width - leftCap - rightCap, drawBound.Height)
                                    .ToInt();

                            sourceImage.DrawInRect(drawRect, drawRect2, NSCompositingOperation.SourceOver, 1);
                        }

                        //右
                        if (rightCap > 0)
                        {
                            CGRect drawRect =
                                new CGRect(leftCap + middleWidth, 0, rightCap, drawBound.Height).ToInt();
                            CGRect drawRect2 =
                                new CGRect(drawBound.Width - rightCap, 0, rightCap, drawBound.Height).ToInt();

                            sourceImage.DrawInRect(drawRect, drawRect2, NSCompositingOperation.SourceOver, 1);
                        }
                    }

                    image.UnlockFocus();
                }
            }

            return image;
        }

        /// <summary>
        /// The inverse of the IsValid extension: true for a null image or one whose own IsValid is
        /// false.
        /// </summary>
        public static bool Invalid(this NSImage image)
        {
            if (image != null && image.IsValid)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the same instance so calls can be chained, and a null image passes through
        /// untouched.
        /// </summary>
        public static NSImage SetTemplate(this NSImage image, bool isTemplate)
        {
            if (image != null)
            {
                image.Template = isTemplate;
            }

            return image;
        }

        /// <summary>
        /// A missing file gives null without error. If opening throws, null is returned, the
        /// exception is not logged, and the file is deleted through DeleteFile only when
        /// whenOpenErrorDeleteFile is set.
        /// </summary>
        public static NSImage ToImage(this string fileName, bool whenOpenErrorDeleteFile = false)
        {
            NSImage image = null;
            try
            {
                if (File.Exists(fileName))
                {
                    image = new NSImage(fileName);
                }
            }
            catch (Exception ex)
            {
                if (image == null && whenOpenErrorDeleteFile)
                {
                    fileName.DeleteFile();
                }
            }

            return image;
        }

        /// <summary>
        /// Encodes img as TIFF data and builds a new NSImage from that data, instead of returning
        /// the same object; null gives null.
        /// </summary>
        public static NSImage Clone(this NSImage img)
        {
            if (img == null)
            {
                return null;
            }

            return new NSImage(img.AsTiff());
        }

        /// <summary>
        /// Null or zero-length data gives null. If decoding throws, the exception is logged
        /// together with the data's string form and null is returned.
        /// </summary>
        public static NSImage ToImage(this NSData data)
        {
            NSImage image = null;
            try
            {
                if (data != null && data.Length > 0)
                {
                    image = new NSImage(data);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex + data.ToString(), nameof(ToImage));
            }

            return image;
        }

        /// <summary>
        /// Builds a bitmap representation from image.CGImage, encodes it as JPEG with no
        /// properties, and writes it to fileName non-atomically (the false passed to Save). A null
        /// image gives false, and an exception is logged and gives false. Otherwise the result is
        /// true, even when imageData comes back null and nothing is written.
        /// </summary>
        public static bool SaveAsJpg(this NSImage image, string fileName)
        {
            var result = false;
            try
            {
                if (image == null)
                {
                    return result;
                }

                // Both the representation and the encoded data are disposed once the save returns.
                using (var imgRep = new NSBitmapImageRep(image.CGImage))
                using (var imageData = imgRep?.RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg, null))
                {
                    imageData?.Save(NSUrl.FromFilename(fileName), false);
                }

                result = true;
            }
            catch (Exception e)
            {
                Log.Warning(e, "SaveAsJpg Error");
            }

            return result;
        }

        /// <summary>
        /// PNG version of SaveAsJpg, with the same return rules.
        /// </summary>
        public static bool SaveAsPng(this NSImage image, string fileName)
        {
            var result = false;
            try
            {
                if (image == null)
                {
                    return result;
                }

                using (var imgRep = new NSBitmapImageRep(image.CGImage))
                using (var imageData = imgRep?.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, null))
                {
                    imageData?.Save(NSUrl.FromFilename(fileName), false);
                }

                result = true;
            }
            catch (Exception e)
            {
                Log.Warning(e, "SaveAsPng Error");
            }

            return result;
        }

        /// <summary>
        /// 旋转镜像翻转
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="rotateFlipType"></param>
        /// <returns></returns>
        public static NSImage RotateFlip(this NSImage sourceImage, RotateFlipType rotateFlipType)
        {
            // Maps System.Drawing's clockwise rotations onto the counter-clockwise degrees that
            // NSAffineTransform uses, so Rotate90FlipNone becomes 270 and Rotate270FlipNone
            // becomes 90. Values with a single-axis flip (FlipX or FlipY) reach the default case
            // and give 0, so no mirroring is done. The XY-flip values share the numbers of plain
            // rotations and are handled as those rotations.
            nfloat degree = 0;

            switch (rotateFlipType)
            {
                case RotateFlipType.Rotate270FlipNone:
                    degree = 90;
                    break;
                case RotateFlipType.RotateNoneFlipNone:
                    degree = 0;
                    break;
                case RotateFlipType.Rotate180FlipNone:
                    degree = 180;
                    break;
                case RotateFlipType.Rotate90FlipNone:
                    degree = 270;
                    break;
                default:
                    degree = 0;
                    break;
            }

            return sourceImage.RotateFlip(degree);
        }

        public static NSImage RotateFlip(this NSImage image, nfloat degree)
        {
            // A null image makes the Size read throw; the catch logs it and null is returned. An
            // empty size also leaves destImage null.
            NSImage destImage = null;
            try
            {
                var sourceImage = image;
                var sourceSize = sourceImage.Size;
                var sourceWidth = sourceSize.Width;
                var sourceHeight = sourceSize.Height;

                CGRect drawRect = CGRect.Empty;

                // C#'s % keeps the sign of the left operand, so 450 becomes 90 and -90 stays -90.
                degree %= 360;

                // drawRect is the target before rotation. For 1–90 and 181–270 its sides are
                // swapped and it is centred on the canvas centre, so once rotated it covers the
                // canvas exactly. Example: a 200×100 source at 90 degrees gives (50,-50,100,200),
                // centred at (100,50) like the canvas. For 0, 91–180 and 271–359 it is the full
                // source rectangle.
                if (degree != 0 && degree <= 90)
                {
                    drawRect = new CGRect(0.5f * (sourceWidth - sourceHeight), 0.5f * (sourceHeight - sourceWidth),
                        sourceHeight, sourceWidth);
                }
                else if (degree <= 180)
                {
                    drawRect = new CGRect(0, 0, sourceWidth, sourceHeight);
                }
                else if (degree <= 270)
                {
                    drawRect = new CGRect(0.5f * (sourceWidth - sourceHeight), 0.5f * (sourceHeight - sourceWidth),
                        sourceHeight, sourceWidth);
                }
                else if (degree <= 360)
                {
                    drawRect = new CGRect(0, 0, sourceWidth, sourceHeight);
                }

                if (!sourceImage.Size.IsEmpty)
                {
                    sourceImage.LockFocus();

                    if (NSGraphicsContext.CurrentContext != null)
                    {
                        NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.High;
                        NSGraphicsContext.CurrentContext.ShouldAntialias = true;
                    }

                    sourceImage.UnlockFocus();

                    // The canvas keeps the source's unswapped size while drawing.
                    destImage = new NSImage(sourceImage.Size);
                    if (!destImage.Size.IsEmpty)
                    {
                        destImage.LockFocus();

                        NSAffineTransform transform = new NSAffineTransform();

                        // Translating to the centre, rotating and translating back turns the image
                        // about the canvas centre rather than its origin. Concat applies the
                        // transform to the focused destination, so it must come after LockFocus.
                        transform.Translate(0.5f * sourceWidth, 0.5f * sourceHeight);
                        transform.RotateByDegrees(degree);
                        transform.Translate(-0.5f * sourceWidth, -0.5f * sourceHeight);
                        transform.Concat();

                        // An empty source rectangle makes AppKit draw the whole source image.
                        sourceImage.DrawInRect(drawRect, CGRect.Empty, NSCompositingOperation.SourceOver, 1);

                        destImage.UnlockFocus();
                    }

                    // The size is set to drawRect's width and height, which swaps them for 90 and
                    // 270. In the 200×100 example the result is 100×200.
                    destImage.Size = new CGSize(drawRect.Width, drawRect.Height);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RotateFlip Error");
            }

            return destImage;
        }
    }
}
