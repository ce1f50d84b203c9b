/*
 * A scroll view that narrows its content view by a right offset after each standard tiling pass.
 * It also raises a Resize event whenever its superview resizes it.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register("tbTileScrollView")]
    public class tbTileScrollView : NSScrollView
    {
        #region Property

        /// <summary>
        /// Subtracted from the view's bounds width when tiling. For example, 400 wide bounds with
        /// an offset of 16 leave the content view 384 wide; 0 keeps the full width.
        /// </summary>
        public float ContentViewRightOffse { get; set; }

        #endregion Property

        #region Life Cycle

        public tbTileScrollView()
        {
            Initialize();
        }

        public tbTileScrollView(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public tbTileScrollView(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        #endregion Life Cycle

        public override void Tile()
        {
            // Exceptions during tiling are logged as warnings rather than thrown, so layout
            // carries on.
            try
            {
                base.Tile();

                // Runs after base.Tile so it overrides the content size the base pass computed.
                // The new size is based on the scroll view's own bounds.
                CGSize size = this.Bounds.Size;
                size.Width -= ContentViewRightOffse;
                ContentView?.SetFrameSize(size);
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "tbTileScrollView.Tile");
            }
        }

        public override void ResizeWithOldSuperviewSize(CoreGraphics.CGSize oldSize)
        {
            base.ResizeWithOldSuperviewSize(oldSize);
            // Raised after the base resize, so handlers see the new frame.
            Resize?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Resize;

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
