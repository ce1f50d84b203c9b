/*
 * Shows a warning prompt window for a device, with an OK button that closes it and an optional
 * "don't show again" checkbox. The deviceId and showOption constructor loads the
 * "File4x4PromptWindow" nib and keeps both values for AwakeFromNib. AwakeFromNib then wires the
 * handlers, sets the localized texts, shrinks the window to fit the prompt, and sets the icon.
 * Each checkbox activation stores "1" for the device through AirConfig.
 */
using System;
using AppKit;
using Foundation;
using System.Drawing;

namespace GarroVik
{
	[Register ("File4x4PromptWindowController")]
	public class File4x4PromptWindowController : NSWindowController
	{

		public File4x4PromptWindowController (IntPtr handle) : base (handle)
		{
		}
		
		[Export ("initWithCoder:")]
		public File4x4PromptWindowController (NSCoder coder) : base (coder)
		{
		}
		string _deviceId = "";
		bool _showOption = true;
		/// <summary>
		/// Keeps the device id and checkbox visibility for use in AwakeFromNib, after the nib's
		/// outlets are connected.
		/// </summary>
		public File4x4PromptWindowController (string deviceId, bool showOption) : base ("File4x4PromptWindow")
		{
			_deviceId = deviceId;
			_showOption = showOption;
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			initControls ();
			initControlsTitle ();
			initControlsImage ();
		}
        #region Outlets
        [Outlet]
        NSButton btnOk {get;set;}

        [Outlet]
        NSButton chkDontShow { get; set; }


        [Outlet]
        NSImageView imgIcon {get;set;}

        [Outlet]
        NSTextField lblPrompt {get;set;}

        [Outlet]
        NSTextField lblTitle {get;set;}
        #endregion



        public File4x4PromptWindow Window
        {
			get { return (File4x4PromptWindow) base.Window; }
		}
		void initControlsTitle()
		{
			btnOk.Title = "Common_gotit_tip".LocalString(true);
			chkDontShow.Title = "Autohrize_Not_ShowDialod".LocalString(true);
			lblTitle.StringValue = "File_4x4_Ex_SD_Authorize_Title".LocalString(true);
			lblPrompt.StringValue = "File_4x4_Ex_SD_Authorize_Prompt".LocalString(true);
			// Resizes by how much the prompt text is shorter than its nib frame when wrapped at
			// 200 points. For example, a 120-high label whose text needs 80 gives heightOver 40,
			// so a 300-high window becomes 260 and the label 80. If the text needs more room,
			// heightOver is negative and both grow.
			var fSize = lblPrompt.Frame;
			var width = 200;
			var fAutoSize = lblPrompt.TextBounds ((nfloat)width, 0);
			var heightOver = fSize.Height - fAutoSize.Height;
			Window.SetFrame(new CoreGraphics.CGRect (0, 0, Window.Frame.Width, Window.Frame.Height - heightOver), true);
			lblPrompt.Frame = new CoreGraphics.CGRect (fSize.Left, fSize.Top, fSize.Width, fSize.Height - heightOver);
            lblPrompt.Selectable = true;

		}

		void initControls ()
		{
			lblPrompt.TextColor = ThemeColor.GrayTextColor;
			btnOk.Activated += delegate {
				Window.Close ();
			};
			// Writes "1" on every activation, whatever the checkbox state is.
			chkDontShow.Activated += delegate {
				AirConfig.ShareInstance.SetFileManager4x4Guid (_deviceId, "1");
			};
			// Callers that pass showOption false get the prompt without the opt-out checkbox.
			chkDontShow.Hidden = !_showOption;
		}

		void initControlsImage()
		{
			imgIcon.Image =NSImageExtension.LocalImage ("warn.png");
		}

		void ReleaseDesignerOutlets ()
		{
			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}

			if (chkDontShow != null) {
				chkDontShow.Dispose ();
				chkDontShow = null;
			}

			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (lblPrompt != null) {
				lblPrompt.Dispose ();
				lblPrompt = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}
		}
	}
}
