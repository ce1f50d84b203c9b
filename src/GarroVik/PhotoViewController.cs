/*
 * Runs a full-window photo viewer for macOS: it shows one photo from a list of browser items, with
 * a thumbnail table on the right, a floating toolbar at the bottom, arrow buttons at the sides and
 * a centred tip box. The constructor stores the list, the selected item and the file adapter and
 * subscribes to the adapter's Callback; AwakeFromNib then builds the table, selects the starting
 * row and wires buttons; DisposeMe removes the subscription. For remote items the preview is
 * downloaded into Folder.PhotoPrevViewCacheFolder and thumbnails into
 * Folder.PhotoThumbnailCacheFolder, with progress arriving through fileAdapter_Callback.
 * PhotoItem.IsLoad is shared state across displayImage, the callback and canbeOperation: null
 * means a download is needed, true means one is running, false means the image is ready.
 */
using Foundation;
using System;
using System.Linq;
using AppKit;
using System.Collections.Generic;
using System.Drawing;
using CoreAnimation;
using System.IO;
using CoreGraphics;
using System.ComponentModel;
namespace GarroVik
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so XIB files and native
    /// code can refer to it as PhotoViewController.
    /// </summary>
    [Register("PhotoViewController")]
    public class PhotoViewController : NSViewController
    {
        #region Property

        #region Private
        /// <summary>
        /// Result codes compared with SetPhotoOrientationResult.Code in savePhotoOrientation; any
        /// other code falls through to the network-or-missing message.
        /// </summary>
        const int successCode = 0;
        const int fileNotExists = 2;
        const int saveFailCode = 5;
        /// <summary>
        /// Item list that navigation counts, index lookups and the arrow visibility rules use;
        /// initControls builds the table data source from it.
        /// </summary>
        List<tbImageBrowserItem> _photoItems;
        /// <summary>
        /// Source of device state, downloads, external SD card paths and rotation saving; the
        /// constructor subscribes to its Callback event and DisposeMe removes that subscription.
        /// </summary>
        AirFileAdapter _fileAdapter;
        tbTableViewDelegate _tableDelegate;
        /// <summary>
        /// Item currently shown in the large image view. displayImage sets it, fileAdapter_Callback
        /// matches progress against it, and canbeOperation and the save path require it to be
        /// non-null.
        /// </summary>
        tbImageBrowserItem _currPhotoItem;
        TBTableViewDataSourceForPhotoView _tableDatasource;
        /// <summary>
        /// _tmrCloseTip hides the tip box after showGuidTip's delay and is cancelled whenever a new
        /// tip appears; _tmrCloseTools is the one-shot 5-second timer that auto-hides the toolbar
        /// after the viewer first opens.
        /// </summary>
        NSTimer _tmrCloseTip,_tmrCloseTools;
        /// <summary>
        /// _isFirstShow stays true until the toolbar timer fires or the user clicks, and while it
        /// is true mouse movement does not toggle the toolbar. _isMouseDown records a click-pinned
        /// state that freezes overlays. _canCloseToolbar is false while the pointer is in the
        /// toolbar band or after a toolbar button press, which keeps the timer from hiding the
        /// toolbar.
        /// </summary>
        bool _isFirstShow = true,_isMouseDown,_isLocal,_isShowscrtablePhoto,_isShowLeftRightButton,_isShowviewTools, _canCloseToolbar = true;
        #endregion

        #region Public

        /// <summary>
        /// Set to true after a rotation is saved on the device; within this class it is only
        /// written.
        /// </summary>
        public bool IsUpdate
        {
            get;
            set;
        }

        #endregion

        #endregion

        #region Construct
        #region #4

        #region #1
        /// <summary>
        /// Called when created from unmanaged code
        /// 
        /// 当UI元素创建时调用
        /// </summary>
        /// <param name="handle">Handle.</param>
        public PhotoViewController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }
        #endregion

        #region #2
        /// <summary>
        /// Called when created directly from a XIB file
        ///
        /// 当从XIB文件创建时调用
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public PhotoViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        #endregion

        #region #3

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroVik.PhotoViewController"/> class.
        /// </summary>
		/// <param name="items">Items.</param>
		/// <param name="selectedItem">Selected item.</param>
		/// <param name="fileAdapter">File adapter.</param>
		/// <param name="isLocal">If set to <c>true</c> is local.</param>
		public PhotoViewController(List<tbImageBrowserItem> items,tbImageBrowserItem selectedItem,AirFileAdapter fileAdapter,bool isLocal)
            : base ("PhotoView", NSBundle.MainBundle)
		{
			// selectedItem must not be null, because its progress is reset and its PhotoItem is
			// read straight away.
			_photoItems = items;
            _currPhotoItem = selectedItem;
			_fileAdapter = fileAdapter;
            _isLocal = isLocal;
            _currPhotoItem.ProgressValue = 0;
            //仅仅当原先是数据错误时做变化。
            //When initialize, the image doesn't be loaded yet. so, we'll try donwloading when it's appeared.
            if(!System.IO.File.Exists(System.IO.Path.Combine(Folder.PhotoPrevViewCacheFolder,_currPhotoItem.PhotoItem.TempFileName)))
            {
                // When no cached preview exists but the item is flagged as loaded (false), the
                // flag is set back to null so that the first displayImage call starts a new
                // download instead of trying to read a file that is not there.
                if (_currPhotoItem.PhotoItem.IsLoad == false)
                {
                    _currPhotoItem.PhotoItem.IsLoad = null;
                }
            }
			if(_fileAdapter != null)
            {
                //View手动创建，超级让人纠结的。这里采取的办法是先注销再注册。对应的方法为Dispose中的。
                //Manually creating the View, the event really confused me. The method for that is relocation.
                _fileAdapter.Callback -= fileAdapter_Callback;
                _fileAdapter.Callback += fileAdapter_Callback;
            }
            Initialize();
        }
        /// <summary>
        /// Receives adapter events on any thread and re-posts itself to the main thread before
        /// touching views. Only DownloadPhoto events are handled: the progress is copied to the
        /// matching table item, and when the event is for the displayed item the image view is
        /// updated according to the transfer state.
        /// </summary>
        void fileAdapter_Callback(AirFileOperateArgs e)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    fileAdapter_Callback(e);
                });
                return;
            }
            try
            {
                if (e.Operate == AirFileOperateEnum.DownloadPhoto)
                {
                    // The matching row item is found with PhotoItem.CompareTo, so thumbnails in
                    // the table can show progress for any photo, not only the one on screen.
                    var viewDatasource = tablePhoto.DataSource as TBTableViewDataSourceForPhotoView;
                    if (viewDatasource != null)
                    {
                        var item = viewDatasource.Items.Find(a => a.PhotoItem.CompareTo(e.Target));
                        if (item != null)
                        {
                            item.ProgressValue = e.TransItem.ProgressValue;
                        }
                    }
                    // Only the current item drives the large view, so a download that finishes
                    // after the user has moved to another photo does not replace the picture.
                    if (_currPhotoItem != null && e.Target != null && _currPhotoItem.PhotoItem.CompareTo(e.Target))
                    {
                        var photoImageView = imgPhoto as tbDrawImageView;
                        _currPhotoItem.ProgressValue = e.TransItem.ProgressValue;
                        switch (e.TransItem.TransState)
                        {
                            // Every failure state stops the loading display and shows a retry
                            // option with a localized failure tip; clicking retry goes through
                            // imgPhoto_ButtonClick back into displayImage.
                            case AirCloudStateEnum.NetWorkError:
                            case AirCloudStateEnum.NoFileError:
                            case AirCloudStateEnum.NoTempFile:
                            case AirCloudStateEnum.WriteFail:
                            case AirCloudStateEnum.Fail:
                            case AirCloudStateEnum.DiskSpaceFail:
                            case AirCloudStateEnum.ReplaceFail:
                            case AirCloudStateEnum.MoveFail:
                            case AirCloudStateEnum.NoPermission:
                            case AirCloudStateEnum.LinkDeviceFail:
                                photoImageView.IsLoadImage = false;
                                photoImageView.CanRetry = true;
                                photoImageView.LoadFailTip = "File_PhotoView_LoadImage_Fail".LocalString();
                                break;
                            // While the transfer runs, the new progress is pushed into the view
                            // and the view is redrawn so the indicator moves.
                            case AirCloudStateEnum.Running:
                                photoImageView.ProgressValue = e.TransItem.ProgressValue;
                                //#2634 Redraw the image when transmitting.
                                photoImageView.Invalidate();
                                break;
                            // On completion IsLoad becomes false, so the one-argument displayImage
                            // skips the download branch, finds the cached file and hands it to the
                            // two-argument overload, which decodes it and shows it.
                            case AirCloudStateEnum.Completed:
                                _currPhotoItem.PhotoItem.IsLoad = false;
                                displayImage(_currPhotoItem);
                                break;
                            // The remaining states leave the view as it is; progress was already
                            // copied above.
                            case AirCloudStateEnum.Cancel:
                                break;
                            case AirCloudStateEnum.MD5Error:
                                break;
                            case AirCloudStateEnum.DataFlowInsufficient:
                                break;
                            case AirCloudStateEnum.Start:
                                break;
                            case AirCloudStateEnum.End:
                                break;
                            case AirCloudStateEnum.ReceivedResponse:
                                break;
                            case AirCloudStateEnum.DataFlowFail:
                                break;
                            case AirCloudStateEnum.DeviceOnLine:
                                break;
                            case AirCloudStateEnum.FileNameIsNotValid:
                                break;
                            default:
                                break;
                        }
                        // Writes the view's progress next to the event's progress to the console
                        // after every DownloadPhoto event for the current item.
                        Console.WriteLine("------------> imageView.ProgressValue={0},e.TransItem.ProgressValue={1}", photoImageView.ProgressValue, e.TransItem.ProgressValue);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example from an outlet or data source that is already gone,
                // is logged and swallowed so the adapter's event dispatch continues.
                Log.Warning(ex, "PhotoViewController.fileAdapter_Callback");
            }
        }
        /// <summary>
        /// Shareds the initialize.
        /// </summary>
        void Initialize()
        {
        }

        /// <summary>
        /// Frees Resource.
        /// </summary>
        public void DisposeMe()
        {

            // Removes the adapter subscription and drops references. The owner has to call this,
            // because the adapter's event otherwise keeps this controller reachable.
            if (_fileAdapter != null)
            {
                //View手动创建，超级让人纠结的。这里采取的办法是先注销。
                //Manually creating the View, the event really confused me. The method for that is relocation.
                _fileAdapter.Callback -= fileAdapter_Callback;
            }

            _photoItems  = null;     
            _tableDatasource = null;
            _fileAdapter = null;
            _tableDelegate = null;
            _currPhotoItem = null;
        }
        #endregion

        #endregion
        #endregion

        #region Loaded and Initialize View
        /// <summary>
        /// Hides the base View property and casts it to PhotoView; the cast throws if the loaded
        /// root view is of another class.
        /// </summary>
        public new PhotoView View
        {
            get { return (PhotoView)base.View; }
        }
        /// <summary>
        /// Read-only view of the item list; it is null after DisposeMe.
        /// </summary>
        public IEnumerable<tbImageBrowserItem> PhotoItems{
            get{ 
                return _photoItems;
            }
        }
        /// <summary>
        /// Runs once the XIB outlets are connected. initControls comes first because it builds the
        /// table and shows the starting photo, and the methods after it set images, button handlers
        /// and tooltips. The autorelease pool drains the native temporaries made during setup.
        /// </summary>
        public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
            using (new NSAutoreleasePool())
            {
                initControls();
                initControlsImage();
                initControlsAction();
                initControlsTitle();
            }
		}
        #region 重绘光道TABLE的遮挡
        /// <summary>
        /// Refits the photo to the view and re-centres the toolbar horizontally while keeping its
        /// vertical position. For example, a 1000-point-wide window with a 400-point toolbar puts
        /// the toolbar at x = 300.
        /// </summary>
        public void Invalidate(){
            if (imgPhoto != null)
            {
                (this.imgPhoto as tbDrawImageView).SuitSize();
            }
            if (viewTools2 != null)
            {
                var rect = this.View.Window.Frame;
                viewTools2.SetFrameOrigin(new CGPoint((rect.Width - viewTools2.Frame.Width) / 2, viewTools2.Frame.Top).ToInt());
            }
        }

        /// <summary>
        /// Returns true when writing to the external SD card is blocked: either
        /// Device.IsAndDroid4x4() is true, or AirHelper.IsAndDroidEqualOrGreater5x reports true and
        /// Ex_SDCard_Uri is null or empty. With showMessage set, the matching authorization sheet
        /// is opened first. The result is computed on its own, so it is the same whether or not a
        /// message was shown.
        /// </summary>
        bool isEmptyEx_SDUriOrAndDroid4x4(string fromModule, bool showMessage = true)
        {
            bool result = false;

            if (showMessage)
            {
                //判断是否ex_sd4.4之下的授权
                if (this._fileAdapter.Device.IsAndDroid4x4())
                {
                    showAlertEx_SDAuthorizeGuidFor4x4(false);
                }
                //判断是否ex_sd5.0之上
                else if (AirHelper.IsAndDroidEqualOrGreater5x(this._fileAdapter.Device) && string.IsNullOrEmpty(_fileAdapter.Ex_SDCard_Uri))
                {
                    showAlertEx_SDAuthorizeGuidFor5x(fromModule);
                }
            }

            if (this._fileAdapter.Device.IsAndDroid4x4() || (AirHelper.IsAndDroidEqualOrGreater5x(this._fileAdapter.Device) && string.IsNullOrEmpty(this._fileAdapter.Ex_SDCard_Uri)))
            {
                result = true;
            }

            return result;
        }
        /// <summary>
        /// Shows File4x4PromptWindowController as a sheet on the viewer window, hopping to the main
        /// thread first because sheets must be started there.
        /// </summary>
        void showAlertEx_SDAuthorizeGuidFor4x4(bool showOption)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    showAlertEx_SDAuthorizeGuidFor4x4(showOption);
                });
                return;
            }

            File4x4PromptWindowController authorize = new File4x4PromptWindowController(this._fileAdapter.Device.DeviceID, showOption);
            authorize.Window.WillClose += (sender1, e1) =>
            {
                // Ending the sheet when the window closes keeps the sheet session from staying
                // open after the prompt window closes itself; the completion handler then orders
                // the window out.
                NSApplication.SharedApplication.EndSheet(authorize.Window);
                authorize = null;
            };

            authorize.Window.Center();
            NSApplication.SharedApplication.BeginSheet(authorize.Window, this.View.Window, delegate
            { 
                authorize.Window.OrderOut(null);
            });
        }

        /// <summary>
        /// Same sheet pattern as the previous method, but for Android5xAuthorizeController, which
        /// receives the adapter itself.
        /// </summary>
        void showAlertEx_SDAuthorizeGuidFor5x(string fromModule)
        {
            if(!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        showAlertEx_SDAuthorizeGuidFor5x(fromModule);
                    });
                return;
            }

            var authorize = new Android5xAuthorizeController(_fileAdapter, false);
            authorize.Window.WillClose += (sender1, e1) => 
            {
                NSApplication.SharedApplication.EndSheet (authorize.Window);
                authorize = null;
            };

            authorize.Window.Center ();
            NSApplication.SharedApplication.BeginSheet (authorize.Window, this.View.Window, delegate 
            {
                authorize.Window.OrderOut (null);
            }); 
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Sets the localized tooltips. The turn tooltip keys follow the action each button
        /// performs: btnTurnRight runs setPhotoOrientation(true) and Turnleft, so it gets the
        /// TurnLeft tip, and btnTurnleft gets the TurnRight tip.
        /// </summary>
        void initControlsTitle()
        {
            (imgPhoto as tbDrawImageView).LoadingTip = "File_Loading_Tip".LocalString();
			btnPrev.ToolTip = "File_PhotoView_Prev_Tip".LocalString ();
            btnLeftGuid.ToolTip = "File_PhotoView_Prev_Tip".LocalString();
			btnNext.ToolTip = "File_PhotoView_Next_Tip".LocalString ();
            btnRightGuid.ToolTip = "File_PhotoView_Next_Tip".LocalString();
			btnZoomin.ToolTip = "File_PhotoView_Zoomin_Tip".LocalString ();
			btnZoomout.ToolTip = "File_PhotoView_Zoomout_Tip".LocalString ();
			btnActualSize.ToolTip = "File_PhotoView_ActualSize_Tip".LocalString ();
			btnSuitableSize.ToolTip = "File_PhotoView_SuitableSize_Tip".LocalString ();
            btnTurnRight.ToolTip = "File_PhotoView_TurnLeft_Tip".LocalString ();
			btnTurnleft.ToolTip = "File_PhotoView_TurnRight_Tip".LocalString ();
			btnSave.ToolTip = "File_PhotoView_Save_Tip".LocalString ();
			btnExit.ToolTip = "Common_Close".LocalString ();
		}
        /// <summary>
        /// Loads button and logo images. imgGuidTip gets the GIF that showGuidTip displays in place
        /// of text when the tip string is empty.
        /// </summary>
        void initControlsImage()
        {
            btnPrev.Image = "photo_view_back.png".LocalImage();
            btnNext.Image = "photo_view_last.png".LocalImage();
            btnZoomout.Image = "photo_view_zoomout.png".LocalImage();
            btnZoomin.Image = "photo_view_zoomin.png".LocalImage();
            btnTurnRight.Image = "photo_view_turnright.png".LocalImage();
            btnTurnleft.Image = "photo_view_turnleft.png".LocalImage();
            btnSuitableSize.Image = "photo_view_fullsize.png".LocalImage(); //适合窗口大小
            btnActualSize.Image = "photo_view_suitsize.png".LocalImage(); //实际大小
            btnExit.Image = "photo_view_exit.png".LocalImage();
            imgLogo.Image = "ic_full_airmirror_logo.png".LocalImage();
            btnLeftGuid.Image = "photo_view_back.png".LocalImage();
            btnRightGuid.Image = "photo_view_last.png".LocalImage();
            imgGuidTip.Image = ResourcesHelper.GetResourceGifImage("ime_editing.gif", true);
            btnSave.Image = "view_save.png".LocalImage();
        }
        /// <summary>
        /// Builds the table with its data source and delegate, selects the starting photo, styles
        /// the overlays, starts the toolbar auto-hide timer, lays out the toolbar and sets the
        /// initial button visibility. Any exception is logged, and the steps after the failing line
        /// are skipped.
        /// </summary>
        void initControls()
        {
            try
            {
                this.lblPoint.StringValue = "";
                // The delegate is given the selection handler, so row changes made by the user or
                // by onSelectRow reach tablePhoto_SelectionChanged.
                _tableDelegate = new tbTableViewDelegate(tablePhoto, tablePhoto_SelectionChanged);
                _tableDatasource = new TBTableViewDataSourceForPhotoView(_photoItems, true);

                _tableDelegate.GetCoreGetRowView += tableDelegate_GetCoreGetRowView;
                _tableDelegate.GetTableCellViewForItem += tableDelegate_GetTableCellViewForItem;

                this.tablePhoto.DataSource = _tableDatasource;
                this.tablePhoto.Delegate = _tableDelegate;
                this.tablePhoto.ReloadData();
                // InUpdating is cleared only after the first ReloadData, so selection events
                // raised while the table fills are ignored by tablePhoto_SelectionChanged.
                this._tableDatasource.InUpdating = false;
                this.tablePhoto.BackgroundColor = ThemeColor.ScreenBackgroundColor;
                CGRect bounds;
                // The selected item is located by PhotoItem.CompareTo. If it is not in the list
                // (index -1), no row is selected and no photo is shown until the user navigates.
                if (this._currPhotoItem != null)
                {
                    int r = this._photoItems.FindIndex(a => a.PhotoItem.CompareTo(this._currPhotoItem.PhotoItem));
                    if (r != -1)
                    {
                        this.onSelectRow(r, true);
                    }
                }
                viewtablePhoto.BackgroundColor = ThemeColor.ShadowGray;
                this.viewtablePhoto.WantsLayer = true;
                this.viewtablePhoto.Layer.CornerRadius = 4;
                this.scrtablePhoto.WantsLayer = true;
                this.scrtablePhoto.Layer.CornerRadius = 4;

                // Hidden explicitly because the isShowscrtablePhoto setter below only acts on a
                // change, and its backing field already starts as false.
                viewtablePhoto.Hidden = true;
                (imgPhoto as tbDrawImageView).ZoomChanged += (sender, e) =>
                {
                    // Every zoom change shows the zoom percentage as a tip for 0.6 seconds.
                    this.showGuidTip("ZoomChanged", (this.imgPhoto as tbDrawImageView).ZoomPersent, 0.6f);
                };
               
                // One-shot after 5 seconds: it ends the first-show period and hides the toolbar
                // unless the user has pinned it with a click or is holding it open through the
                // toolbar band or a button press.
                _tmrCloseTools = NSTimer.CreateScheduledTimer(5, delegate
                    {
                        _isFirstShow = false;
                        if(!_isMouseDown && _canCloseToolbar)
                        {
                            isShowviewTools = false;
                        }
                    });

                // Gives the toolbar a black, 70% opaque, rounded background layer.
                viewTools2.WantsLayer = true;
                viewTools2.Layer.BackgroundColor = ThemeColor.Black.CGColor;
                viewTools2.Layer.Opacity = 0.7f;
                viewTools2.Layer.CornerRadius = 6;

                // Centres the toolbar 10 points above the bottom and pins the thumbnail column to
                // the right edge at full height. For example, in a 1200 by 800 view a 500-point
                // toolbar starts at x = 350, and a 200-point column occupies x 1000 to 1200.
                bounds = View.Frame;
                viewTools2.SetFrameOrigin(new CGPoint((bounds.Width - viewTools2.Frame.Width) / 2, 10).ToInt());
                viewtablePhoto.Frame = new CGRect(bounds.Width - viewtablePhoto.Frame.Width, 0, viewtablePhoto.Frame.Width, bounds.Height);

				// When Common.IsLessOS10x10() is true, mouse and key input also arrive through
				// PhotoView's handler events. Removing each handler before adding it keeps exactly
				// one subscription.
				if(Common.IsLessOS10x10())
				{
					//action
					View.MouseMovedHandler -= mouseMove;
					View.MouseMovedHandler += mouseMove;
					View.MouseDownHandler -= mouseDown;
					View.MouseDownHandler += mouseDown;
					View.MouseMouseExitedHandler -= mouseExited;
					View.MouseMouseExitedHandler += mouseExited;
                    View.KeyDownHandler -= keyDownHandler;
                    View.KeyDownHandler += keyDownHandler;
				}
                // Shows the toolbar at start; because _isFirstShow is still true, the setter
                // leaves the auto-hide timer running.
                isShowviewTools = true;
                isShowscrtablePhoto = false;
                // Save stays hidden until a rotation differs from the original, the right-turn
                // button is hidden for local files, and the left-turn button is always hidden
                // here. resetButtonTools then lays out only the visible buttons.
                btnSave.Hidden = true;
                btnTurnRight.Hidden = _isLocal;
                btnTurnleft.Hidden = true;
                resetButtonTools();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PhotoViewController.initControls");
            }
        }
        /// <summary>
        /// Leaving the view hides every overlay and clears the pinned state, so the next click
        /// starts unpinned.
        /// </summary>
        void mouseExited(object sender, NSEvent theEvent)
        {
            isShowscrtablePhoto = false;
            isShowLeftRightButton = false;
            isShowviewTools = false;
            _isMouseDown = false;
        }
        /// <summary>
        /// A click inside the visible toolbar is ignored so that pressing a button does not also
        /// toggle the overlays. Any other click toggles the pinned state and shows or hides the
        /// table, side arrows and toolbar together.
        /// </summary>
        void mouseDown(object sender, NSEvent theEvent)
        {
            _isFirstShow = false;
            if (viewTools2.Hidden == false)
            {
                if (viewTools2.Frame.Contains(theEvent.LocationInWindow))
                {
                    return;
                }
            }
            _isMouseDown = !_isMouseDown;
            isShowscrtablePhoto = _isMouseDown;
            isShowLeftRightButton = _isMouseDown;
            isShowviewTools = _isMouseDown;
        }
        /// <summary>
        /// While pinned by a click, movement changes nothing. Otherwise the pointer position
        /// chooses the overlays: the right column shows the table, 240-point bands at each side
        /// show the arrows, and the bottom 120 points show the toolbar. For example, in a 1200 by
        /// 800 view with a 200-point column, the point (1100, 400) shows the table and arrows and
        /// hides the toolbar.
        /// </summary>
        void mouseMove(object sender, NSEvent theEvent)
        {
            if (_isMouseDown)
            {
                return;
            }
            var b = this.View.Frame;
            var width = this.viewtablePhoto.Frame.Width;
            CGRect right = new CGRect(b.Width - 240, 0, 240, b.Height);
            CGRect left = new CGRect(0, 0, 240, b.Height);
            CGRect toolbar = new CGRect(0, 0, b.Width, 120);
            var temp = new CGRect(this.View.Frame.Width - width, 0, width, this.View.Frame.Height);
            var temppoint = theEvent.LocationInWindow;

            isShowscrtablePhoto = temp.Contains(temppoint);
            isShowLeftRightButton = right.Contains(temppoint) || left.Contains(temppoint);
            // During the first-show period the toolbar's visibility is left to the 5-second timer.
            if (!_isFirstShow){
                isShowviewTools = toolbar.Contains(temppoint);
            }
            // While the pointer is in the toolbar band, the timer is not allowed to hide the
            // toolbar.
            _canCloseToolbar = !toolbar.Contains(temppoint);
        }
        /// <summary>
        /// Collects the visible buttons in a fixed order, with previous and next only when there is
        /// more than one photo. It then sizes the toolbar to fit them and places them left to
        /// right. For example, three 32-point buttons give width 8 + 3 × 40 = 128 and a toolbar 168
        /// wide, with buttons at x 28, 68 and 108, leaving 28 points on each side.
        /// </summary>
        void resetButtonTools(){
            bool enabled = _photoItems.Count > 1;
            List<NSButton> buttons = new List<NSButton>();
            if (enabled)
            {
                buttons.Add(btnPrev);
                buttons.Add(btnNext);
            }
            btnNext.Hidden = !enabled;
            btnPrev.Hidden = !enabled;
            if(btnZoomout.Hidden == false){
                buttons.Add(btnZoomout);
            }
            if (btnZoomin.Hidden == false)
            {
                buttons.Add(btnZoomin);
            }
            if (btnActualSize.Hidden == false)
            {
                buttons.Add(btnActualSize);
            }
            if (btnSuitableSize.Hidden == false)
            {
                buttons.Add(btnSuitableSize);
            }

            if (btnTurnRight.Hidden == false)
            {
                buttons.Add(btnTurnRight);
            }
            if (btnSave.Hidden == false)
            {
                buttons.Add(btnSave);
            }
            if (btnExit.Hidden == false)
            {
                buttons.Add(btnExit);
            }
            nfloat space = 20;
            nfloat splitwidth = 8;//每个位置的宽度。
            nfloat width = 8;
            nfloat left = 0;
            nfloat top = 0;

            nfloat toolbarWidth = 0;
            buttons.ForEach((obj) =>
            {
                width += obj.Frame.Width + splitwidth;
            });
            toolbarWidth = width + space * 2;
            CGRect framet = this.viewTools2.Frame;
            CGRect fRoot = this.View.Frame;
            viewTools2.Frame = new CGRect((fRoot.Width - toolbarWidth) / 2, framet.Top, toolbarWidth, framet.Height);
            left = space + splitwidth;
            // Buttons are centred vertically using btnNext's height, so all buttons are expected
            // to share that height.
            top = (framet.Height - btnNext.Frame.Height) / 2;
            buttons.ForEach((obj) =>
            {
                framet = obj.Frame;
                obj.Frame = new CGRect(left, top, framet.Width, framet.Height).ToInt();
                left += framet.Width + splitwidth;
            });
            buttons.Clear();
        }
        /// <summary>
        /// Steps the current item's orientation by 90 degrees: turnLeft goes 0→270→180→90→0, and
        /// the other direction goes 0→90→180→270→0. Any value not in the chain, such as 45, becomes
        /// 0. The save button is shown only while the new value differs from OriginalOrientation;
        /// for example, two turns from 0 give 180 and show it, and four turns give 0 and hide it
        /// again.
        /// </summary>
        void setPhotoOrientation(bool turnLeft)
        {
            if (this._currPhotoItem == null || this._currPhotoItem.PhotoItem == null)
            {
                return;
            }
            var node = this._currPhotoItem.PhotoItem;
            int orient = node.Orientation;
            int originalOrientation = node.OriginalOrientation;
            //计算图片角度
            if (turnLeft)
            {
                if (orient == 0)
                {
                    orient = 270;
                }
                else if (orient == 270)
                {
                    orient = 180;
                }
                else if (orient == 180)
                {
                    orient = 90;
                }
                else
                {
                    orient = 0;
                }
            }
            else
            {
                if (orient == 0)
                {
                    orient = 90;
                }
                else if (orient == 90)
                {
                    orient = 180;
                }
                else if (orient == 180)
                {
                    orient = 270;
                }
                else
                {
                    orient = 0;
                }
            }
            node.Orientation = orient;
            btnSave.Hidden = orient == originalOrientation;
            this.resetButtonTools();
        }

        /// <summary>
        /// Reloads the row that shows this node in column 0, on the main thread. Nothing happens
        /// when the node is not in the table.
        /// </summary>
        void refreshtablePhoto(AirFileNode node)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(new Action(() =>
                    {
                        refreshtablePhoto(node);
                    }));
                return;
            }
            var src = this.tablePhoto.DataSource as TBTableViewDataSourceForPhotoView;
            var index = src.Items.FindIndex(a => a.PhotoItem.CompareTo(node));
            if (index != -1)
            {
                this.tablePhoto.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
            }
        }
        /// <summary>
        /// Builds the cell for a row. Out-of-range rows return null, and only the "photo" column is
        /// filled. Local files load straight from disk. Remote files use the cached thumbnail when
        /// it is valid; otherwise they show the placeholder icon and start one thumbnail download,
        /// but only when the device is linked.
        /// </summary>
        NSView tableDelegate_GetTableCellViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            NSTableCellView rowView = null;
            try
            {
                TBTableViewDataSourceForPhotoView viewDatasource = tableView.DataSource as TBTableViewDataSourceForPhotoView;
                if (row >= viewDatasource.Items.Count)
                {
                    return null;
                }
                AirFileNode item = viewDatasource.Items[row].PhotoItem;
                rowView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                if (rowView != null)
                {
                    if (tableColumn.Identifier.Compare("photo"))
                    {
                        rowView.TextField.StringValue = item.Name;
                        if (_isLocal)
                        {
                            rowView.ImageView.Image = getImageFromLocal(item.FullName);
                        }
                        else
                        {
                            // The thumbnail cache file name depends on the device's current
                            // status, so the same file can map to different cache paths.
                            string strtempfile = Path.Combine(Folder.PhotoThumbnailCacheFolder, item.GetThumbnailTempFile(_fileAdapter.Device.Status));
                            if (!item.ThumbnailImage.IsValid())
                            {
								// The handler is declared first and assigned afterwards so the
								// download thread started below can receive it.
								DownloadThumbnailHandler callback = null;
								// An invalid thumbnail is cleared and the placeholder icon is
								// shown until the download finishes.
								item.ThumbnailImage = null;
                                rowView.ImageView.Image = item.DisplayIcon;

                                callback = new DownloadThumbnailHandler((sender, e) =>
                                {
                                    // A network error resets the flag to null, so the next time
                                    // this cell is built a new download can start.
                                    if (e.State == AirCloudStateEnum.NetWorkError)
                                    {
                                        item.IsLoadThumbnailImage = null;
                                    }
                                    if (File.Exists(e.DestFile))
                                    {
                                        this.BeginInvokeOnMainThread(() =>
                                        {
                                            item.ThumbnailImage = e.DestFile.ToImage();
                                            if (item.ThumbnailImage.IsValid())
                                            {
                                                // Table cells are reused while scrolling. If this
                                                // cell now belongs to another row, the photo's own
                                                // row is reloaded instead of writing the thumbnail
                                                // into the reused cell.
                                                if (tableView.RowForView(rowView) != row)
                                                {
                                                    refreshtablePhoto(item);
                                                }
                                                else if (item.Orientation != 0)
                                                {
                                                    // The thumbnail is rotated by the negative
                                                    // orientation; for example, an orientation of 90
                                                    // rotates it by -90.
                                                    rowView.ImageView.Image = ImageHelper.GetRotateImage(item.ThumbnailImage, -1 * item.Orientation);
                                                }
                                                else
                                                {
                                                    rowView.ImageView.Image = item.ThumbnailImage;
                                                }
                                            }
                                            else
                                            {
                                                Log.Debug("tableDelegate_GetTableCellViewForItem. ThumbnailImage isvalid!");
                                            }
                                        });
                                    }
                                });
                                // IsLoadThumbnailImage is null only before the first attempt or
                                // after a network error, so a thumbnail download starts at most
                                // once until it fails.
                                if (!item.IsLoadThumbnailImage.HasValue && _fileAdapter.Device.IsLinked)
                                {
                                    item.IsLoadThumbnailImage = true;
                                    ThreadManager.ShareInstance.Start("GetFileThumbnailForImage", delegate
                                    {
                                        _fileAdapter.DownloadThumbnail(item, strtempfile, callback);
                                    });
                                }
                            }
                            else
                            {
                                if (item.Orientation != 0)
                                {
                                    rowView.ImageView.Image = ImageHelper.GetRotateImage(item.ThumbnailImage, -1 * item.Orientation);
                                }
                                else
                                {
                                    rowView.ImageView.Image = item.ThumbnailImage;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tableDelegate_GetTableCellViewForItem");
            }
            return rowView;
        }
        /// <summary>
        /// Uses the photo's full path as the row view identifier, so MakeView returns the row view
        /// made earlier for that same file. Otherwise it creates a rounded custom row with a grey
        /// selection colour. Returns null when there is no data source, the row is out of range or
        /// an exception occurs.
        /// </summary>
        NSTableRowView tableDelegate_GetCoreGetRowView(NSTableView tableView, int row)
        {
            try
            {
                if (tableView.DataSource == null)
                {
                    return null;
                }
                TBTableViewDataSourceForPhotoView viewDatasource = tableView.DataSource as TBTableViewDataSourceForPhotoView;
                if (row >= viewDatasource.Items.Count)
                {
                    return null;
                }
                string key = viewDatasource.Items[row].PhotoItem.FullName;
                var result = tableView.MakeView(key, tableView);
                if (result == null)
                {
                    result = new TBTableRowView()
                    {
                        Identifier = key,
                        IsCustomRow = true,
                        SelectedBackgroundColor = ImageHelper.NSColorFromRgb(100, 100, 100, 1)
                    };
                    result.WantsLayer = true;
                    result.Layer.CornerRadius = 4;
                }
                return result as NSTableRowView;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tableDelegate_GetCoreGetRowView");
            }
            return null;
        }
        /// <summary>
        /// Shows the photo for the newly selected row. It ignores "no selection" (-1), rows past
        /// the end, and changes made while the data source is still updating.
        /// </summary>
        void tablePhoto_SelectionChanged(object sender, ShouldSelectRowEventArg e)
        {
            var newRow = e.NewSelectedRow;
            if (newRow == -1)
            {
                return;
            }
            var src = (tablePhoto.DataSource as TBTableViewDataSourceForPhotoView);
            if (newRow >= src.Items.Count)
            {
                return;
            }
            //表格初始化，加载行选择事件，忽略次时间。
            if (src.InUpdating)
            {
                return;
            }
            var item = src.Items[newRow];
            displayImage(item);
        }
        /// <summary>
        /// Returns null when the NSImage constructor throws; the exception is logged.
        /// </summary>
        NSImage getImageFromLocal(string filePath)
        {
            NSImage result = null;
            try
            {
                result = new NSImage(filePath);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getImageFromLocal");
            }
            return result;
        }
        /// <summary>
        /// Makes the item current and shows it. Local items load from disk. For remote items with
        /// no cached file and IsLoad null, a background download starts with IsLoad set to true.
        /// While IsLoad is true, the saved progress is shown. A cached file, or IsLoad false, goes
        /// to the two-argument overload, which decodes the file.
        /// </summary>
        void displayImage(tbImageBrowserItem imageItem)
        {
            this._currPhotoItem = imageItem;
            var photoItem = imageItem.PhotoItem;
            string fileOnPC = Path.Combine(Folder.PhotoPrevViewCacheFolder, photoItem.TempFileName);
            var imageView = imgPhoto as tbDrawImageView;
            if (_isLocal)
            {
                imageView.Image = getImageFromLocal(photoItem.FullName);
            }
            else
            {
                // Clears any earlier failure tip before the new photo's state is decided.
                imageView.LoadFailTip = "";
                if (!File.Exists(fileOnPC))
                {
                    //防错，假如没有设置为NULL才设置。
                    if (photoItem.IsLoad == false)
                    {
                        photoItem.IsLoad = null;
                    }
                }
                // Checked again because the block above may have just changed IsLoad from false to
                // null for a missing file.
                if (!File.Exists(fileOnPC))
                {
                    //已下载或者网络正常的情况下会被重新赋予下载的标记位。当网络错误时假如不退出不会再重新赋值下载标记位。
                    if (photoItem.IsLoad == null)
                    {
                        imageView.IsLoadImage = true;
                        photoItem.IsLoad = true;
                        //Download the requested file if it doesn't exist
                        var bg = new BackgroundWorker();
                        bg.DoWork += (object s, DoWorkEventArgs e1) =>
                        {
                            _fileAdapter.DownloadPhotoWithoutThread(imageItem, fileOnPC);
                        };
                        bg.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs e1) =>
                        {
                            displayImage(imageItem, fileOnPC);
                        };
                        bg.RunWorkerAsync();
                        // Returns so the progress branch below does not also run for this call;
                        // progress updates come from fileAdapter_Callback.
                        return;
                    }
                }
                // IsLoad true means a download is still running from this call or an earlier one,
                // so only a progress snapshot is drawn.
                if (photoItem.IsLoad == true)
                {
                    imageView.IsLoadImage = true;
                    imageView.ProgressValue = imageItem.ProgressValue;
                    imageView.Invalidate();
                }
                else
                {
                    displayImage(imageItem, fileOnPC);
                }
            }
        }
        /// <summary>
        /// Cancels a pending hide timer so that an older tip's timer cannot hide a newer tip.
        /// </summary>
        void setInvalidateTipTimer()
        {
            if (_tmrCloseTip != null)
            {
                _tmrCloseTip.Invalidate();
                _tmrCloseTip = null;
            }
        }
        /// <summary>
        /// Shows a tip box centred in the view, on the main thread. An empty tip shows the animated
        /// image in a fixed 90 by 31 box; text gets a label sized to fit plus 20 points. For
        /// example, an 80-point label makes a 100-point box at x 450 in a 1000-point view, with the
        /// label at x 11 inside the box. A positive showTimer hides the box after that many
        /// seconds; zero leaves it shown until hideGuidTip.
        /// </summary>
        void showGuidTip(string fromModule,string tip = "",float showTimer = 0, bool lockControl = false)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(new Action(() =>
                {
                    showGuidTip(fromModule,tip, showTimer, lockControl);
                }));
                return;
            }
            try
            {
    
                this.setInvalidateTipTimer();
                // Vertical centre computed from the box's current height before any resizing.
                var mid = (View.Frame.Height - viewGuidTip.Frame.Height) / 2;
                viewGuidTip.Hidden = false;
                bool isEmptyTip = string.IsNullOrEmpty(tip);
                nfloat lblwidth = 0;
                nfloat lblHeight = viewGuidTip.Frame.Height;
                nfloat left = 0;
                //如果没有记忆的提示，加载loading中的旋转图片。
                if (isEmptyTip)
                {
                    viewGuidTip.SetFrameSize(new CGSize(90, 31));
                    viewGuidTip.SetFrameOrigin(new CGPoint((View.Frame.Width - viewGuidTip.Frame.Width) / 2, mid).ToInt());
                    lblwidth = viewGuidTip.Frame.Width;
                    left = (lblwidth - imgGuidTip.Frame.Width) / 2;
                    // Centres the animated image inside the 90 by 31 box, one point lower than the
                    // exact centre.
                    mid = (lblHeight - imgGuidTip.Frame.Height) / 2 + 1;
                    imgGuidTip.SetFrameOrigin(new CGPoint(left, mid).ToInt());
                }
                else
                {
                    lblGuidTip.StringValue = tip;
                    lblGuidTip.SizeToFit();
                    lblwidth = (lblGuidTip.Frame.Width + 20).ToInt();
                    left = (View.Frame.Width - lblwidth) / 2;
                    viewGuidTip.Frame = new CGRect(left, mid, lblwidth, lblHeight).ToInt();

                    left = (lblwidth - lblGuidTip.Frame.Width) / 2 + 1;
                    mid = (lblHeight - lblGuidTip.Frame.Height) / 2 + 1;
                    lblGuidTip.SetFrameOrigin(new CGPoint(left, mid).ToInt());
                }
                // The background image view is sized to the box and its image rebuilt at the box's
                // new width with ResourcesHelper's tip background.
                imgGuidTipBg.SetFrameSize(viewGuidTip.Frame.Size);
                imgGuidTipBg.SetFrameOrigin(new CGPoint(0, 0));
                imgGuidTipBg.Image = NSImageExtension.GetThreePartImage(ResourcesHelper.GetImage("ime_tip_bg.png"), imgGuidTipBg.Frame.Width, 15, 15);

                // Exactly one of the label and the animated image is visible, depending on whether
                // tip text was given.
                lblGuidTip.Hidden = isEmptyTip;
                imgGuidTip.Hidden = !isEmptyTip;
                imgGuidTipBg.SetFrameSize(viewGuidTip.Frame.Size);
                imgGuidTipBg.SetFrameOrigin(new CGPoint(0, 0));
                imgGuidTipBg.Image = NSImageExtension.GetThreePartImage(ResourcesHelper.GetImage("ime_tip_bg.png"), imgGuidTipBg.Frame.Width, 15, 15);
                // Locking disables navigation and rotation and hides save until
                // setControlEnabled(true, ...) runs, either through hideGuidTip or when a save
                // finishes.
                if (lockControl)
                {
                    setControlEnabled(false, false);
                }
                if (showTimer > 0)
                {
                    _tmrCloseTip = NSTimer.CreateScheduledTimer(showTimer, delegate
                    {
                        viewGuidTip.Hidden = true;
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PhotoViewController.showGuidTip");
            }
        }
        /// <summary>
        /// Enables or disables the previous, next, arrow and turn buttons and the table, on the
        /// main thread. Disabling always hides save; enabling shows save only when enabledSave is
        /// true. The toolbar is laid out again because save's visibility changes its width.
        /// </summary>
        void setControlEnabled(bool enabled, bool enabledSave)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(new Action(() =>
                    {
                        setControlEnabled(enabled,enabledSave);
                    }));
                return;
            }
            btnLeftGuid.Enabled = enabled;
            btnRightGuid.Enabled = enabled;
            btnTurnRight.Enabled = enabled;
            btnTurnleft.Enabled = enabled;
            btnPrev.Enabled = enabled;
            btnNext.Enabled = enabled;
            if (!enabled)
            {
                btnSave.Hidden = !enabled;
            }
            else
            {
                btnSave.Hidden = !enabledSave;
            }
            resetButtonTools();
            tablePhoto.Enabled = enabled;
        }
        /// <summary>
        /// Re-enables the controls, with save hidden unless asked for, and hides the tip.
        /// onSelectRow calls this on every navigation, so the save button disappears whenever the
        /// photo changes.
        /// </summary>
        void hideGuidTip(bool enabledSave = false)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(new Action(() =>
                {
                    hideGuidTip(enabledSave);
                }));
                return;
            }
            setControlEnabled(true,enabledSave);
            viewGuidTip.Hidden = true;
        }
        /// <summary>
        /// Finishes showing a remote photo from its cache file. A valid image sets IsLoad false,
        /// goes into the view only if the item is still current, and fills in a missing thumbnail.
        /// An invalid file shows the invalid-image tip. With no file, the transfer state chooses
        /// the tip. Every path except a valid image leaves IsLoad null, so the next display attempt
        /// downloads again.
        /// </summary>
        void displayImage(tbImageBrowserItem browserItem, string fileOnPC)
        {
            try
            {
                tbDrawImageView imageView = imgPhoto as tbDrawImageView;
                imageView.LoadFailTip = "";
                imageView.IsLoadImage = false;
                var tuple = browserItem;
                if (File.Exists(fileOnPC))
                {
                    var img1 = fileOnPC.ToImage();
                    if (img1.IsValid())
                    {
                        tuple.PhotoItem.IsLoad = false;
                        // The user may have moved to another photo during the download, so the
                        // image is assigned only when the full names still match.
                        if (_currPhotoItem != null && _currPhotoItem.PhotoItem.FullName.Compare(tuple.PhotoItem.FullName))
                        {
                            imageView.Image = img1;
                        }
                        if (!tuple.PhotoItem.ThumbnailImage.IsValid())
                        {
                            tuple.PhotoItem.ThumbnailImage = img1;
                        }
                    }
                    else
                    {
                        imageView.LoadFailTip = "File_PhotoView_Invalid_Image".LocalString();
                        tuple.PhotoItem.IsLoad = null;
                    }
                }
                else
                {
                    // Without transfer information there is nothing to explain the missing file,
                    // so the not-exist tip is shown.
                    if (tuple.TransItem != null)
                    {
                        switch (tuple.TransItem.TransState)
                        {
                            case AirCloudStateEnum.NetWorkError:
                            case AirCloudStateEnum.NoFileError:
                            case AirCloudStateEnum.NoTempFile:
                            case AirCloudStateEnum.WriteFail:
                            case AirCloudStateEnum.Fail:
                            case AirCloudStateEnum.DiskSpaceFail:
                            case AirCloudStateEnum.ReplaceFail:
                            case AirCloudStateEnum.MoveFail:
                            case AirCloudStateEnum.NoPermission:
                            case AirCloudStateEnum.LinkDeviceFail:
                                imageView.CanRetry = true;
                                imageView.LoadFailTip = "File_PhotoView_LoadImage_Fail".LocalString();
                                break;
                            // A transfer reported complete whose file is still missing is shown as
                            // an invalid image.
                            case AirCloudStateEnum.Completed:
                                if (!File.Exists(fileOnPC))
                                {
                                    imageView.LoadFailTip = "File_PhotoView_Invalid_Image".LocalString();
                                }
                                break;
                            case AirCloudStateEnum.MD5Error:
                            case AirCloudStateEnum.DataFlowInsufficient:
                            case AirCloudStateEnum.Start:
                            case AirCloudStateEnum.End:
                            case AirCloudStateEnum.ReceivedResponse:
                            case AirCloudStateEnum.DataFlowFail:
                            case AirCloudStateEnum.DeviceOnLine:
                            case AirCloudStateEnum.FileNameIsNotValid:
                            default:
                                break;
                        }
                    }
                    else
                    {
                        imageView.LoadFailTip = "File_PhotoView_Not_Exist_ImageFile".LocalString();
                    }
                    // After a failed download the worker's completion lands here and sets IsLoad
                    // to null, so the retry button (imgPhoto_ButtonClick) starts a new download
                    // instead of waiting on one that has ended.
                    tuple.PhotoItem.IsLoad = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PhotoViewController.displayImage");
            }
        }


        #endregion
        #endregion


        #region ToolCLickEven

        /// <summary>
        /// These overrides forward to the same handlers that PhotoView's events use in
        /// initControls, then let the base class handle the event.
        /// </summary>
        public override void MouseExited (NSEvent theEvent)
		{
			mouseExited (this, theEvent);
			base.MouseExited (theEvent);
		}

        public override void MouseMoved(NSEvent theEvent)
        {
           mouseMove(this, theEvent);
            base.MouseMoved(theEvent);
        }

		public override void MouseDown (NSEvent theEvent)
		{
			mouseDown(this, theEvent);
			base.MouseDown (theEvent);
		}

		/// <summary>
		/// Acts only on a change. The thumbnail column stays hidden when the table has one row or
		/// none, even when showing is requested, and the photo is marked for redraw.
		/// </summary>
		bool isShowscrtablePhoto {
			set { 
				if (this._isShowscrtablePhoto != value) {
					this._isShowscrtablePhoto = value;
                    viewtablePhoto.Hidden = !value || this.tablePhoto.RowCount <= 1;
					this.imgPhoto.NeedsDisplay = true;
				}
			}
		}

		/// <summary>
		/// Acts only on a change. The side arrows stay hidden when there is one photo or none.
		/// </summary>
		bool isShowLeftRightButton {
			set {
				if (this._isShowLeftRightButton != value) {
					this._isShowLeftRightButton = value;
					this.btnLeftGuid.Hidden = !value || this._photoItems.Count <= 1;
					this.btnRightGuid.Hidden = !value || this._photoItems.Count <= 1;
				}
			}
		}

        /// <summary>
        /// Acts only on a change. After the first-show period, any change cancels and drops the
        /// auto-hide timer, so from then on only the pointer and clicks control the toolbar. During
        /// the first-show period the timer is kept so it can still fire.
        /// </summary>
        bool isShowviewTools
        {
            set
            {
                if (this._isShowviewTools != value)
                {
                    if (this._isFirstShow == false)
                    {
                        if (this._tmrCloseTools != null)
                        {
                            this._tmrCloseTools.Invalidate();
                        }
                        this._tmrCloseTools = null;
                    }
                    this._isShowviewTools = value;
                    this.viewTools2.Hidden = !value;
                }

            }
        }
        
        /// <summary>
        /// The side arrow buttons share the previous and next handlers. The image view's
        /// ButtonClick is its retry button.
        /// </summary>
        void initControlsAction()
        {
            this.btnLeftGuid.Activated += btnPrev_Activated;
            this.btnPrev.Activated += btnPrev_Activated;
            this.btnNext.Activated += btnNext_Activated;
            this.btnRightGuid.Activated += btnNext_Activated;
            this.btnExit.Activated += btnExit_Activated;
            this.btnZoomin.Activated += btnZoomin_Activated;
            this.btnZoomout.Activated += btnZoomout_Activated;
            this.btnSuitableSize.Activated += btnSuitableSize_Activated;
            this.btnTurnleft.Activated += btnTurnleft_Activated;
            this.btnTurnRight.Activated += btnTurnRight_Activated;
            this.btnActualSize.Activated += btnActualSize_Activated;
            this.btnSave.Activated += btnSave_Activated;
            (imgPhoto as tbDrawImageView).ButtonClick += imgPhoto_ButtonClick;
        }

        /// <summary>
        /// Retry shows the current photo again; with IsLoad set back to null by the failure path,
        /// this starts a new download.
        /// </summary>
        private void imgPhoto_ButtonClick(object sender, EventArgs e)
        {
			if (this._currPhotoItem != null) {
				displayImage (this._currPhotoItem);
			}
        }

        /// <summary>
        /// Reports the click through TDConnector.ShareInstance.Collect and saves the current
        /// rotation, but only when canbeOperation allows it.
        /// </summary>
        void btnSave_Activated (object sender, EventArgs e)
		{
			if (!canbeOperation) {
				return;
			}
            TDConnector.ShareInstance.Collect(_fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoTurnSaveClick, "", FunctionSucceed.None);
            savePhotoOrientation();
        }

        /// <summary>
        /// Shows the photo at actual size and the resulting zoom percentage for 0.6 seconds.
        /// Clearing _canCloseToolbar keeps the auto-hide timer from closing the toolbar after the
        /// press.
        /// </summary>
        void btnActualSize_Activated(object sender, EventArgs e)
        {
            if (!canbeOperation)
            {
                return;
            }
            _canCloseToolbar = false;
            TDConnector.ShareInstance.Collect(_fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewActualSizeClick, "", FunctionSucceed.None);
            var imageView = imgPhoto as tbDrawImageView;
            imageView.RealSize();
            this.showGuidTip("btnActualSize_Activated", (imgPhoto as tbDrawImageView).ZoomPersent, 0.6f);
        }

        /// <summary>
        /// Updates the stored orientation before turning the view, so the save button's visibility
        /// matches the image the user sees.
        /// </summary>
        void btnTurnRight_Activated(object sender, EventArgs e)
        {
			if (!canbeOperation) {
				return;
			}
            _canCloseToolbar = false;
            this.setPhotoOrientation(true);
            TDConnector.ShareInstance.Collect(_fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewTurnLeftClick, "", FunctionSucceed.None);
            var imageView = imgPhoto as tbDrawImageView;
            imageView.Turnleft();
        }

        /// <summary>
        /// Turns the other way from btnTurnRight_Activated, with the same order of steps.
        /// </summary>
        void btnTurnleft_Activated(object sender, EventArgs e)
        {
			if (!canbeOperation) {
				return;
			}
            TDConnector.ShareInstance.Collect(_fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewTurnRightClick, "", FunctionSucceed.None);
            _canCloseToolbar = false;
            this.setPhotoOrientation(false);
            var imageView = imgPhoto as tbDrawImageView;
            imageView.TurnRight();
        }
        /// <summary>
        /// Writes the current item's orientation to the device on a worker thread. It stops early
        /// when there is no current item, when the file is on the external SD card and
        /// authorization is missing (the authorization sheet is shown), or when the extension is
        /// neither .jpg nor .jpeg. For example, ".png" shows the format tip with "PNG". Files with
        /// no extension are allowed through.
        /// </summary>
        void savePhotoOrientation()
        {
            if (this._currPhotoItem == null)
            {
                return;
            }
            //判断是否ex_sd授权问题
            if (!string.IsNullOrEmpty(this._fileAdapter.Ex_SDCard_Path) && this._currPhotoItem.PhotoItem.FullName.StartsWith(this._fileAdapter.Ex_SDCard_Path, StringComparison.OrdinalIgnoreCase) && isEmptyEx_SDUriOrAndDroid4x4("setPhotoOrientation"))
            {
                return;
            }
            var node = this._currPhotoItem.PhotoItem;
            int orient = node.Orientation;
            string filetype = System.IO.Path.GetExtension(node.FullName);
            if (!string.IsNullOrEmpty(filetype) && filetype.Compare(".jpg") == false && filetype.Compare(".jpeg") == false)
            {
                this.showGuidTip("SetPhotoOrientation", string.Format("File_PhotoView_Turn_Format_Fail".LocalString(), filetype.TrimStart('.').ToUpper()), 3, false);
                return;
            }
            // Created before the worker starts because the completion lambda reads ret.Code; the
            // worker replaces it with the adapter's result.
            var ret = new SetPhotoOrientationResult();
            // The spinner tip with lockControl set blocks navigation and rotation while the save
            // runs.
            this.showGuidTip("setPhotoOrientation", "", 0, true);
            ThreadManager.ShareInstance.Start("setPhotoOrientation", () =>
                {
                    // The SD card URI is sent only for files on the external card; other files get
                    // an empty string.
                    var ex_sd_Uri = this._fileAdapter.Is_Ex_SDCard(node.FullName) ? this._fileAdapter.Ex_SDCard_Uri : "";//同步于安卓项目，2016-7-12。

                    ret = this._fileAdapter.SetPhotoOrientation(node.FullName, orient, ex_sd_Uri);
                    // On success the node takes the new orientation, the timestamp and size when
                    // the device returns non-zero values, and a fresh cache. The row is reloaded,
                    // and the change is raised through the adapter's OnCallback with IsRefresh
                    // set. fileAdapter_Callback ignores that event because it is not
                    // DownloadPhoto.
                    if (ret.Code == successCode)
                    {
                        IsUpdate = true;
                        node.UpdateOrientation(orient);
                        node.IsUpdateOrientation = true;
                        // Zero means the device gave no new value, so the existing timestamp is
                        // kept.
                        if (ret.LastModified != 0)
                        {
                            node.ModifiedTimestamp = ret.LastModified;
                            node.ModifiedDate = DateTimeHelper.ToLocaltimeFromMilliseconds(node.ModifiedTimestamp);
                        }
                        if (ret.Size != 0)
                        {
                            node.Size = ret.Size;
                        }
                        node.DeleteCache();
                        //临时处理
                        refreshtablePhoto(node);
                        this._fileAdapter.OnCallback(new AirFileOperateArgs(AirFileOperateEnum.OrientationChanged, node)
                            {
                                IsRefresh = true
                            });
                        this.showGuidTip("savePhotoOrientation", "File_PhotoView_Turn_Success".LocalString(), 3);
                    }
                    else if (ret.Code == saveFailCode)
                    {
                        // Files with no extension reach this branch too and get the format
                        // message.
                        if (filetype.Compare(".jpg") || filetype.Compare(".jpeg"))
                        {
                            this.showGuidTip("SetPhotoOrientation", "File_PhotoView_Turn_Save_Fail".LocalString(), 3);
                        }
                        else
                        {
                            this.showGuidTip("SetPhotoOrientation", string.Format("File_PhotoView_Turn_Format_Fail".LocalString(), filetype), 3);
                        }
                    }
                    else if (ret.Code == fileNotExists)
                    {
                        this.showGuidTip("setPhotoOrientation", "File_Photo_Turn_File_Not_Exists".LocalString(), 3);
                    }
                    else
                    {
                        this.showGuidTip("savePhotoOrientation", "File_Photo_Turn_Network_Fail_OR_Not_Exists".LocalString(), 3);
                    }
                    Log.Debug("SetPhotoOrientation->{0}, Result={1}", node.FullName, ret);
                }, () =>
                {
                    this.setControlEnabled(true, ret.Code != successCode);
                });
        }

        /// <summary>
        /// Fits the photo to the view and shows the zoom percentage for 0.6 seconds.
        /// </summary>
        void btnSuitableSize_Activated(object sender, EventArgs e)
        {
            if (!canbeOperation)
            {
                return;
            }
            _canCloseToolbar = false;
            TDConnector.ShareInstance.Collect(_fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewSuitableSizeClick, "", FunctionSucceed.None);
            var imageView = imgPhoto as tbDrawImageView;
            imageView.SuitSize();
            this.showGuidTip("btnSuitableSize_Activated", (imgPhoto as tbDrawImageView).ZoomPersent, 0.6f);
        }

        /// <summary>
        /// Zooms out one step when the photo is ready; no tip is shown directly here.
        /// </summary>
        void btnZoomout_Activated(object sender, EventArgs e)
        {
			if (!canbeOperation) {
				return;
			}
            _canCloseToolbar = false;
            TDConnector.ShareInstance.Collect(_fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewZoomoutClick, "", FunctionSucceed.None);
            var imageView = imgPhoto as tbDrawImageView;
			imageView.ZoomOut ();
        }
        /// <summary>
        /// True when a photo is ready to zoom, turn or save: local items always are, and remote
        /// items only when IsLoad is false. A null or true flag returns false, which blocks these
        /// actions while a download is needed or running.
        /// </summary>
        bool canbeOperation
        {
            get
            {
                if (this._currPhotoItem == null)
                {
                    return false;
                }
                if (this._isLocal)
                {
                    return true;
                }
                else
                {
                    if (this._currPhotoItem.PhotoItem.IsLoad == false)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// Zooms in one step when the photo is ready; the keyboard shortcuts in keyDownHandler also
        /// call this.
        /// </summary>
        void btnZoomin_Activated(object sender, EventArgs e)
        {
			if (!canbeOperation) {
				return;
			}
            _canCloseToolbar = false;
            TDConnector.ShareInstance.Collect(this._fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewZoominClick, "", FunctionSucceed.None);
            var imageView = imgPhoto as tbDrawImageView;
			imageView.ZoomIn ();
        }

		/// <summary>
		/// Reports the click and closes the viewer's window.
		/// </summary>
		void btnExit_Activated (object sender, EventArgs e)
		{
            _canCloseToolbar = false;
            TDConnector.ShareInstance.Collect(this._fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewCloseClick, "", FunctionSucceed.None);
            this.View.Window.Close ();
		}

		/// <summary>
		/// Works out the next row: no selection gives 0, and otherwise it adds one. With five rows
		/// and row 4 selected, row becomes 5; onSelectRow then returns early because 5 is out of
		/// range, and the last-photo tip appears for 0.6 seconds.
		/// </summary>
		void btnNext_Activated (object sender, EventArgs e)
		{
            _canCloseToolbar = false;
			var row = this.tablePhoto.SelectedRow;
			if (row == -1) {
				row = 0;
			} else if (row >= this._tableDatasource.Items.Count) {
				row = this._tableDatasource.Items.Count - 1;
			} else {
				row += 1;
			}
            TDConnector.ShareInstance.Collect(this._fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewNextClick, "", FunctionSucceed.None);
			this.onSelectRow (row);
			if(row > this._tableDatasource.Items.Count - 1) {
                this.showGuidTip("btnNext_Activated", "File_PhotoView_LastPhoto_Tip".LocalString(), 0.6f);
			}
		}

		/// <summary>
		/// Works out the previous row: no selection gives 0, and otherwise it subtracts one. From
		/// row 0 this gives -1; onSelectRow then does nothing past its reset steps, and the
		/// first-photo tip appears.
		/// </summary>
		void btnPrev_Activated(object sender, EventArgs e)
		{
            _canCloseToolbar = false;
            TDConnector.ShareInstance.Collect(this._fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewPrevClick, "", FunctionSucceed.None);
			var row = this.tablePhoto.SelectedRow;
			if (row == -1 || row < 0) {
				row = 0;
			} else {
				row -= 1;
            }

            this.onSelectRow (row);
			if(row < 0) {
                this.showGuidTip("btnPrev_Activated", "File_PhotoView_FirstPhoto_Tip".LocalString(), 0.6f);
			}
		}

        /// <summary>
        /// Cancels and hides any tip, and puts the outgoing item's orientation back to its
        /// original, discarding an unsaved rotation. This happens even when the target row turns
        /// out to be out of range. A valid row is selected through the delegate; with showImage
        /// set, the photo is also shown directly, without relying on the selection event.
        /// </summary>
        void onSelectRow(nint row, bool showImage = false)
        {
            this.setInvalidateTipTimer();
            this.hideGuidTip();
            if (this._currPhotoItem != null)
            {
                this._currPhotoItem.PhotoItem.Orientation = this._currPhotoItem.PhotoItem.OriginalOrientation;
            }
			if (row < 0 || row >= this.tablePhoto.RowCount) {
				return;
			}
			this._tableDelegate.OnSelectRow (row);
            if (showImage && this._photoItems != null && row < this._photoItems.Count)
            {
                var item = this._photoItems[(int)row];
                this.displayImage(item);
            }
        }

		/// <summary>
		/// Forwards key presses to keyDownHandler before passing them to the base class.
		/// </summary>
		public override void KeyDown (NSEvent theEvent)
		{
			keyDownHandler (this, theEvent);
			base.KeyDown (theEvent);
		}

        /// <summary>
        /// Maps key codes to viewer actions, as the group comments describe; the sender passed to
        /// the button handlers is not read by them. Codes 24 and 27 count only when Shift is held,
        /// which is tested by masking ModifierFlags with ShiftKeyMask.
        /// </summary>
        void keyDownHandler(object sender,NSEvent theEvent)
        {
            var keycode = theEvent.KeyCode;
			//下一张
			if (keycode == 124 || keycode == 125 || keycode == 121){
				btnNext_Activated (this.btnNext, EventArgs.Empty);
			}
			//上一张
			else if (keycode == 123 || keycode == 126 || keycode == 116){
				btnPrev_Activated (this.btnNext, EventArgs.Empty);
			}
			//首张
			else if (keycode == 115){
				this.onSelectRow (0);
			}
			//最后
			else if (keycode == 119){
				// With an empty table this passes -1, which onSelectRow rejects after its reset
				// steps.
				this.onSelectRow (this.tablePhoto.RowCount - 1);
			}
			//放大
			else if (keycode == 69){
				btnZoomin_Activated (btnZoomin, EventArgs.Empty);
			}
			//缩小
			else if (keycode == 78){
				btnZoomout_Activated (btnZoomout, EventArgs.Empty);
			}
			else if (keycode == 24 && ((long)theEvent.ModifierFlags & (long)NSEventModifierMask.ShiftKeyMask) == (long)NSEventModifierMask.ShiftKeyMask){
				btnZoomin_Activated (btnZoomin, EventArgs.Empty);
			}
			else if (keycode == 27 && ((long)theEvent.ModifierFlags & (long)NSEventModifierMask.ShiftKeyMask) == (long)NSEventModifierMask.ShiftKeyMask){
				btnZoomout_Activated (btnZoomout, EventArgs.Empty);
			}
        }
        #endregion

        #region Outlets

        [Outlet]
        NSButton btnActualSize { get; set; }

        [Outlet]
        NSButton btnExit { get; set; }

        [Outlet]
        NSButton btnLeftGuid { get; set; }

        [Outlet]
        NSButton btnNext { get; set; }

        [Outlet]
        NSButton btnPrev { get; set; }

        [Outlet]
        NSButton btnRightGuid { get; set; }

        [Outlet]
        NSButton btnSave { get; set; }

        [Outlet]
        NSButton btnSuitableSize { get; set; }

        [Outlet]
        NSButton btnTurnleft { get; set; }

        [Outlet]
        NSButton btnTurnRight { get; set; }

        [Outlet]
        NSButton btnZoomin { get; set; }

        [Outlet]
        NSButton btnZoomout { get; set; }

        [Outlet]
        NSImageView imgGuidTip { get; set; }

        [Outlet]
        NSImageView imgGuidTipBg { get; set; }

        [Outlet]
        NSImageView imgLogo { get; set; }

        /// <summary>
        /// Declared as NSView, but every use casts it to tbDrawImageView with "as". The XIB must
        /// give it that class, or those casts yield null and the calls through them throw.
        /// </summary>
        [Outlet]
        NSView imgPhoto { get; set; }

        [Outlet]
        NSTextField lblGuidTip { get; set; }

        [Outlet]
        NSTextField lblPoint { get; set; }

        [Outlet]
        NSScrollView scrtablePhoto { get; set; }

        [Outlet]
        NSTableView tablePhoto { get; set; }

        [Outlet]
        NSView viewGuidTip { get; set; }

        /// <summary>
        /// Container for the thumbnail column: initControls colours and rounds it, and
        /// isShowscrtablePhoto shows or hides it.
        /// </summary>
        [Outlet]
        WhiteView viewtablePhoto { get; set; }

        [Outlet]
        NSView viewTools2 { get; set; }

        /// <summary>
        /// Disposes each connected outlet's managed wrapper and sets the property to null.
        /// Afterwards any handler that reaches these views finds them null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnActualSize != null)
            {
                btnActualSize.Dispose();
                btnActualSize = null;
            }
            if (btnExit != null)
            {
                btnExit.Dispose();
                btnExit = null;
            }
            if (btnLeftGuid != null)
            {
                btnLeftGuid.Dispose();
                btnLeftGuid = null;
            }
            if (btnNext != null)
            {
                btnNext.Dispose();
                btnNext = null;
            }
            if (btnPrev != null)
            {
                btnPrev.Dispose();
                btnPrev = null;
            }
            if (btnRightGuid != null)
            {
                btnRightGuid.Dispose();
                btnRightGuid = null;
            }
            if (btnSave != null)
            {
                btnSave.Dispose();
                btnSave = null;
            }
            if (btnSuitableSize != null)
            {
                btnSuitableSize.Dispose();
                btnSuitableSize = null;
            }
            if (btnTurnleft != null)
            {
                btnTurnleft.Dispose();
                btnTurnleft = null;
            }
            if (btnTurnRight != null)
            {
                btnTurnRight.Dispose();
                btnTurnRight = null;
            }
            if (btnZoomin != null)
            {
                btnZoomin.Dispose();
                btnZoomin = null;
            }
            if (btnZoomout != null)
            {
                btnZoomout.Dispose();
                btnZoomout = null;
            }
            if (imgGuidTip != null)
            {
                imgGuidTip.Dispose();
                imgGuidTip = null;
            }
            if (imgGuidTipBg != null)
            {
                imgGuidTipBg.Dispose();
                imgGuidTipBg = null;
            }
            if (imgLogo != null)
            {
                imgLogo.Dispose();
                imgLogo = null;
            }
            if (imgPhoto != null)
            {
                imgPhoto.Dispose();
                imgPhoto = null;
            }
            if (lblGuidTip != null)
            {
                lblGuidTip.Dispose();
                lblGuidTip = null;
            }
            if (lblPoint != null)
            {
                lblPoint.Dispose();
                lblPoint = null;
            }
            if (scrtablePhoto != null)
            {
                scrtablePhoto.Dispose();
                scrtablePhoto = null;
            }
            if (tablePhoto != null)
            {
                tablePhoto.Dispose();
                tablePhoto = null;
            }
            if (viewGuidTip != null)
            {
                viewGuidTip.Dispose();
                viewGuidTip = null;
            }
            if (viewtablePhoto != null)
            {
                viewtablePhoto.Dispose();
                viewtablePhoto = null;
            }
            if (viewTools2 != null)
            {
                viewTools2.Dispose();
                viewTools2 = null;
            }
        }

        #endregion
    }
}
