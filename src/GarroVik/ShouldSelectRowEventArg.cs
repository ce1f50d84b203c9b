/*
 * Carries a should-select-row decision. Cancel lets a handler skip the selection, and the event is
 * described by old and new rows, a group flag and optionally the NSNotification that triggered it.
 * Rows arrive as nint and are stored as int through an explicit cast. Outside a checked context, a
 * value beyond the int range is truncated rather than rejected.
 */
using System;
using AppKit;
using Foundation;
namespace GarroVik
{
    public class ShouldSelectRowEventArg : EventArgs
    {
        NSNotification notification;
        /// <summary>
        /// 保存选择更改了选择后生成的消息
        /// </summary>
        public NSNotification Notification
        {
            get { return notification; }
            set { notification = value; }
        }
        bool cancel;
        /// <summary>
        /// 成员变量,用于取消跳过RowSelect回归选中行为--这里应用于windows双击事件
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
        bool isGroup;
        public bool IsGroup
        {
            get { return isGroup; }
            set { isGroup = value; }
        }
        int oldSelectedRow;
        public int OldSelectedRow
        {
            get { return oldSelectedRow; }
            set { oldSelectedRow = value; }
        }
        int newSelectedRow;
        public int NewSelectedRow
        {
            get { return newSelectedRow; }
            set { newSelectedRow = value; }
        }
        public ShouldSelectRowEventArg()
        {
        }
        /// <summary>
        /// Old and new rows stay 0 here, which a handler cannot tell apart from row 0.
        /// </summary>
        public ShouldSelectRowEventArg(NSNotification notification)
        {
            this.Notification = notification;
        }
        /// <summary>
        /// Unlike its siblings this overload does not chain to this(), but since that constructor
        /// is empty the result is the same.
        /// </summary>
        public ShouldSelectRowEventArg(NSNotification notification, nint oldSelectedRow, nint newSelectedRow)
        {
            this.Notification = notification;
            this.OldSelectedRow = (int)oldSelectedRow;
            this.NewSelectedRow = (int)newSelectedRow;
        }
        public ShouldSelectRowEventArg(nint oldSelectedRow, nint newSelectedRow) : this()
        {
            OldSelectedRow = (int)oldSelectedRow;
            NewSelectedRow = (int)newSelectedRow;
        }
        /// <summary>
        /// Example: rows 2 and 5 with isGroup true give OldSelectedRow 2, NewSelectedRow 5 and
        /// IsGroup true, while Notification stays null.
        /// </summary>
        public ShouldSelectRowEventArg(nint oldSelectedRow, nint newSelectedRow, bool isGroup) : this()
        {
            OldSelectedRow = (int)oldSelectedRow;
            NewSelectedRow = (int)newSelectedRow;
            IsGroup = isGroup;
        }
    }
}
