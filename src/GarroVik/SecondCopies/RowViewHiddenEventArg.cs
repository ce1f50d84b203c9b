using System;
namespace GarroVik
{
	/// <summary>
	/// Describes a row view's visibility and hover state for the left menu.
	/// </summary>
	public class RowViewHiddenEventArg : EventArgs
	{
		/// <summary>
		/// 是否显示。
		/// </summary>
		/// <value><c>true</c> if hidden; otherwise, <c>false</c>.</value>
		public bool Hidden { get; set; }

		/// <summary>
		/// 左边菜单的操作标识
		/// </summary>
		/// <value>The identify.</value>
		public string Identify { get; set; }

		/// <summary>
		/// 鼠标hover状态
		/// </summary>
		/// <value>The state of the mouse hover.</value>
		public TableRowMouseHoverEnum MouseHoverState { get; set; }

		/// <summary>
		/// 是否需要鼠标移动进去状态。
		/// </summary>
		/// <value><c>true</c> if is mouse in; otherwise, <c>false</c>.</value>
		public bool IsMouseIn { get; set; }

		/// <summary>
		/// 当前行。
		/// </summary>
		/// <value>The row.</value>
		public int Row { get; set; }

		public RowViewHiddenEventArg()
		{
			Hidden = false;
		}

		/// <summary>
		/// Identify says which left-menu entry is affected; Row is the table row.
		/// </summary>
		public RowViewHiddenEventArg(bool hidden, string identify, bool isMouseIn, TableRowMouseHoverEnum mouseHoverState, int row)
		{
			Hidden = hidden;
			Identify = identify;
			IsMouseIn = isMouseIn;
			Row = row;
			MouseHoverState = mouseHoverState;
		}
	}
}
