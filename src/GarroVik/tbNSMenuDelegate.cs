using System;
using AppKit;

namespace GarroVik
{
	/// <summary>
	/// Menu delegate that tells DidClose when its menu closes.
	/// </summary>
	public class tbNSMenuDelegate : NSMenuDelegate
	{
		public event EventHandler DidClose;

		public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
		{
		}

		public override void MenuDidClose(NSMenu menu)
		{
			DidClose?.Invoke(menu, EventArgs.Empty);
		}
	}
}
