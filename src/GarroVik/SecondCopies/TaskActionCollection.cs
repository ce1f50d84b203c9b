/*
 * Keeps a list of transfer actions together with running counters for upload tasks. Adding an
 * upload raises TotalCount, and removing an upload that has not completed lowers it. Before each
 * recount, Refresh sets both counters to zero if no contained task is running, so every new batch
 * starts counting from nothing. HasFailure is cleared when an item is added while nothing runs, or
 * by ReSet when the total is zero. Key lookups match Task.Identify against a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GarroVik
{
	//这个集合类，add的时候会自动统计任务数，任务完成或者取消后，自动重统计
	public class TaskActionCollection : IList<TaskAction>
	{
		private List<TaskAction> _items = new List<TaskAction> ();
		public int TotalCount{ get; set; }//传输总个数
		public int CompletedTaskCount{ get; set; }//已完成个数
		public bool HasFailure{ get; set; }//是否含失败的传输
		/// <summary>
		/// True when any non-null item's task is running; it decides whether the counters reset.
		/// </summary>
		bool isRunning { get { return  _items.Exists (aa => aa != null && aa.Task.IsRunning); } }
		/// <summary>
		/// Refresh runs first, so adding an upload while nothing runs gives TotalCount 1 rather
		/// than continuing an old total. On removal, completed uploads stay in the total and only
		/// unfinished ones are taken out.
		/// </summary>
		void reCalcTotalValue(bool isAdd, TaskInfo task) {
			Refresh ();
			if (isAdd) {
				TotalCount++;
			} else {
				if (task.IsUpload && task.Status != TaskStatusEnum.Completed) {
					TotalCount--;
					if (task.IsCancelRunning) {
						CompletedTaskCount--;
					}
				}
			}
			// Removal after an idle reset would otherwise go negative: Refresh sets 0, the
			// decrement gives -1, and this clamps it back to 0.
			if (TotalCount < 0)
				TotalCount = 0;
		}
		public void Refresh () {
			if (!isRunning) {
				TotalCount = 0;
				CompletedTaskCount = 0;
			}
		}

		/// <summary>
		/// Counts a restarted task again: a NotStart task adds one to the total, and the failure
		/// flag clears only when nothing is counted.
		/// </summary>
		public void ReSet(TaskInfo task) {
			if (TotalCount == 0)
				HasFailure = false;
			if (task.Status == TaskStatusEnum.NotStart)
				TotalCount++;
		}

		#region IList implementation
		public int IndexOf (TaskAction item)
		{
			return _items.IndexOf (item);
		}

		public void Insert (int index, TaskAction item)
		{
			_items.Insert (index, item);
		}

		public void RemoveAt (int index)
		{
			_items.RemoveAt (index);
		}

		public TaskAction this [int index] {
			get {
				return _items [index];
			}
			set {
				_items [index] = value;
			}
		}
		#endregion

		#region ICollection implementation
		public void Add (TaskAction item)
		{
			// With nothing running, this add starts a new batch, so an earlier failure no longer
			// applies.
			if (!isRunning) {
				HasFailure = false;
			}

			_items.Add (item);

			// Only uploads affect the counters; other tasks are stored without being counted.
			if (item.Task.IsUpload) {
				reCalcTotalValue(true, item.Task);
			} 
		}

		public void Clear ()
		{
			_items.Clear ();
			Refresh();
		}

		public bool Contains (TaskAction item)
		{
			return _items.Contains (item);
		}
		
		public bool ContainsKey (string key)
		{
			return _items.Exists (aa => aa != null && aa.Task.Identify.Compare (key));
		}
		public bool ExistsStatus (TaskStatusEnum status)
		{
			return _items.Exists (aa => aa != null && aa.Task.Status == status);
		}
		public bool ExistsId (int id)
		{
			return _items.Exists (aa => aa != null && aa.Task.CloudID == id);
		}

		public TaskAction GetValue (string key)
		{
			return _items.Find (aa => aa != null && aa.Task.Identify.Compare (key));
		}
		public void CopyTo (TaskAction[] array, int arrayIndex)
		{
			_items.CopyTo (array, arrayIndex);
		}

		/// <summary>
		/// Counters are adjusted before the item leaves the list.
		/// </summary>
		public bool Remove (TaskAction item)
		{
			reCalcTotalValue (false, item.Task);
			return _items.Remove (item);
		}
		/// <summary>
		/// Finds the first item whose Identify matches the key; counters change only when a match
		/// exists, otherwise the result is false.
		/// </summary>
		public bool RemoveWithKey (string key)
		{
			bool result = false;
			var val = _items.Find (aa => aa != null && aa.Task.Identify.Compare (key));
			if (val != null) {
				reCalcTotalValue (false, val.Task);
				result = _items.Remove (val);
			}
			return result;
		}
		public int Count {
			get {
				return _items.Count;
			}
		}

		public bool IsReadOnly {
			get {
				return false;
			}
		}

		#endregion

		#region IEnumerable[TaskAction] implementation
		public IEnumerator<TaskAction> GetEnumerator ()
		{
			return _items.GetEnumerator ();
		}
		#endregion

		#region IEnumerable implementation
		IEnumerator IEnumerable.GetEnumerator ()
		{
			return _items.GetEnumerator ();
		}
		#endregion


	}
}
