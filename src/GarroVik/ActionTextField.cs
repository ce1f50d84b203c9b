/*
 * Text field that reports mouse presses, key releases, text changes and end of editing through
 * Activated. For key releases and text changes, the handler can cancel the base handling through
 * the Cancel flag on the arguments. CurrentRange and the delete and paste markers are set by
 * outside code and reset by Clear after each key release. When CanChangeRange is on, a text change
 * moves the caret to CurrentRange. The field can also draw its text underlined instead of using
 * normal cell drawing, colour a surrounding WhiteView by state, and hand key equivalents to an
 * outside delegate.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("ActionTextField")]
    public class ActionTextField : NSTextField
    {        

        #region Constructors

        public ActionTextField(IntPtr handle) : base(handle)
        {
        }

        public ActionTextField()
        {
        }

        #endregion

        #region Events
        public event EventHandler<tbNSEventArgs> Activated;
        #endregion

        #region Properties

        public int ActionCode { get; set; } = 0;

        public bool AddHandCursor { get; set; } = false;

        /// <summary>
        /// 是否显示链接样式
        /// </summary>
        public bool AllowsLinkUrl { get; set; } = false;

        /// <summary>
        /// Read in DidChange only when CanChangeRange is true, and cleared after every key release.
        /// </summary>
        public Nullable<NSRange> CurrentRange { get; set; } = null;

        public bool CanChangeRange { get; set; } = false;

        public bool IsDeleteForward { get; set; } = false;

        public bool IsDeleteBackward { get; set; } = false;

        public bool IsPaste { get; set; } = false;

        public string Remark { get; set; } = string.Empty;

        /// <summary>
        /// The box drawn around the field (a WhiteView); OuterViewStyle colours its border.
        /// </summary>
        public NSView OuterView { get; set; }

        private OuterViewStyleEnum _outerViewStyle = OuterViewStyleEnum.None;
        /// <summary>
        /// Focus draws the outer view's border blue, Error red, None in the normal line colour.
        /// </summary>
        public OuterViewStyleEnum OuterViewStyle
        {
            get
            {
                return _outerViewStyle;
            }
            set
            {
                _outerViewStyle = value;
                // Only a WhiteView outer view is recoloured; any other view, or none, just stores
                // the value. Assigning OuterView later does not repaint until this property is set
                // again.
                var view = this.OuterView as WhiteView;
                if (view != null)
                {
                    view.OuterBorderColor = value == OuterViewStyleEnum.Focus ? ThemeColor.LineBlueColor : value == OuterViewStyleEnum.Error ? ThemeColor.LineRedColor : ThemeColor.LineColor;
                    view.NeedsDisplay = true;
                }
            }
        }
        #endregion

        #region Overrides
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        /// <summary>
        /// Lazy tracking area, built from the bounds on first read and replaced in
        /// UpdateTrackingAreas. Its enter and exit messages let MouseEntered and MouseExited switch
        /// the cursor when AddHandCursor is on.
        /// </summary>
        NSTrackingArea _trackingArea = null;
        private NSTrackingArea TrackingArea
        {
            set
            {
                _trackingArea = value;
            }
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(this.Bounds,
                                   NSTrackingAreaOptions.MouseEnteredAndExited |
                                   NSTrackingAreaOptions.MouseMoved |
                        NSTrackingAreaOptions.ActiveInActiveApp |
                        NSTrackingAreaOptions.ActiveAlways |
                        NSTrackingAreaOptions.InVisibleRect, this, null);
                }
                return _trackingArea;
            }
        }

        private NSMutableDictionary _textAttrible = null;
        /// <summary>
        /// Builds the drawing attributes from the field's current alignment, line-break mode and
        /// font; an underline value of 1 is the single-line style. If a step throws, the warning is
        /// logged and whatever keys were already set are returned.
        /// </summary>
        private NSMutableDictionary getTextAttrible(NSObject textColor, bool underline)
        {
            NSMutableDictionary textAttrs = new NSMutableDictionary();
            try
            {
                NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle()
                {
                    Alignment = this.Alignment,
                    LineBreakMode = this.Cell.LineBreakMode
                };

                textAttrs.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                textAttrs.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
                if (underline)
                {
                    textAttrs.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
                }
                textAttrs.SetValueForKey(this.Font, NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(ActionTextField) + "." + nameof(getTextAttrible));
            }

            return textAttrs;
        }

        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            // The attributes are built once on the first link-style draw and then reused. Later
            // changes to font, alignment or colour are not picked up by this path.
            if (this.AllowsLinkUrl)
            {
                if (this._textAttrible == null)
                {
                    this._textAttrible = this.getTextAttrible(this.BackgroundColor, true);
                }
                NSString rstr = new NSString(this.StringValue);
                rstr.DrawString(this.Bounds, this._textAttrible);
                rstr.Dispose();
            }
            else
            {
                base.DrawRect(dirtyRect);
            }
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            this.RemoveTrackingArea(this.TrackingArea);
            this.TrackingArea = null;
            this.AddTrackingArea(this.TrackingArea);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            onActivated(theEvent, EventTypeEnum.MouseDown);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (this.AddHandCursor)
            {
                NSCursor.PointingHandCursor.Set();
            }
            base.MouseEntered(theEvent);
        }

        [Export("cursorUpdate:")]
        public override void CursorUpdate(NSEvent theEvent)
        {

        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (this.AddHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            base.MouseExited(theEvent);
        }

        /// <summary>
        /// Handlers see the key release before the base does and may set Cancel to skip it. Clear
        /// runs afterwards whether or not it was cancelled.
        /// </summary>
        public override void KeyUp(NSEvent theEvent)
        {
            tbNSEventArgs e = new tbNSEventArgs(theEvent, EventTypeEnum.KeyUp);
            this.onActivated(e);
            if (!e.Cancel)
            {
                base.KeyUp(theEvent);
            }
            this.Clear();
        }

        public void Clear()
        {
            this.CurrentRange = null;
            this.IsDeleteForward = false;
            this.IsDeleteBackward = false;
            this.IsPaste = false;
        }

        public override void DidChange(NSNotification notification)
        {
            tbNSEventArgs f = new tbNSEventArgs(notification, EventTypeEnum.DidChange);            
            this.onActivated(f);
            if (!f.Cancel)
            {
                base.DidChange(notification);
            }
            // Collapses the selection to a caret at the stored start: a range at 5 of length 3
            // leaves the caret at 5 with nothing selected. This runs after the base step whether
            // or not the handler cancelled it.
            if (this.CanChangeRange)
            {
                if (this.CurrentRange.HasValue)
                {
                    this.CurrentEditor.SelectedRange = new NSRange(this.CurrentRange.ToObject<NSRange>().Location, 0);
                }
            }
        }

        public override void DidEndEditing(NSNotification notification)
        {
            base.DidEndEditing(notification);
            onActivated(null, EventTypeEnum.EndEditing);
        }

        /// <summary>
        /// Both overloads raise Activated only if a handler is attached; this one wraps the event
        /// and tag in new arguments.
        /// </summary>
        private void onActivated(NSEvent theEvent, EventTypeEnum eventType)
        {
            this.Activated?.Invoke(this, new tbNSEventArgs(theEvent, eventType));
        }

        private void onActivated(tbNSEventArgs e)
        {
            this.Activated?.Invoke(this, e);
        }
        #endregion

        public KeyEquivalentEventhandler KeyEquivalentEvent = null;

        /// <summary>
        /// When a delegate is set, its result is returned and the base key-equivalent handling
        /// never runs.
        /// </summary>
        public override bool PerformKeyEquivalent(NSEvent theEvent)
        {
            if (this.KeyEquivalentEvent != null)
            {
                return KeyEquivalentEvent(theEvent);
            }
            else
            {
                return base.PerformKeyEquivalent(theEvent);
            }
        }
    }
}
