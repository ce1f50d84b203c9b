/*
 * Shows one file of one device: its name, size, modification time, and either its icon or its
 * image thumbnail. Refresh stores the latest non-null node and device and fills the outlets. For
 * an image with no valid thumbnail, it starts a single background download.
 * DownloadThumbnailHandle applies the result on the main thread, but only if that node is still
 * the one on display. AwakeFromNib sets the labels, runs Refresh again so data passed in before
 * the nib loaded appears, and hooks the view's Resize event. On each resize, getAllHeight sizes
 * the parts, resizeView applies the total, and resizelblName positions them.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using System.IO;

namespace GarroVik
{
    [Register ("PreviewViewController")]
    public partial class PreviewViewController : NSViewController
    {
        /// <summary>
        /// Vertical gap, in points, that resizelblName leaves between the top of the name label and
        /// the bottom of the icon.
        /// </summary>
        private const float _intervalSpace = 8;
        /// <summary>
        /// The last non-null node and device passed to Refresh. They let Refresh() and AwakeFromNib
        /// redraw, and let DownloadThumbnailHandle tell whether a thumbnail that arrives late still
        /// belongs to the file on display.
        /// </summary>
        private AirFileNode _fileNode;
        private AirDevice _device;

        #region Constructors

        public PreviewViewController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public PreviewViewController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        /// <summary>
        /// Loads the view from the nib named "PreviewView" in the main bundle. The outlets are null
        /// until it has loaded, which is why Refresh checks each one.
        /// </summary>
        public PreviewViewController() : base("PreviewView", NSBundle.MainBundle){
			Initialize();
		}

        void Initialize ()
        {
        }
        #endregion

        #region override
        public override void ViewDidLoad ()
        {
            base.ViewDidLoad ();
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();

            try
            {
                // The localized string is a '|'-separated list. Entry 2 becomes the size title and
                // entry 1 the modified title. With fewer than three entries, the nib's titles
                // remain.
                var strArray = "File_Outline_Table_Title".LocalString().Split ('|');
                if (strArray.Length >= 3)
                {
                    lblSizeTitle.StringValue = strArray [2] + ":";
                    lblModifiedTitle.StringValue = strArray [1] + ":";
                }
                lblSizeTitle.TextColor = ThemeColor.GrayTextColor;
                lblModifiedTitle.TextColor = ThemeColor.GrayTextColor;

                lblName.Selectable = true;
                lblSize.Selectable = true;
                lblModified.Selectable = true;

                // The order matters: getAllHeight must size the icon and the name label before
                // resizeView and resizelblName use those frames. The superview's width sets both
                // the icon size and this view's width.
                View.Resize += (sender,e) => {
                    try{
                        if(View.Superview != null)
                        {
                            var all = this.getAllHeight(View.Superview.Frame.Width);
                            resizeView(View.Superview.Frame.Width,all);

                            this.resizelblName();

                        }
                    }
                    catch(Exception ex){
                        Log.Warning(ex,"PrevviewViewController.View.Resize");
                    }
                };

                // Data given to Refresh before the outlets existed is drawn only now.
                this.Refresh(_fileNode,_device);
            }
            catch(Exception ex){
                Log.Warning(ex,"PreviewViewController.AwakeFromNib");
            }
        }
        #endregion

        /// <summary>
        /// The cast means the nib's root view must be a PreviewView.
        /// </summary>
        public new PreviewView View
        {
            get { return (PreviewView)base.View; }
        }

        /// <summary>
        /// Centers viewInfo horizontally at y = 0. For example, a view width of 300 and an info
        /// width of 200 give x = 50. The name label goes at y = info height + 8 (16/2 is integer
        /// division), and the icon is centered at the label's top plus _intervalSpace.
        /// </summary>
        private void resizelblName()
        {
            if(viewInfo!=null){
                var point = new CGPoint((View.Frame.Width-viewInfo.Frame.Width) / 2,0);
                viewInfo.SetFrameOrigin(point.ToInt());
            }
            if(lblName!=null){
                lblName.SetFrameOrigin(new CoreGraphics.CGPoint (lblName.Frame.X, viewInfo.Frame.Height+16/2));
            }
            if(imgIcon!=null){
                imgIcon.SetFrameOrigin(new CoreGraphics.CGPoint ((View.Frame.Width-imgIcon.Frame.Width) / 2, lblName.Frame.Y+lblName.Frame.Height + _intervalSpace).ToInt());
            }
        }
        /// <summary>
        /// The icon is square. Its side is the image's pixel width, or superview width minus 16
        /// when there is no image. A side wider than the superview is cut to superview width minus
        /// 16. For example, a 512 px image in a 300 pt superview gives 284, and a 290 px image
        /// stays 290. The returned height is 24 plus the icon, name label and viewInfo heights.
        /// </summary>
        private nfloat getAllHeight(nfloat superviewWidth)
        {
            // init size to self
            nfloat width = imgIcon.Image!=null?(nfloat)imgIcon.Image.CGImage.Width:(superviewWidth-16);
            if(superviewWidth<width)
            {
                width = superviewWidth-16;
            }

            this.imgIcon.SetFrameSize(new CGSize(width,width));
            // Measures the wrapped name at its current width inside a 200-point-high box, then
            // adds 2 points to the label's height.
            var lblNamesize = this.lblName.Cell.CellSizeForBounds(new CGRect(0,0,this.lblName.Frame.Size.Width,200));
            this.lblName.SetFrameSize(new CGSize(this.lblName.Frame.Width, lblNamesize.Height+2));

            var height = 24+this.imgIcon.Frame.Height+this.lblName.Frame.Height+viewInfo.Frame.Height;
            return height;
        }
        private void resizeView(nfloat width, nfloat height)
        {
            var oldSize = new CGSize(width,height);
            this.View.SetFrameSize(oldSize);
        }
        public void Refresh()
        {
            this.Refresh(_fileNode,_device);
        }

        /// <summary>
        /// Null arguments keep the previous values, so a caller can change only the node or only
        /// the device. Nothing is drawn until both have been set.
        /// </summary>
        public void Refresh(AirFileNode fileNode,AirDevice device)
        {
            try
			{
                if (fileNode!=null)
				{
					this._fileNode = fileNode;
				}

                if (device!=null)
				{
					this._device = device;
				}

                if (this._fileNode!=null && this._device!=null)
				{
					if (imgIcon!=null)
					{
						imgIcon.Image = this._fileNode.DisplayIcon;
					}
					if (this.lblName!=null)
					{
						this.lblName.StringValue = this._fileNode.Name;
					}
					if (this.lblSize!=null)
					{
						this.lblSize.StringValue = FileHelper.FormatFileSize(this._fileNode.Size, true);
					}
					if (this.lblModified!=null)
					{
						this.lblModified.StringValue = DateTimeHelper.FormatDateTime(this._fileNode.ModifiedDate);
                    }

                    if (fileNode.IsImageType)
                    {
                        // With no file adapter for the device, only the generic icon stays.
                        var fileAdapter = AirFileManager.ShareInstance.GetItem (device);
                        if (fileAdapter == null){
                            return;
                        }
                        
                        // The cache path depends on the node and on the device's current status.
                        var strtempfile = Path.Combine (Folder.PhotoThumbnailCacheFolder, fileNode.GetThumbnailTempFile(fileAdapter.Device.Status));
                        if (!fileNode.ThumbnailImage.IsValid ())
                        { 
                            // A null IsLoadThumbnailImage means no download is pending. Setting it
                            // to true before the thread starts stops later refreshes from starting
                            // a second download. The early return leaves DisplayIcon showing until
                            // the handler replaces it.
                            if (!fileNode.IsLoadThumbnailImage.HasValue && fileAdapter.Device.IsLinked)
                            {  
                                fileNode.IsLoadThumbnailImage = true;
                                ThreadManager.ShareInstance.Start ("PreviewViewController.Refresh", () => {
                                    fileAdapter.DownloadThumbnail (fileNode, strtempfile, new DownloadThumbnailHandler ((sender, e) => DownloadThumbnailHandle (fileNode, e)));
                                },null);

                                return;
                            }
                        }
                        if (imgIcon != null && fileNode.ThumbnailImage != null)
                        {
                            //图片方向
                            if (fileNode.Orientation != 0)
                            {
                                // A nonzero Orientation is undone by rotating the thumbnail by its
                                // negative.
                                imgIcon.Image = ImageHelper.GetRotateImage (fileNode.ThumbnailImage, -1 * fileNode.Orientation);
                            }
                            else
                            {
                                imgIcon.Image = fileNode.ThumbnailImage;
                            }
                        }
                    }
				}
            }
            catch(Exception ex){
                Log.Warning(ex,"PreviewViewController.Refresh");
            }
        }

        /// <summary>
        /// A network error resets the flag to null, so a later Refresh for a linked device can try
        /// again. The UI work is queued to the main thread because the download reports from a
        /// background thread.
        /// </summary>
        private void DownloadThumbnailHandle (AirFileNode fileNode, AirFileOperateArgs e)
        {
            if (e.State == AirCloudStateEnum.NetWorkError)
            {
                fileNode.IsLoadThumbnailImage = null;
            }
            
            this.InvokeOnMainThread (delegate {
                // An image that fails to load or is invalid is dropped. The icon changes only if
                // _fileNode still matches the downloaded node, since the user may have moved on to
                // another file.
                if (File.Exists (e.DestFile))
                {
                    try
                    {
                        //----------非常重要，千万不要用file stream来转化成Image再给NSImageView,会死掉的 
                        fileNode.ThumbnailImage = NSImage.FromFile (e.DestFile);
                        if (!fileNode.ThumbnailImage.IsValid ())
                        {
                            fileNode.ThumbnailImage = null;
                        }
                        if (fileNode.ThumbnailImage != null)
                        {
                            if (this._fileNode != null && this._fileNode.CompareTo (fileNode) && imgIcon != null)
                            {
                                if (fileNode.Orientation != 0)
                                {
                                    imgIcon.Image = ImageHelper.GetRotateImage (fileNode.ThumbnailImage, -1 * fileNode.Orientation);
                                }
                                else
                                {
                                    imgIcon.Image = fileNode.ThumbnailImage;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine ("GetFileThumbnail->{0},File={1}",ex.ToString(),e.DestFile);
                    }
                    finally{
						// Runs even when loading fails, so the layout always matches whatever
						// image is now shown.
						this.resizelblName ();
                    }
                }
                else
                {
                    // With no downloaded file, the current node falls back to its generic icon.
                    if (this._fileNode != null && this._fileNode.CompareTo (fileNode) && imgIcon != null)
                    {
                        imgIcon.Image = fileNode.DisplayIcon;
                    }
                }
            });
        }
    }
}
