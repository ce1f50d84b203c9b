using Foundation;

namespace GarroVik
{
	partial class SubViewerController
	{
		[Outlet]
		AppKit.NSCollectionView collectionView { get; set; }

		[Outlet]
		AppKit.NSScrollView scrCollection { get; set; }

		[Outlet]
		AppKit.NSView viewEmpty { get; set; }

		[Outlet]
		AppKit.NSView viewMirror { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (collectionView != null) {
				collectionView.Dispose ();
				collectionView = null;
			}

			if (viewMirror != null) {
				viewMirror.Dispose ();
				viewMirror = null;
			}

			if (scrCollection != null) {
				scrCollection.Dispose ();
				scrCollection = null;
			}

			if (viewEmpty != null) {
				viewEmpty.Dispose ();
				viewEmpty = null;
			}
		}
	}
}
