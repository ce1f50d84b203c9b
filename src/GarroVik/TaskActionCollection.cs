/*
 * Wraps a List<TaskAction> behind IList and keeps upload counters, TotalCount and
 * CompletedTaskCount, plus a HasFailure flag. Add, Remove and RemoveWithKey adjust the counters
 * through SetTotalCount. SetTotalCount first calls Refresh, which zeroes both counters whenever no
 * listed task is running, so the counts restart once activity stops. Key lookups match each task's
 * Identify against the key and skip null entries. Insert, RemoveAt and the indexer change the list
 * without touching the counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GarroVik
{
    /// <summary>
    /// 任务列表集合(继承IList接口)
    /// </summary>
    public class TaskActionCollection : IList<TaskAction>
    {
        /// <summary>
        /// 任务集合
        /// </summary>
        private List<TaskAction> taskList;

        /// <summary>
        /// 设置任务总数
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 设置完成任务数
        /// </summary>
        public int CompletedTaskCount { get; set; }

        /// <summary>
        /// 是否有失败任务
        /// </summary>
        public bool HasFailure
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public TaskActionCollection()
        {
            taskList = new List<TaskAction>();
        }

        /// <summary>
        /// 计算是否正在执行中
        /// </summary>
        private bool HasRunningTask
        {
            get
            {
                // True if any non-null entry's task is running; an empty list gives false.
                return this.taskList.Exists((aa) =>
                {
                    return aa != null && aa.Task.IsRunning;
                });
            }
        }

        /// <summary>
        /// 标记数目
        /// </summary>
        /// <param name="isAdd">是否添加</param>
        /// <param name="info">任务对象信息</param>
        private void SetTotalCount(bool isAdd, TaskInfo info)
        {
            // Counters restart from zero when no listed task is running, including one just added,
            // e.g. TotalCount 2 from an idle batch becomes 0 and then 1 on the next upload.
            this.Refresh();
            if (isAdd)
            {
                this.TotalCount++;
            }
            else
            {
                // Only an upload that is not completed is taken out of the total; if
                // IsCancelRunning is set, CompletedTaskCount is lowered too.
                if (info.IsUpload && info.Status != TaskStatusEnum.Completed)
                {
                    this.TotalCount--;
                    if (info.IsCancelRunning)
                    {
                        this.CompletedTaskCount--;
                    }
                }
            }

            // Clamps the total, e.g. Refresh resets it to 0 and the removal then gives -1, which
            // becomes 0.
            if (this.TotalCount < 0)
            {
                this.TotalCount = 0;
            }
        }

        /// <summary>
        /// 更新数量状态(用于集合为空时重置数量)
        /// </summary>
        public void Refresh()
        {
            // The reset depends on running tasks rather than on emptiness, so a list of only idle
            // tasks is also zeroed.
            if (!this.HasRunningTask)
            {
                this.TotalCount = 0;
                this.CompletedTaskCount = 0;
            }
        }

        /// <summary>
        /// 重置升级文件.
        /// </summary>
        /// <param name="task">Task info object.</param>
        public void ReSet(TaskInfo task)
        {
            // The failure flag clears only when nothing is counted; the task is counted again only
            // in the Wait status.
            if (this.TotalCount == 0)
            {
                this.HasFailure = false;
            }
            if (task.Status == TaskStatusEnum.Wait)
            {
                this.TotalCount++;
            }
        }

        public int IndexOf(TaskAction item)
        {
            return this.taskList.IndexOf(item);
        }

        /// <summary>
        /// Insert, RemoveAt and the indexer setter leave TotalCount and CompletedTaskCount
        /// unchanged.
        /// </summary>
        public void Insert(int index, TaskAction item)
        {
            this.taskList.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            this.taskList.RemoveAt(index);
        }

        public TaskAction this[int index]
        {
            get
            {
                return this.taskList[index];
            }
            set
            {
                this.taskList[index] = value;
            }
        }

        public void Add(TaskAction item)
        {
            // Checked before the new item joins the list, so the flag clears only when a new batch
            // begins.
            if (this.HasRunningTask == false)
            {
                this.HasFailure = false;
            }

            this.taskList.Add(item);

            // Only upload tasks are counted; download tasks join the list without changing the
            // counters.
            if (item.Task.IsUpload) {
                SetTotalCount(true, item.Task);
            }
 
        }

        public void Clear()
        {
            this.taskList.Clear();
            // With the list empty no task is running, so Refresh zeroes both counters.
            this.Refresh();
        }

        public bool Contains(TaskAction item)
        {
            return this.taskList.Contains(item);
        }

        public bool ContainsKey(string key)
        {
            return this.taskList.Exists((aa) =>
            {
                // Matches a task whose Identify compares equal to the key; null entries are
                // skipped.
                return aa != null && aa.Task.Identify.Compare(key);
            });
        }

        /// <summary>
        /// 检测特殊状态.
        /// </summary>
        /// <returns>Tell is exist.</returns>
        /// <param name="status">Status.</param>
        public bool ExistsStatus(TaskStatusEnum status)
        {
            return this.taskList.Exists((aa) =>
            {
                return aa != null && aa.Task.Status == status;
            });
        }

        public bool ExistsId(int id)
        {
            return this.taskList.Exists((aa) =>
            {
                return aa != null && aa.Task.CloudID == id;
            });
        }

        public TaskAction GetValue(string key)
        {
            return this.taskList.Find((aa) =>
            {
                return aa != null && aa.Task.Identify.Compare(key);
            });
        }

        public void CopyTo(TaskAction[] array, int arrayIndex)
        {
            this.taskList.CopyTo(array, arrayIndex);
        }

        public bool Remove(TaskAction item)
        {
            // The counters are adjusted before removal is tried, so this happens whether or not
            // the item was in the list.
            SetTotalCount(false, item.Task);
            return this.taskList.Remove(item);
        }

        /// <summary>
        /// Unlike Remove, the counters change only when a task with this key is found.
        /// </summary>
        public bool RemoveWithKey(string key) {
            bool isRemove = false;
            TaskAction item = this.taskList.Find((aa) => {
                return aa != null && aa.Task.Identify.Compare(key);
            });

            if (item != null)
            {
                SetTotalCount(false, item.Task);
                isRemove = this.taskList.Remove(item);
            }
            return isRemove;
        }

        public int Count
        {
            // Counts every entry, nulls included, independent of TotalCount.
            get { return this.taskList.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<TaskAction> GetEnumerator()
        {
            // Enumerates the inner list, so changing the collection during a foreach throws
            // InvalidOperationException.
            return this.taskList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.taskList.GetEnumerator();
        }
    }
}
