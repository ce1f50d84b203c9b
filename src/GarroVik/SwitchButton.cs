/*
 * Draws a row of titled segments inside a light grey rounded outline and tracks hover and
 * selection for them. Callers fill Buttons, set TitleFont, then call Initinal, which measures each
 * title, gives each item its Bounds and TitleSize, records the selected key and widens the view to
 * fit. DrawRect, MouseMoved and MouseDown all read those per-item Bounds. Selection changes either
 * through SelectItem, which raises no callback, or through a click finished in MouseDown.
 * MouseDown invokes Activated only when the clicked item's key differs from the one kept in
 * _lastButtonKey. Hover flags are updated on mouse move and exit, and the view is redrawn only
 * when a flag actually flipped.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    [Register("SwitchButton")]
    public class SwitchButton : NSView
    {
        /// <summary>
        /// Created on first access through Buttons, so items can be added before Initinal runs.
        /// </summary>
        List<SwitchButtonItem> _items;

        /// <summary>
        /// Public field holding the click callback; Initinal overwrites it, and MouseDown invokes
        /// it with the newly selected item.
        /// </summary>
        public EventHandler<SwitchButtonItem> Activated;
        // 用於保存最后一次被選中的按鈕鍵值
        string _lastButtonKey = "";

        public NSFont TitleFont { get; set; }


        /// <summary>
        /// Becomes true once Initinal has run; nothing in this class reads it.
        /// </summary>
        public bool HasInitinal { get; private set; }

        public SwitchButton()
        {
        }

        public SwitchButton(CGRect frame)
        {
            this.Frame = frame;
        }

        public SwitchButton(IntPtr handle) : base(handle)
        {
        }

        public List<SwitchButtonItem> Buttons
        {
            get
            {
                // Lazy creation means Buttons never returns null.
                if (_items == null)
                {
                    _items = new List<SwitchButtonItem>();
                }

                return _items;
            }
        }

        /// <summary>
        /// Stores the callback, lays the items out left to right and resizes the view to their
        /// total width. It must run after items are added and TitleFont is set, because the
        /// TitleSize and Bounds cached on each item are what drawing and hit testing use later.
        /// </summary>
        public void Initinal(EventHandler<SwitchButtonItem> activated)
        {
            this.Activated = activated;

            HasInitinal = true;

            // xOffset starts at 1 and the final width adds 2, which leaves a 1-point margin on
            // both sides. For example, titles 40 and 60 wide give items 64 and 84 wide at x=1 and
            // x=65, and a view 150 wide.
            nfloat totalWidth = 0.0f;
            nfloat xOffset = 1.0f;

            CGRect oldFrame = Bounds;
            foreach (var button in Buttons)
            {
                // A null TitleFont falls back inside getTextAttribute to the small system theme
                // font.
                var textAttribute = getTextAttribute(ThemeColor.BlackTextColor, TitleFont, false);

                CGSize titleSize = new NSString(button.Title).StringSize(textAttribute).ToInt();
                button.TitleSize = titleSize;

                // Each item is 24 points wider than its title, which becomes 12 on each side once
                // the title is centred in DrawRect. Height is fixed at 28 and y at 0, whatever the
                // view's height.
                button.Bounds = new CGRect(xOffset, 0, titleSize.Width + 24, 28).ToInt();
                xOffset += button.Bounds.Width;
                totalWidth += button.Bounds.Width;

                // If several items start out selected, the last one in list order becomes
                // _lastButtonKey.
                if (button.IsSelected)
                {
                    _lastButtonKey = button.Key;
                }
            }

            oldFrame = Frame;
            // Only the width is recomputed; origin and height keep their previous values.
            this.Frame = new CGRect(oldFrame.X, oldFrame.Y, totalWidth + 2, oldFrame.Height).ToInt();
        }

        /// <summary>
        /// Selects the items whose key Compare matches and deselects the rest, without invoking
        /// Activated. _lastButtonKey takes the newly selected key, and it is cleared when the item
        /// holding it is deselected. When no key matches, every item ends deselected.
        /// </summary>
        public void SelectItem(string key)
        {
            bool hasChanged = false;
            foreach (var button in Buttons)
            {
                bool old = button.IsSelected;
                bool selected = (button.Key.Compare(key));
                if (old != selected)
                {
                    hasChanged = true;
                    button.IsSelected = selected;

                    if (button.IsSelected)
                    {
                        _lastButtonKey = button.Key;
                    }
                    else if (_lastButtonKey.Compare(button.Key))
                    {
                        _lastButtonKey = "";
                    }
                }
            }

            // Requests a redraw only when at least one item's selection flipped.
            NeedsDisplay = hasChanged;
        }

        /// <summary>
        /// Fills the rounded background, then draws each item in turn: the selected item's
        /// background image, the centred title in a colour chosen by its selected and hover state,
        /// and separators between neighbours.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            // 保存当前上下文并设置一些大概的配置
            var context = NSGraphicsContext.CurrentContext;
            if (context != null)
            {
                context.ImageInterpolation = NSImageInterpolation.Medium;
                context.ShouldAntialias = true;
            }

            // A radius of 13 is close to half the 28-point item height, so the ends come out
            // almost semicircular.
            nfloat cornerRadius = 13;
            ThemeColor.FromRgb(234, 234, 234).Set();
            using (var bezPath = new NSBezierPath())
            {
                bezPath.AppendPathWithRoundedRect(Bounds, cornerRadius, cornerRadius);
                // The clip is set before the fill, so the selected item's image drawn later stays
                // inside the rounded outline.
                bezPath.AddClip();
                bezPath.Fill();
            }


            // FindIndex gives -1 when no item is selected, and the separator test below relies on
            // that value.
            int selectedIndex = Buttons.FindIndex((aa) => { return aa.IsSelected; });

            for (int i = 0; i < Buttons.Count; i++)
            {
                var button = Buttons[i];

                if (button.IsSelected)
                {

                    // The background image is built once from the bundled image at the item's
                    // width, then cached on the item in BackgroundImage. It is rebuilt only when
                    // IsValid rejects it.
                    NSImage image = button.BackgroundImage;
                    if (image == null)
                    {
                        image = NSImageExtension.LocalImage("tab_business_checked.png").GetThreePartImage(button.Bounds.Width, "30,0,30,0");
                    }

                    if (!image.IsValid())
                    {
                        image = NSImageExtension.LocalImage("tab_business_checked.png").GetThreePartImage(button.Bounds.Width, "30,0,30,0");
                    }

                    if (image.IsValid())
                    {
                        button.BackgroundImage = image;
                        // The image is inset 1 point at the top and bottom of the item and scaled
                        // from its full size into that rect.
                        var position = new CGRect(button.Bounds.X,
                                                      button.Bounds.Y + 1,
                                                      button.Bounds.Width,
                                                      button.Bounds.Height - 2);
                        var oriSize = new CGRect(CGPoint.Empty, image.Size);
                        image.DrawInRect(position,
                                         oriSize,
                                         NSCompositingOperation.SourceOver,
                                         1.0f);
                    }

                }


                // Centres the title using the TitleSize measured in Initinal. For an item 64x28
                // with a title 40x16, the title is drawn 12 points in from the item's left edge
                // and 6 points from its bottom.
                CGPoint point = new CGPoint(button.Bounds.Left + (button.Bounds.Width - button.TitleSize.Width) / 2,
                                           button.Bounds.Y + (button.Bounds.Height - button.TitleSize.Height) / 2).ToInt();

                // Selected items use the link colours and unselected items the grey ones, and each
                // pair has a separate hover variant.
                NSColor textColor = button.IsSelected ? (button.IsHovered ? ThemeColor.HoverUrlColor : ThemeColor.LinkUrlColor):
                    (button.IsHovered ? ThemeColor.HoverGrayTextColor :ThemeColor.GrayTextColor);
                using (var titleString = new NSString(button.Title))
                {
                    using (var textAttribute = getTextAttribute(textColor, TitleFont, false))
                    {
                        titleString.DrawAtPoint(point, textAttribute);
                    }
                }


                // Draws a 1-point line at the item's right edge, except on the item just before
                // the selected one, the selected item itself, and the last item. With four items
                // and index 2 selected, only item 0 gets a line; with none selected, every item
                // but the last does. Each line runs from y=8 to 8 points below the top, which is
                // 12 points tall on a 28-point item.
                if (i != selectedIndex - 1)
                {
                    if ((i != selectedIndex) && (i != Buttons.Count - 1))
                    {
                        ThemeColor.LineColor.Set();
                        NSBezierPath.FillRect(new CGRect(button.Bounds.Right,
                                                          8,
                                                          1,
                                                          button.Bounds.Height - 16));
                    }
                }
            }
        }

        NSTrackingArea _trackingArea;
        /// <summary>
        /// The getter builds an area from the current Bounds on demand; setting it to null forces
        /// the next read to build a fresh one.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    // ActiveAlways keeps tracking working while the window is not key,
                    // InVisibleRect makes AppKit follow the visible rect instead of the rect
                    // passed here, and CursorUpdate routes cursor events to the CursorUpdate
                    // override.
                    _trackingArea = new NSTrackingArea(Bounds,
                                                     NSTrackingAreaOptions.MouseEnteredAndExited |
                                                     NSTrackingAreaOptions.MouseMoved |
                                                              NSTrackingAreaOptions.ActiveAlways |
                                                              NSTrackingAreaOptions.CursorUpdate |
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
            base.UpdateTrackingAreas();

            // Removes the old area, clears the field and reads the property again, so the area
            // added back is the freshly built one.
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        public override void CursorUpdate(NSEvent theEvent)
        {
            NSCursor.PointingHandCursor.Set();
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            NSCursor.PointingHandCursor.Set();
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            // Converts the window location into view coordinates before hit testing it against
            // each item's Bounds.
            var point = ConvertPointFromView(theEvent.LocationInWindow, null);

            bool hasChanged = false;
            foreach (var button in Buttons)
            {
                bool isHovered = IsMouseInRect(point, button.Bounds);
                if (isHovered != button.IsHovered)
                {
                    button.IsHovered = isHovered;
                    hasChanged = true;
                }
            }
            // Redraws only when some item's hover flag changed.
            NeedsDisplay = hasChanged;
        }

        public override void MouseExited(NSEvent theEvent)
        {
            // Restores the arrow cursor and clears every hover flag.
            NSCursor.ArrowCursor.Set();

            bool hasChanged = false;
            foreach (var button in Buttons)
            {
                if (button.IsHovered)
                {
                    button.IsHovered = false;
                    hasChanged = true;
                }
            }
            NeedsDisplay = hasChanged;
        }

        /// <summary>
        /// Runs its own loop that waits for the left button to be released, so selection happens on
        /// release rather than on press. The release point is tested against the view Bounds
        /// captured at the press.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            bool keepOn = true;

            CGRect rect = this.Bounds;

            while (keepOn)
            {
                // The loop ends without any selection if the view has left its window.
                if (Window == null)
                {
                    break;
                }

                // Only left-mouse-up events are taken from the queue here; other events stay where
                // they are.
                theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp);
                var point = ConvertPointFromView(theEvent.LocationInWindow, null);
                var isInside = IsMouseInRect(point, rect);

                NSEventType theType = theEvent.Type;

                switch (theType)
                {
                    case NSEventType.LeftMouseUp:
                        {
                            keepOn = false;

                            bool hasChanged = false;

                            // A release outside the view, or while the view is hidden, leaves the
                            // selection unchanged.
                            if ((isInside && (!this.Hidden)))
                            {
                                foreach (var button in Buttons)
                                {
                                    // Every item is reselected from the release point. A release
                                    // that lands in no item's Bounds, such as the 1-point left
                                    // margin, deselects all items and leaves _lastButtonKey as it
                                    // was.
                                    button.IsSelected = IsMouseInRect(point, button.Bounds);
                                    // Clicking the item that is already selected keeps it selected
                                    // without invoking Activated.
                                    if (button.IsSelected && (!_lastButtonKey.Compare(button.Key)))
                                    {
                                        _lastButtonKey = button.Key;
                                        hasChanged = true;
                                        Activated?.Invoke(this, button);
                                    }
                                }
                                NeedsDisplay = hasChanged;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 獲取文字繪制的設定參數
        /// </summary>
        /// <returns>The text attrible.</returns>
        /// <param name="textColor">文字顏色</param>
        /// <param name="textFont">文字字體</param>
        /// <param name="underline">是否加下劃線</param>
        /// <param name="textAlignment">對齊方式</param>
        NSMutableDictionary getTextAttribute(NSColor textColor, NSFont textFont, bool underline, NSTextAlignment textAlignment = NSTextAlignment.Center)
        {
            // A null colour or font falls back to the theme defaults, and text uses clipping line
            // breaks with centred alignment by default. If an exception occurs, it is logged and
            // the dictionary is returned with whatever it held so far.
            if (textColor == null)
            {
                textColor = ThemeColor.BlackTextColor;
            }

            if (textFont == null)
            {
                textFont = ThemeFont.SystemFontSmall;
            }

            NSMutableDictionary attributes = new NSMutableDictionary();
            try
            {
                var paraStyle = new NSMutableParagraphStyle
                {
                    Alignment = textAlignment,
                    LineBreakMode = NSLineBreakMode.Clipping
                };

                attributes.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                attributes.SetValueForKey(paraStyle, NSStringAttributeKey.ParagraphStyle);
                if (underline)
                {
                    // An underline style of 1 is a single underline.
                    attributes.SetValueForKey(NSNumber.FromInt32(1), NSStringAttributeKey.UnderlineStyle);
                }

                attributes.SetValueForKey(textFont, NSStringAttributeKey.Font);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ActionTextField.getTextAttrible");
            }
            return attributes;
        }
    }
}
