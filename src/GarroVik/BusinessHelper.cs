/*
 * Shows a placeholder panel for business accounts. The panel holds either an image tip chosen by a
 * style value or a bundled HTML page in a web view. The controller is built with a style and an
 * optional page name and loads the "BusinessHelper" nib. In AwakeFromNib it shows one of the two
 * outlets and fills it. Links from the page, and the image's bind-device button, open through the
 * system's default URL handler.
 */
using System;

using Foundation;
using AppKit;
using UserNotificationsUI;
using UserNotifications;
using Newtonsoft.Json.Linq;
using Serilog;
using WebKit;


namespace GarroVik
{
	[Register ("BusinessHelper")]
	public class BusinessHelper : NSView
    {
        #region Override Methods

        public BusinessHelper (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public BusinessHelper (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }
        private void ReleaseDesignerOutlets()
        {

        }
        #endregion
    }

    [Register("BusinessHelperController")]
    public class BusinessHelperController : NSViewController, IBusinessItemView
    {
        #region Override Methods
        /// <summary>
        /// Picks which image tip initControls sets up; only DisplayUrl loads the web page.
        /// </summary>
        private BusinessHelperStyleEnum _businessHelperStyle;
        /// <summary>
        /// Empty by default. Whether it is empty, not the style, decides which outlet is hidden.
        /// </summary>
        private string _urlHelper = "";

        public BusinessHelperController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public BusinessHelperController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        /// <summary>
        /// Fields are assigned before the nib view loads, so initControls, run from AwakeFromNib,
        /// sees them.
        /// </summary>
        public BusinessHelperController(BusinessHelperStyleEnum businessHelperStyle, string url = "")
            : base("BusinessHelper", NSBundle.MainBundle)
        {
            _urlHelper = url;
            _businessHelperStyle = businessHelperStyle;
            Initialize();
        }

        void Initialize ()
		{
		}

        #region Methods
        public void Active(ICWindowEventArgs e)
        {
        }

        public void Deactivate(ICWindowEventArgs e)
        {
        }
        #endregion
        #endregion
        public new BusinessHelper View
        {
            // Assumes the nib's root view is a BusinessHelper; any other type throws
            // InvalidCastException.
            get { return (BusinessHelper)base.View;}
        }
		void initControls ()
		{
            // Exactly one outlet is visible: a non-empty url shows the web view, an empty one
            // shows the image.
            imgNoRecord.Hidden = _urlHelper.IsNotEmpty();
            webHelper.Hidden = _urlHelper.IsEmpty();

            var imgGeneral = imgNoRecord.ToObject<tbDrawItemsImage> ();
            imgGeneral.ButtonClick += imgNoRecord_ButtonClick;

            if (_businessHelperStyle == BusinessHelperStyleEnum.UnBoundDevice)
            {
                // The three image styles differ only in tip key, picture and the last flag.
                // NoDevices reuses the unbound-device tip with that flag set to true.
                WinHelper.SetBindDeviceGuid(null, imgGeneral, "AirMirror_UnboundedDevice_Tip", "no_device_airmirror.png", false, false, "", "", "no_device_icon.png", "Common_NotSupport_iOS", false);
            }else if (_businessHelperStyle == BusinessHelperStyleEnum.DisabledUser)
            {
                WinHelper.SetBindDeviceGuid(null, imgGeneral, "Common_biz_account_deactivate_tips", "pic_disable.png", false, false, "", "", "no_device_icon.png", "Common_NotSupport_iOS", false);
            }else if (_businessHelperStyle == BusinessHelperStyleEnum.NoDevices)
            {
                WinHelper.SetBindDeviceGuid(null, imgGeneral, "AirMirror_UnboundedDevice_Tip", "no_device_airmirror.png", false, false, "", "", "no_device_icon.png", "Common_NotSupport_iOS", true);
            }
            else if (_businessHelperStyle == BusinessHelperStyleEnum.DisplayUrl && _urlHelper.IsNotEmpty() && _urlHelper.IsNotEmpty())
            {
                initWebView();
            }
		}

