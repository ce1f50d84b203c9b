/*
 * Draws a panel as a rounded rectangle with 4-point corner radii, clipped to that shape, filled
 * with BackgroundColor and outlined in the theme's light gray.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    [Register("tbCustView")]
    public class tbCustView : NSView
    {
        public NSColor BackgroundColor { get; set; }

        public tbCustView(IntPtr handle) : base(handle)
        {
        }

        public override void AwakeFromNib()
        {
            // Only views loaded from a nib get white here; views built in code stay null until
            // DrawRect substitutes blue.
            BackgroundColor = ThemeColor.White;
            base.AwakeFromNib();
        }

        public tbCustView()
        {
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            Console.WriteLine("DrawRect in tbCustView");
            // Drawing errors are swallowed, leaving whatever was already painted.
            try
            {
                using (new NSAutoreleasePool())
                {
                    NSBezierPath path = NSBezierPath.FromRoundedRect(Bounds, (nfloat)4f, (nfloat)4f);
                    path.AddClip();
                    if (BackgroundColor == null)
                    {
                        BackgroundColor = NSColor.Blue;
                    }
                    BackgroundColor.SetFill();
                    path.Fill();
                    ThemeColor.LightGray.SetStroke();
                    path.Stroke();
                    path.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
