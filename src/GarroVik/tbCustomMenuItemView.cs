/*
 * Serves as the custom view of an NSMenuItem. It draws a hover fill, the state image when the item
 * is On, and the title. A click makes its item the only On item in the menu. The click counts only
 * when MouseDown was seen in this view and the matching MouseUp lands inside it; then every other
 * item is set Off, the menu stops tracking and StateChanged is raised. Sibling views share
 * MenuItemViews, so moving over one clears the hover flag of the others, and IsMouseEntered
 * redraws only when it changes.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;

namespace GarroVik
{
    public class tbCustomMenuItemView : NSView
    {
        /// <summary>
        /// Views of the same menu; MouseMoved clears the hover flag on those whose Identifier
        /// differs from this one.
        /// </summary>
        public List<tbCustomMenuItemView> MenuItemViews { get; set; }
        
        NSDictionary _dictBackground = new NSDictionary();

        /// <summary>
        /// Loaded once per view when it is created.
        /// </summary>
        NSImage SelectedBackgroundImage = ResourcesHelper.GetImage("tbv-selected-bg.png");

        NSImage _selectedBackgroundImage;
        /// <summary>
        /// Drawn beside the title while the menu item is On; its width is reserved in the layout
        /// even when the item is Off.
        /// </summary>
        NSImage _stateOnImage;

        bool _blnMouseDown;
        string _strTitle = "";
        NSMenuItem _menuItem;
        NSFont _fontMenuItem;
        NSCellStateValue _state;

        public NSMenuItem MenuItem
        {
            get { return _menuItem; }
        }

        public string Title
        {
            get
            {
                return _strTitle;
            }
            set
            {
                _strTitle = value;
            }
        }

        /// <summary>
        /// Raises StateChanged only when the value actually changes; drawing reads MenuItem.State,
        /// not this value.
        /// </summary>
        public NSCellStateValue State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    onStateChanged();
                }
            }
        }

        void onStateChanged()
        {
            if(StateChanged!=null)
                StateChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts with an empty handler, so raising it needs no subscriber.
        /// </summary>
        public event EventHandler StateChanged = (a, b) => { };


        NSTrackingArea _trackingArea;

        #region Constructors

        public tbCustomMenuItemView()
        {
            Initialize();
        }
        
        // Called when created from unmanaged code
        public tbCustomMenuItemView(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public tbCustomMenuItemView(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion
        

        /// <summary>
        /// Main constructor. menuItem must be set, since clicks and drawing read it, and a null
        /// font becomes the 12-point system font at first draw.
        /// </summary>
        public tbCustomMenuItemView(string title, NSImage stateOnImage, NSMenuItem menuItem, NSFont font)
        {
            _strTitle = title;
            _stateOnImage = stateOnImage;
            _menuItem = menuItem;
            _fontMenuItem = font;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        /// <summary>
        /// Created lazily over the current Bounds, so clearing the field and reading it again
        /// yields an area sized to the view now.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
                }
                return _trackingArea;
            }
            set { _trackingArea = value; }
        }

        /// <summary>
        /// Removes the current area, then nulls the field so the getter builds a fresh one to add;
        /// any exception is swallowed.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            try
            {
                base.UpdateTrackingAreas();
                RemoveTrackingArea(TrackingArea);
                TrackingArea = null;
                AddTrackingArea(TrackingArea);
            }
            catch { }
        }

        /// <summary>
        /// Marks this view hovered and clears the flag on every other listed view with a different
        /// Identifier, so one item shows the hover fill; views sharing an Identifier are not
        /// cleared.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            if (MenuItemViews != null)
            {
                foreach (var item in MenuItemViews)
                {
                    if (!item.Identifier.Compare(Identifier) && item.IsMouseEntered)
                    {
                        item.IsMouseEntered = false;
                    }
                }
            }
            IsMouseEntered = true;
            base.MouseMoved(theEvent);
        }
        /// <summary>
        /// Acts only after a MouseDown in this view, and each release resets that flag.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            if (_blnMouseDown)
            {
                _blnMouseDown = false;
                CGRect viewFrame = Frame;
                CGPoint currentPoint = theEvent.LocationInWindow;
                // Maps the window point onto this row by taking Tag as the item's index and giving
                // all items this height: with 5 items, Tag 1 and 22-point rows, height is (5 - 1 -
                // 1) * 22 = 66, and the point's Y minus 66 must fall strictly inside the frame.
                nfloat height = (_menuItem.Menu.Count - _menuItem.Tag - 1) * viewFrame.Height;
                //这里算小数点位置的时候才需要 int，否则都需要nfloat进行计算，不然会导致在不同编译方式情况下，64位跟32位显示出来的位置不一样。如果值比较小就差距不大，如果比较大就差距
                //会非常明显。 共处理3处： tbCustomMenuItemView.MouseUp,tbCustomMenuItemView.DrawRect,tbCustomMenuItemView.DrawSelectedBackgroundImage;TransfersClient.RenderItem
                if (currentPoint.X > viewFrame.X && currentPoint.X < viewFrame.X + viewFrame.Width 
                    && currentPoint.Y - height > viewFrame.Y && currentPoint.Y - height < viewFrame.Y + viewFrame.Height
                    )
                {
                    // Radio behaviour: every other item goes Off and its view is redrawn, so each
                    // of those items is expected to carry a View.
                    foreach (NSMenuItem item in _menuItem.Menu.ItemArray())
                    {
                        if (item.Tag != _menuItem.Tag)
                        {
                            item.State = NSCellStateValue.Off;
                            item.View.NeedsDisplay = true;
                        }
                    }
                    _menuItem.State = NSCellStateValue.On;
                    // Closes the menu, then redraws this item and raises StateChanged directly,
                    // since the State set above belongs to the menu item and not to this view.
                    _menuItem.Menu.CancelTracking();
                    NeedsDisplay = true;
                    if (StateChanged != null)
                        StateChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Only records the press; the selection happens on release.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            _blnMouseDown = true;
        }

        /// <summary>
        /// Builds the title attributes: given color and font, left alignment and tail truncation.
        /// On failure the partly filled dictionary is still returned.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
        {
            NSMutableDictionary result = new NSMutableDictionary();
            try
            {
                NSMutableParagraphStyle style = new NSMutableParagraphStyle();
                style.Alignment = NSTextAlignment.Left;
                style.LineBreakMode = NSLineBreakMode.TruncatingTail;

                result.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
                result.SetValueForKey(font, NSAttributedString.FontAttributeName);
                result.SetValueForKey(style, NSAttributedString.ParagraphStyleAttributeName);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbCustomMenuitemView.getTextAttrible");
            }
            return result;
        }

        bool _MouseEntered;
        /// <summary>
        /// Setting the same value again does nothing, so repeated MouseMoved events don't cause
        /// redraws.
        /// </summary>
        public bool IsMouseEntered
        {
            get { return _MouseEntered; }
            set
            {
                if (_MouseEntered != value)
                {
                    _MouseEntered = value;
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Any exception aborts the rest of the draw silently.
        /// </summary>
        public override void DrawRect (CoreGraphics.CGRect dirtyRect)
        {
            Console.WriteLine("DrawRect in tbCustomMenuItemView");
            try
                {
                    CGRect viewFrame = Frame;
                    NSColor titleColor = ThemeColor.Black;
                    // The hover fill covers the whole bounds before the image and title go on top.
                    if (IsMouseEntered)
                    {
                        var color = CommonSetting.CustomizedMenuItemHoverColor;
                        color.Set();
                        NSBezierPath.FillRect(Bounds);
                    }

                    //选项图片
                    CGRect drawRect = CGRect.Empty;
                    CGRect inRect = CGRect.Empty;
                    NSImage rectImage = _stateOnImage;
                    
                    nfloat y = 0;
                    nfloat x = 8;

                    nfloat drawWitdth = 0;
                    nfloat drawHeight = 0;
                    nfloat inWitdth = 0;
                    nfloat inHeight = 0;

                    // The image sits at x 8, vertically centered, and is drawn only while MenuItem
                    // is On.
                    if (rectImage != null)
                    {
                        inWitdth = rectImage.Size.Width;
                        inHeight = rectImage.Size.Height;

                        y = ((viewFrame.Height - inHeight) / 2);

                        drawRect = new CGRect(x, y, inWitdth, inHeight);
                        inRect = new CGRect(0, 0, inWitdth, inHeight);
                        if (MenuItem.State == NSCellStateValue.On)
                        {
                            rectImage.Draw(drawRect, inRect, NSCompositingOperation.SourceOver, 1.0f);//Source over
                        }
                    }

                    if (_fontMenuItem == null)
                    {
                        _fontMenuItem = ThemeFont.SystemFontOfSize(12f);
                    }

                    // The title starts 8 points after the image and leaves 60 points on the right;
                    // a 16-point image in a 200-point row gives x 32 and width 108.
                    x += inWitdth + 8;
                    drawHeight = 0;
                    drawWitdth = viewFrame.Width - x - 60;

                    NSString t = new NSString(_strTitle);
                    NSMutableDictionary paraStyle = this.getTextAttrible(titleColor, _fontMenuItem);
                    drawHeight = t.StringSize(paraStyle).Height;

                    // Centered on the measured text height, then shifted by one point.
                    y = ((viewFrame.Height - drawHeight) / 2) + 1;
                    drawRect = new CGRect(x, y, drawWitdth, drawHeight);
                    t.DrawString(drawRect, paraStyle);
                    // Both native objects are released right after drawing.
                    t.Dispose();
                    paraStyle.Dispose();
                }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Draws SelectedBackgroundImage, or the bundled image when it is null, built for the frame
        /// and kept in _selectedBackgroundImage after the first build.
        /// </summary>
        void drawSelectedBackgroundImage()
        {
            CGRect viewFrame = Frame;
            //绘制区域
            CGRect rect = CGRect.Empty;
            CGRect inRect = CGRect.Empty;
            NSImage rectImage = null;

            using (new NSAutoreleasePool())
            {
                rectImage = _selectedBackgroundImage;
                if (rectImage == null)
                {
                    var needTransvImage = SelectedBackgroundImage;
                    if (SelectedBackgroundImage == null)
                    {
                        needTransvImage = ResourcesHelper.GetImage("tbv-selected-bg.png");
                    }
                    rectImage = needTransvImage.GetNinePartImage(this.Frame, "5,5,5,5");
                    _selectedBackgroundImage = rectImage;
                }
                if (rectImage != null)
                {
                    rect = new CGRect(0f, 0f, viewFrame.Width, viewFrame.Height);
                    rectImage.Draw(rect, rect, NSCompositingOperation.SourceIn, 1f, true, _dictBackground);//Source in 
                }
            }
        }
    }
}
