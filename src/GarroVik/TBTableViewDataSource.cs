/*
 * Binds AppKit table views to typed lists of model objects by subclassing the generic
 * TBTableViewDataSource<T> once per row type. Most subclasses store the caller's list in Items and
 * set InUpdating, and in most of them the one-argument constructor chains with isInitial = true.
 * Most IndexOf overrides find a row by a key field instead of by reference, using List.FindIndex
 * inside a catch-all, so a null Items or a null item yields -1 instead of an exception. The
 * file-node source also answers drag-and-drop, and the notification source builds its own list
 * from a device.
 */
using System;
using AppKit;
using CoreGraphics;
using System.Collections.Generic;
using Foundation;
using System.Linq;
using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// Adds no lookup of its own, so rows are found by the base class's IndexOf.
    /// </summary>
    public class TBTableViewDataSourceForDelTask : TBTableViewDataSource<DeleteFileTaskInfo>
    {
        /// <summary>
        /// Chains with isInitial = true, so passing only a list starts the source with InUpdating
        /// set.
        /// </summary>
        public TBTableViewDataSourceForDelTask(List<DeleteFileTaskInfo> items) : this(items, true)
        {
        }

        public TBTableViewDataSourceForDelTask(List<DeleteFileTaskInfo> items, bool isInitial)
        {
            Items = items;
            InUpdating = isInitial;
        }
    }

    public class TBTableViewDataSourceForAirFile : TBTableViewDataSource<AirFileNode>
    {
        /// <summary>
        /// Raised by AcceptDrop with the table and the drag info; it stays null when the source is
        /// built through the list constructors.
        /// </summary>
        public event AcceptDropDelegateForTableView OnAcceptDrop;

        /// <summary>
        /// The folder whose children are the items.
        /// </summary>
        public AirFileNode RootNode { get; set; }

        /// <summary>
        /// Finds the row whose FullName matches through the Compare extension, so a different
        /// AirFileNode object for the same path still maps to its row; a null item or Items throws
        /// inside the try and ends as -1.
        /// </summary>
        public override int IndexOf(AirFileNode item)
        {
            var ret = -1;
            try
            {
                ret = Items.FindIndex(a =>
                {
                    return item.FullName.Compare(a.FullName);
                });
            }
            catch { }
            return ret;
        }

        public TBTableViewDataSourceForAirFile(List<AirFileNode> items) : this(items, true)
        {
        }

        public TBTableViewDataSourceForAirFile(List<AirFileNode> items, bool isInitial)
        {
            Items = items;
            InUpdating = isInitial;
        }

        /// <summary>
        /// Only the drop handler is set here; Items and InUpdating keep whatever the base class
        /// gives them.
        /// </summary>
        public TBTableViewDataSourceForAirFile(AcceptDropDelegateForTableView acceptDrop)
        {
            OnAcceptDrop = acceptDrop;
        }

        /// <summary>
        /// Accepts every drag as a copy, whatever it carries or whichever row it targets.
        /// </summary>
        public override NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
        {
            return NSDragOperation.Copy;
        }

        /// <summary>
        /// Hands the drag to OnAcceptDrop and reports success even when no handler is attached, so
        /// reading the dragged items is entirely the handler's job.
        /// </summary>
        public override bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
        {
            OnAcceptDrop?.Invoke(tableView, info);
            return true;
        }
    }

    public class TBTableViewDataSourceForBusinessItem : TBTableViewDataSource<BusinessItem>
    {
        /// <summary>
        /// Matches on Identifier through the Compare extension; a null item or Items is caught and
        /// reported as -1.
        /// </summary>
        public override int IndexOf(BusinessItem item)
        {
            var ret = -1;
            try
            {
                ret = Items.FindIndex(a =>
                {
                    return item.Identifier.Compare(a.Identifier);
                });
            }
            catch { }
            return ret;
        }

        public TBTableViewDataSourceForBusinessItem(List<BusinessItem> items) : this(items, true)
        {
        }

        /// <summary>
        /// Runs the empty constructor first, so any setup added there also applies when a list is
        /// passed.
        /// </summary>
        public TBTableViewDataSourceForBusinessItem(List<BusinessItem> items, bool isInitial) : this()
        {
            Items = items;
            InUpdating = isInitial;
        }

        public TBTableViewDataSourceForBusinessItem() { }
    }

    public class TBTableViewDataSourceForDelTaskDetail : TBTableViewDataSource<DeleteFileTaskDetailInfo>
    {       
        /// <summary>
        /// Rows are keyed by device_id with ==, so when two records share a device the first one in
        /// the list is returned.
        /// </summary>
        public override int IndexOf(DeleteFileTaskDetailInfo item)
        {
            var ret = -1;
            try
            {
                ret = Items.FindIndex(a =>
                    {
                        return item.device_id == a.device_id;
                    });
            }
            catch { }
            return ret;
        }

        public TBTableViewDataSourceForDelTaskDetail(List<DeleteFileTaskDetailInfo> items) : this(items, true)
        {
        }

        public TBTableViewDataSourceForDelTaskDetail(List<DeleteFileTaskDetailInfo> items, bool isInitial) : this()
        {
            Items = items;
            InUpdating = isInitial;
        }

        public TBTableViewDataSourceForDelTaskDetail() { }
    }

    public class TBTableViewDataSourceForSendTaskDetail : TBTableViewDataSource<SendFileTaskDetailInfo>
    {
        /// <summary>
        /// Uses the same device_id key as the delete-task details: one row per device, and the
        /// first match wins.
        /// </summary>
        public override int IndexOf(SendFileTaskDetailInfo item)
        {
            var ret = -1;
            try
            {
                ret = Items.FindIndex(a =>
                    {
                        return item.device_id == a.device_id;
                    });
            }
            catch { }
            return ret;
        }

        public TBTableViewDataSourceForSendTaskDetail(List<SendFileTaskDetailInfo> items) : this(items, true)
        {
        }

        public TBTableViewDataSourceForSendTaskDetail(List<SendFileTaskDetailInfo> items, bool isInitial) : this()
        {
            Items = items;
            InUpdating = isInitial;
        }

        public TBTableViewDataSourceForSendTaskDetail() { }
    }

    public class TBTableViewDataSourceForDelTaskHistory : TBTableViewDataSource<SendFileTaskInfo>
    {
        /// <summary>
        /// Keyed by task_id; this class and TBTableViewDataSourceForSendTaskHistory hold the same
        /// row type with the same key.
        /// </summary>
        public override int IndexOf(SendFileTaskInfo item)
        {
            var ret = -1;
            try
            {
                ret = Items.FindIndex(a =>
                    {
                        return item.task_id == a.task_id;
                    });
            }
            catch { }
            return ret;
        }

        public TBTableViewDataSourceForDelTaskHistory(List<SendFileTaskInfo> items) : this(items, true)
        {
        }

        public TBTableViewDataSourceForDelTaskHistory(List<SendFileTaskInfo> items, bool isInitial) : this()
        {
            Items = items;
            InUpdating = isInitial;
        }

        public TBTableViewDataSourceForDelTaskHistory() { }
    }

    /// <summary>
    /// Adds nothing, so lookup, construction and every table callback come from the base class.
    /// </summary>
    public class TBTableViewDataSourceForDeviceInfo : TBTableViewDataSource<AirDeviceInfo>
    {
    }

    public class TBTableViewDataSourceForSendTaskHistory : TBTableViewDataSource<SendFileTaskInfo>
    {
        public override int IndexOf(SendFileTaskInfo item)
        {
            var ret = -1;
            try
            {
                ret = Items.FindIndex(a =>
                    {
                        return item.task_id == a.task_id;
                    });
            }
            catch { }
            return ret;
        }

        public TBTableViewDataSourceForSendTaskHistory(List<SendFileTaskInfo> items) : this(items, true)
        {
        }

        public TBTableViewDataSourceForSendTaskHistory(List<SendFileTaskInfo> items, bool isInitial) : this()
        {
            Items = items;
            InUpdating = isInitial;
        }

        public TBTableViewDataSourceForSendTaskHistory() { }
    }

    public class TBTableViewDataSourceForAirDevice : TBTableViewDataSource<AirDevice>
    {
        /// <summary>
        /// Matches on DeviceID, so a refreshed AirDevice object for the same device maps back to
        /// the row already shown.
        /// </summary>
        public override int IndexOf(AirDevice item)
        {
            var ret = -1;
            try
            {
                ret = Items.FindIndex(a =>
                {
                    return item.DeviceID.Compare(a.DeviceID);
                });
            }
            catch { }
            return ret;
        }

        public TBTableViewDataSourceForAirDevice(List<AirDevice> items) : this(items, true)
        {
        }

        public TBTableViewDataSourceForAirDevice(List<AirDevice> items, bool isInitial) : this()
        {
            Items = items;
            InUpdating = isInitial;
        }

        public TBTableViewDataSourceForAirDevice() { }
    }

    public class TBTableViewDataSourceForNotify : TBTableViewDataSource<AirNotify>
    {
        /// <summary>
        /// Linear scan for the first row with the same ApkID; unlike the other lookups there is no
        /// try, so a null Items or item throws to the caller.
        /// </summary>
        public override int IndexOf(AirNotify item)
        {
            for (int n=0; n<Items.Count; n++)
            {
                if (Items[n].ApkID.Compare(item.ApkID))
                {
                    return n;
                }
            }
            return -1;
        }

        public TBTableViewDataSourceForNotify()
        {
        }

        public TBTableViewDataSourceForNotify(AppKit.NSTableView tableView) : this()
        {
            // Keeps the table in the base _tableView field.
            _tableView = tableView;
        }

        public TBTableViewDataSourceForNotify(AppKit.NSTableView tableView, AirDevice dev) : this(tableView)
        {
            // With no device the list stays as the base class leaves it.
            if (dev != null)
            {
                // Orders notifications by Date ascending, drops those without AppInfo and keeps
                // the earliest one per ApkID; groups follow first appearance, so the list is
                // ordered by each app's earliest notification. For example, A at 3, B at 1 and A
                // at 2 sort to B1, A2, A3 and yield [B1, A2].
                Items = (from a in dev.Notifys orderby a.Date where a.AppInfo != null group a by a.ApkID into g select g.First()).ToList();
            }
        }
    }

    public class TBTableViewDataSourceForFileTrans : TBTableViewDataSource<AirFileTransItem>
    {
        public TBTableViewDataSourceForFileTrans() 
        {
        }

        public TBTableViewDataSourceForFileTrans(List<AirFileTransItem> items)
        {
            // Unlike most sources, the list is stored here instead of by chaining to the
            // two-argument form, so a list passed alone leaves InUpdating as the base class set
            // it.
            Items = items;
        }

        /// <summary>
        /// Reuses the one-argument constructor for Items and only adds the flag.
        /// </summary>
        public TBTableViewDataSourceForFileTrans(List<AirFileTransItem> items, bool isInitial) : this(items)
        {
            InUpdating = isInitial;
        }
    }

    public class TBTableViewDataSourceForPhotoView : TBTableViewDataSource<tbImageBrowserItem>
    {
        public TBTableViewDataSourceForPhotoView()
        {
        }

        public TBTableViewDataSourceForPhotoView(List<tbImageBrowserItem> items)
        {
            this.Items = items;
        }

        /// <summary>
        /// Same shape as the file-transfer source: the one-argument form stores the list without
        /// touching InUpdating, and this one adds the flag.
        /// </summary>
        public TBTableViewDataSourceForPhotoView(List<tbImageBrowserItem> items, bool isInitial) : this(items)
        {
            InUpdating = isInitial;
        }
    }
}
