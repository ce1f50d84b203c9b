/*
 * Table delegate for the device list, also used in the menu-bar popup. Both methods read rows from
 * a TBTableViewDataSourceForDevices. CoreGetRowView supplies the row view with its separator,
 * placeholder and group flags. GetViewForItem fills one cell per column by walking the reused
 * cell's subviews and showing, hiding, positioning and filling each one by its identifier. Refresh
 * rewrites just the name labels of an existing row. IsFromMenubar switches the compact layout with
 * task progress, and every failure is logged rather than thrown.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using System.Linq;
using CoreGraphics;
using System.Reflection;
using SeldeVia;

namespace GarroVik
{
	public class tbTableViewDelegateForMenubarDevices : tbTableViewDelegate
	{
		/// <summary>
		/// When true, running tasks and task descriptions change the layout: narrower labels,
		/// action buttons shifted left, and a progress bar shown.
		/// </summary>
		public bool IsFromMenubar { get; set; }

		/// <summary>
		/// Unlike the three-argument overload, this constructor assigns no _tableView itself, so
		/// Refresh relies on whatever the base constructor sets.
		/// </summary>
		public tbTableViewDelegateForMenubarDevices (NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange) : base(tableView)
		{
			this.SelectionDidChangeEvent = selectionDidChange;
		}

		public tbTableViewDelegateForMenubarDevices (NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange, EventHandler<ShouldSelectRowEventArg> selectionShouldChange) : base(tableView)
		{
			_tableView = tableView;
			this.SelectionDidChangeEvent = selectionDidChange;
			this.SelectionShouldChangeEvent = selectionShouldChange;
		}
		#region 设计rowview为自己能控制行为的样子
		/// <summary>
		/// 这个方法应该返回一个rowview，目前的rowview是nstableview重点wpointinview修改而来的，具体代码查看tablerowview，没有测试，应该不会引发问题。
		/// 只不过这个方法比较破坏原生方法，只有在所有列都调用完毕后才会调用一次这个方法，用来绘制这个rowview分割线，速度上会慢点。
		/// 这个方法已经经过排错判断，这个参数是从排在表列第一个开始判断。根据datasource里边的item作为真实的dev，进而判断一系列的相关东西如是否分割线等
		/// </summary>
		/// <returns>The get row view.</returns>
		/// <param name="tableView">Table view.</param>
		/// <param name="row">Row.</param>
		public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
		{
			// Kept outside the try, so a view made before an exception can still be returned.
			NSView view = null;
			try {
				if (tableView.DataSource == null) {
					return null;
				}
				TBTableViewDataSourceForDevices dataSource = tableView.DataSource as TBTableViewDataSourceForDevices;
				// Rows past the data source or past the table's current row count yield no row
				// view. The list can shrink between the request and this call.
				if (dataSource == null || row >= dataSource.Count) {
					return null;
				}
				if (row > tableView.RowCount - 1) {
					//换設備通知UI刷嘚頻率可能比主進程還快 崩潰日誌出現的場合已經是換了設備的行數也變少的情況下
					return null;
				}
				var dev = dataSource.Items [(int)row];

				//获取到目标元素后，就判断是否是分组元素用来确定目标view的标识
				string rowIdentifier = dev.DeviceID;
				//新建一行返回，这一行是我自己重新定义的
				TBTableRowView tableRowView = null;
				// Row views are reused under the device's ID as identifier, so each device keeps
				// its own recycled view. A brand-new TBTableRowView is created when none is
				// cached.
				view = tableView.MakeView (rowIdentifier, tableView);

				if (view == null) {
					//如果为空则创建一个TBTableRowView
					tableRowView = new TBTableRowView();
					view = tableRowView;
				} else {
					tableRowView = view as TBTableRowView;
				}
				//设置是否需要重新绘制
				tableRowView.Reset ();

				//为了防止出现bug将所有龌龊的判断全放在这里处理,排开不需要分割线的特列
				var index = dataSource.Items.FindIndex (a => a.DeviceID.Compare (dev.DeviceID));
				var lastinedex = dataSource.Items.FindLastIndex (a => a.TransferFrom == dev.TransferFrom);
				if (index == lastinedex && index != (dataSource.Items.Count - 1)) {
					tableRowView.DrawBottomLine = true;
				} 

				//针对其他提示样式进行
				if(dev.DeviceID.Compare("#nearbys_none#") || dev.DeviceID.Compare("#devices_none#")) {//这个使用特殊cell
					tableRowView.AllowsDrawBackground = true;
					tableRowView.IsCustomRow = true;
					tableRowView.CustomBackgroundColor = ThemeColor.White;
				}

				tableRowView.IsGroupRow = dev.IsGroupRow;
				// Stamping the identifier lets a later MakeView call with the same device ID find
				// this view again.
				view.Identifier = rowIdentifier;
			} catch(Exception ex) {
				Log.Warning(ex , "CoreGetRowView");
			}
			if (view == null) {
				return null;
			}
			return view as TBTableRowView;
		}

		/// <summary>
		/// Replaces the "image_guid" view's draw items with the single empty-nearby image and
		/// redraws it. The view must be a tbDrawItemsImage.
		/// </summary>
		private void setNotNearbysGuid(NSView view)
		{
			var drawImage = view as tbDrawItemsImage;
			drawImage.Reset();
			drawImage.DrawItems.Add(new DrawControl {
				Content = NSImageExtension.LocalImage("popup_nearby_nodevice.png"),
				DrawType = DrawControlTypeEnum.Image
			});
			drawImage.NeedsDisplay = true;
			drawImage.RebindCursor();
		}

		/// <summary>
		/// Same as above, but with the image for an empty list of the user's own devices.
		/// </summary>
		private void setNotDevicesGuid(NSView view)
		{
			var drawImage = view as tbDrawItemsImage;
			drawImage.Reset();
			drawImage.DrawItems.Add(new DrawControl {
				Content = NSImageExtension.LocalImage("popup_my_nodevice.png"),
				DrawType = DrawControlTypeEnum.Image
			});
			drawImage.NeedsDisplay = true;
			drawImage.RebindCursor();
		}

		public void Refresh(AirDevice device)
		{
			// A device that is no longer in the list (FindIndex gives -1) has no row to refresh.
			var index = (nint)(_tableView.DataSource as TBTableViewDataSourceForDevices).Items.FindIndex (a => a.DeviceID.Compare (device.DeviceID));
			if (index < 0) {
				return;
			}
			// Only the "index" and "name" labels inside the "menu_device" cell are rewritten.
			// Images, buttons and the rest of the row keep their current state.
			var rowView = _tableView.MakeRowView (index, true);
			if (rowView != null) {
				foreach (NSView subV in rowView.Subviews) {
					if (subV.Identifier.Compare ("menu_device")) {
						foreach (NSView subSubV in subV.Subviews) {
							if (subSubV.Identifier.Compare ("index")) {
								subSubV.ToObject<NSTextField> ().StringValue = device.Name;
								subSubV.ToObject<NSTextField> ().SizeToFit ();
							} else if (subSubV.Identifier.Compare ("name")) {
								subSubV.ToObject<tbILabel> ().StringValue = device.DisplayName;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// 以nstabview的属性为基础开始画tableview
		/// 这个会不会遍历所有的都会调用一次。绝对的
		/// </summary>
		/// <returns>The for item.</returns>
		/// <param name="tableView">Table view.</param>
		/// <param name="tableColumn">Table column.这个列就是每次调用的参数，会主动调用当前table中column，有几个column就触发几次，例如菜单栏中的leftview列只有一个，所以会触发一次</param>
		/// <param name="row">Row.这个row是每次调用的参数，会主动帮你循环数据总数，比如这个是菜单栏中的leftview中，数据数量为20个，就会一共触发20次下边方法</param>
		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSTableCellView cellView = null;
			try {
				if (tableView.DataSource == null) {
					return null;
				}
				TBTableViewDataSourceForDevices dataSource = tableView.DataSource as TBTableViewDataSourceForDevices;
				// A row beyond the data source's count gets no cell.
				if(row >= dataSource.Count) {
					return null;
				}
				// Native objects autoreleased while the cell is configured are released at the end
				// of this block.
				using (new NSAutoreleasePool ()) {
					AirDevice dev = dataSource.Items [(int)row];
					AirFriend friendDev = null;
					// Never set to true in this method, so every label and button is configured in
					// its unselected state.
					bool isSelectedRow = false;
					if (dev.TransferFrom == AirTransferFrom.Friend) {
						friendDev = dev as AirFriend;
					}
					//处理分组
					if (dev.IsGroupRow) {
						cellView = tableView.MakeView (tableView.Identifier, tableView) as NSTableCellView;
						foreach (NSView item in cellView.Subviews) {
							if (item.Identifier.IsNotEmpty ()) {
								item.Hidden = !item.Identifier.Compare ("index");
								if (String.Compare (item.Identifier, "index", true) == 0) {
									var label = item as NSTextField;
									label.StringValue = dev.Name;
									label.TextColor = ThemeColor.GroupTextColor;
									label.SizeToFit ();
								}
							}
						}
					} else {
						if (tableColumn.Identifier == null) {
							return null;
						}
						cellView = tableView.MakeView (tableColumn.Identifier, tableView) as NSTableCellView;
						if (cellView != null) {
							// A progress value other than -1 marks a running task. The description
							// alone is enough to show the task line. Outside the menu bar both
							// flags are false, so the task views stay hidden and the normal device
							// line shows.
							var isTask = IsFromMenubar && dev.TaskProgressValue != -1;
							var hasTaskDesc = IsFromMenubar && (isTask || !dev.TaskDescription.IsEmpty ());
							cellView.Identifier = tableColumn.Identifier;
							var subIdentidier = tableColumn.Identifier;
							switch (subIdentidier) 
							{
							case "menu_device":
								{
									// Placeholder rows hide everything except "image_guid", which
									// draws the matching empty-list image.
									if (dev.DeviceID.Compare("#nearbys_none#") || dev.DeviceID.Compare("#devices_none#")) {
										foreach (NSView item in cellView.Subviews) {
											item.Hidden = !item.Identifier.Compare ("image_guid");
											if(item.Identifier.Compare("image_guid")) {
												if(dev.DeviceID.Compare("#nearbys_none#")) {
													setNotNearbysGuid(item);
												} else {
													setNotDevicesGuid(item);
												}
											}
										}
										break;
									} else {
										// Each subview is matched by its identifier. Any
										// identifier not listed falls to the default branch and is
										// hidden.
										foreach (NSView subV in cellView.Subviews) {
											if (subV.Identifier.IsNotEmpty()) {
												subIdentidier = subV.Identifier;
												switch (subIdentidier) {
												case "name":
													{
														subV.Hidden = !dev.IsValid;
														var nameL = subV.ToObject<tbILabel> ();
														nameL.NormalTextColor = ThemeColor.Black;
														nameL.SelectedTextColor = ThemeColor.White;
														nameL.IsSelected = isSelectedRow;
														nameL.StringValue = dev.DisplayName;
														if (IsFromMenubar) {
															// In task mode the label loses 32 points (173 down
															// to 141). The "action_vnc", "action_file" and
															// "action_add" buttons below move left by the same
															// 32 points to keep the row aligned.
															subV.SetFrameSize(new CGSize(isTask ? 141 : 173, subV.Frame.Height));
														}
													}
													break;
												case "deviceimage":
													{
														subV.Hidden = false;
														subV.ToolTip = string.Empty;
														if (dev.TransferFrom == AirTransferFrom.Transfer) {;
															if (dev.DeviceType == AirDeviceType.iOS) {
																//不用显示顶底菜单状态  -> 设备名旁显示boxIP
																subV.ToObject<NSImageView> ().Image = dev.StatusRegularImage;
																subV.ToolTip = "";
															} else if (dev.DeviceID.Compare("#bind.device#")) {
																//ios 添加设备
																subV.ToObject<NSImageView>().Image = NSImageExtension.LocalImage("ic_add_device.png");
																subV.ToolTip = "";
															} else {
																subV.ToObject<NSImageView> ().Image = dev.StatusRegularImage;
																subV.ToolTip = dev.StatusToolTip;
															}
														} else {
															// A default round avatar is set first, so a reused
															// cell does not keep the previous row's image unless
															// a later step replaces it. A valid avatar file
															// takes its place, and otherwise the helper is
															// handed the view to fill.
															subV.ToObject<NSImageView>().Image = ImageHelper.GetRoundImage (ResourcesHelper.GetImage ("icon_person_40.png"),dev.DisConnected);
															if (dev.AvatarFile.IsValidImageFile()) {
																subV.ToObject<NSImageView>().Image = ImageHelper.GetRoundImage (dev.AvatarFile.ToImage (false),dev.DisConnected);
															} else {
																WinHelper.GetAvatarToImageView (subV, dev,null);
															}
														}
														break;
													}
												case "icon_small":
													{
														// The small badge shows only for valid devices.
														// Nearby devices get a PC or mobile icon. WAN
														// devices get a cloud icon when linked, and only if
														// they are transfer devices or do not use Wi-Fi.
														// Every other case hides the badge.
														if (dev.IsValid) {
															subV.Hidden = false;
															if (dev.TransferFrom == AirTransferFrom.Nearby) {
																subV.ToObject<NSImageView> ().Image = ResourcesHelper.GetImage (dev.IsPC ? "icon_pc_small" : "icon_mobile_small");
															} else if(dev.Status == AirDeviceStatus.Wan) {
																if((dev.TransferFrom == AirTransferFrom.Transfer)  ||!dev.NetOption.UseWiFi) {
																	if (dev.IsLinked) {
																		subV.ToObject<NSImageView> ().Image = ResourcesHelper.GetImage ("icon_cloud");
																	} else {
																		subV.Hidden = true;
																	}
																} else {
																	subV.Hidden = true;
																}
															} else {
																subV.Hidden = true;
															}
														} else {
															subV.Hidden = true;
														}
														break;
													}
												case "mobile":
													{
														// This line and "taskstatus" trade places. For a
														// valid device exactly one of them is visible,
														// depending on hasTaskDesc.
														subV.Hidden = hasTaskDesc || !dev.IsValid;
														var phoneL = subV.ToObject<tbILabel> ();
														phoneL.NormalTextColor = ThemeColor.GrayTextColor;
														phoneL.SelectedTextColor = ThemeColor.White;
														phoneL.IsSelected = isSelectedRow;
														// Transfer rows start the text at x 77 and all other
														// rows at x 64.
														subV.SetFrameOrigin (new CGPoint (dev.TransferFrom== AirTransferFrom.Transfer?77:64, subV.Frame.Y));
														if (dev.TransferFrom == AirTransferFrom.Transfer) {
															if (dev.DeviceType == AirDeviceType.iOS) {
																// iOS transfer devices show an HTTP address built
																// from their IP and port 8888. The text is empty
																// when there are no network options.
																phoneL.StringValue = dev.NetOption == null ? "" : string.Format ("http://{0}:{1}", dev.NetOption.IPAddress, "8888");
															} else {
																//不用显示二维码  -> 设备名旁显示boxIP
																subV.ToObject<tbILabel> ().StringValue = dev.StatusToolTip;
															}
														} else if(dev.TransferFrom == AirTransferFrom.Nearby)
														{
															subV.ToObject<tbILabel> ().StringValue = dev.DisplayDescription;
														}
														else {
															subV.ToObject<tbILabel> ().StringValue = dev.Mail;
														}
													}
													break;
												case "imgstate":
													{
														if (dev.TransferFrom == AirTransferFrom.Transfer) {
															if(dev.DeviceType == AirDeviceType.iOS) {
																(subV as NSImageView).Image = ResourcesHelper.GetImage("icon_online.png");
															} else {
																// A status outside these four cases leaves whatever
																// image the reused view already had.
																switch (dev.Status) {
																case AirDeviceStatus.Lan:
																case AirDeviceStatus.Wan:
																	(subV as NSImageView).Image = ResourcesHelper.GetImage("icon_online.png");
																	break;
																case AirDeviceStatus.OffLine:
																case AirDeviceStatus.Default:
																	(subV as NSImageView).Image = ResourcesHelper.GetImage("icon_offline.png");
																	break;
																}
															}
															subV.Hidden = hasTaskDesc || !dev.IsValid;
														} else {
															//不用显示状态  -> 设备名旁显示boxIP
															subV.Hidden = true;
														}
														break;
													}
												case "TipCountOfSMS":
												case "TipCountOfFileTransfer":
												case "TipCountOfCall":
												case "TipCountOfNotify":
													{
														// The identifier doubles as a property name on the
														// device, read by reflection as an int. When the
														// property exists, only the count decides
														// visibility, overriding the task/validity result
														// just set. For example, TipCountOfSMS = 3 shows a
														// count image, while 0 hides the view and clears the
														// image.
														subV.Hidden = isTask || !dev.IsValid;
														PropertyInfo sourceProperty = dev.GetType().GetProperty(subV.Identifier);
														if (sourceProperty != null) {
															int tipCount = (int)sourceProperty.GetValue(dev, null);
															subV.Hidden = tipCount == 0;
															if (tipCount > 0) {
																(subV as NSImageView).Image = ImageHelper.GetTipCountImage (tipCount);
															} else {
																(subV as NSImageView).Image = null;
															}
														}
														break;
													}
												case "action_delete":
													{
														subV.Hidden = true;
														subV.ToObject<tbIView>().IsButton = true;
														subV.ToObject<tbIView>().IsSelected = isSelectedRow;
														subV.ToObject<tbIView>().NormalImage = ResourcesHelper.GetImage("deleteitem-unselected.png");
														subV.ToObject<tbIView>().SelectedImage =  ResourcesHelper.GetImage("deleteitem-selected.png");
														// The handler is removed before it is added, so a
														// recycled cell never ends up with duplicate
														// subscriptions. The same pattern is used for every
														// action button below.
														subV.ToObject<tbIView>().Activated -= Activated;
														subV.ToObject<tbIView>().Activated += Activated;
														break;
													}
												case "action_task_delete":
													{
														// The task-cancel button appears only while a task
														// is running. The plain delete button above is
														// always hidden here.
														subV.Hidden = !isTask ;
														subV.ToObject<tbIView>().IsButton = true;
														subV.ToObject<tbIView>().IsSelected = isSelectedRow;
														subV.ToObject<tbIView>().NormalImage = ResourcesHelper.GetImage("icon_action_delete.png");
														subV.ToObject<tbIView>().SelectedImage =  ResourcesHelper.GetImage("icon_action_delete-h.png");
														subV.ToObject<tbIView>().Activated -= Activated;
														subV.ToObject<tbIView>().Activated += Activated;
														break;
													}
												case "action_vnc":
													subV.Hidden = true;
													subV.ToObject<tbIView>().IsButton = true;
													subV.ToObject<tbIView>().IsSelected = isSelectedRow;
													subV.ToObject<tbIView>().NormalImage = ResourcesHelper.GetImage("menubar_airmirror.png");
													subV.ToObject<tbIView>().SelectedImage = ResourcesHelper.GetImage("menubar_airmirror.png");
													if (IsFromMenubar) {
														subV.SetFrameOrigin (new CGPoint (isTask?204:236, subV.Frame.Y));
													}
													subV.ToObject<tbIView>().Activated -= Activated;
													subV.ToObject<tbIView>().Activated += Activated;
													break;
												case "action_file":
													subV.Hidden = true;
													subV.ToObject<tbIView>().IsButton = true;
													subV.ToObject<tbIView>().IsSelected = isSelectedRow;
													subV.ToObject<tbIView>().NormalImage = ResourcesHelper.GetImage("menubar_file.png");
													subV.ToObject<tbIView>().SelectedImage = ResourcesHelper.GetImage("menubar_file.png");
													if (IsFromMenubar) {
														subV.SetFrameOrigin (new CGPoint (isTask?236:268, subV.Frame.Y));
													}
													subV.ToObject<tbIView>().Activated -= Activated;
													subV.ToObject<tbIView>().Activated += Activated;
													break;
												case "action_add":
													{
														subV.Hidden = true;
														// A device that is already a friend shows the
														// success image and is not clickable.
														subV.ToObject<tbIView>().IsButton = !dev.IsFriend;
														subV.ToObject<tbIView>().IsSelected = isSelectedRow;
														if (dev.IsFriend) {
															subV.ToObject<tbIView>().NormalImage = ResourcesHelper.GetImage("menubar_add_success.png");
															subV.ToObject<tbIView>().SelectedImage = ResourcesHelper.GetImage("menubar_add_success.png");
														} else {
															subV.ToObject<tbIView>().NormalImage = ResourcesHelper.GetImage("menubar_add.png");
															subV.ToObject<tbIView>().SelectedImage = ResourcesHelper.GetImage("menubar_add.png");
														}
														if (IsFromMenubar) {
															subV.SetFrameOrigin (new CGPoint (isTask?204:236, subV.Frame.Y));
														}
														subV.ToObject<tbIView>().Activated -= Activated;
														subV.ToObject<tbIView>().Activated += Activated;
														break;
													}
												case "friend_status":
													{
														// The status shows only for friends awaiting
														// verification. After sizing to fit, it is
														// right-aligned 6 points from the cell edge. For
														// example, a cell 300 wide and a label 60 wide put
														// the label at x 234.
														subV.Hidden = friendDev == null || !friendDev.IsVerifying;
														if (friendDev == null) {
															break;
														}
														var statusLabel = subV.ToObject<tbILabel> ();
														statusLabel.StringValue = friendDev.IsVerifying ? ResourcesHelper.GetString ("Transfer_Friend_Verifying") : string.Empty;
														statusLabel.NormalTextColor = ThemeColor.GrayTextColor;
														statusLabel.SelectedTextColor = ThemeColor.White;
														statusLabel.IsSelected = isSelectedRow;
														subV.ToObject<tbILabel> ().SizeToFit ();
														subV.SetFrameOrigin (new CGPoint (cellView.Frame.Width - subV.Frame.Width - 6, subV.Frame.Y));
													}
													break;
												case "index":
												case "progress":
													{
														subV.Hidden = true;
													}
													break;
												case "imgprogress":
													{
														// The bar is visible only for a running task. Its
														// value is updated only then, while its colors are
														// reset every time.
														subV.Hidden = !isTask;
														if (isTask) {
															(subV as tbProgressbarImageView).ProgressValue = dev.TaskProgressValue;
														}
														(subV as tbProgressbarImageView).BackGroundColor = ImageHelper.NSColorFromRgb (202, 202, 202);
														(subV as tbProgressbarImageView).ProgressColor = ImageHelper.NSColorFromRgb (81, 184, 36);
													}
													break;
												case "taskstatus":
													{
														subV.Hidden = !hasTaskDesc;
														var taskLabel = subV.ToObject<tbILabel> ();
														taskLabel.NormalTextColor = ThemeColor.GrayTextColor;
														taskLabel.SelectedTextColor = ThemeColor.White;
														taskLabel.IsSelected = isSelectedRow;
														taskLabel.StringValue = dev.TaskDescription;
														if (IsFromMenubar) {
															subV.SetFrameSize(new CGSize(isTask ? 141 : 173, subV.Frame.Height));
														}
													}
													break;
												default:
													subV.Hidden = true;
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
				}
			} catch (Exception e) {
				Log.Warning(e,"TBTableViewDelegateForDevices.GetViewForItem");
			}
			return cellView;
		}

		#endregion
	}
}
