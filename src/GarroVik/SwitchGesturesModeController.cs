/*
 * Shows a window, loaded from the "SwitchGesturesMode" nib, with two clickable panels (guide and
 * control), a voice checkbox and an optional install tip. The full constructor stores the caller's
 * flags and callback. AwakeFromNib then uses them to set up the window chrome, the texts and
 * layout, the images and the enabled states, in that order. Clicking either panel reports the
 * choice through the callback, closing reports a cancel, and both paths then close the window and
 * end the sheet. The flags decide whether the control panel is usable and which text explains it.
 * An add-on status of 0 also inserts a tip and a separator and makes the window taller.
 */
using System;

using Foundation;
using AppKit;

using CoreGraphics;

namespace GarroVik
{
    public partial class SwitchGesturesModeController : NSWindowController
    {
        /// <summary>
        /// Receives (control panel chosen, voice checkbox on, 1) when a panel is clicked, or
        /// (false, false, 0) when the window is closed.
        /// </summary>
        private Action<bool, bool, int> _switchGesturesAction;
        private bool _lessAndroid7x;
        private bool _showOpenVoice;
        private bool _isAndroidDevice;
        private int _deviceType;
        /// <summary>
        /// Both defaults stay true when the window is built through the native-handle or coder
        /// constructors, which never set them.
        /// </summary>
        private bool _allowsControl = true;
        private bool _isSameCompany = true;

        /// <summary>
        /// A value of 0 is the only case that adds the tip, the separator and the extra window
        /// height.
        /// </summary>
        int _addonStatus;

        public SwitchGesturesModeController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public SwitchGesturesModeController(NSCoder coder) : base(coder)
        {
        }


        /// <summary>
        /// The base call loads the nib by name; the stored flags are read later, during
        /// AwakeFromNib.
        /// </summary>
        public SwitchGesturesModeController(Action<bool, bool, int> switchAction, bool lessAndroid7x, bool showOpenVoice, int addonStatus, bool isAndroidDevice, int deviceType, bool allowsControl, bool isSameCompany)
            : base("SwitchGesturesMode")
        {
            this._deviceType = deviceType;
            this._switchGesturesAction = switchAction;
            this._lessAndroid7x = lessAndroid7x;
            this._showOpenVoice = showOpenVoice;
            this._isAndroidDevice = isAndroidDevice;
            this._allowsControl = allowsControl;
            this._addonStatus = addonStatus;
            this._isSameCompany = isSameCompany;
        }

        /// <summary>
        /// Only device types 91 and 92 make _allowsControl count in allowsUserControl.
        /// </summary>
        private bool isAttendedRS
        {
            get
            {
                return _deviceType == 91 || _deviceType == 92;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Drains the native objects that are autoreleased while the window is set up.
            using (new NSAutoreleasePool())
            {
                // If any step throws, the exception is logged and the remaining steps are skipped,
                // so the window can appear only partly set up.
                try
                {
                    // The title view takes its size from the frame as loaded, before
                    // initControlTitles may enlarge the window.
                    intWindow();

                    initControlTitles();
                    initControlImages();
                    initControlActions();
                    initControls();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "SwitchGestures.AwakeFromNib");
                }
            }
        }



        /// <summary>
        /// Hides the standard window buttons and replaces the title bar with a 26-point title view
        /// whose only button is Close.
        /// </summary>
        void intWindow()
        {
            Window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
            Window.StandWindowButtonHide(NSWindowButton.ZoomButton);
            Window.StandWindowButtonHide(NSWindowButton.CloseButton);
            Window.MovableByWindowBackground = true;

            Window.CenterToOwner = true;
            Window.HideTitleBar();
            TBTitleView titleView = new TBTitleView(Window.Frame.Size, 26, StandWindowButtonEnum.Close)
            {
                DrawLeftBar = false,
                DrawLogoImage = false,
                DrawTitleBar = false,
                TitleBackgroundImage = "top-business.png",
                BackgroundColor = ThemeColor.White,
                Title = "",
                StandWindowButtons = StandWindowButtonEnum.Close,
                TitleFont = ThemeFont.SystemFontOfSize(13),
                TitleColor = ThemeColor.BlackTextColor,
            };

            // Routes the custom close button to the cancel path, so the callback still runs when
            // the user dismisses the window.
            titleView.CloseButton.Activated += btnCloseWindow_Activated;
            titleView.ButtonRect = titleView.NormalButtonRect;

            Window.ToObject<tbNSWindow>().SetTitleView(titleView);
        }




