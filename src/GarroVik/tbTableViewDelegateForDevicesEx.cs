/*
 * Fills the device list table from a TBTableViewDataSourceForDevices, one AirDevice per row.
 * AppKit first gets the row container from CoreGetRowView, keyed by DeviceID, and then gets a cell
 * per column from GetViewForItem. Group rows reuse a cell named after the table and show only a
 * heading, while ordinary rows fill only the "device" column. Cells come back recycled with the
 * previous device's state, so each named subview is matched by Identifier and has its image, text
 * and visibility set. Both callbacks log any exception and return what they built, often null.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using SeldeVia;
using System.Reflection;

namespace GarroVik
{
    /// <summary>
    /// Table delegate for device rows; the selection event, the row-view hook and the Activated
    /// handler it uses come from tbTableViewDelegate.
    /// </summary>
    public class tbTableViewDelegateForDevicesEx : tbTableViewDelegate
    {

        public tbTableViewDelegateForDevicesEx (NSTableView tableView) : base(tableView)
        {

        }

        /// <summary>
        /// Binds the table through the other constructor, then stores the selection handler in the
        /// base SelectionDidChangeEvent.
        /// </summary>
        public tbTableViewDelegateForDevicesEx(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange) : this(tableView)
        {
            SelectionDidChangeEvent = selectionDidChange;
        }

        /// <summary>
        /// Supplies the row container. It returns null, so AppKit uses its default row view, when
        /// there is no data source, when the source is not a TBTableViewDataSourceForDevices, or
        /// when row is past either the list's count or the table's row count, which can differ
        /// until the table is reloaded.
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
                
                var dataSource = tableView.DataSource as TBTableViewDataSourceForDevices;
                if (dataSource == null || row >= dataSource.Count || row >= tableView.RowCount)
                {
                    return null;
                }

                var device = dataSource.Items[(int)row];

                // DeviceID doubles as the reuse identifier, so MakeView only hands back a queued
                // row view that last showed this same device.
                string identifier = device.DeviceID;
                TBTableRowView rowView = null;

                // A view that exists but is not a TBTableRowView leaves rowView null, so Reset
                // throws; the catch logs it and the final as-cast returns null.
                view = tableView.MakeView(identifier, tableView);
                if (view == null)
                {
                    rowView = new TBTableRowView();
                    view = rowView;

                }
                else
                {
                    rowView = view as TBTableRowView;
                }

                // Reset runs before the group flags, so the flags set next are the last word on
                // this row's styling.
                rowView.Reset();
                // Group rows get the group background and IsGroupRow, so headings are drawn
                // differently from device rows.
                rowView.DrawGroupBackground = device.IsGroupRow;

                ((TBTableRowView)view).IsGroupRow = device.IsGroupRow;
                ((TBTableRowView)view).Identifier = identifier;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
            }

            // If the exception came after view was assigned, that partly configured view is still
            // returned.
            if (view == null)
            {
                return null;
            }

            return view as TBTableRowView;
        }

        /// <summary>
        /// Builds the cell for one column of one device row. It returns whatever cell MakeView
        /// produced, even if an exception stopped its setup halfway. It returns null when the
        /// source is of another type, when the row is past the list, or when no template matches.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            NSTableCellView rowView = null;
            try
            {
                var dataSource = tableView.DataSource as TBTableViewDataSourceForDevices;
                if (dataSource == null || row >= dataSource.Count)
                {
                    return null;
                }

                // Drains the autoreleased native objects created while this cell is configured, at
                // the end of the block instead of at the end of the run loop pass.
                using (new NSAutoreleasePool())
                {
                    var device = dataSource.Items[(int)row];

                    if (device.IsGroupRow)
                    {
                        // Group headings use the table's own Identifier as the cell template; if
                        // no cell is registered under it the cast yields null, Subviews throws and
                        // the result is null.
                        rowView = (NSTableCellView)tableView.MakeView(tableView.Identifier, tableView);
                        foreach (var subview in rowView.Subviews)
                        {
                            // Subviews without an Identifier are left exactly as the template laid
                            // them out.
                            if (subview.Identifier.IsNotEmpty())
                            {
                                // Matched case-insensitively, so "Index" also receives the group
                                // name; SizeToFit then fits the label to that text.
                                if (string.Compare(subview.Identifier, "index", true) == 0)
                                {
                                    ((NSTextField)subview).StringValue = device.Name;
                                    ((NSTextField)subview).TextColor = ThemeColor.GroupTextColor;
                                    ((NSTextField)subview).SizeToFit();
                                    subview.Hidden = false;
                                }
                                else
                                {
                                    // Every other named subview is hidden, so a recycled device
                                    // cell shows only the heading.
                                    subview.Hidden = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A column without an identifier has no template to make, so no cell is
                        // returned.
                        if (tableColumn.Identifier == null)
                        {
                            return null;
                        }

                        rowView = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, tableView);

                        if (rowView != null)
                        {
                            // Valid nearby devices append their description in parentheses, so
                            // DisplayName "Tab" with DisplayDescription "idle" shows as "Tab
                            // (idle)"; all other devices show DisplayName alone.
                            string nameStatus = device.DisplayName;
                            if (device.IsValid && device.TransferFrom == AirTransferFrom.Nearby)
                            {
                                nameStatus += string.Format(" ({0})", device.DisplayDescription);
                            }

                            // Only the "device" column is filled; a cell made for any other column
                            // comes back untouched.
                            switch (tableColumn.Identifier)
                            {
                                case "device":
                                    {
                                        foreach (var subview in rowView.Subviews)
                                        {
                                            if (subview.Identifier.IsNotEmpty())
                                            {
                                                switch (subview.Identifier)
                                                {
                                                    case "name":
                                                        subview.Hidden = false;
                                                        ((tbILabel)subview).NormalTextColor = ThemeColor.Black;
                                                        ((tbILabel)subview).SelectedTextColor = ThemeColor.White;
                                                        ((tbILabel)subview).StringValue = nameStatus;
                                                        break;
                                                    case "deviceimage":
                                                        subview.Hidden = false;
                                                        subview.ToolTip = string.Empty;
                                                        // Invalid devices get a fixed icon chosen from type
                                                        // and ID, and skip the status and avatar logic
                                                        // below.
                                                        if (!device.IsValid)
                                                        {
                                                            string imageName = string.Empty;
                                                            if (device.DeviceType == AirDeviceType.iOS)
                                                            {
                                                                imageName = "icon_device_online.png";
                                                            }
                                                            // Tested after the iOS check, so the bind
                                                            // placeholder's add icon wins even for an iOS
                                                            // device; any other invalid device passes an empty
                                                            // name to GetImage.
                                                            if (device.DeviceID.Compare("#bind.device#"))
                                                            {
                                                                imageName = "ic_add_device.png";
                                                            }
                                                            var view = (NSImageView)subview;
                                                            if (view.Image != null)
                                                            {
                                                                // The previous image is released before it is
                                                                // replaced, since the recycled cell may still hold
                                                                // another device's icon.
                                                                view.Image.Dispose();
                                                            }
                                                            view.Image = ResourcesHelper.GetImage(imageName);
                                                            // continue goes straight to the next subview,
                                                            // skipping the TransferFrom switch meant for valid
                                                            // devices.
                                                            continue;
                                                        }

                                                        switch (device.TransferFrom)
                                                        {
                                                            // Transfer devices show their status image; only
                                                            // non-iOS devices other than the bind placeholder
                                                            // also get the status tooltip.
                                                            case AirTransferFrom.Transfer:
                                                                if (device.DeviceType == AirDeviceType.iOS)
                                                                {
                                                                    ((NSImageView)subview).Image = device.StatusRegularImage;
                                                                    subview.ToolTip = "";
                                                                    break;
                                                                }

                                                                if (device.DeviceID.Compare("#bind.device#"))
                                                                {
                                                                    ((NSImageView)subview).Image = NSImageExtension.LocalImage("ic_add_device.png");
                                                                    subview.ToolTip = "";
                                                                    break;
                                                                }

                                                                ((NSImageView)subview).Image = device.StatusRegularImage;
                                                                subview.ToolTip = device.StatusToolTip;
                                                                break;
                                                            // Peer devices start from a generic person icon,
                                                            // then show the avatar file rounded when it is a
                                                            // valid image; otherwise loading the avatar is left
                                                            // to WinHelper.
                                                            case AirTransferFrom.Nearby:
                                                            case AirTransferFrom.StunMAC:
                                                                ((NSImageView)subview).Image = ResourcesHelper.GetImage("icon_person.png");
                                                                if (device.AvatarFile.IsValidImageFile())
                                                                {
                                                                    ((NSImageView)subview).Image = ImageHelper.GetRoundImage(device.AvatarFile.ToImage(false));
                                                                }
                                                                else
                                                                {
                                                                    WinHelper.GetAvatarToImageView(subview, device, null);
                                                                }
                                                                break;
                                                            // Other sources keep whatever image the recycled
                                                            // cell already held.
                                                            default:
                                                                break;
                                                        }
                                                        break;
                                                    case "icon_small":
                                                        {
                                                            // Each break inside this block leaves the switch and
                                                            // skips the final Hidden = true, so the icon stays
                                                            // visible only when a branch sets an image: nearby
                                                            // devices get a PC or mobile icon by IsPC, and Wan
                                                            // devices get the cloud icon when linked, unless
                                                            // they come from outside Transfer and use WiFi.
                                                            if (device.IsValid)
                                                            {
                                                                subview.Hidden = false;

                                                                var image = (NSImageView)subview;
                                                                if (image.Image != null)
                                                                {
                                                                    image.Image.Dispose();
                                                                }

                                                                if (device.TransferFrom == AirTransferFrom.Nearby)
                                                                {
                                                                    image.Image = ResourcesHelper.GetImage(device.IsPC ? "icon_pc_small" : "icon_mobile_small");
                                                                    break;
                                                                }
                                                                else if (device.Status == AirDeviceStatus.Wan)
                                                                {
                                                                    if (device.TransferFrom != AirTransferFrom.Transfer && device.NetOption.UseWiFi)
                                                                    {
                                                                        subview.Hidden = true;
                                                                        break;
                                                                    }
                                                                    else if (device.IsLinked)
                                                                    {
                                                                        image.Image = ResourcesHelper.GetImage("icon_cloud");
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            // Reached by invalid devices, unlinked Wan devices,
                                                            // and valid devices that are neither nearby nor Wan.
                                                            subview.Hidden = true;
                                                        }
                                                        break;
                                                    // These four badges share one path: the subview's
                                                    // Identifier is also the name of an AirDevice
                                                    // property that holds the count.
                                                    case "TipCountOfSMS":
                                                    case "TipCountOfNotify":           // 消息
                                                    case "TipCountOfCall":         // 电话
                                                    case "TipCountOfFileTransfer":     // 传文件
                                                        {
                                                            subview.Hidden = true;
                                                            // Looked up on the device's runtime type; when no
                                                            // property has that name the badge simply stays
                                                            // hidden.
                                                            var prop = device.GetType().GetProperty(subview.Identifier);
                                                            if (prop != null)
                                                            {
                                                                // The property must be declared int, because the
                                                                // boxed value is unboxed directly; any other type
                                                                // throws here, and the outer catch then leaves the
                                                                // remaining subviews of this cell unset.
                                                                int ret = (int)prop.GetValue(device, null);
                                                                // A count of 3 shows the badge with
                                                                // GetTipCountImage(3); a count of 0 hides it and
                                                                // clears its image.
                                                                subview.Hidden = ret == 0;
                                                                if (ret > 0)
                                                                {
                                                                    (subview as NSImageView).Image = ImageHelper.GetTipCountImage(ret);
                                                                }
                                                                else
                                                                {
                                                                    (subview as NSImageView).Image = null;
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    // The nearby badge is read from the device's socket
                                                    // instead of by reflection, and only nearby devices
                                                    // can show it.
                                                    case "TipCountOfNearby":
                                                        {
                                                            subview.Hidden = true;
                                                            if (device.TransferFrom == AirTransferFrom.Nearby)
                                                            {
                                                                // A device without a socket counts as 0, which keeps
                                                                // the badge hidden.
                                                                int ret = device.Socket == null ? 0 : device.Socket.TipCountOfNearby;
                                                                subview.Hidden = ret == 0;
                                                                if (ret > 0)
                                                                {
                                                                    (subview as NSImageView).Image = ImageHelper.GetTipCountImage(ret);
                                                                }
                                                                else
                                                                {
                                                                    (subview as NSImageView).Image = null;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                (subview as NSImageView).Image = null;
                                                            }
                                                        }
                                                        break;
                                                    case "action_delete":
                                                        {
                                                            // For a tbIView the delete images and click handler
                                                            // are given only to valid Nearby or StunMAC devices;
                                                            // a plain NSButton always gets them.
                                                            subview.Hidden = true;
                                                            if (subview.IsEqualOrSubclassOf<tbIView>())
                                                            {
                                                                var tbimage = subview as tbIView;
                                                                // Cleared first so a cell recycled from a deletable
                                                                // device does not stay clickable; old images are
                                                                // disposed and nulled for the same reason.
                                                                tbimage.IsButton = false;
                                                                if (tbimage.NormalImage != null)
                                                                {
                                                                    tbimage.NormalImage.Dispose();
                                                                }
                                                                if (tbimage.SelectedImage != null)
                                                                {
                                                                    tbimage.SelectedImage.Dispose();
                                                                }
                                                                tbimage.NormalImage = null;
                                                                tbimage.SelectedImage = null;

                                                                switch (device.TransferFrom)
                                                                {
                                                                    case AirTransferFrom.Nearby:
                                                                    case AirTransferFrom.StunMAC:
                                                                        if (device.IsValid)
                                                                        {
                                                                            tbimage.IsButton = true;
                                                                            tbimage.NormalImage = ResourcesHelper.GetImage("icon_delete.png");
                                                                            tbimage.SelectedImage = ResourcesHelper.GetImage("icon_delete-h.png");
                                                                        }
                                                                        break;
                                                                    default:
                                                                        break;
                                                                }

                                                                // Non-deletable rows stop here without subscribing.
                                                                if (!tbimage.IsButton)
                                                                {
                                                                    break;
                                                                }

                                                                // Removing before adding keeps a reused cell from
                                                                // carrying the handler twice, so one click raises
                                                                // Activated once.
                                                                tbimage.Activated -= Activated;
                                                                tbimage.Activated += Activated;
                                                            }
                                                            else if (subview.IsEqualOrSubclassOf<NSButton>())
                                                            {
                                                                var button = subview as NSButton;

                                                                var image = (subview as NSButton).Image;
                                                                if (image != null)
                                                                {
                                                                    image.Dispose();
                                                                }
                                                                button.Image = ResourcesHelper.GetImage("icon_delete.png");
                                                                button.Activated -= Activated;
                                                                button.Activated += Activated;
                                                            }
                                                        }
                                                        break;
                                                    // The index label belongs to group headings only.
                                                    case "index":
                                                        {
                                                            subview.Hidden = true;
                                                        }
                                                        break;
                                                    // A green dot marks a device whose AirMirror is
                                                    // running; otherwise the view is hidden and its
                                                    // image is left in place.
                                                    case "isrunning":
                                                        var running = subview as NSImageView;
                                                        if (device.AirMirror.IsRunning)
                                                        {
                                                            if (running.Image != null)
                                                            {
                                                                running.Image.Dispose();
                                                            }
                                                            running.Image = NSImageExtension.LocalImage("ic_green_dot.png");
                                                        }
                                                        running.Hidden = !device.AirMirror.IsRunning;
                                                        break;
                                                    // Any unrecognised named subview is hidden, so
                                                    // nothing from another template shows up in device
                                                    // rows.
                                                    default:
                                                        subview.Hidden = true;
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged instead of rethrown, so one bad row cannot break the table's drawing; the
                // partly set cell is still returned.
                Log.Warning(ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
            }
            return rowView;
        }
    }
}
