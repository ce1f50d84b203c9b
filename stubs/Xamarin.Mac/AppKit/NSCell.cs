// Stand-in for macOS (AppKit.NSCell, NSActionCell, NSButtonCell, NSTextFieldCell, NSImageCell,
// NSSecureTextFieldCell, NSSearchFieldCell): a cell keeps the value, state, title, image, font and
// layout settings of its control; its font is the system font until one is set. Nothing is drawn.
using System;
using System.Globalization;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSBackgroundStyle : long { Light = 0, Dark = 1, Raised = 2, Lowered = 3, Normal = 0, Emphasized = 1 }

    [Register("NSCell", true)]
    public class NSCell : NSObject
    {
        string stringValue = string.Empty;
        NSObject objectValue;
        NSAttributedString attributedValue;

        public NSCell() { }
        public NSCell(string aString) { stringValue = aString ?? string.Empty; }
        public NSCell(NSImage image) { Image = image; }
        public NSCell(NSCoder coder) { }
        protected NSCell(NSObjectFlag t) { }
        protected internal NSCell(IntPtr handle) : base(handle) { }

        public virtual NSView ControlView { get; set; }

        public virtual string StringValue
        {
            get => stringValue;
            set { stringValue = value ?? string.Empty; objectValue = null; attributedValue = null; }
        }

        public virtual NSAttributedString AttributedStringValue
        {
            get => attributedValue ?? new NSAttributedString(StringValue);
            set { StringValue = value?.Value; attributedValue = value; }
        }

        public virtual NSObject ObjectValue
        {
            get => objectValue ?? new NSString(StringValue);
            set { StringValue = value?.ToString(); objectValue = value; }
        }

        public virtual int IntValue
        {
            get => int.TryParse(StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (int)DoubleValue;
            set => StringValue = value.ToString(CultureInfo.InvariantCulture);
        }

        public virtual nint NIntValue { get => IntValue; set => IntValue = (int)value; }

        public virtual double DoubleValue
        {
            get => double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
            set => StringValue = value.ToString(CultureInfo.InvariantCulture);
        }

        public virtual float FloatValue { get => (float)DoubleValue; set => DoubleValue = value; }

        public virtual string Title { get => StringValue; set => StringValue = value; }
        public virtual NSImage Image { get; set; }
        public virtual NSCellStateValue State { get; set; }
        public virtual bool AllowsMixedState { get; set; }
        public virtual nint NextState => State == NSCellStateValue.On ? 0 : 1;
        public virtual void SetNextState() => State = (NSCellStateValue)(long)NextState;

        public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize(NSFont.SystemFontSize);
        public virtual NSTextAlignment Alignment { get; set; }
        public virtual NSLineBreakMode LineBreakMode { get; set; }
        public virtual bool TruncatesLastVisibleLine { get; set; }
        public virtual bool Wraps { get; set; }
        public virtual bool UsesSingleLineMode { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Editable { get; set; }
        public virtual bool Selectable { get; set; }
        public virtual bool Bordered { get; set; }
        public virtual bool Bezeled { get; set; }
        public virtual bool Highlighted { get; set; }
        public virtual nint Tag { get; set; }
        public virtual NSObject Target { get; set; }
        public virtual Selector Action { get; set; }
        public virtual NSFormatter Formatter { get; set; }
        public virtual NSObject RepresentedObject { get; set; }
        public virtual NSControlSize ControlSize { get; set; }
        public virtual NSFocusRingType FocusRingType { get; set; }
        public virtual NSBackgroundStyle BackgroundStyle { get; set; }
        public virtual NSMenu Menu { get; set; }
        public virtual string Identifier { get; set; }

        public virtual CGSize CellSize => CGSize.Empty;
        public virtual CGSize CellSizeForBounds(CGRect bounds) => bounds.Size;
        public virtual CGRect TitleRectForBounds(CGRect theRect) => theRect;
        public virtual CGRect ImageRectForBounds(CGRect theRect) => theRect;

        public virtual void DrawWithFrame(CGRect cellFrame, NSView inView) => DrawInteriorWithFrame(cellFrame, inView);
        public virtual void DrawInteriorWithFrame(CGRect cellFrame, NSView inView) { }
        public virtual void Highlight(bool flag, CGRect withFrame, NSView inView) => Highlighted = flag;
        public virtual void EditWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent) { }
        public virtual void SelectWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength) { }
        public virtual void EndEditing(NSText textObj) { }
        public virtual void PerformClick(NSObject sender) => (ControlView as NSControl)?.PerformClick(sender);

        public override NSObject Copy() => (NSObject)MemberwiseClone();
    }

    [Register("NSActionCell", true)]
    public class NSActionCell : NSCell
    {
        public NSActionCell() { }
        public NSActionCell(string aString) : base(aString) { }
        public NSActionCell(NSImage image) : base(image) { }
        public NSActionCell(NSCoder coder) : base(coder) { }
        protected NSActionCell(NSObjectFlag t) : base(t) { }
        protected internal NSActionCell(IntPtr handle) : base(handle) { }
    }

    [Register("NSButtonCell", true)]
    public class NSButtonCell : NSActionCell
    {
        string title = string.Empty;

        public NSButtonCell() { }
        public NSButtonCell(string aString) : base(aString) { title = aString ?? string.Empty; }
        public NSButtonCell(NSImage image) : base(image) { }
        public NSButtonCell(NSCoder coder) : base(coder) { }
        protected NSButtonCell(NSObjectFlag t) : base(t) { }
        protected internal NSButtonCell(IntPtr handle) : base(handle) { }

        /// <summary>A button's value is its state; its title is separate.</summary>
        public override string StringValue
        {
            get => ((long)State).ToString(CultureInfo.InvariantCulture);
            set => State = long.TryParse(value, out var s) ? (NSCellStateValue)Math.Sign(s) : NSCellStateValue.Off;
        }

        public override NSObject ObjectValue { get => new NSNumber((int)State); set => StringValue = value?.ToString(); }
        public override string Title { get => title; set => title = value ?? string.Empty; }
        public virtual NSAttributedString AttributedTitle
        {
            get => attributedTitle ?? new NSAttributedString(Title);
            set { attributedTitle = value; title = value?.Value ?? string.Empty; }
        }
        NSAttributedString attributedTitle;
        public virtual string AlternateTitle { get; set; } = string.Empty;
        public virtual NSAttributedString AttributedAlternateTitle { get; set; }
        public virtual NSImage AlternateImage { get; set; }
        public virtual NSCellImagePosition ImagePosition { get; set; }
        public virtual NSImageScaling ImageScaling { get; set; }
        public virtual NSBezelStyle BezelStyle { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool ShowsBorderOnlyWhileMouseInside { get; set; }
        public virtual bool Transparent { get; set; }
        public virtual string KeyEquivalent { get; set; } = string.Empty;
        public virtual NSEventModifierMask KeyEquivalentModifierMask { get; set; }
        public virtual NSButtonType ButtonType { get; private set; }
        public virtual void SetButtonType(NSButtonType aType)
        {
            ButtonType = aType;
            if (aType == NSButtonType.Switch || aType == NSButtonType.Radio) ImagePosition = NSCellImagePosition.ImageLeft;
        }

        /// <summary>True for the types whose click changes the state (switch, radio, toggle, on/off).</summary>
        internal bool Toggles => ButtonType == NSButtonType.Switch || ButtonType == NSButtonType.Radio ||
            ButtonType == NSButtonType.Toggle || ButtonType == NSButtonType.PushOnPushOff || ButtonType == NSButtonType.OnOff;

        public virtual CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView) => frame;
        public virtual void DrawImage(NSImage image, CGRect frame, NSView controlView) { }
        public virtual void MouseEntered(NSEvent theEvent) { }
        public virtual void MouseExited(NSEvent theEvent) { }
    }

    [Register("NSTextFieldCell", true)]
    public class NSTextFieldCell : NSActionCell
    {
        public NSTextFieldCell() { Editable = true; Selectable = true; }
        public NSTextFieldCell(string aString) : base(aString) { Editable = true; Selectable = true; }
        public NSTextFieldCell(NSImage image) : base(image) { }
        public NSTextFieldCell(NSCoder coder) : base(coder) { }
        protected NSTextFieldCell(NSObjectFlag t) : base(t) { }
        protected internal NSTextFieldCell(IntPtr handle) : base(handle) { }

        public virtual NSColor BackgroundColor { get; set; }
        public virtual NSColor TextColor { get; set; }
        public virtual bool DrawsBackground { get; set; }
        public virtual NSTextFieldBezelStyle BezelStyle { get; set; }
        public virtual string PlaceholderString { get; set; }
        public virtual NSAttributedString PlaceholderAttributedString { get; set; }
    }

    public enum NSTextFieldBezelStyle : ulong { Square = 0, Rounded = 1 }

    [Register("NSSecureTextFieldCell", true)]
    public class NSSecureTextFieldCell : NSTextFieldCell
    {
        public NSSecureTextFieldCell() { }
        public NSSecureTextFieldCell(string aString) : base(aString) { }
        public NSSecureTextFieldCell(NSCoder coder) : base(coder) { }
        protected internal NSSecureTextFieldCell(IntPtr handle) : base(handle) { }
    }

    [Register("NSSearchFieldCell", true)]
    public class NSSearchFieldCell : NSTextFieldCell
    {
        public NSSearchFieldCell() { }
        public NSSearchFieldCell(string aString) : base(aString) { }
        public NSSearchFieldCell(NSCoder coder) : base(coder) { }
        protected internal NSSearchFieldCell(IntPtr handle) : base(handle) { }
        public virtual bool SendsWholeSearchString { get; set; }
        public virtual bool SendsSearchStringImmediately { get; set; }
        public virtual nint MaximumRecents { get; set; }
        public virtual string[] RecentSearches { get; set; } = new string[0];
        public virtual NSMenu SearchMenuTemplate { get; set; }
    }

    [Register("NSImageCell", true)]
    public class NSImageCell : NSCell
    {
        public NSImageCell() { }
        public NSImageCell(NSImage image) : base(image) { }
        public NSImageCell(NSCoder coder) : base(coder) { }
        protected internal NSImageCell(IntPtr handle) : base(handle) { }
        public override NSObject ObjectValue { get => Image; set => Image = value as NSImage; }
        public virtual NSImageAlignment ImageAlignment { get; set; }
        public virtual NSImageScaling ImageScaling { get; set; }
        public virtual NSImageFrameStyle ImageFrameStyle { get; set; }
    }

    public enum NSImageFrameStyle : ulong { None = 0, Photo, GrayBezel, Groove, Button }
}
