/*
 * Registers a global AppKit monitor for cursor-update events on construction, and writes the
 * current system cursor to the console each time such an event arrives.
 */
using System;
using AppKit;
namespace GarroVik
{
    public class MousePointerListener
    {
        public MousePointerListener()
        {
            // A global monitor only sees events posted to other applications, so this handler
            // never fires for cursor changes inside this app's own windows.
            var globalEvts = NSEvent.AddGlobalMonitorForEventsMatchingMask(NSEventMask.CursorUpdate, MousePointerChanged);
        }
        private void MousePointerChanged(NSEvent mouseEvent)
        {
            var cursor = NSCursor.CurrentSystemCursor;
            Console.WriteLine("Current Cursor Type: " + cursor.ToString());
        }
    }
}
