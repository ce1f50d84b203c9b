/*
 * Drives a table of file and folder nodes read from a TBTableViewDataSourceForAirFile.
 * CoreGetRowView gives each row a white, non-group container keyed by the node's FullName.
 * GetViewForItem fills the name, size, modifytime and action columns of the recycled cell by
 * subview Identifier, disposing old images before setting new ones. The check button writes its
 * state back to the node's IsChecked and then raises the shared Activated handler, which the
 * delete button raises directly. Clicking a mapped header sorts the list in place by the matching
 * AirFileNode property and reloads the table.
 */
using System;
using AppKit;
using Foundation;
using SeldeVia;

namespace GarroVik
{
    public class tbTableViewDelegateForSendFiles : tbTableViewDelegate
    {
        public tbTableViewDelegateForSendFiles(NSTableView tableView) : base(tableView)
        {
            // Sets the base AllowsColumnSort flag; the sorting itself is done in
            // DidClickTableColumn.
            AllowsColumnSort = true;
        }

        /// <summary>
        /// Returns null, so AppKit uses its default row view, when there is no data source, when
        /// the source is not a TBTableViewDataSourceForAirFile, or when row is past the list or the
        /// table's row count.
        /// </summary>
        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            NSView view = null;
            try
            {
                if (tableView.DataSource == null)
                {
                    return null;
                }

                var dataSource = tableView.DataSource as TBTableViewDataSourceForAirFile;
                if (dataSource == null || row >= dataSource.Count || row >= tableView.RowCount)
                {
                    return null;
                }

                var node = dataSource.Items[(int)row];
                // FullName is the reuse identifier, so a queued row view is handed back only for
                // the same path.
                string identifier = node.FullName;
                TBTableRowView rowView = null;

                view = tableView.MakeView(identifier, tableView);
                if (view == null)
                {
                    rowView = new TBTableRowView();
                    view = rowView;
                }
                else
                {
                    // A view of another type leaves rowView null; Reset then throws, the catch
                    // below logs it, and the as-cast at the end returns null.
                    rowView = view as TBTableRowView;
                }

                rowView.Reset();
                rowView.DrawGroupBackground = false;

                // Every row is a custom white row and never a group row, whatever the recycled
                // view showed before.
                rowView.IsCustomRow = true;
                rowView.CustomBackgroundColor = ThemeColor.White;

                ((TBTableRowView)view).IsGroupRow = false;
                ((TBTableRowView)view).Identifier = identifier;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
            }

            if (view == null)
            {
                return null;
            }
                
            return view as TBTableRowView;
        }

        /// <summary>
        /// Builds one cell; a column without an identifier has no template, so null is returned
        /// before anything is looked up. Exceptions are logged and the partly set cell is returned.
        /// Null comes back for a wrong source type, a row past the list, or a missing template.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (tableColumn.Identifier == null)
            {
                return null;
            }

