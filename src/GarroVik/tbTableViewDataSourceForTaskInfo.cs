/*
 * Specializes the generic table data source for TaskInfo rows, finding items by FileName and
 * letting callers mark a supplied list as still updating.
 */
using System.Collections.Generic;

namespace GarroVik
{
	public class tbTableViewDataSourceForTaskInfo: TBTableViewDataSource<TaskInfo>
	{
		public override int IndexOf (TaskInfo item)
		{
			int index = -1;
			try {
				// Any exception during the search yields -1, the same as no match.
				index = Items.FindIndex (a => item.FileName.Compare(a.FileName));
			} catch {
			}
			return index;
		}

		public tbTableViewDataSourceForTaskInfo (List<TaskInfo> items) : this (items, true)
		{
		}

		public tbTableViewDataSourceForTaskInfo (List<TaskInfo> items, bool isInitial) : this()
		{
			this.Items = items;
			this.InUpdating = isInitial;
		}

		public tbTableViewDataSourceForTaskInfo () : base ()
		{
		}
	}
}
