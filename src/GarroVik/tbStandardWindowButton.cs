/*
 * Draws a window title-bar button from images, with the style deciding its images and its window
 * action. The constructor picks hover and normal images plus an AppKit selector for close,
 * minimize, zoom or full screen. DrawRect chooses between the hover, normal and inactive images
 * from IsActivated and IsMouseEntered, and centers the chosen image. A tracking area rebuilt in
 * UpdateTrackingAreas delivers enter events, and on enter the button clears the hover flag on the
 * title views of other tbNSWindow windows. Each image or state setter marks the view for redraw.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;

namespace GarroVik
{
	public class tbStandardWindowButton : NSButton
	{
		#region Member object
		/// <summary>
		/// Fixed by the style constructor. The IntPtr constructor leaves it at its default, with no
		/// images.
		/// </summary>
		private readonly StandWindowButtonEnum _buttonStyle;
		private NSImage _mouseEnterImage;
		private NSImage _mouseLeaveImage;
		private NSImage _nonActivateImage;

		private bool _IsActivated;
		private bool _IsMouseEntered;
		private NSTrackingArea _trackingArea;
		#endregion

		#region Members
		public bool IsMouseEntered {
			get { return _IsMouseEntered; }
			set {
				// Redraws only when the value actually changes.
				if(_IsMouseEntered != value) {
					_IsMouseEntered = value;
					NeedsDisplay = true;
				}
			}
		}

		public bool IsActivated {
			get { return _IsActivated; }
			set {
				// Same change check as IsMouseEntered, so repeated assignments cost no redraw.
				if(_IsActivated != value) {
					_IsActivated = value;
					NeedsDisplay = true;
				}
			}
		}

		public StandWindowButtonEnum ButtonStyle { get { return _buttonStyle; } }

		#endregion

		public tbStandardWindowButton (StandWindowButtonEnum buttonStyle)
		{
			_buttonStyle = buttonStyle;
			switch(_buttonStyle) {
				case StandWindowButtonEnum.Close:
					_mouseLeaveImage = NSImageExtension.LocalImage ("close_button_nor.png");
					_mouseEnterImage = NSImageExtension.LocalImage ("close_button_sel.png");
					// This constructor sets no Target, and AppKit sends an action with a nil
					// target along the responder chain.
					Action = new Selector ("performClose:");
					break;
				case StandWindowButtonEnum.Minimize:
					_mouseLeaveImage = NSImageExtension.LocalImage ("mini_button_nor.png");
					_mouseEnterImage = NSImageExtension.LocalImage ("mini_button_sel.png");
					Action = new Selector ("performMiniaturize:");
					break;
				case StandWindowButtonEnum.Zoom:
					_mouseLeaveImage = NSImageExtension.LocalImage ("zoom_button_nor.png");
					_mouseEnterImage = NSImageExtension.LocalImage ("zoom_button_sel.png");
					Action = new Selector ("performZoom:");
					break;
				case StandWindowButtonEnum.FullScreen:
					// Full screen reuses the zoom button's normal image and has its own hover
					// image.
					_mouseLeaveImage = NSImageExtension.LocalImage ("zoom_button_nor.png");
					_mouseEnterImage = NSImageExtension.LocalImage ("fullscreen_button.png");
					Action = new Selector ("toggleFullScreen:");
					break;
			}
			// All styles share the same inactive image.
			_nonActivateImage = NSImageExtension.LocalImage ("button_nonactive.png");
		}

		public tbStandardWindowButton (IntPtr handle) : base(handle)
		{}

		public void SetImages (NSImage mouseEnterImage, NSImage mouseLeaveImage, NSImage nonActivateImage)
		{
			_mouseEnterImage = mouseEnterImage;
			_mouseLeaveImage = mouseLeaveImage;
			_nonActivateImage = nonActivateImage;
			NeedsDisplay = true;
		}

		public NSImage MouseEnterImage { 
			get { return _mouseEnterImage; }
			set {
				_mouseEnterImage = value;
				NeedsDisplay = true;
			}
		}

		public NSImage MouseLeaveImage { 
			get { return _mouseLeaveImage; }
			set {
				_mouseLeaveImage = value;
				NeedsDisplay = true;
			}
		}

		public NSImage NonActivateImage { 
			get { return _nonActivateImage; }
			set {
				_nonActivateImage = value;
				NeedsDisplay = true;
			}
		}

		#region Override
		/// <summary>
		/// Hover wins in both states and shows the enter image. Without hover, an activated button
		/// shows the leave image and an inactive one the non-activate image. A null image draws
		/// nothing.
		/// </summary>
		public override void DrawRect (CGRect dirtyRect)
		{
			NSImage buttonImage = null;

			if (IsActivated) {
				if (IsMouseEntered) {
					buttonImage = _mouseEnterImage;
				} else {
					buttonImage = _mouseLeaveImage;
				}
			} else if (IsMouseEntered) {
				buttonImage = _mouseEnterImage;
			} else {
				buttonImage = _nonActivateImage;
			}

			if (buttonImage == null)
				return;

			CGRect bounds = Bounds;
			CGSize imageSize = buttonImage.Size;
			CGRect fromRect = new CGRect (CGPoint.Empty, imageSize);
			// The image is centered at its own size, not scaled. Example: 20x20 bounds and a 14x14
			// image give origin (3,3).
			CGRect toRect = new CGRect ((bounds.Width - imageSize.Width) / 2, 
				(bounds.Height - imageSize.Height) / 2, 
				imageSize.Width, 
				imageSize.Height);
			buttonImage.Draw (toRect, fromRect, NSCompositingOperation.SourceOver, 1.0f, true, (NSDictionary)null);
		}
		
		public override void MouseEntered (NSEvent theEvent)
		{
			onMouseEntered ();
			base.MouseEntered (theEvent);
		}

		/// <summary>
		/// For every other window that is a tbNSWindow whose TitleView is a
		/// tbStandWindowButtonView, sets that view's IsMouseEntered to false. Any exception is
		/// logged and swallowed.
		/// </summary>
		void onMouseEntered ()
		{
			try {
				if (Window != null) {
					foreach (var win in NSApplication.SharedApplication.Windows) {
						if (!win.IsEqual (Window)) {
							if (win.IsEqualOrSubclassOf<tbNSWindow> ()) {
								var airWin = win.ToObject<tbNSWindow> ();
								if (airWin.TitleView != null) {
									if (airWin.TitleView.IsEqualOrSubclassOf<tbStandWindowButtonView> ())
										airWin.TitleView.ToObject<tbStandWindowButtonView> ().IsMouseEntered = false;
								}	
							}
						}
					}
				}
			} catch(Exception ex) {
				Log.Warning (ex, "MouseEntered");
			}
		}

		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			// Removes the old area and nulls the field, so the getter builds a fresh one from the
			// current Bounds before it is added.
			RemoveTrackingArea (TrackingArea);
			TrackingArea = null;
			AddTrackingArea (TrackingArea);
		}

		NSTrackingArea TrackingArea {
			get { 
				if(_trackingArea == null) {
					// Built lazily. ActiveAlways delivers events whatever the window's key state,
					// and InVisibleRect makes the area follow the visible rect.
					_trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.ActiveAlways | 
						NSTrackingAreaOptions.MouseEnteredAndExited | 
						NSTrackingAreaOptions.MouseMoved | 
						NSTrackingAreaOptions.ActiveInActiveApp | 
						NSTrackingAreaOptions.InVisibleRect, 
						this, 
						null);
				}
				return _trackingArea;
			}
			set { 
				_trackingArea = value;
			}
		}
		#endregion
	}
}
