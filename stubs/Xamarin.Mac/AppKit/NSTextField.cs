// Stand-in for macOS (AppKit.NSTextField, NSSecureTextField, NSSearchField, NSComboBox and their
// delegates): the text lives in the cell. EnterText does what typing into the field and pressing
// Return does: editing begins, the text changes, editing ends (each raising the control's event,
// the delegate's method and the notification), then the action is sent.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSTextFieldDelegate : INativeObject, IDisposable { }
    public interface INSSearchFieldDelegate : INSTextFieldDelegate { }

    public delegate bool NSControlCommand(NSControl control, NSTextView textView, Selector commandSelector);

    [Register("NSTextField", true)]
    public class NSTextField : NSControl
    {
        NSObject weakDelegate;

        public static readonly NSString TextDidBeginEditingNotification = new NSString("NSControlTextDidBeginEditingNotification");
        public static readonly NSString TextDidChangeNotification = new NSString("NSControlTextDidChangeNotification");
        public static readonly NSString TextDidEndEditingNotification = new NSString("NSControlTextDidEndEditingNotification");

        public NSTextField() { }
        public NSTextField(CGRect frameRect) : base(frameRect) { }
        public NSTextField(NSCoder coder) : base(coder) { }
        protected NSTextField(NSObjectFlag t) : base(t) { }
        protected internal NSTextField(IntPtr handle) : base(handle) { }

        internal override NSCell CreateCell() => new NSTextFieldCell();

        NSTextFieldCell TextCell => base.Cell as NSTextFieldCell;

        public new NSTextFieldCell Cell { get => TextCell; set => base.Cell = value; }

        public virtual NSObject WeakDelegate { get => weakDelegate; set => weakDelegate = value; }
        public virtual INSTextFieldDelegate Delegate { get => weakDelegate as INSTextFieldDelegate; set => weakDelegate = value as NSObject; }

        /// <summary>Answers the field editor's commands (Return is insertNewline:) before the delegate does.</summary>
        public new NSControlCommand DoCommandBySelector { get; set; }

        public event EventHandler Changed;
        public event EventHandler EditingBegan;
        public event EventHandler EditingEnded;

        public virtual NSColor BackgroundColor { get => TextCell?.BackgroundColor; set { if (TextCell != null) TextCell.BackgroundColor = value; } }
        public virtual NSColor TextColor { get => TextCell?.TextColor; set { if (TextCell != null) TextCell.TextColor = value; } }
        public virtual bool DrawsBackground { get => TextCell?.DrawsBackground ?? false; set { if (TextCell != null) TextCell.DrawsBackground = value; } }
        public virtual string PlaceholderString { get => TextCell?.PlaceholderString; set { if (TextCell != null) TextCell.PlaceholderString = value; } }
        public virtual NSAttributedString PlaceholderAttributedString { get => TextCell?.PlaceholderAttributedString; set { if (TextCell != null) TextCell.PlaceholderAttributedString = value; } }
        public virtual NSTextFieldBezelStyle BezelStyle { get => TextCell?.BezelStyle ?? 0; set { if (TextCell != null) TextCell.BezelStyle = value; } }
        public virtual bool Bordered { get => base.Cell.Bordered; set => base.Cell.Bordered = value; }
        public virtual bool Bezeled { get => base.Cell.Bezeled; set => base.Cell.Bezeled = value; }
        public virtual bool Editable { get => base.Cell.Editable; set => base.Cell.Editable = value; }
        public virtual bool Selectable { get => base.Cell.Selectable; set => base.Cell.Selectable = value; }
        public virtual nint MaximumNumberOfLines { get; set; }
        public virtual bool ImportsGraphics { get; set; }

        public override bool AcceptsFirstResponder() => Editable || Selectable;
        public virtual void SelectText(NSObject sender) { }
        public virtual bool TextShouldBeginEditing(NSText textObject) => Editable;
        public virtual bool TextShouldEndEditing(NSText textObject) => true;

        // The field editor reports to the text field; the text field tells its delegate and
        // observers, as AppKit's NSTextField does.
        [Export("textDidBeginEditing:")]
        public virtual void DidBeginEditing(NSNotification notification)
        {
            EditingBegan?.Invoke(this, EventArgs.Empty);
            DelegateCall.Send(weakDelegate, "controlTextDidBeginEditing:", notification);
            NSNotificationCenter.DefaultCenter?.PostNotificationName(TextDidBeginEditingNotification, this);
        }

        [Export("textDidChange:")]
        public virtual void DidChange(NSNotification notification)
        {
            Changed?.Invoke(this, EventArgs.Empty);
            DelegateCall.Send(weakDelegate, "controlTextDidChange:", notification);
            NSNotificationCenter.DefaultCenter?.PostNotificationName(TextDidChangeNotification, this);
        }

        [Export("textDidEndEditing:")]
        public virtual void DidEndEditing(NSNotification notification)
        {
            EditingEnded?.Invoke(this, EventArgs.Empty);
            DelegateCall.Send(weakDelegate, "controlTextDidEndEditing:", notification);
            NSNotificationCenter.DefaultCenter?.PostNotificationName(TextDidEndEditingNotification, this);
        }

        /// <summary>What typing text into the field and pressing Return does (the host's input): the
        /// Return command goes to DoCommandBySelector or the delegate; unless one of them handles it,
        /// editing ends and the action is sent.</summary>
        public virtual void EnterText(string text)
        {
            if (!Enabled || !Editable) return;
            DidBeginEditing(NSNotification.FromName(TextDidBeginEditingNotification, this));
            StringValue = text ?? string.Empty;
            DidChange(NSNotification.FromName(TextDidChangeNotification, this));
            var newline = new Selector("insertNewline:");
            bool handled = DoCommandBySelector != null
                ? DoCommandBySelector(this, null, newline)
                : DelegateCall.Get(weakDelegate, "control:textView:doCommandBySelector:", false, this, null, newline);
            if (handled) return;
            DidEndEditing(NSNotification.FromName(TextDidEndEditingNotification, this));
            SendAction(Action, Target);
        }
    }

    [Register("NSSecureTextField", true)]
    public class NSSecureTextField : NSTextField
    {
        public NSSecureTextField() { }
        public NSSecureTextField(CGRect frameRect) : base(frameRect) { }
        public NSSecureTextField(NSCoder coder) : base(coder) { }
        protected NSSecureTextField(NSObjectFlag t) : base(t) { }
        protected internal NSSecureTextField(IntPtr handle) : base(handle) { }
        internal override NSCell CreateCell() => new NSSecureTextFieldCell();
    }

    [Register("NSSearchField", true)]
    public class NSSearchField : NSTextField
    {
        public NSSearchField() { }
        public NSSearchField(CGRect frameRect) : base(frameRect) { }
        public NSSearchField(NSCoder coder) : base(coder) { }
        protected NSSearchField(NSObjectFlag t) : base(t) { }
        protected internal NSSearchField(IntPtr handle) : base(handle) { }
        internal override NSCell CreateCell() => new NSSearchFieldCell();

        public virtual string[] RecentSearches { get; set; } = new string[0];
        public virtual bool SendsWholeSearchString { get; set; }
        public virtual bool SendsSearchStringImmediately { get; set; }
        public virtual nint MaximumRecents { get; set; }
        public virtual NSMenu SearchMenuTemplate { get; set; }
        public new INSSearchFieldDelegate Delegate { get => WeakDelegate as INSSearchFieldDelegate; set => WeakDelegate = value as NSObject; }
    }

    [Register("NSComboBox", true)]
    public class NSComboBox : NSTextField
    {
        readonly List<NSObject> items = new List<NSObject>();
        nint selected = -1;

        public static readonly NSString SelectionDidChangeNotification = new NSString("NSComboBoxSelectionDidChangeNotification");

        public NSComboBox() { }
        public NSComboBox(CGRect frameRect) : base(frameRect) { }
        public NSComboBox(NSCoder coder) : base(coder) { }
        protected NSComboBox(NSObjectFlag t) : base(t) { }
        protected internal NSComboBox(IntPtr handle) : base(handle) { }

        public event EventHandler SelectionChanged;

        public virtual nint Count => items.Count;
        public virtual NSObject[] Values => items.ToArray();
        public virtual nint SelectedIndex => selected;
        public virtual bool HasVerticalScroller { get; set; } = true;
        public virtual nint VisibleItems { get; set; } = 5;

        public virtual void Add(NSObject aString) => items.Add(aString);
        public virtual void Add(NSObject[] items) { if (items != null) this.items.AddRange(items); }
        public virtual void Insert(NSObject anObject, nint index) => items.Insert((int)index, anObject);
        public virtual void Remove(NSObject anObject) => items.Remove(anObject);
        public virtual void RemoveAt(nint index) => items.RemoveAt((int)index);
        public virtual void RemoveAll() { items.Clear(); selected = -1; }
        public virtual nint IndexOf(NSObject anObject) => items.IndexOf(anObject);
        public virtual void ReloadData() { }

        public virtual void SelectItem(nint index)
        {
            if (selected == index) return;
            selected = index;
            if (index >= 0 && index < items.Count) StringValue = items[(int)index]?.ToString();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            var n = NSNotification.FromName(SelectionDidChangeNotification, this);
            DelegateCall.Send(WeakDelegate, "comboBoxSelectionDidChange:", n);
            NSNotificationCenter.DefaultCenter?.PostNotificationName(SelectionDidChangeNotification, this);
        }
    }

    [Register("NSTextFieldDelegate", false)]
    public class NSTextFieldDelegate : NSObject, INSTextFieldDelegate
    {
        public NSTextFieldDelegate() { }
        protected NSTextFieldDelegate(NSObjectFlag t) : base(t) { }
        protected internal NSTextFieldDelegate(IntPtr handle) : base(handle) { }

        [Export("controlTextDidBeginEditing:")] public virtual void EditingBegan(NSNotification notification) { }
        [Export("controlTextDidChange:")] public virtual void Changed(NSNotification notification) { }
        [Export("controlTextDidEndEditing:")] public virtual void EditingEnded(NSNotification notification) { }
        [Export("control:textShouldBeginEditing:")] public virtual bool TextShouldBeginEditing(NSControl control, NSText fieldEditor) => true;
        [Export("control:textShouldEndEditing:")] public virtual bool TextShouldEndEditing(NSControl control, NSText fieldEditor) => true;
        [Export("control:textView:doCommandBySelector:")] public virtual bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector) => false;
    }

    [Register("NSSearchFieldDelegate", false)]
    public class NSSearchFieldDelegate : NSTextFieldDelegate, INSSearchFieldDelegate
    {
        public NSSearchFieldDelegate() { }
        protected NSSearchFieldDelegate(NSObjectFlag t) : base(t) { }
        protected internal NSSearchFieldDelegate(IntPtr handle) : base(handle) { }
    }
}
