/*
 * Registers an NSView subclass for native lookup; both native constructors call Initialize, which,
 * like ReleaseDesignerOutlets, has an empty body.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
namespace GarroVik
{
    [Register("AMController")]
	public class AMController : NSView
	{
        #region 构造函数

        public AMController(IntPtr handle) : base(handle) { Initialize(); }

        [Export("initWithCoder:")]
		public AMController(NSCoder coder) : base(coder) { Initialize(); }

        #endregion

		void Initialize()
        {
        }
        void ReleaseDesignerOutlets()
        {



        }
    }
}
