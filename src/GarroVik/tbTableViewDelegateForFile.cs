/*
 * Table view delegate for a file list. It renders name, modification time and size cells from
 * TBTableViewDataSourceForAirFile items. When a column header is clicked, it sorts the data
 * source's RootNode. It also raises events for sort, selection and data changes. Reload swaps in a
 * folder's children and then calls Sort again. GetSortMode decides the sort direction from the
 * header cell's own state or from the table's current sort descriptor, and writes it back to the
 * table.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{

	public class TbTableViewDelegateForFile : tbTableViewDelegate
	{
		/// <summary>
		/// 排序方式更改事件通知
		/// </summary>
		public event EventHandler SortDescriptorChanged;

		/// <summary>
		/// 选择项发生改变
		/// </summary>
		public event EventHandler<SelectionShouldChangeEventArg> SelectedChanged;

		/// <summary>
		/// 数据发生改变
		/// </summary>
		public event EventHandler DataChanged;

		/// <summary>
		/// 列表窗口
		/// </summary>
		private	NSTableView _tableView;

		/// <summary>
		/// 是否本地文件
		/// </summary>
		private bool _isLocal;

		public TbTableViewDelegateForFile(NSTableView tableView, bool isLocal) : base()
		{
			_tableView = tableView;
			_isLocal = isLocal;
		}

		/// <summary>
		/// 数据源
		/// </summary>
		public TBTableViewDataSourceForAirFile DataSource { get; set; }

		/// <summary>
		/// 最后一个项目(在删除后需求)
		/// </summary>
		public AirFileNode LastItemOfAfterDelete { get; set; }

		/// <summary>
		/// 节点
		/// </summary>
		public AirFileNode RootNode
		{
			// Proxies the data source: null without one, and a set is ignored without one.
			get
			{
				if (DataSource != null)
				{
					return DataSource.RootNode;
				}
				return null;
			}
			set
			{
				if (DataSource != null)
				{
					DataSource.RootNode = value;
                                     }
			}
		}

		/// <summary>
		/// 重载更改目录
		/// </summary>
		/// <param name="fileNode"></param>
		public void Reload(AirFileNode fileNode)
		{
			if (DataSource != null)
			{
				// Items and RootNode are set and the table reloaded before Sort reorders
				// RootNode's children and reloads again.
				DataSource.Items = fileNode.Children;
				DataSource.RootNode = fileNode;
			}

			if (_tableView != null)
			{
				_tableView.ReloadData();
			}

			Sort();
			DataChanged?.Invoke(this, EventArgs.Empty);
		}

		public void Reload()
		{
			if (_tableView != null)
			{
				_tableView.ReloadData();
			}

			Sort();
			DataChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// 更改排序
		/// </summary>
		public void Sort()
		{
			// Uses the first column whose TBTableHeaderCell has a non-null SortAscending; if no
			// column has one, nothing is sorted and SortDescriptorChanged is not raised.
			var cols = _tableView.TableColumns();
			foreach (var col in cols)
			{
				var headerCell = col.HeaderCell.ToObject<TBTableHeaderCell>();
				if (headerCell != null)
				{
					if (headerCell.SortAscending != null)
					{
						Sort(col);
						return;
					}
				}
			}
		}

		public override void DidClickTableColumn(NSTableView tableView, NSTableColumn tableColumn)
		{
			// 设置排序
			if (tableColumn.Identifier == null)
			{
				return;
			}
			Sort(tableColumn);
		}

		public void Sort(NSTableColumn tableColumn)
		{
			var sortField = AirFileNodeSortEnum.Name;
			// Matching ignores case; "modifytime" and "size" pick those fields, and every other
			// identifier sorts by name.
			switch (tableColumn.Identifier.ToLower())
			{
				case "modifytime":
					sortField = AirFileNodeSortEnum.ModifiedDate;
					break;
				case "size":
					sortField = AirFileNodeSortEnum.Size;
					break;
			}

			var sortMode = GetSortMode(tableColumn, sortField);
			// Sorts the children of RootNode in place; before DataSource and RootNode are set there
			// is nothing to sort.
			if (DataSource != null && DataSource.RootNode != null)
			{
				DataSource.RootNode.Sort(sortField, sortMode);
			}
			_tableView.ReloadData();
			SortDescriptorChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// 获取排序方式
		/// </summary>
		/// <returns>The sort mode.</returns>
		/// <param name="tableColumn">Table column.</param>
		/// <param name="sortField">Sort field.</param>
		public SortMode_Enum GetSortMode(NSTableColumn tableColumn, AirFileNodeSortEnum sortField)
		{
			var sortMode = SortMode_Enum.Asc;
			// The key joins the column identifier and the field, e.g. column "size" with field
			// Size gives "size|Size", so a descriptor left by another column never matches.
			var cacheKey = string.Format("{0}|{1}", tableColumn.Identifier, sortField);
			if (tableColumn.HeaderCell.IsEqualOrSubclassOf<TBTableHeaderCell>())
			{
				// 记录列的升序还是降序
				var cacheSortAsc = tableColumn.HeaderCell.ToObject<TBTableHeaderCell>().SortAscending;
				// For a TBTableHeaderCell the mode is the reverse of its stored SortAscending:
				// true gives Desc, while false or null gives Asc.
				if (cacheSortAsc == true)
				{
					sortMode = SortMode_Enum.Desc;
				}
				else
				{
					sortMode = SortMode_Enum.Asc;
				}
			}
			else if (_tableView.SortDescriptors.Length == 0 ||
					!_tableView.SortDescriptors[0].Key.Compare(cacheKey))
			{
				// Otherwise the table's first descriptor acts as memory: no descriptor or a
				// different column starts ascending, and repeated clicks on the same column
				// alternate between Desc and Asc.
				sortMode = SortMode_Enum.Asc;;
			}
			else if (_tableView.SortDescriptors[0].Ascending)
			{
				sortMode = SortMode_Enum.Desc;;
			}
			else
			{
				sortMode = SortMode_Enum.Asc;
			}

			// The chosen mode is written back as the table's only sort descriptor, which is what
			// the next call reads to decide whether to flip.
			tableColumn.SortDescriptorPrototype = 
					new NSSortDescriptor(cacheKey, sortMode == SortMode_Enum.Asc ? true : false);
			_tableView.SortDescriptors = new NSSortDescriptor[] { tableColumn.SortDescriptorPrototype};
			return sortMode;
		}

		/// <summary>
		/// 项目的行位置
		/// </summary>
		/// <returns>The at row.</returns>
		/// <param name="row">Row.</param>
		public NSObject ItemAtRow(nint row)
		{
			if (DataSource == null)
			{
				return null;
			}
			// Rows at or beyond the item count give null.
			if (DataSource.Items.Count <= row)
			{
				return null;	
			}

			return DataSource.Items[(int)row];
		}

		/// <summary>
		/// 当选项改变的时候
		/// </summary>
		/// <param name="notification">Notification.</param>
		public override void SelectionDidChange(NSNotification notification)
		{
			SelectedChanged?.Invoke(_tableView, new SelectionShouldChangeEventArg());
		}

		/// <summary>
		/// 返回指定的视图
		/// </summary>
		/// <returns>The view for item.</returns>
		/// <param name="tableView">Table view.</param>
		/// <param name="tableColumn">Table column.</param>
		/// <param name="row">Row.</param>
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			if (tableColumn.Identifier == null)
			{
				Console.WriteLine("GetView is null");
				return null;
			}

			NSTableCellView cellView = null;
			try
			{
				var dataSource = tableView.DataSource as TBTableViewDataSourceForAirFile;
				// Items come from the table's own data source, not the DataSource property; rows
				// beyond its Count get no view.
				if (dataSource == null || row >= dataSource.Count)
				{
					return null;
				}

				var node = dataSource.Items[(int)row];
				var identifier = tableColumn.Identifier;
				// Try to reuse a cell.
				cellView = tableView.MakeView(identifier, tableView) as NSTableCellView;
				// No reusable cell, so create a new one.
				if (cellView == null)
				{
					cellView = new NSTableCellView();
				}

				switch (identifier)
				{
					case "name":
						cellView.TextField.StringValue = node.Title;
						cellView.ImageView.Image = (node.IsReadOnly ? getLockIcon(node.DisplayIcon) : node.DisplayIcon);
						break;
					case "modifytime":
						// Directories at indent 1 in a device-side list show "--" instead of a
						// date; local lists always show the date.
						if (node.IsDirectory && node.Indent == 1 && !_isLocal)
						{
							cellView.TextField.StringValue = "--";
						}
						else
						{
							cellView.TextField.StringValue = DateTimeHelper.FormatDateTime(node.ModifiedDate);
						}
						break;
					case "size":
						// Sizes use a monospaced-digit font at the current point size so the
						// digits line up down the column.
						cellView.TextField.Font = ThemeFont.MonospacedDigitSystemFontOfSize(cellView.TextField.Font.PointSize);
						if (node.IsFile)
						{
							cellView.TextField.StringValue = FileHelper.FormatFileSize(node.Size, true);
						}
						else
						{
							cellView.TextField.StringValue = "--";
						}
						break;
				}
				return cellView;
			}
			catch (Exception ex)
			{
				// On an exception the error is logged and the cell as filled so far, possibly
				// null, is returned.
				Log.Warning(ex.ToString(), "FileOutlineViewDelegate.GetView");
			}
			return cellView;
		}

		/// <summary>
		/// Lock overlay, loaded on first use and reused for every locked row.
		/// </summary>
		private NSImage _lockImage;
		private NSImage getLockIcon(NSImage displayIcon)
		{
			var firstImage = displayIcon;
			try
			{
				var firstSize = displayIcon.Size;
				var lockSize = CGSize.Empty;

				//要合成的图片
				var newSize = new CGSize(32, 32);
				// Composes into a fixed 32x32 canvas. The icon is scaled from its own size to fill
				// it, then the lock is drawn at its own size in the bottom-right corner; e.g. a
				// 16x16 lock lands at x 16, y 0.
				firstImage = new NSImage(newSize);

				if (_lockImage == null)
				{
					_lockImage = NSImageExtension.LocalImage("icon_lock.png");
				}
				lockSize = _lockImage.Size;
				// An empty lock size falls back to 16x16 so the corner placement still has a
				// width.
				if (lockSize.IsEmpty)
				{
					lockSize = new CGSize(16, 16);
				}

				if (!firstImage.Size.IsEmpty)
				{
					firstImage.LockFocus();
					// 1.绘制原图
					displayIcon.DrawInRect(
						new CGRect(new CGPoint(0, 0), newSize),
						new CGRect(new CGPoint(0, 0), firstSize), 
						NSCompositingOperation.Copy,
						1);

					// 2.盖锁
					_lockImage.Draw(
										new CGPoint(newSize.Width - lockSize.Width, 0),
										new CGRect(new CGPoint(0, 0), lockSize),
										NSCompositingOperation.SourceOver,
										1);

					firstImage.UnlockFocus();
				}
			}
			catch (Exception ex)
			{
				// Any failure returns the original icon unchanged.
				firstImage = displayIcon;
				Log.Warning(ex.ToString(), "getLockIcon");
			}
			return firstImage;
		}
	}
}
