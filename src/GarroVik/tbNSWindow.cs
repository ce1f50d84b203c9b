using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	public partial class tbNSWindow
	{
		/// <summary>
		/// Height of the title bar: the frame's height beyond the content view.
		/// </summary>
		public nfloat TitleHeight()
		{
			return Frame.Height - ContentView.Frame.Height;
		}

		/// <summary>
		/// With CenterToOwner the window comes up centred on OwnerWindow.
		/// </summary>
		public override void MakeKeyAndOrderFront(NSObject sender)
		{
			var owner = OwnerWindow;
			if (CenterToOwner && !IsVisible && owner != null)
			{
				var rect = owner.Frame;
				SetFrameOrigin(new CGPoint(rect.X + (rect.Width - Frame.Width) / 2, rect.Y + (rect.Height - Frame.Height) / 2).ToInt());
			}
			base.MakeKeyAndOrderFront(sender);
		}
	}
}
