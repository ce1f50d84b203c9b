/*
 * Turns NSTableView delegate callbacks into events and settable handlers, so owners supply cell
 * views, row views, row heights and group-row checks without subclassing. Group rows are never
 * selectable and use a fixed height. Selection changes are reported together with the row that was
 * selected before the change, which SelectionShouldChange captures. The class also offers
 * selecting a row from code and a sort-mode toggle that writes the chosen sort descriptor back
 * onto the column and the table. Members that use _tableView need one of the table-taking
 * constructors.
 */
using System;
using ObjCRuntime;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{

	public class tbTableViewDelegate : NSTableViewDelegate
	{
		public event GetTableCellViewForItemHandler GetTableCellViewForItem;
		public event GetCoreGetRowViewHandler GetCoreGetRowView;
		public event IsGroupItemHandler IsGroupItem;
		public event GetRowHeightHandler GetHeightForRow;
		public EventHandler Activated;
		public EventHandler<ShouldSelectRowEventArg> SelectionDidChangeEvent;
		public EventHandler<ShouldSelectRowEventArg> SelectionShouldChangeEvent;
		public EventHandler<ShouldSelectRowEventArg> ShouldSelectRowEvent;
		/// <summary>
		/// Set in SelectionShouldChange and read in SelectionDidChange; stays -1 until the first
		/// change.
		/// </summary>
		nint _oldSelectedRow = -1;
		protected NSTableView _tableView;
		public bool AllowsColumnSort { get; set; }
		nfloat _groupRowHeight = 20;
		public nfloat GroupRowHeight {
			get { return _groupRowHeight; }
			set { _groupRowHeight = value; }
		}

		bool _allowsSelection = true;

		public bool AllowsSelection {
			get { return _allowsSelection; }
			set { _allowsSelection = value; }
		}

		public tbTableViewDelegate () : base ()
		{
		}

		public tbTableViewDelegate (NSTableView tableView) : base ()
		{
			_tableView = tableView;

			// Gives a TBTableHeaderView header a reference to this table; other header types are
			// left untouched.
			if (_tableView != null && _tableView.HeaderView.IsEqualOrSubclassOf<TBTableHeaderView> ()) {
				_tableView.HeaderView.ToObject<TBTableHeaderView> ().TableView = tableView;
			}
		}

		public tbTableViewDelegate (NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange) : this (tableView)
		{
			SelectionDidChangeEvent = selectionDidChange;
		}

		public tbTableViewDelegate (NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange, EventHandler<ShouldSelectRowEventArg> selectionShouldChange) : this (tableView)
		{
			SelectionDidChangeEvent = selectionDidChange;
			SelectionShouldChangeEvent = selectionShouldChange;
		}

		/// <summary>
		/// Selects a row from code. Group rows are not selected or scrolled to, yet
		/// ShouldSelectRowEvent still fires with the old selection, the requested row and the group
		/// flag.
		/// </summary>
		public void OnSelectRow (nint row)
		{
			bool isGroup = false;
			nint oldRow = _tableView.SelectedRow;
			// A row equal to RowCount is one past the last row and is rejected.
			if (row >= _tableView.RowCount) {
				return;
			}
			if (IsGroupItem != null) {
				isGroup = IsGroupItem (_tableView, (int)row);
			}
			if (!isGroup) {
				_tableView.SelectRow (row, false);
				_tableView.ScrollRowToVisible (row);
			}
			ShouldSelectRowEvent?.Invoke (_tableView, new ShouldSelectRowEventArg (oldRow, row, isGroup));
		}

		public override nfloat GetRowHeight (NSTableView tableView, nint row)
		{
			// Height order: group rows use GroupRowHeight, then the GetHeightForRow handler
			// decides, then the table's RowHeight applies.
			if (IsGroupItem != null && IsGroupItem (tableView, (int)row)) {
				return GroupRowHeight;
			}
			if (GetHeightForRow != null) {
				return GetHeightForRow (tableView, (int)row);
			}
			return tableView.RowHeight;
		}

		public override bool IsGroupRow (NSTableView tableView, nint row)
		{
			return IsGroupItem != null && IsGroupItem (tableView, (int)row);
		}

		public override bool ShouldSelectRow (NSTableView tableView, nint row)
		{
			bool isGroup = false;
			if (IsGroupItem != null) {
				isGroup = IsGroupItem (tableView, (int)row);
			}
			// Fires before the answer for every row AppKit asks about, including group rows that
			// are then refused.
			ShouldSelectRowEvent?.Invoke (tableView, new ShouldSelectRowEventArg (tableView.SelectedRow, row, isGroup));
			if (isGroup) {
				return false;
			}
			// Non-group rows can be selected only while AllowsSelection is true.
			return AllowsSelection;
		}


		public override bool SelectionShouldChange (NSTableView tableView)
		{
			_oldSelectedRow = tableView.SelectedRow;
			return true;
		}

		public override void SelectionDidChange (NSNotification notification)
		{
			// The new row comes from the notification's table, while _tableView is reported as the
			// sender.
			nint newSelectedRow = ((NSTableView)notification.Object).SelectedRow;
			SelectionDidChangeEvent?.Invoke (_tableView, new ShouldSelectRowEventArg (notification, _oldSelectedRow, newSelectedRow));
		}

		public override NSTableRowView CoreGetRowView (NSTableView tableView, nint row)
		{
			// Row -1 gets no view; other rows go to the handler, and without a handler null is
			// returned.
			if (row == -1) {
				return null;
			}

			if (GetCoreGetRowView != null) {
				return GetCoreGetRowView (tableView, (int)row);
			}
			return null;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			if (row == -1) {
				return null;
			}

			if (GetTableCellViewForItem != null) {
				return GetTableCellViewForItem (tableView, tableColumn, (int)row);
			}
			return null;
		}

		public override void DidClickTableColumn (NSTableView tableView, NSTableColumn tableColumn)
		{
		}

		/// <summary>
		/// Returns the sort direction for a click on the column and stores it as the table's only
		/// sort descriptor, keyed by column identifier and sortField. With a TBTableHeaderCell the
		/// mode is the opposite of the cell's SortAscending. Otherwise a new key starts ascending
		/// and a repeated key keeps the table's current direction.
		/// </summary>
		public SortMode_Enum GetSortMode (NSTableColumn tableColumn, string sortField)
		{
			SortMode_Enum sortMode = SortMode_Enum.Asc;

			string key = string.Format ("{0}|{1}", tableColumn.Identifier, sortField);

			if (tableColumn.HeaderCell.IsEqualOrSubclassOf<TBTableHeaderCell> ()) {
				if (tableColumn.HeaderCell.ToObject<TBTableHeaderCell> ().SortAscending) {
					sortMode = SortMode_Enum.Desc;
				} else {
					sortMode = SortMode_Enum.Asc;
				}
			} else if (_tableView.SortDescriptors.Length == 0 || !_tableView.SortDescriptors [0].Key.Compare (key)) {
				sortMode = SortMode_Enum.Asc;
			} else if (_tableView.SortDescriptors [0].Ascending) {
				sortMode = SortMode_Enum.Asc;
			} else {
				sortMode = SortMode_Enum.Desc;
			}
			// Replacing the whole SortDescriptors array drops any secondary sort keys.
			tableColumn.SortDescriptorPrototype = new NSSortDescriptor (key, sortMode == SortMode_Enum.Asc);
			_tableView.SortDescriptors = new NSSortDescriptor[]{ tableColumn.SortDescriptorPrototype};
			return sortMode;
		}
	}


}
