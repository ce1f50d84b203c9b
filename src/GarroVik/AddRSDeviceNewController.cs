/*
 * Runs a window for adding remote-support devices to a business account. It lays out pages loaded
 * from a nib, lets the user pick a device group from a pop-up outline, shows deploy codes with QR
 * images, and binds a device by share code and name through a web request. AwakeFromNib runs the
 * init methods in a fixed order, then observes the window's first responder so focus styling
 * follows the active ActionTextField. The page on screen is held in _currentView, which routes
 * group picks from the shared pop-up into _groupId1, _groupId2 or _groupId3. Binding runs on a
 * worker thread, and the UI updates it triggers go through helpers that re-post themselves to the
 * main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AppKit;
using Foundation;
using Newtonsoft.Json;

namespace GarroVik
{
    /// <summary>
    /// Registered under this name with the Objective-C runtime so the nib can create the
    /// controller. The parameterless constructor loads the AddRSDeviceNew nib, and all setup waits
    /// for AwakeFromNib, when the outlets are connected.
    /// </summary>
    [Register("AddRSDeviceNewController")]
    public class AddRSDeviceNewController : NSWindowController
    {
        #region fields
        /// <summary>
        /// Content page currently shown. outlineGroup_Activated, btnShowGroup1_Activated and the
        /// group menu's DidClose handler compare it with viewContent1, viewContent2/viewContent2New
        /// and viewContent3 to decide which group field and id a pick belongs to. Both the
        /// currentView setter and addSubView assign it.
        /// </summary>
        private NSView _currentView;
        /// <summary>
        /// Popover that explains the iOS limitation. It is built on the first showiOSPopover call,
        /// reused afterwards, and closed by hideiOSPopover.
        /// </summary>
        private tbNSPopover _popoveriOS;
        /// <summary>
        /// Data source rebuilt on every loadGroups call from AirSocket.Shares.RSDeviceGroups. Its
        /// IsUpdate flag is true only while outlineDevicesDelegate reloads from it.
        /// </summary>
        private BusinessOutlineViewDataSource _businessDatasource;
        /// <summary>
        /// Backing field for outlineDevicesDelegate. It is created on first access and installed as
        /// outlineGroup's delegate at that moment.
        /// </summary>
        private BusinessDeviceOutlineDelegate _businessDelegate;
        /// <summary>
        /// One-item menu whose only item hosts viewShowGroup, so the group outline appears as a
        /// pop-up. It is built on the first showGroupPopupMenu call and reused after that.
        /// </summary>
        private NSMenu _showGroupMenu;
        private NSObject _currActivateObj;   //當前正在編輯的控件
        private NSObject _lastActivateObj;    //把上一個編輯的控件保存起來
        private const float _selectedTabFontSize = 13;
        private const float _normalTabFontSize = 13;
        /// <summary>
        /// Backing field for the lazily created guidTip, which shows the short tips for copy,
        /// validation and bind results.
        /// </summary>
        private GuidTipController _guidTip;
        /// <summary>
        /// 是否已經關閉
        /// </summary>
        public bool IsClosedWindow {
            // closeWindow sets this to true before it removes the observer, so a second close
            // request does nothing.
            get;
            set;
        }
        /// <summary>
        /// Id of the group chosen for the unattended page, written by selectedGroup1. It stays
        /// empty until a group is selected, and showGroupPopupMenu uses it to preselect the row.
        /// </summary>
        private string _groupId1 = "";
        /// <summary>
        /// Group id for the attended pages (viewContent2 and viewContent2New), written by
        /// selectedGroup2.
        /// </summary>
        private string _groupId2 = "";
        /// <summary>
        /// Group id for the frequent-customer page. While it is empty, btnBind_Activated returns
        /// without sending a request.
        /// </summary>
        private string _groupId3 = "";
        #endregion

        #region Constructors
        /// <summary>
        /// 初始化控件
        /// </summary>
        /// <param name="handle"></param>
        public AddRSDeviceNewController(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Constructor the runtime calls when the controller is unarchived from a nib.
        /// </summary>
        [Export("initWithCoder:")]
        public AddRSDeviceNewController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// 初始化窗口
        /// </summary>
        public AddRSDeviceNewController() : base("AddRSDeviceNew")
        {
        }
        #endregion

        #region overrides
        /// <summary>
        /// 启动方法
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // All init steps share one try block, so an exception in any of them is logged and the
            // later steps, including the observer registration, do not run.
            try {
                // The autorelease pool drains the temporary Objective-C objects created during
                // setup when the using block ends.
                using (new NSAutoreleasePool()) {
                    // initWindows must come first: it adds viewMainNew to the content view and
                    // sizes the window, and addSubView relies on that when it grows the window.
                    initWindows();
                    initControlImages();
                    // initControls loads the groups before it builds the pages, so the group
                    // fields already hold a selection when the pages are laid out.
                    initControls();
                    initControlTitles();
                    initControlActions();
                }
                // Key-value observing of the window's firstResponder with the New option makes
                // ObserveValue receive each newly focused object. closeWindow removes this
                // observer again.
                Window.AddObserver(this, new NSString("firstResponder"), NSKeyValueObservingOptions.New, IntPtr.Zero);
            } catch (Exception ex) {
                Log.Warning(ex, "AddDevicesController.AwakeFromNib");
            } 
        }

        #endregion

        #region Methods

        #region initviews
        /// <summary>
        /// Sets a label's colour (black text when none is given), its text and an optional font.
        /// With resizeSupperView, the label shrinks to fit its text and the parent view is resized
        /// to the label width plus 10, keeping its origin and height. The label is then passed to
        /// ToCenter with its own y. Example: a label fitted to 62 points leaves a parent 72 points
        /// wide.
        /// </summary>
        private void setLabelString(NSTextField label, string text, NSColor color = null, NSFont textFont = null, bool resizeSupperView = false)
        {
            label.TextColor = color ?? ThemeColor.BlackTextColor;
            label.StringValue = text;
            if (textFont != null) {
                label.Font = textFont;
            }
            if (resizeSupperView) {
                label.SizeToFit();
                NSView superview = label.Superview;
                var frame = superview.Frame;
                superview.Frame = new CoreGraphics.CGRect(frame.Left, frame.Y, label.Frame.Width + 10, frame.Height).ToInt();
                frame = label.Frame;
                label.ToCenter(0, (float)frame.Y);
            }
        }

        /// <summary>
        /// Lays out the tabbed page layout from the top down. The title is placed so its upper edge
        /// (y + height) is one point above imgCount1's. viewSub1 sits 20 below the title and
        /// viewTabs 20 below viewSub1, and viewSub2 fills everything from viewTabs down to y 0. The
        /// three content pages are then built, and the window grows by however much the tallest
        /// page exceeds viewSub2.
        /// </summary>
        private void initviewMain()
        {
            nfloat maxWidth = 0;
            inittxtGuid1();
            getDownloadRSQrCodeImage();

            // initActionView returns the wider of two values: the window width, or the tab strip's
            // right edge plus 20.
            maxWidth = initActionView();
            CoreGraphics.CGRect rect;
            //unattended
            rect = lblTitle.Frame;
            lblTitle.SetAttribute("rs_download_on_need_service_device".LocalString(), ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(14), size: 4);
            var textSize = lblTitle.TextBounds(rect.Width);
            // The title is measured at its nib width before it is moved, and that measured height
            // becomes its new frame height.
            lblTitle.Frame = new CoreGraphics.CGRect(rect.X, imgCount1.Frame.Bottom - textSize.Height + 1, rect.Width, textSize.Height).ToInt();

            //分隔线
            lineSplit.ToObject<tbLine>().LineColor = ThemeColor.LightLineColor;

            rect = viewSub1.Frame;
            viewSub1.Frame = new CoreGraphics.CGRect(rect.Left, lblTitle.Frame.Y - rect.Height - 20, rect.Width, rect.Height).ToInt();

            //选项卡子菜单
            rect = viewTabs.Frame;
            viewTabs.Frame = new CoreGraphics.CGRect(rect.Left, viewSub1.Frame.Y - rect.Height - 20, rect.Width, rect.Height).ToInt();

            rect = lineGuid.Frame;
            lineGuid.Frame = new CoreGraphics.CGRect(rect.X, viewTabs.Frame.Bottom + 5, rect.Width, imgCount1.Frame.Y - (viewTabs.Frame.Bottom + 17)).ToInt();
            lineGuid.Hidden = true;

            rect = viewSub2.Frame;
            viewSub2.Frame = new CoreGraphics.CGRect(rect.X, 0, rect.Width, viewTabs.Frame.Y).ToInt();

            initviewContent1();

            initviewContent2();

            initviewContent3();

            // Extra height the tallest page needs beyond viewSub2. Example: viewSub2 is 300 high
            // and the tallest page is 360, so 60 is added to viewMain's height. The value is
            // negative when viewSub2 is already taller.
            var bottomAdd = maxViewHeight - viewSub2.Frame.Height;

            rect = viewMain.Frame;
            // A zero width from initActionView falls back to viewMain's own width.
            if (maxWidth == 0) {
                maxWidth = rect.Width;
            }
            Window.SetContentSize(new CoreGraphics.CGSize(maxWidth, rect.Height + bottomAdd).ToInt());
            viewMain.Frame = new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, new CoreGraphics.CGSize(rect.Width, rect.Height + bottomAdd)).ToInt();
            // Assigning through the setter adds viewContent1 to viewSub2, top-aligned, as the
            // first page.
            currentView = viewContent1;
        }
        /// <summary>
        /// Shows a group on the unattended page. It stores the group's id and fills the deploy code
        /// with UnattendedDeployCode. The name field shows a localized default-group label for the
        /// default group, otherwise the group name. A QR code is rendered from
        /// AirSetting.UrlBindRS, filled with the language name, mode 0 and that code. A null item
        /// clears both fields and shows the failure image but leaves _groupId1 unchanged. An
        /// invalid QR image leaves the previous image in place.
        /// </summary>
        private void selectedGroup1(BusinessItem businessItem)
        {
            if (businessItem == null) {
                txtDeployCode1.StringValue = "";
                txtGroup1.StringValue = "";
                imgQRContent1.Image = "pic_code_failed.png".LocalImage();
                return;
            }
            _groupId1 = businessItem.Id;
            txtDeployCode1.StringValue = businessItem.UnattendedDeployCode;
            if (businessItem.IsDefault) {
                txtGroup1.StringValue = "default_group".LocalBString(true);
            } else {
                txtGroup1.StringValue = businessItem.Name;
            }

            var image = AirHelper.GetQRCodeImage(string.Format(AirSetting.UrlBindRS, AirConfig.Shares.FilterLanguageName, 0, businessItem.UnattendedDeployCode), _qrImageSize);
            if (!image.Invalid()) {
                imgQRContent1.Image = image;
            }
        }

        /// <summary>
        /// Works like selectedGroup1 but for the attended pages. It uses DeployCode and mode 1 in
        /// the bind URL and writes _groupId2. _qrImageSize is a field initializer, so it already
        /// holds its value on every call.
        /// </summary>
        private void selectedGroup2(BusinessItem businessItem)
        {
            if (businessItem == null) {
                txtDeployCode2.StringValue = "";
                txtGroup2.StringValue = "";
                imgQRContent2.Image = "pic_code_failed.png".LocalImage();
                return;
            }
            _groupId2 = businessItem.Id;
            txtDeployCode2.StringValue = businessItem.DeployCode;
            if (businessItem.IsDefault) {
                txtGroup2.StringValue = "default_group".LocalBString(true);
            } else {
                txtGroup2.StringValue = businessItem.Name;
            }

            var image = AirHelper.GetQRCodeImage(string.Format(AirSetting.UrlBindRS, AirConfig.Shares.FilterLanguageName, 1, businessItem.DeployCode), _qrImageSize);
            if (!image.Invalid()) {
                imgQRContent2.Image = image;
            }
        }

        /// <summary>
        /// Records only the id and name for the frequent-customer page, which has no deploy code or
        /// QR image. A null item blanks the name and keeps the old _groupId3.
        /// </summary>
        private void selectedGroup3(BusinessItem businessItem)
        {
            if (businessItem == null) {
                txtGroup3.StringValue = "";
                return;
            }
            _groupId3 = businessItem.Id;
            if (businessItem.IsDefault) {
                txtGroup3.StringValue = "default_group".LocalBString(true);
            } else {
                txtGroup3.StringValue = businessItem.Name;
            }
        }

        /// <summary>
        /// Configures the three tab headers. Each ActionView gets a 2-point bottom underline whose
        /// rect comes from its label's x and width, so setLabelString must size the labels first.
        /// Only the unattended tab starts selected and bold. The tabs are then chained left to
        /// right, starting 8 points right of imgCount2. Example: a window 560 wide with the last
        /// tab ending at 580 returns 600.
        /// </summary>
        private nfloat initActionView()
        {
            //無人值守
            setLabelString(lblUnattended, "header_solution_biz_item8".LocalString(), ThemeColor.BlackTextColor, ThemeFont.BoldSystemFontOfSize(13), resizeSupperView: true);
            //有人值守
            setLabelString(lblAttended, "rs_manned_device".LocalString(), ThemeColor.GrayTextColor, ThemeFont.BoldSystemFontOfSize(13), resizeSupperView: true);
            //常见訪問客戶端
            setLabelString(lblFrequentcustomers, "rs_add_device_frequent".LocalString(), ThemeColor.GrayTextColor, ThemeFont.BoldSystemFontOfSize(13), resizeSupperView: true);
            var viewActionView = actUnattended.ToObject<ActionView>();
            var txtView = lblUnattended;
            viewActionView.DrawBottomLine = true;
            viewActionView.DrawLine = DrawLineBorder_Enum.Bottom;
            viewActionView.LineColor = ThemeColor.LinkUrlColor;
            viewActionView.IsSelected = true;
            viewActionView.Activated += actionView_Activated;
            viewActionView.CanClick = true;
            viewActionView.LineWidth = 2;
            viewActionView.AddHandCursor = true;
            // The underline uses the label frame after setLabelString has resized it, so the line
            // matches the text width, not the tab width.
            viewActionView.DrawLineRect = new CoreGraphics.CGRect(txtView.Frame.Left, (nfloat)viewActionView.LineWidth, txtView.Frame.Width, (nfloat)viewActionView.LineWidth);


            txtView = lblAttended;
            viewActionView = actAttended.ToObject<ActionView>();
            viewActionView.DrawBottomLine = true;
            viewActionView.DrawLine = DrawLineBorder_Enum.Bottom;
            viewActionView.LineColor = ThemeColor.LinkUrlColor;
            viewActionView.IsSelected = false;
            viewActionView.Activated += actionView_Activated;
            viewActionView.CanClick = true;
            viewActionView.LineWidth = 2;
            viewActionView.AddHandCursor = true;
            viewActionView.DrawLineRect = new CoreGraphics.CGRect(txtView.Frame.Left, (nfloat)viewActionView.LineWidth, txtView.Frame.Width, (nfloat)viewActionView.LineWidth);


            txtView = lblFrequentcustomers;
            viewActionView = actFrequentcustomers.ToObject<ActionView>();
            viewActionView.DrawBottomLine = true;
            viewActionView.DrawLine = DrawLineBorder_Enum.Bottom;
            viewActionView.LineColor = ThemeColor.LinkUrlColor;
            viewActionView.IsSelected = false;
            viewActionView.Activated += actionView_Activated;
            viewActionView.CanClick = true;
            viewActionView.LineWidth = 2;
            viewActionView.AddHandCursor = true;
            viewActionView.DrawLineRect = new CoreGraphics.CGRect(txtView.Frame.Left, (nfloat)viewActionView.LineWidth, txtView.Frame.Width, (nfloat)viewActionView.LineWidth);

            CoreGraphics.CGRect rect;
            rect = actUnattended.Frame;
            // Each tab starts at the previous tab's right edge, so these three frame assignments
            // must run in this order.
            actUnattended.Frame = new CoreGraphics.CGRect(imgCount2.Frame.Right + 8, rect.Y, rect.Width, rect.Height).ToInt();

            rect = actAttended.Frame;
            actAttended.Frame = new CoreGraphics.CGRect(actUnattended.Frame.Right, rect.Y, rect.Width, rect.Height).ToInt();

            rect = actFrequentcustomers.Frame;
            actFrequentcustomers.Frame = new CoreGraphics.CGRect(actAttended.Frame.Right, rect.Y, rect.Width, rect.Height).ToInt();

            // The two unselected labels were fitted in bold above. Refitting them in the regular
            // font, then recentring them at their current top, keeps their width right for the
            // unselected state.
            lblAttended.Font = ThemeFont.SystemFontOfSize(13);
            lblAttended.SizeToFit();
            lblAttended.ToCenter(0, (float)lblAttended.Frame.Top);

            lblFrequentcustomers.Font = ThemeFont.SystemFontOfSize(13);
            lblFrequentcustomers.SizeToFit();
            lblFrequentcustomers.ToCenter(0, (float)lblFrequentcustomers.Frame.Top);

            rect = Window.Frame;
            if (actFrequentcustomers.Frame.Right + 20 > rect.Width) {
                return actFrequentcustomers.Frame.Right + 20;
            }
            return rect.Width;
        }

        /// <summary>
        /// Height of the tallest of the three pages. initviewMain sizes the window with it, so
        /// switching tabs never needs more room.
        /// </summary>
        private nfloat maxViewHeight {
            get {
                var height = viewContent1.Frame.Height > viewContent2.Frame.Height ? viewContent1.Frame.Height : viewContent2.Frame.Height;
                if (height < viewContent3.Frame.Height)
                    height = viewContent3.Frame.Height;
                return height;
            }
        }

        /// <summary>
        /// Builds the unattended page. The copy button is right-aligned in the deploy-code box and
        /// the deploy-code field ends 8 points left of it. The page height is summed from the form
        /// sub view, the how-to scroll view and the description, plus fixed gaps of 10, 6, 13 and
        /// 15. Example: a sub view of 120, a scroll view of 20 and a description of 40 give 120 +
        /// 10 + 20 + 6 + 40 + 13 + 15 = 224.
        /// </summary>
        private void initviewContent1()
        {
            inittxtGroup1();
            initWhiteView(viewDeployCodeOuter1, true, ThemeColor.FromRgb(244, 245, 246));
            initWhiteView(viewGroupOuter1, true);
            //unattended description
            var rect = lblUnattendedDescription.Frame;
            // The description joins two localized format strings with a newline. Each format gets
            // bold fragments through ToBolodStyle.
            var text = string.Format("rs_add_device_unattended_tips".LocalString(), "rs_unattached_mode".LocalBString().ToBolodStyle()) + "\n" + string.Format("open_RemoteSupport_scan_coad_join_company".LocalString(), "rs_open_unattached_feature".LocalBString().ToBolodStyle(), "Remote_BIZ_Enroll".LocalBString().ToBolodStyle());
            setlblDescription(lblUnattendedDescription, text);
            // The text is measured at the label's original width before any frame changes, and
            // that height is reused for the final frame.
            var textSize = lblUnattendedDescription.TextBounds(rect.Width);

            var btn = btnUnattendedDetail.ToObject<tbFlatButton>();
            btn.Font = ThemeFont.SystemFontOfSizeThin(13);
            btn.Title = "Business_RemoteSupport_AddDevice_Step2_Video".LocalString();
            btn.SetStyle(ThemeColor.LinkUrlColor, ThemeColor.LinkUrlColor);
            btn.SizeToFit();

            inittxtHowTo();

            var tbtn = btnCopyDeployCode1.ToObject<tbButton>();
            //'''copy button
            tbtn.Title = "MainMenu_Copy".LocalString();
            tbtn.Image = "icon_copy_white.png".LocalImage();
            tbtn.SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.DarkGray, true, "Button_Normal_Blue.png".LocalImage(), "Button_Normal_Blue.png".LocalImage(), "Button_Alternate_Business.png".LocalImage());

            // The button is MinimumWidth + 12 wide but never under 77. Example: a MinimumWidth of
            // 58 gives 70, which is raised to 77; a MinimumWidth of 80 gives 92.
            nfloat minBtnWidth = tbtn.MinimumWidth + 12;
            if (minBtnWidth < 77) {
                minBtnWidth = 77;
            }
            rect = tbtn.Frame;
            tbtn.Frame = new CoreGraphics.CGRect(viewDeployCodeOuter1.Frame.Width - minBtnWidth, 0, minBtnWidth, rect.Height).ToInt();

            //'''textfield
            rect = txtDeployCode1.Frame;
            // The field keeps its origin and height; only its width is cut, so it ends 8 points
            // before the button.
            txtDeployCode1.Frame = new CoreGraphics.CGRect(rect.Left, rect.Top, tbtn.Frame.Left - rect.Left - 8, rect.Height);

            setLabelString(lblDeployCode1, "Common_biz_depploy_code".LocalString() + "Common_colon".LocalString());
            setLabelString(lblGroup1, "Business_RemoteSupport_AddDevice_Step2_Subtitle".LocalString());

            // txtHowTo is an NSTextView inside a clip view inside a scroll view, so its frame is
            // set on the grandparent scroll view.
            var txtSuperView = txtHowTo.Superview.Superview as NSScrollView;
            nfloat height = viewContent1Sub1.Frame.Height + 10 + txtSuperView.Frame.Height + 6 + textSize.Height + 13 + 15;
            rect = viewContent1.Frame;
            viewContent1.Frame = new CoreGraphics.CGRect(rect.X, rect.Y, rect.Width, height).ToInt();

            rect = viewContent1Sub1.Frame;
            // Stacking from y 15 upward: the form sub view first, the scroll view 10 above it,
            // then the description 6 above that.
            viewContent1Sub1.Frame = new CoreGraphics.CGRect(rect.X, 15, rect.Width, rect.Height).ToInt();

            rect = txtSuperView.Frame;
            txtSuperView.Frame = new CoreGraphics.CGRect(rect.X, viewContent1Sub1.Frame.Bottom + 10, rect.Width, rect.Height).ToInt();

            rect = lblUnattendedDescription.Frame;
            lblUnattendedDescription.Frame = new CoreGraphics.CGRect(rect.X, txtSuperView.Frame.Bottom + 6, lblUnattendedDescription.Frame.Width, textSize.Height).ToInt();
        }
        
        /// <summary>
        /// 配置组id
        /// </summary>
        private void inittxtGroup1()
        {
            // Links the group field to its outer box so focus styling draws on the box. Activating
            // the field opens the group pop-up.
            lblGroup1.TextColor = ThemeColor.BlackTextColor;
            var txt = txtGroup1.ToObject<ActionTextField>();
            txt.OuterView = viewGroupOuter1;
            txt.Activated += txtGroup1_Activated;
        }

        /// <summary>
        /// Same wiring for the attended page's group field and box.
        /// </summary>
        private void inittxtGroup2()
        {
            lblGroup2.TextColor = ThemeColor.BlackTextColor;
            var txt = txtGroup2.ToObject<ActionTextField>();
            txt.OuterView = viewGroupOuter2;
            txt.Activated += txtGroup2_Activated;
        }

        /// <summary>
        /// Same wiring for the frequent-customer page. txtGroup3_Activated opens the pop-up only
        /// for account types above PersonalUser.
        /// </summary>
        private void inittxtGroup3()
        {
            lblGroup3.TextColor = ThemeColor.BlackTextColor;
            var txt = txtGroup3.ToObject<ActionTextField>();
            txt.OuterView = viewGroupOuter3;
            txt.Activated += txtGroup3_Activated;
        }

        /// <summary>
        /// Opens the group pop-up for the frequent-customer page only when the account type ranks
        /// above PersonalUser. Personal users keep the default group that loadGroups picked.
        /// </summary>
        private void txtGroup3_Activated(object sender, tbNSEventArgs e)
        {
            if (AirSocket.Shares.RSUser.RSType > EnumRSTypes.PersonalUser) {
                setCurrentActivateObjectStatus(txtGroup3, OuterViewStyleEnum.Focus);
                var selectedItem = _groupId3;
                showGroupPopupMenu(btnShowGroup3, selectedItem, (float)viewGroupOuter3.Frame.Width);
            }
        }

        /// <summary>
        /// Unlike the other two group fields, the unattended page's field opens the pop-up for
        /// every account type.
        /// </summary>
        private void txtGroup1_Activated(object sender, tbNSEventArgs e)
        {
            setCurrentActivateObjectStatus(txtGroup1, OuterViewStyleEnum.Focus);
            var selectedItem = _groupId1;
            showGroupPopupMenu(btnShowGroup1, selectedItem, (float)viewGroupOuter1.Frame.Width);
        }

        /// <summary>
        /// Attended-page version, gated on the account type in the same way as txtGroup3_Activated.
        /// </summary>
        private void txtGroup2_Activated(object sender, tbNSEventArgs e)
        {
            if (AirSocket.Shares.RSUser.RSType > EnumRSTypes.PersonalUser) {
                setCurrentActivateObjectStatus(txtGroup2, OuterViewStyleEnum.Focus);
                var selectedItem = _groupId2;
                showGroupPopupMenu(btnShowGroup2, selectedItem, (float)viewGroupOuter1.Frame.Width);
            }
        }

        /// <summary>
        /// Rebuilds the group tree from AirSocket.Shares.RSDeviceGroups into a fresh data source
        /// and reloads the outline with it. With selectItem, accounts above PersonalUser get the
        /// first top-level group on all three pages, and other accounts get the group flagged
        /// IsDefault. With no top-level groups, all three pages are cleared. If no group is flagged
        /// default, Find returns null and the selectedGroup methods take their clearing branch.
        /// </summary>
        private void loadGroups(bool selectItem)
        {
            var root = new BusinessItem();
            var businessItems = AirSocket.Shares.RSDeviceGroups;
            var businessDatasource = outlineDevicesDelegate.DataSource;
            root.LoadUserGrounps(businessItems, businessDatasource, false);
            // IsUpdate is true only for the duration of ReloadData and is turned off right after
            // it.
            _businessDatasource = new BusinessOutlineViewDataSource(root, true) { IsUpdate = true };
            // The outline view is reset before it is reloaded from the new data source.
            outlineGroup.ToObject<DisclosurOutlineView>().Reset();
            outlineDevicesDelegate.ReloadData(_businessDatasource, true);
            _businessDatasource.IsUpdate = false;
            // Looked up before the branch; it is null when no group has IsDefault set.
            var defaultGroup = businessItems.Find(aa => aa.IsDefault);
            if (selectItem) {
                if (root.Children.Count > 0) {
                    if (AirSocket.Shares.RSUser.RSType > EnumRSTypes.PersonalUser) {
                        selectedGroup1(root.Children[0]);
                        selectedGroup2(root.Children[0]);
                        selectedGroup3(root.Children[0]);
                    } else {
                        //Common用户的话，指向默认分组
                        selectedGroup1(defaultGroup);
                        selectedGroup2(defaultGroup);
                        selectedGroup3(defaultGroup);
                    }
                } else {
                    selectedGroup1(null);
                    selectedGroup2(null);
                    selectedGroup3(null);
                }
            }
        }

        /// <summary>
        /// Shows the group outline as a context menu under a group field. It reloads the groups
        /// without changing any page's selection, then selects the row of searchKey. A group hidden
        /// under a collapsed parent is revealed by expanding its top parent and looking it up
        /// again. When its row still cannot be found, the first top-level group is selected
        /// instead. The menu opens 8 points below the origin of btn's superview.
        /// </summary>
        private void showGroupPopupMenu(NSButton btn, string searchKey, float viewWidth)
        {
            loadGroups(false);
            if (_showGroupMenu == null) {
                var menuDelegate = new tbNSMenuDelegate();
                // When the menu closes on the frequent-customer page, focus styling goes back to
                // the previously active field, because opening the menu moved it to the group
                // field.
                menuDelegate.DidClose += (s1, e1) => {
                    if (_currentView == viewContent3 && _lastActivateObj != null) {
                        setCurrentActivateObjectStatus(_lastActivateObj, OuterViewStyleEnum.Focus);
                    }
                };
                _showGroupMenu = new NSMenu() { Delegate = menuDelegate };
                var menu = new NSMenuItem() { View = viewShowGroup };
                _showGroupMenu.AddItem(menu);
            }
            outlineDevicesDelegate.Reset();
            outlineDevicesDelegate.ReloadData("");

            nint index = 0;
            BusinessItem parentItem = null;
            // An empty key, or a group that is not found, leaves index at 0, so the first row is
            // selected.
            if (searchKey.IsNotEmpty()) {
                parentItem = outlineDevicesDelegate.DataSource.FindItemByGroup(searchKey);
                if (parentItem != null) {
                    // RowForItem returns -1 for an item that is not displayed, for example one
                    // under a collapsed parent.
                    index = outlineGroup.RowForItem(parentItem);
                    if (index == -1) {
                        var topParent = parentItem.TopParent;
                        if (topParent != null) {
                            index = outlineGroup.RowForItem(topParent);
                            if (index != -1) {
                                outlineGroup.ExpandItem(topParent, true);
                                index = outlineGroup.RowForItem(parentItem);
                            }
                        }
                    }
                }
            }

            var topCount = AirSocket.Shares.RSDeviceGroups.Count(aa => aa.ParentId == "0");
            var groupCount = AirSocket.Shares.RSDeviceGroups.Count;
            // The list shows at most five rows of 28 points, clamped to the range 30..216.
            // Example: 3 groups give 84, 9 groups give 140, and no groups give 0, which is raised
            // to 30. The count includes nested groups, not just top-level ones.
            nfloat height = (nfloat)((groupCount > 5 ? 5 : groupCount) * 28);
            if (height > 216) {
                height = 216;
            } else if (height < 30) {
                height = 30;
            }
            NSView superView = outlineGroup.Superview.Superview as NSScrollView;
            var superRect = superView.Frame;
            // Two extra points per top-level group are added to the scroll view's height. Example:
            // a list height of 84 with 2 top-level groups gives 88.
            superView.SetFrameSize(new CoreGraphics.CGSize(superRect.Width, height + (topCount * 2)));

            superRect = viewShowGroup.Frame;
            // A field narrower than the pop-up view gets a pop-up 1.2 times the field's width.
            // Example: a field of 300 and a pop-up of 340 give 360; a field of 400 keeps 400.
            if (viewWidth < superRect.Width) {
                viewWidth = (float)(viewWidth * 1.2);
            }
            // The host view is 14 points taller than the list height. The scroll view then sits at
            // y 7 with the list height, leaving 7 points above and below.
            viewShowGroup.SetFrameSize(new CoreGraphics.CGSize(viewWidth, height + 14).ToInt());

            superRect = superView.Frame;
            superView.Frame = new CoreGraphics.CGRect(superRect.X, 7, superRect.Width, viewShowGroup.Frame.Height - 14).ToInt();
            // Fallback when the lookup ended at -1: select the first top-level row.
            if (index == -1 && outlineDevicesDelegate.RootNode.Children.Count > 0) {
                index = 0;
                parentItem = outlineDevicesDelegate.RootNode.Children[0];
            }
            outlineDevicesDelegate.SelectRow((int)index);
            if (parentItem != null) {
                // The selected item is reloaded so its row view is refreshed after the selection
                // change.
                outlineGroup.ReloadItem(parentItem);
            }

            var rect = btn.Superview.Frame;
            // ConvertPointToView with null converts the point into window coordinates, which the
            // synthetic event needs as its location.
            var point = btn.Superview.Superview.ConvertPointToView(new CoreGraphics.CGPoint(rect.X, rect.Y - 8), null);
            // An application-defined event carries the location and window number, and
            // PopUpContextMenu opens the menu at that point for btn.
            var e = NSEvent.OtherEvent(NSEventType.ApplicationDefined, point, 0, 0.0, btn.Window.WindowNumber, btn.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(_showGroupMenu, e, btn);
        }

        /// <summary>
        /// Handles a click in the group outline. The pop-up menu is closed first, then the clicked
        /// row's BusinessItem goes to the selectedGroup method for the page in _currentView. A
        /// click outside any row (ClickedRow -1) only closes the menu. Any page other than
        /// viewContent1 or the attended pages is treated as the frequent-customer page.
        /// </summary>
        private void outlineGroup_Activated(object sender, EventArgs e)
        {
            if (_showGroupMenu != null) {
                _showGroupMenu.Close();
            }
            if (outlineGroup.ClickedRow != -1) {
                var businessItem = outlineGroup.ItemAtRow(outlineGroup.ClickedRow) as BusinessItem;
                if (businessItem != null) {
                    if (_currentView == viewContent1) {
                        selectedGroup1(businessItem);
                    } else if (_currentView == viewContent2 || _currentView == viewContent2New) {
                        selectedGroup2(businessItem);
                    } else {
                        selectedGroup3(businessItem);
                    }
                }
            }
        }

        /// <summary>
        /// Lazily creates the outline delegate and its row-view factory. Each row view uses the
        /// item's Id as its identifier and marks group items as group rows. It draws only hover
        /// backgrounds, not the normal or selected ones. The delegate is assigned to outlineGroup
        /// once, inside the null check, and later accesses return the same instance.
        /// </summary>
        private BusinessDeviceOutlineDelegate outlineDevicesDelegate {
            get {
                if (_businessDelegate == null) {
                    _businessDelegate = new BusinessDeviceOutlineDelegate(outlineGroup) {
                        AllowsHoverSubViews = true
                    };
                    _businessDelegate.GetTableRowView += (businessItem) => {
                        return new TBTableRowView(_businessDelegate.OnMouseOperate, _businessDelegate.OnLayout) {
                            Identifier = businessItem.Id,
                            IsGroupRow = businessItem.ItemType == BusinessItemTypeEnum.Groups,
                            AllowsDrawBackground = false,
                            AllowsDrawSelectedRowView = false,
                            AllowDrawHoverRowView = true,
                            SelectedBackgroundColor = ThemeColor.SelectedBackground,
                            HoverBackgroundColor = NSColor.SelectedMenuItem,
                            AllowsHoverDisclosureButton = true,
                            OutlineView = outlineGroup
                        };
                    };
                    outlineGroup.Delegate = _businessDelegate;
                }
                return _businessDelegate;
            }
        }

        /// <summary>
        /// Sets up the attended page's group field, its two boxes (the deploy-code box with a light
        /// grey background) and the copy button. Button and field sizing follow initviewContent1:
        /// MinimumWidth + 12 and at least 77, right-aligned, with the field ending 8 points before
        /// the button. Vertical placement is left to initviewContent2New.
        /// </summary>
        private void initviewContent2()
        {
            var rect = CoreGraphics.CGRect.Empty;
            inittxtGroup2();
            initWhiteView(viewDeployCodeOuter2, true, ThemeColor.FromRgb(244, 245, 246));
            initWhiteView(viewGroupOuter2, true);

            var tbtn = btnCopyDeployCode2.ToObject<tbButton>();
            //'''copy button
            tbtn.Title = "MainMenu_Copy".LocalString();
            tbtn.Image = "icon_copy_white.png".LocalImage();
            tbtn.SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.DarkGray, true, "Button_Normal_Blue.png".LocalImage(), "Button_Normal_Blue.png".LocalImage(), "Button_Alternate_Business.png".LocalImage());

            nfloat minBtnWidth = tbtn.MinimumWidth + 12;
            if (minBtnWidth < 77) {
                minBtnWidth = 77;
            }
            rect = tbtn.Frame;
            tbtn.Frame = new CoreGraphics.CGRect(viewDeployCodeOuter2.Frame.Width - minBtnWidth, 0, minBtnWidth, rect.Height).ToInt();
            //'''textfield
            rect = txtDeployCode2.Frame;
            txtDeployCode2.Frame = new CoreGraphics.CGRect(rect.Left, rect.Top, tbtn.Frame.Left - rect.Left - 8, rect.Height);

            setLabelString(lblDeployCode2, "Common_biz_depploy_code".LocalString() + "Common_colon".LocalString());
            setLabelString(lblGroup2, "Business_RemoteSupport_AddDevice_Step2_Subtitle".LocalString());
        }

        /// <summary>
        /// Applies the shared description style: black 13-point text through SetAttribute, with
        /// size 4 and hwr 11.
        /// </summary>
        private void setlblDescription(NSTextField textField, string text)
        {
            textField.SetAttribute(text, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(13), size: 4, hwr: 11);
        }

        /// <summary>
        /// 額外安裝面板
        /// </summary>
        private void initviewContent3()
        {
            // The boxes, labels and fields are set up first. The layout below then reads the final
            // frames of viewContent3Sub1 and btnBind.
            inittxtGroup3();
            initWhiteView(viewGroupOuter3, true);
            initWhiteView(viewShareCodeOuter, true);
            initWhiteView(viewDeviceNameOuter, true);
            lblTitle3.SetAttribute("rs_pc_reach_customers".LocalString(), ThemeColor.BlackTextColor, ThemeFont.BoldSystemFontOfSize(14), size: 4, hwr: 11);
            lblFrequentcustomersDescription.SetAttribute("rs_add_device_frequent_tips_2".LocalString(), ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(12), size: 4, hwr: 11);
            setLabelString(lblGroup3, "Business_RemoteSupport_AddDevice_Step2_Subtitle".LocalString());
            setLabelString(lblShareCode, "Business_RemoteSupport_AddDevice_Connect_Code".LocalString());
            setLabelString(lblDeviceName, "Business_RemoteSupport_AddDevice_Device_Name".LocalString());
            inittxtShareCode();
            inittxtDeviceName();
            // The counter starts at 0/40, matching the formatter limit and the counter format in
            // txtDeviceName_Changed.
            setLabelString(lblDeviceNameCount, "0/40", ThemeColor.GrayTextColor);
            var tbtn = btnBind.ToObject<tbButton>();
            //'''activate button
            tbtn.Title = "ams_smart_ok".LocalString();
            tbtn.SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.GrayTextColor, true, "Button_Normal_Blue.png".LocalImage(), "Button_Normal_Blue.png".LocalImage(), "Button_Alternate_Business.png".LocalImage());
            nfloat width = tbtn.MinimumWidth + 20;
            if (width < 80) {
                width = 80;
            }
            // 536 is the text width for both labels. TextBounds measures them at that width, so
            // the wrapping matches their final frames.
            nfloat btnWidth = 536;
            var lblTitle3Rect = lblTitle3.TextBounds(100, (float)btnWidth);
            var lblFrequentRect = lblFrequentcustomersDescription.TextBounds(100, (float)btnWidth);
            // The page height is summed from top to bottom: title, 10, description, 20, form, 30,
            // button, 20. Example: a title of 20, a description of 34, a form of 150 and a button
            // of 32 give 20 + 10 + 34 + 20 + 150 + 30 + 32 + 20 = 316.
            nfloat height = lblTitle3Rect.Height + 10 + lblFrequentRect.Height + 20 + viewContent3Sub1.Frame.Height + 30 + btnBind.Frame.Height + 20;
            viewContent3.Frame = new CoreGraphics.CGRect(0, 0, viewMainNewSub.Frame.Width, height).ToInt();

            var rect = viewContent3.Frame;
            // Items are placed downward from the top edge with the same gaps as the height sum.
            // The title touches the top, and the button is right-aligned 20 points from the page
            // edge.
            lblTitle3.Frame = new CoreGraphics.CGRect(20, rect.Height - lblTitle3Rect.Height, btnWidth, lblTitle3Rect.Height).ToInt();
            lblFrequentcustomersDescription.Frame = new CoreGraphics.CGRect(20, lblTitle3.Frame.Y - lblFrequentRect.Height - 10, btnWidth, lblFrequentRect.Height).ToInt();

            viewContent3Sub1.Frame = new CoreGraphics.CGRect(0, lblFrequentcustomersDescription.Frame.Y - viewContent3Sub1.Frame.Height - 20, viewContent3Sub1.Frame.Width, viewContent3Sub1.Frame.Height).ToInt();
            btnBind.Frame = new CoreGraphics.CGRect(rect.Width - btnBind.Frame.Width - 20, viewContent3Sub1.Frame.Y - btnBind.Frame.Height - 30, btnBind.Frame.Width, btnBind.Frame.Height).ToInt();

            rect = prgDone.Frame;
            //'''activate progress
            prgDone.Frame = new CoreGraphics.CGRect(tbtn.Frame.Left - rect.Width - 12, tbtn.Frame.Top + (tbtn.Frame.Height - rect.Height) / 2, rect.Width, rect.Height).ToInt();
            prgDone.Hidden = true;


            // Only accounts above PersonalUser can open the group pop-up on this page.
            btnShowGroup3.Enabled = AirSocket.Shares.RSUser.RSType > EnumRSTypes.PersonalUser;
        }

        /// <summary>
        /// The formatter limits the name to 40 characters, matching the "/40" counter. Tab moves on
        /// to btnBind. The command hook swallows the three newline selectors by returning true, so
        /// Return never inserts a line break or runs the default handling. Every other command
        /// returns false and runs normally.
        /// </summary>
        private void inittxtDeviceName()
        {
            txtDeviceName.Cell.PlaceholderString = "Business_RemoteSupport_AddDevice_Input_Placeholder".LocalString();
            txtDeviceName.Changed += txtDeviceName_Changed;
            txtDeviceName.Formatter = new CustomTextFieldFormatter(txtDeviceName, 40);
            txtDeviceName.NextKeyView = btnBind;
            var textField = txtDeviceName.ToObject<ActionTextField>();
            textField.CanChangeRange = true;
            textField.OuterView = viewDeviceNameOuter;
            txtDeviceName.DoCommandBySelector = (control, textView, commandSelector) => {
                var selectorName = commandSelector.Name;
                if (selectorName == "insertNewline:" ||
                    selectorName == "insertLineBreak:" ||
                    selectorName == "insertNewlineIgnoringFieldEditor:") {
                    return true;
                }
                return false;
            };
        }

        /// <summary>
        /// Wires three inputs for the share-code field. The command hook records forward or
        /// backward deletes and the caret range. The key-equivalent hook records Cmd+V as a paste.
        /// IsPartialStringValidEvent on the CustomTextFieldFormatter, built with this field and a
        /// maximum of 11, rewrites each proposed value. Eleven characters fit nine digits grouped
        /// as "ddd ddd ddd".
        /// </summary>
        private void inittxtShareCode()
        {
            txtShareCode.Cell.PlaceholderString = "Business_RemoteSupport_AddDevice_Input_Placeholder".LocalString();
            txtShareCode.Changed += txtShareCode_Changed;
            txtShareCode.DoCommandBySelector = (control, textView, commandSelector) => {
                // Clear is called on every command. Only the two delete selectors then set
                // IsDeleteForward or IsDeleteBackward and CurrentRange. Returning false lets
                // AppKit still perform the command itself.
                try {
                    var textField = txtShareCode.ToObject<ActionTextField>();
                    textField.Clear();
                    var selectorName = commandSelector.Name;
                    if (selectorName == "deleteBackward:" || selectorName == "deleteForward:") {
                        //如果使用Del或者Backspace的话不需要检查当前的文字是否规范，也就是暂时没有处理更改当前文字检查的需求，所以先不注册textField_IsPartialStringValidEvent事件再进行处理
                        if (commandSelector.Name == "deleteForward:") {
                            textField.IsDeleteForward = true;
                            textField.CurrentRange = txtShareCode.CurrentEditor.SelectedRange;
                        } else {
                            textField.IsDeleteBackward = true;
                            // For Backspace, the recorded range is one before the caret. Example:
                            // a caret at 5 records location 4.
                            textField.CurrentRange = new NSRange(txtShareCode.CurrentEditor.SelectedRange.Location - 1, 0);
                        }
                    }
                } catch (Exception ex) {
                    Log.Warning(ex, "txtSharingCode.DoCommandBySelector");
                }
                return false;
            };
            var formater = new CustomTextFieldFormatter(txtShareCode, 11);
            formater.IsPartialStringValidEvent += txtShareCode_IsPartialStringValidEvent;
            var txtShareCodeField = txtShareCode.ToObject<ActionTextField>();
            txtShareCodeField.KeyEquivalentEvent += txtShareCode_KeyEquivalent;
            txtShareCodeField.OuterView = viewShareCodeOuter;
            txtShareCodeField.CanChangeRange = true;
            // Tab from the share code goes to the device name, and from there to btnBind.
            txtShareCode.NextKeyView = txtDeviceName;
        }

        /// <summary>
        /// Marks the field as pasting only when Command is the sole modifier and the key is v, so
        /// the formatter callback can place the caret after the pasted text. It returns false so
        /// the paste itself still happens. Exceptions are logged and also return false.
        /// </summary>
        private bool txtShareCode_KeyEquivalent(NSEvent theEvent)
        {
            try {
                if ((theEvent.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask) == NSEventModifierMask.CommandKeyMask) {
                    string key = theEvent.CharactersIgnoringModifiers;
                    switch (key) {
                        case "v":
                            txtShareCode.ToObject<ActionTextField>().IsPaste = true;
                            break;
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex, "txtSharingCode_KeyEquivalent");
            }
            return false;
        }

        /// <summary>
        /// Typing in the currently marked field, for example one left in the Error style by a
        /// failed bind check, sets it back to Focus.
        /// </summary>
        private void txtShareCode_Changed(object sender, EventArgs e)
        {
            if (_currActivateObj == txtShareCode) {
                currentActivateObjectStatus = OuterViewStyleEnum.Focus;
            }
        }

        /// <summary>
        /// Normalizes each proposed share-code value into digit groups and picks the caret
        /// position. Spaces and all non-digits are removed, a space is inserted at index 3 and at
        /// index 7, and the result is cut to the formatter's MaxLength. Example: pasting
        /// "12a3456789012" gives "123456789012", then "123 456789012", then "123 456 789012", cut
        /// to 11 as "123 456 789". When isAlert or isEqual is set, it returns false with the
        /// rebuilt value in newString.
        /// </summary>
        private bool txtShareCode_IsPartialStringValidEvent(CustomTextFieldFormatter formatter, string partialString, out string newString)
        {
            newString = "";
            var txtField = txtShareCode.ToObject<ActionTextField>();
            string stringValue = txtShareCode.StringValue;
            var selectRange = txtShareCode.CurrentEditor.SelectedRange;
            bool isAlert = false;
            try {
                if (txtField.IsDeleteForward) {
                    // A forward delete at a separator position (3 or 7) also drops the character
                    // now at that index. Example: "123 456" with the caret at 3 proposes "123456";
                    // removing index 3 leaves "12356", which is regrouped to "123 56".
                    if ((selectRange.Location == 3 || selectRange.Location == 7) && partialString.Length > selectRange.Location) {
                        partialString = partialString.Substring(0, (int)selectRange.Location) + (partialString.Length > (int)selectRange.Location ? partialString.Substring((int)selectRange.Location + 1) : "");
                        isAlert = true;
                    }
                } else if (txtField.IsDeleteBackward) {
                    // For Backspace at 3 or 7, the string is rebuilt from its own two halves and
                    // only marked for rewrite.
                    if (selectRange.Location == 3 || selectRange.Location == 7) {
                        if (partialString.Length > selectRange.Location) {
                            partialString = partialString.Substring(0, (int)selectRange.Location) + (partialString.Length > (int)selectRange.Location ? partialString.Substring((int)selectRange.Location) : "");
                            isAlert = true;
                        }
                    }
                }

            } catch (Exception ex) {
                Log.Warning(ex, "txtSharingCode_IsPartialStringValidEvent");
            }
            partialString = partialString.Replace(" ", "");
            bool isEqual;
            // Only ASCII digits survive; any other character sets isAlert.
            foreach (char c in partialString.ToCharArray()) {
                if ("0123456789".IndexOf(c) >= 0) {
                    newString += c.ToString();
                } else {
                    isAlert = true;
                }
            }
            isEqual = partialString == newString;
            partialString = newString;
            newString = "";
            if (partialString.Length > 3 && partialString[3] != ' ') {
                partialString = partialString.Substring(0, 3) + " " + (partialString.Length > 3 ? partialString.Substring(3) : "");
                isAlert = true;
            }
            // Spaces are stripped from the tail, so exactly one separator stands at index 7.
            // Example: "123 4567890" becomes "123 456 7890" before the cut to 11.
            if (partialString.Length > 7 && partialString[7] != ' ') {
                partialString = partialString.Substring(0, 7) + " " + partialString.Substring(7).Replace(" ", "");
                isAlert = true;
            }
            // Caret placement at a separator index: a forward delete moves the caret one right,
            // Backspace moves it one left, and typing moves it two right to jump the inserted
            // space. Example: typing "4" at 3 in "123" gives "123 4" with the caret at 5.
            if (selectRange.Location == 3 || selectRange.Location == 7) {
                if (txtField.IsDeleteForward) {
                    txtField.CurrentRange = new NSRange(selectRange.Location + 1, 0);
                } else if (txtField.IsDeleteBackward) {
                    txtField.CurrentRange = new NSRange(selectRange.Location - 1, 0);
                } else {
                    txtField.CurrentRange = new NSRange(selectRange.Location + 2, 0);
                }

            } else if (txtField.IsPaste) {
                if (stringValue.IsEmpty() || selectRange.Length == formatter.MaxLength) {
                    txtField.CurrentRange = new NSRange(formatter.MaxLength, 0);
                } else if (stringValue.IsNotEmpty() && selectRange.Length > 0) {
                    txtField.CurrentRange = new NSRange(selectRange.Location + selectRange.Length, 0);
                } else {
                    txtField.CurrentRange = new NSRange(formatter.MaxLength, 0);
                }
            } else if (!txtField.IsDeleteForward && !txtField.IsDeleteBackward) {
                txtField.CurrentRange = new NSRange(selectRange.Location + 1, 0);
            }
            // Cut to MaxLength when longer; otherwise trailing spaces are trimmed, so "123 456 "
            // becomes "123 456".
            if (isAlert || isEqual) {
                if (partialString.Length > formatter.MaxLength) {
                    newString = partialString.Substring(0, formatter.MaxLength);
                } else {
                    newString = partialString.TrimEnd();
                }
                return false;
            } else {
                if (partialString.Length > formatter.MaxLength) {
                    newString = partialString.Substring(0, formatter.MaxLength);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Updates the "n/40" counter on every change; a 12-character name shows "12/40". It also
        /// resets an Error style to Focus when this field is the active one.
        /// </summary>
        private void txtDeviceName_Changed(object sender, EventArgs e)
        {
            lblDeviceNameCount.StringValue = $"{txtDeviceName.StringValue.Length}/40";
            if (_currActivateObj == txtDeviceName) {
                currentActivateObjectStatus = OuterViewStyleEnum.Focus;
            }
        }

        /// <summary>
        /// Swaps the page shown in viewSub2. The old page is removed from its superview, and the
        /// new one is added full width and top-aligned at y = host height − page height. Assigning
        /// null only removes the current page. Example: a host 300 high and a page 224 high give y
        /// 76.
        /// </summary>
        private NSView currentView {
            get {
                return _currentView;
            }
            set {
                if (_currentView != null) {
                    _currentView.RemoveFromSuperview();
                }
                _currentView = value;
                if (value != null) {
                    viewSub2.AddSubview(value);
                    var rect1 = viewSub2.Frame;
                   
                    value.Frame = new CoreGraphics.CGRect(0, rect1.Height - value.Frame.Height, rect1.Width, value.Frame.Height);
                }
            }
        }

        /// <summary>
        /// Switches tabs among the three action views. The active label turns black and bold, the
        /// others grey and regular. All three are refitted to their new font and recentred at the
        /// unattended label's top. Each underline is then recomputed from its refitted label,
        /// because bold text is wider. Clicking the tab already shown returns before the analytics
        /// event, so each switch is counted once.
        /// </summary>
        private void actionView_Activated(object sender, ActionViewEventArgs e)
        {
            try {
                bool isActUnattended = (sender == actUnattended);
                bool isActAttended = (sender == actAttended);
                bool isActFrequentcustomers = (sender == actFrequentcustomers);
                lblUnattended.TextColor = isActUnattended ? ThemeColor.BlackTextColor : ThemeColor.GrayTextColor;
                lblAttended.TextColor = isActAttended ? ThemeColor.BlackTextColor : ThemeColor.GrayTextColor;
                lblFrequentcustomers.TextColor = isActFrequentcustomers ? ThemeColor.BlackTextColor : ThemeColor.GrayTextColor;
                lblUnattended.Font = isActUnattended ? ThemeFont.BoldSystemFontOfSize(13) : ThemeFont.SystemFontOfSize(13);
                lblAttended.Font = isActAttended ? ThemeFont.BoldSystemFontOfSize(13) : ThemeFont.SystemFontOfSize(13);
                lblFrequentcustomers.Font = isActFrequentcustomers ? ThemeFont.BoldSystemFontOfSize(13) : ThemeFont.SystemFontOfSize(13);
                var top = (float)lblUnattended.Frame.Top;
                lblUnattended.SizeToFit();
                lblUnattended.ToCenter(0, top);
                lblAttended.SizeToFit();
                lblAttended.ToCenter(0, top);
                lblFrequentcustomers.SizeToFit();
                lblFrequentcustomers.ToCenter(0, top);

                var actUnattendedView = actUnattended.ToObject<ActionView>();
                var actAttendedView = actAttended.ToObject<ActionView>();
                var actFrequentcustomersView = actFrequentcustomers.ToObject<ActionView>();
                actUnattendedView.IsSelected = isActUnattended;
                actAttendedView.IsSelected = isActAttended;
                actFrequentcustomersView.IsSelected = isActFrequentcustomers;
                actUnattendedView.DrawLineRect = new CoreGraphics.CGRect(lblUnattended.Frame.Left, (nfloat)actUnattendedView.LineWidth, lblUnattended.Frame.Width, (nfloat)actUnattendedView.LineWidth);
                actAttendedView.DrawLineRect = new CoreGraphics.CGRect(lblAttended.Frame.Left, (nfloat)actAttendedView.LineWidth, lblAttended.Frame.Width, (nfloat)actAttendedView.LineWidth);
                actFrequentcustomersView.DrawLineRect = new CoreGraphics.CGRect(lblFrequentcustomers.Frame.Left, (nfloat)actFrequentcustomersView.LineWidth, lblFrequentcustomers.Frame.Width, (nfloat)actFrequentcustomersView.LineWidth);
                if (sender == actUnattended) {
                    if (currentView == viewContent1) {
                        return;
                    }
                    TD.Shares.Collect(null, AirModelKey.BizBindPieUnattendClick, "");
                    currentView = viewContent1;
                } else if (sender == actAttended) {
                    if (currentView == viewContent2) {
                        return;
                    }
                    TD.Shares.Collect(null, AirModelKey.BizBindPieMannedClick, "");
                    currentView = viewContent2;
                } else {
                    if (currentView == viewContent3) {
                        return;
                    }
                    TD.Shares.Collect(null, AirModelKey.BizBindPieNewClick, "");
                    currentView = viewContent3;
                }
            } catch (Exception ex) {
                Log.Warning(ex, "actionView_Activated");
            }

        }

        /// <summary>
        /// Styles a nib view through its WhiteView: border on or off and 2-point corners. A
        /// background colour is applied only when one is passed; otherwise the view keeps its own.
        /// </summary>
        private void initWhiteView(NSView view, bool drawouterBorder, NSColor backgroundColor = null)
        {
            var view2 = view.ToObject<WhiteView>();
            view2.DrawOuterBorder = drawouterBorder;
            view2.CornerRadius = 2;
            if (backgroundColor != null) {
                view2.BackgroundColor = backgroundColor;
            }
        }

        /// <summary>
        /// Called for the firstResponder observation registered in AwakeFromNib. The "new" entry of
        /// the change dictionary holds the object that gained focus. Only when it converts to an
        /// ActionTextField does it become the current object with the Focus style; focus moving to
        /// other views leaves the styling unchanged.
        /// </summary>
        public override void ObserveValue(NSString keyPath, NSObject ofObject, NSDictionary change, IntPtr context)
        {
            var obj = change.ValueForKey(new NSString("new"));
            var textField = obj.ToObject<ActionTextField>();
            if (textField != null) {
                setCurrentActivateObjectStatus(obj, OuterViewStyleEnum.Focus);
            }
        }
        /// <summary>
        /// 設置編輯控件并顯示焦點狀態
        /// </summary>
        /// <param name="textField"></param>
        private void setCurrentActivateObjectStatus(NSObject textField, OuterViewStyleEnum status)
        {
            // When focus moves to a different object, the old one loses its outer style and is
            // redrawn. It then becomes _lastActivateObj, which the group menu's DidClose handler
            // uses to hand focus back, and the new object gets the status. Calling again with the
            // same object only changes its status, for example from Focus to Error.
            if (_currActivateObj != textField) {
                var txtField = _currActivateObj.ToObject<ActionTextField>();
                if (txtField != null) {
                    txtField.OuterViewStyle = OuterViewStyleEnum.None;
                    txtField.NeedsDisplay = true;
                }
                _lastActivateObj = _currActivateObj;
                _currActivateObj = textField;
                currentActivateObjectStatus = status;
            } else if (_currActivateObj == textField) {
                currentActivateObjectStatus = status;
            }
        }

        /// <summary>
        /// Write-only property that applies a style to _currActivateObj when it converts to an
        /// ActionTextField; other objects are ignored.
        /// </summary>
        private OuterViewStyleEnum currentActivateObjectStatus {
            set {
                var txtField = _currActivateObj.ToObject<ActionTextField>();
                if (txtField != null) {
                    txtField.OuterViewStyle = value;
                }
            }
        }

        /// <summary>
        /// Hides the base Window property with a typed view of the nib's AddRSDeviceNew window.
        /// </summary>
        new public AddRSDeviceNew Window {
            get {
                return (AddRSDeviceNew)base.Window;
            }
        }

        /// <summary>
        /// Clears the outline background, loads the groups and selects one for every page, then
        /// builds the switch-button pages.
        /// </summary>
        void initControls()
        {
            outlineGroup.BackgroundColor = NSColor.Clear;
            loadGroups(true);

            initviewMainNew();
        }

        /// <summary>
        /// Builds the switch-button layout: the switch itself, then the attended page, which is
        /// added to the window as the first page. The frequent-customer page is built here too but
        /// stays off screen until its switch item is chosen.
        /// </summary>
        private void initviewMainNew()
        {
            initswitchButton();

            initviewContent2New();

            initviewContent3();
        }

        /// <summary>
        /// Lays out the attended page from the bottom up, at x 44 for text and x 42 for the scroll
        /// views. The deploy-code form sits at y 0 and the how-to text 20 above it. The title is 10
        /// higher, the download-link text 20 above that, and the download text 10 above that. The
        /// two step images sit 20 from the left, with their upper edges 2 points below those of the
        /// first text and of the title.
        /// </summary>
        private void initviewContent2New()
        {
            inittxtGuid1();
            inittxtGuid1_1();
            inittxtHowtoAdd();
            lblTitle2.SetAttribute("rs_pc_add_to_organization".LocalString(), ThemeColor.BlackTextColor, ThemeFont.BoldSystemFontOfSize(14), size: 4, hwr: 11);
            initviewContent2();
            var width = (nfloat)536;
            var txtSuperView1 = txtGuid1.Superview.Superview as NSScrollView;
            var txtSuperView2 = txtGuid1_1.Superview.Superview as NSScrollView;
            var txtSuperView3 = txtHowtoAdd.Superview.Superview as NSScrollView;
            var textSize2 = lblTitle2.TextBounds(100, (float)width);

            // The height is the sum of the same pieces and gaps. Example: texts of 40 and 36, a
            // title of 20, how-to text of 30 and a form of 140 give 40 + 10 + 36 + 20 + 20 + 10 +
            // 30 + 20 + 140 = 326.
            nfloat height = txtSuperView1.Frame.Height + 10 + txtSuperView2.Frame.Height + 20 + textSize2.Height + 10 + txtSuperView3.Frame.Height + 20 + viewContent2Sub1.Frame.Height;
            var mainViewContent2NewSub = viewMainNewSub.Frame;
            viewContent2New.SetFrameSize(new CoreGraphics.CGSize(mainViewContent2NewSub.Width, height).ToInt());

            viewContent2Sub1.SetFrameOrigin(CoreGraphics.CGPoint.Empty);
            txtSuperView3.Frame = new CoreGraphics.CGRect(44, viewContent2Sub1.Frame.Bottom + 20, width, txtSuperView3.Frame.Height).ToInt();

            lblTitle2.Frame = new CoreGraphics.CGRect(44, txtSuperView3.Frame.Bottom + 10, width, textSize2.Height).ToInt();
            txtSuperView2.SetFrameOrigin(new CoreGraphics.CGPoint(42, lblTitle2.Frame.Bottom + 20).ToInt());
            txtSuperView1.SetFrameOrigin(new CoreGraphics.CGPoint(42, txtSuperView2.Frame.Bottom + 10).ToInt());
            imgCount1.SetFrameOrigin(new CoreGraphics.CGPoint(20, txtSuperView1.Frame.Bottom - imgCount1.Frame.Height - 2).ToInt());
            imgCount2.SetFrameOrigin(new CoreGraphics.CGPoint(20, lblTitle2.Frame.Bottom - imgCount2.Frame.Height - 2).ToInt());
            // addSubView shows the page and grows the window if the page is taller than the host.
            addSubView(viewContent2New);

            // Only accounts above PersonalUser can use the group button on this page.
            btnShowGroup2.Enabled = AirSocket.Shares.RSUser.RSType > EnumRSTypes.PersonalUser;
        }

        /// <summary>
        /// Shows a page in viewMainNewSub and records it as _currentView without removing the
        /// previous page, so callers must remove old pages first. If the page is taller than the
        /// host, the window content grows by the difference and viewMainNew is resized to the
        /// window frame. The title bar height is subtracted, as in initWindows. The page is then
        /// top-aligned. Example: a host of 300 and a page of 326 grow the window by 26. The window
        /// is never shrunk here.
        /// </summary>
        private void addSubView(NSView subView)
        {
            nfloat subHeight = 0;
            subHeight = subView.Frame.Height;
            _currentView = subView;
            viewMainNewSub.AddSubview(subView);
            if (subHeight > viewMainNewSub.Frame.Height) {
                var addHeight = subHeight - viewMainNewSub.Frame.Height;
                Window.SetContentSize(new CoreGraphics.CGSize(viewMainNew.Frame.Width, addHeight + viewMainNew.Frame.Height - Window.TitleHeight()));
                var rect = Window.Frame;
                viewMainNew.Frame = new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, rect.Size);
            }
            subView.SetFrameOrigin(new CoreGraphics.CGPoint(0, viewMainNewSub.Frame.Height - subHeight));
        }

        /// <summary>
        /// Adds the two switch items once; HasInitinal keeps them from being added again. The keys
        /// "tab1" and "tab2" are the values switchButton_Activated matches.
        /// </summary>
        private void initswitchButton()
        {
            var switchBtn = btnSwitch.ToObject<SwitchButton>();
            if (switchBtn != null && !switchBtn.HasInitinal) {
                switchBtn.TitleFont = ThemeFont.SystemFontOfSize(11);
                switchBtn.Buttons.Add(new SwitchButtonItem() { Title = "device_empty_title".LocalString(), IsSelected = true, Key = "tab1" });
                switchBtn.Buttons.Add(new SwitchButtonItem() { Title = "rs_pc_add_frequent_visitors".LocalString(), IsSelected = false, Key = "tab2" });
                switchBtn.Initinal(switchButton_Activated);
            }
        }

        /// <summary>
        /// Removes both pages before adding the chosen one, because addSubView does not remove the
        /// old page. A key other than the two known ones leaves no page shown.
        /// </summary>
        private void switchButton_Activated(object sender, SwitchButtonItem e)
        {
            viewContent2New.RemoveFromSuperview();
            viewContent3.RemoveFromSuperview();
            if (e.Key == "tab1") {
                TD.Shares.Collect(null, AirModelKey.BizBindPieMannedClick, "");
                addSubView(viewContent2New);
            } else if (e.Key == "tab2") {
                TD.Shares.Collect(null, AirModelKey.BizBindPieNewClick, "");
                addSubView(viewContent3);
            }
        }

        private void initControlTitles()
        {

        }

        /// <summary>
        /// 配置控件行为
        /// </summary>
        void initControlActions()
        {
            // Both copy buttons share one handler that tells them apart by sender. All three group
            // buttons share btnShowGroup1_Activated, which routes by _currentView rather than by
            // sender.
            btnCopyDeployCode1.Activated += btnCopyDelopy_Activated;
            btnCopyDeployCode2.Activated += btnCopyDelopy_Activated;
            btnBind.Activated += btnBind_Activated;
            btnUnattendedDetail.Activated += btnUnattendedDetail_Activated;
            btnShowGroup1.Activated += btnShowGroup1_Activated;
            btnShowGroup2.Activated += btnShowGroup1_Activated;
            btnShowGroup3.Activated += btnShowGroup1_Activated;
            outlineGroup.Activated += outlineGroup_Activated;
        }
        /// <summary>
        /// Logs an analytics event for the detail button.
        /// </summary>
        private void btnUnattendedDetail_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.BizBindPieUnattendUrlClick, "");
        }
        /// <summary>
        /// Shared by the three group buttons. It picks the group id, marks the matching group field
        /// as focused and takes the pop-up width from a group box. It then opens the pop-up
        /// anchored on the clicked button.
        /// </summary>
        private void btnShowGroup1_Activated(object sender, EventArgs e)
        {
            var button = sender.ToObject<NSButton>();
            string groupId = "";
            float width = 0;
            if (_currentView == viewContent1) {
                groupId = _groupId1;
                setCurrentActivateObjectStatus(txtGroup1, OuterViewStyleEnum.Focus);
                width = (float)viewGroupOuter1.Frame.Width;
            } else if (_currentView == viewContent2 || _currentView == viewContent2New) {
                groupId = _groupId2;
                setCurrentActivateObjectStatus(txtGroup2, OuterViewStyleEnum.Focus);
                width = (float)viewGroupOuter1.Frame.Width;
            } else {
                groupId = _groupId3;
                setCurrentActivateObjectStatus(txtGroup3, OuterViewStyleEnum.Focus);
                width = (float)viewGroupOuter3.Frame.Width;
            }

            showGroupPopupMenu(button, groupId, width);
        }
        
        /// <summary>
        /// 复制配置码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopyDelopy_Activated(object sender, EventArgs e)
        {
            // Any sender other than btnCopyDeployCode1 is treated as the second copy button. The
            // field is marked focused either way. The code is copied, with a confirmation tip,
            // only when it is not empty.
            NSTextField txt = null;
            AirModelKey collectKey = 0;
            if (sender == btnCopyDeployCode1) {
                txt = txtDeployCode1;
                collectKey = AirModelKey.BizBindPieMannedCopy;
            } else {
                txt = txtDeployCode2;
                collectKey = AirModelKey.BizBindPieNewCopy;
            }
            TD.Shares.Collect(null, collectKey, "");
            setCurrentActivateObjectStatus(txt, OuterViewStyleEnum.Focus);
            //''copy the the deploycode
            var str = txt.StringValue;
            if (str.IsNotEmpty()) {
                PasteboardWatcher.ShareWatcher.SetTextToClipboard(str);
                guidTip.ShowTip("initControls", viewMainNew, "ad_transfer_copy_success".LocalString(), 1);
            }
        }

        /// <summary>
        /// Empties both bind fields and moves keyboard focus to the share-code field. Off the main
        /// thread it re-posts itself to the main thread and returns, since AppKit views are only
        /// touched there.
        /// </summary>
        void clearBindText()
        {
            if (!NSThread.IsMain) {
                this.BeginInvokeOnMainThread(() => clearBindText());
                return;
            }
            txtShareCode.StringValue = "";
            txtDeviceName.StringValue = "";
            Window.MakeFirstResponder(txtShareCode);
        }
        /// <summary>
        /// Posts the share code, account, group, device name, app version and device type as form
        /// data to the share-deploy URL, and returns the response's code value. It returns -1 when
        /// the request reports an error or no JSON can be obtained. When JsonObject is null, the
        /// raw response text is parsed instead. The call is synchronous and runs on the worker
        /// thread started by btnBind_Activated.
        /// </summary>
        private int bindDevice(string accountId, string groupId, string shareCode, string name)
        {
            var returnCode = -1;
            var url = AirRSUrls.UrlShareDeploy;
            var data = new NameValueCollection();
            data.Add("code", shareCode);
            data.Add("account_id", accountId);
            data.Add("group_id", groupId);
            data.Add("name", name);
            data.Add("app_version", Common.GetVersionNumber().ToString());
            data.Add("device_type", AirHelper.RS_Device_Type);
            var bytes = WebEncode.CollectionToBytes(data, null);
            var result = WebHelper.Shares.PostData(url, bytes, 15, 1, true, true, TokenManager.RS.Mode_Type);
            if (result.NoError) {
                var json = result.JsonObject;
                if (json == null) {
                    json = JsonParser.ParseString(result.ToString());
                }
                if (json != null) {
                    returnCode = json.GetCodeValue();
                    var code = json.GetInt("code");
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Empties both bind fields on the main thread without moving focus. It is passed as the
        /// action of the success tip.
        /// </summary>
        void clearTextField()
        {
            if (!NSThread.IsMain) {
                this.BeginInvokeOnMainThread(() => clearTextField());
                return;
            }
            txtShareCode.StringValue = "";
            txtDeviceName.StringValue = "";
        }
        /// <summary>
        /// Validates and submits a bind. It always logs the click, then returns silently while no
        /// group is chosen. A share code under 9 digits shows a tip and puts the code field in the
        /// Error style. An empty name, a name with any listed character after ToDBC, or a name with
        /// emoji shows a tip and marks the name field. Otherwise the button is disabled and the
        /// request runs on a worker thread, whose completion callback re-enables it.
        /// </summary>
        private void btnBind_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.BizBindPieNewEnroll, "");
            if (_groupId3.IsEmpty()) {
                return;
            }
            // Spaces are removed before the length check. Example: "123 456 789" becomes
            // "123456789", 9 digits, which passes.
            var sharecode = txtShareCode.StringValue.Trim().Replace(" ", "");
            var devicename = txtDeviceName.StringValue.Trim();
            if (sharecode.IsEmpty() || sharecode.Length < 9) {
                if (sharecode.Length < 9) {
                    guidTip.ShowTip("", viewContent3, "AirMirror_InputSOSCode_PlaceHolder".LocalString(), 2);
                } else {
                    guidTip.ShowTip("", viewContent3, "Business_RemoteSupport_AddDevice_Input_Code".LocalString(), 2);
                }
                Window.MakeFirstResponder(txtShareCode);
                setCurrentActivateObjectStatus(txtShareCode, OuterViewStyleEnum.Error);
            } else if (devicename.IsEmpty()) {
                guidTip.ShowTip("", viewContent3, "Business_RemoteSupport_AddDevice_Input_Name".LocalString(), 2);
                Window.MakeFirstResponder(txtDeviceName);
                setCurrentActivateObjectStatus(txtDeviceName, OuterViewStyleEnum.Error);
            } else {
                // The list is written with spaces for the tip text. The spaces are stripped before
                // IndexOfAny, so a space inside the name is allowed.
                string invalidChar = @"/ \ : * < > | ? ' "" = ; , &";
                if (devicename.ToDBC().IndexOfAny(invalidChar.Replace(" ", "").ToCharArray()) >= 0 ||
                    devicename.ContainsEmoji()) {
                    var tips = devicename.ContainsEmoji() ? "pay_coupon_error_5".LocalString() : string.Format("no_special_char_common".LocalString(), invalidChar);
                    guidTip.ShowTip("saveDeviceName", viewContent3, tips, 2);
                    Window.MakeFirstResponder(txtDeviceName);
                    // The caret is moved to the end of the name so the user can correct it in
                    // place.
                    if (txtDeviceName.CurrentEditor != null) {
                        txtDeviceName.CurrentEditor.SelectedRange = new NSRange(txtDeviceName.StringValue.Length, 0);
                    }
                    setCurrentActivateObjectStatus(txtDeviceName, OuterViewStyleEnum.Error);
                } else {
                    setbtnBindState(false);
                    // The group id is copied before the thread starts, so a group picked while the
                    // request runs does not change it.
                    var groupId = _groupId3;
                    ThreadManager.Shares.Start("bindDeviceThd", () => {
                        var code = bindDevice(AirSocket.Shares.RSUser.AccountId, groupId, sharecode, devicename);
                        string tip = "";
                        Action action = null;
                        // Server codes map to tips. 1 is success; 40040 to 40043, 40045 and -99
                        // have their own messages. 40044 and every other code, including -1 from a
                        // failed request, show a failure tip that depends on whether the network
                        // is reachable.
                        switch (code) {
                            case 1:
                                tip = "Common_RS_AddedSuccessfully".LocalString();
                                // On success, the fields are cleared straight away through a
                                // main-thread hop, and clearTextField is also handed to the tip as
                                // its action.
                                this.clearBindText();
                                action = clearTextField;
                                break;
                            case 40040:
                                tip = "Business_RemoteSupport_Attend_Binded".LocalString();
                                break;
                            case 40041:
                                tip = "Business_RemoteSupport_Unattend_Binded".LocalString();
                                break;
                            case 40042:
                                tip = "Business_RemoteSupport_Bind_Code_NotExist".LocalString();
                                break;
                            case 40043:
                                tip = "Business_RemoteSupport_Bind_Code_Expired".LocalString();
                                break;
                            case 40044:
                                if (SCNetworkReachability.Shares.NetworkIsConnected) {
                                    tip = "Business_RemoteSupport_Bind_Failed".LocalString();
                                } else {
                                    tip = "Transfer_Friend_Add_Fail".LocalString();
                                }
                                break;
                            case 40045:
                                tip = "rs_FrequentClient_mobile_notFree".LocalString();
                                break;
                            case -99:
                                tip = "Business_RemoteSupport_Bind_Name_Exist".LocalString();
                                break;
                            default:
                                if (SCNetworkReachability.Shares.NetworkIsConnected) {
                                    tip = "Business_RemoteSupport_Bind_Failed".LocalString();
                                } else {
                                    tip = "Transfer_Friend_Add_Fail".LocalString();
                                }
                                break;
                        }
                        if (tip.IsNotEmpty()) {
                            // The tip goes to viewContent3 through showGuidTip, which hops to the
                            // main thread because this code runs on the worker thread.
                            showGuidTip(tip, 2, action, viewContent3);
                        }
                    }, () => setbtnBindState(true));
                }
            }
        }

        /// <summary>
        /// Main-thread wrapper for guidTip.ShowTip. Off the main thread it re-posts itself with the
        /// same arguments. A null subView falls back to viewMain.
        /// </summary>
        void showGuidTip(string tip, int timer = 0, Action action = null, NSView subView = null)
        {
            if (!NSThread.IsMain) {
                this.BeginInvokeOnMainThread(() => this.showGuidTip(tip, timer, action, subView));
                return;
            }
            guidTip.ShowTip("", subView ?? viewMain, tip, timer, action);
        }

        /// <summary>
        /// With true, btnBind is enabled and the spinner hidden and stopped. With false, the button
        /// is disabled and the spinner shown and started, so the button and the spinner are never
        /// active together. Off the main thread it re-posts itself.
        /// </summary>
        void setbtnBindState(bool state)
        {
            if (!NSThread.IsMain) {
                this.BeginInvokeOnMainThread(() => {
                    this.setbtnBindState(state);
                });
                return;
            }
            btnBind.Enabled = state;
            prgDone.Hidden = state;
            if (state) {
                prgDone.StopAnimation(null);
            } else {
                prgDone.StartAnimation(this);
            }
        }
        /// <summary>
        /// QR size for all three QR images. As a field initializer, it is set when the controller
        /// is constructed, before AwakeFromNib runs.
        /// </summary>
        private CoreGraphics.CGSize _qrImageSize = new CoreGraphics.CGSize(204, 200);
        /// <summary>
        /// Renders the app download URL as a QR image. An invalid result leaves the failure image
        /// that initControlImages set.
        /// </summary>
        private void getDownloadRSQrCodeImage()
        {
            var image = AirHelper.GetQRCodeImage(AirConfig.Shares.RS_App_Download_Url, _qrImageSize);
            if (!image.Invalid()) {
                imgQRContent3.Image = image;
            }
        }

        /// <summary>
        /// Configures the window: default level, shadow, non-opaque background, dragging by the
        /// background and a hidden title bar. The miniaturize and zoom buttons go through
        /// StandWindowButtonHide, and the close button call also passes btnClose_Activated. A
        /// custom 30-point title view is installed. Then viewMainNew is added and the window is
        /// sized to it, with TitleHeight subtracted from the content height, the same rule
        /// addSubView uses. Exceptions are logged.
        /// </summary>
        private void initWindows()
        {
            try {
                var window = Window;
                window.AcceptsMouseMovedEvents = true;
				window.Level = 0;
				window.HasShadow = true;
				window.IsOpaque = false;
                window.MovableByWindowBackground = true;
                window.Title = "";
                window.Identifier = "addRSDevice";
                window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;
                window.HideTitleBar();
                window.UseAquaAppearnce();
                window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                window.StandWindowButtonHide(NSWindowButton.ZoomButton);
                window.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);
                // With ShouldCascadeWindows false, the controller does not offset this window from
                // other windows' positions.
                this.ShouldCascadeWindows = false;
                Window.BackgroundColor = ThemeColor.White;
                var titleView = new TBTitleView(Window.Frame.Size, 30, StandWindowButtonEnum.Close) {
                    DrawLeftBar = false,
                    DrawLogoImage = false,
                    DrawTitleBar = false,
                    TitleBackgroundImage = "top-business.png",
                    BackgroundColor = ThemeColor.White,
                    CornerRadius = 4
                };
                titleView.Title = "rs_add_device_visitors".LocalString();
                titleView.TitleFont = ThemeFont.SystemFontOfSize(13);
                titleView.TitleColor = ThemeColor.BlackTextColor;
                titleView.ButtonRect = titleView.NormalButtonRect;
                window.ToObject<tbNSWindow>().SetTitleView(titleView);
                Window.ContentView.AddSubview(viewMainNew);
                Window.SetContentSize(new CoreGraphics.CGSize(viewMainNew.Frame.Width, viewMainNew.Frame.Height - Window.TitleHeight()));
                viewMainNew.SetFrameOrigin(CoreGraphics.CGPoint.Empty);
            } catch (Exception ex) {
                Log.Warning(ex, "initWindow");
            }
        }

        /// <summary>
        /// Close-button handler wired up in initWindows.
        /// </summary>
        void btnClose_Activated(object sender, EventArgs e)
        {
            closeWindow();
        }
        /// <summary>
        /// Closes only once. IsClosedWindow is set first, the firstResponder observer added in
        /// AwakeFromNib is removed, and the window is set to be released when closed. Later calls,
        /// from the close button or from CloseWindow, do nothing.
        /// </summary>
        void closeWindow()
        {
            if (!IsClosedWindow) {
                IsClosedWindow = true;
                Window.RemoveObserver(this, "firstResponder");
                Window.ReleasedWhenClosed = true;
                Window.Close();
            }
        }

        /// <summary>
        /// Public entry point for closing the window from other code; it shares the once-only
        /// guard.
        /// </summary>
        public void CloseWindow()
        {
            closeWindow();
        }

        /// <summary>
        /// Sets the static images. Each QR content view starts with the failure image, so a failed
        /// QR generation leaves a visible placeholder.
        /// </summary>
        void initControlImages()
        {
            btnShowGroup1.Image = "biz_down_arrow.png".LocalImage();
            btnShowGroup2.Image = "biz_down_arrow.png".LocalImage();
            btnShowGroup3.Image = "biz_down_arrow.png".LocalImage();
            imgQROuter1.Image = "biz_pic_qr.png".LocalImage();
            imgQROuter2.Image = "biz_pic_qr.png".LocalImage();
            imgQROuter3.Image = "biz_pic_qr.png".LocalImage();
            imgQRContent1.Image = "pic_code_failed.png".LocalImage();
            imgQRContent2.Image = "pic_code_failed.png".LocalImage();
            imgQRContent3.Image = "pic_code_failed.png".LocalImage();
            imgCount1.Image = "ic_step_1.png".LocalImage();
            imgCount2.Image = "ic_step_2.png".LocalImage();
        }

        /// <summary>
        /// Sets up txtHowtoAdd so its scan and input spans show an animated how-to pop-up. Clicks
        /// are handled after a 0.2 delay, and hover events are ignored. viewHowto is added above
        /// viewMainNewSub the first time it is needed. ActionCode remembers which animation is
        /// showing (1 scan, 2 input, 0 none yet). The GIF and position change only when the span
        /// type changes, and the analytics event is sent only on the first one.
        /// </summary>
        private void inittxtHowtoAdd()
        {
            txtHowtoAdd.SetLinkTextForeColor(ThemeColor.LinkUrlColor);
            txtHowtoAdd.BackgroundColor = ThemeColor.White;
            txtHowtoAdd.TextColor = ThemeColor.BlackTextColor;
            txtHowtoAdd.AutomaticDataDetectionEnabled = true;
            var txtField = txtHowtoAdd.ToObject<tbTextView>();
            txtField.AllowsDrawInsertionPoint = false;
            txtField.AllowsCharacterIndexForInsertionAtPoint = true;
            var txtFieldDelegate = new TBTextViewDelegate(txtField);
            txtFieldDelegate.CustomLinkAction += (sender, e) => {
            };
            var popViewObj = viewHowto.ToObject<WhiteView>();
            popViewObj.BackgroundColor = ThemeColor.FromRgb(248, 243, 213);
            popViewObj.DrawOuterBorder = true;
            popViewObj.CornerRadius = 4;
            txtFieldDelegate.CharacterIndexAtPointActionTimer = 0.2;
            txtFieldDelegate.CharacterIndexAtPointAction += (sender, e) => {
                if (e.IsHover) {
                    return;
                }
                if (!AirSocket.Shares.IsValid()) {
                    return;
                }
                var isScan = false;
                var isInput = false;
                if (e.CellNode != null) {
                    // A span counts as scan or input when either its Key or its KeyValue matches.
                    isScan = e.CellNode.Key.Compare("scan") || e.CellNode.KeyValue.Compare("scan");
                    isInput = e.CellNode.Key.Compare("input") || e.CellNode.KeyValue.Compare("input");
                }
                if (viewHowto.Superview == null) {
                    viewMainNew.AddSubview(viewHowto, NSWindowOrderingMode.Above, viewMainNewSub);
                }
                // A click outside both spans hides the pop-up but keeps ActionCode, so clicking
                // the same span again later does not reload the GIF.
                viewHowto.Hidden = !(isScan | isInput);
                if (isScan | isInput) {
                    int spanType = isScan ? 1 : 2;
                    var popView = viewHowto.ToObject<WhiteView>();
                    var oldSpanType = popView.ActionCode;
                    if (oldSpanType != spanType) {
                        popView.ActionCode = spanType;
                        if (oldSpanType == 0)
                            TD.Shares.Collect(null, AirModelKey.BizBindPieUnattendUrlClick, "");
                        loadGif(isScan ? "rs_scanqrcode.gif" : "rs_inputdeploycode.gif");
                        var rect = e.TextView.Superview.Superview.ToObject<NSScrollView>().Frame;
                        nfloat x = e.CellFrame.Location.X + rect.X;
                        // x is the span's x within the scroll view. y is measured from the scroll
                        // view's upper edge minus the span's y, plus the line spacing.
                        nfloat y = rect.Bottom - e.CellFrame.Y + e.TextView.DefaultParagraphStyle.LineSpacing;
                        // Keeps the pop-up inside its parent. Example: parent right edge 600,
                        // pop-up width 260 and x 400 give 660 > 600, so x becomes 600 − 260 − 20 =
                        // 320.
                        if (x + viewHowto.Frame.Width > viewHowto.Superview.Frame.Right) {
                            x = viewHowto.Superview.Frame.Right - viewHowto.Frame.Width - 20;
                        }
                        viewHowto.SetFrameOrigin(new CoreGraphics.CGPoint(x, y).ToInt());
                    }
                }
            };
            // For Chinese, the enrol text stays plain; otherwise it is made bold.
            var linkText = string.Format("rs_pc_click_to_organization".LocalString(), AirConfig.Shares.IsZh ? "Remote_BIZ_Enroll".LocalString() : "Remote_BIZ_Enroll".LocalString().ToBolodStyle());
            // Adds the bold attribute to the input and scan tags before CreateAttributes parses
            // them.
            linkText = linkText.Replace("input>", "input bold>");
            linkText = linkText.Replace("scan>", "scan bold>");
            txtField.ClearAttributes(null);
            txtHowtoAdd.SetParagraphStyle(size: 4, font: ThemeFont.SystemFontOfSize(12), lineHeight: 16);
            txtHowtoAdd.CreateAttributes(linkText);
            var scrollView = txtHowtoAdd.Superview.Superview as NSScrollView;
            // FitHeight is called after the attributes exist, so the height fits the final styled
            // text.
            txtField.FitHeight();
        }

        /// <summary>
        /// Gives the unattended page's text the same pop-up behaviour as inittxtHowtoAdd, with two
        /// differences. The spans are built with ToCursorStyle from localized pieces. The pop-up is
        /// placed just above the scroll view, 6 points up when it is taller than 17 and 8 points up
        /// otherwise, rather than at the span's line.
        /// </summary>
        private void inittxtHowTo()
        {
            txtHowTo.SetLinkTextForeColor(ThemeColor.LinkUrlColor);
            txtHowTo.BackgroundColor = ThemeColor.White;
            txtHowTo.TextColor = ThemeColor.BlackTextColor;
            txtHowTo.AutomaticDataDetectionEnabled = true;
            var txtField = txtHowTo.ToObject<tbTextView>();
            txtField.AllowsDrawInsertionPoint = false;
            txtField.AllowsCharacterIndexForInsertionAtPoint = true;
            var txtFieldDelegate = new TBTextViewDelegate(txtField);
            txtFieldDelegate.CustomLinkAction += (sender, e) => {
            };
            var popViewObj = viewHowto.ToObject<WhiteView>();
            popViewObj.BackgroundColor = ThemeColor.FromRgb(248, 243, 213);
            popViewObj.DrawOuterBorder = true;
            popViewObj.CornerRadius = 4;
            txtFieldDelegate.CharacterIndexAtPointActionTimer = 0.2;
            txtFieldDelegate.CharacterIndexAtPointAction += (sender, e) => {
                if (e.IsHover) {
                    return;
                }
                if (!AirSocket.Shares.IsValid()) {
                    return;
                }
                var isScan = false;
                var isInput = false;
                if (e.CellNode != null) {
                    isScan = e.CellNode.Key.Compare("scan") || e.CellNode.KeyValue.Compare("scan");
                    isInput = e.CellNode.Key.Compare("input") || e.CellNode.KeyValue.Compare("input");
                }
                viewHowto.Hidden = !(isScan | isInput);
                if (isScan | isInput) {
                    int spanType = isScan ? 1 : 2;
                    var popView = viewHowto.ToObject<WhiteView>();
                    var oldSpanType = popView.ActionCode;
                    if (oldSpanType != spanType) {
                        popView.ActionCode = spanType;
                        if (oldSpanType == 0)
                            TD.Shares.Collect(null, AirModelKey.BizBindPieUnattendUrlClick, "");
                        loadGif(isScan ? "rs_scanqrcode.gif" : "rs_inputdeploycode.gif");
                        var rect = txtField.Superview.Superview.ToObject<NSScrollView>().Frame;
                        nfloat x = e.CellFrame.Location.X + rect.X;
                        nfloat y = rect.Bottom + (rect.Height > 17 ? 6 : 8);
                        if (x + viewHowto.Frame.Width > viewHowto.Superview.Frame.Right) {
                            x = viewHowto.Superview.Frame.Right - viewHowto.Frame.Width - 20;
                        }
                        viewHowto.SetFrameOrigin(new CoreGraphics.CGPoint(x, y).ToInt());
                    }
                }
            };

            var linkText = string.Format("rs_how_add_device".LocalBString(), "app_biz_scan_qrcode".LocalBString().ToCursorStyle("scan"), "ad_login_business_input_code".LocalBString().ToCursorStyle("input"));
            txtField.ClearAttributes(null);
            txtHowTo.SetParagraphStyle(size: 4, font: ThemeFont.SystemFontOfSize(13), isBold: false, lineHeight: 16);
            txtHowTo.CreateAttributes(linkText);
            var scrollView = txtHowTo.Superview.Superview as NSScrollView;
            txtField.FitHeight();
        }

        /// <summary>
        /// Loads a local GIF into imgGif and starts its animation.
        /// </summary>
        private void loadGif(string gifFile)
        {
            imgGif.Image = gifFile.LocalGifImage();
            imgGif.Animates = true;
        }

        /// <summary>
        /// Sets up the download-links text with three image attachments. Clicking a link span opens
        /// the download URL. After a 0.5 delay, the cell with Key image_cell and Value "2" swaps to
        /// its hover image on hover and opens the iOS popover on click. Any other position restores
        /// that cell's normal image and closes the popover. The third image entry is the only one
        /// given as two file names joined by "|".
        /// </summary>
        private void inittxtGuid1_1()
        {
            txtGuid1_1.SetLinkTextForeColor(ThemeColor.LinkUrlColor);
            txtGuid1_1.BackgroundColor = ThemeColor.White;
            txtGuid1_1.TextColor = ThemeColor.BlackTextColor;
            txtGuid1_1.AutomaticDataDetectionEnabled = true;
            var txtField = txtGuid1_1.ToObject<tbTextView>();
            txtField.AllowsDrawInsertionPoint = false;
            txtField.AllowsCharacterIndexForInsertionAtPoint = true;
            var txtFieldDelegate = new TBTextViewDelegate(txtField);
            txtFieldDelegate.CustomLinkAction += (sender, e) => {
                if (!AirSocket.Shares.IsValid() || e.CellNode == null) {
                    return;
                }
                if (e.CellNode.Key.Compare("link")) {
                    TD.Shares.Collect(null, AirModelKey.BizBindingLearnMoreClick, "");
                    AirHelper.OpenUrl(AirConfig.Shares.RS_App_Download_Url);
                } 
            };
            txtFieldDelegate.CharacterIndexAtPointActionTimer = 0.5;
            txtFieldDelegate.CharacterIndexAtPointAction += (sender, e) => {
                if (!AirSocket.Shares.IsValid()) {
                    return;
                }
                var isValid = false;
                if (e.CellNode != null) {
                    if (e.CellNode.Key.Compare("image_cell")) {
                        isValid = e.CellNode.Value == "2";
                    }
                }
                if (isValid) {
                    if (e.IsHover) {
                        setNSTextAttachmentImage(e.TextView, e.CellNode, true);
                    } else {
                        showiOSPopover(e.TextView, e);
                    }
                } else {
                    hideiOSPopover(e.TextView, e.CellNodes);
                }
            };

            var linkText = "rs_pc_download_on_gp".LocalString();
            txtField.ClearAttributes(null);
            txtGuid1_1.SetParagraphStyle(size: 4, font: ThemeFont.SystemFontOfSize(12), lineHeight: 16);
            txtGuid1_1.CreateAttributes(linkText, new[] { "biz_ic_google.tiff", "biz_ic_appstore.tiff", "ic_description_black.tiff|ic_description_blue.tiff" }, imageAttachmentAdjust: -5);
            txtField.FitHeight();
        }

        /// <summary>
        /// Sets up the first step's text. A link span opens the download URL. The image cell with
        /// Value "0" copies that URL to the pasteboard and shows a tip. The text is formatted with
        /// RS_App_Download_Name when it is set, otherwise with a domain chosen by Common.IsDebug.
        /// Link tags get the thin attribute before parsing.
        /// </summary>
        private void inittxtGuid1()
        {
            txtGuid1.SetLinkTextForeColor(ThemeColor.LinkUrlColor);
            txtGuid1.BackgroundColor = ThemeColor.White;
            txtGuid1.TextColor = ThemeColor.BlackTextColor;
            txtGuid1.AutomaticDataDetectionEnabled = true;
            var txtField = txtGuid1.ToObject<tbTextView>();
            txtField.AllowsDrawInsertionPoint = false;
            txtField.AllowsCharacterIndexForInsertionAtPoint = true;
            var txtFieldDelegate = new TBTextViewDelegate(txtField);
            txtFieldDelegate.CustomLinkAction += (sender, e) => {
                if (!AirSocket.Shares.IsValid() || e.CellNode == null) {
                    return;
                }
                AttributeNode cell = e.CellNode;
                if (cell.Key.Compare("link")) {
                    TD.Shares.Collect(null, AirModelKey.BizBindingLearnMoreClick, "");
                    AirHelper.OpenUrl(AirConfig.Shares.RS_App_Download_Url);
                } else if (cell.Key.Compare("image_cell") && cell.Value == "0") {
                    TD.Shares.Collect(null, AirModelKey.BizBindingCopyClick, "");
                    AirConfig.Shares.RS_App_Download_Url.ToPasteboard();
                    guidTip.ShowTip("initControls", viewMainNew, "rs_biz_pc_copy_link_success".LocalString(), 1);
                }
            };
            txtFieldDelegate.CharacterIndexAtPointActionTimer = 0.5;
            var server_domain = Common.IsDebug ? "test-apps.example/rs" : "apps.example/rs";
            var data = AirConfig.Shares.RS_App_Download_Name.IsNotEmpty() ? AirConfig.Shares.RS_App_Download_Name : server_domain;
            var linkText = string.Format("rs_pc_download_rs".LocalString(), data);
            linkText = linkText.Replace("<Link>", "<Link thin>");
            txtField.ClearAttributes(null);
            txtGuid1.SetParagraphStyle(size: 4, font: ThemeFont.BoldSystemFontOfSize(14), lineHeight: 16);
            txtGuid1.CreateAttributes(linkText, new[] { "icon_copy_blue.tiff" }, fontSize: 14, imageAttachmentAdjust: -5);
            txtField.FitHeight();
        }

        /// <summary>
        /// Switches an attachment cell between its hover and normal images and redraws the text
        /// view. It does nothing when the node or its attachment cell is null, and logs any
        /// exception.
        /// </summary>
        private void setNSTextAttachmentImage(NSTextView textView, AttributeNode node, bool isHover)
        {
            try {
                if (node != null && node.AttachmentCell != null) {
                    var cell = node.AttachmentCell.AttachmentCell;
                    var myCell = cell.ToObject<NSTextAttachmentCellEx>();
                    if (isHover)
                        cell.Image = myCell.HoverImage;
                    else {
                        cell.Image = myCell.NormalImage;
                    }
                    textView.NeedsDisplay = true;
                }
            } catch (Exception ex) {
                Log.Warning(ex, "setNSTextAttachmentImage");
            }
        }

        /// <summary>
        /// Resets the first image cell with Value "2" to its normal image, then closes the popover
        /// if it is showing. A null list skips the image reset.
        /// </summary>
        private void hideiOSPopover(NSTextView textView, List<AttributeNode> cellNodes)
        {
            if (cellNodes != null) {
                foreach (var item in cellNodes) {
                    if (item.Key.Compare("image_cell") && item.Value == "2") {
                        setNSTextAttachmentImage(textView, item, false);
                        break;
                    }
                }
            }
            if (_popoveriOS != null && _popoveriOS.Shown == true) {
                _popoveriOS.Close();
            }
        }
        /// <summary>
        /// On first use, builds the popover content. The message label is measured at its nib
        /// width, the popup view is sized to the text plus 20 each way, and the label is centred in
        /// it. Example: text 180 by 32 gives a view 200 by 52 with the label at (10, 10). Transient
        /// behaviour closes the popover when the user interacts outside it. If the popover is
        /// already shown, the method returns; otherwise it opens from the span's frame on the max-Y
        /// edge.
        /// </summary>
        private void showiOSPopover(NSTextView textView, CustomLinkActionEventArgs e)
        {
            var editFrame = e.CellFrame;
            if (_popoveriOS == null) {
                var str1 = "rs_ios_view_screen_not_support_control".LocalString();
                lbliOSPopup.SetAttribute(str1, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(12));
                var vframe = lbliOSPopup.Frame;
                var textSize = lbliOSPopup.TextBounds(vframe.Width);
                viewiOSPopup.SetFrameSize(new CoreGraphics.CGSize(textSize.Width + 20, textSize.Height + 20).ToInt());
                lbliOSPopup.Frame = new CoreGraphics.CGRect((viewiOSPopup.Frame.Width - textSize.Width) / 2, (viewiOSPopup.Frame.Height - textSize.Height) / 2, textSize.Width, textSize.Height).ToInt();
                _popoveriOS = new tbNSPopover();
                var viewControll = new NSViewController();
                viewiOSPopup.ToObject<WhiteView>().BackgroundColor = ThemeColor.FromRgb(248, 243, 213);
                viewControll.View = new tbPopoverView(viewiOSPopup.Frame, ThemeColor.FromRgb(248, 243, 213));
                viewControll.View.AddSubview(viewiOSPopup);
                _popoveriOS.ContentViewController = viewControll;
                _popoveriOS.Behavior = NSPopoverBehavior.Transient;
                _popoveriOS.Animates = true;
            } else if (_popoveriOS.Shown == true) {
                return;
            }
            _popoveriOS?.Show(editFrame, textView, NSRectEdge.MaxYEdge);
        }

        /// <summary>
        /// Creates the tip controller on first access and returns the same instance afterwards.
        /// </summary>
        private GuidTipController guidTip {
            get {
                if (_guidTip == null) {
                    _guidTip = new GuidTipController();
                }
                return _guidTip;
            }
        }
        #endregion

        #endregion

        #region outlets
        /// <summary>
        /// Outlets are filled in from the nib when it loads. Several plain NSView outlets are used
        /// through ToObject as ActionView, WhiteView or SwitchButton, and the text views sit two
        /// levels inside scroll views.
        /// </summary>
        [Outlet]
        NSView actAttended { get; set; }

        [Outlet]
        NSView actFrequentcustomers { get; set; }

        [Outlet]
        NSView actUnattended { get; set; }

        [Outlet]
        NSButton btnBind { get; set; }

        [Outlet]
        NSButton btnCopyDeployCode1 { get; set; }

        [Outlet]
        NSButton btnCopyDeployCode2 { get; set; }

        [Outlet]
        NSButton btnShowGroup1 { get; set; }

        [Outlet]
        NSButton btnShowGroup2 { get; set; }

        [Outlet]
        NSButton btnShowGroup3 { get; set; }

        /// <summary>
        /// Declared as NSView but used as a SwitchButton through ToObject.
        /// </summary>
        [Outlet]
        NSView btnSwitch { get; set; }

        [Outlet]
        NSButton btnUnattendedDetail { get; set; }

        [Outlet]
        NSImageView imgCount1 { get; set; }

        [Outlet]
        NSImageView imgCount2 { get; set; }

        [Outlet]
        NSImageView imgGif { get; set; }

        [Outlet]
        NSImageView imgQRContent1 { get; set; }

        [Outlet]
        NSImageView imgQRContent2 { get; set; }

        [Outlet]
        NSImageView imgQRContent3 { get; set; }

        [Outlet]
        NSImageView imgQROuter1 { get; set; }

        [Outlet]
        NSImageView imgQROuter2 { get; set; }

        [Outlet]
        NSImageView imgQROuter3 { get; set; }

        [Outlet]
        NSTextField lblAttended { get; set; }

        [Outlet]
        NSTextField lblAttendedDescription { get; set; }

        [Outlet]
        NSTextField lblDeployCode1 { get; set; }

        [Outlet]
        NSTextField lblDeployCode2 { get; set; }

        [Outlet]
        NSTextField lblDeviceName { get; set; }

        [Outlet]
        NSTextField lblDeviceNameCount { get; set; }

        [Outlet]
        NSTextField lblFrequentcustomers { get; set; }

        [Outlet]
        NSTextField lblFrequentcustomersDescription { get; set; }

        [Outlet]
        NSTextField lblGroup1 { get; set; }

        [Outlet]
        NSTextField lblGroup2 { get; set; }

        [Outlet]
        NSTextField lblGroup3 { get; set; }

        [Outlet]
        NSTextField lbliOSPopup { get; set; }

        [Outlet]
        NSTextField lblShareCode { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSTextField lblTitle2 { get; set; }

        [Outlet]
        NSTextField lblTitle3 { get; set; }

        [Outlet]
        NSTextField lblUnattended { get; set; }

        [Outlet]
        NSTextField lblUnattendedDescription { get; set; }

        [Outlet]
        NSBox lineGuid { get; set; }

        [Outlet]
        NSBox lineSplit { get; set; }

        /// <summary>
        /// Group list shown in the pop-up menu. Its scroll view, two superviews up, is resized by
        /// showGroupPopupMenu on every open.
        /// </summary>
        [Outlet]
        NSOutlineView outlineGroup { get; set; }

        [Outlet]
        NSProgressIndicator prgDone { get; set; }

        [Outlet]
        NSScrollView scrGroup { get; set; }

        [Outlet]
        NSTextField txtDeployCode1 { get; set; }

        [Outlet]
        NSTextField txtDeployCode2 { get; set; }

        [Outlet]
        NSTextField txtDeviceName { get; set; }

        [Outlet]
        NSTextField txtGroup1 { get; set; }

        [Outlet]
        NSTextField txtGroup2 { get; set; }

        [Outlet]
        NSTextField txtGroup3 { get; set; }

        [Outlet]
        NSTextView txtGuid1 { get; set; }

        [Outlet]
        NSTextView txtGuid1_1 { get; set; }

        [Outlet]
        NSTextView txtHowTo { get; set; }

        [Outlet]
        NSTextView txtHowtoAdd { get; set; }

        [Outlet]
        NSTextField txtShareCode { get; set; }

        [Outlet]
        NSView viewContent1 { get; set; }

        [Outlet]
        NSView viewContent1Sub1 { get; set; }

        [Outlet]
        NSView viewContent2 { get; set; }

        [Outlet]
        NSView viewContent2New { get; set; }

        [Outlet]
        NSView viewContent2Sub1 { get; set; }

        [Outlet]
        NSView viewContent3 { get; set; }

        [Outlet]
        NSView viewContent3Sub1 { get; set; }

        [Outlet]
        NSView viewDeployCodeOuter1 { get; set; }

        [Outlet]
        NSView viewDeployCodeOuter2 { get; set; }

        [Outlet]
        NSView viewDeviceNameOuter { get; set; }

        [Outlet]
        NSView viewGroupOuter1 { get; set; }

        [Outlet]
        NSView viewGroupOuter2 { get; set; }

        [Outlet]
        NSView viewGroupOuter3 { get; set; }

        [Outlet]
        NSView viewHowto { get; set; }

        [Outlet]
        NSView viewiOSPopup { get; set; }

        [Outlet]
        NSView viewMain { get; set; }

        [Outlet]
        NSView viewMainNew { get; set; }

        [Outlet]
        NSView viewMainNewSub { get; set; }

        [Outlet]
        NSView viewShareCodeOuter { get; set; }

        [Outlet]
        NSView viewShowGroup { get; set; }

        [Outlet]
        NSView viewSub1 { get; set; }

        [Outlet]
        NSView viewSub2 { get; set; }

        [Outlet]
        NSView viewTabs { get; set; }

        /// <summary>
        /// Disposes each non-null outlet and sets it to null, so the managed wrappers let go of
        /// their native views. The null checks make a second call harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (lblTitle3 != null) {
                lblTitle3.Dispose();
                lblTitle3 = null;
            }
            if (actAttended != null) {
                actAttended.Dispose();
                actAttended = null;
            }
            if (actFrequentcustomers != null) {
                actFrequentcustomers.Dispose();
                actFrequentcustomers = null;
            }
            if (actUnattended != null) {
                actUnattended.Dispose();
                actUnattended = null;
            }
            if (btnBind != null) {
                btnBind.Dispose();
                btnBind = null;
            }
            if (txtHowtoAdd != null) {
                txtHowtoAdd.Dispose();
                txtHowtoAdd = null;
            }
            if (btnCopyDeployCode1 != null) {
                btnCopyDeployCode1.Dispose();
                btnCopyDeployCode1 = null;
            }
            if (btnCopyDeployCode2 != null) {
                btnCopyDeployCode2.Dispose();
                btnCopyDeployCode2 = null;
            }
            if (btnShowGroup1 != null) {
                btnShowGroup1.Dispose();
                btnShowGroup1 = null;
            }
            if (btnShowGroup2 != null) {
                btnShowGroup2.Dispose();
                btnShowGroup2 = null;
            }
            if (btnShowGroup3 != null) {
                btnShowGroup3.Dispose();
                btnShowGroup3 = null;
            }
            if (btnSwitch != null) {
                btnSwitch.Dispose();
                btnSwitch = null;
            }
            if (btnUnattendedDetail != null) {
                btnUnattendedDetail.Dispose();
                btnUnattendedDetail = null;
            }
            if (imgCount1 != null) {
                imgCount1.Dispose();
                imgCount1 = null;
            }
            if (imgCount2 != null) {
                imgCount2.Dispose();
                imgCount2 = null;
            }
            if (imgGif != null) {
                imgGif.Dispose();
                imgGif = null;
            }
            if (imgQRContent1 != null) {
                imgQRContent1.Dispose();
                imgQRContent1 = null;
            }
            if (imgQRContent2 != null) {
                imgQRContent2.Dispose();
                imgQRContent2 = null;
            }
            if (imgQRContent3 != null) {
                imgQRContent3.Dispose();
                imgQRContent3 = null;
            }
            if (imgQROuter1 != null) {
                imgQROuter1.Dispose();
                imgQROuter1 = null;
            }
            if (imgQROuter2 != null) {
                imgQROuter2.Dispose();
                imgQROuter2 = null;
            }
            if (imgQROuter3 != null) {
                imgQROuter3.Dispose();
                imgQROuter3 = null;
            }
            if (lblAttended != null) {
                lblAttended.Dispose();
                lblAttended = null;
            }
            if (lblAttendedDescription != null) {
                lblAttendedDescription.Dispose();
                lblAttendedDescription = null;
            }
            if (lblDeployCode1 != null) {
                lblDeployCode1.Dispose();
                lblDeployCode1 = null;
            }
            if (lblDeployCode2 != null) {
                lblDeployCode2.Dispose();
                lblDeployCode2 = null;
            }
            if (lblDeviceName != null) {
                lblDeviceName.Dispose();
                lblDeviceName = null;
            }
            if (lblDeviceNameCount != null) {
                lblDeviceNameCount.Dispose();
                lblDeviceNameCount = null;
            }
            if (lblFrequentcustomers != null) {
                lblFrequentcustomers.Dispose();
                lblFrequentcustomers = null;
            }
            if (lblFrequentcustomersDescription != null) {
                lblFrequentcustomersDescription.Dispose();
                lblFrequentcustomersDescription = null;
            }
            if (lblGroup1 != null) {
                lblGroup1.Dispose();
                lblGroup1 = null;
            }
            if (lblGroup2 != null) {
                lblGroup2.Dispose();
                lblGroup2 = null;
            }
            if (lblGroup3 != null) {
                lblGroup3.Dispose();
                lblGroup3 = null;
            }
            if (lbliOSPopup != null) {
                lbliOSPopup.Dispose();
                lbliOSPopup = null;
            }
            if (lblShareCode != null) {
                lblShareCode.Dispose();
                lblShareCode = null;
            }
            if (lblTitle != null) {
                lblTitle.Dispose();
                lblTitle = null;
            }
            if (lblTitle2 != null) {
                lblTitle2.Dispose();
                lblTitle2 = null;
            }
            if (lblUnattended != null) {
                lblUnattended.Dispose();
                lblUnattended = null;
            }
            if (lblUnattendedDescription != null) {
                lblUnattendedDescription.Dispose();
                lblUnattendedDescription = null;
            }
            if (lineGuid != null) {
                lineGuid.Dispose();
                lineGuid = null;
            }
            if (lineSplit != null) {
                lineSplit.Dispose();
                lineSplit = null;
            }
            if (outlineGroup != null) {
                outlineGroup.Dispose();
                outlineGroup = null;
            }
            if (prgDone != null) {
                prgDone.Dispose();
                prgDone = null;
            }
            if (scrGroup != null) {
                scrGroup.Dispose();
                scrGroup = null;
            }
            if (txtDeployCode1 != null) {
                txtDeployCode1.Dispose();
                txtDeployCode1 = null;
            }
            if (txtDeployCode2 != null) {
                txtDeployCode2.Dispose();
                txtDeployCode2 = null;
            }
            if (txtDeviceName != null) {
                txtDeviceName.Dispose();
                txtDeviceName = null;
            }
            if (txtGroup1 != null) {
                txtGroup1.Dispose();
                txtGroup1 = null;
            }
            if (txtGroup2 != null) {
                txtGroup2.Dispose();
                txtGroup2 = null;
            }
            if (txtGroup3 != null) {
                txtGroup3.Dispose();
                txtGroup3 = null;
            }
            if (txtGuid1 != null) {
                txtGuid1.Dispose();
                txtGuid1 = null;
            }
            if (txtGuid1_1 != null) {
                txtGuid1_1.Dispose();
                txtGuid1_1 = null;
            }
            if (txtHowTo != null) {
                txtHowTo.Dispose();
                txtHowTo = null;
            }
            if (txtShareCode != null) {
                txtShareCode.Dispose();
                txtShareCode = null;
            }
            if (viewContent1 != null) {
                viewContent1.Dispose();
                viewContent1 = null;
            }
            if (viewContent1Sub1 != null) {
                viewContent1Sub1.Dispose();
                viewContent1Sub1 = null;
            }
            if (viewContent2 != null) {
                viewContent2.Dispose();
                viewContent2 = null;
            }
            if (viewContent2New != null) {
                viewContent2New.Dispose();
                viewContent2New = null;
            }
            if (viewContent2Sub1 != null) {
                viewContent2Sub1.Dispose();
                viewContent2Sub1 = null;
            }
            if (viewContent3 != null) {
                viewContent3.Dispose();
                viewContent3 = null;
            }
            if (viewContent3Sub1 != null) {
                viewContent3Sub1.Dispose();
                viewContent3Sub1 = null;
            }
            if (viewDeployCodeOuter1 != null) {
                viewDeployCodeOuter1.Dispose();
                viewDeployCodeOuter1 = null;
            }
            if (viewDeployCodeOuter2 != null) {
                viewDeployCodeOuter2.Dispose();
                viewDeployCodeOuter2 = null;
            }
            if (viewDeviceNameOuter != null) {
                viewDeviceNameOuter.Dispose();
                viewDeviceNameOuter = null;
            }
            if (viewGroupOuter1 != null) {
                viewGroupOuter1.Dispose();
                viewGroupOuter1 = null;
            }
            if (viewGroupOuter2 != null) {
                viewGroupOuter2.Dispose();
                viewGroupOuter2 = null;
            }
            if (viewGroupOuter3 != null) {
                viewGroupOuter3.Dispose();
                viewGroupOuter3 = null;
            }
            if (viewHowto != null) {
                viewHowto.Dispose();
                viewHowto = null;
            }
            if (viewiOSPopup != null) {
                viewiOSPopup.Dispose();
                viewiOSPopup = null;
            }
            if (viewMain != null) {
                viewMain.Dispose();
                viewMain = null;
            }
            if (viewMainNew != null) {
                viewMainNew.Dispose();
                viewMainNew = null;
            }
            if (viewMainNewSub != null) {
                viewMainNewSub.Dispose();
                viewMainNewSub = null;
            }
            if (viewShareCodeOuter != null) {
                viewShareCodeOuter.Dispose();
                viewShareCodeOuter = null;
            }
            if (viewShowGroup != null) {
                viewShowGroup.Dispose();
                viewShowGroup = null;
            }
            if (viewSub1 != null) {
                viewSub1.Dispose();
                viewSub1 = null;
            }
            if (viewSub2 != null) {
                viewSub2.Dispose();
                viewSub2 = null;
            }
            if (viewTabs != null) {
                viewTabs.Dispose();
                viewTabs = null;
            }
        }
        #endregion
    }
}
