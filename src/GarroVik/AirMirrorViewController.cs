/*
 * Drives one device's mirrored-screen window on macOS. It listens for socket, mirroring,
 * orientation, configuration and event-bus notifications, swaps which content subview is shown,
 * tracks window and display sizes, and prepares the images and tooltips of the toolbar buttons.
 * The constructor that takes a device attaches all handlers before Initialize runs, and
 * AwakeFromNib later sets up controls in a fixed order: actions, titles, images, then controls.
 * Mode checks read Device.AirMirror.DisplayMode together with IsAccessibilityOn, so they need
 * Device to be set. UI members that may be called from background threads re-post themselves to
 * the main thread and return, so their body runs only there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using AppKit;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// AirMirror视图显示类（包括投影机模式）
	/// </summary>
	public partial class AirMirrorViewController : AppKit.NSViewController
	{
        /// <summary>
        /// 虚拟分辨率按键的旋转角度
        /// </summary>
        int _touch_rotate = -1;
        /// <summary>
        /// 全局唯一的一个Socket
        /// </summary>
        private AirSocket _socket = AirSocket.ShareInstance;
        /// <summary>
        /// 音视频计时器
        /// </summary>
	    private DateTime _voipTick = DateTime.Now;
        /// <summary>
        /// 引导提示类
        /// </summary>
        private GuidTipController _guidTip = new GuidTipController();
		/// <summary>
		/// 图片资源属性
		/// </summary>
        private NSDictionary _imgAttr = new NSDictionary();
		/// <summary>
		/// 显示的矩形尺寸（跟真实手机分辨率的比例相关
		/// </summary>
		private CoreGraphics.CGRect _rtDisplay = CoreGraphics.CGRect.Empty;
        /// <summary>
        /// 上一状态的显示的矩形大小（切换分辨率时用）
        /// </summary>
        private CoreGraphics.CGRect _rtOldDisplay = CoreGraphics.CGRect.Empty;
        /// <summary>
        /// 真实的手机分辨率
        /// </summary>
		private CoreGraphics.CGRect _realResolution = CoreGraphics.CGRect.Empty;
        /// <summary>
        /// 窗口大小
        /// </summary>
        private CoreGraphics.CGSize _windowSize = new CoreGraphics.CGSize(330, 550);
        /// <summary>
        /// “内联”方式的窗口大小
        /// </summary>
        private CoreGraphics.CGSize _inLineSize = CoreGraphics.CGSize.Empty;
        /// <summary>
        /// “独立窗口”方式的窗口大小
        /// </summary>
        private CoreGraphics.CGSize _onLineSize = new CoreGraphics.CGSize(330, 550);
        /// <summary>
        /// 截图文件名
        /// </summary>
        private string _strScreenshotFile = "";
        /// <summary>
        /// 窗口缩放比例
        /// </summary>
        private nfloat _maxHeightRatio = 1;
        /// <summary>
        /// 屏幕缩放比例
        /// </summary>
        private nfloat _screenZoomScale = 1;
        /// <summary>
        /// 窗口标题高度
        /// </summary>
        private nfloat _titleHeight = 22;
		/// <summary>
        /// 当前的错误代码
		/// </summary>
		private AirMirrorError _currError = AirMirrorError.Unknow;
        /// <summary>
        /// 缓冲扫描二维码处理后的视图，用来合成图片
        /// </summary>
        private Queue<AirMirrorScreenshotArgs> _queueOfScreenshot = new Queue<AirMirrorScreenshotArgs>();
        /// <summary>
        /// 上个同步的剪贴板文本
        /// </summary>
        private string _lasteReceivedPasteboardText = "";
        /// <summary>
        /// 显示mode
        /// </summary>
        AirFeatureTypeEnum _displayMode = AirFeatureTypeEnum.AirMirror;
        /// <summary>
        /// 颜色工具条和颜色控件的分割线权重
        /// </summary>
        nfloat _colorToolsSplitWidth = 2;
        #region 私有变量

        /// <summary>
        /// 必须使用一个锁来防止重复Disposed
        /// </summary>
        private object _lockerDisposed = new object();

        private string _thdConnectKey = "";

        private CoreGraphics.CGPoint _ptLastMouseDown = CoreGraphics.CGPoint.Empty;

        #endregion

        #region 构造函数

        // Called when created from unmanaged code
        public AirMirrorViewController(IntPtr handle) : base(handle) {
			// Initialize has an empty body, so this call only keeps all three constructors on the
			// same final step.
			Initialize();
		}

		// Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AirMirrorViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="dev"></param>
        public AirMirrorViewController(AirDevice dev, string windowTitle)
			: base("AirMirrorView", NSBundle.MainBundle) {
            // dev may be null here; the conditional logs an empty string instead of reading
            // dev.Info, and Device is then stored as null.
            Log.Debug($"AirMirrorViewController->{(dev == null ? "" : dev.Info)}");
            Device = dev;
            WindowTitle = windowTitle;
            // _socket comes from AirSocket.ShareInstance at field initialization. When it is null,
            // the device's AirMirror events are skipped as well, because they are attached inside
            // this block.
            if (_socket != null)
            {
                _socket.CallBack += new EventHandler<AirEventArgs>(airSocket_CallBack);
                if (Device != null)
                {
                    // Each += stores a delegate bound to this controller in the device's AirMirror
                    // events, so the device keeps a reference to this instance for as long as the
                    // handlers stay attached.
                    Device.AirMirror.ScreenshotCallBack += new EventHandler<AirMirrorScreenshotArgs>(airMirror_ScreenshotCallBack);
                    //添加关闭事件处理
                    Device.AirMirror.CloseVncSocketCallBack += new EventHandler<CloseVncSocketArgs>(closeAirMirror_CallBack);
                    Device.AirMirror.StreamStateChanged += new EventHandler(airMirror_StreamStateChanged);
                    // The OrientationChanged payload is a raw int that
                    // airMirror_OrientationChanged casts to ScreenRotationEnum.
                    Device.AirMirror.OrientationChanged += airMirror_OrientationChanged;
                }
            }
            // The configuration subscription and the event-bus registration run whether or not a
            // socket or device is present.
            AirConfig.ShareInstance.PropertyChanged += new EventHandler<AirEventArgs>(airConfig_PropertyChanged);
            EventBus.ShareInstance.Register(this);
            Initialize();
        }

        /// <summary>
        /// Reacts to a rotation report. It does nothing once _isWhenClose is set and ignores
        /// reports from any other device. It stores the new rotation and refreshes the
        /// first-screenshot state only when the rotation differs from currentRotation and a display
        /// rectangle already exists.
        /// </summary>
        private void airMirror_OrientationChanged(object sender, int e)
        {
            if (_isWhenClose) return;
            var air = sender.ToObject<AirMirror>();
            if (air.Device.Equals(Device)) {
                var rotation = (ScreenRotationEnum) e;
                // While _rtDisplay is still empty, the reported rotation is dropped rather than
                // stored. Until a later report arrives after sizing, currentRotation keeps its old
                // value.
                if (currentRotation != rotation && _rtDisplay.IsNotEmpty()) {
                    currentRotation = rotation;
                    setFirstScreenshotStatus(null,"airMirror_OrientationChanged");
                }
            }

        }

        /// <summary>
        /// Runs last in every constructor. In the device constructor that is after all event
        /// subscriptions, so code placed here can rely on them being attached.
        /// </summary>
        private void Initialize() {

        }

        #endregion

        #region 公共属性

        /// <summary>
        /// 缩放值
        /// </summary>
        public nfloat ScreenZommScale {
            get {
                return _screenZoomScale;
            }
            set {
                // Stores the value only. It triggers no resize, so the new scale takes effect when
                // later code reads _screenZoomScale.
                _screenZoomScale = value;
            }
        }
        /// <summary>
        /// 设备
        /// </summary>
        public AirDevice Device { get; set; }

        /// <summary>
        /// 窗口标题
        /// </summary>
        public string WindowTitle { get; set; }

		/// <summary>
		/// “内联”方式的窗口大小
		/// </summary>
		public CoreGraphics.CGSize InLineSize {
			get {
				return _inLineSize;
			} 
			// Stores the size only. _windowSize picks it up the next time IsInline is set to true.
			set {
				_inLineSize = value;
			}
		}

		/// <summary>
		/// 窗口大小
		/// </summary>
		public CoreGraphics.CGSize WindowSize {
			// Read-only from outside. The IsInline setter rewrites it by copying either
			// _inLineSize or _onLineSize.
			get {
				return _windowSize;
			}
		}
		/// <summary>
		/// 视图
		/// </summary>
		public new AirMirrorView View {
			// This is an explicit reference cast, so it throws InvalidCastException if the loaded
			// view is not an AirMirrorView, and it yields null if no view is loaded.
			get {
				return (AirMirrorView)base.View;
			}
		}

		/// <summary>
		/// 图片显示类型
		/// </summary>
		public AirMirrorDisplayImageTypeEnum DisplayImageType {
			get {
				return _displayImageType;
			}
		}

		/// <summary>
		/// 显示的视图
		/// </summary>
		public NSView DisplayView { get; set; }

		public bool IsScreenshotView {
			get {
				// _isScreenshotView is recomputed by the CurrentView setter each time the shown
				// view changes.
				return this._isScreenshotView;
			}
		}

        /// <summary>
        /// 显示失败视图
        /// </summary>
        /// <param name="error"></param>
        public void SetFailView(AirMirrorError error)
        {
            // Reports the error with an empty message and AirMsgType.Unknown as the message type.
            showViewFail(error, "", AirMsgType.Unknown);
        }
		#endregion

		#region 私有属性

	    /// <summary>
		/// 图片显示类型
		/// </summary>
		AirMirrorDisplayImageTypeEnum _displayImageType { get; set; }

        /// <summary>
        /// 是否真实的vds窗口模式。 区分于手机的辅助功能开启，导致未点击虚拟分辨率按钮，变为了vds窗口模式。
        /// </summary>
        bool isRealVdsMode => Device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay &&
                              !Device.AirMirror.IsAccessibilityOn;

        /// <summary>
        /// 是不是虚拟分辨率模式
        /// </summary>
        bool isVdsMode => Device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay ||
                          Device.AirMirror.IsAccessibilityOn;

        /// <summary>
        /// Depends only on DisplayMode; IsAccessibilityOn plays no part.
        /// </summary>
        bool isCameraMode => Device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera;

        /// <summary>
        /// The "real" variants require accessibility to be off, while isVdsMode and isVncMode also
        /// turn true when it is on. Example: with DisplayMode VirtualDisplay and IsAccessibilityOn
        /// true, isVdsMode and isVncMode are both true while isRealVdsMode and isRealVncMode are
        /// both false.
        /// </summary>
        bool isRealVncMode => Device.AirMirror.DisplayMode == AirFeatureTypeEnum.AirMirror &&
                              !Device.AirMirror.IsAccessibilityOn;
        /// <summary>
        /// 是不是vnc模式（远控模式）
        /// </summary>
		bool isVncMode => Device.AirMirror.DisplayMode == AirFeatureTypeEnum.AirMirror ||
                          Device.AirMirror.IsAccessibilityOn;

        /// <summary>
        /// Unlike isVncMode, this ignores IsAccessibilityOn.
        /// </summary>
        bool isAirMirrorMode => Device.AirMirror.DisplayMode == AirFeatureTypeEnum.AirMirror;

        /// <summary>
        /// 真实旋转角度
        /// </summary>
		private ScreenRotationEnum RealRotation {
            // Adds the manual and reported rotations as integers and wraps the sum modulo 4. For
            // example, underlying values 3 and 2 give 5 % 4 = 1.
            get { return (ScreenRotationEnum)(((int)_manualRotation + (int)_currentRotation) % 4); }
		}
		#endregion

        #region 公共方法
        /// <summary>
        /// 是否正在录像
        /// </summary>
        /// <value><c>true</c> if is recording; otherwise, <c>false</c>.</value>
        public bool IsRecording
        {
            get
            {
                // True whenever a recorder object exists; the state is not tracked separately.
                return _videoRecoder != null;
            }
        }

        /// <summary>
        /// 当前显示的视图
        /// </summary>
        /// <value>The current view.</value>
        public NSView CurrentView
        {
            get
            {
                return _currentView;
            }
            set
            {
                // From a background thread, the setter re-enters itself on the main thread and
                // returns, so the view swap runs only on the main thread.
                if (!NSThread.IsMain)
                {
                    this.BeginInvokeOnMainThread(delegate
                    {
                        this.CurrentView = value;
                    });
                    return;
                }
                try
                {
                    // Assigning the view that is already shown does nothing: no re-centering,
                    // title refresh or callback.
                    if (this._currentView != value)
                    {
                        // 移除当前显示的视图
                        if (this._currentView != null)
                        {
                            // Leaving the screenshot view stops displayImageView and resizes all
                            // views before the new view is added.
                            this._currentView.RemoveFromSuperview();
                            if (_currentView == viewScreenshot)
                            {
                                displayImageView.Stop();
                                resizeAllViews(true);
                            }
                        }

                        // 设置新的显示视图
                        if (value != null)
                        {
                            // The connect image animates only while the init view is shown and
                            // stops as soon as any other non-null view replaces it.
                            var isInitView = value == viewInit;
                            //连接动画时间
                            imgConnect.Animates = isInitView;
                            if (value == viewScreenshot)
                            {
                                // Starting the image display passes the current DisplayMode. Only
                                // remote-support devices get the screen background color; every
                                // non-screenshot view gets the normal background color.
                                displayImageView.Start(Device.AirMirror.DisplayMode);
                                if (Device.IsRemoteSupport)
                                {
                                    //显示连接窗口中加载图层
                                    setViewBackgroundColor(ThemeColor.ScreenBackgroundColor.CGColor);
                                }
                            }
                            else
                            {
                                //显示连接窗口中加载图层
                                setViewBackgroundColor(ThemeColor.BackgroundColor.CGColor);
                            }
                            if (isInitView)
                            {
                                // For remote-support devices, the loading text depends on state.
                                // When screen sharing has started and the camera is an AR camera,
                                // it chooses the 2D or AR loading text; otherwise it shows the
                                // generic connecting text.
                                if (Device.IsRemoteSupport)
                                {
                                    //这个事件时，连接中的提示文字根据现象来分类
                                    if (_startScreensharing && Device.AirMirror.IsARCamera)
                                    {
                                        lblLineTip.StringValue = Device.IsSupport2D_Camera == true ? "rs_biz_loading_2d_image".LocalBString() : "rs_biz_loading_ar_image".LocalBString();
                                    }
                                    else
                                        lblLineTip.StringValue = "Common_connect_to_device".LocalBString();
                                }
                            }
                            // The new view is inserted below viewExitFullScreenTip, so that tip
                            // stays drawn on top of whatever content is shown.
                            View.AddSubview(value, NSWindowOrderingMode.Below, viewExitFullScreenTip);

                            // 设置视图居中
                            CoreGraphics.CGPoint ptLocation = new CoreGraphics.CGPoint((View.Frame.Width - value.Frame.Width) / 2, (View.Frame.Height - value.Frame.Height) / 2);
                            // ptLocation, computed just above, centers the view inside View. For
                            // example, a 400×600 view and a 300×500 subview give an origin of (50,
                            // 50).
                            CoreGraphics.CGSize substitution = value.Frame.Size;
                            value.Frame = new CoreGraphics.CGRect(ptLocation, substitution).ToInt();                        }

                        // 射影当前显示的视图
                        this._currentView = value;
                        // A null value also clears _isScreenshotView, because null never equals
                        // viewScreenshot.
                        this._isScreenshotView = value == viewScreenshot;

                        // 刷新窗口标题
                        this.refreshWindowTitle();

                        // 切换位移标签的位置（恢复到中心点）
                        this.changeShiftInLocation();

                        // These three calls run only after _currentView and _isScreenshotView hold
                        // the new view.
                        onDidChangedCurrentView();
                        // 是截图视图时,准备开始接受响应
                        if (value == viewScreenshot)
                        {
                            // A zero-width or zero-height screenshot view is treated as an
                            // ImageError failure instead of becoming the responder.
                            if (viewScreenshot.Frame.Width == 0 || viewScreenshot.Frame.Height == 0)
                                this.setViewFail(AirMirrorError.ImageError, "CurrentView");
                            else
                                BecomeResponder();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed. A failure midway can leave the old view
                    // removed but _currentView not yet updated.
                    Log.Warning(ex, "CurrentView");
                }
            }
        }

        /// <summary>
        /// 设置连接页窗口的背景色以区别实际内容
        /// </summary>
        /// <param name="color"></param>
        private void setViewBackgroundColor(CoreGraphics.CGColor color) {
            // Turns on WantsLayer when no layer exists yet, so that View.Layer is available for
            // the color assignment below.
            if (View.Layer == null)
                View.WantsLayer = true;
            // The color is assigned only when it differs from the current layer background.
            if (!color.Equals(View.Layer.BackgroundColor))
            {
                View.Layer.BackgroundColor = color;
            }
            
        }

        /// <summary>
        /// Returns the id from _guidTip, or 0 when no tip controller exists.
        /// </summary>
        private long showGuidTip(string fromModule, NSView subView, string tip = "", int showTimer = 0)
        {

            if (_guidTip != null)
            {
                return _guidTip.ShowTip(fromModule, subView, tip, showTimer);
            }
            return 0;
        }

        /// <summary>
        /// 显示引导提示
        /// </summary>
        /// <param name="subView"></param>
        /// <param name="title"></param>
        /// <param name="descripton"></param>
        /// <param name="imageName"></param>
        /// <param name="displaySize"></param>
        /// <param name="imageSize"></param>
        /// <param name="showTimer"></param>
        /// <param name="action"></param>
        /// <param name="backgroundColor"></param>
        private long showGuidTip(NSView subView, GuidTextStyle title, GuidTextStyle descripton, string imageName, CoreGraphics.CGSize displaySize, CoreGraphics.CGSize imageSize, int cornerRadius = 4, int showTimer = 0, Action action = null, NSColor backgroundColor = null, GuidTipStyleEnum style = GuidTipStyleEnum.ImageTitleDescription)
        {
            // In full screen, the tip is attached to the window's content view instead of the
            // given subview, so subView.Window must be non-null then.
            if (_isFullScreen)
                subView = subView.Window.ContentView;
            if (_guidTip != null)
            {
                return _guidTip.ShowTip(subView, title, descripton, imageName, displaySize, imageSize, cornerRadius, showTimer, action, backgroundColor, style);
            }
            return 0;
        }
        /// <summary>
        /// 隐藏引导提示
        /// </summary>
        private void hideGuidTip(string fromModule, Action afterAction = null, long pid = 0)
        {
            // Marshals to the main thread with the same module, follow-up action and pid, then
            // returns.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate {
                    hideGuidTip(fromModule, afterAction, pid);
                });
                return;
            }
            _guidTip?.HideTip(fromModule, afterAction, pid);
        }

        public bool IsLight { get; set; }

        /// <summary>
        /// 是否内联
        /// </summary>
        /// <value><c>true</c> if this instance is inline; otherwise, <c>false</c>.</value>
        public bool IsInline
        {
            get
            {
                return _isInline;
            }
            set
            {
                // The device's AirMirror.IsInline is updated before the local flag and the sizing
                // fields.
                Device.AirMirror.IsInline = value;
                _isInline = value;
                // In inline mode there is no title bar (_titleHeight 0) and the window uses
                // _inLineSize. Otherwise it uses _onLineSize with a title height of
                // _cntTitleHeight, or 0 in full screen. Both branches reset _maxHeightRatio to 1.
                if (value)
                {
                    _maxHeightRatio = 1;
                    _titleHeight = 0;
                    _windowSize = this._inLineSize;
                }
                else
                {
                    _windowSize = this._onLineSize;
                    _maxHeightRatio = 1;
                    _titleHeight = _isFullScreen ? 0 : _cntTitleHeight;
                }
                // Views are resized on every assignment, even when the value does not change.
                this.resizeAllViews(true);
            }
        }

        /// <summary>
        /// 可以显示的最大高度
        /// </summary>
        /// <returns>The max show height.</returns>
        nfloat maxShowHeight
        {
            get
            {
                // Falls back to the view's own height. Inline mode uses the superview's height
                // minus _cntTitleHeight, for example 700 − 30 = 670. Other modes use the window's
                // screen, or else the main screen; the full frame is used in full screen and
                // VisibleFrame, which excludes the menu bar and Dock, otherwise.
                nfloat nHeight = this.View.Frame.Height;
                if (IsInline)
                {
                    if (View.Superview != null)
                        //内联模式的窗口，最大显示高度是同亲窗口的高度减去标题的高度（特殊按钮的高度的）
                        nHeight = View.Superview.Frame.Height - _cntTitleHeight;
                }
                else if (View.Window != null && View.Window.Screen != null)
                {
                    nHeight = _isFullScreen ? View.Window.Screen.Frame.Height : View.Window.Screen.VisibleFrame.Height;
                }
                else if (NSScreen.MainScreen != null)
                {
                    nHeight = _isFullScreen ? NSScreen.MainScreen.Frame.Height : NSScreen.MainScreen.VisibleFrame.Height;
                }
                return nHeight;
            }
        }
        /// <summary>
        /// 可以显示的最大宽度
        /// </summary>
        /// <returns>The max show width.</returns>
        nfloat maxShowWidth
        {
            get
            {
                // Same fallback chain as maxShowHeight, but inline mode subtracts a fixed 20 from
                // the superview width. An inline view with no superview keeps its own width and
                // never falls through to a screen size.
                nfloat nWidth = this.View.Frame.Width;
                if (IsInline)
                {
                    if (View.Superview != null)
                        nWidth = View.Superview.Frame.Width - 20;
                }
                else if (View.Window != null && View.Window.Screen != null)
                {
                    nWidth = _isFullScreen ? View.Window.Screen.Frame.Width : View.Window.Screen.VisibleFrame.Width;
                }
                else if (NSScreen.MainScreen != null)
                {
                    nWidth = _isFullScreen ? NSScreen.MainScreen.Frame.Width : NSScreen.MainScreen.VisibleFrame.Width;
                }
                return nWidth;
            }
        }
        #endregion

        #region 各按钮控件的事件处理

        //当第一响应者设置完毕后会调用的方法
        public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// The setup steps run inside an autorelease pool, so objects autoreleased during setup
			// are released when the using block ends. Actions are wired first, then titles, images
			// and remaining control setup.
			using (new NSAutoreleasePool())
			{
				// 初始化控件的事件
				initControlsActions();
				// 初始化控件的文字
				initControlsTitles(true);
				// 初始化控件的图片
				initControlsImage();
				// 初始化控件
				initControls();
			}
		}

        /// <summary>
        /// 设置闪光灯按钮的状态
        /// </summary>
        /// <param name="state">true 闪关灯已开启;false表示闪关灯已关闭</param>
        private void setCameraFlashButtonState(bool state) {
            // Re-posts itself to the main thread with the same state and returns.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate {
                    setCameraFlashButtonState(state);
                });
                return;

            }
            // btnCameraFlash must be a tbSpecialButton for the image assignments below, because
            // the as cast yields null otherwise.
            var btn = btnCameraFlash as tbSpecialButton;
            // When the flash is on, the hover and resting images are the same "open" image, so the
            // button keeps showing the on state. When it is off, hovering switches to the selected
            // image.
            if (state)
            {
                btn.MouseHoverImage = NSImageExtension.LocalImage("camera_flash_open_sel_business.png");
                btn.MouseExitImage = NSImageExtension.LocalImage("camera_flash_open_sel_business.png");
                btn.ToolTip = "AirMirror_View_CloseFlash_Tip".LocalString();
            }
            else
            {
                btn.MouseHoverImage = NSImageExtension.LocalImage("camera_flash_sel_business.png");
                btn.MouseExitImage = NSImageExtension.LocalImage("camera_flash_nor.png");
                btn.ToolTip = "AirMirror_View_OpenFlash_Tip".LocalString();
            }

            btn.NeedsDisplay = true;
        }

        private void setToolsButtonState()
        {
            // Re-posts itself to the main thread, then forwards the current _imeState to
            // changeImeState.
            if(!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate
                {
                    this.setToolsButtonState();
                });
                return;
                
            }
            changeImeState((_imeState == true));
        }
        /// <summary>
        /// 设置截屏图标
        /// </summary>
        private void setbtnScreenshot()
        {
            // Shared pattern for the toolbar buttons: mouse-down and hover backgrounds are turned
            // off, so state is shown only by swapping the hover, resting and disabled images.
            tbSpecialButton btn = btnScreenshot as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_cam2_business.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_cam1.png");
            btn.DisabledImage = NSImageExtension.LocalImage("vnc_ic_cam_gray.png");
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置切换按钮
        /// </summary>
        private void setbtnSwitch()
        {
            tbSpecialButton btn = btnSwitch as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_task2_business.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_task1.png");
            btn.DisabledImage = ResourcesHelper.GetImage("vnc_ic_task_gray.png");
            btn.ToolTip = "Common_AirMirror_ChangeTask_Tip".LocalString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 切换摄像头
        /// </summary>
        private void setbtnSwitchCamera()
        {
            tbSpecialButton btn = btnSwitchCamera as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = NSImageExtension.LocalImage("camera_switch_sel_business.png");
            btn.MouseExitImage = NSImageExtension.LocalImage("camera_switch_nor.png");
            btn.DisabledImage = NSImageExtension.LocalImage("camera_switch_dis.png");
            btn.ToolTip = "AirMirror_View_Switch_Camera_Tip".LocalString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置返回主屏按钮
        /// </summary>
        private void setbtnHome()
        {
            tbSpecialButton btn = btnHome as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_home2_business.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_home1.png");
            btn.DisabledImage = ResourcesHelper.GetImage("vnc_ic_home_gray.png");
            btn.ToolTip = "Common_AirMirror_Home".LocalString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置暂停按钮
        /// </summary>
        private void setbtnPause()
        {
            tbSpecialButton btn = btnPause as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            // Images come from setPasueButtonImage, chosen by the device's current IsPause state,
            // instead of being set here.
            setPasueButtonImage(Device.AirMirror.IsPause);
        }
        /// <summary>
        /// 设置缩放按钮
        /// </summary>
        private void setbtnScale()
        {
            tbSpecialButton btn = btnScale as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("btn_origin_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("btn_origin_nor.png");
            btn.DisabledImage = NSImageExtension.LocalImage("btn_origin_disabled.png");
            btn.ToolTip = "rs_screenshare_scalebutton_tip".LocalBString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置放大图标
        /// </summary>
        private void setbtnZoomIn()
        {
            tbSpecialButton btn = btnZoomIn as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_enlarge_3.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_enlarge_2.png");
            btn.DisabledImage = NSImageExtension.LocalImage("vnc_enlarge_1.png");
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置文件管理按钮
        /// </summary>
        private void setbtnFileManager()
        {
            tbSpecialButton btn = btnFileManager as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_files_blue.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_files.png");
            btn.DisabledImage = NSImageExtension.LocalImage("vnc_files.png");
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置音量按钮
        /// </summary>
        private void setbtnVolumn()
        {
            tbSpecialButton btn = btnVolumn as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("btn_volumn_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("btn_volumn_nor.png");
            btn.DisabledImage = NSImageExtension.LocalImage("btn_volumn_dis.png");
            btn.ToolTip = "AirMirror_SetVolumn_Down".LocalBString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置退出AR按钮
        /// </summary>
        private void setbtnARRedo()
        {
            tbSpecialButton btn = btnARRedo as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.DisabledImage = NSImageExtension.LocalImage("btn_withdraw_dis.png");
            btn.MouseHoverImage = NSImageExtension.LocalImage("btn_withdraw_hover.png");
            btn.MouseExitImage = NSImageExtension.LocalImage("btn_withdraw_nor.png");
            btn.ToolTip = "rs_ar_marks_undo".LocalBString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置拉近距离按钮
        /// </summary>
        private void setbtnSOSHand()
        {
            tbSpecialButton btn = btnSOSHand as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.DisabledImage = NSImageExtension.LocalImage("btn_hand_dis.png");
            btn.MouseHoverImage = NSImageExtension.LocalImage("btn_hand_hover.png");
            btn.MouseExitImage = NSImageExtension.LocalImage("btn_hand_nor.png");
            // Besides the usual images, this button also gets a SelectedImage for its pressed
            // state.
            btn.SelectedImage = NSImageExtension.LocalImage("btn_hand_pressed.png");
            btn.ToolTip = "rs_gesture_title".LocalBString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置同步电脑剪切板按钮
        /// </summary>
        private void setbtnClipBoard()
        {
            tbSpecialButton btn = btnClipBoard as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            // The clipboard button's images come from two GIF files set through SetStyle. The
            // overload that takes a bool then applies the current AutoSyncPasteboard setting.
            btn.SetStyle(NSImageExtension.LocalImageFile("airmirror_clipboard_auto_blue.gif"), NSImageExtension.LocalImageFile("airmirror_clipboard_auto.gif"), 0.1);
            setbtnClipBoard(AirConfig.ShareInstance.AutoSyncPasteboard);
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置缩小图标
        /// </summary>
        private void setbtnZoomOut()
        {
            tbSpecialButton btn = btnZoomOut as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_narrow_3.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_narrow_1.png");
            btn.DisabledImage = NSImageExtension.LocalImage("vnc_narrow_1.png");
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置适应屏幕状态按钮图标
        /// </summary>
        private void setbtnFitScreen()
        {
            tbSpecialButton btn = btnFitScreen as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("btn_fit_screen_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("btn_fit_screen_nor.png");
            btn.DisabledImage = NSImageExtension.LocalImage("btn_fit_screen_disabled.png");
            btn.ToolTip = "SOS_Window_FitScreenButton_Tip".LocalBString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置AR参考点按钮
        /// </summary>
        private void setbtnARRefPoint()
        {
            tbSpecialButton btn = btnARRefPoint as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("ic_reference_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("ic_reference_nor.png");
            // This button additionally gets a MouseDownImage.
            btn.MouseDownImage = NSImageExtension.LocalImage("ic_reference_pre.png");
            btn.DisabledImage = NSImageExtension.LocalImage("ic_reference_dis.png");
            btn.ToolTip = "rs_biz_pc_ar_anchor_tips".LocalBString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置音视频通话状态，同时修改底部按钮信息
        /// </summary>
        /// <param name="state"></param>
        private void setbtnOpenVoipState(bool state)
        {
            // Chooses hang-up images while a call is active and call images otherwise. The tooltip
            // text is the same in both states.
            tbSpecialButton btn = btnOpenVoip as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            //如果是音视频通话开启状态，变更按钮图标为对应的 结束语音通话图标
            if (state)
            {
                btn.MouseHoverImage = ResourcesHelper.GetImage("btn_voip_hangup_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("btn_voip_hangup_nor.png");
                btn.DisabledImage = NSImageExtension.LocalImage("btn_voip_hangup_dis.png.png");
            }
            else
            {
                //开启语音通话图标
                btn.MouseHoverImage = ResourcesHelper.GetImage("btn_voip_call_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("btn_voip_call_nor.png");
                btn.DisabledImage = NSImageExtension.LocalImage("btn_voip_call_dis.png");
            }
            btn.ToolTip = "Common_rs_voicecall_hyperlink".LocalBString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置SOS编辑按钮
        /// </summary>
        private void setbtnSOSEdit()
        {
            tbSpecialButton btn = btnSOSEdit as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("ic_sos_pen_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("ic_sos_pen_nor.png");
            btn.DisabledImage = NSImageExtension.LocalImage("ic_sos_pen_disabled.png");
            btn.ToolTip = "rs_screenshare_screenshot_tip".LocalBString();
        }
        /// <summary>
        /// 设置虚拟分辨率按键的显示
        /// </summary>
        private void setbtnTouchRotate()
        {
            var btn = btnTouchRotate as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("ic_coeeection_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("ic_coeeection_nor.png");
            btn.DisabledImage = NSImageExtension.LocalImage("ic_coeeection_dia.png");
            btn.ToolTip = "Business_RemoteControl_Button_Touch_Rotate".LocalBString();
        }
        /// <summary>
        /// 设置左旋按钮
        /// </summary>
        private void setbtnTurnLeft()
        {
            tbSpecialButton btn = btnTurnLeft as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_turnleft2_business.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_turnleft1.png");
            btn.DisabledImage = NSImageExtension.LocalImage("vnc_ic_turnleft_gray.png");
        }
        /// <summary>
        /// 设置全屏按钮
        /// </summary>
        private void setbtnFullScreen()
        {
            tbSpecialButton btn = btnFullScreen as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_fullscreen2_business.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_fullscreen.png");
        }
        /// <summary>
        /// 设置向下滚动按钮
        /// </summary>
        private void setbtnScrollScreenDown()
        {
            tbSpecialButton btn = btnScrollScreenDown as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("airmirror_screen_down_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("airmirror_screen_down_nor.png");
            btn.DisabledImage = NSImageExtension.LocalImage("airmirror_screen_down_dis.png");
            btn.ToolTip = "AirMirror_ScrollScreen_Down_Tip".LocalBString();
        }
        /// <summary>
        /// 设置向上滚动按钮
        /// </summary>
        private void setbtnScrollScreenUp()
        {
            tbSpecialButton btn = btnScrollScreenUp as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("airmirror_screen_up_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("airmirror_screen_up_nor.png");
            btn.DisabledImage = NSImageExtension.LocalImage("airmirror_screen_up_dis.png");
            btn.ToolTip = "AirMirror_ScrollScreen_Up_Tip".LocalBString();
        }
        /// <summary>
        /// 设置锁住屏幕按钮
        /// </summary>
        private void setbtnLockScreen()
        {
            tbSpecialButton btn = btnLockScreen as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("airmirror_rock_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("airmirror_rock_nor.png");
            btn.DisabledImage = NSImageExtension.LocalImage("airmirror_rock_dis.png");
            btn.ToolTip = "AirMirror_LockScreen_Tip".LocalBString();
        }
        /// <summary>
        /// 设置 提升音量 按钮
        /// </summary>
        private void setbtnVolumnLarge()
        {
            tbSpecialButton btn = btnVolumnLarge as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("ic_voice_add_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("ic_voice_add_nor.png");
            btn.DisabledImage = NSImageExtension.LocalImage("ic_voice_add_dis.png");
            btn.ToolTip = "AirMirror_SetVolumn_Up".LocalBString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置返回按钮
        /// </summary>
        private void setbtnBack()
        {
            tbSpecialButton btn = btnBack as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_back2_business.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_back1.png");
            btn.DisabledImage = ResourcesHelper.GetImage("vnc_ic_back_gray.png");
            btn.ToolTip = "Common_AirMirror_Backup_Tip".LocalString();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置摄像头闪光灯开关按钮
        /// </summary>
        private void setbtnCameraFlash()
        {
            tbSpecialButton btn = btnCameraFlash as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;

            // The initial images follow Device.AirMirror.IsFlashOn. setCameraFlashButtonState
            // casts the outlet again itself and may re-post itself to the main thread.
            setCameraFlashButtonState(Device.AirMirror.IsFlashOn);
        }
        /// <summary>
        /// 设置设置退出全屏图标
        /// </summary>
        private void setbtnExitFull()
        {
            tbSpecialButton btn = btnExitFull as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_exit_blue.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_exit.png");
            btn.DisabledImage = NSImageExtension.LocalImage("vnc_exit.png");
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// 设置重启按钮
        /// </summary>
        private void setbtnRestartDevice()
        {
            tbSpecialButton btn = btnRestartDevice as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("airmirror_restart_blue.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("airmirror_restart.png");
            btn.DisabledImage = NSImageExtension.LocalImage("airmirror_restart_grey.png");
            btn.NeedsDisplay = true;
        }
        #endregion
    }
}
