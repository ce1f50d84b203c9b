/*
 * Supplies row heights, row views and cell contents for a table whose data source is the
 * share-code source; with any other source it returns a 49-point height and no views. Each
 * callback reads the ShareCodeItem at the row and styles it by kind: group headers are short,
 * tinted and drawn without a bottom line, while entries show name, remark and a share code split
 * into spaced groups. IsAddressBook switches heights and row backgrounds between two layouts, and
 * cells in the name column are filled by matching their subviews' identifiers. A non-zero
 * CustomRowHeight replaces every computed height.
 */
using System;
using System.Drawing;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class tbTableViewDelegateForShareCode : tbTableViewDelegate
    {
        /// <summary>
        /// When true, entry rows are 54 points high and row views may draw their own background.
        /// </summary>
        public bool IsAddressBook = false;

        /// <summary>
        /// Running sum of the heights GetRowHeight returns, restarted when row 0 is asked for. Only
        /// plain-list entries reach the sum; group rows, address-book rows, custom heights and
        /// out-of-range rows return earlier. It adds up correctly only when the table asks for
        /// heights starting from row 0.
        /// </summary>
        public nfloat RowTotalHeight = 0;
        public nfloat CustomRowHeight = 0;

        #region Constructors

        public tbTableViewDelegateForShareCode(NSTableView tableView) : base(tableView) { }


        public tbTableViewDelegateForShareCode(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange) : base(tableView, selectionDidChange)
        {
        }


        #endregion

        /// <summary>
        /// Plain-list entries get 49 points with a remark and 34 without; rows [entry with remark,
        /// entry without] add 49 + 34 = 83 to RowTotalHeight.
        /// </summary>
        public override nfloat GetRowHeight(NSTableView tableView, nint row)
        {
            if(CustomRowHeight != 0) return CustomRowHeight;

            nfloat result = 49;
            var ds = (tableView.DataSource as tbTableViewDataSourceForShareCode);
            // A row past either the data source's count or the table's row count gets the default
            // height instead of indexing the list.
            if (ds == null || row >= ds.Count || row >= tableView.RowCount) 
            {
                return 49;
            }
            var device = ds.Items[(int)row];
            if (device.IsGroup)
            {
                return 28;
            }
            else if (IsAddressBook)
            {
                return 54;
            }
            else
            {
                if (device.Remark.IsEmpty())
                {
                    result = 34;
                }
            }

            if (row == 0)
            {
                RowTotalHeight = 0;
            }
            RowTotalHeight += result;

            return result;
        }

        /// <summary>
        /// Asks MakeView for a row view under the item's share code, or under its name when the
        /// share code is null, creates a new TBTableRowView when none comes back, and stamps the
        /// view with that identifier so later MakeView calls can find it again.
        /// </summary>
        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            NSView view = null;
            try
            {
                if (tableView.DataSource == null) return null;
                var ds = (tableView.DataSource as tbTableViewDataSourceForShareCode);
                if (ds == null || row >= ds.Count || row >= tableView.RowCount) return null;
                var shareCode = ds.Items[(int)row];
                var rowIdentify = shareCode.ShareCode ?? shareCode.Name;
                TBTableRowView rowView = null;
                view = tableView.MakeView(rowIdentify, tableView);
                if (view == null)
                {
                    rowView = new TBTableRowView();
                    view = rowView;
                }
                else
                {
                    rowView = view as TBTableRowView;
                }
                rowView.Reset();
                rowView.IsGroupRow = shareCode.IsGroup;
                rowView.DrawGroupBackground = shareCode.IsGroup;
                rowView.DrawBottomLine = !shareCode.IsGroup;

                // An entry directly above a group header loses its bottom line, so no divider sits
                // on the header's top edge; the last row keeps its line because the index check
                // stops at the end of the list.
                if (row + 1 < ds.Items.Count && ds.Items[(int)row + 1].IsGroup) rowView.DrawBottomLine = false;

                rowView.IsCustomRow = true;
                rowView.CustomBackgroundColor = shareCode.IsGroup  ? ThemeColor.LightGray : ThemeColor.White;

                rowView.AllowsDrawBackground = this.IsAddressBook;
                ((TBTableRowView)view).Identifier = rowIdentify;
            }
            catch (Exception ex)
            {
                // The failure is logged and the method goes on to return whatever view had been
                // obtained, or null.
                Log.Warning(ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
            }
            if (view == null) return null;
            return view as TBTableRowView;
        }

        /// <summary>
        /// Adds a space after the third and the seventh character unless one is already there, and
        /// drops any other spaces after the seventh: "123456789" becomes "123 456789", then "123
        /// 456 789". Callers check IsNotEmpty before calling.
        /// </summary>
        private string formatShareCode(string shareCode)
        {
            if (shareCode.Length > 3 && shareCode[3] != ' ')
            {
                shareCode = shareCode.Substring(0, 3) + " "+ (shareCode.Length > 3 ? shareCode.Substring(3) : "");
            }

            if (shareCode.Length > 7 && shareCode[7] != ' ')
            {
                shareCode = shareCode.Substring(0, 7) + " " + shareCode.Substring(7).Replace(" ", "");
            }

            return shareCode;
        }
        /// <summary>
        /// Only a column whose identifier is "name" is filled; any other column gets the cell view
        /// as MakeView returns it. Inside it, each subview that has an identifier is shown or
        /// hidden and filled according to that identifier, and unknown identifiers are hidden.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (tableColumn == null || tableColumn.Identifier == null) return null;
            NSTableCellView cellView = null;


            try
            {
                var ds = (tableView.DataSource as tbTableViewDataSourceForShareCode);
                if (ds == null || row >= ds.Count) return null;
                // Native objects autoreleased while the cell is filled are released when this
                // block ends.
                using (new NSAutoreleasePool())
                {
                    var shareCodeItem = ds.Items[(int)row];
                
                    cellView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                    if (cellView != null)
                    {
                        var name = shareCodeItem.Name;
                        var sharecode = shareCodeItem.ShareCode;
                        var remark = shareCodeItem.Remark;


                        var mountainMayHazeColor = ImageHelper.NSColorFromRgb(109, 124, 143, 1f);

                        var columnId = tableColumn.Identifier;

                        if (columnId == "name")
                        {
                            foreach (var subView in cellView.Subviews)
                            {
                                // Subviews without an identifier are left as they are.
                                if (subView.Identifier.IsNotEmpty())
                                {
                                    columnId = subView.Identifier ?? "";
                                    switch (columnId)
                                    {
                                        // The group label is visible only on group rows and
                                        // addr_name and addr_sharecode only on entries, so an
                                        // address-book row shows either the header or the name and
                                        // code pair.
                                        case "addr_group":
                                            subView.Hidden = !shareCodeItem.IsGroup;
                                            ((tbILabel)subView).NormalTextColor = mountainMayHazeColor;
                                            ((tbILabel)subView).StringValue = shareCodeItem.Name;
                                            break;
                                        case "addr_name":
                                            subView.Hidden = shareCodeItem.IsGroup;
                                            ((tbILabel)subView).NormalTextColor = mountainMayHazeColor;
                                            ((tbILabel)subView).StringValue = shareCodeItem.Name;
                                            ((tbILabel)subView).TagObject = sharecode;
                                            break;
                                        case "addr_sharecode":
                                            subView.Hidden = shareCodeItem.IsGroup;
                                            ((tbILabel)subView).NormalTextColor = ThemeColor.GrayTextColor;
                                            ((tbILabel)subView).StringValue = sharecode.IsNotEmpty() ? formatShareCode(sharecode) : "";

                                            break;

                                        case "acct":
                                            subView.Hidden = false;
                                            ((tbILabel)subView).NormalTextColor = mountainMayHazeColor;
                                            ((tbILabel)subView).StringValue = shareCodeItem.Name;
                                            break;

                                        // Shows the remark when there is one, otherwise the
                                        // formatted share code; with no remark and code
                                        // "123456789" the label reads "123 456 789".
                                        case "name":
                                            subView.Hidden = false;
                                            tbILabel nameText = ((tbILabel)subView);
                                            nameText.NormalTextColor = mountainMayHazeColor;
                                            nameText.StringValue = remark.IsNotEmpty() ? remark : (sharecode.IsNotEmpty() ? formatShareCode(sharecode) : "");
                                            ((tbILabel)subView).TagObject = sharecode;
                                            // A reused cell whose label already has a formatter
                                            // keeps it, so the formatter is attached once per
                                            // label.
                                            if (nameText.Formatter != null) break;

                                            var tbFormatter = new CustomTextFieldFormatter(30);

                                            nameText.Formatter = tbFormatter;
                                       
                                        break;

                                        // Hidden when the remark is empty, because the name label
                                        // then shows the share code already.
                                        case "sharecode":
                                        subView.Hidden = remark.IsEmpty();
                                        ((tbILabel)subView).NormalTextColor = ThemeColor.GrayTextColor;
                                        ((tbILabel)subView).StringValue = sharecode.IsNotEmpty() ? formatShareCode(sharecode) : "";
                                        break;

                                        // Sets up this button with the edit image set and the
                                        // remark tooltip.
                                        case "action_delete":

                                            subView.Hidden = false;

                                            // Subviews of other types are only made visible.
                                            if (subView.IsEqualOrSubclassOf<NSButton>())
                                            {
                                                var btnEdit = subView.ToObject<tbSpecialButton>();
                                                if (btnEdit == null) break;
                                                btnEdit.Image?.Dispose();

                                                btnEdit.CanMouseDownBackground = false;

                                                btnEdit.MouseExitImage = NSImageExtension.LocalImage("ic_edit_history.png");
                                                btnEdit.MouseHoverImage = NSImageExtension.LocalImage("ic_edit_history_hover.png");
                                                btnEdit.MouseDownImage = NSImageExtension.LocalImage("ic_edit_history_pre.png");

                                                // Removing the handler before adding it leaves a
                                                // reused cell's button with exactly one
                                                // subscription.
                                                btnEdit.Activated -= Activated;
                                                btnEdit.Activated += Activated;


                                                btnEdit.ToolTip = "Common_remark_title".LocalBString(true);
                                                break;
                                            }

                                            break;
                                            
                                        // Any identifier not listed above is hidden.
                                        default:
                                            subView.Hidden = true;
                                            break;
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The error is logged and the cell view, possibly only partly filled, is still
                // returned.
                Log.Warning(ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
            }
            return cellView;
        }



    }
}
