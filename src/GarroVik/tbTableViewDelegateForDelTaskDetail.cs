/*
 * Supplies row and cell views and column sorting for a table backed by
 * TBTableViewDataSourceForDelTaskDetail. Its items carry a device name, a group name, a numeric
 * del_status and a description. CoreGetRowView and GetViewForItem both index the data source's
 * Items by row, and both return null when the source is of another type or the row is out of
 * range. Rows are recycled under each item's device_id and cells under the column identifier.
 * Clicking a column header sorts Items in place by the matching property and reloads the table,
 * which calls both view methods again in the new order.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    /// <summary>
    /// 用于任务详情的TableView代理
    /// </summary>
    public class tbTableViewDelegateForDelTaskDetail : tbTableViewDelegate
    {

        /// <summary>
        /// Turns on the inherited AllowsColumnSort setting; this table pairs it with the
        /// DidClickTableColumn override below.
        /// </summary>
        public tbTableViewDelegateForDelTaskDetail(NSTableView tableView)
			: base(tableView)
        {
            AllowsColumnSort = true;
        }
        /// <summary>
        /// Builds or recycles the row for one item, using its device_id as the MakeView reuse key
        /// and tagging new rows with it so they can be found again. Returns null when the data
        /// source is absent or of another type, or when row is not below both the item count and
        /// the table's RowCount (for example, 3 items and row 3). Exceptions are logged rather than
        /// thrown.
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
                var dataSource = tableView.DataSource as TBTableViewDataSourceForDelTaskDetail;
                if (dataSource == null || row >= dataSource.Count || row >= tableView.RowCount)
                {
                    return null;
                }
                var viewIdentifier = dataSource.Items[(int)row].device_id;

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
                // The flags are set after Reset, so they are the final values on the row.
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
                // A view from MakeView that is not a TBTableRowView makes Reset throw through the
                // null view; after the catch logs it, this cast returns null.
                return rowView as TBTableRowView;
            }
        }

        /// <summary>
        /// Fills one cell for the "name", "group" or "status" column; for any other column
        /// identifier the recycled cell is returned unchanged. The item is read by row inside an
        /// autorelease pool. Exceptions are logged, and the possibly partly filled cell is still
        /// returned.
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
                var dataSource = tableView.DataSource as TBTableViewDataSourceForDelTaskDetail;
                if (dataSource == null || row >= dataSource.Count)
                {
                    return null;
                }
                // Objects autoreleased while the cell is filled are released when this block ends.
                using (var pool = new NSAutoreleasePool())
                {
                    var item = dataSource.Items[(int)row];
                    cellView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;

                    if (cellView != null)
                    {
                        var deviceName = item.device_name;
                        var viewInTableIdentifier = tableColumn.Identifier;
                        switch (viewInTableIdentifier)
                        {
                            case "name":
                                {
                                    // Subviews without an identifier are skipped; those whose
                                    // identifier is neither "name" nor "icon" are hidden.
                                    foreach (var subview in cellView.Subviews)
                                    {
                                        if (subview.Identifier.IsNotEmpty())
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
                                                case "icon":
                                                    {
                                                        subview.Hidden = false;
                                                        subview.ToolTip = string.Empty;
                                                        // The fail image is the starting value and also the
                                                        // result for -1 and any status not matched below.
                                                        // For example, del_status 0 picks
                                                        // biz_ic_distribute_18x18, 1 picks
                                                        // biz_ic_succ_18x18, and 2 falls back to
                                                        // biz_ic_fail_18x18.
                                                        var img = "biz_ic_fail_18x18";
                                                        switch (item.del_status)
                                                        {
                                                            case 0:
                                                                img = "biz_ic_distribute_18x18";
                                                                break;
                                                            case 1:
                                                                img = "biz_ic_succ_18x18";
                                                                break;
                                                            case -1:
                                                            default:
                                                                img = "biz_ic_fail_18x18";
                                                                break;
                                                        }
                                                        // The old image left by the recycled cell's previous
                                                        // row is disposed before the new one is set.
                                                        var image = subview.ToObject<NSImageView>();
                                                        if (image.Image != null)
                                                        {
                                                            image.Image.Dispose();
                                                        }
                                                        if (img.IsNotEmpty())
                                                        {
                                                            image.Image = NSImageExtension.LocalImage(img);
                                                        }
                                                        else
                                                        {
                                                            image.Image = null;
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
                            case "group":
                                {
                                    // Unlike the "name" loop, every subview goes through this
                                    // switch, including those without an identifier. A null
                                    // identifier falls to default and is hidden.
                                    foreach (var subview in cellView.Subviews)
                                    {
                                        viewInTableIdentifier = subview.Identifier;
                                        switch (viewInTableIdentifier)
                                        {
                                            case "groupname":
                                                {
                                                    var label = subview as tbILabel;
                                                    subview.Hidden = false;
                                                    label.NormalTextColor = ThemeColor.BlackTextColor;
                                                    label.SelectedTextColor = ThemeColor.White;
                                                    label.StringValue = item.group_name;
                                                    label.ToolTip = label.StringValue;
                                                }
                                                break;                                           
                                            default:
                                                subview.Hidden = true;
                                                break;
                                        }
                                    }
                                }
                                break;
                            case "status":
                                {
                                    // A non-negative del_status shows the description in
                                    // BlackTextColor and a negative one in red. For example, -1
                                    // gives red text, while 0 or 1 gives black.
                                    var status = item.del_status;
                                    // The status label is looked up by its identifier; when the
                                    // lookup yields no label, the cell is returned without this
                                    // update.
                                    var label = NSViewExtension.GetSubViewForIdentifier(cellView, "status").ToObject<tbILabel>();
                                    if (label != null)
                                    {
                                        if (status >= 0)
                                        {
                                            label.NormalTextColor = ThemeColor.BlackTextColor;
                                        }
                                        else
                                        {
                                            label.NormalTextColor = ThemeColor.Red;
                                        }
                                        label.StringValue = item.description;
                                        // Gives the label an empty tooltip, replacing any the
                                        // recycled cell carried.
                                        label.SetToolTip("");
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
            }
            return cellView;
        }

        /// <summary>
        /// Maps the clicked column to a property name of DeleteFileTaskDetailInfo and gets the sort
        /// mode from the inherited GetSortMode for that column and property. It then sorts the data
        /// source's Items in place with a MultiComparer and reloads the table. Returns early when
        /// the column has no identifier or the table has no data source.
        /// </summary>
        public override void DidClickTableColumn(NSTableView tableView, NSTableColumn tableColumn)
        {
            if (tableColumn.Identifier == null || tableView.DataSource == null)
            {
                return;
            }
            // Any column other than the three below leaves sortBy empty, and that empty value is
            // still passed on to GetSortMode and MultiComparer.
            var sortBy = "";
            switch (tableColumn.Identifier)
            {
                case "name":
                    sortBy = "device_name";
                    break;
                case "group":
                    sortBy = "group_name";
                    break;
                case "status":
                    sortBy = "description";
                    break;
            }

            var SortMode = GetSortMode(tableColumn, sortBy);

            (tableView.DataSource as TBTableViewDataSourceForDelTaskDetail).Items.Sort(new MultiComparer<DeleteFileTaskDetailInfo>(sortBy, SortMode));
            // ReloadData makes the table call CoreGetRowView and GetViewForItem again, so the
            // sorted order becomes visible.
            tableView.ReloadData();
        }
    }
}
