/*
 * Defines a tbNSWindow subclass that forwards key presses to an optional handler and can center
 * itself on its screen's visible area, logging any failure instead of throwing.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;

namespace GarroVik
{
    [Register("ZoomWindow")]
    public class ZoomWindow : tbNSWindow
    {
        public bool IsCloseWindow { get; set; }
        public EventHandler<tbNSEventArgs> KeyDownHandler;
        public ZoomWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen) :
            base(contentRect, aStyle, bufferingType, deferCreation, screen)
        {
            ReleasedWhenClosed = true;

            this.UseAquaAppearnce();
        }

        public override void KeyDown(NSEvent theEvent)
        {
            // Subscribers see the key first, but base.KeyDown still runs afterwards in every case.
            KeyDownHandler?.Invoke(this, new tbNSEventArgs(theEvent));
            base.KeyDown(theEvent);
        }

        public void Center()
        {
            try
            {
                var rectContent = Screen.Frame;

                var rect = Screen.VisibleFrame;
                // For a visible frame of (0, 25, 1440, 875) and a frame of 800×600, the origin is
                // (320, 162.5) before ToInt.
                SetFrameOrigin((new CGPoint(rect.X + (rect.Width - Frame.Width) / 2,
                    rect.Y + (rect.Height - Frame.Height) / 2)).ToInt());
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowConter.Center");
            }
        }

    }
}
