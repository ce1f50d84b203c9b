/*
 * Describes a pending row-selection change: old and new row indexes, a group-row flag, an optional
 * selection notification and a settable Cancel flag. The constructors that take nint narrow the
 * indexes to int with an explicit cast. Chaining to the empty constructor adds nothing, because
 * that constructor sets no values.
 */
using System;
using Foundation;

namespace GarroVik
{
	public class ShouldSelectRowEventArg : EventArgs
	{
		/// <summary>
		/// NSOutlineViewSelectionIsChangingNotification 通知。
		/// </summary>
		/// <value>The notification.</value>
		public NSNotification Notification { get; set; }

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

		public int OldSelectedRow { get; set; }
		public int NewSelectedRow { get; set; }

		public ShouldSelectRowEventArg()
		{

		}
		/// <summary>
		/// This constructor leaves both rows at 0 and IsGroup false.
		/// </summary>
		public ShouldSelectRowEventArg(NSNotification notification)
		{
			Notification = notification;
		}

		public ShouldSelectRowEventArg(NSNotification notification, nint oldSelectedRow, nint newSelectedRow)
		{
			Notification = notification;
			OldSelectedRow = (int)oldSelectedRow;
			NewSelectedRow = (int)newSelectedRow;
		}

		public ShouldSelectRowEventArg(nint oldSelectedRow, nint newSelectedRow) : this()
		{
			OldSelectedRow = (int)oldSelectedRow;
			NewSelectedRow = (int)newSelectedRow;
		}

		public ShouldSelectRowEventArg(nint oldSelectedRow, nint newSelectedRow, bool isGroup) : this()
		{
			OldSelectedRow = (int)oldSelectedRow;
			NewSelectedRow = (int)newSelectedRow;
			IsGroup = isGroup;
		}
	}
}
