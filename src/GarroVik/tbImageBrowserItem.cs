using System;
using System.Collections.Generic;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// One photo of the photo viewer: the file node, the adapter that downloads it (null for a
	/// local file), and the download in progress with its progress.
	/// </summary>
	public class tbImageBrowserItem : NSObject
	{
		public AirFileAdapter Adapter { get; private set; }
		public AirFileNode PhotoItem { get; private set; }
		public AirFileTransItem TransItem { get; set; }
		public int ProgressValue { get; set; }

		public tbImageBrowserItem(AirFileAdapter adapter, AirFileNode photoItem)
		{
			Adapter = adapter;
			PhotoItem = photoItem;
		}
	}

	/// <summary>
	/// The photos, the one to show first and where they are, handed to the photo viewer.
	/// </summary>
	public class tbImageBrowserEventArgs : NSObject
	{
		public List<tbImageBrowserItem> Items { get; set; }
		public tbImageBrowserItem SelectedItem { get; set; }
		public bool IsLocal { get; set; }
	}
}
