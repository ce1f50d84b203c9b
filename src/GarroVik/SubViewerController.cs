/*
 * Shows devices whose mirror controllers are inline as a grid of fixed 340x604 items, and shows an
 * empty-state view when there are none. Active rebuilds the array controller from the socket's
 * user devices and sets it as the collection content. It then links each item's
 * TBCollectionItemMirrorView back to this controller. An item's close button calls OnItemClose,
 * which removes that device and re-evaluates the empty state.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace GarroVik
{
	[Register ("SubViewerController")]
	public partial class SubViewerController : NSViewController, IBusinessItemView
	{
		NSArrayController _arrayController = new NSArrayController ();

		public SubViewerController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SubViewerController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public SubViewerController () : base ("SubViewer", NSBundle.MainBundle)
		{
			Initialize ();
		}

		private void Initialize ()
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			using (var pool = new NSAutoreleasePool ()) {
				initControls ();
			}
		}

		private void initControls ()
		{
			// Equal minimum and maximum sizes fix every item at 340x604.
			var size = new CGSize (340, 604);
			collectionView.MinItemSize = size;
			collectionView.MaxItemSize = size;
		}

		#region IBusinessItemView

		public void Active (ICWindowEventArgs e)
		{
			_arrayController?.Dispose ();
			// A fresh array controller on each activation drops devices kept from an earlier one.
			_arrayController = new NSArrayController ();
			foreach (var device in AirSocket.ShareInstance.UserDevices) {
				var controller = AirMirrorManager.ShareInstance.GetItem (device, "", false);
				if (controller != null && controller.IsInline) {
					_arrayController.AddObject (device);
				}
			}
			collectionView.Content = _arrayController.ArrangedObjects ();
			// Each item is given this controller so its close button can report back through
			// OnItemClose.
			for (int i = 0, len = _arrayController.ArrangedObjects ().Length; i < len; i++) {
				collectionView.ItemAtIndex (i).View.ToObject<TBCollectionItemMirrorView> ().Initial (this);
			}
			setviewEmpty ();
		}

		public void OnItemClose (AirDevice device)
		{
			_arrayController.RemoveObject (device);
			collectionView.Content = _arrayController.ArrangedObjects ();
			setviewEmpty ();
		}

		private void setviewEmpty ()
		{
			// The empty view is detached first so repeated calls never add it twice. It is added
			// back and centered only when there is no content.
			viewEmpty.RemoveFromSuperview ();
			scrCollection.Hidden = collectionView.Content.Length == 0;
			if (collectionView.Content.Length == 0) {
				View.AddSubview (viewEmpty);
				viewEmpty.ToCenter ();
			}
		}

		public void Deactivate (ICWindowEventArgs e)
		{
			Console.WriteLine ("SubViewerController.Deactivate");
		}

		public void SendAction (string actionName, params object [] args)
		{
		}

		#endregion

		//strongly typed view accessor
		public new SubViewer View {
			get {
				return (SubViewer)base.View;
			}
		}
	}
}
