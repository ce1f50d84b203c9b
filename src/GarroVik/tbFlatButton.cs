/*
 * Draws a flat button by hand: an optional background fill, a title placed by alignment and
 * padding, an image chosen by button state, and edge lines selected by the DrawLineBorder flags.
 * Text attributes are cached in two dictionaries. Style setters either clear the normal
 * dictionary, so DrawRect rebuilds it with the hover color when underlined and a hover color is
 * set, or rebuild it immediately. A tracking area, recreated on each UpdateTrackingAreas, feeds
 * MouseEntered, MouseMoved and MouseExited. These handlers toggle the hover underline, swap the
 * cursor and raise DidMouseHover. Setting Title raises Resize when AutoSize is on.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;

namespace GarroVik
{
    [Register("tbFlatButton")]
    public class tbFlatButton : AppKit.NSButton, IResizeControl
    {
        private AppKit.NSColor _textColor = ThemeColor.Black;
        public AppKit.NSColor _selectedTextColor = ThemeColor.LightBlueColor;
        /// <summary>
        /// Attributes for normal text. Null means DrawRect rebuilds them, choosing HoverTextColor
        /// when underlined and a hover color exists, else TextColor.
        /// </summary>
        private Foundation.NSMutableDictionary _textAttrible;
        /// <summary>
        /// Attributes for the selected state, built from SelectedTextColor without bold or
        /// underline, and cleared only when that color or the line-break style changes.
        /// </summary>
        private Foundation.NSMutableDictionary _selectedTextAttrible;
        private AppKit.NSColor _hoverTextColor;
        private bool _hasHoverUnderline;
        private bool _isSelected;
        private bool _isFontUnderline;
        private bool _isFondbold;
        /// <summary>
        /// Created lazily by TrackingArea; null means the next read builds a new one from the
        /// current Bounds.
        /// </summary>
        private AppKit.NSTrackingArea _trackingArea;
        public bool AddHandCursor { get; set; }
        public float ImageInterval { get; set; }
        public float TextInterval { get; set; }
        public int ActionCode { get; set; }
        public AppKit.NSColor LineColor { get; set; }
        public DrawLineBorder_Enum DrawLineBorder { get; set; }
        public AppKit.NSColor BackgroundColor { get; set; }
        public bool WordWrap { get; set; }
        public CoreGraphics.CGSize MinimumSize { get; set; }
        public object RightSideControl { get; set; }
        public object LeftSideControl { get; set; }
        public CoreGraphics.CGRect DockMargin { get; set; }
        /// <summary>
        /// Measures the title with a fresh dictionary of TextColor, bold and underline, independent
        /// of the caches. DrawRect uses this size for placement, clipping and the tooltip decision.
        /// The temporary objects are disposed before the pool drains.
        /// </summary>
        public CoreGraphics.CGSize TitleSize
        {
            get
            {
                CoreGraphics.CGSize size = CoreGraphics.CGSize.Empty;
                using (var pool = new Foundation.NSAutoreleasePool())
                {
                    var dictTemp = this.getTextAttrible(this.TextColor, this.IsFontBold, this.IsFontUnderline);
                    Foundation.NSString tmpStr = new Foundation.NSString(this.Title);
                    size = tmpStr.StringSize(dictTemp);
                    tmpStr.Dispose();
                    dictTemp.Dispose();
                }
                return size;
            }
        }
        public bool AutoSize { get; set; }
        public event EventHandler Resize;
        public event EventHandler<bool> DidMouseHover;
        public void SetStyle(AppKit.NSColor hoverTextcolor, AppKit.NSColor textColor)
        {
            this.HoverTextColor = hoverTextcolor;
            this.TextColor = textColor;
        }
        public void SetStyle(AppKit.NSColor hoverTextcolor, AppKit.NSColor textColor, bool isFontUnderline, bool hasHoverUnderline)
        {
            this.HoverTextColor = hoverTextcolor;
            this.TextColor = textColor;
            this.IsFontUnderline = isFontUnderline;
            this.HasHoverUnderline = hasHoverUnderline;
        }
        public void SetStyle(AppKit.NSColor selectedTextcolor, AppKit.NSColor hoverTextcolor, AppKit.NSColor textColor, bool isFontUnderline, bool hasHoverUnderline, bool allowHandCursor)
        {
            this.SelectedTextColor = selectedTextcolor;
            this.HoverTextColor = hoverTextcolor;
            this.TextColor = textColor;
            this.IsFontUnderline = isFontUnderline;
            this.HasHoverUnderline = hasHoverUnderline;
            this.AddHandCursor = allowHandCursor;
        }
        public void SetStyle(AppKit.NSColor hoverTextcolor, AppKit.NSColor textColor, bool isFontUnderline, bool hasHoverUnderline, bool allowHandCursor)
        {
            this.HoverTextColor = hoverTextcolor;
            this.TextColor = textColor;
            this.IsFontUnderline = isFontUnderline;
            this.HasHoverUnderline = hasHoverUnderline;
            this.AddHandCursor = allowHandCursor;
        }
        /// <summary>
        /// Both caches are dropped because the paragraph style inside them copies
        /// Cell.LineBreakMode when it is built.
        /// </summary>
        public void SetStyle(AppKit.NSColor textColor, float textInterval, float imageInterval, AppKit.NSLineBreakMode lineBreakMode)
        {
            this.TextInterval = textInterval;
            this.ImageInterval = imageInterval;
            this.TextColor = textColor;
            this.Cell.LineBreakMode = lineBreakMode;
            this._textAttrible.DisposeEx();
            this._textAttrible = null;
            this._selectedTextAttrible.DisposeEx();
            this._selectedTextAttrible = null;
        }
        public new string Title
        {
            get { return base.Title; }
            // Resize fires only when AutoSize is true, so listeners can refit the button to the
            // new text.
            set
            {
                base.Title = value;
                this.onResize();
            }
        }
        private void onResize()
        {
            if (this.AutoSize)
            {
                this.Resize?.Invoke(this, EventArgs.Empty);
            }
        }
        public AppKit.NSColor HoverTextColor
        {
            get { return this._hoverTextColor; }
            // Clears the normal cache without requesting a redraw, so the color shows at the next
            // draw.
            set
            {
                if (this._hoverTextColor != value)
                {
                    this._hoverTextColor = value;
                    this._textAttrible = null;
                }
            }
        }
        public bool HasHoverUnderline
        {
            get
            {
                return this._hasHoverUnderline;
            }
            set
            {
                // Clearing the cache lets the next draw pick the hover or normal color to match
                // the underline.
                if (this._hasHoverUnderline != value)
                {
                    this._hasHoverUnderline = value;
                    this._textAttrible = null;
                    this.NeedsDisplay = true;
                }
            }
        }
        public new AppKit.NSColor TextColor
        {
            get { return this._textColor; }
            set
            {
                if (this._textColor != value)
                {
                    this._textColor = value;
                    this._textAttrible = null;
                    this.NeedsDisplay = true;
                }
            }
        }
        public AppKit.NSColor SelectedTextColor
        {
            get { return this._selectedTextColor; }
            set
            {
                if (this._selectedTextColor != value)
                {
                    this._selectedTextColor = value;
                    this._selectedTextAttrible = null;
                    this.NeedsDisplay = true;
                }
            }
        }
        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                // Only the flag changes; DrawRect switches between the two caches from it.
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    this.NeedsDisplay = true;
                }
            }
        }
        public bool IsFontUnderline
        {
            get { return this._isFontUnderline; }
            set
            {
                // Hover handlers toggle this, and each change clears the cache, so the next draw
                // switches between hover and normal color.
                if (this._isFontUnderline != value)
                {
                    this._isFontUnderline = value;
                    this._textAttrible = null;
                    this.NeedsDisplay = true;
                }
            }
        }
        public bool IsFontBold
        {
            get { return this._isFondbold; }
            set
            {
                if (this._isFondbold != value)
                {
                    this._isFondbold = value;
                    // Rebuilds the normal attributes immediately with TextColor, whatever the
                    // underline state.
                    this._textAttrible = this.getTextAttrible(this.TextColor, this.IsFontBold, this.IsFontUnderline);
                    this.NeedsDisplay = true;
                }
            }
        }
        private AppKit.NSTrackingArea TrackingArea
        {
            get
            {
                if (this._trackingArea == null)
                {
                    // Covers the current Bounds and asks for enter, exit, move and cursor-update
                    // events while the app is inactive too. InVisibleRect keeps the region matched
                    // to the visible part.
                    this._trackingArea = new AppKit.NSTrackingArea(this.Bounds, AppKit.NSTrackingAreaOptions.MouseEnteredAndExited | AppKit.NSTrackingAreaOptions.CursorUpdate | AppKit.NSTrackingAreaOptions.ActiveAlways | AppKit.NSTrackingAreaOptions.InVisibleRect | AppKit.NSTrackingAreaOptions.MouseMoved, this, null);
                }
                return this._trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }
        public tbFlatButton()
        {
        }

        public tbFlatButton(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// AppKit calls this when geometry changes. The old area is removed, nulled so the getter
        /// builds one from the new Bounds, and added back. The hover underline is then cleared
        /// until a later enter or move event sets it again.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            this.RemoveTrackingArea(this.TrackingArea);
            this.TrackingArea = null;
            this.AddTrackingArea(this.TrackingArea);
            if (this._hasHoverUnderline)
            {
                this.IsFontUnderline = false;
            }
        }

        /// <summary>
        /// Sets the backing fields directly after nib loading, bypassing setters, so no cache is
        /// cleared and no redraw is requested.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            this._isFontUnderline = false;
            this._isFondbold = false;
            this._textColor = ThemeColor.Black;
            this.LineColor = ThemeColor.LightGray;
        }
        /// <summary>
        /// Builds a dictionary of the color, a paragraph style copying Alignment and
        /// Cell.LineBreakMode, optional underline and the button's Font. If a step throws, the
        /// dictionary filled so far is still returned.
        /// </summary>
        private Foundation.NSMutableDictionary getTextAttrible(Foundation.NSObject textColor, bool isFontBold, bool isFontUnderLine)
        {
            Foundation.NSMutableDictionary _dictText = new Foundation.NSMutableDictionary();
            try
            {
                AppKit.NSMutableParagraphStyle paragraph = new AppKit.NSMutableParagraphStyle();
                paragraph.Alignment = this.Alignment;
                paragraph.LineBreakMode = this.Cell.LineBreakMode;
                _dictText.SetValueForKey(textColor, AppKit.NSStringAttributeKey.ForegroundColor);
                _dictText.SetValueForKey(paragraph, AppKit.NSStringAttributeKey.ParagraphStyle);
                if (isFontBold)
                {
                    // A negative stroke width strokes and fills the glyphs, which stands in for
                    // bold here.
                    _dictText.SetValueForKey(new Foundation.NSNumber(-1), AppKit.NSStringAttributeKey.StrokeWidth);
                }
                if (isFontUnderLine)
                {
                    // A value of 1 is NSUnderlineStyle.Single.
                    _dictText.SetValueForKey(new Foundation.NSNumber(1), AppKit.NSStringAttributeKey.UnderlineStyle);
                }
                _dictText.SetValueForKey(this.Font, AppKit.NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                GarroVik.Log.Warning(ex, "getTextAttrible");
            }

            return _dictText;
        }
        /// <summary>
        /// The hand cursor is set only when AddHandCursor is on. The underline is applied only
        /// while Enabled, but DidMouseHover is raised either way.
        /// </summary>
        public override void MouseEntered(AppKit.NSEvent theEvent)
        {
            if (this.AddHandCursor)
            {
                AppKit.NSCursor.PointingHandCursor.Set();
            }
            base.MouseEntered(theEvent);
            if (this._hasHoverUnderline && this.Enabled)
            {
                this.IsFontUnderline = true;
            }
            DidMouseHover?.Invoke(this, true);
        }
        /// <summary>
        /// An empty body keeps base cursor handling from replacing the cursor set in MouseEntered
        /// and MouseExited.
        /// </summary>
        public override void CursorUpdate(AppKit.NSEvent theEvent)
        {
        }
        /// <summary>
        /// Unlike MouseEntered, the underline is cleared even when disabled, so a disabled button
        /// never keeps it.
        /// </summary>
        public override void MouseExited(AppKit.NSEvent theEvent)
        {
            if (this.AddHandCursor)
            {
                AppKit.NSCursor.ArrowCursor.Set();
            }
            base.MouseExited(theEvent);
            if (this._hasHoverUnderline)
            {
                this.IsFontUnderline = false;
            }
            DidMouseHover?.Invoke(this, false);
        }
        /// <summary>
        /// Reapplies the underline while the pointer moves inside, for example after
        /// UpdateTrackingAreas cleared it.
        /// </summary>
        public override void MouseMoved(AppKit.NSEvent theEvent)
        {
            base.MouseMoved(theEvent);
            if (this._hasHoverUnderline && this.Enabled)
            {
                this.IsFontUnderline = true;
            }
        }
        /// <summary>
        /// Disabling clears the underline field directly and caches attributes in
        /// ThemeColor.ShadowGray; enabling caches TextColor. The redraw is requested only when the
        /// state changes. base.Enabled is assigned last so the comparison still sees the old value.
        /// </summary>
        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                if (value == false)
                {
                    this._isFontUnderline = false;
                    this._textAttrible = this.getTextAttrible(ThemeColor.ShadowGray, this.IsFontBold, this.IsFontUnderline);
                }
                else
                {
                    this._textAttrible = this.getTextAttrible(this.TextColor, this.IsFontBold, this.IsFontUnderline);
                }
                if (base.Enabled != value)
                {
                    this.NeedsDisplay = true;
                }
                base.Enabled = value;
            }
        }

        /// <summary>
        /// The normal attribute cache is disposed here; the selected one is not.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (_textAttrible != null)
            {
                _textAttrible.Dispose();
            }
        }

        /// <summary>
        /// Positions are computed from Frame's size, while the background fill covers only
        /// dirtyRect.
        /// </summary>
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            CoreGraphics.CGRect frame = this.Frame;
            try
            {
                if (this.BackgroundColor != null)
                {
                    this.BackgroundColor.Set();
                    AppKit.NSBezierPath.FillRect(dirtyRect);
                }
                CoreGraphics.CGPoint pointText = CoreGraphics.CGPoint.Empty;
                CoreGraphics.CGSize sizeText = this.TitleSize;
                if (this.Title.IsNotEmpty())
                {
                    if (this._textAttrible == null)
                    {
                        if (this._isFontUnderline && this._hoverTextColor != null)
                        {
                            this._textAttrible = this.getTextAttrible(this._hoverTextColor, this.IsFontBold, this.IsFontUnderline);
                        }
                        else
                        {
                            this._textAttrible = this.getTextAttrible(this._textColor, this.IsFontBold, this.IsFontUnderline);
                        }
                    }
                    Foundation.NSString tmpStr = new Foundation.NSString(this.Title);
                    // With border lines the title sits 2 points above center, otherwise 1.
                    if (this.DrawLineBorder > 0)
                    {
                        pointText = new CoreGraphics.CGPoint((frame.Width - sizeText.Width) / 2f, (frame.Height - sizeText.Height) / 2f - 2f).ToInt();
                    }
                    else
                    {
                        pointText = new CoreGraphics.CGPoint((frame.Width - sizeText.Width) / 2f, (frame.Height - sizeText.Height) / 2f - 1f).ToInt();
                    }
                    // For example, with a frame width of 100, a text width of 40 and TextInterval
                    // 8, Left gives X = 8, Right gives 100 - 40 - 8 = 52, and Center gives 30.
                    // Other alignments put the text at (0, 0), resetting Y as well.
                    switch ((this.Alignment))
                    {
                        case AppKit.NSTextAlignment.Left:
                            pointText.X = (nfloat)this.TextInterval;
                            break;
                        case AppKit.NSTextAlignment.Right:
                            pointText.X = frame.Width - sizeText.Width - (nfloat)this.TextInterval;
                            break;
                        case AppKit.NSTextAlignment.Center:
                            pointText.X = (nfloat)(int)((frame.Width - sizeText.Width) / 2f);
                            break;
                        default:
                            pointText = CoreGraphics.CGPoint.Empty; break;
                    }
                    CoreGraphics.CGRect rect = this.Bounds;
                    // Without WordWrap the text rect is clipped to the width left after X. For
                    // example, a bounds width of 100, X = 70 and text width 40 give a rect 30
                    // wide.
                    if (!this.WordWrap)
                    {
                        if (this.Bounds.Width - pointText.X > sizeText.Width)
                        {
                            rect = new CoreGraphics.CGRect(pointText, new CoreGraphics.CGSize(sizeText.Width, sizeText.Height));
                        }
                        else
                        {
                            rect = new CoreGraphics.CGRect(pointText, new CoreGraphics.CGSize(this.Bounds.Width - pointText.X, sizeText.Height));
                        }
                    }
                    else
                    {
                        // With WordWrap the whole Bounds is used, shifted right past the image
                        // plus 10 only when both Image and AlternateImage are set.
                        if (this.Image != null && this.AlternateImage != null)
                        {
                            rect = new CoreGraphics.CGRect(this.Image.Size.Width + 10, rect.Y, rect.Width - Image.Size.Width - 10, rect.Height);
                            pointText.X = rect.X;
                        }
                    }
                    if (this._isSelected)
                    {
                        if (this._selectedTextAttrible == null)
                        {
                            this._selectedTextAttrible = this.getTextAttrible(this._selectedTextColor, false, false);
                        }
                        tmpStr.DrawString(rect, this._selectedTextAttrible);
                    }
                    else
                    {
                        tmpStr.DrawString(rect, this._textAttrible);
                    }
                    // The tooltip shows the title only when the measured text is wider than its
                    // drawing rect, meaning it was cut; otherwise it is cleared.
                    if (sizeText.Width > rect.Width)
                    {
                        this.ToolTip = (string)tmpStr;
                    }
                    else
                    {
                        this.ToolTip = "";
                    }
                    tmpStr.Dispose();
                }
                // In the On state AlternateImage is used, falling back to Image when it is null.
                AppKit.NSImage image = this.State != AppKit.NSCellStateValue.On ? this.Image : (this.AlternateImage ?? this.Image);
                if (image != null)
                {
                    nfloat drawPosition = 0;
                    CoreGraphics.CGSize imageSize = image.Size;
                    // Left and right images sit ImageInterval from that edge when ImageInterval is
                    // positive, otherwise 5 points beside the title.
                    switch ((this.ImagePosition))
                    {
                        case AppKit.NSCellImagePosition.ImageLeft:
                            if (this.ImageInterval > 0)
                            {
                                drawPosition = (nfloat)this.ImageInterval;
                            }
                            else
                            {
                                drawPosition = pointText.X - imageSize.Width - 5;
                            }
                            break;
                        case AppKit.NSCellImagePosition.ImageRight:
                            if (this.ImageInterval > 0)
                            {
                                drawPosition = frame.Width - imageSize.Width - (nfloat)this.ImageInterval;
                            }
                            else
                            {
                                drawPosition = pointText.X + sizeText.Width + 5;
                            }
                            break;
                        case AppKit.NSCellImagePosition.ImageOverlaps:
                        case AppKit.NSCellImagePosition.ImageOnly:
                            drawPosition = (frame.Width - imageSize.Width) / 2;
                            break;
                    }
                    // A position of exactly 0 means no image is drawn. That covers ImagePosition
                    // values not listed above and a computed position that lands on 0.
                    if (drawPosition != 0)
                    {
                        CoreGraphics.CGRect imageFrom = new CoreGraphics.CGRect(0, 0, imageSize.Width, imageSize.Height);
                        CoreGraphics.CGRect imageTo;
                        if (this.DrawLineBorder > 0)
                        {
                            imageTo = new CoreGraphics.CGRect(drawPosition, (frame.Height - imageSize.Height) / 2f - 2f, imageSize.Width, imageSize.Height).ToInt();
                        }
                        else
                        {
                            imageTo = new CoreGraphics.CGRect(drawPosition, (frame.Height - imageSize.Height) / 2f, imageSize.Width, imageSize.Height).ToInt();
                        }
                        image.Draw(imageTo, imageFrom, AppKit.NSCompositingOperation.SourceOver, 1, true, new Foundation.NSDictionary());
                    }
                }
                // DrawLineBorder is a set of flags; any positive value draws the selected edges in
                // LineColor. Top is stroked along y = 0 and Bottom along y = Frame.Height.
                if (this.DrawLineBorder > 0)
                {
                    this.LineColor.Set();
                    CoreGraphics.CGPoint startPoint = CoreGraphics.CGPoint.Empty;
                    CoreGraphics.CGPoint endPoint = CoreGraphics.CGPoint.Empty;
                    if ((this.DrawLineBorder & DrawLineBorder_Enum.Top) == DrawLineBorder_Enum.Top)
                    {
                        startPoint = new CoreGraphics.CGPoint(0, 0);
                        endPoint = new CoreGraphics.CGPoint(frame.Width, 0);
                        AppKit.NSBezierPath.StrokeLine(startPoint, endPoint);
                    }
                    if ((this.DrawLineBorder & DrawLineBorder_Enum.Right) == DrawLineBorder_Enum.Right)
                    {
                        startPoint = new CoreGraphics.CGPoint(frame.Width, 0);
                        endPoint = new CoreGraphics.CGPoint(frame.Width, frame.Height);
                        AppKit.NSBezierPath.StrokeLine(startPoint, endPoint);
                    }
                    if ((this.DrawLineBorder & DrawLineBorder_Enum.Left) == DrawLineBorder_Enum.Left)
                    {
                        startPoint = new CoreGraphics.CGPoint(0, 0);
                        endPoint = new CoreGraphics.CGPoint(0, frame.Height);
                        AppKit.NSBezierPath.StrokeLine(startPoint, endPoint);
                    }
                    if ((this.DrawLineBorder & DrawLineBorder_Enum.Bottom) == DrawLineBorder_Enum.Bottom)
                    {
                        startPoint = new CoreGraphics.CGPoint(0, frame.Height);
                        endPoint = new CoreGraphics.CGPoint(frame.Width, frame.Height);
                        AppKit.NSBezierPath.StrokeLine(startPoint, endPoint);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        void ReleaseDesignerOutlets()
        {
        }
    }
}
