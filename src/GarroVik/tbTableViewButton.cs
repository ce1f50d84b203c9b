/*
 * Registers an NSButton subclass that switches between two images. Setting NormalImage shows that
 * image at once, and setting IsSelected shows SelectedImage when true or NormalImage when false.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register("tbTableViewButton")]
	public class tbTableViewButton : NSButton
	{     private bool _isSelected;
        private NSImage _normalImage;

        public tbTableViewButton(IntPtr handle) : base(handle) { }

        public tbTableViewButton() : base() { }

        public bool IsSelected
        {
			get => _isSelected;
			set 
			{ 
				_isSelected = value;
				// Changing SelectedImage or NormalImage later updates the displayed image only
				// when IsSelected is set again or NormalImage is assigned.
				if(value)
					this.Image = SelectedImage;
				else
					this.Image = NormalImage;
			}
		}
        
        public NSImage SelectedImage {get;set;}

        public NSImage NormalImage
        {
			get =>_normalImage;
			set
			{
				 _normalImage = value;
				 Image = value;
			}
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
} 
