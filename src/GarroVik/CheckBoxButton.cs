/*
 * Button subclass with a settable integer ActionCode; when created from a native handle it loads
 * unchecked and checked images as Image and AlternateImage.
 */
using Foundation;
using System;
using AppKit;

namespace GarroVik
{
    [Register("CheckBoxButton")]
    public class CheckBoxButton : NSButton
    {
        public int ActionCode { get; set; }

        public CheckBoxButton() { }

        public CheckBoxButton(IntPtr handle) : base(handle) {
            Image = NSImageExtension.LocalImage("rs_checkbox.tiff");
            AlternateImage = NSImageExtension.LocalImage("rs_checked.tiff");
        }
    }
}
