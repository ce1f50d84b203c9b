// Stand-in for macOS (AppKit.NSText, NSTextView, NSTextStorage, NSTextContainer, NSLayoutManager,
// NSTextAttachment, NSTextAttachmentCell, NSTextViewDelegate): a text view's text lives in its text
// storage (an attributed string); layout keeps its settings and estimates sizes, nothing is drawn.
// EnterText does what typing into the view does: the delegate may refuse the change, else the text
// changes and the delegate and observers hear of it.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSTextDelegate : INativeObject, IDisposable { }
    public interface INSTextViewDelegate : INSTextDelegate { }

    [Register("NSText", true)]
    public class NSText : NSView
    {
        NSObject weakDelegate;

        public static readonly NSString DidBeginEditingNotification = new NSString("NSTextDidBeginEditingNotification");
        public static readonly NSString DidEndEditingNotification = new NSString("NSTextDidEndEditingNotification");
        public static readonly NSString DidChangeNotification = new NSString("NSTextDidChangeNotification");

        public NSText() { }
        public NSText(CGRect frameRect) : base(frameRect) { }
        public NSText(NSCoder coder) : base(coder) { }
        protected NSText(NSObjectFlag t) : base(t) { }
        protected internal NSText(IntPtr handle) : base(handle) { }

        internal NSTextStorage Storage;
        internal NSTextStorage EnsureStorage() => Storage ?? (Storage = new NSTextStorage());

        public virtual string Value
        {
            get => EnsureStorage().Value ?? string.Empty;
            set
            {
                var s = EnsureStorage();
                s.Replace(new NSRange(0, s.Length), value ?? string.Empty);
                SelectedRange = new NSRange((value ?? "").Length, 0);
                NeedsDisplay = true;
            }
        }

        public virtual NSObject WeakDelegate { get => weakDelegate; set => weakDelegate = value; }
        public virtual INSTextDelegate Delegate { get => weakDelegate as INSTextDelegate; set => weakDelegate = value as NSObject; }

        public virtual NSFont Font { get; set; } = NSFont.UserFontOfSize(12);
        public virtual NSColor TextColor { get; set; }
        public virtual NSColor BackgroundColor { get; set; } = NSColor.TextBackground;
        public virtual bool DrawsBackground { get; set; } = true;
        public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public virtual bool Editable { get; set; } = true;
        public virtual bool Selectable { get; set; } = true;
        public virtual bool ImportsGraphics { get; set; }
        public virtual bool FieldEditor { get; set; }
        public virtual bool UsesFontPanel { get; set; }
        public virtual CGSize MaxSize { get; set; } = new CGSize(float.MaxValue, float.MaxValue);
        public virtual CGSize MinSize { get; set; }
        public virtual NSRange SelectedRange { get; set; }

        public override bool AcceptsFirstResponder() => Editable || Selectable;
        public virtual void SelectAll(NSObject sender) => SelectedRange = new NSRange(0, Value.Length);
        public virtual void ScrollRangeToVisible(NSRange range) { }
        public virtual void SizeToFit() { }
        public virtual void Replace(NSRange range, string aString)
        {
            EnsureStorage().Replace(range, aString ?? string.Empty);
            NeedsDisplay = true;
        }

        public virtual void InsertText(NSObject insertString)
        {
            var text = insertString is NSAttributedString a ? a.Value : insertString?.ToString();
            var r = SelectedRange;
            if (r.Location < 0 || r.Location > Value.Length) r = new NSRange(Value.Length, 0);
            Replace(r, text);
            SelectedRange = new NSRange(r.Location + (text ?? "").Length, 0);
        }

        /// <summary>What typing text into the view does (the host's input): the whole text is replaced.</summary>
        public virtual void EnterText(string text)
        {
            if (!Editable) return;
            var all = new NSRange(0, Value.Length);
            if (!ShouldChangeText(all, text)) return;
            Send("textDidBeginEditing:", DidBeginEditingNotification);
            Value = text;
            DidChangeText();
            Send("textDidEndEditing:", DidEndEditingNotification);
        }

        internal virtual bool ShouldChangeText(NSRange range, string text) => DelegateCall.Get(weakDelegate, "textShouldBeginEditing:", true, this);

        public virtual void DidChangeText() => Send("textDidChange:", DidChangeNotification);

        void Send(string selector, NSString name)
        {
            var n = NSNotification.FromName(name, this);
            DelegateCall.Send(weakDelegate, selector, n);
            NSNotificationCenter.DefaultCenter?.PostNotificationName(name, this);
        }
    }

    [Register("NSTextView", true)]
    public class NSTextView : NSText
    {
        NSTextContainer container;

        public NSTextView() { }
        public NSTextView(CGRect frameRect) : base(frameRect) { }
        public NSTextView(CGRect frameRect, NSTextContainer container) : base(frameRect) { this.container = container; }
        public NSTextView(NSCoder coder) : base(coder) { }
        protected NSTextView(NSObjectFlag t) : base(t) { }
        protected internal NSTextView(IntPtr handle) : base(handle) { }

        public new virtual INSTextViewDelegate Delegate { get => WeakDelegate as INSTextViewDelegate; set => WeakDelegate = value as NSObject; }

        public virtual NSTextStorage TextStorage => EnsureStorage();

        public virtual NSTextContainer TextContainer
        {
            get
            {
                if (container == null)
                {
                    container = new NSTextContainer(new CGSize(Frame.Width, float.MaxValue));
                    var lm = new NSLayoutManager();
                    lm.AddTextContainer(container);
                    TextStorage.AddLayoutManager(lm);
                }
                return container;
            }
            set => container = value;
        }

        public virtual NSLayoutManager LayoutManager => TextContainer.LayoutManager;
        /// <summary>characterIndexForPoint: (NSTextInputClient): the point is in screen coordinates, as on macOS; the index comes from the layout manager's glyph estimate.</summary>
        public virtual nuint CharacterIndex(CGPoint point) => LayoutManager.CharacterIndexForGlyphAtIndex(LayoutManager.GlyphIndexForPoint(Window == null ? point : ConvertPointFromView(Window.ConvertRectFromScreen(new CGRect(point, CGSize.Empty)).Location, null), TextContainer));
        public virtual CGSize TextContainerInset { get; set; }
        /// <summary>Never null, as on macOS (which starts it with the link colour and underline).</summary>
        public virtual NSDictionary LinkTextAttributes { get; set; } = new NSDictionary();
        public virtual NSDictionary TypingAttributes { get; set; }
        public virtual bool AutomaticDataDetectionEnabled { get; set; }
        public virtual NSParagraphStyle DefaultParagraphStyle { get; set; }

        public virtual NSRange SelectionRange(NSRange proposedCharRange, NSSelectionGranularity granularity) => proposedCharRange;
        public virtual void SetSelectedRange(NSRange charRange) => SelectedRange = charRange;
        public virtual void SetSelectedRange(NSRange charRange, NSSelectionAffinity affinity, bool stillSelectingFlag) => SelectedRange = charRange;
        public virtual bool ShouldChangeTextInRange(NSRange affectedCharRange, string replacementString) => ShouldChangeText(affectedCharRange, replacementString);
        /// <summary>Draws the caret (nothing is drawn here).</summary>
        [Export("drawInsertionPointInRect:color:turnedOn:")]
        public virtual void DrawInsertionPoint(CGRect rect, NSColor color, bool turnedOn) { }

        internal override bool ShouldChangeText(NSRange range, string text)
            => DelegateCall.Get(WeakDelegate, "textView:shouldChangeTextInRange:replacementString:", true, this, range, text);
    }

    [Register("NSTextViewDelegate", false)]
    public class NSTextViewDelegate : NSObject, INSTextViewDelegate
    {
        public NSTextViewDelegate() { }
        protected NSTextViewDelegate(NSObjectFlag t) : base(t) { }
        protected internal NSTextViewDelegate(IntPtr handle) : base(handle) { }

        [Export("textDidBeginEditing:")] public virtual void TextDidBeginEditing(NSNotification notification) { }
        [Export("textDidChange:")] public virtual void TextDidChange(NSNotification notification) { }
        [Export("textDidEndEditing:")] public virtual void TextDidEndEditing(NSNotification notification) { }
        [Export("textShouldBeginEditing:")] public virtual bool TextShouldBeginEditing(NSText textObject) => true;
        [Export("textView:shouldChangeTextInRange:replacementString:")] public virtual bool ShouldChangeTextInRange(NSTextView textView, NSRange affectedCharRange, string replacementString) => true;
        [Export("textView:doCommandBySelector:")] public virtual bool DoCommandBySelector(NSTextView textView, Selector commandSelector) => false;
        [Export("textView:clickedOnLink:atIndex:")] public virtual bool LinkClicked(NSTextView textView, NSObject link, nuint charIndex) => false;
        [Export("textView:clickedOnCell:inRect:atIndex:")] public virtual void CellClicked(NSTextView textView, NSTextAttachmentCell cell, CGRect cellFrame, nuint charIndex) { }
        [Export("textView:menu:forEvent:atIndex:")] public virtual NSMenu MenuForEvent(NSTextView view, NSMenu menu, NSEvent theEvent, nuint charIndex) => menu;
    }

    [Register("NSTextStorage", true)]
    public class NSTextStorage : NSMutableAttributedString
    {
        readonly List<NSLayoutManager> managers = new List<NSLayoutManager>();

        public NSTextStorage() { }
        public NSTextStorage(string str) : base(str) { }
        public NSTextStorage(NSAttributedString other) : base(other) { }
        public NSTextStorage(NSCoder coder) { }
        protected internal NSTextStorage(IntPtr handle) { }

        public virtual void AddLayoutManager(NSLayoutManager obj)
        {
            if (obj == null || managers.Contains(obj)) return;
            managers.Add(obj);
            obj.TextStorage = this;
        }
        public virtual NSFont Font { get; set; }
        public virtual NSColor ForegroundColor { get; set; }
    }

    [Register("NSTextContainer", true)]
    public class NSTextContainer : NSObject
    {
        public NSTextContainer() { }
        public NSTextContainer(CGSize size) { Size = size; }
        public NSTextContainer(NSCoder coder) { }
        protected internal NSTextContainer(IntPtr handle) : base(handle) { }

        public virtual CGSize Size { get; set; }
        public virtual nfloat LineFragmentPadding { get; set; } = 5;
        public virtual nuint MaximumNumberOfLines { get; set; }
        public virtual NSLineBreakMode LineBreakMode { get; set; }
        public virtual NSLayoutManager LayoutManager { get; set; }
        public virtual NSTextView TextView { get; set; }
    }

    [Register("NSLayoutManager", true)]
    public class NSLayoutManager : NSObject
    {
        readonly List<NSTextContainer> containers = new List<NSTextContainer>();

        public NSLayoutManager() { }
        public NSLayoutManager(NSCoder coder) { }
        protected internal NSLayoutManager(IntPtr handle) : base(handle) { }

        public virtual NSTextStorage TextStorage { get; set; }
        public virtual NSTypesetterBehavior TypesetterBehavior { get; set; } = NSTypesetterBehavior.LatestBehavior;
        public virtual bool UsesFontLeading { get; set; } = true;

        public virtual void AddTextContainer(NSTextContainer container)
        {
            if (container == null) return;
            containers.Add(container);
            container.LayoutManager = this;
        }

        /// <summary>The estimated extent of the text, wrapped to the container's width.</summary>
        public virtual CGRect GetUsedRectForTextContainer(NSTextContainer container)
        {
            string text = TextStorage?.Value ?? string.Empty;
            var size = TextMetrics.Measure(text, TextStorage?.Font);
            nfloat width = container == null ? size.Width : container.Size.Width - 2 * container.LineFragmentPadding;
            if (width > 0 && size.Width > width)
            {
                nfloat lines = (nfloat)Math.Ceiling((double)(size.Width / width));
                return new CGRect(0, 0, width, size.Height * lines);
            }
            return new CGRect(0, 0, size.Width, size.Height);
        }

        public virtual CGRect BoundingRectForGlyphRange(NSRange glyphRange, NSTextContainer container) => GetUsedRectForTextContainer(container);

        /// <summary>The character under a point, estimating each character as an equal share of the line.</summary>
        public virtual nuint GlyphIndexForPoint(CGPoint point, NSTextContainer container)
        {
            nint len = TextStorage?.Length ?? 0;
            if (len == 0) return 0;
            var used = GetUsedRectForTextContainer(container);
            if (used.Width <= 0) return 0;
            double share = Math.Max(0, Math.Min(1, (double)(point.X / used.Width)));
            return (nuint)(ulong)Math.Min((long)len - 1, (long)(share * (long)len));
        }

        public virtual nuint CharacterIndexForGlyphAtIndex(nuint glyphIndex) => glyphIndex;
        public virtual void DrawBackground(NSRange glyphsToShow, CGPoint origin) { }
    }

    [Register("NSTextAttachment", true)]
    public class NSTextAttachment : NSObject
    {
        public NSTextAttachment() { }
        public NSTextAttachment(NSFileWrapper fileWrapper) { FileWrapper = fileWrapper; }
        public NSTextAttachment(NSData contentData, string uti) { Contents = contentData; FileType = uti; }
        public NSTextAttachment(NSCoder coder) { }
        protected internal NSTextAttachment(IntPtr handle) : base(handle) { }

        NSTextAttachmentCell cell;
        public virtual NSTextAttachmentCell AttachmentCell
        {
            get => cell;
            set { cell = value; if (value != null) value.Attachment = this; }
        }
        public virtual NSFileWrapper FileWrapper { get; set; }
        public virtual NSData Contents { get; set; }
        public virtual string FileType { get; set; }
        public virtual NSImage Image { get; set; }
        public virtual CGRect Bounds { get; set; }
    }

    [Register("NSTextAttachmentCell", true)]
    public class NSTextAttachmentCell : NSCell
    {
        public NSTextAttachmentCell() { }
        public NSTextAttachmentCell(NSImage image) : base(image) { }
        public NSTextAttachmentCell(string aString) : base(aString) { }
        public NSTextAttachmentCell(NSCoder coder) : base(coder) { }
        protected internal NSTextAttachmentCell(IntPtr handle) : base(handle) { }

        public virtual NSTextAttachment Attachment { get; set; }
        public virtual CGPoint CellBaselineOffset => CGPoint.Empty;
        public override CGSize CellSize => Image?.Size ?? CGSize.Empty;
    }
}
