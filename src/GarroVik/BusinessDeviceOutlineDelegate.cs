/*
 * Drives an outline of BusinessItem rows (Classify headings, Groups, Device and Item rows): it
 * attaches itself as the outline's delegate when constructed, reads the data source back from the
 * outline, and fills each cell in GetView by showing, hiding and filling subviews found by
 * identifier according to the item's type. A _reloadData flag is held around its reloads so
 * SelectionDidChange stays quiet while rows are rebuilt. Row views report the pointer to
 * OnMouseOperate, which keeps at most one hovered row. The _isRefreshDevices flag drives the
 * spinning refresh button on the "devices" row; StartRefresh, StopRefresh and afterRefreshDevice
 * move to the main thread and reload that row.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using System.Linq;

namespace GarroVik
{
	public class BusinessDeviceOutlineDelegate : NSOutlineViewDelegate
	{
		/// <summary>
		/// True only while one of the reload methods below runs; SelectionDidChange skips
		/// SelectedChanged then, and the ReloadData overloads return early when it is already set.
		/// </summary>
		private bool _reloadData = false;
		/// <summary>
		/// Set while a device refresh is running; GetView reads it to animate the refresh button,
		/// and btnRefreshDevice_Acitvated and StartRefresh return early while it is set.
		/// </summary>
		private bool _isRefreshDevices;
		/// <summary>
		/// Set only through the constructor that takes an Activated handler; when true GetRowHeight
		/// gives every row 26.
		/// </summary>
		private bool _isSpecial=false;
		public nint RowHeight { get; set; }
		public nint GroupRowHeight { get; set; }
		public bool IsCustomRowView { get; set;}

		public event EventHandler<SelectionShouldChangeEventArg> SelectedChanged;
		public event EventHandler Activated;

		/// <summary>
		/// Makes the row view of an item the outline has none for; without a handler it is a
		/// TBTableRowView styled by the item's type.
		/// </summary>
		public event GetTableRowViewDelegate GetTableRowView;

		/// <summary>
		/// With it, the tbILabel subviews of the hovered row are drawn selected (their
		/// SelectedTextColor).
		/// </summary>
		public bool AllowsHoverSubViews { get; set; }

		/// <summary>
		/// The one row view currently marked hovered, or null.
		/// </summary>
		private TBTableRowView _hoverRowView;

		//保存NSOutlineView实例不会造成引用计数问题
		public NSOutlineView OutlineView { get; set; }
		/// <summary>
		/// The value only reaches the outline when its data source is a
		/// BusinessOutlineViewDataSource; otherwise the getter hands back a freshly built instance
		/// and the assignment lands on that.
		/// </summary>
		public BusinessItem RootNode
		{
			get
			{
				if (DataSource == null)
					return null;

				return DataSource.RootNode;
			}

			set
			{
				if (DataSource == null)
					return;

				DataSource.RootNode = value;
			}
		}

		/// <summary>
		/// Null both when nothing is selected (SelectedRow is -1) and when the selected row's item
		/// is not a BusinessItem.
		/// </summary>
		public BusinessItem SelectedItem
		{
			get
			{
				BusinessItem obj = null;

				if (OutlineView.SelectedRow != -1)
					obj = OutlineView.ItemAtRow(OutlineView.SelectedRow) as BusinessItem;

				if (obj != null)
					return obj;

				return null;
			}
		}

		/// <summary>
		/// Selection changes caused by the data source updating or by this delegate reloading are
		/// swallowed, so subscribers only hear changes that happen outside a reload; the sender
		/// passed is the outline.
		/// </summary>
		public override void SelectionDidChange(NSNotification notification)
		{
			if (DataSource == null || DataSource.IsUpdate)
				return;

			if ((this.SelectedChanged != null) && !this._reloadData)
				this.SelectedChanged(OutlineView, new SelectionShouldChangeEventArg());
		}

		/// <summary>
		/// Counts only the root's direct children, not the rows the outline shows, which also
		/// include children of expanded groups.
		/// </summary>
		public int RowCount
		{
			get
			{
				if (RootNode != null)
					return RootNode.Children.Count;
				else
					return 0;
			}
		}

		/// <summary>
		/// Returns the outline's data source when it is a BusinessOutlineViewDataSource; otherwise
		/// it builds a new empty BusinessOutlineViewDataSource on every call, so callers get null
		/// only when that construction throws and the warning is logged.
		/// </summary>
		public BusinessOutlineViewDataSource DataSource
		{
			get
			{
				BusinessOutlineViewDataSource dataSource = null;
				try
				{
					if (OutlineView != null && OutlineView?.DataSource != null)
						dataSource = OutlineView?.DataSource as BusinessOutlineViewDataSource;

					if (dataSource == null)
						dataSource = new BusinessOutlineViewDataSource(null, false);
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "GetDataSource");
				}

				return dataSource;
			}

			set
			{
				if (OutlineView != null)
					OutlineView.DataSource = value;
			}
		}

		/// <summary>
		/// this(outlineview) runs first, so the delegate is already attached to the outline before
		/// the handler is subscribed.
		/// </summary>
		public BusinessDeviceOutlineDelegate(NSOutlineView outlineview, EventHandler<SelectionShouldChangeEventArg> selectedChanged) : this(outlineview)
		{
			SelectedChanged += selectedChanged;
		}

		/// <summary>
		/// Activated is assigned rather than added, replacing any handler; GetView wires it to each
		/// row's check button.
		/// </summary>
		public BusinessDeviceOutlineDelegate(NSOutlineView outlineview,EventHandler activated,bool isSpecial) :this(outlineview)
		{
			this.Activated = activated;
			this._isSpecial=isSpecial;
		}

		/// <summary>
		/// Setting the outline's Delegate here means constructing the object is enough to attach
		/// it, so outlineview must not be null.
		/// </summary>
		public BusinessDeviceOutlineDelegate(NSOutlineView outlineview)
		{
			this.OutlineView = outlineview;
			OutlineView.Delegate = this;
		}

		/// <summary>
		/// Does nothing without a root node; unlike the ReloadData overloads it does not check
		/// whether a reload is already running.
		/// </summary>
		public void Reload()
		{
			if (DataSource == null || DataSource.RootNode == null)
				return;

			_reloadData = true;
			this.OutlineView.ReloadData();
			_reloadData = false;
		}

		/// <summary>
		/// The expanded item arrives in UserInfo under "NSObject"; recording IsExpand on the item
		/// is what lets ReloadData(dataSource) expand the group again later.
		/// </summary>
		public override void ItemDidExpand(NSNotification notification)
		{
			try
			{
				BusinessItem objItemObject = notification.UserInfo["NSObject"] as BusinessItem;
				if (objItemObject != null)
				{
					objItemObject.IsExpand = true;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("ItemDidExpand.ex = "+ex.Message);
			}
		}

		/// <summary>
		/// Clearing IsExpand keeps the group collapsed the next time ReloadData(dataSource)
		/// rebuilds the rows.
		/// </summary>
		public override void ItemDidCollapse(NSNotification notification)
		{
			try
			{
				BusinessItem objItemObject = notification.UserInfo["NSObject"] as BusinessItem;
				if (objItemObject != null)
				{
					objItemObject.IsExpand = false;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("ItemDidCollapse.ex = "+ex.Message);
			}
		}

		/// <summary>
		/// Returns at once while another reload is in progress instead of reloading again.
		/// </summary>
		public void ReloadData(string fromModule)
		{
			if (_reloadData)
				return;

			_reloadData = true;
			this.OutlineView.ReloadData();
			_reloadData = false;
		}

		/// <summary>
		/// Installs the data source, reloads, then expands every group that was open before, using
		/// the IsExpand flags kept by ItemDidExpand and ItemDidCollapse; the finally clears the
		/// flag even if the reload throws.
		/// </summary>
		public void ReloadData(BusinessOutlineViewDataSource dataSource)
		{
			if (_reloadData || OutlineView==null)
				return;

			_reloadData = true;
			try
			{
				OutlineView.DataSource = dataSource;
				this.OutlineView.ReloadData();
				// Only groups directly under the root are looked at, and dataSource.RootNode must
				// be set; ExpandItem's second argument true opens their descendants as well.
				var groups = dataSource.RootNode.Children.Where(aa => aa.ItemType == BusinessItemTypeEnum.Groups);
				if (groups != null)
				{
					foreach (var obj in groups)
					{
						if (obj.IsExpand)
							OutlineView.ExpandItem(obj, true);
					}
				}
			}
			finally
			{
				_reloadData = false;
			}
		}

		/// <summary>
		/// As ReloadData(dataSource) when expandGroups is true; false leaves every group collapsed.
		/// </summary>
		public void ReloadData(BusinessOutlineViewDataSource dataSource, bool expandGroups)
		{
			if (expandGroups)
			{
				ReloadData(dataSource);
				return;
			}
			if (_reloadData || OutlineView == null)
				return;

			_reloadData = true;
			OutlineView.DataSource = dataSource;
			this.OutlineView.ReloadData();
			_reloadData = false;
		}

		/// <summary>
		/// Selects the row and scrolls to it; a row outside the outline clears the selection.
		/// </summary>
		public void SelectRow(int row)
		{
			if (OutlineView == null)
				return;

			// With 5 rows, SelectRow(4) selects the last row and scrolls to it, while SelectRow(5)
			// or SelectRow(-1) deselects everything; false replaces the current selection instead
			// of extending it.
			if (row >= 0 && row < OutlineView.RowCount)
			{
				OutlineView.SelectRow(row, false);
				OutlineView.ScrollRowToVisible(row);
			}
			else
				OutlineView.DeselectAll(null);
		}

		/// <summary>
		/// A row view made with this as its mouse handler reports the pointer entering or leaving
		/// it: the row entered becomes the hovered one, and the row hovered before is cleared.
		/// </summary>
		public void OnMouseOperate(object sender, MouseOperateEnum e)
		{
			var rowView = sender as TBTableRowView;
			if (rowView == null)
				return;

			// Clearing the previous row before marking the new one keeps a single hovered row even
			// when a Leave for the old row never arrived.
			if (e == MouseOperateEnum.Enter)
			{
				if (_hoverRowView != null && _hoverRowView != rowView)
					setHovered(_hoverRowView, false);
				_hoverRowView = rowView;
				setHovered(rowView, true);
			}
			else
			{
				// A late Leave from an older row still unmarks that row, but leaves the tracked
				// hovered row in place.
				setHovered(rowView, false);
				if (_hoverRowView == rowView)
					_hoverRowView = null;
			}
		}

		/// <summary>
		/// A row view has laid out its subviews (its cells may be new): they take the row's hover
		/// state again.
		/// </summary>
		public void OnLayout(object sender, EventArgs e)
		{
			var rowView = sender as TBTableRowView;
			// Uses the row's own IsHovered flag, not _hoverRowView, so each row restores its own
			// state.
			if (rowView != null && AllowsHoverSubViews)
				setHoverSubViews(rowView, rowView.IsHovered);
		}

		/// <summary>
		/// Clears the hovered row, before the outline is shown again.
		/// </summary>
		public void Reset()
		{
			if (_hoverRowView != null)
			{
				setHovered(_hoverRowView, false);
				_hoverRowView = null;
			}
		}

		/// <summary>
		/// The row flag is always set, but labels are only touched when AllowsHoverSubViews is on,
		/// so switching that off later leaves labels as they were.
		/// </summary>
		private void setHovered(TBTableRowView rowView, bool hovered)
		{
			rowView.IsHovered = hovered;
			if (AllowsHoverSubViews)
				setHoverSubViews(rowView, hovered);
		}

		/// <summary>
		/// Walks every descendant depth-first, so labels nested inside container views are reached
		/// too.
		/// </summary>
		private static void setHoverSubViews(NSView view, bool hovered)
		{
			foreach (var subView in view.Subviews)
			{
				var label = subView as tbILabel;
				if (label != null)
					label.IsSelected = hovered;
				setHoverSubViews(subView, hovered);
			}
		}

		/// <summary>
		/// With _isSpecial every row is 26; otherwise Classify and Groups rows are 28 and Device or
		/// Item rows 46.
		/// </summary>
		public override nfloat GetRowHeight(NSOutlineView outlineView, NSObject item)
		{
			if (_isSpecial)
				return 26;

			var objItemObject = item as BusinessItem;

			if (objItemObject.ItemType == BusinessItemTypeEnum.Classify
				|| objItemObject.ItemType == BusinessItemTypeEnum.Groups)
				return 28;

			return 46;
		}

		/// <summary>
		/// Classify rows act as headings and cannot be selected; a null item is allowed.
		/// </summary>
		public override bool ShouldSelectItem(NSOutlineView outlineView, NSObject item)
		{
			if (item == null)
				return true;
			
			if ((item as BusinessItem).ItemType == BusinessItemTypeEnum.Classify)
				return false;

			return true;
		}

		//此方法为了 剔除组内展开/收回 效果
		public override bool ShouldShowOutlineCell(NSOutlineView outlineView, NSObject item)
		{
			// Only Classify rows lose the disclosure triangle; null items and objects that are not
			// a BusinessItem keep it.
			if (item == null)
				return true;

			BusinessItem obj = item as BusinessItem;
			if (obj != null)
			{
				if (obj.ItemType == BusinessItemTypeEnum.Classify)
					return false;
				else
					return true;
			}
			else
				return true;
		}

		/// <summary>
		/// Reuses a view registered under the item's Identifier; failing that, the GetTableRowView
		/// handler builds one, or else a TBTableRowView where Classify rows are group rows and
		/// Groups rows never draw a selected background.
		/// </summary>
		public override NSTableRowView RowViewForItem(NSOutlineView outlineView, NSObject item)
		{
			if (item == null)
				return null;

			BusinessItem objItemObject = item as BusinessItem;
			if (objItemObject == null)
				return null;
			
			var identifier = objItemObject.Identifier;
			var rowView = outlineView.MakeView(identifier, outlineView);
			if (rowView == null && GetTableRowView != null)
			{
				rowView = GetTableRowView(objItemObject);
			}
			else if (rowView == null)
			{
				rowView = new TBTableRowView
				{
					Identifier = identifier,
					IsGroupRow = objItemObject.ItemType == BusinessItemTypeEnum.Classify,
					DrawGroupBackground = false,
					AllowsDrawSelectedRowView = !(objItemObject.ItemType == BusinessItemTypeEnum.Groups),
				};
			}

			return rowView as NSTableRowView;
		}

		/// <summary>
		/// Ignored while a refresh runs; the flag stays set until afterRefreshDevice runs on
		/// completion, and the button's image is swapped for its spinning animation in the
		/// meantime.
		/// </summary>
		private void btnRefreshDevice_Acitvated(object sender, EventArgs e)
		{
			if (_isRefreshDevices) return;
			_isRefreshDevices = true;

			//点击刷新数量
			TDConnector.ShareInstance.Collect(null, AirModelKey.ClickMCRefreshDevices, "");
			var objButton = sender.ToObject<tbButton>();
			objButton.Image = null;
			objButton.StartAnimation();

			AirSocket.ShareInstance.RefreshDevicesThread(null, afterRefreshDevice, true, true);
		}

		private void afterRefreshDevice()
		{
			// The refresh callback may arrive on another thread, so it posts itself to the main
			// thread before touching the outline.
			if (!NSThread.IsMain)
				this.BeginInvokeOnMainThread(afterRefreshDevice);
			else
			{
				_isRefreshDevices = false;
				// Falls back to a full reload when the "devices" item is missing or has no visible
				// row (RowForItem gives -1).
				var objItemDevices = DataSource?.FindItemByIdentifier("devices");
				if (objItemDevices != null)
				{
					nint rowIndex = OutlineView.RowForItem(objItemDevices);
					if (rowIndex != -1)
					{
						this.OutlineView?.ReloadData(NSIndexSet.FromIndex(rowIndex), NSIndexSet.FromIndex(0));
						//必须加上下面代码，当device item时，才全集reload，不然Tag变了，子节点（connnectwithpin)无法冲重绘CELL引起的BUG
						this.OutlineView?.ReloadItem(objItemDevices);
					}
					else
						OutlineView?.ReloadData();
				}
				else
					OutlineView?.ReloadData();
			}
		}

		/// <summary>
		/// Sets the flag and reloads the "devices" row so GetView starts the spinner; when no such
		/// item exists the flag stays unset.
		/// </summary>
		public void StartRefresh()
		{
			if (!NSThread.IsMain)
				this.BeginInvokeOnMainThread(StartRefresh);
			else
			{
				Log.Debug("StartRefresh->{0}", DateTime.Now);

				if (_isRefreshDevices) return;

				var objItemDevices = DataSource?.FindItemByIdentifier("devices");
				if (objItemDevices != null)
				{
					_isRefreshDevices = true;
					OutlineView?.ReloadItem(objItemDevices);
				}
			}
		}

		/// <summary>
		/// The flag is cleared only when the "devices" item is found; otherwise it keeps its
		/// current value.
		/// </summary>
		public void StopRefresh()
		{
			if (!NSThread.IsMain)
				this.BeginInvokeOnMainThread(StopRefresh);
			else
			{
				Log.Debug("StopRefresh->{0}", DateTime.Now);
				
				var objItemDevices = DataSource?.FindItemByIdentifier("devices");
				if (objItemDevices != null)
				{
					_isRefreshDevices = false;
					OutlineView?.ReloadItem(objItemDevices);
				}
			}
		}

		/// <summary>
		/// Cells are reused by column identifier, else a plain NSTableCellView with no identified
		/// subviews is made; all filling happens only for the "devices" column, other columns get
		/// the cell unchanged. Any exception is logged and the partly filled cell returned.
		/// </summary>
		public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			NSTableCellView columnView = null;

			try
			{
				var identifier = tableColumn.Identifier;
				columnView = outlineView.MakeView(identifier, outlineView) as NSTableCellView;

				if (columnView == null)
				{
					columnView = new NSTableCellView();
				}

				var objitem = item as BusinessItem;
				bool isDevice = objitem.ItemType == BusinessItemTypeEnum.Device;
				// Item rows whose identifier matches "no.devices" or "mc.disableduser" show only
				// their name, with no check button.
				bool isdis = (objitem.ItemType == BusinessItemTypeEnum.Item) && (objitem.Identifier.Compare("no.devices") || objitem.Identifier.Compare("mc.disableduser"));

				if (isDevice && objitem.Device == null)
				{
					Console.WriteLine("objitem.Device == null");
				}

				if (identifier == "devices")
				{
					// Every subview starts hidden, so each part below must unhide what it uses; a
					// reused cell keeps nothing visible from its previous item.
					foreach (var subview in columnView.Subviews)
					{
						subview.Hidden=true;
					}

					var checkview = columnView.GetSubViewForIdentifier("check");
					if (checkview != null)
					{
						var checkButton = checkview.ToObject<NSButton>();
						checkButton.Hidden = isdis;
						if (!isdis)
						{
							checkButton.Hidden = false;
							// Removing before adding keeps a reused cell from firing Activated
							// twice; the refresh button does the same below.
							checkButton.Activated -= this.Activated;
							checkButton.Activated += this.Activated;
							checkButton.State = objitem.IsChecked ? NSCellStateValue.On : NSCellStateValue.Off;
							checkButton.Image = NSImageExtension.LocalImage("biz_ic_default.png");
							checkButton.AlternateImage = NSImageExtension.LocalImage("biz_ic_selected.png");
						}
					}

					//设备名称
					var nameView = columnView.GetSubViewForIdentifier("name");
					if (nameView != null)
					{
						// Groups and Classify rows hide this label and show their title through
						// groupname instead.
						nameView.Hidden = objitem.ItemType == BusinessItemTypeEnum.Groups||objitem.ItemType== BusinessItemTypeEnum.Classify;

						tbILabel objTextField = nameView.ToObject<tbILabel>();
						if (isDevice)
						{
							objTextField.StringValue = objitem.Device.Name;
							objTextField.ToolTip = objitem.Device.Name;
						}
						else if (isdis)
						{
							objTextField.StringValue = objitem.Name;
						}
					}

					//刷新设别
					var refreshView = columnView.GetSubViewForIdentifier("refreshdevice");
					// Only the row whose identifier is "devices" shows the refresh button; on
					// every other row it stays hidden from the loop above.
					if (refreshView != null&& objitem.Identifier.Compare("devices"))
					{
						var objbtn = refreshView.ToObject<tbButton>();
						objbtn.Hidden = false;
						objbtn.StopAnimation();
						// The animation is reset whenever the cell is filled and restarted only
						// while _isRefreshDevices is set, so the spinner follows the flag across
						// reloads.
						objbtn.SetAnimation(ThemeColor.LightGray, 0, 1.2f, 6, 320);
						objbtn.Interval = 0.009;
						if (_isRefreshDevices)
						{
							objbtn.Image = null;
							objbtn.StartAnimation();
						}
						else
							objbtn.Image = NSImageExtension.LocalImage("ic_refresh_business.png");
						
						objbtn.Activated -= btnRefreshDevice_Acitvated;
						objbtn.Activated += btnRefreshDevice_Acitvated;
					}

					//小图标
					var iconSmallView = columnView.GetSubViewForIdentifier("icon_small");
					if (iconSmallView != null)
					{
						iconSmallView.Hidden = !isDevice;

						if (isDevice && objitem.Device != null)
						{
							// Only devices whose UIStatus is Wan show the cloud icon; other
							// devices hide it.
							if (objitem.Device.UIStatus==AirDeviceStatus.Wan)
							{
								var imageView = iconSmallView.ToObject<NSImageView>();
								imageView.Image = ResourcesHelper.GetImage("icon_cloud");
							}
							else
								iconSmallView.Hidden=true;
						}
					}

					//组名字
					var groupNameView = columnView.GetSubViewForIdentifier("groupname");
					if (groupNameView != null)
					{
						setGroupNameView(groupNameView, objitem);
					}

					//共享组
					var groupNameView1= columnView.GetSubViewForIdentifier("sf.groupname");
					if (groupNameView1 != null)
					{
						setGroupNameView(groupNameView1, objitem);
					}

					var groupCountView = columnView.GetSubViewForIdentifier("groupcount");
					{
						if (groupCountView != null)
						{
							groupCountView.Hidden = objitem.ItemType != BusinessItemTypeEnum.Groups;
							if (objitem.ItemType == BusinessItemTypeEnum.Groups)
							{
								var countView = groupCountView.ToObject<tbILabel>();
								// Shows online children over all children: 2 online of 5 gives
								// "2/5".
								var c1=objitem.Children.Count(aa=>aa.Device.IsOnline());
								countView.StringValue = String.Format("{0}/{1}", c1, objitem.Children.Count.ToString());
								countView.NormalTextColor=ThemeColor.GrayTextColor;
							}
						}

						var itemNameView = columnView.GetSubViewForIdentifier("itemname");
						if (itemNameView != null)
						{
							itemNameView.Hidden = objitem.ItemType != BusinessItemTypeEnum.Item;
							if (objitem.ItemType == BusinessItemTypeEnum.Item)
							{
								var itemNameField = itemNameView.ToObject<NSTextField>();
								itemNameField.StringValue = objitem.Name;
								itemNameField.SetToolTip(objitem.Name);
							}
						}

						//列表图标
						var deviceIconView = columnView.GetSubViewForIdentifier("deviceicon");
						if (deviceIconView != null)
						{
							// Device rows show the device's StatusRegularImage and Item rows their
							// own Image.
							deviceIconView.Hidden = objitem.ItemType == BusinessItemTypeEnum.Classify || objitem.ItemType == BusinessItemTypeEnum.Groups;
							if (!(deviceIconView.Hidden))
							{
								var deviceIconImageView = deviceIconView.ToObject<NSImageView>();
								if (objitem.ItemType == BusinessItemTypeEnum.Device)
								{
									deviceIconImageView.Image = objitem.Device.StatusRegularImage;
								}
								else
									deviceIconImageView.Image = objitem.Image;
							}
						}

						//设备名称
						var deviceNameView = columnView.GetSubViewForIdentifier("devicename");
						if (deviceNameView != null)
						{
							deviceNameView.Hidden = !isDevice;

							if (isDevice)
							{
								var deviceNameTextField = deviceNameView.ToObject<NSTextField>();
								deviceNameTextField.StringValue = objitem.Device.Name;
								deviceNameTextField.SetToolTip("");
							}
						}

						//备注或描述
						var deviceDescriptionView = columnView.GetSubViewForIdentifier("devicedescription");
						if (deviceDescriptionView != null)
						{
							deviceDescriptionView.Hidden = !isDevice;

							if (isDevice)
							{
								var deviceDescriptionTextField = deviceDescriptionView.ToObject<tbILabel>();
								deviceDescriptionTextField.NormalTextColor = ThemeColor.GrayTextColor;
								// The remark wins when it is not empty; otherwise the device's
								// StatusToolTip is shown.
								if (objitem.Device.Remark.IsNotEmpty())
									deviceDescriptionTextField.StringValue = string.Format("{0}", objitem.Device.Remark);
								else
									deviceDescriptionTextField.StringValue = objitem.Device.StatusToolTip;
							}
						}

						//电池
						var deviceBatteryView = columnView.GetSubViewForIdentifier("devicebattery");
						if (deviceBatteryView != null)
						{
							//影藏或显示视图
							deviceBatteryView.Hidden = !isDevice;

							if (isDevice)
							{
								var deviceBatteryImageView = deviceBatteryView.ToObject<NSImageView>();
								// Offline devices get no battery image or tooltip; an online
								// device at 75 shows "75%", and getBatteryImage gives null for 0.
								deviceBatteryImageView.Image = objitem.Device.IsOnline() ? getBatteryImage(objitem.Device.Battery, objitem.Device.IsBatteryCharging) : null;
								//tooltip
								deviceBatteryImageView.ToolTip = objitem.Device.IsOnline() ? String.Format("{0}%", objitem.Device.Battery) : "";
							}
						}

						//访问限制
						var deviceAccessLimitView = columnView.GetSubViewForIdentifier("accessstatus");
						if (deviceAccessLimitView != null)
						{
							var deviceAccessLimitImageView = deviceAccessLimitView.ToObject<NSImageView>();
							// The limit icon shows only for devices that need access
							// authorization.
							deviceAccessLimitImageView.Hidden = !isDevice || !objitem.Device.NeedAccessAuthorize;
							deviceAccessLimitImageView.Image = NSImageExtension.LocalImage("ic_limit.png");
							deviceAccessLimitImageView.ToolTip = "Common_biz_access_limit_tips".LocalBString();
							var deviceAccessLimitImageViewFrame = CGRect.Empty;
							// When the battery view exists, the limit icon sits 16 left of the
							// battery for online devices, or 22 from the cell's right edge when
							// offline and the battery is empty.
							if (deviceBatteryView != null)
							{
								if (objitem.Device.IsOnline())
								{
									deviceAccessLimitImageViewFrame = new CGRect(new CGPoint(deviceBatteryView.Frame.Left - 16, deviceAccessLimitImageView.Frame.Y), deviceAccessLimitImageView.Frame.Size);
								}
								else
									deviceAccessLimitImageViewFrame = new CGRect(new CGPoint(columnView.Frame.Width - 22, deviceAccessLimitImageView.Frame.Y), deviceAccessLimitImageView.Frame.Size);
								deviceAccessLimitImageView.Frame = deviceAccessLimitImageViewFrame;
							}
						}

						//设备状态
						var deviceStatus = columnView.GetSubViewForIdentifier("devicestatus");
						if (deviceStatus != null)
						{
							//影藏或显示视图
							deviceStatus.Hidden = !isDevice;

							var deviceStatusImageView = deviceStatus.ToObject<NSImageView>();
							if (isDevice)
							{
								NSImage image = null;
								AirMirror objMirror = objitem.Device.AirMirror;
								deviceStatusImageView.Animates = false;
								// Animates is reset first so a reused view stops animating; a
								// running mirror shows a dot, a connecting one an animated gif, a
								// failed one the disconnect picture, and any other status no
								// image.
								if (objMirror.IsRunning)
									image = NSImageExtension.LocalImage("ic_green_dot.png");
								else if (objMirror.Status == AirMirrorStatusEnum.Connect)
								{
									deviceStatusImageView.Animates = true;
									image = NSImageExtension.LocalGifImage("pic_connecting.gif", false);
								}
								else if (objMirror.Status == AirMirrorStatusEnum.Fail)
									image = NSImageExtension.LocalImage("pic_disconnect.png");


								deviceStatusImageView.Image = image;

								var deviceStatusImageViewFrame = CGRect.Empty;
								if (deviceAccessLimitView != null && deviceBatteryView != null)
								{
									// Online devices put the status icon 20 left of the battery,
									// offline ones 26 from the right edge; if the limit icon is
									// visible it goes 20 left of that instead, which is why the
									// limit icon is placed first.
									nfloat x = objitem.Device.IsOnline() ? deviceBatteryView.Frame.Left - 20 : columnView.Frame.Width - 26;
									if (!deviceAccessLimitView.Hidden)
									{
										x = deviceAccessLimitView.Frame.Left - 20;
									}
									deviceStatusImageViewFrame = new CGRect(new CGPoint(x, deviceStatusImageView.Frame.Y), deviceStatusImageView.Frame.Size);
									deviceStatusImageView.Frame = deviceStatusImageViewFrame;
								}

							}
						}

					}

				}
				return columnView;
			}
			catch (Exception ex)
			{
				// The cell is still returned after the warning, with whatever was filled so far.
				Log.Warning(ex.ToString(), "FileOutlineViewDelegate.GetView");
			}
			return columnView;
		}

		/// <summary>
		/// Groups and Classify rows get a title fitted to a 198-wide label, shortened from the
		/// slash-separated GroupName when the full name is too wide; Item and Device rows just hide
		/// the view.
		/// </summary>
		private void setGroupNameView(NSView subview,BusinessItem objitem)
		{
			//设备and默认是否是多态或禁用
			bool isHidden = objitem.ItemType == BusinessItemTypeEnum.Item
									|| objitem.ItemType == BusinessItemTypeEnum.Device;
			if (!isHidden)
			{
				var Label = subview.ToObject<tbILabel>();
				// The same 30 is passed to every width check below and added to the final label
				// width.
				int paddingW = 30;

				if (subview.Identifier.Compare("sf.groupname"))
				{
					Label.SetFrameSize(new CGSize(198, 18));
				}
				else
				{
					Label.SetFrameSize(new CGSize(198, 18));
				}

				// Origin reset to x 0 before measuring, so the label's previous position plays no
				// part in the fit.
				Label.SetFrameOrigin(new CGPoint(0, Label.Frame.Y));

				Label.StringValue = objitem.Name ?? objitem.Identifier;
				var labelWidth = (int)Label.Frame.Size.Width;

				// For GroupName "Sales/Northeast/Beijing" it tries that whole path, then
				// "Northeast/Beijing"; if still too wide it trims the middle part,
				// "Northeas.../Beijing" down to "Nort.../Beijing", cuts that part to "Nor", then
				// trims the last part, "Nor.../Beijin..." down to "Nor.../Beij...", stopping at
				// the first that fits.
				if (Label.AttributedStringValueWidth(paddingW) > labelWidth)
				{

					var groupsArray = objitem.GroupName.Split('/');

					if (groupsArray.Length > 1)
					{
						Label.Cell.LineBreakMode = NSLineBreakMode.Clipping;
						for (int i = 0; i < groupsArray.Length - 1; i++)
						{
							var name = string.Join("/", groupsArray, i, groupsArray.Length - i);

							Label.StringValue = name;

							if (Label.AttributedStringValueWidth(paddingW) <= labelWidth)
							{
								break;
							}

							if (i == groupsArray.Length - 2)
							{
								bool isDouble = false;
								while (true)
								{
									if (Label.AttributedStringValueWidth(paddingW) <= labelWidth)
									{
										break;
									}
									int index = groupsArray.Length - (isDouble ? 1 : 2);
									for (int j = groupsArray[index].Length - 1; j > 3; j--)
									{
										var name1 = groupsArray[index].Substring(0, j);
										if (isDouble)
										{
											name1 = String.Format("{0}.../{1}...", groupsArray[groupsArray.Length - 2], name1);
										}
										else
										{
											name1 = String.Format("{0}.../{1}", name1, groupsArray[groupsArray.Length - 1]);
										}

										Label.StringValue = name1;

										if (Label.AttributedStringValueWidth(paddingW) <= labelWidth)
										{
											break;
										}
										else if (j == 4 && !isDouble)
										{
											// At the shortest trim of the first pass, the stored
											// part is cut to three characters so the second pass
											// shows it as "Nor...".
											groupsArray[index] = groupsArray[index].Substring(0, j - 1);
										}
									}
									if (Label.AttributedStringValueWidth(paddingW) <= labelWidth)
									{
										break;
									}
									if (!isDouble)
									{
										isDouble = true;
									}
									else
									if (isDouble)
									{
										break;
									}
								}
							}
						}
					}
					else
					{
						// A single-part name is cut to a shorter prefix plus "...", "Headquarters"
						// giving "Headquarter..." down to "Head...", never under four characters.
						for (int i = groupsArray[0].Length - 1; i > 3; i--)
						{
							var name = String.Format("{0}...", groupsArray[0].Substring(0, i));

							Label.StringValue = name;

							if (Label.AttributedStringValueWidth(paddingW) <= labelWidth)
							{
								break;
							}
						}
					}
				}

				// The tooltip always carries the full Name, whatever was shown.
				Label.SetToolTip(objitem.Name);
				Label.SizeToFit();

				// The label is widened by 30 after SizeToFit, keeping its height at 18.
				Label.SetFrameSize(new CGSize(Label.Frame.Width + 30, 18));
				// 一二级目录判断
				if (objitem.ItemType == BusinessItemTypeEnum.Classify)
				{
					// Classify titles sit at x 0 in grey text; Groups titles are indented 8 in
					// black.
					Label.NormalTextColor = ThemeColor.GrayTextColor;
					subview.SetFrameOrigin(new CGPoint(0, subview.Frame.Y).ToInt());
				}
				else
				{
					Label.NormalTextColor = ThemeColor.BlackTextColor;
					subview.SetFrameOrigin(new CGPoint(8, subview.Frame.Y).ToInt());
				}
			}
			subview.Hidden = isHidden;
		}

		/// <summary>
		/// Draws a battery outline with a level bar 13 wide at full charge and adds the lightning
		/// image when charging; 0 gives null.
		/// </summary>
		private NSImage getBatteryImage(int battery, bool isBatteryCharging)
		{
			if (battery==0)
			{
				return null;
			}
			var objImage2 = NSImageExtension.LocalImage("ic_battery.png");
			var objImage1= new NSImage(objImage2.Size);
			var objImage3 = NSImageExtension.LocalImage("ic_lightning.png");

			var fromRect=CGRect.Empty;
			var toRect=CGRect.Empty;

		    // With an empty size nothing is drawn, and the blank image is still returned.
		    if (!objImage1.Size.IsEmpty)
			{
				objImage1.LockFocus();
				//原图
				fromRect=new CGRect(CGPoint.Empty, objImage2.Size);
				toRect=new CGRect(CGPoint.Empty, objImage2.Size);
                objImage2.DrawInRect(fromRect, toRect, NSCompositingOperation.SourceOver, 1f);

				//电池
				var b=battery/100f;
				// For 35, b is 0.35 and the bar is 4.55 wide; up to 0.2 takes the first colour, up
				// to 0.4 the second, anything above the third.
				var width=b*13;
				if (b<=0.2)
				{
					ImageHelper.NSColorFromRgb(239, 95, 95, 1).Set();
				}
				else if (b<=0.4 && b > 0.2)
				{
					ImageHelper.NSColorFromRgb(255,180,82, 1).Set();
				}
				else
				{
					ImageHelper.NSColorFromRgb(106, 218, 132, 1).Set();
				}
				NSBezierPath.FillRect(new CGRect(2.0f, 3.0f,width, 6f));

				//充电
				if (isBatteryCharging)
				{
					fromRect=new CGRect(6, 2, objImage3.Size.Width, objImage3.Size.Height);
					toRect=new CGRect(CGPoint.Empty, objImage3.Size);
                    objImage3.DrawInRect(fromRect, toRect, NSCompositingOperation.SourceOver, 1f);
				}

				objImage1.UnlockFocus();
			}

			// The two source images are disposed once drawn; only the composite is returned.
			objImage2.DisposeEx();
			objImage3.DisposeEx();

			return objImage1;
		}
	}
}
