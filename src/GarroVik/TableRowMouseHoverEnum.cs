/*
 * Declares row hover states, where Show is 0 and so the default, plus a row subview update
 * callback.
 */
using System;
using Foundation;
using AppKit;
 
namespace GarroVik
{
    public enum TableRowMouseHoverEnum : int
    {
        Hide = 1,
        Show = 0,
        MustShow = 2,
        MustHide,
    }

    public delegate void UpdateRowColumnSubViewHandler(object sender, NSObject item, NSView subView, nint row);
}
