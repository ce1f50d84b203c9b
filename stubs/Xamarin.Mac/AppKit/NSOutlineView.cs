// Stand-in for macOS (AppKit.NSOutlineView): a table whose rows are the data source's items,
// walked from the root: the children of every expanded item follow it, one level deeper.
// Expanding and collapsing ask the delegate, tell it and its observers, and reload the rows; they,
// and reloading an item, keep the selected rows.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSOutlineView", true)]
    public class NSOutlineView : NSTableView
    {
        readonly List<NSObject> items = new List<NSObject>();
        readonly List<int> levels = new List<int>();
        readonly List<NSObject> parents = new List<NSObject>();
        readonly HashSet<NSObject> expanded = new HashSet<NSObject>();

        public static new readonly NSString SelectionDidChangeNotification = new NSString("NSOutlineViewSelectionDidChangeNotification");
        public static readonly NSString ItemWillExpandNotification = new NSString("NSOutlineViewItemWillExpandNotification");
        public static readonly NSString ItemDidExpandNotification = new NSString("NSOutlineViewItemDidExpandNotification");
        public static readonly NSString ItemWillCollapseNotification = new NSString("NSOutlineViewItemWillCollapseNotification");
        public static readonly NSString ItemDidCollapseNotification = new NSString("NSOutlineViewItemDidCollapseNotification");

        public NSOutlineView() { }
        public NSOutlineView(CGRect frameRect) : base(frameRect) { }
        public NSOutlineView(NSCoder coder) : base(coder) { }
        protected NSOutlineView(NSObjectFlag t) : base(t) { }
        protected internal NSOutlineView(IntPtr handle) : base(handle) { }

        public new virtual INSOutlineViewDelegate Delegate { get => WeakDelegate as INSOutlineViewDelegate; set => WeakDelegate = value as NSObject; }
        public new virtual INSOutlineViewDataSource DataSource { get => WeakDataSource as INSOutlineViewDataSource; set => WeakDataSource = value as NSObject; }

        // ---- the rows ----
        internal override nint AskRowCount()
        {
            items.Clear(); levels.Clear(); parents.Clear();
            AddChildren(null, 0);
            return items.Count;
        }

        void AddChildren(NSObject parent, int level)
        {
            nint count = DelegateCall.Get(WeakDataSource, "outlineView:numberOfChildrenOfItem:", (nint)0, this, parent);
            for (nint i = 0; i < count; i++)
            {
                var child = DelegateCall.Get<NSObject>(WeakDataSource, "outlineView:child:ofItem:", null, this, i, parent);
                items.Add(child); levels.Add(level); parents.Add(parent);
                if (child != null && expanded.Contains(child) && IsExpandable(child)) AddChildren(child, level + 1);
            }
        }

        NSObject Item(nint row) => row >= 0 && row < items.Count ? items[(int)row] : null;

        internal override NSView AskView(NSTableColumn column, nint row) => DelegateCall.Get<NSView>(WeakDelegate, "outlineView:viewForTableColumn:item:", null, this, column, Item(row));
        internal override bool AsksViews => DelegateCall.Responds(WeakDelegate, "outlineView:viewForTableColumn:item:");
        internal override NSTableRowView AskRowView(nint row) => DelegateCall.Get<NSTableRowView>(WeakDelegate, "outlineView:rowViewForItem:", null, this, Item(row));
        internal override nfloat AskRowHeight(nint row) => DelegateCall.Get(WeakDelegate, "outlineView:heightOfRowByItem:", RowHeight, this, Item(row));
        internal override NSObject AskValue(NSTableColumn column, nint row) => DelegateCall.Get<NSObject>(WeakDataSource, "outlineView:objectValueForTableColumn:byItem:", null, this, column, Item(row));
        internal override void TellDidAddRowView(NSTableRowView rowView, nint row) => DelegateCall.Send(WeakDelegate, "outlineView:didAddRowView:forRow:", this, rowView, row);
        internal override void TellWillDisplayCell(NSCell cell, NSTableColumn column, nint row) => DelegateCall.Send(WeakDelegate, "outlineView:willDisplayCell:forTableColumn:item:", this, cell, column, Item(row));
        internal override bool AskSelectionShouldChange() => DelegateCall.Get(WeakDelegate, "selectionShouldChangeInOutlineView:", true, this);
        internal override bool AskShouldSelectRow(nint row) => DelegateCall.Get(WeakDelegate, "outlineView:shouldSelectItem:", true, this, Item(row));
        internal override void TellSelectionDidChange() => Tell("outlineViewSelectionDidChange:", SelectionDidChangeNotification, null);

        void Tell(string selector, NSString name, NSObject item)
        {
            var info = item == null ? null : NSDictionary.FromObjectAndKey(item, new NSString("NSObject"));
            var n = NSNotification.FromName(name, this, info);
            DelegateCall.Send(WeakDelegate, selector, n);
            NSNotificationCenter.DefaultCenter?.PostNotification(n);
        }

        public virtual NSObject ItemAtRow(nint row) => Item(row);
        public virtual nint RowForItem(NSObject item) => item == null ? -1 : items.IndexOf(item);
        public virtual nint LevelForRow(nint row) => row >= 0 && row < levels.Count ? levels[(int)row] : -1;
        public virtual NSObject GetParent(NSObject item) { var r = RowForItem(item); return r >= 0 ? parents[(int)r] : null; }
        public virtual bool IsExpandable(NSObject item) => DelegateCall.Get(WeakDataSource, "outlineView:isItemExpandable:", false, this, item);
        public virtual nint GetNumberOfChildren(NSObject item) => DelegateCall.Get(WeakDataSource, "outlineView:numberOfChildrenOfItem:", (nint)0, this, item);
        public virtual NSObject GetChild(nint index, NSObject parent) => DelegateCall.Get<NSObject>(WeakDataSource, "outlineView:child:ofItem:", null, this, index, parent);

        // ---- expanding ----
        public virtual void ExpandItem(NSObject item) => ExpandItem(item, false);

        public virtual void ExpandItem(NSObject item, bool expandChildren)
        {
            if (item == null)
            {
                if (!expandChildren) return;
                AskRowCount();
                foreach (var root in items.ToArray()) ExpandItem(root, true);
                return;
            }
            if (!IsExpandable(item)) return;
            if (!expanded.Contains(item))
            {
                if (!DelegateCall.Get(WeakDelegate, "outlineView:shouldExpandItem:", true, this, item)) return;
                Tell("outlineViewItemWillExpand:", ItemWillExpandNotification, item);
                expanded.Add(item);
                Reload(false);
                Tell("outlineViewItemDidExpand:", ItemDidExpandNotification, item);
            }
            if (expandChildren)
            {
                nint n = GetNumberOfChildren(item);
                for (nint i = 0; i < n; i++) ExpandItem(GetChild(i, item), true);
            }
        }

        public virtual void CollapseItem(NSObject item) => CollapseItem(item, false);

        public virtual void CollapseItem(NSObject item, bool collapseChildren)
        {
            if (item == null)
            {
                if (!collapseChildren) return;
                foreach (var e in new List<NSObject>(expanded)) CollapseItem(e, false);
                return;
            }
            if (!expanded.Contains(item)) return;
            if (!DelegateCall.Get(WeakDelegate, "outlineView:shouldCollapseItem:", true, this, item)) return;
            Tell("outlineViewItemWillCollapse:", ItemWillCollapseNotification, item);
            expanded.Remove(item);
            if (collapseChildren)
            {
                nint n = GetNumberOfChildren(item);
                for (nint i = 0; i < n; i++) { var c = GetChild(i, item); if (c != null) expanded.Remove(c); }
            }
            Reload(false);
            Tell("outlineViewItemDidCollapse:", ItemDidCollapseNotification, item);
        }

        public virtual void ReloadItem(NSObject item) => Reload(false);
        public virtual void ReloadItem(NSObject item, bool reloadChildren) => Reload(false);
    }
}
