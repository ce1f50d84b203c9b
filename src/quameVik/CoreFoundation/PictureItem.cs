/*
 * Owns an NSImage for a contact photo and disposes the images it drops. Assigning a different
 * image disposes the previous one first, and every assignment, even of the same image, marks the
 * item modified through the inherited ChangeType. Dispose releases the current image and swallows
 * any exception.
 */
namespace quameVik.CoreFoundation
{
    using AppKit;
    using System;

    public class PictureItem : SubItem
    {
        private NSImage _photoItem;

        public PictureItem()
        {
        }

        public NSImage Photo
        {
            get
            {
                return this._photoItem;
            }
            set
            {
                // The Equals check keeps the incoming image from being disposed when it is the one
                // already held; assigning null disposes the old image.
                if ((this._photoItem != null) && !this._photoItem.Equals(value))
                {
                    this._photoItem.Dispose();
                    this._photoItem = null;
                }
                this._photoItem = value;
                base.ChangeType = ChangeType.Mod;
            }
        }

        public void Dispose()
        {
            try
            {
                if (this._photoItem != null)
                {
                    this._photoItem.Dispose();
                    this._photoItem = null;
                }
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {
            }
        }
    }
}
