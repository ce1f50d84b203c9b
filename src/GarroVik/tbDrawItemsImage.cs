/*
 * Draws a vertical stack of items in an NSImageView subclass: text, link text, buttons, static
 * images, animated GIFs and a spinning progress arc. On the first DrawRect after the layout is
 * cleared, getTotalHeight lays the items out and caches each item's Margin and the total height.
 * DrawRect then places the block and paints the items top to bottom, recording each clickable
 * item's ButtonPosition, which MouseDown and AddHandCursor use for hit tests and hand cursors. Two
 * background threads each run their own run loop with a repeating timer: one steps the progress
 * Value, the other marks the view dirty so GIF frames advance. Refresh clears the cached layout
 * and Reset clears the items as well.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;
using System.Collections.Generic;
namespace GarroVik
{
    [Register("tbDrawItemsImage")]
    public class tbDrawItemsImage : NSImageView
    {
        /// <summary>
        /// True from the moment timerStart runs until StopAnimation; DrawRect draws the progress
        /// arc only while it is set.
        /// </summary>
        bool _blnHasAnimation = false;

        /// <summary>
        /// Repeating timer that calls runAnimation. It lives on the timer thread's run loop, not on
        /// the main one.
        /// </summary>
        NSTimer _tmrAnimation = null;
        /// <summary>
        /// Thread whose body is timerStart. It is replaced on every StartAnimation call.
        /// </summary>
        NSThread _thdTimer = null;
        /// <summary>
        /// Thread whose body is animateStart, which drives GIF redraws. It is started and cancelled
        /// by the Animates setter.
        /// </summary>
        NSThread _thdAnimate = null;

        /// <summary>
        /// Progress step from 0 to 100. DrawRect turns it into degrees by multiplying by 3.6.
        /// </summary>
        float _value = 0;
        /// <summary>
        /// Seconds between progress ticks. Zero means timerStart substitutes 0.02.
        /// </summary>
        double _interval = 0;


        /// <summary>
        /// Exported so RebindCursor can invoke it by selector after a delay. Each rectangle comes
        /// from the item's ButtonPosition, which DrawRect fills in, so it reflects the position
        /// from the last draw.
        /// </summary>
        [Export("addHandCursor")]
        void AddHandCursor()
        {

            foreach (var d in DrawItems)
            {
                // Button items and items with a ButtonKey get a hand cursor, the same test
                // HasButtons uses.
                if (d.DrawType == DrawControlTypeEnum.Button || d.ButtonKey.IsNotEmpty())
                {
                    this.AddCursorRect(d.ButtonPosition, NSCursor.PointingHandCursor);
                }
                else if (d.LinkNodes != null && d.LinkNodes.Count > 1)
                {
                    this.AddCursorRect(d.ButtonPosition, NSCursor.PointingHandCursor);
                }
            }
        }


        /// <summary>
        /// Builds the attribute dictionary used for button labels. The contents are the same as
        /// getTextAttrible's, and underLine has no default here.
        /// </summary>
        private NSMutableDictionary getButtonTextAttrible(NSObject textColor, NSObject font, NSTextAlignment alignment, bool underLine)
        {
            var p = new NSMutableParagraphStyle();
            p.Alignment = alignment;
            var attrib = new NSMutableDictionary();
            attrib.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
            attrib.SetValueForKey(p, NSAttributedString.ParagraphStyleAttributeName);
            if (underLine)
            {
                // An underline style value of 1 is a single line.
                attrib.SetValueForKey(new NSNumber(1), NSAttributedString.UnderlineStyleAttributeName);
            }
            attrib.SetValueForKey(font, NSAttributedString.FontAttributeName);

            return attrib;
        }

        /// <summary>
        /// Builds the attribute dictionary for plain text items: colour, font, a paragraph style
        /// carrying the alignment and, optionally, a single underline.
        /// </summary>
        private NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font, NSTextAlignment alignment, bool underLine = false)
        {
            var attrib = new NSMutableDictionary();
            var p = new NSMutableParagraphStyle();

            p.Alignment = alignment;
            attrib.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
            attrib.SetValueForKey(font, NSAttributedString.FontAttributeName);
            attrib.SetValueForKey(p, NSAttributedString.ParagraphStyleAttributeName);
            if (underLine)
            {
                attrib.SetValueForKey(new NSNumber(1), NSAttributedString.UnderlineStyleAttributeName);
            }
            return attrib;
        }


        /// <summary>
        /// When the view carries any button, this tracks the press itself instead of leaving it to
        /// the base class.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if (this.HasButtons || this.ForceButton)
            {
                bool lookNext = true;
                var r = this.Bounds;

                // NextEventMatchingMask blocks until a left mouse-up arrives, and events of other
                // kinds are not returned. The first mouse-up therefore ends the loop.
                while (lookNext)
                {
                    // With no window there is no event queue to read, so tracking ends and only
                    // the base handler runs.
                    if (this.Window == null)
                    {
                        break;
                    }

                    theEvent = this.Window.NextEventMatchingMask(NSEventMask.LeftMouseUp);
                    // The event location is in window coordinates. Converting from the null view
                    // maps it into this view's coordinates, which Bounds and the button rectangles
                    // use.
                    CGPoint p = this.ConvertPointFromView(theEvent.LocationInWindow, null);

                    bool inbounds = this.IsMouseInRect(p, r);

                    switch (theEvent.Type)
                    {
                        case NSEventType.LeftMouseUp:

                            lookNext = false;
                            // A release outside the bounds, or on a hidden view, fires no click.
                            if (inbounds && !this.Hidden)
                            {
                                // This stores the window-coordinate location, not the converted
                                // point, and triggers a redraw only when the value changes.
                                CurrentMousePoint = theEvent.LocationInWindow;
                                // Only the first item whose button rectangle contains the point is
                                // reported. The sender passed to ButtonClick is that DrawControl,
                                // not the view.
                                foreach (var d in DrawItems)
                                {
                                    if (d.InButtonRect(p))
                                    {
                                        this.ButtonClick?.Invoke(d, EventArgs.Empty);
                                        break;
                                    }
                                }
                            }

                            break;
                    }
                }
            }
            // When buttons are present, theEvent has been replaced by the mouse-up taken in the
            // loop, so that is what the base class receives.
            base.MouseDown(theEvent);
        }


        /// <summary>
        /// Distance from the top edge at which the item block starts. Any value of 0 or less
        /// centres the block vertically instead.
        /// </summary>
        public nfloat MarginTop { get; set; }
        /// <summary>
        /// When true, a resize clears the cached layout, as Refresh does, so the next draw measures
        /// every item again against the new frame.
        /// </summary>
        public bool AllowsResize { get; set; }
        /// <summary>
        /// Makes MouseDown track clicks even when no item qualifies as a button. Reset turns it
        /// off.
        /// </summary>
        public bool ForceButton { get; set; }

        /// <summary>
        /// Items in drawing order, from top to bottom. Each item's Margin caches its laid-out
        /// rectangle between draws.
        /// </summary>
        public List<DrawControl> DrawItems = new List<DrawControl>();

        /// <summary>
        /// True when any item is a Button or carries a ButtonKey. A null list gives false.
        /// </summary>
        public bool HasButtons
        {
            get
            {
                bool has = false;

                if (DrawItems != null)
                {
                    has = DrawItems.Exists(a => a.DrawType == DrawControlTypeEnum.Button || a.ButtonKey.IsNotEmpty());
                }

                return has;
            }
        }

        /// <summary>
        /// Last click location in window coordinates, set by MouseDown.
        /// </summary>
        private CGPoint _mousePoint = CGPoint.Empty;
        /// <summary>
        /// Rectangle the progress arc occupies, padded by its line width. It is empty until an
        /// animated draw sets it, and until then Value changes repaint nothing.
        /// </summary>
        private CGRect _rtOfProgress = CGRect.Empty;
        /// <summary>
        /// Current GIF frame. It is shared by every Gif item in the list.
        /// </summary>
        private nint _imageIndex = 0;
        /// <summary>
        /// Cached height of the whole item block. Zero makes DrawRect run layout again, so a block
        /// whose total height is zero is laid out on every draw.
        /// </summary>
        private nfloat _totalHeight = 0;
        /// <summary>
        /// Captured when the view is created, which is usually on the main thread. timerStart
        /// replaces it with the timer thread's own loop, runs that loop, and StopAnimation stops it.
        /// </summary>
        private CoreFoundation.CFRunLoop _runLoop = NSRunLoop.Current.GetCFRunLoop();
        /// <summary>
        /// Run loop of the GIF thread, stored by animateStart so the Animates setter can stop it
        /// from another thread.
        /// </summary>
        private CoreFoundation.CFRunLoop _gifRunLoop = null;


        /// <summary>
        /// Setting a different point requests a full redraw; setting the same point does nothing.
        /// </summary>
        public CGPoint CurrentMousePoint
        {
            set
            {
                if (!_mousePoint.Equals(value))
                {
                    _mousePoint = value;
                    NeedsDisplay = true;
                }
            }
            get
            {
                return _mousePoint;
            }
        }



        /// <summary>
        /// Stops both the progress animation and GIF stepping, drops cached images on each item,
        /// removes the hand-cursor rectangles of button items, and empties the list. A null or
        /// empty list is replaced with a new one. Errors are logged, not thrown.
        /// </summary>
        public void Reset()
        {
            try
            {
                _imageIndex = 0;
                _totalHeight = 0;
                StopAnimation();
                this.Animates = false;
                this.ForceButton = false;
                if (DrawItems != null && DrawItems.Count > 0)
                {
                    foreach (var d in DrawItems)
                    {
                        d.CGIImage = null;
                        d.ButtonImage = null;
                        d.ButtonBackground = null;

                        if (d.DrawType == DrawControlTypeEnum.Button || d.ButtonKey.IsNotEmpty())
                        {
                            this.RemoveCursorRect(d.ButtonPosition, NSCursor.PointingHandCursor);
                        }
                    }
                    DrawItems.Clear();
                }
                else
                {
                    // This branch also covers a null DrawItems, so the list is non-null after
                    // Reset.
                    DrawItems = new System.Collections.Generic.List<DrawControl>();
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbDrawItemImage.Reset");
            }
        }
        /// <summary>
        /// Re-adds the hand cursors 0.5 s later on the current run loop, and only if some item is a
        /// button. Nothing is removed first.
        /// </summary>
        public void RebindCursor()
        {
            if (HasButtons)
            {
                this.PerformSelector(new ObjCRuntime.Selector("addHandCursor"), null, 0.5f);
            }
        }



        /// <summary>
        /// Clearing _totalHeight, IsInitial and Margin makes the next DrawRect measure every item
        /// again. It does not itself request a redraw.
        /// </summary>
        public void Refresh()
        {
            try
            {
                _totalHeight = 0;
                foreach (var d in DrawItems)
                {
                    d.IsInitial = false;
                    d.Margin = CGRect.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbDrawItemsImage.Refresh");
            }
        }



        /// <summary>
        /// Written from the timer thread by runAnimation.
        /// </summary>
        private float Value
        {
            set
            {
                if (_value != value)
                {
                    _value = value;
                    // The value wraps from 101 back to 0, so a full turn takes 101 ticks. At the
                    // default 0.02 s interval that is about 2.02 s.
                    if (_value > 100)
                    {
                        _value = 0;
                    }


                    if (!_rtOfProgress.IsEmpty)
                    {
                        // The setter runs on the timer thread, so the invalidation is posted to
                        // the main thread.
                        BeginInvokeOnMainThread(() =>
                        {
                            this.SetNeedsDisplayInRect(_rtOfProgress);
                        });
                    }

                }
            }
            get
            {
                return _value;
            }
        }


        public double Interval
        {
            set
            {
                _interval = value;
            }
            get
            {
                return _interval;
            }
        }

        /// <summary>
        /// Spawns a new thread running timerStart. It does not reset Value, so the arc continues
        /// from its last angle.
        /// </summary>
        public void StartAnimation()
        {

            try
            {
                // The old thread reference is cancelled and dropped before a new one is created,
                // so only the latest thread is held.
                if (_thdTimer != null)
                {
                    _thdTimer.Cancel();
                    _thdTimer = null;
                }
                _thdTimer = new NSThread(this, new ObjCRuntime.Selector("timerStart"),null);
                _thdTimer.Start();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbDrawItemImage.StartAnimation");
            }

        }

        /// <summary>
        /// Body of the timer thread. The timer is scheduled on this thread's current run loop, and
        /// that loop is stored in _runLoop and run.
        /// </summary>
        [Export("timerStart")]
        void timerStart()
        {
            try
            {
                _blnHasAnimation = true;
                // A zero interval is replaced with 0.02 s, which is also written back into
                // Interval.
                if (this.Interval == 0)
                {
                    this.Interval = 0.02;
                }
                // Any earlier timer is invalidated so two timers do not both advance Value.
                if (_tmrAnimation != null)
                {
                    _tmrAnimation.Invalidate();
                    _tmrAnimation.Dispose();
                }
                Console.WriteLine("----->timerStart.Start");
                _tmrAnimation = NSTimer.CreateScheduledTimer(this.Interval, this, new ObjCRuntime.Selector("runAnimation"), null, true);
               
                _runLoop = NSRunLoop.Current.GetCFRunLoop();
                // Run blocks this thread until the loop is stopped, which StopAnimation does. The
                // timer keeps firing meanwhile.
                _runLoop.Run();

                Console.WriteLine("----->timerStart.End");
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "timerStart");
            }
        }
        /// <summary>
        /// Timer callback. Each tick moves the arc by 3.6 degrees.
        /// </summary>
        [Export("runAnimation")]
        void runAnimation()
        {
            Value++;
        }


        /// <summary>
        /// Clears the flag first so the repaint below draws no arc, then invalidates the timer and
        /// stops the stored run loop so timerStart can return. Reset and hiding the view both call
        /// this.
        /// </summary>
        public void StopAnimation()
        {
            try
            {
                if (_thdTimer != null)
                {
                    _thdTimer.Cancel();
                    _thdTimer.Dispose();
                    _thdTimer = null;
                }
                _blnHasAnimation = false;
                if (_tmrAnimation != null)
                {
                    _tmrAnimation.Invalidate();
                    _tmrAnimation.Dispose();
                    _tmrAnimation = null;
                }


                // The arc is erased only when a previous animated draw recorded its rectangle.
                if (!_rtOfProgress.IsEmpty)
                {
                    this.SetNeedsDisplayInRect(_rtOfProgress);
                }

                _runLoop.Stop();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbDrawItemImage.StopAnimation");
            }
        }

        /// <summary>
        /// Drives GIF playback. Turning it on starts a thread whose timer redraws the view, and
        /// DrawRect steps frames only while this is true.
        /// </summary>
        public override bool Animates
        {
            set
            {
                // Setting the current value again returns early, so repeated true does not start a
                // second GIF thread.
                if (base.Animates == value)
                {
                    return;
                }
                base.Animates = value;
                try
                {
                    if (value)
                    {
                        if (_thdAnimate != null)
                        {
                            _thdAnimate.Cancel();
                            _thdAnimate = null;
                        }
                        _thdAnimate = new NSThread(this, new ObjCRuntime.Selector("animateStart"), null);
                        _thdAnimate.Start();
                    }
                    else
                    {
                        if (_thdAnimate != null)
                        {
                            _thdAnimate.Cancel();
                            _thdAnimate.Dispose();
                            _thdAnimate = null;
                        }
                        // Stopping the GIF thread's run loop ends the frame stepping, and that
                        // thread then invalidates its timer. DrawRect only moves
                        // to the next frame while Animates is true.
                        if (_gifRunLoop != null)
                        {
                            _gifRunLoop.Stop();
                            _gifRunLoop = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tbDrawItemImage.Animates");
                }

            }
            get
            {
                return base.Animates;
            }
        }

        /// <summary>
        /// Schedules a 0.1 s repeating timer on the new thread's own run loop and runs that loop,
        /// so this thread keeps running until Animates is turned off and stops that loop.
        /// </summary>
        [Export("animateStart")]
        void animateStart()
        {
            // The timer must be created on this thread so that it is scheduled on this thread's
            // run loop.
            try
            {
                var timer = NSTimer.CreateScheduledTimer(0.1, this, new ObjCRuntime.Selector("runGifAnimate"), null, true);
                var loop = NSRunLoop.Current.GetCFRunLoop();
                _gifRunLoop = loop;
                loop.Run();
                // Reached only after the Animates setter stops the loop.
                timer.Invalidate();
                timer.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "animateStart");
            }
        }
        /// <summary>
        /// Fires on the GIF thread every 0.1 s and posts a full-view redraw to the main thread.
        /// DrawRect then advances the frame.
        /// </summary>
        [Export("runGifAnimate")]
        void runGifAnimate()
        {
            BeginInvokeOnMainThread(() =>
            {
                this.NeedsDisplay = true;
            });
        }

        /// <summary>
        /// Lays out every item not yet marked IsInitial, writing its rectangle into Margin with y =
        /// 0, and returns the sum of each item's Margin.Height plus TopMargin, the first item
        /// included. Vertical position is decided later in DrawRect.
        /// </summary>
        private System.nfloat getTotalHeight()
        {
            CGRect r = this.Frame;

            nfloat height = 0;
            nfloat iconWidth = 0;
            nfloat iconHeight = 0;
            NSImage image = null;

            foreach (var d in DrawItems)
            {
                switch (d.DrawType)
                {
                    case DrawControlTypeEnum.Text:
                    case DrawControlTypeEnum.Button:

                        // Items already laid out keep their cached Margin and only add to the
                        // height total.
                        if (d.IsInitial)
                        {
                            break;
                        }

                        d.IsInitial = true;
                        var nsText = new NSString(d.Content as string);
                        nfloat w = 0;
                        nfloat h = 0;
                        nfloat x = 0;
                        nfloat y = 0;

                        // Attributes are built once and kept. A button with a background image
                        // never gets an underline, even when HasUnderLine is set.
                        if (d.Attrible == null)
                        {
                            if (d.DrawType == DrawControlTypeEnum.Text)
                            {
                                d.Attrible = getTextAttrible(d.TextColor, d.TextFont, d.Alignment, d.HasUnderLine);
                            }
                            else if (d.ButtonBackground == null && d.HasUnderLine)
                            {
                                d.Attrible = getButtonTextAttrible(d.TextColor, d.TextFont, d.Alignment, true);
                            }
                            else
                            {
                                d.Attrible = getButtonTextAttrible(d.TextColor, d.TextFont, d.Alignment, false);
                            }
                        }

                        // A preset Margin.Width wins. Otherwise the width spans the frame minus
                        // both margins, for example 300 − 20 − 20 = 260.
                        w = d.Margin.Width;
                        if (w == 0)
                        {
                            w = r.Width - d.LeftMargin - d.RightMargin;
                        }

                        // A LeftMargin of zero centres the text box in the frame. For example,
                        // frame 300 with RightMargin 40 gives w = 260 and x = 20.
                        x = d.LeftMargin;
                        if (x == 0)
                        {
                            x = (r.Width - w) / 2;
                        }

                        // A preset Margin.Height is kept. Otherwise the string, with any link
                        // text, is measured at width w.
                        h = d.Margin.Height;
                        if (h == 0)
                        {

                            var c = new NSMutableAttributedString(d.Content as string, d.Attrible);

                            // Link nodes from index 1 onward are appended as underlined text in
                            // the link colour, and node 0 is not appended. DrawRect appends the
                            // same nodes, so the measured and drawn strings match.
                            if (d.LinkNodes != null && d.LinkNodes.Count > 1)
                            {
                                for (int k = 1; k < d.LinkNodes.Count; k++)
                                {
                                    var node = d.LinkNodes[k];
                                    c.Append(new NSAttributedString(node.Value, null, ThemeColor.LinkUrlColor, null, null, null, null, NSUnderlineStyle.Single, NSUnderlineStyle.None, null, 0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, NSSpellingState.None));
                                }
                            }

                            var size = c.BoundingRectWithSize(new CGSize(w, h), NSStringDrawingOptions.UsesLineFragmentOrigin);

                            h = size.Height;

                            c.Dispose();
                        }

                        // y is always 0 here. DrawRect supplies the vertical position from its
                        // running offset.
                        d.Margin = new CGRect(x, y, w, h).ToInt();

                        nsText.Dispose();

                        break;
                    case DrawControlTypeEnum.ProgressIndicator:

                        // iconWidth and iconHeight are assigned in this branch but not read
                        // afterwards.
                        iconWidth = (int)(r.Width / 2);
                        iconHeight = 0;

                        if (d.IsInitial)
                        {
                            break;
                        }

                        d.IsInitial = true;
                        w = d.Margin.Width;
                        if (w == 0)
                        {
                            w = r.Width - d.LeftMargin - d.RightMargin;
                        }

                        // The horizontal position comes from Margin.Left, not LeftMargin, so a
                        // zero Margin.Left selects the alignment rule.
                        x = d.Margin.Left;
                        if (x == 0)
                        {
                            if (d.Alignment == NSTextAlignment.Center)
                            {
                                // Centres the 2·Radius box inside the item width. For example,
                                // LeftMargin 20, w 260 and Radius 10 give x = 20 + 120 = 140.
                                x = d.LeftMargin + (int)(((w - d.Radius * 2) / 2));
                            }
                            else if (d.Alignment == NSTextAlignment.Right)
                            {
                                // Right-aligns the box. With the same numbers x = 20 + 260 − 20 =
                                // 260.
                                x = d.LeftMargin + w - d.Radius * 2;
                            }
                            else
                            {
                                // Other alignments centre the box in the whole frame, for example
                                // (300 − 20) / 2 = 140.
                                x = (int)((r.Width - d.Radius * 2) / 2);
                            }
                        }


                        // The spinner occupies a square with side equal to the diameter, so its
                        // height enters the total.
                        d.Margin = new CGRect(x, 0, d.Radius * 2, d.Radius * 2).ToInt();
                        d.Attrible = new NSMutableDictionary();

                        break;
                    case DrawControlTypeEnum.Image:
                    case DrawControlTypeEnum.Gif:

                        // Gif items load their first image from the file path in Content to
                        // measure it. Static images use the NSImage stored in Content.
                        if (d.DrawType == DrawControlTypeEnum.Image)
                        {
                            image = d.Content as NSImage;
                        }
                        else
                        {
                            image = new NSImage(d.Content as string);
                        }

                        iconWidth = (int)(r.Width / 2);
                        iconHeight = 0;

                        if (d.IsInitial)
                        {
                            break;
                        }

                        d.IsInitial = true;
                        w = d.Margin.Width;
                        if (w == 0)
                        {
                            w = r.Width - d.LeftMargin - d.RightMargin;
                        }

                        x = d.Margin.Left;
                        if (x == 0)
                        {
                            if (d.Alignment == NSTextAlignment.Center)
                            {
                                // For example, a 64-wide image with w 260 and LeftMargin 20 gives
                                // x = 20 + 98 = 118.
                                x = d.LeftMargin + (int)((w - image.Size.Width) / 2);
                            }
                            else if (d.Alignment == NSTextAlignment.Right)
                            {
                                x = d.LeftMargin + w - image.Size.Width;
                            }
                            else
                            {
                                x = d.LeftMargin;
                            }
                        }


                        // Images keep their natural size. The item width w is used only to
                        // position the image.
                        d.Margin = new CGRect(x, 0, image.Size.Width, image.Size.Height).ToInt();
                        d.Attrible = new NSMutableDictionary();

                        break;

                    default:
                        break;
                }

                // Every item, including unknown types, adds its cached height and top margin.
                height += d.Margin.Height + d.TopMargin;
            }

            return height;
        }

        /// <summary>
        /// Gives every item not flagged IsReferenceMargin the same column rectangle, with Margin
        /// and LeftMargin both set from it. Its zero height makes getTotalHeight measure text
        /// height again within the narrower width.
        /// </summary>
        void resetItemMargin(CGRect minMargin)
        {
            foreach (var d in DrawItems)
            {
                if (!d.IsReferenceMargin)
                {
                    d.Margin = minMargin;
                    d.LeftMargin = (float)minMargin.Left;
                }

            }
        }

        /// <summary>
        /// Returns a column centred on the narrowest valid image among IsReferenceMargin items,
        /// widened by 15 on each side. With no such image it returns an empty rectangle.
        /// </summary>
        CGRect getMinMargin()
        {
            CGRect minMargin = CGRect.Empty;
            CGRect rect = this.Frame;
            nfloat iconMinWidth = 0;
            foreach (var d in DrawItems)
            {
                if (d.IsReferenceMargin)
                {
                    NSImage image = null;
                    switch (d.DrawType)
                    {
                        case DrawControlTypeEnum.Image:
                            image = d.Content as NSImage;
                            break;
                        case DrawControlTypeEnum.Gif:
                            image = new NSImage(d.Content as string);
                            break;
                    }

                    if (image != null && image.IsValid)
                    {
                        if (iconMinWidth == 0)
                        {
                            iconMinWidth = image.Size.Width;
                        }
                        else if (image.Size.Width < iconMinWidth)
                        {
                            iconMinWidth = image.Size.Width;
                        }
                    }
                }
            }

            if (iconMinWidth != 0)
            {
                // For example, frame 300 and narrowest image 64 give x = (236 / 2) − 15 = 103 and
                // width 94.
                minMargin = new CGRect((int)((rect.Width - iconMinWidth) / 2) - 15, 0, iconMinWidth + 30, 0);
            }
            return minMargin;

        }


        /// <summary>
        /// Paints every item once per call. The block's top edge is a running offset that decreases
        /// item by item, because y grows upward unless the view is flipped.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                using (var p = new NSAutoreleasePool())
                {
                    CGRect r = this.Bounds;

                    nfloat offsetTop = 0;
                    // Layout runs only when the total height is cleared, by Refresh, by Reset or
                    // on the first draw.
                    if (_totalHeight == 0)
                    {

                        // Only when the UI language string contains "zh" are non-reference items
                        // narrowed to the column centred on the reference images. This runs before
                        // layout so the narrower width is measured.
                        if (AirConfig.ShareInstance.CurrentUILanguage.IndexOf("zh", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            var minMargin = this.getMinMargin();
                            if (minMargin.Left != 0 || minMargin.Width != 0)
                            {
                                this.resetItemMargin(minMargin);
                            }

                        }


                        _totalHeight = this.getTotalHeight();
                    }

                    // MarginTop > 0 anchors the block that far below the top edge.
                    if (MarginTop > 0)
                    {
                        offsetTop = r.Height - this.MarginTop;
                    }
                    else
                    {
                        // Centres the block and starts at its top. For example, height 200 and
                        // total 120 give 40 + 120 = 160, and drawing proceeds down to 40.
                        offsetTop = (int)((r.Height - _totalHeight) / 2) + _totalHeight;
                    }


                    var textRect = CGRect.Empty;
                    var rect = CGRect.Empty;
                    var ctx = NSGraphicsContext.CurrentContext;
                    var bAntialias = ctx.ShouldAntialias;
                    NSMutableAttributedString text = null;



                    // The previous antialias setting is restored after the loop.
                    ctx.ShouldAntialias = true;


                    foreach (var d in DrawItems)
                    {
                        // The first item gets no top margin in drawing, so it sits at the block's
                        // top edge.
                        if (DrawItems.IndexOf(d) > 0)
                        {
                            offsetTop -= d.TopMargin;
                        }
                        switch (d.DrawType)
                        {
                            case DrawControlTypeEnum.ProgressIndicator:

                                // Without a running progress animation the spinner draws nothing,
                                // but its height is still consumed below, so the items under it do
                                // not move.
                                if (_blnHasAnimation)
                                {
                                    float angleStart = 0;
                                    float angleEnd = 0;
                                    float radius = d.Radius;

                                    // The arc rotates by Value·3.6 degrees. For example, Angle 90,
                                    // Radian 270 and Value 25 give an arc from 0 to 270 degrees.
                                    float offsetAngle = Value * 3.6f;

                                    CGPoint centerPoint = CGPoint.Empty;
                                    angleStart = d.Angle - offsetAngle;
                                    angleEnd = angleStart + d.Radian;

                                    // Margin.Left is the left edge of the diameter box, so the
                                    // center is one radius to its right.
                                    centerPoint = new CGPoint(d.Margin.Left + radius, offsetTop - radius);

                                    // The recorded rectangle is padded by the line width on every
                                    // side, so the invalidation covers the stroke.
                                    _rtOfProgress = new CGRect(d.Margin.Left - d.LineWidth, offsetTop - radius * 2 - d.LineWidth, radius * 2 + d.LineWidth * 2, radius * 2 + d.LineWidth * 2);

                                    using (var arc = new NSBezierPath())
                                    {
                                        arc.LineWidth = d.LineWidth;
                                        arc.Flatness = 0.1f;

                                        arc.AppendPathWithArc(centerPoint, radius, angleStart, angleEnd);

                                        d.TextColor.Set();
                                        arc.Stroke();

                                    }
                                }

                                break;
                            case DrawControlTypeEnum.Text:
                                text = new NSMutableAttributedString(d.Content as string, d.Attrible);
                                textRect = new CGRect(d.Margin.Left, offsetTop - d.Margin.Height, d.Margin.Width, d.Margin.Height).ToInt();


                                if (d.LinkNodes != null && d.LinkNodes.Count > 1)
                                {
                                    for (int k = 1; k < d.LinkNodes.Count; k++)
                                    {
                                        var node = d.LinkNodes[k];
                                        text.Append(new NSAttributedString(node.Value, null, ThemeColor.LinkUrlColor, null, null, null, null, NSUnderlineStyle.Single, NSUnderlineStyle.None, null, 0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, NSSpellingState.None));
                                    }
                                }

                                text.DrawInRect(textRect);

                                // Clickable text gets a hit rectangle of the string's natural
                                // single-line size at the text box origin.
                                if (d.ButtonKey.IsNotEmpty() || (d.LinkNodes != null && d.LinkNodes.Count > 1))
                                {
                                    d.ButtonPosition = new CGRect(textRect.Location, text.Size);
                                }

                                break;

                            case DrawControlTypeEnum.Image:
                                var image = d.Content as NSImage;

                                rect = new CGRect(d.Margin.Left, offsetTop - d.Margin.Height, d.Margin.Width, d.Margin.Height);

                                // The whole image is drawn into its laid-out rectangle.
                                var src = new CGRect(0, 0, image.Size.Width, image.Size.Height);

                                
                                image.Draw(rect, src, NSCompositingOperation.SourceOver, 1, true, d.Attrible);


                                break;
                            case DrawControlTypeEnum.Gif:
                                try
                                {
                                    // The image source is created once per item and cached in
                                    // CGIImage. Reset clears it.
                                    var cgiSource = d.CGIImage;
                                    if (cgiSource == null)
                                    {
                                        cgiSource = ImageIO.CGImageSource.FromUrl(NSUrl.FromFilename(d.Content as string));
                                        d.CGIImage = cgiSource;
                                    }
                                    // The frame advances on every DrawRect call while Animates is
                                    // true, not only on the GIF timer's ticks, and wraps modulo
                                    // the frame count. For example, 11 + 1 in a 12-frame file
                                    // becomes 0.
                                    if (Animates)
                                    {
                                        _imageIndex = (_imageIndex + 1) % cgiSource.ImageCount;
                                    }

                                    var cgimage = cgiSource.CreateImage((int)_imageIndex, (ImageIO.CGImageOptions)null);
                                    var nsImage = new NSImage(cgimage, new CGSize(cgimage.Width, cgimage.Height));

                                    rect = new CGRect(d.Margin.Left, offsetTop - d.Margin.Height, d.Margin.Width, d.Margin.Height);
                                    src = new CGRect(0, 0, nsImage.Size.Width, nsImage.Size.Height);
                                    nsImage.Draw(rect, src, NSCompositingOperation.SourceOver, 1, true, d.Attrible);
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex, "tbDrawItemImage.DrawRect.Gif");
                                }

                                break;
                            case DrawControlTypeEnum.Button:

                                // The label keeps its own size. Margin only gives the area in
                                // which it is aligned.
                                text = new NSMutableAttributedString(d.Content as string, d.Attrible);
                                CGSize size = CGSize.Empty;
                                nfloat l = 0;
                                size = text.Size;
                                textRect = new CGRect(d.Margin.Left, offsetTop - d.Margin.Height, d.Margin.Width, d.Margin.Height);

                                // Alignments other than left, centre and right leave the label at
                                // x = 0.
                                if (d.Alignment == NSTextAlignment.Left)
                                {
                                    l = d.Margin.Left;
                                }
                                else if (d.Alignment == NSTextAlignment.Center)
                                {
                                    l = d.Margin.Left + (int)((d.Margin.Width - size.Width) / 2);
                                }
                                else if (d.Alignment == NSTextAlignment.Right)
                                {
                                    l = d.Margin.Left + d.Margin.Width - size.Width;
                                }

                                d.ButtonPosition = new CGRect(l, textRect.Top, size.Width, size.Height);


                                if (d.ButtonBackground != null)
                                {
                                    // Unset padding defaults to 20 horizontally and 4 vertically
                                    // around the label.
                                    float widthSeparated = d.ButtonWidthSeparated == 0 ? 20 : d.ButtonWidthSeparated;
                                    float heightSeparated = d.ButtonHeightSeparated == 0 ? 4 : d.ButtonHeightSeparated;

                                    // A taller background stretches the vertical padding so the
                                    // label is centred in it. For example, text height 17 with a
                                    // 30-high background gives (30 − 17) / 2 = 6.5.
                                    if (heightSeparated * 2 + d.ButtonPosition.Height < d.ButtonBackground.Size.Height)
                                    {
                                        heightSeparated = (float)((d.ButtonBackground.Size.Height - d.ButtonPosition.Height) / 2);
                                    }
                                    // The padded rectangle becomes the hit area and the background
                                    // area for this button.
                                    d.ButtonPosition = new CGRect(d.ButtonPosition.Left - widthSeparated, d.ButtonPosition.Top - heightSeparated, d.ButtonPosition.Width + widthSeparated * 2, d.ButtonPosition.Height + heightSeparated * 2).ToInt();

                                    // With a split setting, the background is rebuilt at the
                                    // button's size as a three-part or nine-part image. Without
                                    // one, the whole background is stretched into the rectangle.
                                    if (d.ButtonSplit.IsNotEmpty())
                                    {
                                        NSImage img = null;
                                        if (d.ButtonBackgroundStyle == DrawControlButtonBackgroundStyle.ThreePart)
                                        {
                                            img = d.ButtonBackground.GetThreePartImage(d.ButtonPosition.Width, d.ButtonSplit);
                                        }
                                        else
                                        {
                                            img = d.ButtonBackground.GetNinePartImage(d.ButtonPosition, d.ButtonSplit);
                                        }

                                        if (!img.Invalid())
                                        {
                                            img.Draw(d.ButtonPosition, new CGRect(new CGPoint(0, 0), img.Size), NSCompositingOperation.SourceOver, 1);
                                            // The rebuilt image is made on every draw and disposed
                                            // right after use.
                                            img.Dispose();
                                        }
                                    }
                                    else
                                    {
                                        d.ButtonBackground.Draw(d.ButtonPosition, new CGRect(new CGPoint(0, 0), d.ButtonBackground.Size), NSCompositingOperation.SourceOver, 1);
                                    }
                                }

                                // Extra line height beyond the font's ascender and descender. Half
                                // of it shifts the centred label, for example 17 − (12 + 3) = 2
                                // gives 1.
                                nfloat offsetHeight = size.Height - (d.TextFont.Ascender + (nfloat)Math.Abs(d.TextFont.Descender));
                                CGPoint newPoint = new CGPoint(d.ButtonPosition.Left + (d.ButtonPosition.Width - size.Width) / 2, d.ButtonPosition.Y + (d.ButtonPosition.Height - size.Height) / 2).ToInt();


                                // The sign of the shift depends on the coordinate direction:
                                // upward in an unflipped view, downward in a flipped one.
                                if (this.IsFlipped)
                                {
                                    newPoint.Y -= (int)(offsetHeight / 2);
                                }
                                else
                                {
                                    newPoint.Y += (int)(offsetHeight / 2);
                                }

                                text.DrawAtPoint(newPoint);


                                if (d.ButtonImage != null)
                                {

                                    var p0 = CGPoint.Empty;
                                    CGSize imageSize = CGSize.Empty;
                                    imageSize = d.ButtonImage.Size;
                                    var align = d.ButtonImageAlignment;
                                    // Left alignment puts the icon 10 points left of the button,
                                    // and any other value puts it 10 points right. For example, a
                                    // 16-high icon beside a 30-high button sits 7 points above the
                                    // button's y.
                                    if (align == NSImageAlignment.Left)
                                    {
                                        p0 = new CGPoint(d.ButtonPosition.X - imageSize.Width - 10, d.ButtonPosition.Y - (imageSize.Height - d.ButtonPosition.Height) / 2).ToInt();
                                    }
                                    else
                                    {
                                        p0 = new CGPoint(d.ButtonPosition.X + d.ButtonPosition.Width + 10, d.ButtonPosition.Y - (imageSize.Height - d.ButtonPosition.Height) / 2).ToInt();
                                    }

                                    textRect = new CGRect(p0, imageSize);

                                    var sRect = new CGRect(new CGPoint(0, 0), imageSize);

                                    d.ButtonImage.Draw(textRect, sRect, NSCompositingOperation.SourceOver, 1, true, d.Attrible);
                                }
                                break;

                        }
                        // Each item uses up its own height, so the next one starts directly below,
                        // less its TopMargin.
                        offsetTop -= d.Margin.Height;
                        text.DisposeEx();

                    }

                    ctx.ShouldAntialias = bAntialias;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbDrawItemsImage.DrawRect");
            }

        }


        public event DraggingUpdatedEventHandler OnDraggingUpdated;
        public event PerformDragOperationEventHandler OnPerformDragOperation;
        public event EventHandler ButtonClick;

        public delegate NSDragOperation DraggingUpdatedEventHandler(NSImageView imageView, NSDraggingInfo sender);
        public delegate bool PerformDragOperationEventHandler(NSImageView imageView, NSDraggingInfo sender);

        /// <summary>
        /// A subscribed handler replaces the base behaviour entirely.
        /// </summary>
        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            if (OnDraggingUpdated != null)
            {
                return OnDraggingUpdated(this, sender);
            }
            return base.DraggingUpdated(sender);

        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            if (OnPerformDragOperation != null)
            {
                return OnPerformDragOperation(this, sender);
            }
            return base.PerformDragOperation(sender);
        }

        /// <summary>
        /// Cursor-update events get no handling here, not even the base class's.
        /// </summary>
        public override void CursorUpdate(NSEvent theEvent)
        {

        }

        /// <summary>
        /// Hiding stops only the progress animation. GIF stepping continues until Animates is set
        /// false.
        /// </summary>
        public override bool Hidden
        {
            set
            {
                if (value)
                {
                    StopAnimation();
                }
                base.Hidden = value;
            }
            get
            {
                return base.Hidden;
            }
        }


        /// <summary>
        /// -1 selects vertical centring in DrawRect.
        /// </summary>
        public tbDrawItemsImage()
        {
            MarginTop = -1;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            MarginTop = -1;
        }

        /// <summary>
        /// Used when the native object already exists. MarginTop stays at 0 here, which DrawRect
        /// also treats as centring.
        /// </summary>
        public tbDrawItemsImage(IntPtr handle)
            : base(handle)
        {
        }
        /// <summary>
        /// Does not call base. It only clears the cached layout so that layout runs again on the
        /// next draw.
        /// </summary>
        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            // Only Refresh runs, and it does not request a redraw, so the new layout appears on
            // the next draw.
            if (this.AllowsResize)
            {
                Refresh();
            }
        }

        void ReleaseDesignerOutlets()
        {
        }
    }


}
