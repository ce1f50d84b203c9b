/*
 * A button that, when IsSpecial is set, tracks the mouse itself and draws its own look. That look
 * is a background image stretched in three parts to the button's width, swapped for a pressed
 * image, then an optional icon and the centered or offset title. The tracking loop in MouseDown
 * updates the _mouseEnter and _mouseDown flags, and each change requests a redraw. DrawRect shows
 * the pressed look only while both flags are true. Otherwise the button behaves and draws as a
 * plain NSButton, with a hand cursor over it.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;

namespace GarroVik
{
    [Register("tbHanderButton")]
    public class tbHanderButton : AppKit.NSButton
    {
        /// <summary>
        /// Built from TextColor on the first special draw and not rebuilt afterwards.
        /// </summary>
        Foundation.NSMutableDictionary _textAttr;
        private bool _mouseEnter;
        private bool _mouseDown;
        private AppKit.NSTrackingArea _trackingArea;
        public int ActionCode { get; set; }
        public bool IsSpecial { get; set; }
        public AppKit.NSImage BackgroundImage { get; set; }
        public AppKit.NSImage MouseDownBackgroundImage { get; set; }
        /// <summary>
        /// Parsed by SplitHelper; its Left and Right values are passed to GetThreePartImage.
        /// </summary>
        public string BackgroundImageSpliter { get; set; }
        /// <summary>
        /// X of the icon. The title then starts ImageSplitWidth to the right of it.
        /// </summary>
        public nfloat ImageDrawPosition { get; set; }
        public nfloat ImageSplitWidth { get; set; }
        public AppKit.NSColor TextColor { get; set; }
        public bool IsDrawMiddle { get; set; } = true;
        private AppKit.NSTrackingArea TrackingArea
        {
            get
            {
                if (this._trackingArea == null)
                {
                    this._trackingArea = new AppKit.NSTrackingArea(this.Bounds, AppKit.NSTrackingAreaOptions.MouseEnteredAndExited | AppKit.NSTrackingAreaOptions.CursorUpdate | AppKit.NSTrackingAreaOptions.ActiveAlways | AppKit.NSTrackingAreaOptions.InVisibleRect | AppKit.NSTrackingAreaOptions.MouseMoved, this, null);
                }
                return this._trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }
        public tbHanderButton()
        {
        }

        public tbHanderButton(IntPtr handle) : base(handle)
        {
        }
        /// <summary>
        /// For special buttons this runs a modal loop that takes only left-up and left-drag events
        /// straight from the window. Each event is hit-tested against Bounds in view coordinates.
        /// Drags update the inside/outside state. A mouse-up ends the loop and clears the pressed
        /// state. Only a release inside a visible button is handed to base.MouseDown. A null Window
        /// also ends the loop.
        /// </summary>
        public override void MouseDown(AppKit.NSEvent theEvent)
        {
            if (!this.IsSpecial)
            {
                base.MouseDown(theEvent);
                return;
            }
            if (!this.Enabled)
            {
                return;
            }
            //先假设点击以后鼠标不出button
            bool loopExit = true;
            //假设点击时鼠标还在Button上
            bool mouseInButton = true;
            CoreGraphics.CGPoint thePoint = new CoreGraphics.CGPoint();
            CoreGraphics.CGRect theBounds = this.Bounds;
            this.isMouseEnter = true;
            this.isMouseDown = true;
            while (loopExit)
            {
                if (this.Window==null)
                {
                    break;
                }
                theEvent = this.Window.NextEventMatchingMask(AppKit.NSEventMask.LeftMouseUp | AppKit.NSEventMask.LeftMouseDragged);
                thePoint = ConvertPointFromView(theEvent.LocationInWindow, null);
                mouseInButton = IsMouseInRect(thePoint, theBounds);
                switch (theEvent.Type)
                {
                    case AppKit.NSEventType.LeftMouseDragged:
                        this.isMouseEnter = mouseInButton;
                        break;
                    case AppKit.NSEventType.LeftMouseUp:
                        loopExit = false;
                        this.isMouseDown = false;
                        if (mouseInButton)
                        {
                            if (this.Hidden)
                            {
                                // loopExit is already false, so continue just leaves the loop
                                // without passing the event on.
                                continue;
                            }
                            base.MouseDown(theEvent);
                        }
                        break;
                }
            }
        }
        private bool isMouseEnter
        {
            get { return this._mouseEnter; }
            // The cursor is set on every assignment, but a redraw is requested only when the value
            // changes.
            set
            {
                if (this._mouseEnter != value)
                {
                    this._mouseEnter = value;
                    this.NeedsDisplay = true;
                }
                if (value)
                {
                    AppKit.NSCursor.PointingHandCursor.Set();
                }
                else
                {
                    AppKit.NSCursor.ArrowCursor.Set();
                }
            }
        }

        private bool isMouseDown
        {
            // Reports pressed only while the pointer is also inside. Dragging out restores the
            // normal background though _mouseDown stays true until release.
            get
            {
                if (this._mouseDown == true && this._mouseEnter == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (this._mouseDown != value)
                {
                    this._mouseDown = value;
                    this.NeedsDisplay = true;
                }
            }
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        public override void MouseExited(AppKit.NSEvent theEvent)
        {
            AppKit.NSCursor.ArrowCursor.Set();
            base.MouseExited(theEvent);
        }

        public override void MouseEntered(AppKit.NSEvent theEvent)
        {
            AppKit.NSCursor.PointingHandCursor.Set();
            base.MouseEntered(theEvent);
        }

        public override void CursorUpdate(AppKit.NSEvent theEvent)
        {
        }

        /// <summary>
        /// Removes the old area and builds a new one from the current Bounds so enter and exit
        /// events match the new geometry.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            this.RemoveTrackingArea(this.TrackingArea);
            this.TrackingArea = null;
            this.AddTrackingArea(this.TrackingArea);
        }

        /// <summary>
        /// The background is redrawn in full each time and fills the entire Bounds.
        /// </summary>
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            if (IsSpecial)
            {
                SplitHelper splitHelper = new SplitHelper(BackgroundImageSpliter);
                AppKit.NSImage background = this.isMouseDown ? MouseDownBackgroundImage : BackgroundImage;
                AppKit.NSImage btnImage = background.GetThreePartImage(this.Bounds.Width, splitHelper.Left, splitHelper.Right);
                btnImage.Draw(new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, this.Bounds.Size), new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, btnImage.Size), AppKit.NSCompositingOperation.SourceOver, 1, true, null);
                CoreGraphics.CGPoint drawPosition = CoreGraphics.CGPoint.Empty;
                if (this.Image != null)
                {
                    AppKit.NSImage image = this.Image;
                    CoreGraphics.CGSize imageSize = image.Size;
                    drawPosition = new CoreGraphics.CGPoint(this.ImageDrawPosition, (this.Bounds.Height - imageSize.Height) / 2f).ToInt();
                    // PlusDarker darkens the icon while pressed.
                    image.Draw(new CoreGraphics.CGRect(drawPosition, imageSize), new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, imageSize), this.isMouseDown ? AppKit.NSCompositingOperation.PlusDarker : AppKit.NSCompositingOperation.SourceOver, 1f, true, null);
                }
                Foundation.NSString textStr = new Foundation.NSString(this.Title);
                if (this._textAttr == null)
                {
                    this._textAttr = this.getTextAttrible(this.TextColor);
                }
                CoreGraphics.CGSize textSize = textStr.StringSize(this._textAttr);
                // Without an icon the title is centered: bounds of 120 × 30 with text of 50 × 14
                // give (35, 8). With an icon, X is the icon's X plus ImageSplitWidth.
                CoreGraphics.CGPoint textPoint = new CoreGraphics.CGPoint(this.Image == null ? (this.Bounds.Width - textSize.Width) / 2f : drawPosition.X + ImageSplitWidth, (this.Bounds.Height - textSize.Height) / 2f).ToInt();
                AppKit.NSStringDrawing_NSString.DrawInRect(textStr, new CoreGraphics.CGRect(textPoint, textSize), this._textAttr);
            }
            else
            {
                base.DrawRect(dirtyRect);
            }
        }

        private Foundation.NSMutableDictionary getTextAttrible(Foundation.NSObject textColor)
        {
            Foundation.NSMutableDictionary _dictText = new Foundation.NSMutableDictionary();
            try
            {
                AppKit.NSMutableParagraphStyle paragraph = new AppKit.NSMutableParagraphStyle();
                paragraph.Alignment = this.Alignment;
                paragraph.LineBreakMode = this.Cell.LineBreakMode;
                _dictText.SetValueForKey(textColor, AppKit.NSStringAttributeKey.ForegroundColor);
                _dictText.SetValueForKey(paragraph, AppKit.NSStringAttributeKey.ParagraphStyle);
                // The font is recreated from the family name and point size of Font.
                _dictText.SetValueForKey(AppKit.NSFont.FromFontName(this.Font.FamilyName, this.Font.PointSize), AppKit.NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                GarroVik.Log.Warning(ex, "getTextAttrible");
            }

            return _dictText;
        }
        void ReleaseDesignerOutlets()
        {
        }
    }
}
