/*
 * Text field registered as tbRedColorLabel that sets its text color to the theme red when it is
 * created from a native handle.
 */
using System;
using Foundation;
using AppKit;


namespace GarroVik.zControls.TextFields
{
    [Register ("tbRedColorLabel")]
    public class tbRedColorLabel : NSTextField
    {
        public tbRedColorLabel (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        void Initialize ()
        {
            TextColor = ThemeColor.Red;
        }


        void ReleaseDesignerOutlets ()
        {
        }
    }
}
