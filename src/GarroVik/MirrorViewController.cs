/*
 * Collection view item that shows one AirDevice's mirror. The data source sets Device and then
 * calls Refresh. Refresh finds the device's mirror controller and makes this item's view its
 * display. It embeds the controller's view in the subview tagged "mirror" and writes the window
 * title and device name into the "title" field. Selection switches the background between dark and
 * light gray, and the view gets 4-point corners once the nib wakes.
 */
using System;
using Foundation;
using AppKit;


namespace GarroVik
{
    [Register ("MirrorViewController")]
	public class MirrorViewController : NSCollectionViewItem
    {
		public AirDevice Device { get; set; }

        public MirrorViewController (IntPtr handle) : base (handle)
        {
			Initialize ();
        }

		[Export ("initWithCoder:")]
		public MirrorViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public MirrorViewController () : base ("MirrorView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		private void Initialize ()
		{		
		}
		
		//strongly typed view accessor
		public new MirrorView View {
			get {
				return (MirrorView)base.View;
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			View.ToObject<WhiteView> ().CornerRadius = 4;
		}

		public override bool Selected {
			get {
				return base.Selected;
			}
			set {
				base.Selected = value;
				if (value) {
					View.ToObject<WhiteView> ().BackgroundColor = ThemeColor.DarkGray;
				} else {
					View.ToObject<WhiteView> ().BackgroundColor = ThemeColor.LightGray;
				}
			}
		}

		public void Refresh ()
		{
			// When no mirror controller exists for Device, Refresh changes nothing.
			var controller = AirMirrorManager.ShareInstance.GetItem (Device, "", false);
			if (controller != null) {
				controller.DisplayView = View;
				controller.IsLight = true;
				foreach (var view in View.Subviews) {					
					switch (view.Identifier) {
					case "tools":
						break;
					case "mirror":
						view.AddSubview (controller.View);
						// The embedded view is sized to the controller's WindowSize rather than to
						// the mirror subview's frame.
						controller.View.Frame = new CoreGraphics.CGRect (CoreGraphics.CGPoint.Empty, controller.WindowSize);
						break;
					case "title":
						var textField = view.ToObject<NSTextField> ();
						textField.StringValue = string.Format ("{0} - {1}", controller.WindowTitle, Device.Name);
						textField.TextColor = ThemeColor.BlackTextColor;
						break;
					}
				}
				controller.RefreshScreenshot (true, "TBCollectionItemMirrorView.Refresh", true);
			}
		}
	}
}
