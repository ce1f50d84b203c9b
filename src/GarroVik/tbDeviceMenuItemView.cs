/*
 * Draws a device entry inside a menu: a hover highlight, the device icon, a check mark when the
 * owning menu item is on, the device name and a count badge. A tracking area feeds mouse moves,
 * which mark this view as hovered and clear hover on the other views in MenuItemViews. A press
 * followed by a release inside the item turns its menu item on, turns the others off, closes the
 * menu and raises StateChanged. The menu item and check icon come only from the device-taking
 * constructors, and both MouseUp and DrawRect rely on them.
 */
using System;
using System.Collections.Generic;

using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class tbDeviceMenuItemView : NSView
    {
        /// <summary>
        /// Set by MouseDown and cleared by MouseUp, so a release acts only when the press also
        /// landed on this view.
        /// </summary>
        private bool _blnMouseDown;
        private NSImage _selectedBackgroundImage;
        private NSImage _deviceIcon;
        private NSMenuItem _menuItem;
        private NSImage _checkIcon;
        private int _intTipcount;
        private AirDevice _device;
        private bool _MouseEntered;
        /// <summary>
        /// Changed only through State, which raises StateChanged; MouseUp changes the menu item's
        /// state instead.
        /// </summary>
        private NSCellStateValue _state;
        private NSTrackingArea _trackingArea;

        public WinHelper.SelectDevicePopupMenuTypeEnum PopupMenuType { get; set; }

        public AirDevice Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
            }
        }

        public bool IsMouseEntered
        {
            get
            {
                return _MouseEntered;
            }
            set
            {
                // Redraws only on an actual change, so repeated mouse moves inside the view don't
                // queue redraws.
                if (_MouseEntered != value)
                {
                    _MouseEntered = value;
                    NeedsDisplay = true;
                }
            }
        }

        public int TipCount
        {
            get
            {
                return _intTipcount;
            }
            set
            {
                _intTipcount = value;
            }
        }

        public List<tbDeviceMenuItemView> MenuItemViews { get; set; }

        public NSCellStateValue State
        {
            get
            {
                return _state;
            }
            set
            {
                // Setting the same value again raises nothing.
                if (_state != value)
                {
                    _state = value;
                    onStateChanged();
                }
            }
        }

        private void onStateChanged()
        {
            if (StateChanged != null)
            {
                StateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts with an empty handler, so it stays non-null unless every handler is removed; the
        /// null checks cover that case.
        /// </summary>
        public event EventHandler StateChanged = (sender, e) => { };

        private NSDictionary _dictBackground = new NSDictionary();
        /// <summary>
        /// Loaded as each view is constructed; it is read only as the source for the nine-part
        /// selected background.
        /// </summary>
        private NSImage SelectedBackgroundImage = ResourcesHelper.GetImage("tbv-selected-bg.png");

        public tbDeviceMenuItemView()
        {
            Initialize();
        }

        public tbDeviceMenuItemView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public tbDeviceMenuItemView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        public tbDeviceMenuItemView(AirDevice device, NSImage deviceIcon, NSMenuItem menuItem)
        {
            _device = device;
            _deviceIcon = deviceIcon;
            _menuItem = menuItem;
            _checkIcon = NSImageExtension.LocalImage("menu_check.png");
        }

        public tbDeviceMenuItemView(AirDevice device, NSImage deviceIcon, NSMenuItem menuItem, int tipCount) : this(device, deviceIcon, menuItem)
        {
            _intTipcount = tipCount;
        }

        /// <summary>
        /// Created on demand from the current Bounds; setting it to null makes the next read build
        /// a fresh area.
        /// </summary>
        private NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds,
                        NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved |
                        NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways |
                        NSTrackingAreaOptions.InVisibleRect,
                        this, null);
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
            try
            {
                base.UpdateTrackingAreas();
                // Removes the current area, which the getter creates if none exists yet. It then
                // discards it so the next read builds one for the new Bounds before it is added
                // back; exceptions from these calls are swallowed.
                RemoveTrackingArea(TrackingArea);
                TrackingArea = null;
                AddTrackingArea(TrackingArea);
            }
            catch
            {
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (_blnMouseDown)
            {
                _blnMouseDown = false;
                CGRect frame = Frame;
                CGPoint location = theEvent.LocationInWindow;
                // The hit test shifts by the items below this one, taking Tag as the item's
                // position from the top and every item as this view's height: with 4 items, Tag 1
                // and height 22, the offset is (4-1-1)*22 = 44.
                nfloat offset = (nfloat)(_menuItem.Menu.Count - _menuItem.Tag - 1) * frame.Height;
                if (location.X > frame.X && location.X < frame.X + frame.Width &&
                    location.Y - offset > frame.Y && location.Y - offset < frame.Y + frame.Height)
                {
                    // Every other item is turned off and redrawn so only one check mark shows.
                    foreach (NSMenuItem item in _menuItem.Menu.ItemArray())
                    {
                        if (item.Tag != _menuItem.Tag)
                        {
                            item.State = NSCellStateValue.Off;
                            item.View.NeedsDisplay = true;
                        }
                    }
                    _menuItem.State = NSCellStateValue.On;
                    // Closes the menu; StateChanged is raised on each accepted click, even when
                    // the item was already on, since State itself is not used here.
                    _menuItem.Menu.CancelTracking();
                    NeedsDisplay = true;
                    if (StateChanged != null)
                    {
                        StateChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            _blnMouseDown = true;
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            if (MenuItemViews != null)
            {
                foreach (tbDeviceMenuItemView view in MenuItemViews)
                {
                    // Views holding an equal device are left alone; every view's Device must be
                    // non-null for this comparison.
                    if (!view.Device.Equals(_device) && view.IsMouseEntered)
                    {
                        view.IsMouseEntered = false;
                    }
                }
            }
            IsMouseEntered = true;
            base.MouseMoved(theEvent);
        }

        private NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
        {
            var attributes = new NSMutableDictionary();
            var paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.Alignment = NSTextAlignment.Left;
            paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;
            attributes.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
            attributes.SetValueForKey(font, NSStringAttributeKey.Font);
            attributes.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
            return attributes;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                CGRect frame = Frame;
                NSColor textColor = ThemeColor.Black;
                if (IsMouseEntered)
                {
                    CommonSetting.CustomizedMenuItemHoverColor.Set();
                    NSBezierPath.FillRect(Bounds);
                }
                if (_device != null)
                {
                    // The icon is required; a null icon throws and the empty catch skips the rest
                    // of the drawing.
                    NSImage image = _deviceIcon;
                    nfloat left = (nfloat)24f;
                    nfloat imageWidth = image.Size.Width;
                    nfloat imageHeight = image.Size.Height;
                    // The icon sits at x 24, vertically centered; the check mark at x 10 fills the
                    // gap to its left.
                    CGRect destRect = ObjectExtension.ToInt(new CGRect(left, (frame.Height - imageHeight) / (nfloat)2, imageWidth, imageHeight));
                    CGRect sourceRect = new CGRect((nfloat)0f, (nfloat)0f, image.Size.Width, image.Size.Height);
                    image.Draw(destRect, sourceRect, NSCompositingOperation.SourceOver, (nfloat)1f);

                    if (_menuItem.State == NSCellStateValue.On && _checkIcon != null && _checkIcon.IsValid)
                    {
                        CGRect checkRect = ObjectExtension.ToInt(new CGRect((nfloat)10, (frame.Height - _checkIcon.Size.Height) / (nfloat)2, _checkIcon.Size.Width, _checkIcon.Size.Height));
                        sourceRect = new CGRect((nfloat)0, (nfloat)0, _checkIcon.Size.Width, _checkIcon.Size.Height);
                        _checkIcon.Draw(checkRect, sourceRect, NSCompositingOperation.SourceOver, (nfloat)1f);
                    }

                    // The name starts 10 points right of the icon and leaves 60 points on the
                    // right for the badge: with frame width 250 and a 16-point icon, left is 50
                    // and the text width 140.
                    left += imageWidth + (nfloat)10;
                    nfloat textWidth = frame.Width - left - (nfloat)60f;
                    var name = new NSString(_device.Name);
                    NSMutableDictionary attributes = getTextAttrible(textColor, ThemeFont.SystemFontRegular);
                    nfloat textHeight = name.StringSize(attributes).Height;
                    // Centered vertically, then moved down 2 points.
                    nfloat top = (frame.Height - textHeight) / (nfloat)2f + (nfloat)2;
                    destRect = ObjectExtension.ToInt(new CGRect(left, top, textWidth, textHeight));
                    name.DrawString(destRect, attributes);
                    name.Dispose();
                    attributes.Dispose();

                    if (_intTipcount > 0)
                    {
                        image = ImageHelper.GetTipCountImage(_intTipcount);
                        if (image.IsValid)
                        {
                            // The badge's left edge is 32 points in from the right edge, inside
                            // the 60 points kept free for it.
                            left = frame.Width - (nfloat)32f;
                            top = (frame.Height - image.Size.Height) / (nfloat)2f;
                            imageWidth = image.Size.Width;
                            imageHeight = image.Size.Height;
                            destRect = ObjectExtension.ToInt(new CGRect(left, top, imageWidth, imageHeight));
                            sourceRect = new CGRect((nfloat)0f, (nfloat)0f, imageWidth, imageHeight);
                            image.Draw(destRect, sourceRect, NSCompositingOperation.SourceOver, (nfloat)1f);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hides rather than overrides the base Dispose, so it runs only when called through this
        /// type; if the list is shared with sibling views, clearing it empties it for them as well.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            if (MenuItemViews != null)
            {
                MenuItemViews.Clear();
                MenuItemViews = null;
            }
        }

        private void drawSelectedBackgroundImage()
        {
            CGRect frame = Frame;
            CGRect rect = CGRect.Empty;
            using (new NSAutoreleasePool())
            {
                // The nine-part image is built for the frame size at the first call and reused
                // afterward.
                if (_selectedBackgroundImage == null)
                {
                    NSImage image = SelectedBackgroundImage ?? ResourcesHelper.GetImage("tbv-selected-bg.png");
                    _selectedBackgroundImage = NSImageExtension.GetNinePartImage(image, frame, "5,5,5,5");
                }
                if (_selectedBackgroundImage != null)
                {
                    rect = new CGRect((nfloat)0f, (nfloat)0f, frame.Width, frame.Height);
                    // _dictBackground is an empty dictionary, passed as the hints for this draw.
                    _selectedBackgroundImage.Draw(rect, rect, NSCompositingOperation.SourceOver, (nfloat)1f, true, _dictBackground);
                }
            }
        }
    }
}
