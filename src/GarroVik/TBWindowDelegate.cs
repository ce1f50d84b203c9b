/*
 * Forwards window notifications for losing key status, closing, moving, becoming key and resizing
 * to C# events, each raised with the notification as sender. It also places attached sheets just
 * below a custom title area that is TitleViewHeight points tall.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	public class TBWindowDelegate : NSWindowDelegate
	{
		public event EventHandler DidLostFocus;
		public event EventHandler WindowWillClose;
		public event EventHandler DidWindowMove;
		public event EventHandler DidBecomeKeyWindow;
		public event EventHandler DidWindowResize;
		public nfloat TitleViewHeight { get; set; }
		/// <summary>
		/// True until the first DidBecomeKeyWindow has been raised.
		/// </summary>
		public bool IsFirstDidBecomeKeyWindow { get; private set; } = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:GarroVik.TBWindowDelegate"/> class.
		/// </summary>
		/// <param name="titleViewHeight">Title view height.</param>
		public TBWindowDelegate (nfloat titleViewHeight)
		{
			this.TitleViewHeight = titleViewHeight;
		}

		public override CGRect WillPositionSheet (NSWindow window, NSWindow sheet, CGRect usingRect)
		{
			// Sets the sheet's attach line to the window height minus the title height, e.g. 500 -
			// 40 = 460; AppKit window coordinates grow upward, so this is just below the title
			// area at the top.
			usingRect.Y = window.Frame.Height - TitleViewHeight;
			return usingRect;
		}

		public override void DidResignKey (NSNotification notification)
		{
			DidLostFocus?.Invoke (notification, EventArgs.Empty);
		}

		public override void WillClose (NSNotification notification)
		{
			WindowWillClose?.Invoke (notification, EventArgs.Empty);
		}

		public override void DidMove (NSNotification notification)
		{
			DidWindowMove?.Invoke (notification, EventArgs.Empty);
		}


		public override void DidBecomeKey (NSNotification notification)
		{
			DidBecomeKeyWindow?.Invoke (notification, EventArgs.Empty);
			// Cleared after the handlers run, so handlers of the first DidBecomeKeyWindow still
			// see true.
			IsFirstDidBecomeKeyWindow = false;
		}

		public override void DidResize (NSNotification notification)
		{
			DidWindowResize?.Invoke (notification, EventArgs.Empty);
		}


	}
}
