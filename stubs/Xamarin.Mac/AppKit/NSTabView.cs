// Stand-in for macOS (AppKit.NSTabView, NSTabViewItem, NSTabViewItemEventArgs, NSBox): a tab view
// keeps its items and shows the selected item's view as its only content; selecting an item
// raises WillSelect/DidSelect and tells the delegate. A box keeps its title, look and content view.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSTabViewDelegate : INativeObject, IDisposable { }

    public class NSTabViewItemEventArgs : EventArgs
    {
        public NSTabViewItemEventArgs(NSTabViewItem item) { Item = item; }
        public NSTabViewItem Item { get; set; }
    }

    [Register("NSTabView", true)]
    public class NSTabView : NSView
    {
        readonly List<NSTabViewItem> items = new List<NSTabViewItem>();
        NSTabViewItem selected;
        NSObject weakDelegate;

        public NSTabView() { }
        public NSTabView(CGRect frameRect) : base(frameRect) { }
        public NSTabView(NSCoder coder) : base(coder) { }
        protected NSTabView(NSObjectFlag t) : base(t) { }
        protected internal NSTabView(IntPtr handle) : base(handle) { }

        public event EventHandler<NSTabViewItemEventArgs> WillSelect;
        public event EventHandler<NSTabViewItemEventArgs> DidSelect;
        public event EventHandler NumberOfItemsChanged;

        public virtual NSObject WeakDelegate { get => weakDelegate; set => weakDelegate = value; }
        public virtual INSTabViewDelegate Delegate { get => weakDelegate as INSTabViewDelegate; set => weakDelegate = value as NSObject; }

        public virtual NSTabViewItem[] Items
        {
            get => items.ToArray();
            set { items.Clear(); if (value != null) foreach (var i in value) Add(i); }
        }

        public virtual nint Count => items.Count;
        public virtual NSTabViewItem Selected => selected;
        public virtual bool DrawsBackground { get; set; } = true;
        public virtual NSFont Font { get; set; }
        public virtual NSControlSize ControlSize { get; set; }
        public virtual CGRect ContentRect => Bounds;

        public virtual void Add(NSTabViewItem tabViewItem) => Insert(tabViewItem, items.Count);

        public virtual void Insert(NSTabViewItem tabViewItem, nint index)
        {
            if (tabViewItem == null) return;
            items.Insert((int)Math.Min((long)index, items.Count), tabViewItem);
            tabViewItem.TabView = this;
            NumberOfItemsChanged?.Invoke(this, EventArgs.Empty);
            if (selected == null) Select(tabViewItem);
        }

        public virtual void Remove(NSTabViewItem tabViewItem)
        {
            if (!items.Remove(tabViewItem)) return;
            tabViewItem.TabView = null;
            if (selected == tabViewItem) { tabViewItem.View?.RemoveFromSuperview(); selected = null; if (items.Count > 0) Select(items[0]); }
            NumberOfItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual nint IndexOf(NSTabViewItem tabViewItem) => items.IndexOf(tabViewItem);
        public virtual nint IndexOf(NSObject identifier) => items.FindIndex(i => Equals(i.Identifier?.ToString(), identifier?.ToString()));
        public virtual NSTabViewItem Item(nint index) => items[(int)index];

        /// <summary>What choosing a tab does: the delegate may refuse; the item's view becomes the content.</summary>
        public virtual void Select(NSTabViewItem tabViewItem)
        {
            if (tabViewItem == null || tabViewItem == selected || !items.Contains(tabViewItem)) return;
            if (!DelegateCall.Get(weakDelegate, "tabView:shouldSelectTabViewItem:", true, this, tabViewItem)) return;
            var args = new NSTabViewItemEventArgs(tabViewItem);
            WillSelect?.Invoke(this, args);
            DelegateCall.Send(weakDelegate, "tabView:willSelectTabViewItem:", this, tabViewItem);
            selected?.View?.RemoveFromSuperview();
            selected = tabViewItem;
            if (tabViewItem.View != null)
            {
                tabViewItem.View.Frame = ContentRect;
                AddSubview(tabViewItem.View);
            }
            DidSelect?.Invoke(this, args);
            DelegateCall.Send(weakDelegate, "tabView:didSelectTabViewItem:", this, tabViewItem);
        }

        public virtual void SelectAt(nint index) { if (index >= 0 && index < items.Count) Select(items[(int)index]); }
        public virtual void Select(NSObject identifier) => SelectAt(IndexOf(identifier));
    }

    [Register("NSTabViewItem", true)]
    public class NSTabViewItem : NSObject
    {
        NSView view;

        public NSTabViewItem() { }
        public NSTabViewItem(NSObject identifier) { Identifier = identifier; }
        public NSTabViewItem(NSCoder coder) { }
        protected internal NSTabViewItem(IntPtr handle) : base(handle) { }

        public virtual NSObject Identifier { get; set; }
        public virtual string Label { get; set; } = string.Empty;
        public virtual string ToolTip { get; set; }
        public virtual NSImage Image { get; set; }
        public virtual NSColor Color { get; set; }
        public virtual NSTabView TabView { get; internal set; }
        public virtual NSView InitialFirstResponder { get; set; }
        public virtual NSView View
        {
            get => view ?? (view = new NSView());
            set => view = value;
        }
    }

    [Register("NSBox", true)]
    public class NSBox : NSView
    {
        NSView contentView;

        public NSBox() { }
        public NSBox(CGRect frameRect) : base(frameRect) { }
        public NSBox(NSCoder coder) : base(coder) { }
        protected NSBox(NSObjectFlag t) : base(t) { }
        protected internal NSBox(IntPtr handle) : base(handle) { }

        public virtual string Title { get; set; } = "Title";
        public virtual NSFont TitleFont { get; set; }
        public virtual NSBorderType BorderType { get; set; } = NSBorderType.GrooveBorder;
        public virtual NSColor BorderColor { get; set; }
        public virtual nfloat BorderWidth { get; set; } = 1;
        public virtual nfloat CornerRadius { get; set; }
        public virtual bool Transparent { get; set; }
        public virtual CGRect TitleRect => CGRect.Empty;

        public virtual NSView ContentView
        {
            get => contentView;
            set
            {
                contentView?.RemoveFromSuperview();
                contentView = value;
                if (value != null) AddSubview(value);
            }
        }

        public virtual void SizeToFit() { }
    }
}
