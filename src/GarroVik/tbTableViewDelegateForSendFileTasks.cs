/*
 * Supplies row and cell views for a file-transfer task table backed by
 * tbTableViewDataSourceForTaskInfo. Each row shows a task's file name, size, type icon, progress
 * bar, status text and retry button. CoreGetRowView builds or recycles the row under the item's
 * FileName and applies the bottom-line choice given to the constructor. GetViewForItem fills the
 * cell for the "name" or "status" column from the same Items list by row. Both return null when
 * the data source is of another type or the row is out of range, and both log exceptions instead
 * of throwing. The progress bar, status text and retry button all follow the item's Status.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    public class tbTableViewDelegateForSendFileTasks : tbTableViewDelegate
    {     
        /// <summary>
        /// Holds whether rows draw a bottom line; it is set once by the constructor and applied to
        /// every row view built in CoreGetRowView.
        /// </summary>
        bool _hasRowBottomLine = true;
        /// <summary>
        /// hasRowBottomLine defaults to true, so callers that omit it get rows with a bottom line.
        /// </summary>
        public tbTableViewDelegateForSendFileTasks(NSTableView tableView, bool hasRowBottomLine = true )
            :base(tableView)
        {
            _hasRowBottomLine = hasRowBottomLine;
        }
        /// <summary>
        /// The reuse key is the item's FileName, and new rows are tagged with it at the end so
        /// later MakeView calls can return them. Returns null when row is not below both the item
        /// count and the table's RowCount, for example 4 items and row 4.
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
                var dataSource = tableView.DataSource as tbTableViewDataSourceForTaskInfo;
                if (dataSource == null || row >= dataSource.Count || row >= tableView.RowCount)
                {
                    return null;
                }
                var viewIdentifier = dataSource.Items[(int)row].FileName;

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
                view.Reset();

                view.DrawGroupBackground = false;
                // Applied after Reset, so the recycled row ends up with the value chosen in the
                // constructor.
                view.DrawBottomLine = _hasRowBottomLine;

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
                return rowView as TBTableRowView;
            }
        }

        /// <summary>
        /// The "status" and "name" columns share one handler: every identified subview in either
        /// column's cell runs through the same switch and is filled from the same item. Any other
        /// column's cell is returned unchanged, and subviews whose identifiers are not handled are
        /// hidden.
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
                var dataSource = tableView.DataSource as tbTableViewDataSourceForTaskInfo;
                if (dataSource == null || row >= dataSource.Count)
                {
                    return null;
                }
                // Objective-C objects autoreleased while the cell is filled are released when this
                // block ends.
                using (var pool = new NSAutoreleasePool())
                {
                    var item = dataSource.Items[(int)row];
                    cellView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;

                    if (cellView != null)
                    {
                        // Only the last path segment is shown; for example,
                        // "/data/docs/report.pdf" becomes "report.pdf".
                        var deviceName =  System.IO.Path.GetFileName( item.FilePath);
                        var viewInTableIdentifier = tableColumn.Identifier;
                        switch (viewInTableIdentifier)
                        {
                            case "status":
                            case "name":
                                {
                                    foreach (var subview in cellView.Subviews)
                                    {
                                        if (subview .Identifier.IsNotEmpty())
                                        {
                                            viewInTableIdentifier = subview.Identifier;
                                            switch (viewInTableIdentifier)
                                            {
                                                case "name":
                                                    {
                                                        subview.Hidden = false;
                                                        var label = subview as tbILabel;
                                                        label.NormalTextColor = ThemeColor.Black;
                                                        label.SelectedTextColor = ThemeColor.White;
                                                        label.StringValue = deviceName;
                                                    }
                                                    break;
                                                case "size":
                                                    {
                                                        // Hidden is not changed here, so the size label
                                                        // keeps the visibility the recycled cell already
                                                        // had.
                                                        var label = subview as tbILabel;
                                                        label.NormalTextColor = ThemeColor.GrayTextColor;
                                                        label.SelectedTextColor = ThemeColor.White;
                                                        label.StringValue = FileHelper.FormatFileSize(item.FileSize, true);
                                                    }
                                                    break;
                                                case "icon":
                                                    {
                                                        subview.Hidden = false;
                                                        subview.ToolTip = string.Empty;
                                                        var image = subview.ToObject<NSImageView>();
                                                        // The image left by the recycled view's previous row
                                                        // is disposed before the icon for this item's
                                                        // FileName is set.
                                                        var oldImg = image.Image;
                                                        if (oldImg != null)
                                                        {
                                                            oldImg.Dispose();
                                                        }
                                                        image.Image = ObjectExtension.GetExtensionImage(item.FileName);
                                                    }
                                                    break;
                                                case "progress":
                                                    {
                                                        subview.Hidden = false;
                                                        var progressBar = subview.ToObject<tbProgressbarImageView>();
                                                        // A completed task always shows 100 whatever
                                                        // ProgressValue holds; for example, Completed with
                                                        // ProgressValue 97 shows a full bar. Other statuses
                                                        // use ProgressValue as it is.
                                                        var progressValue = item.Status == TaskStatusEnum.Completed ? 100 : item.ProgressValue;
                                                        progressBar.ProgressValue = progressValue;
                                                        progressBar.BackGroundColor = ThemeColor.ProgressBarBackgroundColor;
                                                        // Failed tasks get the red bar color, and every
                                                        // other status gets the blue one.
                                                        if (item.Status == TaskStatusEnum.Failed)
                                                        {
                                                            progressBar.ProgressColor = ThemeColor.ProgressBarRedColor;
                                                        }
                                                        else
                                                        {
                                                            progressBar.ProgressColor = ThemeColor.ProgressBarBlueColor;
                                                        }
                                                    }
                                                    break;
                                                case "status":
                                                    {
                              #pragma warning disable
                                                        var label = subview.ToObject<tbILabel>();
                                                        var textColor = ThemeColor.GrayTextColor;
                                                        // The localized text holds status words separated by
                                                        // '|': index 0 for Wait, 1 for Failed and 2 for
                                                        // Completed. The length checks give empty text when
                                                        // fewer parts exist; for example, a two-part string
                                                        // leaves Completed blank.
                                                        var sendStatusStrings = ObjectExtension.LocalBString("SendFiles_UploadStatus_Text").Split('|');
                                                        // A status not listed below leaves the label text as
                                                        // it was, though the color is still reset to gray
                                                        // afterwards.
                                                        switch (item.Status)
                                                        {
                                                            case TaskStatusEnum.Wait:
                                                                label.StringValue = sendStatusStrings.Length > 0 ? sendStatusStrings[0] : "";
                                                                break;
                                                            case TaskStatusEnum.Start:
                                                                // Start shows the numeric progress with a percent
                                                                // sign; for example, ProgressValue 42 gives "42%".
                                                                label.StringValue = string.Format("{0}%",item.ProgressValue);
                                                                break;
                                                            case TaskStatusEnum.Failed:
                                                                label.StringValue = sendStatusStrings.Length > 1 ? sendStatusStrings[1] : "";
                                                                // Only Failed changes the color; every other status
                                                                // keeps the gray set above.
                                                                textColor = ThemeColor.ProgressBarRedColor;
                                                                break;
                                                            case TaskStatusEnum.Completed:
                                                                label.StringValue = sendStatusStrings.Length > 2 ? sendStatusStrings[2] : "";
                                                                break;
                                                        }
                                                        label.NormalTextColor = textColor;
                           #pragma warning restore
                                                    }
                                                    break;
                                                case "action_refresh":
                                                    {
                                                        // The retry button is visible only for failed tasks;
                                                        // all other statuses hide it.
                                                        subview.Hidden = item.Status != TaskStatusEnum.Failed;
                                                        if (subview.IsEqualOrSubclassOf<NSButton>())
                                                        {
                                                            var btn = subview as NSButton;
                                                            var img = btn.Image;
                                                            if (img != null)
                                                            {
                                                                img.Dispose();
                                                            }
                                                            btn.Image = ResourcesHelper.GetImage("biz_ic_retry.png");
                                                            // Removing before adding leaves one Activated
                                                            // subscription even when the same button is filled
                                                            // many times through recycling.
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
                // Exceptions are logged, and the possibly partly filled cell is still returned.
                Log.Warning(ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
            }
            return cellView;
        }       
    }
}
