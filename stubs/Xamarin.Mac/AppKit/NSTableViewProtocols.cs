// Stand-in for macOS (AppKit's table and outline view protocols): the model classes
// NSTableViewDelegate, NSTableViewDataSource, NSOutlineViewDelegate, NSOutlineViewDataSource with
// their I-interfaces and the extension methods that call a protocol method on any object. Each
// method carries its Objective-C selector; the views call the program's overrides by it.
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSTableViewDelegate : INativeObject, IDisposable { }
    public interface INSTableViewDataSource : INativeObject, IDisposable { }
    public interface INSOutlineViewDelegate : INativeObject, IDisposable { }
    public interface INSOutlineViewDataSource : INativeObject, IDisposable { }

    [Register("NSTableViewDelegate", false)]
    public class NSTableViewDelegate : NSObject, INSTableViewDelegate
    {
        public NSTableViewDelegate() { }
        protected NSTableViewDelegate(NSObjectFlag t) : base(t) { }
        protected internal NSTableViewDelegate(IntPtr handle) : base(handle) { }

        [Export("tableView:viewForTableColumn:row:")] public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
        [Export("tableView:rowViewForRow:")] public virtual NSTableRowView CoreGetRowView(NSTableView tableView, nint row) => null;
        [Export("tableView:didAddRowView:forRow:")] public virtual void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
        [Export("tableView:willDisplayCell:forTableColumn:row:")] public virtual void WillDisplayCell(NSTableView tableView, NSObject cell, NSTableColumn tableColumn, nint row) { }
        [Export("tableView:shouldEditTableColumn:row:")] public virtual bool ShouldEditTableColumn(NSTableView tableView, NSTableColumn tableColumn, nint row) => false;
        [Export("selectionShouldChangeInTableView:")] public virtual bool SelectionShouldChange(NSTableView tableView) => true;
        [Export("tableView:shouldSelectRow:")] public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;
        [Export("tableView:didClickTableColumn:")] public virtual void DidClickTableColumn(NSTableView tableView, NSTableColumn tableColumn) { }
        [Export("tableView:heightOfRow:")] public virtual nfloat GetRowHeight(NSTableView tableView, nint row) => tableView?.RowHeight ?? 17;
        [Export("tableView:isGroupRow:")] public virtual bool IsGroupRow(NSTableView tableView, nint row) => false;
        [Export("tableViewSelectionDidChange:")] public virtual void SelectionDidChange(NSNotification notification) { }
        [Export("tableViewSelectionIsChanging:")] public virtual void SelectionIsChanging(NSNotification notification) { }
        [Export("tableViewColumnDidResize:")] public virtual void ColumnDidResize(NSNotification notification) { }
    }

    [Register("NSTableViewDataSource", false)]
    public class NSTableViewDataSource : NSObject, INSTableViewDataSource
    {
        public NSTableViewDataSource() { }
        protected NSTableViewDataSource(NSObjectFlag t) : base(t) { }
        protected internal NSTableViewDataSource(IntPtr handle) : base(handle) { }

        [Export("numberOfRowsInTableView:")] public virtual nint GetRowCount(NSTableView tableView) => 0;
        [Export("tableView:objectValueForTableColumn:row:")] public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
        [Export("tableView:setObjectValue:forTableColumn:row:")] public virtual void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row) { }
        [Export("tableView:sortDescriptorsDidChange:")] public virtual void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors) { }
        [Export("tableView:validateDrop:proposedRow:proposedDropOperation:")] public virtual NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) => NSDragOperation.None;
        [Export("tableView:acceptDrop:row:dropOperation:")] public virtual bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) => false;
        [Export("tableView:namesOfPromisedFilesDroppedAtDestination:forDraggedRowsWithIndexes:")] public virtual string[] FilesDropped(NSTableView tableView, NSUrl dropDestination, NSIndexSet indexSet) => new string[0];
    }

    [Register("NSOutlineViewDelegate", false)]
    public class NSOutlineViewDelegate : NSObject, INSOutlineViewDelegate
    {
        public NSOutlineViewDelegate() { }
        protected NSOutlineViewDelegate(NSObjectFlag t) : base(t) { }
        protected internal NSOutlineViewDelegate(IntPtr handle) : base(handle) { }

        [Export("outlineView:viewForTableColumn:item:")] public virtual NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
        [Export("outlineView:rowViewForItem:")] public virtual NSTableRowView RowViewForItem(NSOutlineView outlineView, NSObject item) => null;
        [Export("outlineView:didAddRowView:forRow:")] public virtual void DidAddRowView(NSOutlineView outlineView, NSTableRowView rowView, nint row) { }
        [Export("outlineView:willDisplayCell:forTableColumn:item:")] public virtual void WillDisplayCell(NSOutlineView outlineView, NSObject cell, NSTableColumn tableColumn, NSObject item) { }
        [Export("outlineView:heightOfRowByItem:")] public virtual nfloat GetRowHeight(NSOutlineView outlineView, NSObject item) => outlineView?.RowHeight ?? 17;
        [Export("outlineView:isGroupItem:")] public virtual bool IsGroupItem(NSOutlineView outlineView, NSObject item) => false;
        [Export("outlineView:shouldShowOutlineCellForItem:")] public virtual bool ShouldShowOutlineCell(NSOutlineView outlineView, NSObject item) => true;
        [Export("outlineView:shouldSelectItem:")] public virtual bool ShouldSelectItem(NSOutlineView outlineView, NSObject item) => true;
        [Export("selectionShouldChangeInOutlineView:")] public virtual bool SelectionShouldChange(NSOutlineView outlineView) => true;
        [Export("outlineView:shouldEditTableColumn:item:")] public virtual bool ShouldEditTableColumn(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => false;
        [Export("outlineView:didClickTableColumn:")] public virtual void DidClickTableColumn(NSOutlineView outlineView, NSTableColumn tableColumn) { }
        [Export("outlineView:mouseDownInHeaderOfTableColumn:")] public virtual void MouseDown(NSOutlineView outlineView, NSTableColumn tableColumn) { }
        [Export("outlineViewSelectionDidChange:")] public virtual void SelectionDidChange(NSNotification notification) { }
        [Export("outlineViewSelectionIsChanging:")] public virtual void SelectionIsChanging(NSNotification notification) { }
        [Export("outlineViewItemWillExpand:")] public virtual void ItemWillExpand(NSNotification notification) { }
        [Export("outlineViewItemDidExpand:")] public virtual void ItemDidExpand(NSNotification notification) { }
        [Export("outlineViewItemDidCollapse:")] public virtual void ItemDidCollapse(NSNotification notification) { }
        [Export("outlineViewColumnDidResize:")] public virtual void ColumnDidResize(NSNotification notification) { }
    }

    [Register("NSOutlineViewDataSource", false)]
    public class NSOutlineViewDataSource : NSObject, INSOutlineViewDataSource
    {
        public NSOutlineViewDataSource() { }
        protected NSOutlineViewDataSource(NSObjectFlag t) : base(t) { }
        protected internal NSOutlineViewDataSource(IntPtr handle) : base(handle) { }

        [Export("outlineView:numberOfChildrenOfItem:")] public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;
        [Export("outlineView:child:ofItem:")] public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;
        [Export("outlineView:isItemExpandable:")] public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;
        [Export("outlineView:objectValueForTableColumn:byItem:")] public virtual NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
        [Export("outlineView:setObjectValue:forTableColumn:byItem:")] public virtual void SetObjectValue(NSOutlineView outlineView, NSObject theObject, NSTableColumn tableColumn, NSObject item) { }
        [Export("outlineView:sortDescriptorsDidChange:")] public virtual void SortDescriptorsChanged(NSOutlineView outlineView, NSSortDescriptor[] oldDescriptors) { }
        [Export("outlineView:writeItems:toPasteboard:")] public virtual bool OutlineViewwriteItemstoPasteboard(NSOutlineView outlineView, NSArray items, NSPasteboard pboard) => false;
        [Export("outlineView:validateDrop:proposedItem:proposedChildIndex:")] public virtual NSDragOperation ValidateDrop(NSOutlineView outlineView, NSDraggingInfo info, NSObject item, nint index) => NSDragOperation.None;
        [Export("outlineView:acceptDrop:item:childIndex:")] public virtual bool AcceptDrop(NSOutlineView outlineView, NSDraggingInfo info, NSObject item, nint index) => false;
        [Export("outlineView:namesOfPromisedFilesDroppedAtDestination:forDraggedItems:")] public virtual string[] FilesDropped(NSOutlineView outlineView, NSUrl dropDestination, NSArray items) => new string[0];
    }

    public static class NSTableViewDelegate_Extensions
    {
        public static void DidClickTableColumn(this INSTableViewDelegate This, NSTableView tableView, NSTableColumn tableColumn)
            => DelegateCall.Send(This, "tableView:didClickTableColumn:", tableView, tableColumn);
    }

    public static class NSOutlineViewDelegate_Extensions
    {
        public static void DidClickTableColumn(this INSOutlineViewDelegate This, NSOutlineView outlineView, NSTableColumn tableColumn)
            => DelegateCall.Send(This, "outlineView:didClickTableColumn:", outlineView, tableColumn);
    }
}