        /// <summary>
        /// Reports no selection with mode 0, then closes the window.
        /// </summary>
        void btnCloseWindow_Activated(object sender, EventArgs e)
        {
            _switchGesturesAction?.Invoke(false, false, 0);
            closeWindow();
        }

        /// <summary>
        /// Android below 7 always gives false. For device types 91 and 92, _allowsControl must also
        /// be true; for other types it is ignored. Example: type 91 with _lessAndroid7x false and
        /// _allowsControl false gives false, while type 5 with the same flags gives true.
        /// </summary>
        bool allowsUserControl
        {
            get
            {
                if (isAttendedRS)
                {
                    return !_lessAndroid7x && _allowsControl;
                }
                else
                {
                    return !_lessAndroid7x;
                }
            }
        }

        void initControls()
        {
            // The guide panel is always styled as enabled; only the control panel follows
            // allowsUserControl.
            initviewGestureGuid(viewGestureGuid, true);
            initviewGestureGuid(viewGestureControl, allowsUserControl);

            var guide = viewGestureGuid.ToObject<tbTaskSelectorView>();
            // Both panels share these handlers, which tell the panels apart by comparing the
            // sender.
            guide.MouseOperate += SView_MouseOperate;
            guide.ButtonClick += SView_ButtonClick;

            var control = viewGestureControl.ToObject<tbTaskSelectorView>();
            control.MouseOperate += SView_MouseOperate;
            control.ButtonClick += SView_ButtonClick;
            control.Enabled = allowsUserControl;

            lblGuidTitle.TextColor = ThemeColor.LightBackTextColor;
            lblGuidDestript.TextColor = ThemeColor.LightBackTextColor;

            lblControlTitle.TextColor = !allowsUserControl ? ThemeColor.GrayTextColor : ThemeColor.LightBackTextColor;
            // The control description also turns gray for non-Android devices, even when the
            // control panel itself is enabled.
            lblControlDestript.TextColor = !allowsUserControl || !_isAndroidDevice ? ThemeColor.GrayTextColor : ThemeColor.LightBackTextColor;

            lblTip.TextColor = ThemeColor.FromRgb(231, 147, 55);
            // When _showOpenVoice is false the checkbox is off and disabled, so a panel click
            // always reports voice as off.
            btnOpenVoice.State = _showOpenVoice ? NSCellStateValue.On : NSCellStateValue.Off;
            btnOpenVoice.Enabled = _showOpenVoice;
            btnOpenVoice.SetTextColor(_showOpenVoice ? ThemeColor.LightBackTextColor : ThemeColor.GrayTextColor);
        }

        #region Init Control UI


        void SView_ButtonClick(object sender, EventArgs e)
        {
            // A click on the control panel gives true and a click on the guide panel gives false.
            // The checkbox state is read at the moment of the click.
            bool voice_guie = sender == viewGestureControl;
            bool enable_voice = btnOpenVoice.State == NSCellStateValue.On;

            _switchGesturesAction?.Invoke(voice_guie, enable_voice, 1);
            closeWindow();
        }

        void closeWindow()
        {
            // Set before Close so that AppKit releases the window when it closes; the sheet is
            // then ended on the shared app delegate.
            Window.ReleasedWhenClosed = true;
            Window.Close();
            AppDelegate.Shares.EndSheet(Window);
        }

        /// <summary>
        /// Shows the hover arrow on Enter and restores the normal arrow for any other mouse
        /// operation, for whichever panel sent the event.
        /// </summary>
        void SView_MouseOperate(object sender, MouseOperateEnum e)
        {
            if (sender == viewGestureGuid)
            {
                if (e == MouseOperateEnum.Enter)
                {
                    imgGuidRightImage.Image = NSImageExtension.LocalImage("rs_arrow_hover.png");
                }
                else
                {
                    imgGuidRightImage.Image = NSImageExtension.LocalImage("rs_arrow.pngr");
                }
            }
            else
            {
                if (e == MouseOperateEnum.Enter)
                {
                    imgControlRight.Image = NSImageExtension.LocalImage("rs_arrow_hover.png");
                }
                else
                {
                    imgControlRight.Image = NSImageExtension.LocalImage("rs_arrow.png");
                }
            }
        }

