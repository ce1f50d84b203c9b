/*
 * Fills a send-task history table from a TBTableViewDataSourceForSendTaskHistory, whose items are
 * SendFileTaskInfo records. CoreGetRowView supplies a reset, white, non-group row view that is
 * reused by the item's task_id. GetViewForItem fills the name, datetime and status columns by
 * matching each cell subview's identifier and hides subviews it does not know. A selection
 * checkbox may sit in either the name or the datetime column; both are bound to btnsel_Activated,
 * which stores the checkbox state in the item's sel flag before raising ButtonClick.
 */
using AppKit;
using System;
using Foundation;

namespace GarroVik
{
	public class tbTableViewDelegateForSendTaskHistory : tbTableViewDelegate
	{
		/// <summary>
		/// Raised after a checkbox has updated its row's sel flag, with the button and its
		/// Identifier, or an empty string when it has none. This is a plain delegate field, so
		/// assigning to it replaces earlier handlers.
		/// </summary>
		public EventHandler<string> ButtonClick;

		public tbTableViewDelegateForSendTaskHistory(NSTableView tableView) : base(tableView) 
		{
			
		}

		/// <summary>
		/// Returns null when the data source is missing or of another type, or when row is past its
		/// item count or the table's row count, so Items is never indexed out of range.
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
				TBTableViewDataSourceForSendTaskHistory dataSources = tableView.DataSource as TBTableViewDataSourceForSendTaskHistory;
				if (dataSources == null || row >= dataSources.Count || row >= tableView.RowCount)
				{
					return null;
				}
				string id = dataSources.Items [(int)row].task_id;
				TBTableRowView rowViewItem = null;
				// MakeView hands back a recycled view registered under the task_id, or null, in
				// which case a new row view is created. Reset clears what the earlier row left on
				// it.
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
			// After an exception is logged, the view obtained so far is still returned, or null if
			// it is not a TBTableRowView.
			return rowView != null ? (rowView as TBTableRowView) : null;
		}

		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// A column without an identifier gets no cell at all.
			if(tableColumn.Identifier == null) {
				return null;
			}
			NSTableCellView cellView = null;
			try {
				TBTableViewDataSourceForSendTaskHistory dataSources = tableView.DataSource as TBTableViewDataSourceForSendTaskHistory;
				if (dataSources == null || row >= dataSources.Count)
				{
					return null;
				}
				// Objective-C objects autoreleased while the cell is filled are released when this
				// block ends.
				using (new NSAutoreleasePool())
				{
					SendFileTaskInfo info = dataSources.Items [(int)row];
					cellView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
					if (cellView != null) {
						string name = info.filename;
						string identifier = tableColumn.Identifier;
						switch (identifier) {
						case "name":
							foreach (var cell in cellView.Subviews) {
								string cellIdentifier = cell.Identifier;
								if (ObjectExtension.IsNotEmpty (cellIdentifier)) {
									cellIdentifier = cell.Identifier;
									switch (cellIdentifier) {
									case "sel":
										var button = ObjectExtension.ToObject<NSButton>(cell);
										// The checked state is set from the item on every call, so
										// a reused cell never keeps the previous row's check. A
										// distributing item gets a disabled box showing the
										// no-check image.
										button.State = (info.sel ? NSCellStateValue.On : NSCellStateValue.Off);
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
										// Detaching before attaching leaves exactly one
										// subscription on a button that is configured again on
										// reuse.
										button.Activated -= btnsel_Activated;
										button.Activated += btnsel_Activated;
										break;
									case "name":
										cell.Hidden = false;
										tbILabel nameLable = (tbILabel)cell;
										nameLable.NormalTextColor = ThemeColor.Black;
										nameLable.SelectedTextColor = ThemeColor.White;
										nameLable.StringValue = name;
										nameLable.SetToolTip (name);
										break;
									case "icon":
										NSImageView imageView = ObjectExtension.ToObject<NSImageView>(cell);
										cell.Hidden = false;
										cell.ToolTip = string.Empty;
										// The reused cell's previous image is disposed before the
										// fixed document image is assigned.
										if (imageView.Image != null) {
											imageView.Image.Dispose ();
										}
										imageView.Image = NSImageExtension.LocalImage ("biz_ic_document.png");
										break;
									default:
										cell.Hidden = true;
										break;
									}
								}
							}
							break;
						case "datetime":
							foreach (var cell in cellView.Subviews) {
								string cellIdentifier = cell.Identifier;
								// The datetime and cdatetime labels both show auth_time. A sel
								// checkbox placed in this column is set up the same way as in the
								// name column.
								switch (cellIdentifier) {
								case "datetime":
									tbILabel authLable = (tbILabel)cell;
									cell.Hidden = false;
									authLable.NormalTextColor = ThemeColor.BlackTextColor;
									authLable.SelectedTextColor = ThemeColor.White;
									authLable.StringValue = info.auth_time;
									break;
								case "cdatetime":
									tbILabel authLablec = (tbILabel)cell;
									cell.Hidden = false;
									authLablec.NormalTextColor = ThemeColor.BlackTextColor;
									authLablec.SelectedTextColor = ThemeColor.White;
									authLablec.StringValue = info.auth_time;
									break;
								case "sel":
									var button = ObjectExtension.ToObject<NSButton>(cell);
									button.State = (info.sel ? NSCellStateValue.On : NSCellStateValue.Off);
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
									button.Activated -= btnsel_Activated;
									button.Activated += btnsel_Activated;
									break;
								default:
									cell.Hidden = true;   
									break;
								}
							}
							break;
						case "status":
							// The icon and the text colour both follow one priority: distributing,
							// then fail, else success. For example, distributing 3 and fail 1
							// gives the distribute icon and light blue text, because distributing
							// is checked first.
							bool distributeing = info.distributing > 0;
							bool fail = info.fail > 0;
							string image = "";
							foreach (var cell in cellView.Subviews) {
								string cellIdentifier = cell.Identifier;
								switch (cellIdentifier) {
								case "icon":
									if (distributeing) {
										image = "biz_ic_distribute_16x16";
									} else {
										if (fail) {
											image = "biz_ic_fail_16x16";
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
										// The label shows SendFailDescription, and its tooltip is
										// cleared by passing an empty string.
										statusLable.StringValue = info.SendFailDescription;
										statusLable.SetToolTip ("");
										if (distributeing) {
											statusLable.NormalTextColor = ThemeColor.LightBlueColor;
										} else {
											if (fail) {
												statusLable.NormalTextColor = ThemeColor.Red;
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
			// Reads the clicked checkbox and the delegate's stored table to find which item to
			// update.
			NSButton sendButton = sender.ToObject<NSButton>();
			string buttonId = sendButton.Identifier ?? "";
			TBTableViewDataSourceForSendTaskHistory sourceData = _tableView.DataSource as TBTableViewDataSourceForSendTaskHistory;
			// RowForView returns -1 when the button is not inside a row; the item is then left
			// unchanged, but ButtonClick is still raised.
			nint row = _tableView.RowForView(sendButton);
			if(row != -1) {
				sourceData.Items [(int)row].sel = sendButton.State == NSCellStateValue.On;
			}
			ButtonClick?.Invoke (sender, buttonId);
		}
	}
}
