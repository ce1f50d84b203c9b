/*
 * Holds the data for one tab of a tbTabView: a title, optional normal and active images, a
 * selection flag, and a tip flag whose setter asks the parent view to redraw when the flag
 * changes.
 */
using AppKit;

namespace GarroVik
{
	public class TabViewItem
	{
		private bool _showTip;
		public TabViewItem()
		{
			Title = "";
			ShowTip = false;
			IsSelected = false;
		}


		public TabViewItem(string title,tbTabView parent)
		{
			Title = title;
			ShowTip = false;
            IsSelected = false;
            Parent = parent;
		}

		/// <summary>
		/// This constructor leaves ShowTip at the field's default of false without going through
		/// the setter.
		/// </summary>
		public TabViewItem(NSImage image,NSImage activateImage,tbTabView parent, string title)
		{
			Image = image;
			ActivateImage = activateImage;
            Parent = parent;
			IsSelected = false;
            Title = title;
		}

		public NSImage Image { get; set; }
		public NSImage ActivateImage { get; set; }
		public string Title { get; set; }
		public bool IsSelected { get; set; }
		public tbTabView Parent { get; set; }

		public bool ShowTip
		{
			get
			{
				return _showTip;
			}
			set
			{
				// The parent is asked to redraw only when the value actually changes. Without a
				// Parent, the new value is only stored.
				if (_showTip != value)
				{
					_showTip = value;
					if (Parent != null)
					{
						Parent.NeedsDisplay = true;
					}

				}
			}
		}
    }
}