            NSTableCellView rowView = null;
            try
            {
                var dataSource = tableView.DataSource as TBTableViewDataSourceForAirFile;
                if (dataSource == null || row >= dataSource.Count)
                {
                    return null;
                }

                // Drains the autoreleased native objects made while this cell is filled, at the
                // end of the block.
                using (new NSAutoreleasePool())
                {
                    var node = dataSource.Items[(int)row];

                    rowView = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, tableView);
                    if (rowView != null)
                    {
                        string name = node.Name;

                        switch (tableColumn.Identifier)
                        {
                            case "name":
                                // In this column, subviews without an Identifier are skipped and
                                // keep their template state.
                                foreach (var subview in rowView.Subviews)
                                {
                                    if (subview.Identifier.IsNotEmpty())
                                    {
                                        switch (subview.Identifier)
                                        {
                                            case "name":
                                                {
                                                    var label = (tbILabel)subview;
                                                    label.Hidden = false;
                                                    label.NormalTextColor = ThemeColor.Black;
                                                    label.SelectedTextColor = ThemeColor.White;
                                                    label.StringValue = name;
                                                    // The tooltip repeats the name, so a truncated label
                                                    // can still be read in full.
                                                    label.ToolTip = name;
                                                }
                                                break;
                                            case "icon":
                                                {
                                                    subview.Hidden = false;
                                                    subview.ToolTip = string.Empty;

                                                    var imageview = subview.ToObject<NSImageView>();
                                                    var image = imageview.Image;
                                                    if (image != null)
                                                    {
                                                        image.Dispose();
                                                    }
                                                    // The icon is picked from the node's name by
                                                    // GetExtensionImage, after the old one is disposed.
                                                    imageview.Image = ObjectExtension.GetExtensionImage(node.Name);
                                                }
                                                break;
                                            case "displayicon":
                                                {
                                                    subview.Hidden = false;
                                                    subview.ToolTip = string.Empty;

                                                    var viewImg = subview.ToObject<NSImageView>();
                                                    var image = viewImg.Image;
                                                    if (image != null)
                                                    {
                                                        image.Dispose();
                                                    }
                                                    // displayicon shows the node's own DisplayIcon, next
                                                    // to the name-based icon.
                                                    viewImg.Image = node.DisplayIcon;
                                                }
                                                break;

                                            case "sel":
                                                {
                                                    // Both button images are disposed before new ones
                                                    // are set, because the cell may be recycled from
                                                    // another node.
                                                    var buttonCheck = subview.ToObject<NSButton>();
                                                    var img = buttonCheck.Image;
                                                    if (img != null)
                                                    {
                                                        img.Dispose();
                                                    }
                                                    var altimg = buttonCheck.AlternateImage;
                                                    if (altimg != null)
                                                    {
                                                        altimg.Dispose();
                                                    }

                                                    // Nodes with Indent 1 get a disabled, unchecked box;
                                                    // all others get an enabled box whose state mirrors
                                                    // IsChecked, so a node with IsChecked true shows as
                                                    // On.
                                                    if (node.Indent == 1)
                                                    {
                                                        buttonCheck.Image = NSImageExtension.LocalImage("biz_ic_nocheck.png");
                                                        buttonCheck.State = NSCellStateValue.Off;
                                                        buttonCheck.Enabled = false;
                                                    }
                                                    else
                                                    {
                                                        buttonCheck.Image = NSImageExtension.LocalImage("biz_ic_default.png");
                                                        buttonCheck.AlternateImage = NSImageExtension.LocalImage("biz_ic_selected.png");
                                                        buttonCheck.State = node.IsChecked ? NSCellStateValue.On : NSCellStateValue.Off;
                                                        buttonCheck.Enabled = true;
                                                    }

                                                    // Remove-then-add keeps a recycled button from
                                                    // toggling IsChecked and raising Activated twice per
                                                    // click.
                                                    buttonCheck.Activated -= selButton_Activated;
                                                    buttonCheck.Activated += selButton_Activated;
                                                }
                                                break;
                                            default:
                                                subview.Hidden = true;
                                                break;
                                        }
                                    }
                                }
                                break;
                            case "size":
                                foreach (var subview in rowView.Subviews)
                                {
                                    // Unlike the name column, every subview goes through the
                                    // switch; one without an Identifier falls to default and is
                                    // hidden.
                                    switch (subview.Identifier)
                                    {
                                        case "size":
                                            {
                                                subview.Hidden = false;
                                                var label = (tbILabel)subview;
                                                label.NormalTextColor = ThemeColor.GrayTextColor;
                                                label.SelectedTextColor = ThemeColor.White;
                                                // size always shows the formatted size; filesize
                                                // below leaves folders blank.
                                                label.StringValue = FileHelper.FormatFileSize(node.Size);
                                            }
                                            break;
                                        case "filesize":
                                            {
                                                subview.Hidden = false;
                                                var label = (tbILabel)subview;
                                                label.NormalTextColor = ThemeColor.GrayTextColor;
                                                label.SelectedTextColor = ThemeColor.White;
                                                // Only files show a size; for any node with IsFile
                                                // false the label is emptied, so a recycled value
                                                // does not linger.
                                                if (node.IsFile)
                                                {
                                                    label.StringValue = FileHelper.FormatFileSize(node.Size);
                                                }
                                                else
                                                {
                                                    label.StringValue = "";
                                                }
                                            }
                                            break;
                                        default:
                                            subview.Hidden = true;
                                            break;
                                    }
                                }
                                break;

                            case "modifytime":
                                foreach (var subview in rowView.Subviews)
                                {
                                    switch (subview.Identifier)
                                    {
                                        case "modifytime":
                                            {
                                                subview.Hidden = false;
                                                var label = (tbILabel)subview;
                                                label.NormalTextColor = ThemeColor.GrayTextColor;
                                                label.SelectedTextColor = ThemeColor.White;
                                                // ModifiedDate goes through
                                                // DateTimeHelper.FormatDateTime; every other subview
                                                // of this column is hidden.
                                                label.StringValue = DateTimeHelper.FormatDateTime(node.ModifiedDate);
                                            }
                                            break;
                                        default:
                                            subview.Hidden = true;
                                            break;
                                    }
                                }
                                break;

                            case "action":
                                foreach (var subview in rowView.Subviews)
                                {
                                    switch (subview.Identifier)
                                    {
                                        case "action_delete":
                                            {
                                                subview.Hidden = false;
                                                // Only an NSButton is wired; any other view with
                                                // this identifier is shown without an image or a
                                                // handler.
                                                if (subview.IsEqualOrSubclassOf<NSButton>())
                                                {
                                                    var button = subview as NSButton;

                                                    var image = (subview as NSButton).Image;
                                                    if (image != null)
                                                    {
                                                        image.Dispose();
                                                    }
                                                    button.Image = NSImageExtension.LocalImage("icon_delete-h");
                                                    // Removing before adding keeps a recycled button
                                                    // from raising Activated twice per click.
                                                    button.Activated -= Activated;
                                                    button.Activated += Activated;
                                                }
                                            }
                                            break;
                                        default:
                                            subview.Hidden = true;
                                            break;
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

            return rowView;
        }

        /// <summary>
        /// Handles a click on a row's check button. It finds the row that holds the button and
        /// stores the new state in that node's IsChecked, so the state survives cell reuse and
        /// reloads. It then raises Activated with this delegate, not the button, as sender.
        /// </summary>
        void selButton_Activated (object sender, EventArgs e)
        {
            var check = sender.ToObject<NSButton>();
            // RowForView yields -1 when the button is no longer in the table, and such clicks are
            // ignored.
            nint row = _tableView.RowForView(check);
            if (row != -1)
            {
                var dataSource = _tableView.DataSource as TBTableViewDataSourceForAirFile;
                // Guards against the list having shrunk since the cell was drawn.
                if (dataSource == null || row >= dataSource.Count)
                {
                    return;
                }

                dataSource.Items[(int)row].IsChecked = check.State == NSCellStateValue.On;
                Activated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sorts by the clicked column: the column identifier picks the AirFileNode property name,
        /// GetSortMode supplies the sort mode for that column, and MultiComparer sorts Items in
        /// place.
        /// </summary>
        public override void DidClickTableColumn(NSTableView tableView, NSTableColumn tableColumn)
        {
            if (tableColumn.Identifier == null || tableView.DataSource == null)
            {
                return;
            }

            // A column with no mapping, such as action, keeps an empty key.
            var sortModeKey = "";
            switch (tableColumn.Identifier)
            {
                case "name": sortModeKey = "Name"; break;
                case "size": sortModeKey = "Size"; break;
                case "modifytime": sortModeKey = "ModifiedDate"; break;
            }

            // The data source must be a TBTableViewDataSourceForAirFile; with any other type the
            // as-cast on the next line yields null and Sort throws.
            var sortMode = GetSortMode(tableColumn, sortModeKey);
            (tableView.DataSource as TBTableViewDataSourceForAirFile).Items.Sort(new MultiComparer<AirFileNode>(sortModeKey, sortMode));
            // Reloading is needed because the list was reordered under the table; without it, rows
            // keep showing their old positions.
            tableView.ReloadData();
        }
    }
}
