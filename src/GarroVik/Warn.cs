/*
 * Registers a panel class for the warning window. Its CanBecomeKeyWindow override returns false,
 * so the panel is shown without taking keyboard focus.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register("Warn")]
	public class Warn : NSPanel
	{

        #region 构造函数

        public Warn(IntPtr handle) : base(handle)
		{
		}

        [Export("initWithCoder:")]
        public Warn(NSCoder coder) : base(coder)
        {
        }

        #endregion


        #region 重载函数

        public override void AwakeFromNib()
		{
			// base
			base.AwakeFromNib();
		}


		public override bool CanBecomeKeyWindow
		{
			get
			{
				return false ;

			}
		}


    #endregion


      

        void ReleaseDesignerOutlets()
		{
		}
	}
}
