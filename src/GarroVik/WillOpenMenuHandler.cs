/*
 * Callback signature that receives an AppKit menu together with an event.
 */
using Foundation;
using AppKit;
 
namespace GarroVik
{
    public delegate void WillOpenMenuHandler(NSMenu menu, NSEvent theEvent);
}
