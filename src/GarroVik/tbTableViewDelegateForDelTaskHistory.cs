/*
 * Fills the rows and cells of a deletion-task history table from a
 * TBTableViewDataSourceForDelTaskHistory, whose items are SendFileTaskInfo records. CoreGetRowView
 * supplies a reset, white, non-group row view that is reused by the item's task_id. GetViewForItem
 * fills each column's cell by walking its subviews and matching their identifiers. The selection
 * checkbox in the name column is wired to btnsel_Activated, which writes the checkbox state back
 * into the item's sel flag before raising ButtonClick, so the data source holds which rows are
 * selected.
 */
using AppKit;
using System;
using Foundation;

namespace GarroVik
{
	public class tbTableViewDelegateForDelTaskHistory : tbTableViewDelegate
	{
		/// <summary>
		/// Raised after a selection checkbox has updated its row's sel flag, with the button as
		/// sender and its Identifier, or an empty string when it has none. This is a plain delegate
		/// field, not an event, so assigning to it replaces earlier handlers.
		/// </summary>
		public EventHandler<string> ButtonClick;

		public tbTableViewDelegateForDelTaskHistory(NSTableView tableView) : base(tableView) 
		{
			
		}

		/// <summary>
		/// Returns null when there is no data source, when it is of another type, or when row is
		/// past either the item count or the table's row count, so a stale row index never reaches
		/// Items.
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
				TBTableViewDataSourceForDelTaskHistory dataSources = tableView.DataSource as TBTableViewDataSourceForDelTaskHistory;
				if (dataSources == null || row >= dataSources.Count || row >= tableView.RowCount)
				{
					return null;
				}
				string id = dataSources.Items [(int)row].task_id;
				TBTableRowView rowViewItem = null;
				// MakeView returns a recycled view registered under this task_id, or null when
				// there is none, in which case a new row view is built. Reset then clears state
				// left over from the view's earlier row.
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
				Log.Warning (ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
			}
			// On an exception the warning is logged and the view obtained so far is still
			// returned; a view that is not a TBTableRowView yields null.
			return rowView != null ? (rowView as TBTableRowView) : null;
		}

