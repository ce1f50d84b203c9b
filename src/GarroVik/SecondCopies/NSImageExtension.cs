/*
 * Extension helpers that load resource and file images, cut and stretch images into parts, draw a
 * progress ring, rotate, clone and save them as PNG. Most drawing helpers follow one pattern: they
 * return the source unchanged when it is null or has an empty size; otherwise they create a new
 * NSImage of the target size, lock focus on it, copy source rectangles into destination rectangles
 * with DrawInRect, and unlock focus. The nine-, fifteen- and three-part helpers keep border
 * regions at their source size and stretch the rest. Their string overloads let SplitHelper turn a
 * split string into insets or rectangle lists. The file, data, progress and rotation helpers catch
 * exceptions and return null or a partial result instead of throwing.
 */
using System;
using System.Drawing;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    /// <summary>
    /// Every member is a C# extension method, so callers write image.GetNinePartImage(...) or
    /// key.LocalImage(); the string receivers are resource keys or file paths.
    /// </summary>
    public static class NSImageExtension
    {
        /// <summary>
        /// 绘制圆环进度
        /// </summary>
        /// <returns>The draw round progress.</returns>
        /// <param name="image">Image.</param>
        /// <param name="value">进度:0-100</param>
        public static NSImage ToDrawRoundProgress(this NSImage image, int value,NSColor outlineColor = null)
        {
            // Drawing goes onto a copy, and the caller's image is disposed once the copy is known
            // to have a size, so callers must use the returned image and not the one they passed
            // in; a null input returns null without drawing.
            NSImage drawImage = image == null ? null : image.Copy() as NSImage;
            try
            {
                if (drawImage != null)
                {
                    if (!drawImage.Size.IsEmpty)
                    {
                        //dispose
                        image.Dispose();

                        //start
                        CGSize imageSize = drawImage.Size;
                        // Replaced below by the real center once the size is known; it stays empty
                        // only when drawing is skipped.
                        CGPoint center = CGPoint.Empty;

                        // value is a percent in degrees at 3.6 per step, and the arc runs
                        // clockwise from 90 down to endAngle: 25 gives a 90 degree sweep ending at
                        // 0, a quarter ring; 100 gives endAngle -270, a full ring; 0 makes start
                        // and end equal.
                        float totalAngles = value * 3.6f;
                        float endAngle = 90 - totalAngles;
                        // Only the width sets the radius, so on a non-square image the ring fits
                        // the width and the height plays no part.
                        float radius = (float)imageSize.Width / 2;
                        // The context is read before LockFocus, so it is whatever context was
                        // current at call time rather than the image's own; its antialias flag is
                        // saved here and put back after drawing.
                        var curContext = NSGraphicsContext.CurrentContext;
                        bool shouldSmooth = false;

                        if (curContext != null)
                        {
                            shouldSmooth = curContext.ShouldAntialias;
                            curContext.ShouldAntialias = true;
                        }

                        // A null outlineColor falls back to a fixed RGB color built by
                        // ImageHelper.
                        if (outlineColor == null)
                        {
                            outlineColor = ImageHelper.NSColorFromRgb(79, 142, 232);
                        }

                        // LockFocus makes the copy the drawing target, so the path stroke below
                        // lands in drawImage; it must be paired with the UnlockFocus after the
                        // stroke.
                        drawImage.LockFocus();

                        // The center is half the image size in each axis, passed through ToInt
                        // before use as the arc center.
                        center = new CGPoint(imageSize.Width / 2, imageSize.Height / 2).ToInt();

                        using (var path = new NSBezierPath())
                        {
                            // A 2-point line straddles the path by 1 point on each side, which is
                            // why the arc radius is radius - 1: the outer edge of the stroke then
                            // touches the image edge without being clipped.
                            path.LineWidth = 2;
                            // A lower flatness makes AppKit approximate the arc with more
                            // segments, giving a smoother ring.
                            path.Flatness = 0.1f;
                            // The final true draws clockwise, so a larger value sweeps further
                            // from the start angle toward lower angles.
                            path.AppendPathWithArc(center, radius - 1, 90, endAngle, true);
                            outlineColor.Set();
                            path.Stroke();
                        }

                        drawImage.UnlockFocus();

                        // Restores the antialias setting saved before drawing, so the caller's
                        // context keeps the value it had.
                        if (curContext != null)
                        {
                            curContext.ShouldAntialias = shouldSmooth;
                            curContext.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the method still returns the copy, with whatever was drawn
                // before the failure.
                Log.Warning(ex, "FileTransController.getTransPhoneImage");
            }

            return drawImage;
        }

        /// <summary>
        /// 从本地指定key的图片
        /// </summary>
        /// <returns>返回图片</returns>
        /// <param name="key">键值</param>
        public static NSImage LocalImage(this string key)
        {
            // Null or empty keys return null without asking ResourcesHelper.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            return ResourcesHelper.GetImage (key);
        }

        /// <summary>
        /// 从本地指定key的图片
        /// </summary>
        /// <returns>返回图片</returns>
        /// <param name="key">键值</param>
        public static NSImage LocalImage(this string key,string subPath)
        {
            // No empty-key check here: subPath is passed first and key second to
            // ResourcesHelper.GetFile, and the returned path goes straight into the NSImage
            // constructor.
            return new NSImage(ResourcesHelper.GetFile (subPath, key));
        }

        /// <summary>
        /// 从本地获取Gif图片
        /// </summary>
        /// <returns>The gif image.</returns>
        /// <param name="key">Key.</param>
        /// <param name="hdImage">If set to <c>true</c> hd image.(仅仅hd可用)</param>
        public static NSImage LocalGifImage(this string key,bool hdImage=true)
        {
            // The emptiness test goes through the IsEmpty extension; hdImage defaults to true and
            // is passed on to the GIF loader.
            if (key.IsEmpty())
            {
                return null;
            }
            return ResourcesHelper.GetResourceGifImage(key, hdImage);
        }

        /// <summary>
        /// 从本地指定key的图片
        /// </summary>
        /// <returns>返回图片</returns>
        /// <param name="key">键值</param>
        public static string LocalImageFile(this string key)
        {
            // Returns a path rather than an image, asking ResourcesHelper.GetImageFile with its
            // second argument fixed to true; null or empty keys give null.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            return ResourcesHelper.GetImageFile(key, true);
        }

        /// <summary>
        /// 获取图片的一部分
        /// </summary>
        /// <returns>返回图片的一部分</returns>
        /// <param name="sourceImage">源图片</param>
        /// <param name="splitImage">切割图片区域,格式:top,left,bottom,right</param>
        public static NSImage GetPartImage(this NSImage sourceImage, string splitImage)
        {
            // When the source is null or has an empty size, it is returned as-is and no new image
            // is made.
            NSImage finalImage = sourceImage;
            if (sourceImage != null)
            {
                if (!sourceImage.Size.IsEmpty)
                {
                    //强制release
                    using (new NSAutoreleasePool())
                    {
                        // The autorelease pool around this block drains native temporaries when
                        // drawing ends. SplitHelper parses splitImage into Top, Left, Bottom and
                        // Right values used below.
                        SplitHelper splitHelper = new SplitHelper(splitImage);

                        var sourceSize = sourceImage.Size;
                        // Right and Bottom serve here as the output width and height, and Left and
                        // Top as the source origin.
                        CGRect destRect = new CGRect(0, 0, splitHelper.Right, splitHelper.Bottom);
                        // The source size is clamped to the image size. With a 100x50 source, Left
                        // 0, Top 0, Right 120 and Bottom 40, the output is 120x40, the source rect
                        // is 100x40, and it is stretched across the full 120 width.
                        CGRect srcRect = new CGRect(splitHelper.Left
                                                  , splitHelper.Top
                                                  , splitHelper.Right > sourceSize.Width ? sourceSize.Width : splitHelper.Right
                                                  , splitHelper.Bottom > sourceSize.Height ? sourceSize.Height : splitHelper.Bottom);

                        finalImage = new NSImage(destRect.Size);
                        finalImage.LockFocus();

                        // DrawInRect scales the source rect to fill the destination rect at full
                        // opacity, so any size mismatch becomes stretching.
                        sourceImage.DrawInRect(destRect
                                               , srcRect
                                               , NSCompositingOperation.SourceOver
                                               , 1);

                        finalImage.UnlockFocus();
                    }
                }
            }
            return finalImage;
        }
        /// <summary>
        /// 验证图片是否是无效的
        /// </summary>
        /// <returns>The valid.</returns>
        /// <param name="imageObject">Image object.</param>
        public static bool IsValid(this NSImage imageObject)
        {
            // imageObject.IsValid here is NSImage's own property, not this extension method, so
            // the call does not recurse.
            if (imageObject != null && imageObject.IsValid)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 从二分位取图片,如果输入的bound比原图的尺寸大，将可能产生图片没有边框等。
        /// 建议：传入边框 - 原始图片尺寸边框
        /// </summary>
        /// <returns>The part image.</returns>
        /// <param name="sourceImage">Source image.</param>
        /// <param name="drawBound">Draw bound.</param>
        /// <param name="splitImage">Split image.</param>
        public static NSImage GetFifteenPartImage(this NSImage sourceImage, CGRect drawBound, string splitImage)
        {
            // Null or empty-sized sources are returned unchanged, as in the other part helpers.
            NSImage finalImage = sourceImage;
            if (sourceImage != null)
            {
                if (!sourceImage.Size.IsEmpty)
                {
                    //强制release
                    using (new NSAutoreleasePool())
                    {
                        // This SplitHelper also gets drawBound, and from both it builds paired
                        // arrays: DrawRects in output space and ImageRects in source space,
                        // matched by index.
                        SplitHelper splitHelper = new SplitHelper(splitImage, drawBound);

                        CGRect drawRect = CGRect.Empty;
                        CGRect imageRect = CGRect.Empty;
                        var sourceSize = sourceImage.Size;

                        //目标尺寸
                        finalImage = new NSImage(drawBound.Size);
                        finalImage.LockFocus();

                        // The loop is bounded by ImageRects.Length, so DrawRects must hold at
                        // least as many entries; each pair copies one source region into one
                        // output region, scaled to fit.
                        for (int i = 0; i < splitHelper.ImageRects.Length; i++)
                        {
                            drawRect = splitHelper.DrawRects[i];
                            imageRect = splitHelper.ImageRects[i];
                            sourceImage.DrawInRect(drawRect
                                                  , imageRect
                                                   , NSCompositingOperation.SourceOver
                                                 , 1);
                        }

                        finalImage.UnlockFocus();


                    }
                }
            }

            return finalImage;
        }
        /// <summary>
        /// 取得图片的九分位图(如果是一分位的图片，默认拉伸)
        /// </summary>
        /// <returns>The nine part image.</returns>
        /// <param name="sourceImage">Source image.</param>
        /// <param name="drawBound">Draw bound.</param>
        /// <param name="splitImage">Split image.</param>
        public static NSImage GetNinePartImage(this NSImage sourceImage, CGRect drawBound, string splitImage)
        {
            // Unlike the other overloads, the pool wraps the null and size checks too; a null or
            // empty-sized source is still returned unchanged.
            NSImage finalImage = sourceImage;
            //强制release
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                if (sourceImage != null)
                {
                    if (!sourceImage.Size.IsEmpty)
                    {
                        // SplitHelper supplies Left, Top, Right and Bottom insets that divide the
                        // source into a 3x3 grid: four corners, four edges and a center.
                        SplitHelper splitHelper = new SplitHelper(splitImage);

                        CGRect drawRect = CGRect.Empty;
                        CGRect imageRect = CGRect.Empty;
                        CGRect destBound = drawBound;
                        var sourceSize = sourceImage.Size;

                        // Destination rects start at 0, so only drawBound's width and height
                        // matter and its origin is ignored.
                        finalImage = new NSImage(drawBound.Size);
                        finalImage.LockFocus();

                        //如果左上角可见,则绘制
                        if (splitHelper.Left > 0 && splitHelper.Top > 0)
                        {
                            // Corners are copied at their source size without scaling, and each is
                            // drawn only when both of its insets are positive. The Top inset is
                            // measured from y = 0 and Bottom from the far edge in both source and
                            // output, so the mapping holds whichever way the context's y axis
                            // runs.
                            drawRect = new CGRect((nfloat)0
                                                  , 0
                                                  , splitHelper.Left
                                                  , splitHelper.Top);
                            imageRect = new CGRect(0
                                                    , 0
                                                    , splitHelper.Left
                                                    , splitHelper.Top);
                            sourceImage.DrawInRect(drawRect
                                                   , imageRect
                                                           , NSCompositingOperation.SourceOver
                                                         , 1);
                        }
                        //左边
                        if (splitHelper.Left > 0)
                        {

                            // Side strips keep their inset width but stretch along the other axis.
                            // With a 30x30 source, all insets 10 and a 100x60 bound, this strip is
                            // 10x40 in the output, taken from a 10x10 source region.
                            drawRect = new CGRect(0
                                                  , splitHelper.Top
                                                  , splitHelper.Left
                                                  , destBound.Height - splitHelper.Top - splitHelper.Bottom);
                            imageRect = new CGRect(0
                                                    , splitHelper.Top
                                                    , splitHelper.Left
                                                    , sourceSize.Height - splitHelper.Top - splitHelper.Bottom);
                            sourceImage.DrawInRect(drawRect
                                                   , imageRect
                                                           , NSCompositingOperation.SourceOver
                                                         , 1);
                        }
                        //左下
                        if (splitHelper.Left > 0 && splitHelper.Bottom > 0)
                        {
                            // The bottom-side corner is anchored to the far edge of each image:
                            // the output height minus Bottom, and the source height minus Bottom.
                            drawRect = new CGRect(0
                                                  , destBound.Height - splitHelper.Bottom
                                                  , splitHelper.Left
                                                  , splitHelper.Bottom);
                            imageRect = new CGRect(0
                                                    , sourceSize.Height - splitHelper.Bottom
                                                    , splitHelper.Left
                                                    , splitHelper.Bottom);

                            sourceImage.DrawInRect(drawRect
                                                  , imageRect
                                                           , NSCompositingOperation.SourceOver
                                                         , 1);
                        }

                        //中间下边框
                        if (splitHelper.Bottom > 0)
                        {

                            // The middle strip spans the width left after both side insets: 100 -
                            // 10 - 10 = 80 output points from 30 - 10 - 10 = 10 source points in
                            // the example above. Insets that together exceed the bound or the
                            // source give a zero or negative width here.
                            drawRect = new CGRect(splitHelper.Left
                                                  , destBound.Height - splitHelper.Bottom
                                                  , destBound.Width - splitHelper.Left - splitHelper.Right
                                                  , splitHelper.Bottom);
                            imageRect = new CGRect(splitHelper.Left
                                                    , sourceSize.Height - splitHelper.Bottom
                                                    , sourceSize.Width - splitHelper.Left - splitHelper.Right
                                                    , splitHelper.Bottom);
                            sourceImage.DrawInRect(drawRect
                                                    , imageRect
                                                            , NSCompositingOperation.SourceOver
                                                          , 1);
                        }

                        //右下
                        if (splitHelper.Right > 0 && splitHelper.Bottom > 0)
                        {
                            // The far corner uses both far-edge offsets so it stays flush with the
                            // output's far corner whatever drawBound is.
                            drawRect = new CGRect(destBound.Width - splitHelper.Right
                                                  , destBound.Height - splitHelper.Bottom
                                                  , splitHelper.Right
                                                  , splitHelper.Bottom);
                            imageRect = new CGRect(sourceSize.Width - splitHelper.Right
                                                   , sourceSize.Height - splitHelper.Bottom
                                                   , splitHelper.Right
                                                   , splitHelper.Bottom);
                            sourceImage.DrawInRect(drawRect
                                                  , imageRect
                                                           , NSCompositingOperation.SourceOver
                                                         , 1);
                        }
                        //右边
                        if (splitHelper.Right > 0)
                        {

                            // Same stretch as the first side strip, anchored at the output width
                            // minus Right.
                            drawRect = new CGRect(destBound.Width - splitHelper.Right
                                                  , splitHelper.Top
                                                  , splitHelper.Right
                                                  , destBound.Height - splitHelper.Bottom - splitHelper.Top);
                            imageRect = new CGRect(sourceSize.Width - splitHelper.Right
                                                   , splitHelper.Top
                                                   , splitHelper.Right
                                                    , sourceSize.Height - splitHelper.Top - splitHelper.Bottom);

                            sourceImage.DrawInRect(drawRect
                                                  , imageRect
                                                           , NSCompositingOperation.SourceOver
                                                         , 1);
                        }

                        //右上
                        if (splitHelper.Right > 0 && splitHelper.Top > 0)
                        {
                            // Anchored at the far x edge and at y = 0, copied at source size.
                            drawRect = new CGRect(destBound.Width - splitHelper.Right
                                                  , 0
                                                  , splitHelper.Right
                                                  , splitHelper.Top);
                            imageRect = new CGRect(sourceSize.Width - splitHelper.Right
                                                    , 0
                                                    , splitHelper.Right
                                                    , splitHelper.Top);
                            sourceImage.DrawInRect(drawRect
                                                    , imageRect
                                                            , NSCompositingOperation.SourceOver
                                                          , 1);
                        }
                        //中间上框
                        if (splitHelper.Top > 0)
                        {

                            // Stretched horizontally only, with its height fixed at Top.
                            drawRect = new CGRect(splitHelper.Left
                                                  , 0
                                                  , destBound.Width - splitHelper.Left - splitHelper.Right
                                                  , splitHelper.Top);
                            imageRect = new CGRect(splitHelper.Left
                                                    , 0
                                                    , sourceSize.Width - splitHelper.Left - splitHelper.Right
                                                    , splitHelper.Top);
                            sourceImage.DrawInRect(drawRect
                                                  , imageRect
                                                           , NSCompositingOperation.SourceOver
                                                         , 1);
                        }

                        //绘制中间图片
                        drawRect = new CGRect(splitHelper.Left
                                              , splitHelper.Top
                                              , destBound.Width - splitHelper.Left - splitHelper.Right
                                              , destBound.Height - splitHelper.Top - splitHelper.Bottom);
                        // The center is drawn with no inset check, so when all insets are 0 the
                        // whole source is stretched across drawBound, which is the single-part
                        // case in the summary.
                        imageRect = new CGRect(splitHelper.Left
                                                , splitHelper.Top
                                                , sourceSize.Width - splitHelper.Left - splitHelper.Right
                                                , sourceSize.Height - splitHelper.Top - splitHelper.Bottom);
                        sourceImage.DrawInRect(drawRect
                                               , imageRect
                                               , NSCompositingOperation.SourceOver
                                               , 1);

                        // Every DrawInRect above must run between LockFocus and this call so that
                        // it lands in finalImage.
                        finalImage.UnlockFocus();
                    }
                }
            }
            return finalImage;
        }


        /// <summary>
        /// 取得图片的九分位图(如果是一分位的图片，默认拉伸)
        /// </summary>
        /// <returns>The nine part image.</returns>
        /// <param name="sourceImage">Source image.</param>
        /// <param name="drawBound">Draw bound.</param>
        /// <param name="edgeInsets">Edge insets.</param>
        public static NSImage GetNinePartImage(this NSImage sourceImage, CGRect drawBound, NSEdgeInsets edgeInsets)
        {
            // Same 3x3 layout as the string overload, but the insets come straight from
            // NSEdgeInsets and there is no autorelease pool around the drawing.
            NSImage finalImage = sourceImage;
            if (sourceImage != null)
            {
                if (!sourceImage.Size.IsEmpty)
                {
                    CGRect drawRect = CGRect.Empty;
                    CGRect imageRect = CGRect.Empty;
                    CGRect destBound = drawBound;
                    var sourceSize = sourceImage.Size;

                    // Only drawBound's size sets the output; all destination rects start at 0.
                    finalImage = new NSImage(drawBound.Size);
                    finalImage.LockFocus();

                    //如果左上角可见,则绘制
                    if (edgeInsets.Left > 0 && edgeInsets.Top > 0)
                    {
                        // Corner regions are copied at their source size and need both adjoining
                        // insets above 0.
                        drawRect = new CGRect(0
                                              , 0
                                              , edgeInsets.Left
                                              , edgeInsets.Top);
                        imageRect = new CGRect(0
                                                , 0
                                                , edgeInsets.Left
                                                , edgeInsets.Top);
                        sourceImage.DrawInRect(drawRect
                                               , imageRect
                                                       , NSCompositingOperation.SourceOver
                                                     , 1);
                    }
                    //左边
                    if (edgeInsets.Left > 0)
                    {

                        // Side strips keep the Left width and stretch to the output height minus
                        // Top and Bottom.
                        drawRect = new CGRect(0
                                              , edgeInsets.Top
                                              , edgeInsets.Left
                                              , destBound.Height - edgeInsets.Top - edgeInsets.Bottom);
                        imageRect = new CGRect(0
                                                , edgeInsets.Top
                                                , edgeInsets.Left
                                                , sourceSize.Height - edgeInsets.Top - edgeInsets.Bottom);
                        sourceImage.DrawInRect(drawRect
                                               , imageRect
                                                       , NSCompositingOperation.SourceOver
                                                     , 1);
                    }
                    //左下
                    if (edgeInsets.Left > 0 && edgeInsets.Bottom > 0)
                    {
                        drawRect = new CGRect(0
                                              , destBound.Height - edgeInsets.Bottom
                                              , edgeInsets.Left
                                              , edgeInsets.Bottom);
                        imageRect = new CGRect(0
                                                , sourceSize.Height - edgeInsets.Bottom
                                                , edgeInsets.Left
                                                , edgeInsets.Bottom);

                        sourceImage.DrawInRect(drawRect
                                              , imageRect
                                                       , NSCompositingOperation.SourceOver
                                                     , 1);
                    }

                    //中间下边框
                    if (edgeInsets.Bottom > 0)
                    {

                        // The far-edge y is the output height minus Bottom in the destination and
                        // the source height minus Bottom in the source, keeping the strip on the
                        // matching edge.
                        drawRect = new CGRect(edgeInsets.Left
                                              , destBound.Height - edgeInsets.Bottom
                                              , destBound.Width - edgeInsets.Left - edgeInsets.Right
                                              , edgeInsets.Bottom);
                        imageRect = new CGRect(edgeInsets.Left
                                                , sourceSize.Height - edgeInsets.Bottom
                                                , sourceSize.Width - edgeInsets.Left - edgeInsets.Right
                                                , edgeInsets.Bottom);
                        sourceImage.DrawInRect(drawRect
                                                , imageRect
                                                        , NSCompositingOperation.SourceOver
                                                      , 1);
                    }

                    //右下
                    if (edgeInsets.Right > 0 && edgeInsets.Bottom > 0)
                    {
                        // The far corner sits at width minus Right and height minus Bottom in each
                        // image, so its source region is copied unscaled.
                        drawRect = new CGRect(destBound.Width - edgeInsets.Right
                                              , destBound.Height - edgeInsets.Bottom
                                              , edgeInsets.Right
                                              , edgeInsets.Bottom);
                        imageRect = new CGRect(sourceSize.Width - edgeInsets.Right
                                               , sourceSize.Height - edgeInsets.Bottom
                                               , edgeInsets.Right
                                               , edgeInsets.Bottom);
                        sourceImage.DrawInRect(drawRect
                                              , imageRect
                                                       , NSCompositingOperation.SourceOver
                                                     , 1);
                    }
                    //右边
                    if (edgeInsets.Right > 0)
                    {

                        // Mirrors the left strip at the far x edge.
                        drawRect = new CGRect(destBound.Width - edgeInsets.Right
                                              , edgeInsets.Top
                                              , edgeInsets.Right
                                              , destBound.Height - edgeInsets.Bottom - edgeInsets.Top);
                        imageRect = new CGRect(sourceSize.Width - edgeInsets.Right
                                               , edgeInsets.Top
                                               , edgeInsets.Right
                                                , sourceSize.Height - edgeInsets.Top - edgeInsets.Bottom);

                        sourceImage.DrawInRect(drawRect
                                              , imageRect
                                                       , NSCompositingOperation.SourceOver
                                                     , 1);
                    }

                    //右上
                    if (edgeInsets.Right > 0 && edgeInsets.Top > 0)
                    {
                        drawRect = new CGRect(destBound.Width - edgeInsets.Right
                                              , 0
                                              , edgeInsets.Right
                                              , edgeInsets.Top);
                        imageRect = new CGRect(sourceSize.Width - edgeInsets.Right
                                                , 0
                                                , edgeInsets.Right
                                                , edgeInsets.Top);
                        sourceImage.DrawInRect(drawRect
                                                , imageRect
                                                        , NSCompositingOperation.SourceOver
                                                      , 1);
                    }
                    //中间上框
                    if (edgeInsets.Top > 0)
                    {

                        // Stretched horizontally between the side insets, with its height fixed at
                        // Top.
                        drawRect = new CGRect(edgeInsets.Left
                                              , 0
                                              , destBound.Width - edgeInsets.Left - edgeInsets.Right
                                              , edgeInsets.Top);
                        imageRect = new CGRect(edgeInsets.Left
                                                , 0
                                                , sourceSize.Width - edgeInsets.Left - edgeInsets.Right
                                                , edgeInsets.Top);
                        sourceImage.DrawInRect(drawRect
                                              , imageRect
                                                       , NSCompositingOperation.SourceOver
                                                     , 1);
                    }

                    //绘制中间图片
                    drawRect = new CGRect(edgeInsets.Left
                                          , edgeInsets.Top
                                          , destBound.Width - edgeInsets.Left - edgeInsets.Right
                                          , destBound.Height - edgeInsets.Top - edgeInsets.Bottom);
                    // The center is always drawn; with zero insets the whole source is stretched
                    // to the output size.
                    imageRect = new CGRect(edgeInsets.Left
                                            , edgeInsets.Top
                                            , sourceSize.Width - edgeInsets.Left - edgeInsets.Right
                                            , sourceSize.Height - edgeInsets.Top - edgeInsets.Bottom);
                    sourceImage.DrawInRect(drawRect
                                           , imageRect
                                           , NSCompositingOperation.SourceOver
                                           , 1);

                    finalImage.UnlockFocus();
                }
            }
            return finalImage;
        }

        /// <summary>
        /// 获取图片的三分位图
        /// </summary>
        /// <returns>The three part image.</returns>
        /// <param name="sourceImage">Source image.</param>
        /// <param name="toWidth">To width.</param>
        /// <param name="buttonSplit">Button split.</param>
        public static NSImage GetThreePartImage(this NSImage sourceImage, nfloat toWidth, string buttonSplit)
        {
            // Only Left and Right from the parsed split string are used; Top and Bottom are
            // ignored.
            SplitHelper splitHelper = new SplitHelper(buttonSplit);
            return GetThreePartImage(sourceImage, toWidth, splitHelper.Left, splitHelper.Right);
        }

        /// <summary>
        /// 获取图片的三分位图
        /// </summary>
        /// <returns>The three part image.</returns>
        /// <param name="sourceImage">Source image.</param>
        /// <param name="toWidth">To width.</param>
        /// <param name="leftCapWidth">Left cap width.</param>
        /// <param name="rightCapWidth">Right cap width.</param>
        public static NSImage GetThreePartImage(this NSImage sourceImage, nfloat toWidth, nfloat leftCapWidth, nfloat rightCapWidth)
        {
            // A null or empty-sized source is returned unchanged.
            NSImage finalImage = sourceImage;
            if (sourceImage != null)
            {
                if (!sourceImage.Size.IsEmpty)
                {
                    var sourceSize = sourceImage.Size;
                    // The output keeps the source height and takes the new width, so stretching
                    // happens only horizontally.
                    finalImage = new NSImage(new CGSize(toWidth, sourceSize.Height));
                    finalImage.LockFocus();

                    if (leftCapWidth > 0)
                    {
                        // The left cap uses the same rect as source and destination, so it is
                        // copied at its own size.
                        var srcRect = new CGRect(0, 0, leftCapWidth, sourceSize.Height).ToInt();
                        sourceImage.DrawInRect(srcRect
                                              , srcRect
                                              , NSCompositingOperation.SourceOver
                                              , 1);
                    }

                    // With a 40-wide source, caps of 12 and 12 and toWidth 100, the middle is 76
                    // output points drawn from the 16 source points between the caps. When toWidth
                    // is no larger than the two caps together, the middle is skipped.
                    var middleCapWidth = toWidth - leftCapWidth - rightCapWidth;
                    if (middleCapWidth > 0)
                    {
                        var destRect = new CGRect(leftCapWidth, 0, middleCapWidth, sourceSize.Height).ToInt();
                        var srcRect = new CGRect(leftCapWidth, 0, sourceSize.Width - leftCapWidth - rightCapWidth, sourceSize.Height).ToInt();
                        sourceImage.DrawInRect(destRect
                                              , srcRect
                                              , NSCompositingOperation.SourceOver
                                              , 1);
                    }

                    if (rightCapWidth > 0)
                    {
                        // The right cap starts at leftCapWidth + middleCapWidth, which equals
                        // toWidth - rightCapWidth, so it sits flush with the right edge even when
                        // the middle is skipped; in the example it starts at 88.
                        var destRect = new CGRect(leftCapWidth + middleCapWidth, 0, rightCapWidth, sourceSize.Height).ToInt();
                        var srcRect = new CGRect(sourceSize.Width - rightCapWidth, 0, rightCapWidth, sourceSize.Height).ToInt();
                        sourceImage.DrawInRect(destRect
                                              , srcRect
                                              , NSCompositingOperation.SourceOver
                                              , 1);
                    }

                    finalImage.UnlockFocus();
                }
            }

            return finalImage;
        }


        /// <summary>
        /// 验证图片是否是无效的
        /// </summary>
        /// <returns><c>true</c>, if valid was ised, <c>false</c> otherwise.</returns>
        /// <param name="image">Image.</param>
        public static Boolean Invalid(this NSImage image)
        {
            // The exact inverse of IsValid: true for null or for an image whose IsValid property
            // is false.
            if (image != null && image.IsValid)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// 从文件中加载图片
        /// </summary>
        /// <returns>The NS image.</returns>
        /// <param name="fileName">File name.</param>
        public static NSImage ToImage(this string fileName, bool whenOpenErrorDeleteFile = false)
        {
            NSImage image = null;
            try
            {
                // File.Exists returns false for a missing file and for a null or empty name, so
                // those cases give null without an exception.
                if (File.Exists(fileName))
                {
                    image = new NSImage(fileName);
                }
            }
            catch (Exception)
            {
                // The file is deleted only when loading threw and the caller opted in; the
                // exception is swallowed without logging and null is returned.
                if (image == null && whenOpenErrorDeleteFile)
                {
                    fileName.DeleteFile();
                }
            }
            return image;
        }

        /// <summary>
        /// 克隆图片
        /// </summary>
        /// <returns>The clone.</returns>
        /// <param name="img">Image.</param>
        public static NSImage Clone(this NSImage img)
        {
            if (img == null)
            {
                return null;
            }

            // Serializing to TIFF data and building a new NSImage from it gives an image separate
            // from the original; a null input gives null.
            return new NSImage(img.AsTiff());
        }

        /// <summary>
        /// 从图片数据换取图像
        /// </summary>
        /// <returns>The NS image.</returns>
        /// <param name="data">Data.</param>
        public static NSImage ToImage(this NSData data)
        {
            NSImage img = null;
            try
            {
                // Null or zero-length data returns null without trying to build an image.
                if (data != null && data.Length > 0)
                {
                    img = new NSImage(data);
                }
            }
            catch (Exception e)
            {
                // Logs the exception with the data's description and returns null instead of
                // throwing.
                Log.Warning(e + "" + (data == null ? "" : data.ToString()), "GetNSImage");
            }

            return img;
        }

        /// <summary>
        /// 图片转换为文件
        /// </summary>
        /// <param name="image">Image.</param>
        /// <param name="fileName">File name.</param>
        public static void SaveAsPng(this NSImage image, string fileName)
        {
            try
            {
                if (image == null)
                {
                    return;
                }
                // A bitmap representation is built from the image's CGImage so it can be encoded
                // as PNG data.
                NSBitmapImageRep imageRep = new NSBitmapImageRep(image.CGImage);
                NSData data = imageRep?.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, null);
                // The false argument writes the file non-atomically; nothing is written when
                // encoding gave null.
                data?.Save(NSUrl.FromFilename(fileName), false);
                imageRep?.Dispose();
                data?.Dispose();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers get no signal that the file was
                // not written; a null image also returns silently.
                Log.Warning(ex, "SavePng");
            }
        }

        /// <summary>
        /// 获取图片的旋转图
        /// </summary>
        /// <returns>The rotate image.</returns>
        /// <param name="sourceImage">Image.</param>
        /// <param name="rotateFlipType">Rotate flip type.</param>
        public static NSImage RotateFlip(this NSImage sourceImage, RotateFlipType rotateFlipType)
        {
            nfloat degree = 0;
            // RotateFlipType names clockwise turns, while RotateByDegrees turns counterclockwise
            // for positive angles in AppKit's unflipped space, so a clockwise 270 becomes 90 here
            // and a clockwise 90 becomes 270. Every other value, flip types included, maps to 0.
            switch (rotateFlipType)
            {
                case RotateFlipType.Rotate270FlipNone:
                    degree = 90;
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

            return RotateFlip(sourceImage, degree);

        }
        public static NSImage RotateFlip(this NSImage image, nfloat degree)
        {
            NSImage rotateImage = null;
            try
            {
                NSImage srcImage = image;
                // A null image throws on this Size read; the catch logs it and the method returns
                // null.
                CGSize size = srcImage.Size;
                nfloat width = size.Width;
                nfloat height = size.Height;
                var rect = CGRect.Empty;
                //通过角度转换
                if (degree != 0 && degree <= 90)
                {
                    // For angles in (0, 90] and (180, 270] the target rect swaps width and height
                    // around the same center. A 200x100 image gives (50, -50, 100, 200), whose
                    // center (100, 50) matches the image center.
                    rect = new CGRect(0.5f * (width - height), 0.5f * (height - width), height, width);
                }
                else if (degree <= 180)
                {
                    // An angle of 0, a negative angle, or one in (90, 180] keeps the full original
                    // rect. So does (270, 360]. Above 360 the rect stays empty.
                    rect = new CGRect(0, 0, width, height);
                }
                else if (degree <= 270)
                {
                    rect = new CGRect(0.5f * (width - height), 0.5f * (height - width), height, width);
                }
                else if (degree <= 360)
                {
                    rect = new CGRect(0, 0, width, height);
                }

                if (!srcImage.Size.IsEmpty)
                {
                    // Focus is taken on the source only to set high-quality interpolation and
                    // antialiasing on the context that is current while the source holds focus.
                    srcImage.LockFocus();
                    if (NSGraphicsContext.CurrentContext != null)
                    {
                        NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.High;
                        NSGraphicsContext.CurrentContext.ShouldAntialias = true;
                    }
                    srcImage.UnlockFocus();

                    // The canvas starts at the source size; the transform below rotates the
                    // drawing around its center.
                    rotateImage = new NSImage(srcImage.Size);
                    if (!rotateImage.Size.IsEmpty)
                    {
                        rotateImage.LockFocus();

                        //平移
                        NSAffineTransform transform = new NSAffineTransform();
                        // Translating to the center, rotating, then translating back makes the
                        // rotation pivot on the image center instead of the origin; Concat applies
                        // it to rotateImage's focused context.
                        transform.Translate(0.5f * size.Width, 0.5f * size.Height);
                        transform.RotateByDegrees(degree);
                        transform.Translate(-0.5f * size.Width, -0.5f * size.Height);
                        transform.Concat();
                        // An empty source rect tells DrawInRect to use the whole source image,
                        // which is scaled into rect before the transform turns it.
                        srcImage.DrawInRect(rect, CGRect.Empty, NSCompositingOperation.SourceOver, 1);

                        rotateImage.UnlockFocus();
                    }
                    // The result's size is set to rect's size, so at 90 or 270 degrees a 200x100
                    // image reports 100x200; above 360 the empty rect leaves it at zero.
                    rotateImage.Size = new CGSize(rect.Width, rect.Height);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the method returns whatever rotateImage holds, which
                // is null if the failure came before it was created.
                Log.Warning(ex, "tbCommon.GetRotateImage");
            }
            return rotateImage;
        }
    }
}
