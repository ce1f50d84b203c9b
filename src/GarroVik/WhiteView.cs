/*
 * Draws a custom AppKit view in layers: a background image (optionally sliced by a split string)
 * or a filled, optionally rounded and bordered background, then chosen edge lines, then content.
 * The content is either a centred row of titles with icons and separators, or one centred text
 * with an optional icon to its left. Plain property setters only store values; SetText,
 * SetStyle(text, …) and hover changes request a redraw. Text attributes are built lazily into
 * _textAttr and shared by GetTitleSize and DrawRect; GetTitleSize fills each title's DrawText and
 * TextSize, which DrawRect then reads and disposes. Mouse-down and superview resizes raise the
 * Activated and Resize handlers.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so nibs and storyboards
    /// can create it by that name.
    /// </summary>
    [Register("WhiteView")]
    public class WhiteView : NSView
    {
        public int ActionCode { get; set; }
        /// <summary>
        /// Treated as a set of flags: DrawRect tests Top, Right, Left and Bottom separately, so
        /// several edges can be drawn at once.
        /// </summary>
        public DrawLineBorder_Enum DrawLineBorder { get; set; }
        public NSColor LineColor { get; set; } = ThemeColor.LineColor;

        public NSColor BackgroundColor { get; set; } = ThemeColor.White;

        public float CornerRadius { get; set; }

        public string Text { get; set; }
        public NSFont TextFont { get; set; }
        public NSColor TextColor { get; set; }

        /// <summary>
        /// 文本左边的icon
        /// </summary>
        public NSImage TextIcon { get; set; }
        public NSTextAlignment TextAlignment { get; set; }
        /// <summary>
        /// 是否向上传递滚动事件
        /// </summary>
        public bool AllowScrollNextResponder { get; set; }

        /// <summary>
        /// 背景图
        /// </summary>
        public NSImage MLayerBackgroundImage { get; set; }

        /// <summary>
        /// 背景图Spliter
        /// </summary>
        public string MLayerBackgroundImageSpliter { get; set; }

        /// <summary>
        /// 是否画外框
        /// </summary>
        public bool DrawOuterBorder { get; set; }

        /// <summary>
        /// 外框线条宽度
        /// </summary>
        public int OuterBorderLineWidth { get; set; }
        /// <summary>
        /// 外框线条颜色
        /// </summary>
        public NSColor OuterBorderColor { get; set; }
        /// <summary>
        /// 外框线条在mouseHover状态时的颜色
        /// </summary>
        public NSColor OuterBorderHoverColor { get; set; }
        /// <summary>
        /// 将鼠标放在视图上时显示为hand 类型 Type: bool Gets or sets whether add hand on hover. 
        /// </summary>
        public bool AddHandCursor { get; set; }

        /// <summary>
        /// Type: string Gets or sets the target identifier. 
        /// </summary>
        public string TargetId { get; set; }

        /// <summary>
        /// Created on first read of Titles, so the public getter never returns null.
        /// </summary>
        private List<DrawTitle> _Titles;
        /// <summary>
        /// is the title used to construct the final title
        /// </summary>
        public List<DrawTitle> Titles
        {
            get
            {
                if (_Titles == null)
                {
                    _Titles = new List<DrawTitle>();
                }
                return _Titles;
            }
        }
        /// <summary>
        /// Cached text attributes, built on first need by GetTitleSize or DrawRect and reused
        /// afterwards; whichever builds it first fixes the alignment used. SetStyle(text, …)
        /// disposes it so the next draw rebuilds it with the new font and colour.
        /// </summary>
        private NSMutableDictionary _textAttr;

        /// <summary>
        /// Set by the mouse enter/exit handlers through isMouseEntered; DrawRect uses it to pick
        /// the hover border colour.
        /// </summary>
        private bool _isMouseEnter;

        /// <summary>
        /// Zero means unset, in which case TextMaxWidth falls back to the current bounds width.
        /// </summary>
        private float _TextMaxWidth;

        /// <summary>
        /// 当文本过长，设置文本最大长度
        /// </summary>
        public float TextMaxWidth
        {
            get
            {
                // Because the fallback reads Bounds at call time, an unset limit follows the
                // view's size as it resizes.
                if (_TextMaxWidth == 0)
                {
                    return (float)Bounds.Width;
                }
                return _TextMaxWidth;
            }
            set
            {
                _TextMaxWidth = value;
            }
        }

        NSTrackingArea _trackingArea;
        /// <summary>
        /// Built lazily from the current Bounds; assigning null forces the next read to build a
        /// fresh area.
        /// </summary>
        private NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    // InVisibleRect makes AppKit track the visible rect rather than the rect
                    // passed here, and ActiveAlways delivers enter/exit and move events even when
                    // the window is not key.
                    _trackingArea = new NSTrackingArea(
                        Bounds,
                        NSTrackingAreaOptions.ActiveInActiveApp |
                        NSTrackingAreaOptions.ActiveAlways |
                        NSTrackingAreaOptions.MouseEnteredAndExited |
                        NSTrackingAreaOptions.MouseMoved |
                        NSTrackingAreaOptions.InVisibleRect,
                        this,
                        null
                    );
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }


        /// <summary>
        /// Removes the old area, clears the cache, and lets the getter rebuild and add a new one,
        /// so exactly one area from this view stays installed after each update.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            this.RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            this.AddTrackingArea(TrackingArea);
        }
        public WhiteView() : base()
        {
        }

        /// <summary>
        /// Changing only Text does not reset _textAttr, so the existing font and colour are kept.
        /// </summary>
        public void SetText(string text)
        {
            this.Text = text;
            this.NeedsDisplay = true;
        }
        /// <summary>
        /// Sets Frame directly; the other constructors pass through to the base for runtime
        /// wrapping (handle) and nib loading (coder).
        /// </summary>
        public WhiteView(CGRect frame)
        {
            this.Frame = frame;
        }
        public WhiteView(IntPtr handle) : base(handle)
        {
        }
        public WhiteView(NSCoder coder) : base(coder)
        {
        }


        /// <summary>
        /// Disposing and clearing _textAttr matters: the cached attributes hold the old font and
        /// colour, and without the reset DrawRect would keep using them.
        /// </summary>
        public void SetStyle(string text, NSFont textFont, NSColor textColor)
        {
            if (_textAttr != null)
            {
                _textAttr.Dispose();
            }
            _textAttr = null;
            this.Text = text;
            this.TextFont = textFont;
            this.TextColor = textColor;
            this.NeedsDisplay = true;
        }
        /// <summary>
        /// The input-box style the other input views get with SetStyle(true, 2).
        /// </summary>
        public void SetStyle()
        {
            SetStyle(true, 2);
        }
        /// <summary>
        /// Unlike the text overload, these style setters do not set NeedsDisplay, so the change
        /// shows on the next redraw.
        /// </summary>
        public void SetStyle(bool drawOuterboder, float cornerRadius)
        {
            this.DrawOuterBorder = drawOuterboder;
            this.CornerRadius = cornerRadius;
        }
        public void SetStyle(NSColor backgroundColor, bool drawOuterboder, float cornerRadius)
        {
            this.BackgroundColor = backgroundColor;
            this.DrawOuterBorder = drawOuterboder;
            this.CornerRadius = cornerRadius;
        }
        /// <summary>
        /// 是否允许在鼠标在该控件上按下时，拖动窗口
        /// </summary>
        public bool CanMoveWindow = true;

        /// <summary>
        /// Raised after the base MouseDown has run.
        /// </summary>
        public EventHandler Activated;

        /// <summary>
        /// Raised after the base class has resized the view in response to a superview size change.
        /// </summary>
        public EventHandler Resize;

        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            base.ResizeWithOldSuperviewSize(oldSize);
            if (Resize != null)
            {
                this.Resize(this, EventArgs.Empty);
            }
        }
        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            if (Activated != null)
            {
                this.Activated(this, EventArgs.Empty);
            }
        }
        public override void MouseExited(NSEvent theEvent)
        {
            // The cursor is only switched when AddHandCursor is set; exit restores the arrow so
            // the hand does not stick after leaving.
            if (this.AddHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            base.MouseExited(theEvent);
            isMouseEntered = false;
        }
        public override void MouseEntered(NSEvent theEvent)
        {
            if (this.AddHandCursor)
            {
                NSCursor.PointingHandCursor.Set();
            }
            base.MouseEntered(theEvent);
            isMouseEntered = true;
        }

        /// <summary>
        /// Write-only; each assignment also marks the view for redraw so the border can switch to
        /// or from OuterBorderHoverColor.
        /// </summary>
        bool isMouseEntered
        {
            set
            {
                _isMouseEnter = value;
                this.NeedsDisplay = true;
            }
        }
        public override bool MouseDownCanMoveWindow
        {
            get
            {
                return CanMoveWindow;
            }
        }
        public override void ScrollWheel(NSEvent theEvent)
        {
            try
            {
                // Without the flag the event takes the normal responder path through the base
                // class.
                if (!AllowScrollNextResponder)
                {
                    base.ScrollWheel(theEvent);
                }
                if (AllowScrollNextResponder)
                {
                    // When AllowScrollNextResponder is set, the event goes to the next
                    // responder directly, once, instead of through the base handling. Any
                    // exception is logged rather than thrown.
                    this.NextResponder.ScrollWheel(theEvent);
                }
            }
            catch (Exception err)
            {
                Log.Warning(err, "WhiteView.ScrollWheel");
            }
        }

        /// <summary>
        /// Fills in missing colour and font with theme defaults and always wraps by word. An
        /// underline value of 1 is the single-line style. If building fails, the warning is logged
        /// and the partly filled dictionary is still returned.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor, NSFont textFont, bool underline, NSTextAlignment textAlignment = NSTextAlignment.Center)
        {
            if (textColor == null)
            {
                textColor = ThemeColor.BlackTextColor;
            }

            if (textFont == null)
            {
                textFont = ThemeFont.SystemFontSmall;
            }
            NSMutableDictionary textAttr = new NSMutableDictionary();
            try
            {
                var textStyle = new NSMutableParagraphStyle()
                {
                    Alignment = textAlignment,
                    LineBreakMode = NSLineBreakMode.ByWordWrapping
                };

                textAttr.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                textAttr.SetValueForKey(textStyle, NSStringAttributeKey.ParagraphStyle);

                if (underline)
                {
                    textAttr.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
                }
                textAttr.SetValueForKey(textFont, NSStringAttributeKey.Font);
            }
            catch (Exception err)
            {
                Log.Warning(err, "ActionTextField.getTextAttrible");
            }
            return textAttr;
        }

        /// <summary>
        /// Measures the title row and, as a side effect, sets each title's DrawText and TextSize
        /// for DrawRect to use. Example: an image 16 wide with ImageSplit 4 and text 40 wide, then
        /// a text-only title 30 wide, gives 20 + 40 + 16 gap + 30 = 106. With no titles the result
        /// is zero size, even when Text is set.
        /// </summary>
        public CGSize GetTitleSize()
        {
            if ((Titles != null && Titles.Count > 0) || ObjectExtension.IsNotEmpty(Text))
            {
                if (_textAttr == null)
                {
                    _textAttr = getTextAttrible(this.TextColor, this.TextFont, false, this.TextAlignment);
                }
            }

            nfloat totalWidth = 0;
            nfloat maxHeight = 0;
            nfloat titleMinSplit = 16;
            foreach (var drawTitle in Titles)
            {
                // The 16-point gap is added only between titles, never before the first.
                if (totalWidth > 0)
                {
                    totalWidth += titleMinSplit;
                }
                totalWidth += drawTitle.Image != null ? drawTitle.Image.Size.Width + drawTitle.ImageSplit : 0;
                drawTitle.DrawText = new NSString(drawTitle.Text);

                drawTitle.TextSize = drawTitle.DrawText.StringSize(_textAttr);
                // A measured width below MaxTextWidth is raised to it, so MaxTextWidth works as a
                // floor on each title's slot width here.
                if (drawTitle.TextSize.Width < drawTitle.MaxTextWidth)
                {
                    drawTitle.TextSize = new CGSize(drawTitle.MaxTextWidth, drawTitle.TextSize.Height);
                }
                else
                {
                    drawTitle.TextSize = new CGSize(drawTitle.TextSize.Width, drawTitle.TextSize.Height);
                }
                if (maxHeight < drawTitle.TextSize.Height)
                {
                    maxHeight = drawTitle.TextSize.Height;
                }
                totalWidth += drawTitle.TextSize.Width;
            }
            return new CGSize(totalWidth, maxHeight);
        }

        /// <summary>
        /// Any exception is logged and the rest of the frame is skipped, so a failure leaves the
        /// view partly painted rather than crashing the draw cycle.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                var Frame = Bounds;
                #region 在View上画出文本以及图片
                if (MLayerBackgroundImage != null)
                {
                    var size = MLayerBackgroundImage.Size;
                    // With a split string the image is sliced to the current bounds; without one
                    // it is drawn stretched to the bounds in one piece.
                    if (ObjectExtension.IsNotEmpty(MLayerBackgroundImageSpliter))
                    {
                        NSImage layerBackgroundImage = null;
                        if (ObjectExtension.IsEmpty(MLayerBackgroundImageSpliter))
                        {
                            layerBackgroundImage = MLayerBackgroundImage;
                        }
                        else
                        {
                            var splitHelper = new SplitHelper(MLayerBackgroundImageSpliter);

                            // The split count picks the slicing helper: 8 values or 4 values. Any
                            // other count leaves layerBackgroundImage null, so nothing is drawn.
                            if (splitHelper.SplitCount == 8)
                            {
                                layerBackgroundImage = NSImageExtension.GetFifteenPartImage(this.MLayerBackgroundImage, Frame, MLayerBackgroundImageSpliter);
                            }
                            else if (splitHelper.SplitCount == 4)
                            {
                                layerBackgroundImage = NSImageExtension.GetNinePartImage(this.MLayerBackgroundImage, Frame, MLayerBackgroundImageSpliter);
                            }
                        }
                        if (layerBackgroundImage != null)
                        {
                            // Copy replaces the destination pixels instead of blending with what
                            // is already there.
                            layerBackgroundImage.DrawInRect(Frame, new CGRect(0, 0, size.Width, size.Height), NSCompositingOperation.Copy, 1.0f);
                        }
                    }
                    else
                    {
                        MLayerBackgroundImage.DrawInRect(Frame, new CGRect(0, 0, size.Width, size.Height), NSCompositingOperation.Copy, 1.0f);
                    }
                }
                #endregion

                // The colour fill and border are drawn only when there is no background image.
                if (MLayerBackgroundImage == null && BackgroundColor != null)
                {
                    NSBezierPath path = null;
                    BackgroundColor.Set();
                    // A path is built only for rounded or bordered views. AddClip is not undone
                    // later in this method, so the fill, edge lines and text that follow are all
                    // clipped to the rounded shape.
                    if (CornerRadius != 0 || this.DrawOuterBorder)
                    {
                        path = new NSBezierPath();
                        path.AppendPathWithRoundedRect(Frame, CornerRadius, CornerRadius);
                        path.AddClip();
                        path.Fill();
                    }
                    // Fills the whole bounds, but under an active clip only the rounded area is
                    // painted.
                    NSGraphics.RectFill(Frame);
                    if (this.DrawOuterBorder)
                    {
                        // Missing colour and width defaults are written back to the properties on
                        // first draw, so later reads see them set.
                        if (OuterBorderColor == null)
                        {
                            OuterBorderColor = ThemeColor.LineColor;
                        }
                        if (OuterBorderLineWidth == 0)
                        {
                            OuterBorderLineWidth = 2;
                        }
                        if (this._isMouseEnter && OuterBorderHoverColor != null)
                        {
                            OuterBorderHoverColor.SetStroke();
                        }
                        else
                        {
                            OuterBorderColor.SetStroke();
                        }
                        // The stroke is centred on the path edge and the clip keeps only the inner
                        // half, so the visible border is about half of OuterBorderLineWidth.
                        path.LineWidth = OuterBorderLineWidth;
                        path.Stroke();
                    }
                    if (path != null)
                    {
                        path.Dispose();
                    }
                }
                if (this.DrawLineBorder > DrawLineBorder_Enum.None)
                {
                    if (LineColor != null)
                    {
                        LineColor.Set();
                    }
                    CGPoint start = CGPoint.Empty;
                    CGPoint end = CGPoint.Empty;
                    if ((this.DrawLineBorder & DrawLineBorder_Enum.Top) == DrawLineBorder_Enum.Top)
                    {
                        // The view is not flipped here, so y = Height is the top edge and y = 0 is
                        // the bottom.
                        start = new CGPoint(0, Frame.Height);
                        end = new CGPoint(Frame.Width, Frame.Height);
                        NSBezierPath.StrokeLine(start, end);
                    }
                    if ((this.DrawLineBorder & DrawLineBorder_Enum.Right) == DrawLineBorder_Enum.Right)
                    {
                        start = new CGPoint(Frame.Width, 0);
                        end = new CGPoint(Frame.Width, Frame.Height);
                        NSBezierPath.StrokeLine(start, end);
                    }
                    if ((this.DrawLineBorder & DrawLineBorder_Enum.Left) == DrawLineBorder_Enum.Left)
                    {
                        start = new CGPoint(0, 0);
                        end = new CGPoint(0, Frame.Height);
                        NSBezierPath.StrokeLine(start, end);
                    }
                    if ((this.DrawLineBorder & DrawLineBorder_Enum.Bottom) == DrawLineBorder_Enum.Bottom)
                    {
                        start = new CGPoint(0, 0);
                        end = new CGPoint(Frame.Width, 0);
                        NSBezierPath.StrokeLine(start, end);
                    }
                }

                if ((Titles != null && Titles.Count > 0) || ObjectExtension.IsNotEmpty(Text))
                {
                    if (_textAttr == null)
                    {
                        // Built with the default centre alignment when DrawRect is first to need
                        // it, ignoring TextAlignment.
                        _textAttr = getTextAttrible(this.TextColor, this.TextFont, false);
                    }
                }
                if (Titles != null && Titles.Count > 0)
                {
                    //当作icon来显示
                    nfloat titleMinSplit = 16;
                    // This call also refreshes each title's DrawText and TextSize, which the loop
                    // below needs because DrawText is disposed after each draw.
                    nfloat totalWidth = GetTitleSize().Width;
                    // Centres the row and truncates to whole points. Example: bounds 200 and total
                    // 106 start at 47. A row wider than the view starts at 16 instead.
                    nfloat imageStartX = (nfloat)(int)((Bounds.Width - totalWidth) / 2);
                    if (imageStartX <= 0)
                    {
                        imageStartX = 16;
                    }
                    for (int index = 0; index < Titles.Count; index++)
                    {
                        var drawTitle = Titles[index];
                        if (drawTitle.Image != null)
                        {
                            CGRect drawRect = CGRect.Empty;
                            CGRect fromRect = CGRect.Empty;

                            var imageSize = drawTitle.Image.Size;
                            drawRect = ((new CGRect(imageStartX, (Bounds.Height - imageSize.Height) / 2, imageSize.Width, imageSize.Height)).ToInt());
                            fromRect = new CGRect(CGPoint.Empty, imageSize);
                            drawTitle.Image.DrawInRect(drawRect, fromRect, NSCompositingOperation.SourceOver, 1);
                            // Advances past the image and its gap so the text starts right after
                            // it.
                            imageStartX += imageSize.Width + drawTitle.ImageSplit;
                        }
                        {
                            var actualTextWidth = drawTitle.TextSize.Width;
                            var actualTextHeight = drawTitle.TextSize.Height;
                            var drawOrigin = new CGPoint(imageStartX, (Bounds.Height - actualTextHeight) / 2 + 1).ToInt();
                            var drawRect = new CGRect(drawOrigin, new CGSize(actualTextWidth, actualTextHeight).ToInt());
                            drawTitle.DrawText.DrawInRect(drawRect, _textAttr);
                            drawTitle.DrawText.Dispose();
                            // Each text slot is followed by the 16-point gap. In the earlier
                            // example the first title's text starts at 67 and the next title at
                            // 123.
                            imageStartX += actualTextWidth + titleMinSplit;
                        }
                        if (index < Titles.Count - 1)
                        {
                            //是否最后一个，如果不是最后一个，则添加间隔线
                            ThemeColor.LineColor.Set();
                            // The separator sits in the middle of the gap just passed (123 − 8 =
                            // 115 in the example). It is one point wide and half the view height,
                            // starting a quarter of the way up.
                            NSBezierPath.FillRect(new CGRect(imageStartX - titleMinSplit / 2, Bounds.Height / 4 + 1, 1, Bounds.Height / 2).ToInt());
                        }
                    }
                }
                else if (ObjectExtension.IsNotEmpty(Text))
                {
                    NSString drawText = new NSString(this.Text);
                    CGSize visibleSize = drawText.StringSize(_textAttr);
                    var width = visibleSize.Width;
                    // Caps the text box at TextMaxWidth, which is the bounds width unless set, so
                    // long text wraps inside the cap instead of overflowing the view.
                    if (TextMaxWidth > 0 && width > TextMaxWidth)
                    {
                        width = TextMaxWidth;
                    }
                    // Adds one point after truncating. Example: measured 80.4 becomes 81, and with
                    // bounds 200 the box starts near (200 − 81) / 2 = 59.5 before rounding.
                    width = (int)width + 1;
                    var drawOrigin = new CGPoint((Bounds.Width - width.ToInt()) / 2, (Bounds.Height - visibleSize.Height) / 2 + 1).ToInt();//基本就是居中显示
                    drawText.DrawInRect(new CGRect(drawOrigin, new CGSize(width.ToInt(), visibleSize.Height).ToInt()), _textAttr);

                    if (this.TextIcon != null)
                    {
                        var iconSize = this.TextIcon.Size;
                        // The icon is placed 6 points left of the text box and centred vertically,
                        // so it moves with the centred text.
                        CGRect drawRect = ((new CGRect(drawOrigin.X - iconSize.Width - 6, (Bounds.Height - iconSize.Height) / 2, iconSize.Width, iconSize.Height)).ToInt());
                        CGRect fromRect = new CGRect(CGPoint.Empty, iconSize);
                        this.TextIcon.DrawInRect(drawRect, fromRect, NSCompositingOperation.SourceOver, 1);
                    }
                    drawText.Dispose();
                }
            }
            catch (Exception err)
            {
                Log.Warning(err, "WhiteView.DrawRect");
            }
        }

        void ReleaseDesignerOutlets()
        {
        }

    }
}
