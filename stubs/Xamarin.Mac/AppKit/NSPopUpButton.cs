// Stand-in for macOS (AppKit.NSPopUpButton): the items are the menu items of its menu; the button
// keeps the selected index and shows the selected item's title; items added while none is selected
// select the first. ChooseItem does what picking an item from the open menu does.
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSPopUpButton", true)]
    public class NSPopUpButton : NSButton
    {
        nint selected = -1;

        public NSPopUpButton() { }
        public NSPopUpButton(CGRect frameRect) : base(frameRect) { }
        public NSPopUpButton(CGRect buttonFrame, bool pullsDown) : base(buttonFrame) { PullsDown = pullsDown; }
        public NSPopUpButton(NSCoder coder) : base(coder) { }
        protected NSPopUpButton(NSObjectFlag t) : base(t) { }
        protected internal NSPopUpButton(IntPtr handle) : base(handle) { }

        public override NSMenu Menu
        {
            get => base.Menu ?? (Menu = new NSMenu());
            set
            {
                if (base.Menu != null) base.Menu.ItemAdded -= ItemAdded;
                base.Menu = value;
                if (value != null) value.ItemAdded += ItemAdded;
            }
        }

        // A pop-up (not pull-down) whose menu gets items while none is selected selects its first.
        void ItemAdded() { if (!PullsDown && IndexOfSelectedItem < 0) SelectItem(0); }

        public virtual bool PullsDown { get; set; }

        public virtual NSMenuItem[] Items() => Menu.Items;
        public virtual nint ItemCount => Menu.Count;
        public virtual NSMenuItem ItemAtIndex(nint index) => index >= 0 && index < Menu.Count ? Menu.ItemAt(index) : null;
        public virtual NSMenuItem ItemWithTitle(string title) => Menu.Items.FirstOrDefault(i => i.Title == title);
        public virtual nint IndexOfItem(NSMenuItem item) => Array.IndexOf(Menu.Items, item);
        public virtual nint IndexOfItem(string title) => Array.FindIndex(Menu.Items, i => i.Title == title);
        public virtual nint IndexOfItem(nint tag) => Array.FindIndex(Menu.Items, i => i.Tag == tag);

        public virtual void AddItem(string title) => Menu.AddItem(new NSMenuItem(title));
        public virtual void AddItems(string[] itemTitles) { if (itemTitles != null) foreach (var t in itemTitles) AddItem(t); }
        public virtual void InsertItem(string title, nint index) => Menu.InsertItem(new NSMenuItem(title), index);
        public virtual void RemoveItem(string title) { var i = IndexOfItem(title); if (i >= 0) RemoveItem(i); }

        public virtual void RemoveItem(nint index)
        {
            Menu.RemoveItemAt(index);
            if (selected >= Menu.Count) selected = Menu.Count - 1;
        }

        public virtual void RemoveAllItems() { Menu.RemoveAllItems(); selected = -1; }

        // ---- selection ----
        public virtual nint IndexOfSelectedItem => selected < Menu.Count ? selected : -1;
        public virtual NSMenuItem SelectedItem => ItemAtIndex(IndexOfSelectedItem);
        public virtual string TitleOfSelectedItem => SelectedItem?.Title;

        public virtual void SelectItem(nint index)
        {
            selected = index >= 0 && index < Menu.Count ? index : -1;
            if (!PullsDown) Title = TitleOfSelectedItem ?? string.Empty;
        }

        public virtual void SelectItem(NSMenuItem item) => SelectItem(IndexOfItem(item));
        public virtual void SelectItem(string title) => SelectItem(IndexOfItem(title));

        /// <summary>What picking an item from the open menu does: it becomes selected and the action is sent.</summary>
        public virtual void ChooseItem(nint index)
        {
            if (!Enabled || index < 0 || index >= Menu.Count) return;
            SelectItem(index);
            SendAction(Action, Target);
        }

        public override void PerformClick(NSObject sender) => SendAction(Action, Target);
    }
}
