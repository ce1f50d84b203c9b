/*
 * Table data source holding the AirDevice rows for an NSTableView and reporting the row count
 * through OnIsEmpty after changes. The Items setter, Insert, Add and Clear always report. Remove
 * reports only when something was removed. The socket constructor assigns base.Items directly and
 * does not report. Reload keeps only Android and iOS devices, then rebinds, reloads and deselects
 * the table.
 */
using AppKit;
using SeldeVia;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarroVik {
	public class TBTableViewDataSourceForDevices : TBTableViewDataSource<AirDevice> {
		private string _name = "";
		public bool IsFromMenubar { get; set; }

		public string Name {
			get {
				return _name;
			}
		}

		public override List<AirDevice> Items {
			get {
				return base.Items;
			}
			set {
				// Any exception while assigning or reporting is logged and swallowed, so callers
				// never see it.
				try {
					base.Items = value;
					OnIsEmpty(Count);
				} catch (Exception ex) {
					Log.Warning(ex, "TBTableViewDataSourceForDevices.Items");
				}
			}
		}

		/// <summary>
		/// Registers with EventBus, which Dispose undoes. InUpdating stays true until Reload sets
		/// it false.
		/// </summary>
		public TBTableViewDataSourceForDevices(string name) {
			EventBus.ShareInstance.Register(this);
			Items = new List<AirDevice>();
			InUpdating = true;
			this._name = name;
		}

		public TBTableViewDataSourceForDevices(List<AirDevice> items, NSTableView tableView) {
			_tableView = tableView;
			Items = items;
		}

		/// <summary>
		/// Chaining to the name constructor registers with EventBus first. Writing base.Items
		/// bypasses the OnIsEmpty call in the overridden setter.
		/// </summary>
		public TBTableViewDataSourceForDevices(AirSocket socket, NSTableView tableView) : this("") {
			try {
				_tableView = tableView;
				base.Items = socket.UserDevices;
			}
			catch (Exception ex) {
				Log.Warning(ex, "TBTableViewDataSourceForDevices");
			}
		}

		public override void Reload(List<AirDevice> items) {
			InUpdating = true;
			// For example, three devices with one of another type yield two rows.
			Items = items.Where(aa => aa.DeviceType == AirDeviceType.Android || aa.DeviceType == AirDeviceType.iOS).ToList();

			if (_tableView != null) {
				_tableView.DataSource = this;
				_tableView.ReloadData();
				// DeselectAll only takes effect while empty selection is allowed. Enabling it
				// briefly and then disabling it again clears the selection but stops the user from
				// clearing it later.
				_tableView.AllowsEmptySelection = true;
				_tableView.DeselectAll(null);
				_tableView.AllowsEmptySelection = false;
			}
			InUpdating = false;
		}

		public override void Dispose() {
			if (Items != null) {
				Items.Clear();
			}
			EventBus.ShareInstance.Unregister(this);
		}

		public override void Insert(AirDevice item, int insertRow) {
			Items.Insert(insertRow, item);
			OnIsEmpty(Count);
		}

		public override void Add(AirDevice item) {
			Items.Add(item);
			OnIsEmpty(Count);
		}

		public override void Remove(AirDevice item) {
			// A row matches only if it equals item and has the same TransferFrom.
			if (Items.Removes(aa => aa.Equals(item) && aa.TransferFrom == item.TransferFrom) > 0) {
				OnIsEmpty(Count);
			}
		}

		public override void Clear() {
			if (Items != null) {
				Items.Clear();
			}
			OnIsEmpty(Count);
		}

		/// <summary>
		/// A thrown exception is reported as -1, the same as not found or an empty list.
		/// </summary>
		public int IndexOf(string deviceId) {
			int index = -1;
			try {
				if (Items != null && Count > 0) {
					index = Items.FindIndex(a => a.Equals(deviceId));
				}
			}
			catch {
				index = -1;
			}
			return index;
		}

		public override int IndexOf(AirDevice item) {
			int index = -1;
			try {
				if (Items != null && Count > 0) {
					index = Items.FindIndex(a => a.Equals(item));
				}
			} catch {
				index = -1;
			}
			return index;
		}

		public void Sort() {
			try {
				Items.Sort(AirSort.ShareInstance.SortForAirDevice);
			} catch (Exception ex) {
				Log.Warning(ex, "Devices.Sort");
			}
		}

		public override NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) {
			return base.ValidateDrop(tableView, info, row, dropOperation);
		}
	}
}
