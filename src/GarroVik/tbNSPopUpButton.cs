/*
 * Raises WillOpenMenuEvent, with the menu as sender and EventArgs.Empty, when AppKit calls
 * WillOpenMenu. MouseDown also raises the event before base handling when Common.IsLessOS10x11
 * reports true, so subscribers can adjust the menu before it appears on those systems.
 */
using System;
using System.Linq;
using CoreGraphics;

using Foundation;
using AppKit;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
	[Register ("tbNSPopUpButton")]
	public class tbNSPopUpButton : NSPopUpButton
	{
        public EventHandler WillOpenMenuEvent;
        
        #region Constructors
        public tbNSPopUpButton () : base()
		{
		}
		
		// Called when created from unmanaged code
		public tbNSPopUpButton (IntPtr handle) : base (handle)
		{
		}
		#endregion

        public override void WillOpenMenu(NSMenu menu, NSEvent theEvent)
        {
            Log.Debug("tbNSPopUpButton.WillOpenMenu");
            if(WillOpenMenuEvent != null) WillOpenMenuEvent(menu, EventArgs.Empty);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (Common.IsLessOS10x11())
            {
                if (WillOpenMenuEvent != null) WillOpenMenuEvent(Menu, EventArgs.Empty);
            }
            
            Log.Debug("tbNSPopUpButton.MouseDown");
            base.MouseDown(theEvent);
        }
	}
}
