/*
 * A text field for Interface Builder that sets its color to the theme's gray text color when it is
 * loaded through its native-handle constructor.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;

namespace GarroVik
{
	//为了方便在ib中设置颜色写的一个标签类
	[Register("tbGrayTextColorLabel")]
	public class tbGrayTextColorLabel : NSTextField
	//tbGrayTextColorLabel为别的nstextfiled继承的类，这个类很简单，只有一个构造函数改变一下颜色，简单的重载
	{
		#region Constructors
		
		// Called when created from unmanaged code
		public tbGrayTextColorLabel (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		void Initialize ()
		{
			this.TextColor = ThemeColor.GrayTextColor;
		}	
		#endregion
	}
}
