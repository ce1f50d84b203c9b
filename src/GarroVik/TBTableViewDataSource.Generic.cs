/*
 * Backs an NSTableView with a List<T>. Insert, Add, Remove, RemoveAt, Clear, SetEmpty and Reload
 * each re-check emptiness and raise IsEmptyEvent only when the list switches between empty and
 * non-empty. Reload and SetEmpty swap or drop the list, make this object the table's data source
 * and reload it, so the view refreshes only once TableView has been set. InUpdating is a flag
 * raised around bulk updates for other code to read. The share-code subclass fixes T to
 * ShareCodeItem and can start with that flag raised.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class TBTableViewDataSource<T> : NSTableViewDataSource
    {
        /// <summary>
        /// Shared by TableView, Reload, SetEmpty and OnIsEmpty; while it is null, reloads only
        /// change Items and IsEmptyEvent is sent with a null sender.
        /// </summary>
        protected NSTableView _tableView;

        public virtual List<T> Items { get; set; }

        /// <summary>
        /// Clear sets this to null along with emptying Items.
        /// </summary>
        public virtual List<T> OriginalItems { get; set; }

        public event AcceptDropDelegateForTableView OnAcceptDrop;

        public virtual bool InUpdating { get; set; }

        public virtual NSTableView TableView
        {
            get { return _tableView; }
            set
            {
                _tableView = value;
            }
        }

        /// <summary>
        /// With an action, runs it with InUpdating true and lowers the flag afterwards even if it
        /// throws, because the exception is logged and swallowed; without an action the flag stays
        /// true until EndUpdate.
        /// </summary>
        public void BeginUpdate(Action action = null)
        {
            InUpdating = true;
            if (action != null)
            {
                try
                {
                    action();
                }
                catch(Exception ex)
                {
                    Log.Warning(ex, "TBTableViewDataSource.BeginUpdate");
                }
                InUpdating = false;
            }
        }

        public void EndUpdate()
        {
            InUpdating = false;
        }

        #region Override
        /// <summary>
        /// Starts with an empty list so Add and Insert work at once. SetEmpty and Dispose set Items
        /// to null, and only Count, the indexer, IndexOf and GetRowCount check for that, so hand in
        /// a list through Reload before adding again.
        /// </summary>
        public TBTableViewDataSource()
        {
            Items = new List<T>();
        }

        /// <summary>
        /// Returns default(T) instead of throwing for a null list or an index outside 0..Count-1;
        /// index 3 on a three-item list gives null when T is a class.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (Items == null || index < 0 || index >= Items.Count)
                    return (default(T));
                return Items[index];
            }
        }

        public virtual int IndexOf(T item)
        {
            if (Items == null) return -1;
            return Items.IndexOf(item);
        }

        /// <summary>
        /// Unlike IndexOf, this and the calls below go straight to List&lt;T&gt; with no null check
        /// on Items.
        /// </summary>
        public T Find(Predicate<T> match)
        {
            return Items.Find(match);
        }

        public List<T> FindAll(Predicate<T> match)
        {
            return Items.FindAll(match);
        }

        public int FindIndex(Predicate<T> match)
        {
            return Items.FindIndex(match);
        }

        public int FindLastIndex(Predicate<T> match)
        {
            return Items.FindLastIndex(match);
        }

        public int RemoveAll(Predicate<T> match)
        {
            return Items.RemoveAll(match);
        }


        /// <summary>
        /// Adopts the caller's list as Items before sorting, so that very list is reordered in
        /// place.
        /// </summary>
        public void SortByDescriptor(NSTableView tableView, List<T> items)
        {
            Items = items;
            SortByDescriptor(tableView);
        }

        /// <summary>
        /// Only the first sort descriptor counts, and with none Items is left as it is.
        /// </summary>
        public void SortByDescriptor(NSTableView tableView)
        {
            if (tableView.SortDescriptors.Length > 0)
            {
                var sortColumn = tableView.SortDescriptors[0];
                SortMode_Enum mode = sortColumn.Ascending ? SortMode_Enum.Asc : SortMode_Enum.Desc;
                // A key such as "0|Name" sorts by "Name"; a key without a pipe is used whole, and
                // any part after a second pipe is ignored.
                var indexs = sortColumn.Key.Split("|");
                var key = indexs.Length >= 2 ? indexs[1] : indexs[0];
                Items.Sort(new MultiComparer<T>(key, mode));
            }
        }

        /// <summary>
        /// Starts true, so counts 0, 2, 3, 0 raise IsEmptyEvent twice: false at 2, then true at the
        /// final 0.
        /// </summary>
        bool _isEmpty = true;
        public virtual void OnIsEmpty(int count)
        {
            bool _isEmptyCurr = count == 0;
            if (_isEmpty != _isEmptyCurr)
            {
                _isEmpty = _isEmptyCurr;
                IsEmptyEvent?.Invoke(_tableView, _isEmpty);
            }
        }

        public event EventHandler<Boolean> IsEmptyEvent;

        public virtual int Count
        {
            get
            {
                if (Items == null) return 0;
                return Items.Count;
            }
        }

        /// <summary>
        /// insertRow may equal Count to append; a larger value makes List&lt;T&gt;.Insert throw.
        /// </summary>
        public virtual void Insert(T item, int insertRow)
        {

            Items.Insert(insertRow, item);
            OnIsEmpty(Count);
        }

        public virtual void Add(T item)
        {
            Items.Add(item);
            OnIsEmpty(Count);
        }

        public virtual void Remove(T item)
        {
            Items.Remove(item);
            OnIsEmpty(Count);
        }

        public virtual void RemoveAt(int index)
        {
            Items.RemoveAt(index);
            OnIsEmpty(Count);
        }

        /// <summary>
        /// Keeps the same list object, emptied, whereas SetEmpty drops it to null and also reloads
        /// the table.
        /// </summary>
        public virtual void Clear()
        {
            if (Items != null) Items.Clear();
            if (OriginalItems != null) OriginalItems = null;

            OnIsEmpty(Count);
        }

        /// <summary>
        /// After Items becomes null, GetRowCount returns 0, so the reload shows an empty table.
        /// </summary>
        public virtual void SetEmpty()
        {
            if (Items != null) Items.Clear();
            Items = null;

            OnIsEmpty(Count);

            if (_tableView != null)
            {
                _tableView.DataSource = this;
                _tableView.ReloadData();
            }
        }


        /// <summary>
        /// InUpdating is true while the table reloads, so callbacks run during ReloadData can see
        /// that an update is under way.
        /// </summary>
        public virtual void Reload(List<T> items)
        {
            InUpdating = true;
            // Clearing the old list also empties it for any other holder of that list; the same
            // list passed in again is kept as it is.
            if (Items != null && !ReferenceEquals(Items, items)) Items.Clear();
            Items = items;

            OnIsEmpty(Count);

            if (_tableView != null)
            {
                _tableView.DataSource = this;
                _tableView.ReloadData();
            }
            InUpdating = false;
        }

        /// <summary>
        /// Empties the list in place before dropping it, so any other holder of the same list sees
        /// it emptied too.
        /// </summary>
        public virtual void Dispose()
        {
            if (Items != null)
            {
                Items.Clear();
                Items = null;
            }
        }

        /// <summary>
        /// A null list counts as zero rows.
        /// </summary>
        public override nint GetRowCount(NSTableView tableView)
        {
            if (Items != null)
                return Items.Count;
            return 0;
        }

        #endregion
    }

    /// <summary>
    /// The one-list constructor passes true, so a source built from a list starts with InUpdating
    /// set until Reload, EndUpdate or BeginUpdate with an action lowers it; the parameterless one
    /// keeps the base's empty list and leaves the flag false.
    /// </summary>
    public class tbTableViewDataSourceForShareCode : TBTableViewDataSource<ShareCodeItem>
    {
        public tbTableViewDataSourceForShareCode(List<ShareCodeItem> items) : this(items, true)
        {

        }

        public tbTableViewDataSourceForShareCode(List<ShareCodeItem> items, bool isInitial) : this()
        {
            Items = items;
            InUpdating = isInitial;
        }

        public tbTableViewDataSourceForShareCode()
        {
        }



    }
}
