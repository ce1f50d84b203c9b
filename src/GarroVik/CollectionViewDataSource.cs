/*
 * Fills a collection view with a single section whose items are the AirDevice list given to the
 * constructor. Each item is a MirrorViewController that gets its device and is refreshed before it
 * is returned. The delegate class only stores its parent SubViewerController.
 */
using AppKit;
using System.Collections.Generic;
using Foundation;
using System;

namespace GarroVik
{
	public class CollectionViewDataSource : NSCollectionViewDataSource
	{
		List<AirDevice> _Items;

		public CollectionViewDataSource (List<AirDevice> item)
		{
			// The list reference is stored, not copied, so later changes to the caller's list
			// change the item count reported.
			_Items = item;
		}

		#region implemented abstract members of NSCollectionViewDataSource

		public override nint GetNumberOfSections (NSCollectionView collectionView)
		{
			return 1;
		}

		public override nint GetNumberofItems (NSCollectionView collectionView, nint section)
		{
			return _Items.Count;
		}

		public override NSCollectionViewItem GetItem (NSCollectionView collectionView, NSIndexPath indexPath)
		{
			var view = collectionView.MakeItem ("MirrorViewController", indexPath) as MirrorViewController;
			// The item index picks the device directly from the list.
			view.Device = _Items [(int)indexPath.Item];
			view.Refresh ();
			return view;
		}

		#endregion
	}

	public class CollectionViewDelegate : NSCollectionViewDelegateFlowLayout
	{
		SubViewerController _ParentController;

		public CollectionViewDelegate (SubViewerController parentController)
		{
			_ParentController = parentController;
		}
	}
}
