/*
 * Draws one custom row inside an NSMenuItem and turns a click on it into an exclusive selection.
 * From left to right, a row holds a headWidth column for the on-state image, an optional icon, the
 * Content.Name text, an optional postfix image, and a submenu arrow pinned to the right edge.
 * Width estimates how much room that layout needs. A press followed by a release inside the row
 * sets every other item in the menu Off by Tag, sets this item On, closes the menu and raises
 * StateChanged. IsHighlight switches drawing to the hover images and colours. Empty builds a
 * 4-point spacer row already attached to a new menu item.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace GarroVik
{
    public class tbMenuItemView : NSView
    {
        // is mouse down on current view
        private bool _blnMouseDown = false;

        /// <summary>
        /// The hosting menu item supplies the state, tag, menu and submenu flag read by MouseUp and
        /// DrawRect. Only the content constructors set it.
        /// </summary>
        private NSMenuItem _menuItem;
        private MenuContent _content;
        public NSImage HoverImage { get; set; }
        public NSImage Image { get; set; }
        public NSImage PostfixImage { get; set; }
        public NSFont TextFont { get; set; }
        public NSColor TextColor { get; set; }
        public NSColor HoverTextColor { get; set; }
        public NSColor HoverBackgroundColor { get; set; }
        public bool IsEmpty { get; set; }
        public NSImage OnStateImage { get; set; }
        public NSImage HoverOnStateImage { get; set; }
        public NSImage SubMenuImage { get; set; }
        public NSImage HoverSubMenuImage { get; set; }
        /// <summary>
        /// It starts as a no-op handler, so invoking it does nothing until one is assigned.
        /// </summary>
        public event EventHandler StateChanged = (a, b) => { };
        public nfloat ImageSplitWidth { get; set; } = 2.0f;
        public nfloat TextSplitWidth { get; set; } = 2.0f;
        public nfloat PostfixImageSplitWidth { get; set; } = 4.0f;
        /// <summary>
        /// A fixed 25-point column at the left holds the on-state image, and Width reserves the
        /// same amount again at the right.
        /// </summary>
        private nfloat headWidth = 25.0f;

        public MenuContent Content
        {
            get
            {
                return _content;
            }

            set
            {
                _content = value;
            }
        }

        private bool _IsHighlight;
        public bool IsHighlight
        {
            get
            {
                return _IsHighlight;
            }
            set
            {
                // Redraws only when the highlight actually changes.
                if (_IsHighlight != value)
                {
                    _IsHighlight = value;
                    this.NeedsDisplay = true;
                }
            }
        }

        private NSCellStateValue _state;
        public NSCellStateValue State
        {
            get
            {
                return _state;
            }
            set
            {
                // StateChanged is raised only on a real change. DrawRect and MouseUp read
                // _menuItem.State, not this property.
                if (_state != value)
                {
                    _state = value;
                    onStateChanged();
                }
            }
        }

        void onStateChanged()
        {
            // The sender passed is the NSMenuItem, not this view.
            StateChanged?.Invoke(_menuItem, EventArgs.Empty);
        }

        public tbMenuItemView()
        {
            Initialize();
        }

        public tbMenuItemView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public tbMenuItemView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        public tbMenuItemView(MenuContent content, NSMenuItem menuItem)
        {
            this._content = content;
            this._menuItem = menuItem;
        }

        public tbMenuItemView(MenuContent content, NSMenuItem menuItem, EventHandler stateChanged) : this(content, menuItem)
        {
            // Replaces the default handler outright, so any handlers attached earlier are dropped.
            this.StateChanged = stateChanged;
        }

        public NSMenuItem MenuItem
        {
            get
            {
                return _menuItem;
            }
        }

        /// <summary>
        /// Builds a spacer row 160 wide and 4 high with fresh GUID-named content and attaches it to
        /// a new menu item with Tag 0. Tag 0 matters in MouseUp, where items are matched by Tag.
        /// </summary>
        public static tbMenuItemView Empty()
        {
            var menuItem = new NSMenuItem();
            var v = new tbMenuItemView(new MenuContent(Common.NewGuid()), menuItem) { IsEmpty = true };
            v.SetFrameSize(new CGSize(160, 4));
            menuItem.View = v;
            menuItem.Tag = 0;
            return v;
        }

        NSTrackingArea _trackingArea;
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(this.Bounds,
                                                     NSTrackingAreaOptions.MouseEnteredAndExited |
                                                     NSTrackingAreaOptions.MouseMoved |
                                                              NSTrackingAreaOptions.ActiveAlways |
                                                              NSTrackingAreaOptions.InVisibleRect,
                                                     this,
                                                     null);
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }

        public override void UpdateTrackingAreas()
        {
            // Any exception while refreshing the tracking area is swallowed.
            try
            {
                base.UpdateTrackingAreas();

                RemoveTrackingArea(this.TrackingArea);
                this.TrackingArea = null;
                AddTrackingArea(this.TrackingArea);
            }
            catch { }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        /// <summary>
        /// Acts only on a release that follows a press in this view. The flag is cleared first, so
        /// one press yields at most one selection.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            if (_blnMouseDown)
            {
                _blnMouseDown = false;
                var frame = this.Bounds;
                var p = this.ConvertPointFromView(theEvent.LocationInWindow, null);

                // The point is in view coordinates and is checked against Bounds, which is in the
                // same coordinates.
                if (IsMouseInRect(p, frame))
                {
                    // Items are matched by Tag. Any item sharing this item's tag keeps its state,
                    // and only the others are set Off and redrawn.
                    foreach (var item in _menuItem.Menu.ItemArray())
                    {
                        if (item.Tag != _menuItem.Tag)
                        {
                            item.State = NSCellStateValue.Off;
                            if (item.View != null)
                            {
                                item.View.NeedsDisplay = true;
                            }
                        }
                    }
                    _menuItem.State = NSCellStateValue.On;

                    if (_menuItem.Menu != null)
                    {
                        // Cancelling tracking closes the open menu once the selection is made.
                        _menuItem.Menu.CancelTracking();
                    }

                    this.NeedsDisplay = true;
                    // Raised directly, because the view's State property is not involved in this
                    // path.
                    onStateChanged();
                }
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            _blnMouseDown = true;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Builds left-aligned, tail-truncating attributes. DrawRect and Width both use them, so
        /// the width estimate measures text the same way it is drawn.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
        {
            var paraStyle = new NSMutableParagraphStyle
            {
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingTail
            };

            NSMutableDictionary attributes = new NSMutableDictionary();
            attributes.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
            attributes.SetValueForKey(font, NSStringAttributeKey.Font);
            attributes.SetValueForKey(paraStyle, NSStringAttributeKey.ParagraphStyle);

            return attributes;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                // A 4-point inset used for the highlight's sides and the submenu arrow's margin.
                nfloat splitX = 4;
                var frame = this.Frame;

                NSColor textColor = IsHighlight ? HoverTextColor : TextColor;
                // Draw backgound if highlight
                if (IsHighlight && HoverBackgroundColor != null)
                {
                    // The highlight is a rounded rect inset 4 points on the left and right, at
                    // full height.
                    var highlightRect = new CGRect(splitX, this.Bounds.Y, this.Bounds.Width - splitX * 2, this.Bounds.Height).ToInt();
                    HoverBackgroundColor?.Set();
                    using (var bePath = NSBezierPath.FromRoundedRect(highlightRect, 2, 2))
                    {
                        bePath.Fill();
                    }
                }

                if (_content != null)
                {
                    nfloat drawingY = 0.0f;
                    nfloat drawingX = 0.0f;
                    nfloat width = 0.0f;
                    nfloat height = 0.0f;
                    nfloat imageWidth = 0.0f;
                    nfloat imageHeight = 0.0f;

                    CGRect rect = CGRect.Empty;
                    CGRect newRect = CGRect.Empty;
                    NSImage image = null;

                    // Horizontal room held back for the postfix image and its gap, or 0 when there
                    // is none.
                    nfloat PostSplitWidth = PostfixImage == null ? 0 : PostfixImage.Size.Width + PostfixImageSplitWidth;

                    // on state image start x
                    if (_menuItem.State == NSCellStateValue.On)
                    {
                        image = IsHighlight ? HoverOnStateImage : OnStateImage;

                        if (image != null)
                        {
                            imageWidth = image.Size.Width;
                            imageHeight = image.Size.Height;
                            // Centres the on-state image in the head column. A 16-wide image gives
                            // x=4.5 before ToInt.
                            drawingX = (headWidth - imageWidth) / 2;
                            drawingY = (frame.Height - imageHeight) / 2;
                            rect = new CGRect(drawingX, drawingY, imageWidth, imageHeight).ToInt();
                            newRect = new CGRect(0, 0, imageWidth, imageHeight);
                            image.Draw(rect,
                                       newRect,
                                       NSCompositingOperation.SourceOver,
                                       1.0f);
                        }
                    }

                    // menu image start x
                    drawingX = headWidth;
                    // Uses Image when no hover image is set, so a highlighted row still shows its
                    // icon.
                    image = IsHighlight ? HoverImage : Image;
                    if (image == null)
                    {
                        image = Image;
                    }
                    if (image != null)
                    {
                        imageWidth = image.Size.Width;
                        imageHeight = image.Size.Height;
                        rect = new CGRect(drawingX + ImageSplitWidth, (frame.Height - imageHeight) / 2, imageWidth, imageHeight).ToInt();
                        newRect = new CGRect(0.0f, 0.0f, image.Size.Width, image.Size.Height);

                        image.Draw(rect,
                                   newRect,
                                   NSCompositingOperation.SourceOver,
                                   1.0f);

                        // Moves the text start past the icon and both gaps only when an icon was
                        // drawn.
                        drawingX += (imageWidth + ImageSplitWidth + TextSplitWidth);
                    }

                    // text start x
                    drawingY = 0.0f;
                    // The text gets what remains after a headWidth reserve at the right and the
                    // postfix room. With a frame 200 wide and a 16-point icon with 2-point gaps,
                    // text starts at 45 and gets 130 points.
                    width = frame.Width - drawingX - headWidth - PostSplitWidth;

                    var labelString = new NSString(_content.Name);
                    var textAttribute = getTextAttrible(textColor, TextFont);
                    var textSize = labelString.StringSize(textAttribute);
                    height = textSize.Height;

                    drawingY = (frame.Height - height) / 2;

                    rect = new CGRect(drawingX, drawingY, width, height).ToInt();
                    labelString.DrawString(rect, textAttribute);
                    // The string and attributes are disposed as soon as the text is drawn.
                    labelString.Dispose();
                    textAttribute.Dispose();

                    // postfix image
                    drawingX += (textSize.Width + PostfixImageSplitWidth);
                    if (PostfixImage != null)
                    {
                        image = PostfixImage;

                        imageWidth = image.Size.Width;
                        imageHeight = image.Size.Height;
                        drawingY = (frame.Height - imageHeight) / 2;
                        rect = new CGRect(drawingX, drawingY, imageWidth, imageHeight).ToInt();
                        newRect = new CGRect(0.0f, 0.0f, image.Size.Width, image.Size.Height);
                        image.Draw(rect,
                                   newRect,
                                   NSCompositingOperation.SourceOver,
                                   1.0f);
                    }


                    // submenu flag start x
                    if (_menuItem.HasSubmenu)
                    {

                        image = IsHighlight ? HoverSubMenuImage : SubMenuImage;

                        if (image != null)
                        {
                            imageWidth = image.Size.Width;
                            imageHeight = image.Size.Height;

                            // The submenu arrow sits 8 points from the right edge, whatever the
                            // text or postfix widths are.
                            drawingX = frame.Width - imageWidth - splitX - 4;
                            drawingY = (frame.Height - imageHeight) / 2;
                            rect = new CGRect(drawingX, drawingY, imageWidth, imageHeight).ToInt();
                            newRect = new CGRect(0.0f, 0.0f, image.Size.Width, image.Size.Height);
                            image.Draw(rect,
                                        newRect,
                                        NSCompositingOperation.SourceOver,
                                        1.0f);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A drawing exception is logged, and the row may be left partly drawn.
                Log.Warning(ex, "");
            }
        }

        /// <summary>
        /// Adds the text width, the icon block, the postfix block and twice headWidth, mirroring
        /// the reserves in DrawRect. Text 80 wide with a 16-point icon and no postfix gives
        /// 80+20+0+50=150. If measuring throws, for example with null content, 160 is returned.
        /// </summary>
        public nfloat Width
        {
            get
            {
                nfloat width = 160;
                try
                {
                    var labelString = new NSString(this._content.Name);
                    var textAttribute = getTextAttrible(TextColor, TextFont);
                    var textSize = labelString.StringSize(textAttribute);

                    nfloat imageSplitWidth = Image == null ? 0 : Image.Size.Width + ImageSplitWidth + TextSplitWidth;
                    nfloat PostSplitWidth = PostfixImage == null ? 0 : PostfixImage.Size.Width + PostfixImageSplitWidth;

                    labelString.Dispose();
                    textAttribute.Dispose();

                    width = textSize.Width + imageSplitWidth + PostSplitWidth + headWidth * 2;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "TextLength");
                }
                return width;
            }
        }

        /// <summary>
        /// Because it is declared with new, it runs only when called through a tbMenuItemView
        /// reference, and it simply forwards to the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
