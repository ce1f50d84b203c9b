/*
 * A window class with no behaviour of its own: each of its three constructors, plain, native
 * handle or NSCoder, runs the same empty Initialize method.
 */
using System;
using System.Linq;


using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register ("AirMirrorAlert")]
    public partial class AirMirrorAlert : tbNSWindow
    {
        public AirMirrorAlert ()
        {
            Initialize ();
        }

        public AirMirrorAlert (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        // Called when created from unmanaged code
        [Export ("initWithCoder:")]
        public AirMirrorAlert (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        // Shared initialization code
        void Initialize ()
        {
        }
    }
}