        /// <summary>
        /// Fills in the texts, measures each description to a width of 378 and places it under its
        /// title, then stacks the voice button, the tip and the two panels upward from y = 20.
        /// </summary>
        void initControlTitles()
        {
            lblGuidTitle.StringValue = "rs_gesture_title".LocalString();
            lblGuidDestript.StringValue = "rs_biz_gesture_content".LocalString();

            // 动态设置文本，不只一行的时候取计算出的值
            var maxWidth = (nfloat)378;
            var maxHeight = (nfloat)1000;
            var space1 = (nfloat)6;
            var space2 = (nfloat)0;
            var lblFrame = lblGuidDestript.Frame;
            var lblSize = lblGuidDestript.TextBounds(maxHeight, (float)maxWidth);
            // Places the description so that its top sits 6 points below the title's bottom edge.
            lblGuidDestript.Frame = new CGRect(lblFrame.Left, lblGuidTitle.Frame.Y - space1 - lblSize.Height, maxWidth, lblSize.Height);

            // A description taller than 17 centres the title and description pair vertically in
            // the panel. Example: title 17 and description 34 give 57; in an 81-high panel, space2
            // = 12, so the description sits at y 12 and the title at 12 + 34 + 6 = 52.
            if ((lblSize.Height > 17))
            {
                var twoHeight = lblGuidTitle.Frame.Height + space1 + lblGuidDestript.Frame.Height;
                space2 = (viewGestureGuid.Frame.Height - twoHeight) / 2f;

                lblGuidDestript.Frame = new CGRect(lblFrame.Left, space2, maxWidth, lblSize.Height).ToInt();

                lblFrame = lblGuidTitle.Frame;
                lblGuidTitle.Frame = new CGRect(lblFrame.Left, space2 + lblSize.Height + space1, lblFrame.Width, lblFrame.Height).ToInt();
            }


            lblControlTitle.StringValue = "AirMirror_Selector_Mirror_Button_Title".LocalString();

            string controlText = "rs_biz_gestureplugin_content";
            // Non-Android devices get the "not supported" text. Android below 7 gets the "SDK 7"
            // text. Android with control disallowed gets the "disabled" text or the "policy" text,
            // depending on _isSameCompany. Every other case keeps the default. Here _allowsControl
            // is checked for all device types, unlike in allowsUserControl.
            if (_isAndroidDevice)
            {
                // 小于7.0的设备显示无法远程控制
                if (_lessAndroid7x)
                {
                    controlText = "rs_biz_gestureplugin_lessthan_SDK7";
                }
                else if (!_allowsControl)
                {
                    if (_isSameCompany)
                    {
                        controlText = "rs_RemoteControl_disable";
                    }
                    else
                    {
                        controlText = "Common_RS_RemoteControl_Not_Policy";
                    }
                }
            }
            else
            {
                controlText = "rs_ios_view_screen_not_support_control";
            }
            lblControlDestript.StringValue = controlText.LocalString();

            lblFrame = lblControlDestript.Frame;
            lblSize = lblControlDestript.TextBounds(maxHeight, (float)maxWidth);
            lblControlDestript.Frame = new CGRect(lblFrame.Left, lblControlTitle.Frame.Y - space1 - lblSize.Height, maxWidth, lblSize.Height);

            if ((lblSize.Height > 17))
            {
                var twoHeightH = lblControlTitle.Frame.Height + space1 + lblControlDestript.Frame.Height;
                space2 = (viewGestureControl.Frame.Height - twoHeightH) / 2f;


                lblControlDestript.Frame = new CGRect(lblFrame.Left, space2, maxWidth, lblSize.Height).ToInt();

                lblFrame = lblGuidTitle.Frame;
                lblControlTitle.Frame = new CGRect(lblFrame.Left, space2 + lblSize.Height + space1, lblFrame.Width, lblFrame.Height).ToInt();
            }




            // 插件是否安装
            btnOpenVoice.Title = "  " + "rs_biz_gestureplugin_call_tips".LocalString();
            lblTip.StringValue = "rs_biz_gestureplugin_Install_tips".LocalString();

            // These sizes are used only for the add-on status 0 case below; otherwise the window
            // keeps its nib size.
            nfloat WindowHeight = 300;
            nfloat WindowWidth = 518;

            nfloat gestureControWidth = viewGestureControl.Frame.Width;
            // The tip is measured to the panel width with a maximum height of 100. The window
            // height becomes 330 plus however much the tip grows past its nib height. Example: a
            // nib height of 17 and a measured height of 34 give 347.
            if (_addonStatus == 0)
            {
                var size = lblTip.TextBounds(100, (float)gestureControWidth);
                WindowHeight = 330 + (size.Height - lblTip.Frame.Height);
                Window.SetContentSize(new CGSize(WindowWidth, WindowHeight));
                lblTip.SetFrameSize(new CGSize(gestureControWidth, size.Height));
            }

            // 设置插件提示
            var originFrame = viewGestureControl.Frame;
            // Layout restarts at the bottom: the voice button is sized to fit its title and placed
            // at y 20, keeping its nib height.
            space2 = 20;
            // control page
            {
                lblFrame = btnOpenVoice.Frame;
                btnOpenVoice.SizeToFit();
                btnOpenVoice.Frame = new CGRect(lblFrame.Left, space2, btnOpenVoice.Frame.Width, lblFrame.Height).ToInt();

                // With a button 18 high, the separator goes at 52, the tip at 66 and, if the tip
                // is 34 high, the control panel at 105. Without the tip, the control panel goes at
                // 20 + 18 + 20 = 58.
                if (_addonStatus == 0)
                {
                    space2 = space2 + btnOpenVoice.Frame.Height + 14;
                    Window.ContentView.AddSubview(lineSplit);
                    lineSplit.Frame = new CGRect(originFrame.Left, space2, originFrame.Width, 1);

                    Window.ContentView.AddSubview(lblTip);
                    space2 = space2 + 14;
                    lblTip.Frame = new CGRect(originFrame.Left, space2, originFrame.Width, lblTip.Frame.Height);
                    space2 = space2 + lblTip.Frame.Height + 5;
                }
                else
                {
                    space2 = space2 + btnOpenVoice.Frame.Height + 20;
                }

                viewGestureControl.Frame = new CGRect(originFrame.Left, space2, originFrame.Width, originFrame.Height);
            }


            // guide page
            originFrame = viewGestureGuid.Frame;
            // The guide panel is placed 20 points above the top of the control panel.
            space2 = space2 + 20 + viewGestureControl.Frame.Height;
            viewGestureGuid.Frame = new CGRect(originFrame.Left, space2, originFrame.Width, originFrame.Height);
        }

