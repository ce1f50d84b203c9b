/*
 * Supplies the row and cell views for a table whose data source is a
 * TBTableViewDataSourceForBusinessItem, showing each item's device name along with a delete
 * button. The table calls CoreGetRowView to get a row container and GetViewForItem for each column
 * cell. Both read the same Items list by row index, and both return null when the data source is
 * missing or the row is past its end. Row views are recycled under each item's Identifier and cell
 * views under the column identifier, so every call re-applies all the state it shows. Button
 * clicks are routed to the inherited Activated handler.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    /// <summary>
    /// 设备列表专用。
    /// </summary>
    public class tbTableViewDelegateForBusinessItem : tbTableViewDelegate
    {
        /// <summary>
        /// Adds no setup of its own; the table view is handed straight to the base constructor.
        /// </summary>
        public tbTableViewDelegateForBusinessItem(NSTableView tableView)
            : base(tableView)
        {

        }
        /// <summary>
        /// Builds or recycles the row container for one item, using the item's Identifier as the
        /// reuse key. MakeView returns a view already queued under that key, or null. A newly built
        /// row is tagged with the same key at the end so that later calls can recycle it. Any
        /// exception is logged, and the method returns whatever row view was obtained before it,
        /// cast to TBTableRowView.
        /// </summary>
        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            NSView rowView = null;
            try
            {
                if (tableView.DataSource == null)
                {
                    return null;
                }
                var dataSource = tableView.DataSource as TBTableViewDataSourceForBusinessItem;
                // Row must be below both the data source count and the table's RowCount. For
                // example, with 5 items a request for row 5 returns null before Items is indexed.
                if (dataSource == null || row >= dataSource.Count || row >= tableView.RowCount)
                {
                    return null;
                }
                var viewIdentifier = dataSource.Items[(int)row].Identifier;

                TBTableRowView view = null;
                rowView = tableView.MakeView(viewIdentifier, tableView);
                if (rowView == null)
                {//没有，则创建一个新的
                    view = new TBTableRowView();
                    rowView = view;
                }
                else
                {
                    view = rowView as TBTableRowView;
                }
                // The flags below are applied after Reset, so they are the values the row keeps
                // whatever its earlier use was.
                view.Reset();

                view.DrawGroupBackground = false;

                //使用自定义颜色(只对绘制选中状态高亮有效)。
                view.IsCustomRow = true;
                view.CustomBackgroundColor = ThemeColor.White;
                (rowView as TBTableRowView).IsGroupRow = false;
                (rowView as TBTableRowView).Identifier = viewIdentifier;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
            }
            if (rowView == null)
            {
                return null;
            }
            else
            {
                // If MakeView gave back a view that is not a TBTableRowView, view is null and
                // Reset throws; the catch logs it, and this cast then returns null.
                return rowView as TBTableRowView;
            }
        }

        /// <summary>
        /// Fills one cell. Only the "name" column is configured; for any other column identifier
        /// the recycled cell view is returned as it came from MakeView. Subviews are matched by
        /// their own identifiers, and a subview with an identifier not handled below is hidden.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (tableColumn.Identifier == null)
            {
                return null;
            }
            NSTableCellView cellView = null;
            try
            {
                var dataSource = tableView.DataSource as TBTableViewDataSourceForBusinessItem;
                if (dataSource == null || row >= dataSource.Count)
                {
                    return null;
                }
                // The pool is drained when the using block ends, releasing Objective-C objects
                // that were autoreleased while the cell was filled.
                using (var pool = new NSAutoreleasePool())
                {
                    var item = dataSource.Items[(int)row];
                    cellView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;

                    if (cellView != null)
                    {
                        var deviceName = item.Device.Name;
                        var viewInTableIdentifier = tableColumn.Identifier;
                        switch (viewInTableIdentifier)
                        {
                            case "name":
                                {
                                    // Subviews with a null or empty identifier are skipped and
                                    // keep whatever Hidden state they already had.
                                    foreach (var subview in cellView.Subviews)
                                    {
                                        if (subview .Identifier.IsNotEmpty())
                                        {
                                            viewInTableIdentifier = subview.Identifier;
                                            switch (viewInTableIdentifier)
                                            {
                                                case "name":
                                                    {
                                                        var label = subview as tbILabel;
                                                        subview.Hidden = false;
                                                        label.NormalTextColor = ThemeColor.Black;
                                                        label.SelectedTextColor = ThemeColor.White;
                                                        label.StringValue = deviceName;
                                                        label.ToolTip = deviceName;
                                                    }
                                                    break;
                                                // Only the colors of the "size" label are set here;
                                                // its text and visibility stay as the recycled view
                                                // had them.
                                                case "size":
                                                    {
                                                        var label = subview as tbILabel;
                                                        label.NormalTextColor = ThemeColor.Black;
                                                        label.SelectedTextColor = ThemeColor.White;

                                                    }
                                                    break;
                                                case "action_delete":
                                                    {
                                                        subview.Hidden = false;
                                                        if (subview.IsEqualOrSubclassOf<NSButton>())
                                                        {
                                                            var btn = subview as NSButton;
                                                            var img = btn.Image;
                                                            if (img != null)
                                                            {
                                                                // Releases the image left on the recycled button
                                                                // from its previous row before a new one is loaded
                                                                // for this row.
                                                                img.Dispose();
                                                            }
                                                            btn.Image = NSImageExtension.LocalImage("icon_delete-h.png");                                                              
                                                            // Removing the handler before adding it leaves a
                                                            // single Activated subscription on a button that is
                                                            // filled again through recycling. Removing a handler
                                                            // that is not attached does nothing.
                                                            btn.Activated -= Activated;
                                                            btn.Activated += Activated;
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    subview.Hidden = true;
                                                    break;
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the cell view, possibly only partly filled, is still
                // returned.
                Log.Warning(ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
            }

            return cellView;
        }
    }
}
