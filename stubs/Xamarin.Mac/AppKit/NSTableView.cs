// Stand-in for macOS (AppKit.NSTableView, NSTableColumn, NSTableCellView, NSTableRowView,
// NSTableHeaderView, NSTableHeaderCell): ReloadData asks the data source for the row count and, for
// each row and column, the delegate for the cell view and row view (view-based) or the data source
// for the value (cell-based); the views become row views and their subviews, laid out in rows.
// The table keeps its selection (a view-based one drops it when ReloadData makes its rows anew) and
// tells the delegate, the SelectionDidChange observers and the notification center when it changes.
// ClickRow does what a click on a row does. MakeView makes a new view of the kind the table's nib
// registered under the identifier.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSTableView", true)]
    public class NSTableView : NSControl
    {
        readonly List<NSTableColumn> columns = new List<NSTableColumn>();
        readonly SortedSet<long> selection = new SortedSet<long>();
        readonly Dictionary<nint, NSTableRowView> rowViews = new Dictionary<nint, NSTableRowView>();
        readonly List<nfloat> rowHeights = new List<nfloat>();
        readonly Dictionary<string, Func<NSView>> prototypes = new Dictionary<string, Func<NSView>>();
        NSObject weakDelegate, weakDataSource;
        nint rowCount;

        public static readonly NSString SelectionDidChangeNotification = new NSString("NSTableViewSelectionDidChangeNotification");

        public NSTableView() { }
        public NSTableView(CGRect frameRect) : base(frameRect) { }
        public NSTableView(NSCoder coder) : base(coder) { }
        protected NSTableView(NSObjectFlag t) : base(t) { }
        protected internal NSTableView(IntPtr handle) : base(handle) { }

        public virtual NSObject WeakDelegate { get => weakDelegate; set => weakDelegate = value; }
        public virtual NSObject WeakDataSource { get => weakDataSource; set => weakDataSource = value; }
        public virtual INSTableViewDelegate Delegate { get => weakDelegate as INSTableViewDelegate; set => weakDelegate = value as NSObject; }
        public virtual INSTableViewDataSource DataSource { get => weakDataSource as INSTableViewDataSource; set => weakDataSource = value as NSObject; }

        public event EventHandler DoubleClick;

        // ---- settings ----
        public virtual nfloat RowHeight { get; set; } = 17;
        public virtual CGSize IntercellSpacing { get; set; } = new CGSize(3, 2);
        public virtual NSTableHeaderView HeaderView { get; set; }
        public virtual NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
        public virtual NSColor BackgroundColor { get; set; } = NSColor.ControlBackground;
        public virtual bool AllowsMultipleSelection { get; set; }
        public virtual bool AllowsEmptySelection { get; set; } = true;
        public virtual NSSortDescriptor[] SortDescriptors { get; set; } = new NSSortDescriptor[0];
        public virtual Selector DoubleAction { get; set; }
        public virtual string AutosaveName { get; set; }

        public virtual void SetDraggingSourceOperationMask(NSDragOperation mask, bool isLocal) { }
        public virtual void Tile() { }

        // ---- columns ----
        public virtual NSTableColumn[] TableColumns() => columns.ToArray();
        public virtual nint ColumnCount => columns.Count;

        public virtual void AddColumn(NSTableColumn tableColumn)
        {
            if (tableColumn == null || columns.Contains(tableColumn)) return;
            columns.Add(tableColumn);
            tableColumn.TableView = this;
        }

        public virtual void RemoveColumn(NSTableColumn tableColumn)
        {
            if (columns.Remove(tableColumn)) tableColumn.TableView = null;
        }

        // ---- rows and their views ----
        public virtual nint RowCount => rowCount;

        internal virtual nint AskRowCount() => DelegateCall.Get(weakDataSource, "numberOfRowsInTableView:", (nint)0, this);
        internal virtual NSView AskView(NSTableColumn column, nint row) => DelegateCall.Get<NSView>(weakDelegate, "tableView:viewForTableColumn:row:", null, this, column, row);
        internal virtual bool AsksViews => DelegateCall.Responds(weakDelegate, "tableView:viewForTableColumn:row:");
        internal virtual NSTableRowView AskRowView(nint row) => DelegateCall.Get<NSTableRowView>(weakDelegate, "tableView:rowViewForRow:", null, this, row);
        internal virtual nfloat AskRowHeight(nint row) => DelegateCall.Get(weakDelegate, "tableView:heightOfRow:", RowHeight, this, row);
        internal virtual NSObject AskValue(NSTableColumn column, nint row) => DelegateCall.Get<NSObject>(weakDataSource, "tableView:objectValueForTableColumn:row:", null, this, column, row);
        internal virtual void TellDidAddRowView(NSTableRowView rowView, nint row) => DelegateCall.Send(weakDelegate, "tableView:didAddRowView:forRow:", this, rowView, row);
        internal virtual void TellWillDisplayCell(NSCell cell, NSTableColumn column, nint row) => DelegateCall.Send(weakDelegate, "tableView:willDisplayCell:forTableColumn:row:", this, cell, column, row);
        internal virtual bool AskSelectionShouldChange() => DelegateCall.Get(weakDelegate, "selectionShouldChangeInTableView:", true, this);
        internal virtual bool AskShouldSelectRow(nint row) => DelegateCall.Get(weakDelegate, "tableView:shouldSelectRow:", true, this, row);
        internal virtual void TellSelectionDidChange()
        {
            var n = NSNotification.FromName(SelectionDidChangeNotification, this);
            DelegateCall.Send(weakDelegate, "tableViewSelectionDidChange:", n);
            NSNotificationCenter.DefaultCenter?.PostNotificationName(SelectionDidChangeNotification, this);
        }

        /// <summary>Asks the data source and delegate again for every row. A view-based table makes
        /// its rows anew and so drops its selection, telling the delegate once.</summary>
        public virtual void ReloadData() => Reload(AsksViews);

        /// <summary>Makes the rows anew; with dropSelection the selection is cleared and, if a row
        /// was selected, the change is told once the rows stand.</summary>
        internal void Reload(bool dropSelection)
        {
            dropSelection = dropSelection && selection.Count > 0;
            if (dropSelection) selection.Clear();
            foreach (var rv in rowViews.Values) rv.RemoveFromSuperview();
            rowViews.Clear();
            rowHeights.Clear();
            rowCount = (nint)Math.Max(0L, (long)AskRowCount());
            for (nint row = 0; row < rowCount; row++) rowHeights.Add(AskRowHeight(row));
            for (nint row = 0; row < rowCount; row++) LoadRow(row);
            if (Superview is NSClipView)
                SetFrameSize(new CGSize(Math.Max((double)Frame.Width, (double)ColumnsWidth()), (double)RowsHeight(rowCount)));
            var stale = selection.Where(r => r >= (long)rowCount).ToList();
            foreach (var r in stale) selection.Remove(r);
            if (dropSelection || stale.Count > 0) TellSelectionDidChange();
            NeedsDisplay = true;
        }

        void LoadRow(nint row)
        {
            bool viewBased = AsksViews;
            NSTableRowView rowView = null;
            if (viewBased)
            {
                rowView = AskRowView(row) ?? new NSTableRowView();
                rowView.Frame = RectOfRow(row);
                rowView.Selected = selection.Contains((long)row);
                rowViews[row] = rowView;
                AddSubview(rowView);
            }
            nfloat x = 0;
            foreach (var col in columns)
            {
                if (col.Hidden) continue;
                if (viewBased)
                {
                    var v = AskView(col, row);
                    if (v != null)
                    {
                        v.Frame = new CGRect(x, 0, col.Width, rowView.Frame.Height);
                        if (v is NSTableCellView cv && cv.ObjectValue == null) cv.ObjectValue = AskValue(col, row);
                        rowView.AddSubview(v);
                    }
                }
                else
                {
                    var value = AskValue(col, row);
                    var cell = col.DataCell;
                    if (cell != null)
                    {
                        cell.ObjectValue = value;
                        TellWillDisplayCell(cell, col, row);
                    }
                }
                x += col.Width + IntercellSpacing.Width;
            }
            if (viewBased) TellDidAddRowView(rowView, row);
        }

        nfloat ColumnsWidth() => columns.Where(c => !c.Hidden).Aggregate((nfloat)0, (s, c) => s + c.Width + IntercellSpacing.Width);

        nfloat RowsHeight(nint rows)
        {
            nfloat h = 0;
            for (int i = 0; i < rows && i < rowHeights.Count; i++) h += rowHeights[i] + IntercellSpacing.Height;
            return h;
        }

        public virtual void ReloadData(NSIndexSet rowIndexes, NSIndexSet columnIndexes) => Reload(false);

        public virtual NSTableRowView GetRowView(nint row, bool makeIfNecessary) => rowViews.TryGetValue(row, out var rv) ? rv : null;

        public virtual NSView GetView(nint column, nint row, bool makeIfNecessary)
        {
            var rv = GetRowView(row, makeIfNecessary);
            if (rv == null || column < 0 || column >= columns.Count) return null;
            nfloat x = 0;
            for (int i = 0; i < column; i++) if (!columns[i].Hidden) x += columns[i].Width + IntercellSpacing.Width;
            return rv.Subviews.FirstOrDefault(v => v.Frame.X == x);
        }

        public virtual nint RowForView(NSView view)
        {
            for (var v = view; v != null; v = v.Superview)
                if (v is NSTableRowView rv)
                    foreach (var kv in rowViews) if (kv.Value == rv) return kv.Key;
            return -1;
        }

        /// <summary>A new view of the kind the table's nib holds under the identifier (its cell or row
        /// views, registered by NibLoader), else null (callers then make their own).</summary>
        public virtual NSView MakeView(string identifier, NSObject owner)
            => identifier != null && prototypes.TryGetValue(identifier, out var make) ? make() : null;

        internal void RegisterPrototype(string identifier, Func<NSView> make) => prototypes[identifier] = make;

        // ---- geometry ----
        public virtual CGRect RectOfRow(nint row)
        {
            if (row < 0 || row >= rowHeights.Count) return CGRect.Empty;
            return new CGRect(0, RowsHeight(row), Math.Max((double)Frame.Width, (double)ColumnsWidth()), (double)(rowHeights[(int)row] + IntercellSpacing.Height));
        }

        public virtual CGRect RectOfColumn(nint column)
        {
            if (column < 0 || column >= columns.Count) return CGRect.Empty;
            nfloat x = 0;
            for (int i = 0; i < column; i++) if (!columns[i].Hidden) x += columns[i].Width + IntercellSpacing.Width;
            return new CGRect(x, 0, columns[(int)column].Width, RowsHeight(rowCount));
        }

        public virtual nint GetRow(CGPoint point)
        {
            for (nint row = 0; row < rowHeights.Count; row++) if (RectOfRow(row).Contains(point)) return row;
            return -1;
        }

        public virtual nint GetColumn(CGPoint point)
        {
            for (nint c = 0; c < columns.Count; c++) if (!columns[(int)c].Hidden && RectOfColumn(c).Contains(new CGPoint(point.X, 0))) return c;
            return -1;
        }

        public virtual void ScrollRowToVisible(nint row) { if (row >= 0 && row < rowCount) ScrollRectToVisible(RectOfRow(row)); }

        // ---- selection ----
        public virtual nint SelectedRow => selection.Count == 0 ? -1 : (nint)selection.Min;
        public virtual NSIndexSet SelectedRows => IndexSet(selection);
        public virtual nint SelectedColumn => -1;
        public virtual nint ClickedRow { get; private set; } = -1;
        public virtual nint ClickedColumn { get; private set; } = -1;
        public virtual bool IsRowSelected(nint row) => selection.Contains((long)row);

        internal static NSIndexSet IndexSet(IEnumerable<long> rows)
        {
            var set = new NSMutableIndexSet();
            foreach (var r in rows) set.Add((nuint)(ulong)r);
            return set;
        }

        void SetSelection(IEnumerable<long> rows, bool extend)
        {
            var wanted = new SortedSet<long>(rows.Where(r => r >= 0 && r < (long)rowCount));
            if (extend) wanted.UnionWith(selection);
            if (wanted.SetEquals(selection)) return;
            selection.Clear();
            selection.UnionWith(wanted);
            foreach (var kv in rowViews) kv.Value.Selected = selection.Contains((long)kv.Key);
            TellSelectionDidChange();
        }

        public virtual void SelectRow(nint row, bool byExtendingSelection) => SetSelection(new[] { (long)row }, byExtendingSelection);

        public virtual void DeselectRow(nint row) => SetSelection(selection.Where(r => r != (long)row).ToList(), false);
        public virtual void DeselectAll(NSObject sender) => SetSelection(new long[0], false);
        public virtual void SelectAll(NSObject sender) { if (AllowsMultipleSelection) SetSelection(Enumerable.Range(0, (int)rowCount).Select(i => (long)i), false); }

        /// <summary>What clicking a row does (the host's input): the delegate may refuse the
        /// selection; then the action (or, for a double click, the double action) is sent.</summary>
        public virtual void ClickRow(nint row, bool doubleClick)
        {
            if (!Enabled) return;
            ClickedRow = row;
            ClickedColumn = 0;
            if (row >= 0 && row < rowCount && AskSelectionShouldChange() && AskShouldSelectRow(row))
                SetSelection(new[] { (long)row }, false);
            else if (row < 0 && AllowsEmptySelection && AskSelectionShouldChange())
                SetSelection(new long[0], false);
            if (doubleClick)
            {
                DoubleClick?.Invoke(this, EventArgs.Empty);
                Dispatch(DoubleAction, Target, this);
            }
            else
                SendAction(Action, Target);
        }
    }

    [Register("NSTableColumn", true)]
    public class NSTableColumn : NSObject
    {
        public NSTableColumn() { }
        public NSTableColumn(string identifier) { Identifier = identifier; }
        public NSTableColumn(NSCoder coder) { }
        protected NSTableColumn(NSObjectFlag t) : base(t) { }
        protected internal NSTableColumn(IntPtr handle) : base(handle) { }

        public virtual string Identifier { get; set; }
        public virtual NSTableView TableView { get; set; }
        public virtual nfloat Width { get; set; } = 100;
        public virtual nfloat MinWidth { get; set; } = 10;
        public virtual nfloat MaxWidth { get; set; } = 100000;
        public virtual string Title { get => HeaderCell.StringValue; set => HeaderCell.StringValue = value; }
        public virtual NSTableHeaderCell HeaderCell { get; set; } = new NSTableHeaderCell();
        public virtual NSCell DataCell { get; set; } = new NSTextFieldCell();
        public virtual bool Editable { get; set; } = true;
        public virtual bool Hidden { get; set; }
        public virtual NSSortDescriptor SortDescriptorPrototype { get; set; }
        public virtual void SizeToFit() { }
    }

    [Register("NSTableCellView", true)]
    public class NSTableCellView : NSView
    {
        public NSTableCellView() { }
        public NSTableCellView(CGRect frameRect) : base(frameRect) { }
        public NSTableCellView(NSCoder coder) : base(coder) { }
        protected NSTableCellView(NSObjectFlag t) : base(t) { }
        protected internal NSTableCellView(IntPtr handle) : base(handle) { }

        public virtual NSObject ObjectValue { get; set; }
        public virtual NSTextField TextField { get; set; }
        public virtual NSImageView ImageView { get; set; }
        public virtual NSBackgroundStyle BackgroundStyle { get; set; }
    }

    [Register("NSTableRowView", true)]
    public class NSTableRowView : NSView
    {
        public NSTableRowView() { }
        public NSTableRowView(CGRect frameRect) : base(frameRect) { }
        public NSTableRowView(NSCoder coder) : base(coder) { }
        protected NSTableRowView(NSObjectFlag t) : base(t) { }
        protected internal NSTableRowView(IntPtr handle) : base(handle) { }

        bool selected;
        public virtual bool Selected { get => selected; set { selected = value; NeedsDisplay = true; } }
        public virtual bool Emphasized { get; set; } = true;
        public virtual bool Floating { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
        public virtual void DrawBackground(CGRect dirtyRect) { }
        public virtual void DrawSelection(CGRect dirtyRect) { }
    }

    [Register("NSTableHeaderView", true)]
    public class NSTableHeaderView : NSView
    {
        public NSTableHeaderView() { }
        public NSTableHeaderView(CGRect frameRect) : base(frameRect) { }
        public NSTableHeaderView(NSCoder coder) : base(coder) { }
        protected NSTableHeaderView(NSObjectFlag t) : base(t) { }
        protected internal NSTableHeaderView(IntPtr handle) : base(handle) { }

        public virtual NSTableView TableView { get; set; }
        public virtual nint GetColumn(CGPoint point) => TableView?.GetColumn(point) ?? -1;
    }

    [Register("NSTableHeaderCell", true)]
    public class NSTableHeaderCell : NSTextFieldCell
    {
        public NSTableHeaderCell() { }
        public NSTableHeaderCell(string aString) : base(aString) { }
        public NSTableHeaderCell(NSCoder coder) : base(coder) { }
        protected internal NSTableHeaderCell(IntPtr handle) : base(handle) { }
    }
}