		/// <summary>
		/// Picks the cell by column identifier, then configures its subviews by their own
		/// identifiers; subviews with unknown identifiers are hidden. Cells of columns other than
		/// name, datetime and status are returned unchanged.
		/// </summary>
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSTableCellView cellView = null;
			try
			{
				TBTableViewDataSourceForDelTaskHistory dataSources = tableView.DataSource as TBTableViewDataSourceForDelTaskHistory;
				if (dataSources == null || row >= dataSources.Count)
				{
					return null;
				}
				// Objective-C objects autoreleased while the cell is filled are released when this
				// block ends rather than at the end of the run-loop pass.
				using (new NSAutoreleasePool())
				{
					SendFileTaskInfo info = dataSources.Items [(int)row];
					string identifier = tableColumn.Identifier;
					if(identifier == null) {
						return null;
					}
					cellView = tableView.MakeView (identifier, tableView) as NSTableCellView;
					if (cellView != null)
					{
						string name = info.filename;
						switch (identifier)
						{
				case "name":
					foreach (var cell in  cellView.Subviews) {
						string cellIdentifier = cell.Identifier;
						if(ObjectExtension.IsNotEmpty(cellIdentifier)) {
							switch (cellIdentifier) {
							case "sel":
								var button = ObjectExtension.ToObject<NSButton>(cell);
								button.State = (info.sel ? NSCellStateValue.On : NSCellStateValue.Off);
								// Cells are reused, so the previous row's images are disposed
								// before new ones are set. While the task is still distributing,
								// the box is disabled and gets no new alternate image.
								button.Image?.Dispose ();
								button.AlternateImage?.Dispose ();
								if (info.distributing > 0) {
									button.Enabled = false;
									button.Image = NSImageExtension.LocalImage ("biz_ic_nocheck.png");
								} else {
									button.Enabled = true;
									button.Image = NSImageExtension.LocalImage ("biz_ic_default.png");
									button.AlternateImage = NSImageExtension.LocalImage ("biz_ic_selected.png");
								}
								// Removing the handler before adding it keeps exactly one
								// subscription, however often the same reused button is
								// configured.
								button.Activated -= btnsel_Activated;
								button.Activated += btnsel_Activated;
								break;
							case "name":
								cell.Hidden = false;
								tbILabel nameLable = ObjectExtension.ToObject<tbILabel>(cell);
								nameLable.NormalTextColor = ThemeColor.Black;
								nameLable.SelectedTextColor = ThemeColor.White;
								nameLable.StringValue = name;
								nameLable.SetToolTip (name);
								break;
							case "icon":
								NSImageView imageView = ObjectExtension.ToObject<NSImageView>(cell);
								cell.Hidden = false;
								cell.ToolTip = string.Empty;
								if (imageView.Image != null) {
									imageView.Image.Dispose ();
								}
								imageView.Image = NSImageExtension.LocalImage ("ic_groupdeletion.png");
								break;
							default:
								cell.Hidden = true;
								break;
							}
						}
					}
					break;
				case "datetime":
					// Identifiers are not checked for emptiness here; a null identifier falls to
					// the default case and its subview is hidden.
					foreach (var cell in  cellView.Subviews) {
						string cellIdentifier = cell.Identifier;
						switch (cellIdentifier) {
						case "datetime":
							tbILabel authLable = ObjectExtension.ToObject<tbILabel>(cell);
							cell.Hidden = false;
							authLable.NormalTextColor = ThemeColor.BlackTextColor;
							authLable.SelectedTextColor = ThemeColor.White;
							authLable.StringValue = info.create_time;
							break;
						default:
							cell.Hidden = true;   
							break;
						}
					}
					break;
				case  "status": 
					// The icon and the text colour both follow one priority: distributing, then
					// fail, then warn, then success. For example, distributing 0, fail 2 and warn
					// 1 gives the fail icon and red text.
					bool distributeing = info.distributing > 0;
					bool fail = info.fail > 0;
					bool warn = info.warn > 0;
					string image = "";
					foreach (var cell in  cellView.Subviews) {
						string cellIdentifier = cell.Identifier;
						switch (cellIdentifier) {
						case "icon":
							if (distributeing) {
								image = "biz_ic_distribute_16x16";
							}  else {
								if(fail) {
									image = "biz_ic_fail_16x16";
					}else if(warn) {
						image = "biz_ic_caveat";
					} else {
									image = "biz_ic_succ_16x16";
								}
							}
							NSImageView imageView = ObjectExtension.ToObject<NSImageView>(cell);
							imageView.Image?.Dispose ();
							imageView.Image = NSImageExtension.LocalImage (image);
							break;
						case "status":
							tbILabel statusLable = ObjectExtension.ToObject<tbILabel>(cell);
							if (statusLable != null) {
								statusLable.StringValue = info.deltaskfaildescripton;
								statusLable.SetToolTip ("");
								if (distributeing) {
									statusLable.NormalTextColor = ThemeColor.LightBlueColor;
								} else {
									if (fail) {
										statusLable.NormalTextColor = ThemeColor.Red;
						} else if (warn) {
							statusLable.NormalTextColor = ThemeColor.Orange;
					} else {
										statusLable.NormalTextColor = ThemeColor.Green;
									}
								}
							}
							break;
						default:
							cell.Hidden = true;   
							break;
						}
					}
					break;
				default:
					break;
						}
					}
				}

			}
			catch (Exception ex)
			{
				Log.Warning (ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
			}
			return cellView;
		}

		//单选按钮
		void btnsel_Activated (object sender, EventArgs e)
		{
			// RowForView returns -1 when the button is not inside a row; the item is then left
			// untouched, but ButtonClick is still raised.
			NSButton sendButton = sender.ToObject<NSButton>();
			string buttonId = sendButton.Identifier ?? "";
			TBTableViewDataSourceForDelTaskHistory sourceData = _tableView.DataSource as TBTableViewDataSourceForDelTaskHistory;
			nint row = _tableView.RowForView(sendButton);
			if(row != -1) {
				sourceData.Items [(int)row].sel = sendButton.State == NSCellStateValue.On;
			}
			ButtonClick?.Invoke (sender, buttonId);
		}
	}
}
