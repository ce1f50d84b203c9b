/*
 * Drives an NSOutlineView of AirFileNode items: it loads folders when they expand, sorts on header
 * clicks, builds row and cell views, and raises events for expand, sort and selection. The
 * delegate reads its FileOutlineViewDataSource back from the outline view, and RootNode, RowCount
 * and sorting all go through that data source. Expanding a folder calls LoadNode, which records
 * the node on the shared AirFileAdapter and raises ExpandItem so a subscriber can fetch the
 * children. The _reloadData flag is set around full reloads, so a ReloadData call made during one
 * returns without reloading again.
 */
using System;
using Foundation;
using AppKit;
using System.Web;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// Carries the node whose children should be loaded and its origin. Row and Column start at -1
	/// and LoadFrom at None until a caller sets them.
	/// </summary>
	public class ExpandItemEventArgs : EventArgs {
		public NSObject Item { get; set; }
		public nint Row {get;set;}
		public nint Column { get; set; }
		public string CallFrom { get; set; }
		public FileNodeLoadFromEnum LoadFrom { get; set; }

		public Action Action { get; set; }

		public ExpandItemEventArgs () {
			LoadFrom = FileNodeLoadFromEnum.None;
			CallFrom = "";
			Row = -1;
			Column = -1;
			Action = null;
		}

		public override string ToString ()
		{
			// Item is cast to AirFileNode here, so this string is meant for events that carry a
			// file node.
			return string.Format ("[ExpandItemEventArgs: Item={0}, Row={1}, Column={2}, CallFrom={3}, LoadFrom={4}]", (this.Item as AirFileNode).Name, Row, Column, CallFrom, LoadFrom);
		}
	}

    public class FileOutlineViewDelegate :NSOutlineViewDelegate
	{
        /// <summary>
        /// True while a full reload is in progress. Both ReloadData overloads check it and return
        /// at once if it is set.
        /// </summary>
        private bool _reloadData;
        /// <summary>
        /// Taken from the first root node or directory that provides one, then kept. LoadNode marks
        /// the node being expanded on it.
        /// </summary>
        private AirFileAdapter _fileAdapter;
        /// <summary>
        /// The lock overlay image is loaded once, on first use in getLockIcon, and reused after
        /// that.
        /// </summary>
        private NSImage _lockImage;

        public event ExpandItemHandler ExpandItem;
        public event EventHandler SortDescriptorChanged;
        public event EventHandler<SelectionShouldChangeEventArg> SelectedChanged;

        public nint RowHeight { get; set; }
        public nint GroupRowHeight { get; set; }
        public bool IsCustomRowView { get; set; }
        public AirFileNode LastItemOfAfterDelete { get; set; }
        public AirFileNode LastRootNode { get; set; }
        public NSOutlineView OutlineView { get; set; }
        /// <summary>
        /// Goes through DataSource, so it reads null and ignores sets when no
        /// FileOutlineViewDataSource is attached.
        /// </summary>
        public AirFileNode RootNode 
		{ 
			get
			{ 
				if(DataSource != null)
					return DataSource.RootNode;
				return null;
			}
			set
			{ 
				if(DataSource != null)
					DataSource.RootNode = value;
			}

		}
        public AirFileNode SelectedItem
        {
            // Returns null when nothing is selected (SelectedRow -1) or when the selected item is
            // not an AirFileNode.
            get
            {
                AirFileNode item = null;
                if (OutlineView.SelectedRow != -1)
                {
                    item = OutlineView.ItemAtRow(OutlineView.SelectedRow) as AirFileNode;
                }
                return item;
            }
        }
        public override void SelectionDidChange(NSNotification notification)
        {
            if (SelectedChanged != null)
            {
                SelectedChanged(OutlineView, new SelectionShouldChangeEventArg()); 
            }

        }

        /// <summary>
        /// Counts only the root's direct children, not rows of expanded subfolders. It is 0 without
        /// a root.
        /// </summary>
        public int RowCount
        {
            get
            {
                if (RootNode != null)
                    return RootNode.Children.Count;
                return 0;
            }
        }

        public FileOutlineViewDataSource DataSource
        {
            get{
                if (OutlineView != null) {
                    return OutlineView.DataSource as FileOutlineViewDataSource;
                }
                return null;
            }
            // Does nothing when there is no OutlineView. It also captures the adapter from the new
            // root when none has been cached yet.
            set{
                if (OutlineView != null) {
                    OutlineView.DataSource = value;
                    if (_fileAdapter == null && value.RootNode != null) {
                        _fileAdapter = value.RootNode.Adapter;
                    }
                }
            }
        }


		public FileOutlineViewDelegate(NSOutlineView outlineview)
		{
            this.OutlineView = outlineview;
		}

        public FileOutlineViewDelegate(NSOutlineView outlineview, ExpandItemHandler expanditemCallback) : this(outlineview)
		{  
			ExpandItem = expanditemCallback;
		}

        /// <summary>
        /// Only directories are handled. Files and nodes handled without an ExpandItem subscriber
        /// only update the adapter's CurrentExpandItem. When IsLoad is false, the node is first
        /// redrawn so its loading indicator in GetView can reflect the new state. ReloadItem with
        /// children is used if the node has a row, otherwise the whole table is reloaded.
        /// ExpandItem is raised in both branches. Exceptions are written to the console and not
        /// rethrown.
        /// </summary>
        public void LoadNode(AirFileNode item)
		{
			try
			{ 
                if (item.IsDirectory)
                {
                    if (_fileAdapter == null)
                    {
                        _fileAdapter = item.Adapter;
                    }
                    if (_fileAdapter != null)
                    {
                        _fileAdapter.CurrentExpandItem = item;
                    }
                    if (ExpandItem != null)
					{
                        if (item.IsLoad != null && item.IsLoad == false)
						{
                            if (OutlineView.RowForItem(item)!= -1) {
                                OutlineView.ReloadItem(item, true);
                            }
                            else{
                                OutlineView.ReloadData();
                            }
                            ExpandItem(OutlineView, new ExpandItemEventArgs() { CallFrom="FileOutlineViewDelegate.LoadNode",Item = item, LoadFrom=FileNodeLoadFromEnum.OutlineView });
						}
						else
						{
                            ExpandItem(OutlineView, new ExpandItemEventArgs() { CallFrom="FileOutlineViewDelegate.LoadNode",Item = item, LoadFrom=FileNodeLoadFromEnum.OutlineView });
						}
                    }
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine ("tbOutlineViewDelegate.WillExpandItem.ex = " + ex.Message);
			}
		}

        public void Reload()
        {
            if (DataSource == null || DataSource.RootNode == null) {
                return;
            }
            // Sets the flag so that ReloadData calls made during this reload and root load are
            // skipped.
            _reloadData = true;
            this.OutlineView.ReloadData();
            LoadNode(DataSource.RootNode);
            _reloadData = false;
        }

        /// <summary>
        /// Works out the direction for a clicked column and stores it as the column's prototype and
        /// the view's only sort descriptor, with key "identifier|field" (for example "size|Size").
        /// With a TBTableHeaderCell, SortAscending true gives Desc and false gives Asc. Otherwise
        /// the first existing descriptor decides: if there is none or its key doesn't match, the
        /// result is Asc; if it matches, its own Ascending flag is kept.
        /// </summary>
        public SortMode_Enum GetSortMode(NSTableColumn tableColumn, AirFileNodeSortEnum sortField)
        {
            SortMode_Enum sortMode = SortMode_Enum.Asc;
            var sortdesk = string.Format("{0}|{1}", tableColumn.Identifier, sortField.ToString());
            if (tableColumn.HeaderCell.IsEqualOrSubclassOf<TBTableHeaderCell>())
            {
                if (tableColumn.HeaderCell.ToObject<TBTableHeaderCell>().SortAscending)
                {
                    sortMode = SortMode_Enum.Desc;
                }
                else
                {
                    sortMode = SortMode_Enum.Asc;
                }
            }
            else
            {
				if (this.OutlineView.SortDescriptors.Length == 0 ||
                    !this.OutlineView.SortDescriptors [0].Key.Compare(sortdesk))
                {
                    sortMode = SortMode_Enum.Asc;
                }
                else if (this.OutlineView.SortDescriptors[0].Ascending)
                {
                    sortMode = SortMode_Enum.Asc;
                }
                else
                {
                    sortMode = SortMode_Enum.Desc;
                }
            }
            tableColumn.SortDescriptorPrototype = new NSSortDescriptor(sortdesk, sortMode == SortMode_Enum.Asc ? true : false);
            this.OutlineView.SortDescriptors = new NSSortDescriptor[]{ tableColumn.SortDescriptorPrototype};
            return sortMode;
        }
		public override void DidClickTableColumn(NSOutlineView outlineView, NSTableColumn tableColumn)
		{
            if (tableColumn.Identifier == null)
            {
                return;
            }
            // Lowercased identifiers "modifytime" and "size" pick those fields. Any other column
            // sorts by name.
            AirFileNodeSortEnum sortField = AirFileNodeSortEnum.Name;
			switch (tableColumn.Identifier.ToLower ())
			{
				case "modifytime":
					sortField = AirFileNodeSortEnum.ModifiedDate;
					break;
				case "size":
					sortField = AirFileNodeSortEnum.Size;
					break;
			}
			var sortMode = GetSortMode(tableColumn, sortField);
            // Sorts the node tree in place and then reloads the view so the rows show the new
            // order. SortDescriptorChanged is raised even when there was no root to sort.
            if (DataSource != null && DataSource.RootNode != null)
            {
                DataSource.RootNode.Sort(sortField, sortMode);
            }
            this.OutlineView.ReloadData();
			if (SortDescriptorChanged != null)
			{
                SortDescriptorChanged(this, EventArgs.Empty);
			}
		}

		public override void ItemDidExpand(NSNotification notification)
		{
			try
			{
                // The expanded item arrives under the "NSObject" key of UserInfo. Its state is
                // mirrored into IsExpand.
                var node = notification.UserInfo["NSObject"] as AirFileNode;
                if (node != null)
                {
                    node.IsExpand = true;
                }
			}
			catch (Exception ex)
			{
				Console.WriteLine ("ItemDidExpand.ex = " + ex.Message);
			}
		}

		public override void ItemDidCollapse(NSNotification notification)
		{
			try
			{
                var node = notification.UserInfo["NSObject"] as AirFileNode;
                if (node!= null) {
                    node.IsExpand = false;
                }
			}
			catch (Exception ex)
			{
				Console.WriteLine ("ItemDidCollapse.ex = " + ex.Message);
			}
		}

		public override void ItemWillExpand(NSNotification notification)
		{
            // Loading starts before the expansion is drawn, so ExpandItem subscribers can fill in
            // the children.
            var node = notification.UserInfo["NSObject"] as AirFileNode;
            if (node!=null) {
                LoadNode(node);
            }
		}

        public void ReloadData(string fromModule)
        {
            if(_reloadData)
            {
                return;
            }
            _reloadData= true;
            this.OutlineView.ReloadData();
            _reloadData = false;
        }
		public void ReloadData(FileOutlineViewDataSource dataSource)
		{
            // Unlike the DataSource setter, this assigns the outline view's data source directly.
            // The adapter is then picked up by LoadNode from the new root instead.
            Console.WriteLine("ReloadData at {0}", DateTime.Now);
            if(_reloadData)
			{
				return;
			}
            _reloadData= true;
            OutlineView.DataSource = dataSource;
            this.OutlineView.ReloadData();
            LoadNode(dataSource.RootNode);
            _reloadData = false;
        }

        /// <summary>
        /// Builds a 32x32 copy of the icon with the lock drawn over its lower-right corner (x = 32
        /// - lock width, y = 0). A 16x16 lock is drawn at (16, 0). A lock image with an empty size
        /// is treated as 16x16. On any exception the original icon is returned unchanged.
        /// </summary>
        private NSImage getLockIcon(NSImage displayIcon) {
            var retVal = displayIcon;
            try
            {
                CGSize size = displayIcon.Size;
                CGSize lockSize = CGSize.Empty;
                var newSize = new CGSize(32, 32);
                retVal = new NSImage(newSize);
                if (_lockImage == null)
                {
                    _lockImage = NSImageExtension.LocalImage("icon_lock.png");
                }
                lockSize = _lockImage.Size;
                if (lockSize.IsEmpty) {
                    lockSize = new CGSize(16, 16);
                }
                if (!retVal.Size.IsEmpty)
                {
                    retVal.LockFocus();
                    displayIcon.DrawInRect(new CGRect(0,0, newSize.Width, newSize.Height), new CGRect(0, 0, size.Width, size.Height), NSCompositingOperation.Copy, 1);//绘制原来文件的图标，大小保持32*32
                    _lockImage.Draw(new CGPoint(newSize.Width - lockSize.Width, 0), new CGRect(0, 0, lockSize.Width, lockSize.Height), NSCompositingOperation.SourceOver, 1);//绘制锁，有规定的大小
                    retVal.UnlockFocus();
                }
            }
            catch (Exception ex)
            {
                retVal = displayIcon;
                Log.Warning(ex.ToString(), "getLockIcon");
            }
            return retVal;
        }

        /// <summary>
        /// Group header rows can't be selected. A null item is allowed.
        /// </summary>
        public override bool ShouldSelectItem(NSOutlineView outlineView, NSObject item)
        {
            if (item == null) {
                return true;
            }
            if ((item as AirFileNode).IsGroup) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Group header rows get no disclosure triangle.
        /// </summary>
        public override bool ShouldShowOutlineCell(NSOutlineView outlineView, NSObject item)
        {
            if (item == null) {
                return true;
            }
            if ((item as AirFileNode).IsGroup) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Row views are reused by the node's FullName, so each node keeps its own row view. With
        /// IsCustomRowView, new rows are TBTableRowViews flagged with the node's group state and
        /// drawn without a group background.
        /// </summary>
        public override NSTableRowView RowViewForItem(NSOutlineView outlineView, NSObject item)
		{
            if (item == null) {
                return null;
            }
            var node = item as AirFileNode;
            if (node == null) {
                return null;
            }
            var id = node.FullName;
            var resuseView = outlineView.MakeView(id, outlineView);
            if (IsCustomRowView)
            {
                if (resuseView == null) {
                    resuseView = new TBTableRowView { Identifier = id, IsGroupRow = node.IsGroup, DrawGroupBackground = false };    
                }
            }
            else
            {
                if (resuseView == null) {
                    resuseView = new NSTableRowView { Identifier = id };    
                }
            }
            return resuseView as NSTableRowView; 
		}

        /// <summary>
        /// Fills a cell by column identifier. "name" shows the title and icon, with the lock
        /// overlay for read-only nodes. "catalogname" has separate layouts for group and normal
        /// rows, plus badges. "modifytime" and "size" show values for files only. An unknown
        /// identifier returns a blank reused or new cell. Exceptions are logged, and the cell built
        /// so far is still returned.
        /// </summary>
        public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
            if (tableColumn.Identifier == null) {
                Console.WriteLine("GetView is null");
                return null;
            }
            NSTableCellView resuseView = null;
			try
			{
                var node = item as AirFileNode;
                var columnName = tableColumn.Identifier;

                resuseView = outlineView.MakeView(columnName, outlineView) as NSTableCellView;
                if (resuseView == null) {
                    resuseView = new NSTableCellView();    
                }
				NSColor pColor = null;
				switch (columnName)
				{
					case "name":
                        resuseView.TextField.StringValue = new NSString(node.Title);
                        resuseView.ImageView.Image = node.IsReadOnly ? getLockIcon(node.DisplayIcon) : node.DisplayIcon;
                        break;
					case "catalogname":
						pColor = ImageHelper.NSColorFromRgb(128, 128, 128, 1f);
						// A group row shows only the "groupname" label, in gray with the title.
						// Every other subview is hidden, so the badge checks below are skipped for
						// it.
						if (node.IsGroup)
						{
                            foreach (var v in resuseView.Subviews)
                            {
                                if (v.Identifier.Compare("groupname"))
                                {
                                    v.Hidden = false;
                                    (v as tbILabel).NormalTextColor = pColor;
                                    (v as tbILabel).StringValue = new NSString(node.Title);
                                }
                                else
                                {
                                    v.Hidden = true;
                                }
                            }
                            break;
						}
						else
						{
                            // Both parts are unhidden because a reused cell may last have shown a
                            // group row.
                            resuseView.TextField.StringValue = new NSString(node.Title);
                            resuseView.TextField.Hidden = false;
                            resuseView.ImageView.Image = node.DisplayIcon;
                            resuseView.ImageView.Hidden = false;
                            var viewGruop = resuseView.GetSubViewForIdentifier("groupname");
                            if (viewGruop != null) {
                                viewGruop.Hidden = true;    
                            }
						}

						var viewCount = resuseView.GetSubViewForIdentifier ("count") as NSImageView;
						if (viewCount != null) {
                            // The count badge is used only for nodes whose FullName contains
                            // "#istrans#" and is hidden at a count of 0. When ProgressValue is
                            // above 0, a round progress ring is drawn over the green count image.
                            if (node.FullName.ContainsEx ("#istrans#")) {
								viewCount.Hidden = node.DisplayCount == 0;
								var transColor = ImageHelper.NSColorFromRgb (43, 188, 78, 1f);
								if (node.ProgressValue > 0) {
									viewCount.Image = ImageHelper.GetTipCountImage (NSImageExtension.LocalImage ("file_trans_progress_light.png"),
										node.DisplayCount, transColor)
										.ToDrawRoundProgress (node.ProgressValue, transColor);
								} else {
									viewCount.Image = ImageHelper.GetTipCountImage (NSImageExtension.LocalImage ("file_trans_progress_light.png"),
										node.DisplayCount, transColor);
								}
							} else {
								viewCount.Hidden = true;
							}
						}

						var lvCount = resuseView.GetSubViewForIdentifier ("lblcount") as tbILabel;
						if (lvCount != null) {
                            // A plain gray count label is used instead for "#picture#" and
                            // "#myfavorite#" nodes.
                            if (node.FullName.ContainsEx ("#picture#") || node.FullName.ContainsEx ("#myfavorite#")) {
								lvCount.Hidden = node.DisplayCount == 0;
								lvCount.NormalTextColor = pColor;
								lvCount.StringValue = node.DisplayCount.ToString ();
							} else {
								lvCount.Hidden = true;
							}
						}

						var lvLoading = resuseView.GetSubViewForIdentifier ("loading") as tbButton;
						if (lvLoading != null) {
							// The spinner's animation is set up once per button, then started
							// while the node's IsLoad is true and stopped otherwise.
							if (!lvLoading.HasAnimationStyle) {
								lvLoading.SetAnimation (NSColor.DarkGray, 0, 1.2f, 6, 320);
                                lvLoading.Interval = 0.009; 
							}
                            if (node.IsLoad != null && node.IsLoad == true) {
								lvLoading.Hidden = false;
								lvLoading.StartAnimation ();
							} else {
								lvLoading.Hidden = true;
								lvLoading.StopAnimation ();
							}
						}
						break;

					case "modifytime":
                        if (node.IsFile)
                        {
                            resuseView.TextField.StringValue = new NSString(DateTimeHelper.FormatDateTime(node.ModifiedDate));
                        }
                        else
                        {
                            // Folders and other non-file nodes get an empty cell, which clears any
                            // text left from a reused view.
                            resuseView.TextField.StringValue = new NSString("");
                        }
                        break;
					case "size":
                        if (node.IsFile)
                        {
                            resuseView.TextField.StringValue = new NSString(FileHelper.FormatFileSize(node.Size, true));
                        }
                        else
                        {
                            resuseView.TextField.StringValue = new NSString("");
                        }
						break;
                }
			}
			catch (Exception ex)
			{
                Log.Warning(ex.ToString(), "FileOutlineViewDelegate.GetView");
			}
            return resuseView;
		}

	}

}
