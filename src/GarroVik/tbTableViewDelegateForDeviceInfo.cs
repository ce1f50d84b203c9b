/*
 * Fills a two-level device information table from a TBTableViewDataSourceForDeviceInfo, where each
 * AirDeviceInfo is either a group row or a title and value pair. CoreGetRowView reuses row views
 * by the item's Index and marks them as group rows according to IsGroup. GetViewForItem fills only
 * the name column, showing the separator line for group items and the bullet icon, title and value
 * for all others.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	public class tbTableViewDelegateForDeviceInfo : tbTableViewDelegate
	{
		public tbTableViewDelegateForDeviceInfo (NSTableView tableView) : base(tableView)
		{
			
		}

		/// <summary>
		/// Returns null when the data source is missing or of another type, or when row is past its
		/// item count or the table's row count.
		/// </summary>
		public override NSTableRowView CoreGetRowView (NSTableView tableView, nint row)
		{
			NSView rowView = null;
			try
			{
				if (tableView.DataSource == null)
				{
					return null;
				}
				TBTableViewDataSourceForDeviceInfo dataSources = tableView.DataSource as TBTableViewDataSourceForDeviceInfo;
				if (dataSources == null || row >= dataSources.Count || row >= tableView.RowCount)
				{
					return null;
				}
				AirDeviceInfo item = dataSources.Items [(int)row];
				string id = item.Index;
				TBTableRowView rowViewItem = null;
				rowView = tableView.MakeView (id, tableView);
				if (rowView == null) {
					rowViewItem = new TBTableRowView ();
					rowView = rowViewItem;
				} else {
					rowViewItem = rowView as TBTableRowView;
				}
				// After Reset clears the recycled view's state, the row gets a white custom
				// background and is flagged as a group row when the item's IsGroup is set.
				rowViewItem.Reset();
				rowViewItem.DrawGroupBackground = false;
				rowViewItem.IsCustomRow = true;
				rowViewItem.CustomBackgroundColor = ThemeColor.White;
				(rowView as TBTableRowView).IsGroupRow = item.IsGroup;
				(rowView as TBTableRowView).Identifier = id;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
			}
			// On an exception the warning is logged and whatever view was obtained is still
			// returned.
			return rowView != null ? (rowView as TBTableRowView) : null;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// A column without an identifier gets no cell.
			if(tableColumn.Identifier == null) {
				return null;
			}
			NSTableCellView cellView = null;
			try {
				TBTableViewDataSourceForDeviceInfo dataSources = tableView.DataSource as TBTableViewDataSourceForDeviceInfo;
				if (dataSources == null || row >= dataSources.Count)
				{
					return null;
				}
				using (new NSAutoreleasePool())
				{
					AirDeviceInfo info = dataSources.Items [(int)row];
					cellView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
					if (cellView != null) {
						string identifier = tableColumn.Identifier;
						// Only the name column is filled; cells of other columns are returned just
						// as MakeView produced them.
						if (identifier == "name") {
							foreach (var cell in cellView.Subviews) {
								string cellIdentifier = cell.Identifier;
								if (ObjectExtension.IsNotEmpty (cellIdentifier)) {
									cellIdentifier = cell.Identifier;
									switch (cellIdentifier) {
									case "title":
										// Title, icon and value are hidden for group items while
										// the line is hidden for all others, so a group row shows
										// only the line and a normal row shows only the text and
										// icon.
										cell.Hidden = info.IsGroup;
										var nameLable = ObjectExtension.ToObject<NSTextField>(cell);
										nameLable.StringValue = info.Title;
                                        nameLable.TextColor = ThemeColor.BlackTextColor;
										break;
									case "icon":
										cell.Hidden = info.IsGroup;
										var imageView = ObjectExtension.ToObject<NSImageView>(cell);
										imageView.Image = NSImageExtension.LocalImage ("pic_point.png");
										break;
									case "value":
										cell.Hidden = info.IsGroup;
										var sendLable = ObjectExtension.ToObject<NSTextField>(cell);
										sendLable.StringValue = info.Value;
                                        sendLable.TextColor = ThemeColor.GrayTextColor;
										break;
									case "line":
										cell.Hidden = !info.IsGroup;
										break;
									default:
										cell.Hidden = true;
										break;
									}
								}
							}
						}
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
			}
			return cellView;
		}
	}
}
