/*
 * Extension methods for AppKit menus and windows. Show pops an NSMenu up as a context menu near a
 * view. The AddItem overloads all end in one that builds a titled item with an optional click
 * handler and check state. Hide closes a window without letting it be released.
 */
using AppKit;
using System;
using CoreGraphics;

namespace quameVik.CoreFoundation
{
    public static class ExtClass
    {
        public static void Show(this NSMenu menu, NSView parent) 
        {
            Console.WriteLine("menu.Size :" + menu.Size.ToString());
            // Delegates with a zero offset, so the menu is placed from the view's own location.
            Show(menu, parent, CGPoint.Empty);
        }

        public static void Show(this NSMenu menu, NSView parent, CGPoint offset)
        {
            try
            {
                // Fallback event used when there is no parent or it has no window, so
                // PopUpContextMenu still gets a non-null event.
                NSEvent evt = new NSEvent();
                if (parent != null && parent.Window != null)
                {
                    CGPoint p = parent.LocationInWindow(offset);
                    p.Y -= 10;
                    // Builds an application-defined event that carries the point, window number
                    // and graphics context; PopUpContextMenu takes the menu's position from this
                    // event.
                    evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined, p, 0, 0,
                                          parent.Window.WindowNumber, parent.Window.GraphicsContext, 15, 0, 0);
                }
                NSMenu.PopUpContextMenu(menu, evt, parent);
            }
            catch (System.Exception ex)
            {
                Utility.LogException(ex.ToString(), "MenuExtend.Show()");
            }
        }

        public static NSMenuItem AddItem(this NSMenu menu, string strName, string strTitle)
        {
            return AddItem(menu, strName, strTitle, null, false);
        }

        public static NSMenuItem AddItem(this NSMenu menu, string strName, string strTitle, EventHandler click)
        {
            return AddItem(menu, strName, strTitle, click, false);
        }

        public static NSMenuItem AddItem(this NSMenu menu, string strName, string strTitle, EventHandler click, string selectName)
        {
            // strName only decides the check state here: the item is checked when it equals
            // selectName, and the item itself carries just the title and handler.
            return AddItem(menu, strName, strTitle, click, strName == selectName);
        }

        public static NSMenuItem AddItem(this NSMenu menu, string strName, string strTitle, EventHandler click, bool blnCheck)
        {
            NSMenuItem NSButton = new NSMenuItem(strTitle, click);
            NSButton.State = blnCheck ? NSCellStateValue.On : NSCellStateValue.Off;
            menu.AddItem(NSButton);
            return NSButton;
        }

        public static NSMenuItem AddSeparatorItem(this NSMenu menu)
        {
            NSMenuItem NSButton = NSMenuItem.SeparatorItem;
            menu.AddItem(NSButton);
            return NSButton;
        }
        public static void Hide(this NSWindow win)
        {
            // Turning off release-on-close keeps the window object usable, so it can be shown
            // again after Close.
            win.ReleasedWhenClosed = false;
            win.Close();
        }
    }
}
