/*
 * Declares callback signatures for custom menus, table row views, file operations, and new-line
 * insertion; the last one returns a bool.
 */
using AppKit;
using Foundation;
using System;

namespace GarroVik
{
	public delegate NSMenu GetCustomeMenusDelegate(NSMenu menu);

	public delegate NSTableRowView GetTableRowViewDelegate (BusinessItem businessItem);

	public delegate void OperateFileHandler (NSObject sender, AirFileOperateArgs e);

	public delegate bool InsertNewLineDelegate (object sender, EventArgs e);
}
