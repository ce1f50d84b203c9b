/*
 * Outline view that shows bundled right and down arrow images in place of the standard disclosure
 * triangle, and can be reset to a fully collapsed, unselected state.
 */
using System;

using AppKit;
using Foundation;

namespace GarroVik
{
	[Register ("DisclosurOutlineView")]
	public class DisclosurOutlineView : NSOutlineView
	{
		public DisclosurOutlineView (IntPtr handle) : base (handle)
		{
		}
		public DisclosurOutlineView ():base()
		{

		}

		/// <summary>
		/// Collapses every item and clears the selection before the tree is loaded again.
		/// </summary>
		public void Reset ()
		{
			CollapseItem (null, true);
			DeselectAll (null);
		}
			
		public override NSView MakeView (string identifier, NSObject owner)
		{
			// Only the disclosure button view gets the arrow images; every other identifier gets
			// the default view.
			if (identifier.Compare ("NSOutlineViewDisclosureButtonKey")) {
				NSView result = base.MakeView (identifier, owner);
				if (result != null) {
					NSButton button = result.ToObject<NSButton> ();
					button.Image = NSImageExtension.LocalImage ("icon_arrow_right.png");
					button.AlternateImage = NSImageExtension.LocalImage ("icon_arrow_down.png");
				}
				return result;
			}
			return base.MakeView (identifier, owner);
		}
		#region release outlets
		private void ReleaseDesignerOutlets ()
		{
			
		}
		#endregion
	}
}
