using System;
using Foundation;
namespace GarroVik
{
	/// <summary>
	/// Lets a handler veto a selection change by setting Cancel.
	/// </summary>
	public class SelectionShouldChangeEventArg : EventArgs
	{
		/// <summary>
		/// 取消改变选中行的操作
		/// </summary>
		/// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
		public bool Cancel { get; set; }
		/// <summary>
		/// 是否是分组行
		/// </summary>
		/// <value><c>true</c> if is group; otherwise, <c>false</c>.</value>
		public bool IsGroup { get; set; }

		/// <summary>
		/// 选中的列。
		/// </summary>
		/// <value>The selected column.</value>
		public nint SelectedColumn { get; set; }

		/// <summary>
		/// 选中的行。
		/// </summary>
		/// <value>The selected row indexs.</value>
		public NSIndexSet SelectedRowIndexs { get; set; }

		/// <summary>
		/// Chains to the default constructor first, so Cancel is false before column and rows are
		/// set.
		/// </summary>
		public SelectionShouldChangeEventArg(nint column, NSIndexSet selectedIndexs) : this()
		{
			SelectedColumn = column;
			SelectedRowIndexs = selectedIndexs;
		}

		public SelectionShouldChangeEventArg()
		{
			Cancel = false;
			// -1 means no column was given.
			SelectedColumn = -1;
			SelectedRowIndexs = null;
		}

		public int OldSelectedRow { get; set; }
		public int NewSelectedRow { get; set; }

		/// <summary>
		/// Row-based form; SelectedColumn stays -1 and SelectedRowIndexs stays null.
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
