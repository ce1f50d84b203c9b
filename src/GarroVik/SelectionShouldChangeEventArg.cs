/*
 * Lets a table-selection handler veto a change through Cancel. The change is described in one of
 * two forms: a column plus the selected row index set, used for comparing double-clicks, or old
 * and new row numbers with an optional group flag. Every parameterized constructor chains to the
 * empty one, which does nothing itself. The field initializers supply the defaults.
 */
using System;
using AppKit;
using Foundation;
namespace GarroVik
{
    public class SelectionShouldChangeEventArg : EventArgs
    {
        bool cancel = false;
        /// <summary>
        /// 成员变量，是否取消选择
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
        bool isGroup = false;
        public bool IsGroup
        {
            get { return isGroup; }
            set { isGroup = value; }
        }
        /// <summary>
        /// -1 marks no column given; only the (column, indexes) constructor replaces it.
        /// </summary>
        nint selectedColumn = -1;
        /// <summary>
        /// 成员变量,当前双击选中行所属的列
        /// </summary> 
        public nint SelectedColumn
        {
            get { return selectedColumn; }
            set { selectedColumn = value; }
        }
        /// <summary>
        /// Stays null unless the (column, indexes) constructor is used, so code comparing two
        /// double-clicks should check for null first.
        /// </summary>
        NSIndexSet selectedRowIndexs = null;
        /// <summary>
        /// 成员变量,保存当前双击选中的行索引节点--用于判断两次双击是否为同一行
        /// </summary>
        public NSIndexSet SelectedRowIndexs
        {
            get { return selectedRowIndexs; }
            set { selectedRowIndexs = value; }
        }
        public SelectionShouldChangeEventArg(nint column, NSIndexSet selectedIndexs) : this()
        {
            SelectedColumn = column;
            SelectedRowIndexs = selectedIndexs;
        }
        public SelectionShouldChangeEventArg()
        {
        }
        /// <summary>
        /// Old and new rows default to 0, which is also a valid row index, so with the column
        /// constructor they do not signal absence.
        /// </summary>
        int oldSelectedRow;
        /// <summary>
        /// 成员变量,旧行
        /// </summary>
        public int OldSelectedRow
        {
            get { return oldSelectedRow; }
            set { oldSelectedRow = value; }
        }
        int newSelectedRow;
        /// <summary>
        /// 成员变量,新行
        /// </summary>
        public int NewSelectedRow
        {
            get { return newSelectedRow; }
            set { newSelectedRow = value; }
        }
        /// <summary>
        /// SelectedColumn stays -1 and SelectedRowIndexs null here, and IsGroup keeps its false
        /// default unless the three-argument overload is used.
        /// </summary>
        public SelectionShouldChangeEventArg(int oldSelectedRow, int newSelectedRow) : this()
        {
            OldSelectedRow = oldSelectedRow;
            NewSelectedRow = newSelectedRow;
        }
        public SelectionShouldChangeEventArg(int oldSelectedRow, int newSelectedRow, bool isGroup) : this()
        {
            OldSelectedRow = oldSelectedRow;
            NewSelectedRow = newSelectedRow;
            IsGroup = isGroup;
        }
    }
}
