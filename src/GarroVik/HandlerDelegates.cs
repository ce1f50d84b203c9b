/*
 * Declares callback signatures for drops onto a table view and for passing back a single string.
 */
using Foundation;
using AppKit;

namespace GarroVik
{
	public delegate void AcceptDropDelegateForTableView (NSTableView tableView, NSDraggingInfo info);


	#region AddRecipientController delegate
	public delegate void AddRecipientDelegate (string args);
	#endregion
}
