// Stand-in for macOS (AppKit): menus, menu items and the status bar. Plain objects that keep their
// items and state; a performed item (the host's `menu`/`click` commands) runs its Activated event or
// sends its action to its target or along the responder chain, as AppKit does.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSMenuDelegate : INativeObject, IDisposable { }

    [Register("NSMenuDelegate", false)]
    public class NSMenuDelegate : NSObject, INSMenuDelegate
    {
        public NSMenuDelegate() { }
        protected NSMenuDelegate(NSObjectFlag t) { }
        protected internal NSMenuDelegate(IntPtr handle) : base(handle) { }

        public virtual void MenuWillOpen(NSMenu menu) { }
        public virtual void MenuDidClose(NSMenu menu) { }
        public virtual void NeedsUpdate(NSMenu menu) { }
        public virtual void MenuWillHighlightItem(NSMenu menu, NSMenuItem item) { }
        public virtual nint MenuItemCount(NSMenu menu) => -1;
        public virtual bool UpdateItem(NSMenu menu, NSMenuItem item, nint atIndex, bool shouldCancel) => true;
    }

    [Register("NSMenu", true)]
    public class NSMenu : NSObject
    {
        readonly List<NSMenuItem> items = new List<NSMenuItem>();

        public NSMenu() { }
        public NSMenu(string aTitle) { Title = aTitle; }
        public NSMenu(NSCoder coder) { }
        protected NSMenu(NSObjectFlag t) { }
        protected internal NSMenu(IntPtr handle) : base(handle) { }

        public virtual string Title { get; set; } = "";
        public virtual bool AutoEnablesItems { get; set; } = true;
        public virtual INSMenuDelegate Delegate { get; set; }
        public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSMenuDelegate; }
        public virtual NSMenu Supermenu { get; set; }
        public virtual NSFont Font { get; set; }
        public virtual nfloat MinimumWidth { get; set; }
        public virtual CGSize Size => new CGSize(MinimumWidth, 22 * items.Count);
        public virtual bool ShowsStateColumn { get; set; } = true;
        public virtual NSMenuItem HighlightedItem => null;
        public virtual NSAppearance Appearance { get; set; }
        public virtual nint Count { get { lock (items) return items.Count; } }

        public virtual NSMenuItem[] Items
        {
            get { lock (items) return items.ToArray(); }
            set { RemoveAllItems(); if (value != null) foreach (var i in value) AddItem(i); }
        }

        public virtual NSMenuItem[] ItemArray() => Items;

        public virtual NSMenuItem ItemAt(nint index)
        {
            lock (items) return index >= 0 && index < items.Count ? items[(int)index] : null;
        }

        public virtual void AddItem(NSMenuItem newItem) => InsertItem(newItem, Count);

        public virtual NSMenuItem AddItem(string title, Selector action, string charCode)
        {
            var item = new NSMenuItem(title, action, charCode);
            AddItem(item);
            return item;
        }

        public virtual NSMenuItem InsertItem(string title, Selector action, string charCode, nint index)
        {
            var item = new NSMenuItem(title, action, charCode);
            InsertItem(item, index);
            return item;
        }

        public virtual void InsertItem(NSMenuItem newItem, nint index)
        {
            if (newItem == null) return;
            if (newItem.Menu != null && newItem.Menu != this)
                throw new InvalidOperationException($"Item to be inserted into menu already is in another menu");
            lock (items)
            {
                items.Remove(newItem);
                items.Insert((int)Math.Max(0, Math.Min((long)index, items.Count)), newItem);
            }
            newItem.Menu = this;
            if (newItem.Submenu != null) newItem.Submenu.Supermenu = this;
            ItemAdded?.Invoke();
        }

        /// <summary>Told to the pop-up button that shows this menu.</summary>
        internal event Action ItemAdded;

        public virtual void RemoveItem(NSMenuItem item)
        {
            if (item == null) return;
            bool removed;
            lock (items) removed = items.Remove(item);
            if (removed) item.Menu = null;
        }

        public virtual void RemoveItemAt(nint index) => RemoveItem(ItemAt(index));

        public virtual void RemoveAllItems()
        {
            foreach (var i in Items) i.Menu = null;
            lock (items) items.Clear();
        }

        public virtual nint IndexOf(NSMenuItem item) { lock (items) return items.IndexOf(item); }
        public virtual nint IndexOf(NSMenu submenu) { lock (items) return items.FindIndex(i => i.Submenu == submenu); }
        public virtual nint IndexOfItem(NSMenuItem item) => IndexOf(item);
        public virtual nint IndexOfItem(string title) { lock (items) return items.FindIndex(i => i.Title == title); }
        public virtual nint IndexOfItem(nint tag) { lock (items) return items.FindIndex(i => i.Tag == tag); }
        public virtual NSMenuItem ItemWithTag(nint tag) { lock (items) return items.FirstOrDefault(i => i.Tag == tag); }
        public virtual NSMenuItem ItemWithTitle(string title) { lock (items) return items.FirstOrDefault(i => i.Title == title); }

        public virtual void Update() { }
        public virtual void CancelTracking() { }
        public virtual void CancelTrackingWithoutAnimation() { }
        public virtual void ItemChanged(NSMenuItem item) { }

        public virtual void PerformActionForItem(nint index) => ItemAt(index)?.Perform();

        /// <summary>A shown menu is open until an item is chosen or it is dismissed: here a question
        /// on stdin (the item's number or title; an empty line dismisses it). Returns whether an item was chosen.</summary>
        public virtual bool PopUpMenu(NSMenuItem item, CGPoint location, NSView view) => Track();

        public static void PopUpContextMenu(NSMenu menu, NSEvent theEvent, NSView view) => menu?.Track();
        public static void PopUpContextMenu(NSMenu menu, NSEvent theEvent, NSView view, NSFont font) => menu?.Track();

        bool Track()
        {
            var d = Delegate as NSMenuDelegate;
            d?.NeedsUpdate(this);
            d?.MenuWillOpen(this);
            var shown = Items.Where(i => !i.IsSeparatorItem && !i.Hidden).ToArray();
            string answer = HostScreen.Ask("menu shown: " + string.Join(" ", shown.Select((i, n) => $"[{n + 1}] {i.Title}" + (i.Enabled ? "" : " (disabled)")))
                + " (answer with a number or a title; empty line = none)", line =>
                {
                    var s = (line ?? "").Trim();
                    if (s.Length == 0) return "0";
                    int k = int.TryParse(s, out int n) ? n : Array.FindIndex(shown, i => string.Equals(i.Title, s, StringComparison.OrdinalIgnoreCase)) + 1;
                    return k >= 1 && k <= shown.Length ? k.ToString() : null;
                });
            d?.MenuDidClose(this);
            return int.TryParse(answer, out int chosen) && chosen > 0 && shown[chosen - 1].Perform();
        }

        /// <summary>The items that can be chosen (not separators, not submenu holders), in this
        /// menu and its submenus, with their path of titles (for the host's commands).</summary>
        internal IEnumerable<(string path, NSMenuItem item)> Leaves(string prefix = "")
        {
            foreach (var i in Items)
            {
                if (i.IsSeparatorItem) continue;
                if (i.Submenu != null)
                    foreach (var leaf in i.Submenu.Leaves(prefix + i.Title + " > ")) yield return leaf;
                else yield return (prefix + i.Title, i);
            }
        }
    }

    [Register("NSMenuItem", true)]
    public class NSMenuItem : NSObject
    {
        NSMenu submenu;

        public NSMenuItem() { }
        public NSMenuItem(string title) { Title = title; }
        public NSMenuItem(string title, string charCode) { Title = title; KeyEquivalent = charCode ?? ""; }
        public NSMenuItem(string title, Selector selectorAction, string charCode) { Title = title; Action = selectorAction; KeyEquivalent = charCode ?? ""; }
        public NSMenuItem(string title, EventHandler handler) { Title = title; Activated += handler; }
        public NSMenuItem(string title, string charCode, EventHandler handler) { Title = title; KeyEquivalent = charCode ?? ""; Activated += handler; }
        public NSMenuItem(string title, string charCode, EventHandler handler, Func<NSMenuItem, bool> validator) : this(title, charCode, handler) { ValidateMenuItem = validator; }
        public NSMenuItem(NSCoder coder) { }
        protected NSMenuItem(NSObjectFlag t) { }
        protected internal NSMenuItem(IntPtr handle) : base(handle) { }

        public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

        public virtual string Title { get; set; } = "";
        public virtual NSAttributedString AttributedTitle { get; set; }
        public virtual nint Tag { get; set; }
        public virtual Selector Action { get; set; }
        public virtual NSObject Target { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Hidden { get; set; }
        public virtual bool IsHiddenOrHasHiddenAncestor => Hidden || (Menu?.Supermenu != null && (Menu.Supermenu.Items.FirstOrDefault(i => i.Submenu == Menu)?.IsHiddenOrHasHiddenAncestor ?? false));
        public virtual NSCellStateValue State { get; set; }
        public virtual NSImage Image { get; set; }
        public virtual NSImage OnStateImage { get; set; }
        public virtual NSImage OffStateImage { get; set; }
        public virtual NSImage MixedStateImage { get; set; }
        public virtual string KeyEquivalent { get; set; } = "";
        public virtual NSEventModifierMask KeyEquivalentModifierMask { get; set; }
        public virtual string Identifier { get; set; }
        public virtual NSObject RepresentedObject { get; set; }
        public virtual string ToolTip { get; set; }
        public virtual NSView View { get; set; }
        public virtual nint IndentationLevel { get; set; }
        public virtual bool IsAlternate { get; set; }
        public virtual bool Highlighted => false;
        public virtual bool IsSeparatorItem { get; private set; }
        public virtual NSMenu Menu { get; set; }
        public virtual bool HasSubmenu => submenu != null;
        public virtual NSMenuItem ParentItem => Menu?.Supermenu?.Items.FirstOrDefault(i => i.Submenu == Menu);
        public Func<NSMenuItem, bool> ValidateMenuItem { get; set; }

        public virtual NSMenu Submenu
        {
            get => submenu;
            set { submenu = value; if (value != null) value.Supermenu = Menu; }
        }

        public event EventHandler Activated;

        internal bool HasActivatedHandler => Activated != null;

        /// <summary>Chooses the item: its Activated event, else its action sent to its target (or
        /// along the responder chain). Returns whether something handled it.</summary>
        internal bool Perform()
        {
            if (!Enabled || IsSeparatorItem) return false;
            var handler = Activated;
            if (handler != null) { handler(this, EventArgs.Empty); return true; }
            return NSApplication.SharedApplication.SendAction(Action, Target, this);
        }
    }

    public enum NSStatusItemLength : long { Variable = -1, Square = -2 }

    [Register("NSStatusBar", true)]
    public class NSStatusBar : NSObject
    {
        static NSStatusBar system;
        readonly List<NSStatusItem> items = new List<NSStatusItem>();

        public static NSStatusBar SystemStatusBar => system ?? (system = new NSStatusBar());

        public virtual nfloat Thickness => 22;
        public virtual bool IsVertical => false;

        public virtual NSStatusItem CreateStatusItem(nfloat length)
        {
            var item = new NSStatusItem(this) { Length = length };
            lock (items) items.Add(item);
            return item;
        }

        public NSStatusItem CreateStatusItem(NSStatusItemLength length) => CreateStatusItem((nfloat)(long)length);

        public virtual void RemoveStatusItem(NSStatusItem item)
        {
            lock (items) items.Remove(item);
        }

        /// <summary>The items in the bar (for the host's `click statusitem`).</summary>
        internal NSStatusItem[] Items { get { lock (items) return items.ToArray(); } }
    }

    [Register("NSStatusBarButton", true)]
    public class NSStatusBarButton : NSButton
    {
        public NSStatusBarButton() { }
        public virtual bool AppearsDisabled { get; set; }
    }

    [Register("NSStatusItem", true)]
    public class NSStatusItem : NSObject
    {
        NSStatusBarButton button;

        public NSStatusItem() { }
        internal NSStatusItem(NSStatusBar bar) { StatusBar = bar; }

        public virtual NSStatusBar StatusBar { get; private set; }
        public virtual nfloat Length { get; set; }
        public virtual NSMenu Menu { get; set; }
        public virtual string Title { get; set; }
        public virtual NSAttributedString AttributedTitle { get; set; }
        public virtual NSImage Image { get; set; }
        public virtual NSImage AlternateImage { get; set; }
        public virtual bool HighlightMode { get; set; }
        /// <summary>The custom view; it sits in the status bar's window at the top of the screen.</summary>
        public virtual NSView View
        {
            get => view;
            set
            {
                view = value;
                if (value == null) return;
                nfloat width = Length > 0 ? Length : StatusBar?.Thickness ?? 22, height = StatusBar?.Thickness ?? 22;
                barWindow = barWindow ?? new NSWindow(new CGRect(NSScreen.MainScreen.Frame.Width - 200 - width, NSScreen.MainScreen.Frame.Height - height, width, height),
                    NSWindowStyle.Borderless, NSBackingStore.Buffered, false);
                barWindow.ContentView = value;
            }
        }
        NSView view;
        NSWindow barWindow;
        public virtual string ToolTip { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Visible { get; set; } = true;
        public virtual NSObject Target { get; set; }
        public virtual Selector Action { get; set; }
        public virtual Selector DoubleAction { get; set; }
        public virtual NSStatusBarButton Button => button ?? (button = new NSStatusBarButton());

        public virtual void PopUpStatusItemMenu(NSMenu menu) => NSMenu.PopUpContextMenu(menu, null, View);
        public virtual void DrawStatusBarBackground(CGRect rect, bool highlight) { }
        public virtual nint SendActionOn(NSEventType mask) => 0;
    }
}
