/*
 * Fills a table of files queued for deletion from a TBTableViewDataSourceForDelTask, whose items
 * are DeleteFileTaskInfo records. CoreGetRowView supplies a reset, white, non-group row view that
 * is reused by the item's identifier. GetViewForItem fills the name column with a label and a file
 * or folder icon, and the action column with a delete button. That button's click goes to
 * Activated, which this class does not declare and so takes from the base delegate.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	public class tbTableViewDelegateForDeleteTask : tbTableViewDelegate
	{
		public tbTableViewDelegateForDeleteTask (NSTableView tableView) : base(tableView)
		{
			
		}

		/// <summary>
		/// Returns null when the data source is missing or of another type, or when row is past its
		/// item count or the table's row count; MakeView reuses a view keyed by the item's
		/// identifier or a new one is created, and Reset clears the reused state.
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
				TBTableViewDataSourceForDelTask dataSources = tableView.DataSource as TBTableViewDataSourceForDelTask;
				if (dataSources == null || row >= dataSources.Count || row >= tableView.RowCount)
				{
					return null;
				}
				DeleteFileTaskInfo item = dataSources.Items [(int)row];
				string id = item.identifier;
				TBTableRowView rowViewItem = null;
				rowView = tableView.MakeView (id, tableView);
				if (rowView == null) {
					rowViewItem = new TBTableRowView ();
					rowView = rowViewItem;
				} else {
					rowViewItem = rowView as TBTableRowView;
				}
				rowViewItem.Reset();
				rowViewItem.DrawGroupBackground = false;
				rowViewItem.IsCustomRow = true;
				rowViewItem.CustomBackgroundColor = ThemeColor.White;
				(rowView as TBTableRowView).IsGroupRow = false;
				(rowView as TBTableRowView).Identifier = id;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
			}
			// After an exception is logged, the view obtained so far is still returned.
			return rowView != null ? (rowView as TBTableRowView) : null;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// A column without an identifier gets no cell, before the data source is even read.
			if(tableColumn.Identifier == null) {
				return null;
			}
			NSTableCellView cellView = null;
			try {
				TBTableViewDataSourceForDelTask dataSources = tableView.DataSource as TBTableViewDataSourceForDelTask;
				if (dataSources == null || row >= dataSources.Count)
				{
					return null;
				}
				// Autoreleased Objective-C objects created while filling the cell are released at
				// the end of this block.
				using (new NSAutoreleasePool())
				{
					DeleteFileTaskInfo info = dataSources.Items [(int)row];
					cellView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
					if (cellView != null) {
						string name = info.filename;
						string identifier = tableColumn.Identifier;
						switch (identifier) {
						case "name":
							foreach (var cell in cellView.Subviews) {
								string cellIdentifier = cell.Identifier;
								if (ObjectExtension.IsNotEmpty(cellIdentifier)) {
									cellIdentifier = cell.Identifier;
									switch (cellIdentifier) {
									case "name":
										tbILabel nameLable = (tbILabel)cell;
										cell.Hidden = false;
										nameLable.NormalTextColor = ThemeColor.Black;
										nameLable.SelectedTextColor = ThemeColor.White;
										nameLable.StringValue = name;
										nameLable.ToolTip = name;
										break;
								case "icon":
									cell.Hidden = false;
									cell.ToolTip = string.Empty;
									var imageView = ObjectExtension.ToObject<NSImageView>(cell);
									// The reused cell's previous image is disposed first.
									// Directories get a fixed document image; files get an image
									// chosen by GetExtensionImage from the file name.
									if (imageView.Image != null) {
										imageView.Image.Dispose ();
									}
									if (info.is_dir) {
										imageView.Image = NSImageExtension.LocalImage ("biz_ic_document.png");
									} else {
										imageView.Image = ObjectExtension.GetExtensionImage(info.filename, false);
									}
									break;
								default:
									cell.Hidden = true;
									break;
								}
								}
							}
							break;
						case "action":
							foreach (var cell in cellView.Subviews) {
								string cellIdentifier = cell.Identifier;
								// Only the action_delete subview stays visible; the type check
								// keeps a view of another type under that name from being cast and
								// wired.
								if (cellIdentifier == "action_delete") {
									cell.Hidden = false;
									if (cell.IsEqualOrSubclassOf<NSButton>()) {
										NSButton button = cell as NSButton;
										(cell as NSButton).Image?.Dispose ();
										button.Image = ResourcesHelper.GetImage ("icon_delete-h.png");
										// Detaching before attaching keeps a single subscription
										// on a reused button.
										button.Activated -= Activated;
										button.Activated += Activated;
									}
								} else {
									cell.Hidden = true; 
								}
							}
							break;
						default:
							break;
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
