/*
 * Turns Return in a search field into an InsertNewLine event, with the control as sender;
 * returning true marks the command as handled.
 */
using System;
using Foundation;
using ObjCRuntime;
using AppKit;

namespace GarroVik
{
	public class tbSearchFieldDelegate : NSSearchFieldDelegate
	{
		public event EventHandler InsertNewLine;
		public tbSearchFieldDelegate ()
		{
		}

		public override  bool DoCommandBySelector (NSControl control, NSTextView textView, Selector commandSelector)
		{
			if (commandSelector.Name.Compare("insertNewline:")) {
				if (this.InsertNewLine != null) {
					this.InsertNewLine (control, EventArgs.Empty);
				}
				return true;
			}
			return false;
		}
	}
}