        void initWebView()
        {
            var webView = webHelper.ToObject<TBWebView>();


            string html = _urlHelper;
            // The stored page name is resolved to a bundled HTML resource, not fetched as a remote
            // URL.
            webView.LoadRequest(ResourcesHelper.GetHtmlResource(html));

            webView.AllowsRenderView = true;

            webView.TriggerPageLoadedEventHandler += (PageLoadedEventArgs args) =>
            {

                // The initial load is skipped. After each later load, the page's PC_API receives
                // "Common_initEnv" with JSON such as
                // {"lang":…,"deviceCount":2,"height":400.0,"width":600.0}. The size is read from
                // the frame at that moment.
                if (!args.IsInit)
                {
                    JObject jsonObj = new JObject();

                    jsonObj.Add("lang", AirConfig.ShareInstance.CLanguageName);
                    jsonObj.Add("deviceCount", AirSocket.ShareInstance.DeviceCount);
                    jsonObj.Add("height", (float)webView.Frame.Height);
                    jsonObj.Add("width", (float)webView.Frame.Width);
                    webView.CallWebScriptMethod("PC_API", new NSObject[] { new NSString("Common_initEnv"), new NSString(jsonObj.ToString()) });

                }
            };


            // Every navigation target is passed to the default URL handler. Exceptions, such as
            // those from a malformed address, are logged as warnings rather than thrown.
            webView.TriggerNavigatingEventHandler += (string args) =>
            {
                try
                {
                    // When Compare matches the page name against "IntroBiz.html", a
                    // ClickBusinessMore event is collected before the link opens.
                    if (_urlHelper.Compare("IntroBiz.html"))
                    {
                        TDConnector.ShareInstance.Collect(null, AirModelKey.ClickBusinessMore, "");

                    }

                    NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(args));
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "webView.TriggerNavigatingEventHandler");
                }
            };
        }


        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Outlets are connected by now, so initControls can touch them. The pool drains
            // Objective-C temporaries created during setup.
            using (new NSAutoreleasePool())
            {
                initControls ();
               
            }
        }

		void imgNoRecord_ButtonClick (object sender, EventArgs e)
		{
			try
			{
				var buttonKey = (sender as DrawControl).ButtonKey;
				// Only the "bindingdevice" key acts. A sender that is not a DrawControl raises
				// NullReferenceException, which the catch logs.
				if (buttonKey == "bindingdevice")
				{
                    // The language name fills the template's format placeholder, then basic client
                    // info is appended before opening.
                    var url = string.Format(AirSetting.UrlHowToAddDevices,AirConfig.ShareInstance.CLanguageName);
                    url = WebHelper.ShareInstance.AppendBasicInfoToUrl(url, false, true, "", "");
                    NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString (url));
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex, "MenubarPanelController.imgGeneral_ButtonClick");
			}
		}

        public void SendAction(string actionName, params object[] args)
        {
        }

		#region -----App Controller Event -----

        [Outlet]
        private AppKit.NSImageView imgNoRecord { get; set; }

        [Outlet]
        private WebKit.WebView webHelper { get; set; }

        /// <summary>
        /// Disposes and clears each outlet; the null checks let repeated calls pass harmlessly.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (imgNoRecord != null)
            {
                imgNoRecord.Dispose();
                imgNoRecord = null;
            }

            if (this.webHelper != null)
            {
                this.webHelper.Dispose();
                this.webHelper = null;
            }
        }

		#endregion
	}

	/// <summary>
	/// Window subclass whose constructors and AwakeFromNib only forward to tbNSWindow.
	/// </summary>
	[Register ("BusinessSOSMirror")]
	public class BusinessSOSMirror : tbNSWindow
	{
		public BusinessSOSMirror (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public BusinessSOSMirror (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
		private void ReleaseDesignerOutlets()
		{
			
		}
	}
}
