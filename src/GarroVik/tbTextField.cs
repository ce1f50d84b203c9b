/*
 * A hover-aware text field that raises Activated on each click and, when AutoSize is set, can
 * raise Resize. It can also measure its text with custom attributes and trim typed text to
 * LimitLength. Mouse enter and exit events come from a tracking area that is rebuilt whenever
 * AppKit asks. They flip IsMouseEntered, which forces a redraw. DrawRect then outlines the text in
 * light gray, but only for a non-editable field whose Object is an AirFriend that is not verifying
 * and is not the GarroVikTeam account type.
 */
using Foundation;
using System;
using SeldeVia;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register ("tbTextField")]
    public class tbTextField : NSTextField,IResizeControl
    {
        NSTrackingArea _trackingArea;
        bool _isMouseEntered;

        public event EventHandler Resize;
        public event EventHandler Activated;

        public bool IsFontBold { get; set; }

        public bool IsFontUnderline { get; set; }

        public int LimitLength { get; set; }

        public NSObject Object { get; set; }

        /// <summary>
        /// Lazily built, so setting it to null makes the next read create a fresh area from the
        /// current Bounds.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseMoved, this, null);
                }

                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }

        public bool IsMouseEntered
        {
            get
            {
                return _isMouseEntered;
            }
            set
            {
                // Marking the view dirty lets DrawRect show or hide the hover outline right away.
                _isMouseEntered = value;
                NeedsDisplay = true;
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public tbTextField (IntPtr handle) : base (handle)
        {
        }

        public tbTextField ()
        {
        }

        public override void UpdateTrackingAreas ()
        {
            base.UpdateTrackingAreas ();
            // The old area is removed before it is cleared; otherwise it would stay registered
            // beside the new one that the getter builds.
            RemoveTrackingArea (TrackingArea);
            TrackingArea = null;

            AddTrackingArea (TrackingArea);
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
            DrawsBackground = false;
            // Zero means no length limit in KeyUp.
            LimitLength = 0;
        }

        public CoreGraphics.CGSize MinimumSize { get; set; }

        public System.Object RightSideControl{ get; set; }

        public System.Object LeftSideControl { get; set; }

        public CoreGraphics.CGRect DockMargin { get; set; }

        public CoreGraphics.CGSize TitleSize {
            // Measures StringValue with the same attributes that getTextAttrible builds from the
            // current TextColor, so bold stroke and underline count toward the size.
            get { 
                CoreGraphics.CGSize size = CoreGraphics.CGSize.Empty;
                // The pool and the explicit Dispose calls release the native string and dictionary
                // as soon as the size is read.
                using (var pool = new NSAutoreleasePool()) {
                    NSMutableDictionary attr = getTextAttrible (TextColor);
                    NSString textStr = new NSString (StringValue);
                    size = textStr.StringSize (attr);
                    textStr.Dispose ();
                    attr.Dispose ();
                }
                return size;
            }
        }

        public bool AutoSize { get; set; }

        void onResize ()
        {
            // Raises Resize only when AutoSize is on and something has subscribed.
            if (AutoSize && Resize != null) {
                Resize (this, EventArgs.Empty);
            }

        }

        NSMutableDictionary getTextAttrible (NSObject textColor)
        {
            NSMutableDictionary attribs = new NSMutableDictionary ();
            // On any exception the warning is logged and the dictionary is returned holding only
            // the keys set so far.
            try {
                NSMutableParagraphStyle paragraph = new NSMutableParagraphStyle ();
                paragraph.Alignment = Alignment;
                paragraph.LineBreakMode = Cell.LineBreakMode;
                attribs.SetValueForKey (textColor, NSStringAttributeKey.ForegroundColor);
                attribs.SetValueForKey (paragraph, NSStringAttributeKey.ParagraphStyle);
                if (IsFontBold) {
                    // A negative stroke width strokes and fills the glyphs, which stands in for
                    // bold here.
                    attribs.SetValueForKey (new NSNumber (-1), NSStringAttributeKey.StrokeWidth);
                }
                if (IsFontUnderline) {
                    attribs.SetValueForKey (new NSNumber (1), NSStringAttributeKey.UnderlineStyle);
                }
                // The font is rebuilt from the current family name and point size.
                attribs.SetValueForKey (NSFont.FromFontName (Font.FamilyName, Font.PointSize), NSStringAttributeKey.Font);

            } catch (Exception ex) {
                Log.Warning (ex, "getTextAttrible");
            }
            return attribs;
        }

        public override void KeyUp (NSEvent theEvent)
        {

            // Trims after the key is released, so a LimitLength of 5 turns "abcdef" into "abcde".
            if (LimitLength > 0 && StringValue.Length > LimitLength) {
                StringValue = StringValue.Substring (0, LimitLength);
            }

            base.KeyUp (theEvent);
        }

        public override void MouseDown (NSEvent theEvent)
        {
            base.MouseDown (theEvent);
            if (Activated != null) {
                Activated (this, EventArgs.Empty);
            }
        }

        public override void MouseEntered (NSEvent theEvent)
        {
            base.MouseEntered (theEvent);
            IsMouseEntered = true;
        }

        public override void MouseExited (NSEvent theEvent)
        {
            base.MouseExited (theEvent);
            IsMouseEntered = false;
        }

        public override void DrawRect (CGRect dirtyRect)
        {
            base.DrawRect (dirtyRect);
            // The outline is drawn only when all of these conditions hold, so editable fields and
            // other Object types never show it.
            AirFriend friend = this.Object as AirFriend;
            if (friend != null && !friend.IsVerifying && friend.AccountType != AirAccountType.GarroVikTeam && IsMouseEntered && !Editable) {
                var EditNameColor = ImageHelper.NSColorFromRgb(220, 220, 220, 1);
                EditNameColor.Set();
                CGRect realBounds = Bounds;
                // The 14 points of padding widen the outline beyond the text. For example, text 86
                // wide gives 100, and in a 200-wide field x becomes (200-100)/2 = 50, which
                // centers the outline.
                nfloat stringWidth = AttributedStringValue.Size.Width+14;
                if (stringWidth < realBounds.Width) {
                    realBounds = new CGRect((realBounds.Width - stringWidth) / 2,0, stringWidth, realBounds.Height).ToInt();
                }
                var roundRectPath = NSBezierPath.FromRoundedRect(realBounds, 3,3);
                // Clipping to the path before stroking keeps only the inner half of the centered
                // stroke, so the line stays inside the rounded rectangle.
                roundRectPath.AddClip();
                roundRectPath.Stroke();
                roundRectPath.Dispose ();
            }
        }

        void ReleaseDesignerOutlets ()
        {
        }

        #endregion
    }
}
