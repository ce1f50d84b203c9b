/*
 * An NSView subclass exposed to the Objective-C runtime under its own name. Its handle constructor
 * and its coder constructor, used when loading from a nib, both call an empty Initialize.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register ("DeleteTask")]
    public class DeleteTask : NSView
    {
        public DeleteTask (IntPtr handle) : base (handle)
        {
            Initialize ();
        }
        [Export ("initWithCoder:")]
        public DeleteTask (NSCoder coder) : base (coder)
        {
            Initialize ();
        }
        void Initialize ()
        {
        }
        void ReleaseDesignerOutlets ()
        {
        }
    }
}
