/*
 * Shows a sheet explaining that files could not be loaded from a device. The message has embedded
 * links that let the user retry or open authorization help. The error code and callback given to
 * the constructor stay in fields until AwakeFromNib runs initControls. initControls styles the
 * text view, renders the message through Refresh and wires the close button. Refresh picks the
 * message from the error code, and settxtGetFileFailValue turns it into link-attributed text whose
 * clicks reach txtGetFileFailDelegate_CustomLinkAction. The close button and every link click end
 * the sheet.
 */
using System;

using Foundation;
using AppKit;
using System.Linq;

namespace GarroVik
{
    [Register("BusinessFileManagerFailTipController")]
    public partial class BusinessFileManagerFailTipController : NSWindowController
    {
        /// <summary>
        /// Error code reported back through ClickAction when the close button is pressed; it stays
        /// -1 unless the code-based constructor sets it, and Refresh never changes it.
        /// </summary>
        int _errorCode = -1;
        Action<int> ClickAction;

        #region Constructors

        // Called when created from unmanaged code
        public BusinessFileManagerFailTipController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public BusinessFileManagerFailTipController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Loads the BusinessFileManagerFailTip window by name; the arguments are only stored here
        /// because the outlets are not connected until AwakeFromNib.
        /// </summary>
        public BusinessFileManagerFailTipController(int errorCode, Action<int> clickAction):base("BusinessFileManagerFailTip")
        {
            _errorCode = errorCode;
            ClickAction = clickAction;
        }

        #endregion

        //strongly typed window accessor
        public new BusinessFileManagerFailTip Window
        {
            get
            {
                return (BusinessFileManagerFailTip)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            initControls();
        }

        private void initControls()
        {
            Window.ContentView.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
            // Routes clicks on links inside the message to
            // txtGetFileFailDelegate_CustomLinkAction.
            WinHelper.SetTextViewLinkStyle(txtGetFileFail, txtGetFileFailDelegate_CustomLinkAction);

            Refresh(_errorCode, ClickAction);
            btnClose.Title = "Common_gotit_tip".LocalString();
            // Reports the error code stored at construction, not any code later passed to Refresh,
            // and then closes the sheet.
            btnClose.Activated += (sender, e) =>
            {
                if (ClickAction != null)
                    ClickAction.Invoke(_errorCode);

                NSApplication.SharedApplication.EndSheet(Window);
            };
        }

        /// <summary>
        /// Passes a null callback, so this overload also clears any ClickAction set earlier;
        /// afterwards neither the close button nor the refresh link calls back.
        /// </summary>
        public void Refresh(int errorCode)
        {
            Refresh(errorCode, null);
        }

        public void Refresh(int errorCode, Action<int> clickAction)
        {
            this.ClickAction = clickAction;

            // Only -2 selects the link-failure message; -8 and every other code show the general
            // load-failure message.
            if (errorCode == -8)
            {
                showLoadDeviceFail(false);
            }
            else if (errorCode == -2)
            {
                showLoadDeviceFail(true);
            }
            else
            {
                showLoadDeviceFail(false);
            }
        }

        private void showLoadDeviceFail(bool isLinkFail)
        {
            if (isLinkFail)
                settxtGetFileFailValue("File_LoadNode_Link_Fail".LocalString());
            else
                settxtGetFileFailValue("File_LoadNode_Fail".LocalString());

            // Both message variants use the same layout: the authorize image and the scrollable
            // text are shown, and the error image is hidden.
            imgError.Hidden = true;
            imgAuthorize.Hidden = false;
            scrGetFileFail.Hidden = false;
        }

        private void showLoadDeviceNoPermissionTip()
        {
            imgError.Hidden = false;
            imgAuthorize.Hidden = true;
            scrGetFileFail.Hidden = true;

            var con = imgError as tbDrawItemsImage;
            con.Reset();
            con.AllowsResize = true;
            con.DrawItems.Add(new DrawControl { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("file_warn_manager.png") });
            con.DrawItems.Add(new DrawControl { DrawType = DrawControlTypeEnum.Text, Content = "File_No_Permission_Tip".LocalString(), TopMargin = 30 });
            con.NeedsDisplay = true;
            con.RebindCursor();
        }

        /// <summary>
        /// First removes the Link attributes of the previously shown nodes so that no stale ranges
        /// remain. It then sets the joined plain text and gives each node with a non-empty key a
        /// Link attribute over its Value, starting at its Location. For example, a node at Location
        /// 10 with a five-character Value marks the range 10 to 14, with its key as the link
        /// target.
        /// </summary>
        private void settxtGetFileFailValue(string text)
        {
            var nodes = text.ToLinkNodes();

            var del = txtGetFileFail.Delegate == null ? null : txtGetFileFail.Delegate as TBTextViewDelegate;
            if (del != null && del.LinkNodes != null)
            {
                foreach (var node in del.LinkNodes)
                {
                    if (node.Key.IsNotEmpty())
                        txtGetFileFail.TextStorage.RemoveAttribute(AppKit.NSStringAttributeKey.Link, new Foundation.NSRange(node.Location, node.Value.Length));
                }
            }

            this.txtGetFileFail.Value = nodes.ToJoin();

            foreach (var node in nodes)
            {
                if (node.Key.IsNotEmpty())
                    txtGetFileFail.TextStorage.AddAttribute(AppKit.NSStringAttributeKey.Link, new Foundation.NSString(node.Key), new Foundation.NSRange(node.Location, node.Value.Length));
            }

            // Stores the nodes on the delegate so the next call knows which ranges to strip.
            if (del != null)
                del.LinkNodes = nodes;

            nodes.Clear();
        }

        void txtGetFileFailDelegate_CustomLinkAction(object sender, CustomLinkActionEventArgs e)
        {
            // The link target is the node key, compared case-insensitively by lowercasing it.
            var key = ((NSString)sender).ToString().ToLower();
            switch (key)
            {
                // Asks the owner to retry, signalled with the code 99 rather than the stored error
                // code.
                case "refresh":
                    if (ClickAction != null)
                        ClickAction.Invoke(99);

                    break;
                case "authorize":
                    // Opens the device authorization help page after AppendBasicInfoToUrl extends
                    // its address.
                    var url = WebHelper.ShareInstance.AppendBasicInfoToUrl(AirSetting.UrlDevice6xAuthorizeHelp);
                    NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(url));

                    break;
            }

            // Every link, including keys that match no case, closes the sheet.
            NSApplication.SharedApplication.EndSheet(Window);
        }
    }
}
