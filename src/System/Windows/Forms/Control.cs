// Stands in for WinForms' Control on the Mac (the project's System.Windows.Forms folder): the base
// of this folder's Form, which is a view here.
using System;
using AppKit;
using Foundation;

namespace System.Windows.Forms
{
    public class Control : NSView
    {
        public Control() { }
        public Control(IntPtr handle) : base(handle) { }
        public Control(NSCoder coder) : base(coder) { }
    }
}
