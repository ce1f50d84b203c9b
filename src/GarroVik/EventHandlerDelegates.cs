/*
 * Declares two handler signatures, one for action-view events and one for accepted drops.
 */
using Foundation;

namespace GarroVik
{
	/// <summary>
	///自定义NotificationCenter
	/// </summary>
	public delegate void ActionViewHandler (object sender, ActionViewEventArgs e);
	public delegate void AcceptDropHandler (NSObject sender, AcceptDropEventArg e);
}
