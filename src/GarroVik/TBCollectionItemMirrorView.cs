/*
 * Collection item view for one mirrored device in SubViewerController's grid. Initial records the
 * parent controller, colors the title and wires the close button, then always calls Refresh.
 * Refresh makes this view the mirror controller's display, embeds its view to fill the "mirror"
 * subview and sets the title text. The close button closes the mirror controller and asks the
 * parent to drop the device.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace GarroVik
{
	[Register ("TBCollectionItemMirrorView")]
	public class TBCollectionItemMirrorView : TBCollectionItemView
	{
		SubViewerController _ParentController;

		// inherit base class attribute value
		public override string ItemType { get { return "TBCollectionItemMirrorView"; } }

		public TBCollectionItemMirrorView ()
		{
			Console.WriteLine ("TBCollectionItemMirrorView");
		}

		public TBCollectionItemMirrorView (IntPtr handle) : base (handle)
		{
			Console.WriteLine ("TBCollectionItemMirrorView");
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			// The rounded path both clips and fills. Because clipping keeps only the inner half of
			// the 4-point stroke, about 2 points of the white border show.
			var path = NSBezierPath.FromRoundedRect (Bounds, 4, 4);
			path.AddClip ();
			ThemeColor.BackgroundColor.SetFill ();
			path.Fill ();

			ThemeColor.White.Set ();
			path.LineWidth = 4;
			path.Stroke ();
			path.Dispose ();
		}

		public void Initial (SubViewerController _parentController)
		{
			try {
				_ParentController = _parentController;
				foreach (var view in Subviews) {					
					switch (view.Identifier) {
					case "title":
						view.ToObject <NSTextField> ().TextColor = ThemeColor.BlackTextColor;
						break;
					case "close":
						var button = view.ToObject <NSButton> ();
						button.ToolTip = "Common_Close".LocalBString ();
						button.Image = NSImageExtension.LocalImage ("ic_close.png");
						// Removing the handler before adding it keeps repeated Initial calls from
						// attaching it twice, which would otherwise run the close twice per click.
						button.Activated -= btnclose_Activated;
						button.Activated += btnclose_Activated;
						break;
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "TBCollectionItemMirrorView.Initial");
			} finally {
				// Refresh runs in finally, so the mirror is still embedded even if styling threw.
				Refresh ();
			}
		}

		public void Refresh ()
		{
			try {				
				var controller = AirMirrorManager.ShareInstance.GetItem (Device, "", false);
				if (controller != null) {
					controller.DisplayView = this;
					controller.IsLight = true;
					foreach (var view in Subviews) {					
						switch (view.Identifier) {
						case "mirror":
							view.AddSubview (controller.View);
							// Unlike MirrorViewController, this sizes the embedded view to the
							// mirror subview's own size.
							controller.View.Frame = new CGRect (CGPoint.Empty, view.Frame.Size);
							break;
						case "title":
							view.ToObject <NSTextField> ().StringValue = string.Format ("{0} - {1}", controller.WindowTitle, Device.Name);
							break;
						}
					}
					controller.RefreshScreenshot (true, "TBCollectionItemMirrorView.Refresh", true);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "TBCollectionMirrorView.Refresh");
			}
		}

		private void btnclose_Activated (object sender, EventArgs e)
		{
			var controller = AirMirrorManager.ShareInstance.GetItem (Device, "", false);
			if (controller != null) {
				controller.Close (false, null);
			}
			// The parent is told even when no mirror controller was found, so the item still
			// leaves the grid.
			_ParentController?.OnItemClose (Device);
		}
	}
}