        void initControlImages()
        {
            // The arrow images set here are the same non-hover images that SView_MouseOperate
            // restores when the mouse leaves a panel.
            imgGuidLeftImage.Image = NSImageExtension.LocalImage("rs_streetsign.tiff");
            imgControlLeft.Image = NSImageExtension.LocalImage("rs_control.tiff");
            imgGuidRightImage.Image = NSImageExtension.LocalImage("rs_arrow.pngr");
            imgControlRight.Image = NSImageExtension.LocalImage("rs_arrow.png");
        }

        void initControlActions()
        {
        }

        /// <summary>
        /// Styles a selector panel with an outline, a blue hover line, a gray exit line, a corner
        /// radius of 4 and a hand cursor. Enabled panels are white; disabled ones are a translucent
        /// light gray.
        /// </summary>
        void initviewGestureGuid(NSView aView, bool enabled)
        {
            tbTaskSelectorView view = aView.ToObject<tbTaskSelectorView>();
            view.DrawOutLine = true;
            view.LineSplit = "1, 1, 1, 1";
            view.MouseHoverLineColor = ThemeColor.FromRgb(71, 172, 244);
            view.MouseExistedLineColor = ThemeColor.ShadowGray;
            view.CornerRadius = 4;
            view.AllowHandCursor = true;
            view.BackgroundColor = enabled ? ThemeColor.White : ThemeColor.FromRgb(243, 243, 243, 0.5f);
        }
        #endregion


        #region PlugView
        /// <summary>
        /// Hides the base property with a cast, so it throws InvalidCastException if the nib's
        /// window is not a SwitchGesturesMode.
        /// </summary>
        public new SwitchGesturesMode Window
        {
            get { return (SwitchGesturesMode)base.Window; }
        }
        #endregion
    }
}
