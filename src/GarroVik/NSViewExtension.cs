/*
 * Extension methods that adjust AppKit windows, buttons, text fields, text views and scroll views.
 * They hide title-bar parts, position frames relative to a screen, owner window or superview, size
 * buttons to their titles, and build attributed strings for colour, font and paragraph style. Each
 * method stands alone and acts directly on the object it extends, with no shared state. Several
 * overloads reuse one another: the marked-text SetAttribute first calls the plain overload, then
 * edits the result. Positions and sizes are mostly passed through ToInt before they are applied.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
namespace GarroVik
{
    public static class NSViewExtension
    {
        public static void HideTitleBar(this NSWindow window)
        {
            if (window == null)
            {
                return;
            }
            // The close button is the starting point: its superview's superview is hidden, which
            // takes the title-bar button area with it rather than just the one button.
            var btn = window.StandardWindowButton(NSWindowButton.CloseButton);
            if (btn != null)
            {
                var superView = btn.Superview.Superview;
                if (superView != null)
                {
                    superView.Hidden = true;
                }
            }
        }
        public static void UseAquaAppearnce(this NSWindow window)
        {
            // Returns without changing anything when the version text from GetOSVersion(2) sorts
            // before "10.09".
            if (Common.GetOSVersion(2).CompareTo("10.09") < 0)
            {
                return;
            }
            window.Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua);
        }
        /// <summary>
        /// Centres the controller's window over the owner's frame, or over the screen when there is
        /// no owner. Example: an 800x600 owner at (100,100) and a 400x300 window give offsets 200
        /// and 150, so the origin becomes (300,250). Exceptions are logged as warnings, not thrown.
        /// </summary>
        public static void ToCenter(this NSWindowController controller, NSWindow ownerWindow)
        {
            if (ownerWindow == null)
            {
                controller.ToCenter();
                return;
            }
            try
            {
                var newWindow = controller.Window;
                var rect = ownerWindow.Frame;
                var wrect = newWindow.Frame;
                nfloat widthOffset = (rect.Width - wrect.Width) / 2.0f;
                nfloat heightOffset = (rect.Height - wrect.Height) / 2.0f;
                newWindow.SetFrameOrigin(new CGPoint(rect.Left + widthOffset, rect.Top + heightOffset));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowConter.Center");
            }
        }
        /// <summary>
        /// Centres within the screen's VisibleFrame, which leaves out areas such as the menu bar.
        /// Example: a visible frame at (0,25) sized 1440x875 and a 400x300 window give the origin
        /// (520,312.5) before ToInt.
        /// </summary>
        public static void ToCenter(this NSWindowController controller)
        {
            try
            {
                var currentWindow = controller.Window;
                var orgSize = controller.Window.Frame;
                var size = controller.Window.Screen.VisibleFrame;
                var newPoint = new CGPoint(size.X + (size.Width - orgSize.Width) / 2.0f, size.Y + (size.Height - orgSize.Height) / 2.0f).ToInt();
                currentWindow.SetFrameOrigin(newPoint);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowConter.Center");
            }
        }
        /// <summary>
        /// The button is only hidden, not removed, so a handler added here stays attached to it.
        /// Nothing happens when the window has no button of that kind.
        /// </summary>
        public static void StandWindowButtonHide(this NSWindow window, NSWindowButton b, EventHandler action = null)
        {
            var closeBtn = window.StandardWindowButton(b);
            if (closeBtn != null)
            {
                closeBtn.Hidden = true;
                if (action != null)
                {
                    closeBtn.Activated += action;
                }
            }
        }
        public static void SetTextColor(this NSButton btn, string title, NSColor textColor, NSFont font = null)
        {
            // The title is set first so that AttributedTitle and the range below reflect the new
            // text.
            btn.Title = title;
            var titleRang = new NSRange(0, btn.Title.Length);
            // A mutable copy is edited and then assigned back; the colour, and the font when one
            // is given, cover the whole title.
            var newAttributedTitle = new NSMutableAttributedString(btn.AttributedTitle);
            newAttributedTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, titleRang);
            if (font != null)
            {
                newAttributedTitle.AddAttribute(NSStringAttributeKey.Font, font, titleRang);
            }
            // Font fixing runs after the attributes are added so that characters the chosen font
            // cannot draw still get a usable font.
            newAttributedTitle.FixFontAttributeInRange(titleRang);
            btn.AttributedTitle = newAttributedTitle;
        }
        /// <summary>
        /// Recolours the current title without changing its text or font.
        /// </summary>
        public static void SetTextColor(this NSButton btn, NSColor textColor)
        {
            var titleRang = new NSRange(0, btn.Title.Length);
            var newAttributedTitle = new NSMutableAttributedString(btn.AttributedTitle);
            newAttributedTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, titleRang);
            newAttributedTitle.FixFontAttributeInRange(titleRang);
            btn.AttributedTitle = newAttributedTitle;
        }
        /// <summary>
        /// Sizes the button to its title plus minWidth of padding, but never narrower than minSize;
        /// the height always comes from minSize. Example: a 40-wide title with minWidth 25 gives
        /// 65, which is below a minSize of 80x24, so the size becomes 80x24; a 70-wide title gives
        /// 95x24.
        /// </summary>
        public static void FitMinSize(this NSButton btn, CGSize minSize, float minWidth = 25)
        {
            var rect = btn.Frame;
            btn.SizeToFit();
            var newsize = btn.AttributedTitle.Size;
            if (newsize.Width + minWidth < minSize.Width)
            {
                btn.SetFrameSize(minSize);
                return;
            }
            btn.SetFrameSize(new CGSize(newsize.Width + minWidth, minSize.Height).ToInt());
        }
        /// <summary>
        /// A left of 0 centres the button on both axes of its superview's frame; any other value is
        /// used as X while the button stays vertically centred.
        /// </summary>
        public static void ToCenter(this NSButton btn, float left)
        {
            var rect = btn.Superview.Frame;
            if (left == 0f)
            {
                btn.SetFrameOrigin(new CGPoint((rect.Width - btn.Frame.Width) / 2, (rect.Height - btn.Frame.Height) / 2).ToInt());
                return;
            }
            btn.SetFrameOrigin(new CGPoint(left, (rect.Height - btn.Frame.Height) / 2).ToInt());
        }
        /// <summary>
        /// A left of zero centres the view across its superview, any other value is its X; top is
        /// its Y.
        /// </summary>
        public static void ToCenter(this NSView view, float left, float top)
        {
            var rect = view.Superview.Frame;
            nfloat x = left == 0f ? (rect.Width - view.Frame.Width) / 2 : (nfloat)left;
            view.SetFrameOrigin(new CGPoint(x, top).ToInt());
        }
        /// <summary>
        /// Same sizing rule as FitMinSize with a fixed padding of 25. The Y captured before
        /// SizeToFit is kept, and only X changes with alignment. Right and Left keep splitWidth
        /// from the edge. Any other alignment leaves the origin where SizeToFit put it.
        /// </summary>
        public static void FitSize(this NSButton btn, CGSize minSize, NSTextAlignment alignment = NSTextAlignment.Center, float splitWidth = 8f)
        {
            var rect = btn.Frame;
            btn.SizeToFit();
            var newsize = btn.AttributedTitle.Size;
            if (newsize.Width + 25 < minSize.Width)
            {
                btn.SetFrameSize(minSize);
            }
            else
            {
                btn.SetFrameSize(new CGSize(newsize.Width + 25, minSize.Height).ToInt());
            }
            var parentView = btn.Superview.Frame;
            if (alignment == NSTextAlignment.Center)
            {
                btn.SetFrameOrigin(new CGPoint((parentView.Width - btn.Frame.Width) / 2, rect.Y).ToInt());
            }
            else if (alignment == NSTextAlignment.Right)
            {
                btn.SetFrameOrigin(new CGPoint((parentView.Width - btn.Frame.Width) - splitWidth, rect.Y).ToInt());
            }
            else if (alignment == NSTextAlignment.Left)
            {
                btn.SetFrameOrigin(new CGPoint(splitWidth, rect.Y).ToInt());
            }
            btn.NeedsDisplay = true;
        }
        public static void SetBackgroundColor(this NSScroller scroller, CGColor color)
        {
            if (scroller == null)
            {
                return;
            }
            // The scroller must be layer-backed before its Layer can take a background colour.
            scroller.WantsLayer = true;
            scroller.Layer.BackgroundColor = color;
        }
        /// <summary>
        /// Where the top is depends on flipping: a flipped document view has its top at Y 0. An
        /// unflipped one has it at the largest Y, so the larger of the document and scroll view
        /// heights is used to reach it.
        /// </summary>
        public static void ScrollToTop(this NSScrollView scrollView)
        {
            var documentView = scrollView.DocumentView.ToObject<NSView>();
            if (documentView.IsFlipped)
            {
                documentView.ScrollPoint(CGPoint.Empty);
            }
            else
            {
                var y = Math.Max(documentView.Bounds.Height, scrollView.Bounds.Height);
                documentView.ScrollPoint(new CGPoint(0, y));
            }
        }
        /// <summary>
        /// Rows at or past RowCount return null instead of being passed to GetRowView.
        /// </summary>
        public static NSTableRowView MakeRowView(this NSTableView tableView, nint row, bool makeIfNecessary)
        {
            if (row >= tableView.RowCount)
            {
                return null;
            }
            return tableView.GetRowView(row, makeIfNecessary);
        }
        public static void SetLinkTextForeColor(this NSTextView textView, NSColor foreColor)
        {
            // LinkTextAttributes is copied into a mutable dictionary, changed, and assigned back;
            // the view only picks up the change through that assignment.
            var linkAttributes = (NSMutableDictionary)textView.LinkTextAttributes.MutableCopy();
            linkAttributes.SetValueForKey(foreColor, NSStringAttributeKey.ForegroundColor);
            textView.LinkTextAttributes = linkAttributes;
        }
        /// <summary>
        /// Sets the font and the paragraph style of the text to come (CreateAttributes): size is
        /// the line spacing, lineHeight (when above 0) the height of every line.
        /// </summary>
        public static void SetParagraphStyle(this NSTextView textView, float size, NSFont font, bool isBold = false, float lineHeight = 0)
        {
            var style = new NSMutableParagraphStyle
            {
                LineSpacing = size
            };
            // Equal minimum and maximum line heights fix every line at lineHeight; at 0 or below
            // the heights are left free.
            if (lineHeight > 0)
            {
                style.MinimumLineHeight = lineHeight;
                style.MaximumLineHeight = lineHeight;
            }
            if (font != null)
            {
                // With isBold, a bold font of the same family and point size replaces the given
                // one.
                textView.Font = isBold ? ThemeFont.BoldFontOfSize(font.FamilyName, font.PointSize) : font;
            }
            textView.DefaultParagraphStyle = style;
            // The typing attributes repeat the style and the font just set, so text typed after
            // this call uses them as well.
            var typing = new NSMutableDictionary();
            typing.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
            typing.SetValueForKey(textView.Font, NSStringAttributeKey.Font);
            textView.TypingAttributes = typing;
        }
        public static int AttributedStringValueWidth(this NSTextField textField, int splitWidth = 0)
        {
            return (int)textField.AttributedStringValue.Size.Width + splitWidth;
        }
        /// <summary>
        /// Measures the wrapped text at the field's current width, up to maxHeight. A non-positive
        /// measured height falls back to the field's own frame height.
        /// </summary>
        public static nfloat TextHeight(this NSTextField textField, nfloat maxHeight)
        {
            var frame = textField.Frame;
            var rect = textField.AttributedStringValue.BoundingRectWithSize(new CGSize(frame.Width, maxHeight), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading);
            if (rect.Height <= 0)
            {
                return frame.Height;
            }
            return rect.Height;
        }
        public static CGRect TextBounds(this NSTextField textField, nfloat maxHeight, float maxWidth = 0f)
        {
            var frame = textField.Frame;
            // A maxWidth of 0 means the field's own width. Text past maxHeight is cut at the last
            // visible line.
            nfloat tw = maxWidth == 0f ? frame.Width : (nfloat)maxWidth;
            var rect = textField.AttributedStringValue.BoundingRectWithSize(new CGSize(tw, maxHeight), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading | NSStringDrawingOptions.TruncatesLastVisibleLine);
            return new CGRect(rect.X, rect.Y, rect.Width, rect.Height);
        }
        /// <summary>
        /// An explicit tooltip wins. Otherwise the full text is shown as a tooltip only when it
        /// looks clipped, with a 20-point margin. Example: text 150 wide in a 160-wide field gives
        /// 170 &gt; 160, so the tooltip is set.
        /// </summary>
        public static void SetToolTip(this NSTextField textField, string toopTip = "")
        {
            if (toopTip.IsNotEmpty())
            {
                textField.ToolTip = toopTip;
            }
            else
            {
                if (textField.AttributedStringValue.Size.Width + 20 > textField.Frame.Width)
                {
                    textField.ToolTip = textField.StringValue;
                }
                else
                {
                    textField.ToolTip = "";
                }
            }
            textField.NeedsDisplay = true;
        }
        public static CGRect BoundingRectWithSize(this NSTextField textField, CGSize size)
        {
            if (textField == null)
            {
                return CGRect.Empty;
            }
            return textField.AttributedStringValue.BoundingRectWithSize(size, NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading);
        }
        /// <summary>
        /// Works on a copy of Subviews because removing views changes the live list. Views of type
        /// tbStandardWindowButton, or of its subclasses, are kept.
        /// </summary>
        public static void ClearSubView(this NSView view)
        {
            if (view.Subviews.Length > 0)
            {
                var array = view.Subviews.ToArray();
                foreach (var item in array)
                {
                    if (!item.IsEqualOrSubclassOf<tbStandardWindowButton>())
                    {
                        item.RemoveFromSuperview();
                    }
                }
                Array.Clear(array, 0, array.Length);
                array = null;
            }
        }
        /// <summary>
        /// Removing the subview first lets this method move a view that already has a parent.
        /// orderingMode is only used together with otherView. reSize makes the subview fill the
        /// view from its origin. Centring runs after resizing, so when both are set the subview
        /// ends up at (0,0).
        /// </summary>
        public static void AddSubViewEx(this NSView view, NSView subView, bool center = false, bool reSize = false, NSWindowOrderingMode orderingMode = NSWindowOrderingMode.Out, NSView otherView = null)
        {
            subView.RemoveFromSuperview();
            if (otherView != null)
            {
                view.AddSubview(subView, orderingMode, otherView);
            }
            else
            {
                view.AddSubview(subView);
            }
            if (reSize)
            {
                subView.Frame = new CGRect(CGPoint.Empty, view.Frame.Size);
            }
            if (center)
            {
                subView.SetFrameOrigin(new CGPoint((view.Frame.Width - subView.Frame.Width) / 2, (view.Frame.Height - subView.Frame.Height) / 2).ToInt());
            }
        }
        /// <summary>
        /// Returns the first direct subview whose Identifier matches, or null. Deeper descendants
        /// are not searched.
        /// </summary>
        public static NSView GetSubViewForIdentifier(this NSView view, string identifier)
        {
            if (view == null)
            {
                return null;
            }
            NSView find = null;
            foreach (var item in view.Subviews)
            {
                if (item.Identifier.Compare(identifier))
                {
                    find = item;
                    break;
                }
            }
            return find;
        }
        /// <summary>
        /// Centres using the superview's frame size. A view without a superview is left as it is.
        /// </summary>
        public static void ToCenter(this NSView view)
        {
            if (view.Superview != null)
            {
                var rect = view.Superview.Frame;
                var rect2 = view.Frame;
                view.Frame = new CGRect((rect.Width - rect2.Width) / 2f, (rect.Height - rect2.Height) / 2f, rect2.Width, rect2.Height).ToInt();
            }
        }
        /// <summary>
        /// Sets the label's text as one attributed string: colour, font and a paragraph style with
        /// the given line break, line spacing and alignment.
        /// </summary>
        public static void SetAttribute(this NSTextField textField, string text, NSColor color = null, NSFont font = null,
            NSLineBreakMode lineBreakMode = NSLineBreakMode.ByWordWrapping, float lineSpacing = 0, NSTextAlignment align = NSTextAlignment.Left)
        {
            if (textField == null)
            {
                return;
            }
            // A null text becomes an empty string, so the range below can have length 0.
            var value = text ?? "";
            var attributedText = new NSMutableAttributedString(value);
            var fullRange = new NSRange(0, attributedText.Length);
            // Without a font argument the field's current font is applied explicitly, so the
            // attributed string always carries a font.
            attributedText.AddAttribute(NSStringAttributeKey.Font, font ?? textField.Font, fullRange);
            if (color != null)
            {
                attributedText.AddAttribute(NSStringAttributeKey.ForegroundColor, color, fullRange);
            }
            var paragraphStyle = new NSMutableParagraphStyle
            {
                LineBreakMode = lineBreakMode,
                LineSpacing = lineSpacing,
                Alignment = align
            };
            attributedText.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, fullRange);
            textField.AttributedStringValue = attributedText;
        }
        /// <summary>
        /// Sets marked-up text (CreateAttributes) in the given colour and font; size is the line
        /// spacing and hwr the indent of the wrapped lines (the head indent).
        /// </summary>
        public static void SetAttribute(this NSTextField textField, string text, NSColor color, NSFont font, float size, float hwr = 0)
        {
            if (textField == null)
            {
                return;
            }
            // A given font also becomes the field's Font, which is also the font it keeps if the
            // text is later set as plain text.
            if (font != null)
            {
                textField.Font = font;
            }
            textField.CreateAttributes(text, textColor: color, textFont: font, lineSpacing: size, headIndent: hwr);
        }
        /// <summary>
        /// The text's "#{0}" is replaced by markText, which gets its own colour and font; the rest
        /// of the text takes color and font. Without "#{0}" the text is set as it is.
        /// </summary>
        public static void SetAttribute(this NSTextField textField, string text, NSColor color, NSFont font, string markText, NSColor markColor, NSFont markFont)
        {
            // Builds the base string with the plain overload, then replaces only the first "#{0}".
            // The index found in the C# string is valid as an NSRange because both count UTF-16
            // units. Example: "Hello #{0}!" with markText "Bob" finds index 6, replaces 4
            // characters to give "Hello Bob!", and styles range (6,3).
            textField.SetAttribute(text, color, font);
            var value = text ?? "";
            var index = value.IndexOf("#{0}", StringComparison.Ordinal);
            if (index < 0)
            {
                return;
            }
            // A null markText removes the placeholder and leaves a zero-length range, so the mark
            // attributes change nothing.
            var mark = markText ?? "";
            var attributedText = new NSMutableAttributedString(textField.AttributedStringValue);
            attributedText.Replace(new NSRange(index, 4), mark);
            var markRange = new NSRange(index, mark.Length);
            if (markColor != null)
            {
                attributedText.AddAttribute(NSStringAttributeKey.ForegroundColor, markColor, markRange);
            }
            if (markFont != null)
            {
                attributedText.AddAttribute(NSStringAttributeKey.Font, markFont, markRange);
            }
            textField.AttributedStringValue = attributedText;
        }
        /// <summary>
        /// Makes the button a check box; with useImage it takes the program's check-box images
        /// (those of the sign-in window's auto-login box).
        /// </summary>
        public static void ToCheckStyle(this NSButton button, bool useImage)
        {
            // Switch is AppKit's check-box button type. Without useImage the system check box
            // drawing is kept.
            button.SetButtonType(NSButtonType.Switch);
            if (useImage)
            {
                button.Image = "Check_box_b.png".LocalImage();
                button.AlternateImage = "Check_box_alternate_b.png".LocalImage();
            }
        }
    }
}
