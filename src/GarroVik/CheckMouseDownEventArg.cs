/*
 * Holds a cancel flag and a mouse-down flag for a mouse-down check.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class CheckMouseDownEventArg
    {
        public bool Cancel { set; get; }
        public bool IsMouseDown { get; set; }
    }
}
