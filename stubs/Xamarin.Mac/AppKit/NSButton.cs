// Stand-in for macOS (AppKit.NSButton): title, image, state and type live in its NSButtonCell.
// PerformClick does what a click does: a switch/radio/toggle button changes state (a radio
// button turns off its siblings with the same action), then the action is sent.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSButton", true)]
    public class NSButton : NSControl
    {
        public NSButton() { }
        public NSButton(CGRect frameRect) : base(frameRect) { }
        public NSButton(NSCoder coder) : base(coder) { }
        protected NSButton(NSObjectFlag t) : base(t) { }
        protected internal NSButton(IntPtr handle) : base(handle) { }

        internal override NSCell CreateCell() => new NSButtonCell();

        NSButtonCell ButtonCell => base.Cell as NSButtonCell;

        public new NSButtonCell Cell { get => ButtonCell; set => base.Cell = value; }

        public virtual string Title { get => base.Cell.Title; set { base.Cell.Title = value; NeedsDisplay = true; } }
        public virtual NSAttributedString AttributedTitle
        {
            get => ButtonCell?.AttributedTitle ?? new NSAttributedString(Title);
            set { if (ButtonCell != null) ButtonCell.AttributedTitle = value; else Title = value?.Value; }
        }
        public virtual string AlternateTitle { get => ButtonCell?.AlternateTitle; set { if (ButtonCell != null) ButtonCell.AlternateTitle = value; } }
        public virtual NSAttributedString AttributedAlternateTitle { get => ButtonCell?.AttributedAlternateTitle; set { if (ButtonCell != null) ButtonCell.AttributedAlternateTitle = value; } }
        public virtual NSImage Image { get => base.Cell.Image; set { base.Cell.Image = value; NeedsDisplay = true; } }
        public virtual NSImage AlternateImage { get => ButtonCell?.AlternateImage; set { if (ButtonCell != null) ButtonCell.AlternateImage = value; } }
        public virtual NSCellImagePosition ImagePosition { get => ButtonCell?.ImagePosition ?? 0; set { if (ButtonCell != null) ButtonCell.ImagePosition = value; } }
        public virtual NSImageScaling ImageScaling { get => ButtonCell?.ImageScaling ?? 0; set { if (ButtonCell != null) ButtonCell.ImageScaling = value; } }
        public virtual NSBezelStyle BezelStyle { get => ButtonCell?.BezelStyle ?? 0; set { if (ButtonCell != null) ButtonCell.BezelStyle = value; } }
        public virtual bool Bordered { get => base.Cell.Bordered; set => base.Cell.Bordered = value; }
        public virtual bool Transparent { get => ButtonCell?.Transparent ?? false; set { if (ButtonCell != null) ButtonCell.Transparent = value; } }
        public virtual bool ShowsBorderOnlyWhileMouseInside { get => ButtonCell?.ShowsBorderOnlyWhileMouseInside ?? false; set { if (ButtonCell != null) ButtonCell.ShowsBorderOnlyWhileMouseInside = value; } }
        public virtual string KeyEquivalent { get => ButtonCell?.KeyEquivalent; set { if (ButtonCell != null) ButtonCell.KeyEquivalent = value; } }
        public virtual NSEventModifierMask KeyEquivalentModifierMask { get => ButtonCell?.KeyEquivalentModifierMask ?? 0; set { if (ButtonCell != null) ButtonCell.KeyEquivalentModifierMask = value; } }
        public virtual bool AllowsMixedState { get => base.Cell.AllowsMixedState; set => base.Cell.AllowsMixedState = value; }
        public virtual NSColor ContentTintColor { get; set; }

        public virtual NSCellStateValue State
        {
            get => base.Cell.State;
            set { base.Cell.State = value; NeedsDisplay = true; }
        }

        public virtual void SetButtonType(NSButtonType aType) => ButtonCell?.SetButtonType(aType);
        public virtual void SetNextState() => base.Cell.SetNextState();
        public virtual void Highlight(bool flag) => Highlighted = flag;

        public override void PerformClick(NSObject sender)
        {
            if (!Enabled) return;
            var bc = ButtonCell;
            if (bc != null && bc.Toggles)
            {
                if (bc.ButtonType == NSButtonType.Radio)
                {
                    State = NSCellStateValue.On;
                    foreach (var v in Superview?.Subviews ?? new NSView[0])
                        if (v != this && v is NSButton b && b.ButtonCell?.ButtonType == NSButtonType.Radio && b.Action == Action)
                            b.State = NSCellStateValue.Off;
                }
                else
                    SetNextState();
            }
            SendAction(Action, Target);
        }
    }
}
