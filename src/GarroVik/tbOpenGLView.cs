/*
 * NSOpenGLView subclass registered for nib use, with an Image property. Every constructor runs
 * Initialize, which does nothing, and nothing here draws Image.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("tbOpenGLView")]
    public class tbOpenGLView : NSOpenGLView
    {
        public NSImage Image { get; set; }

        public tbOpenGLView()
        {
            Initialize();
        }

        public tbOpenGLView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public tbOpenGLView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
    }
}
