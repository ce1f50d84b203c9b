/*
 * Runs the rename dialog for a file or folder name. The constructor stores the callback, the
 * current name and the kind. AwakeFromNib then calls initControls, which fills the field, selects
 * the name before its extension, widens the window to fit within a cap, picks an icon and realigns
 * the buttons. OK validates the new name; OK and Cancel both end through onClickAction, which
 * reports the result and closes the sheet.
 */
using System;
using Foundation;
using AppKit;
using System.IO;
using CoreGraphics;
using System.Text.RegularExpressions;

namespace GarroVik
{
	[Register("RenameController")]
	public partial class RenameController : NSWindowController
	{
		#region Event
		/// <summary>
		/// Receives 1 with the new name after a valid OK, or 0 with an empty string on Cancel. It
		/// is called before the window closes.
		/// </summary>
		public Action<nint, String> ClickAction;
		#endregion
		#region Var
		/// <summary>
		/// 文件名更名还是文件夹名更名
		/// </summary>
		bool _isFile = false;
		/// <summary>
		/// The current name. It fills the field and is used to reject an unchanged name.
		/// </summary>
		string _fileName = "";
		#endregion

		#region Constructors

		public RenameController (IntPtr handle) : base (handle)
		{
		}

		[Export("initWithCoder:")]
		public RenameController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Loads the "Rename" window nib. The outlets exist only once AwakeFromNib runs
		/// initControls.
		/// </summary>
		public RenameController (Action<nint, String> action, string fileName, bool isFile) : base ("Rename")
		{
			ClickAction = action;
			_fileName = fileName;
			_isFile = isFile;
		}

		void initControls()
		{
			try
			{
				this.Window.DefaultButtonCell = this.btnOk.Cell;

				lblTip.TextColor = ThemeColor.GrayTextColor;
			
				this.txtNewname.StringValue = _fileName;
				if(this._isFile)
				{
					// For "photo.jpg", lastDot is 5, so the range (0, 5) selects "photo". With no
					// dot, the whole text that SelectText selected stays selected.
					var lastDot = this._fileName.LastIndexOf ('.');
					this.txtNewname.SelectText (this.txtNewname);
					if (this.txtNewname.CurrentEditor != null && lastDot != -1)
						this.txtNewname.CurrentEditor.SelectedRange = new NSRange(0, lastDot);
				}

				var oldRect = this.Window.Frame;
				var oldTextFiledRect = this.txtNewname.Frame;
				// The space between the field's right edge and the window's edge, kept when the
				// field width is capped.
				var horMargin = oldRect.Width-oldTextFiledRect.Left-oldTextFiledRect.Width;
				// Grows the field to fit the name. If the fitted field is narrower than in the
				// nib, the nib size is restored. Otherwise the window widens by the same amount
				// and is centered horizontally on the screen.
				this.txtNewname.SizeToFit ();
				if (this.txtNewname.Frame.Width < oldTextFiledRect.Width)
				{
					//size太小时，强制放大
					this.txtNewname.SetFrameSize (oldTextFiledRect.Size);
				}
				else
				{
					//重设agent窗口大小大小
					var AgentWidth = oldRect.Width + (this.txtNewname.Frame.Width - oldTextFiledRect.Width);
					var newAgentLeft = (this.Window.Screen.Frame.Width - AgentWidth) / 2;
					var newAgentTop = oldRect.Top;

					if (AppDelegate.ShareDelegate.MCBusinessController != null) {
					// Caps the dialog at the main window's width minus 300. For example, 1000
					// gives 700; with the field at left 80 and a margin of 20, the field becomes
					// 600 wide.
					if (AgentWidth > AppDelegate.ShareDelegate.MCBusinessController.Window.Frame.Width - 300) {
						AgentWidth = AppDelegate.ShareDelegate.MCBusinessController.Window.Frame.Width - 300;
					   //太宽的时候，限制下，重新设定一下文本宽度,限制300，是为了按钮别被遮盖
					   var newSize = new CGSize(AgentWidth - oldTextFiledRect.Left - horMargin, oldTextFiledRect.Height);
					   this.txtNewname.SetFrameSize(newSize);
					}
					}
					this.Window.SetFrame(new CGRect(newAgentLeft, newAgentTop, AgentWidth, oldRect.Height), true);
				}

				btnOk.Activated += btnOk_Activated;
				btnCancel.Activated += btnCancel_Activated;

				this.lblTitle.StringValue = "File_Rename_MenuItem_Title".LocalString();
				this.btnOk.Title = "Common_OK".LocalString();
				this.btnCancel.Title = "Common_Cancel".LocalString();

				NSImage defaultImage = null;
				//设置image
				if (this._isFile)
				{
					// Files get the system icon for their lowercased extension, then a fixed
					// type's icon. Folders, or files with no icon found, get the folder image.
					var ext = Path.GetExtension(this._fileName).ToLower();
					if (ext.IsNotEmpty())
					{
						defaultImage = NSWorkspace.SharedWorkspace.IconForFileType(ext);
					}
					if (defaultImage == null)
					{
						defaultImage = NSWorkspace.SharedWorkspace.IconForFileType(".rc");
					}
				}

				if (defaultImage == null)
				{
					defaultImage = NSImage.ImageNamed(NSImageName.Folder);
				}

				if (defaultImage != null)
				{
					this.imgIcon.Image = defaultImage;
				}

				var oldImgRect = this.imgIcon.Frame;
				var oldNameRectNow = this.txtNewname.Frame;
				// Vertically centers the icon on the text field by offsetting it by half their
				// height difference.
				var imgBottomDistance = (oldImgRect.Height-oldNameRectNow.Height)/2;
				this.imgIcon.SetFrameOrigin(new CGPoint(this.imgIcon.Frame.Left, this.txtNewname.Frame.Top-imgBottomDistance).ToInt());

				var windowRect = this.Window.Frame;
				var oldBtnOkRect = this.btnOk.Frame;
				var nameRight = this.txtNewname.Frame.Left+this.txtNewname.Frame.Width;
				this.btnOk.SizeToFit();
				if (this.btnOk.Frame.Width < oldBtnOkRect.Width)
				{
					//size太小时，强制放大
					this.btnOk.SetFrameSize(oldBtnOkRect.Size);
				}
				this.btnOk.SetFrameOrigin(new CGPoint(nameRight - this.btnOk.Frame.Width+4,oldBtnOkRect.Top).ToInt());//加4，为了跟按钮重合长度一致

				oldBtnOkRect = this.btnCancel.Frame;
				this.btnCancel.SizeToFit();
				if (this.btnCancel.Frame.Width < oldBtnOkRect.Width)
				{
					//size太小时，强制放大
					this.btnCancel.SetFrameSize(oldBtnOkRect.Size);
				}
				// The Cancel button, kept at least its nib width, sits just left of OK and
				// overlaps it by 4 points.
				this.btnCancel.SetFrameOrigin(new CGPoint(this.btnOk.Frame.Left - this.btnCancel.Frame.Width+4,oldBtnOkRect.Top).ToInt());

			}
			catch(Exception ex){
				Log.Warning(ex,"RenameController.initControls");
			}
		}
		#endregion

		#region override
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			this.initControls ();
		}
		#endregion

		void btnOk_Activated (object sender, EventArgs e)
		{
			string newFileName = this.txtNewname.StringValue;

			// The checks run in order: empty, unchanged, forbidden character, then more than 50
			// characters. The first failure shows a tip and leaves the dialog open.
			if (newFileName.IsEmpty ()){
				showTip("File_Rename_IsEmpty_Tip".LocalString());
				return;
			}

			if (newFileName.Compare (this._fileName)){
				showTip ("File_Rename_NotChange_Tip".LocalString());
				return;
			}

			// One or more of \ / : * ? " < > , | & anywhere in the name rejects it.
			Regex rg = new Regex (@"[\\/:*?""<>,|&]+");
			if (rg.IsMatch(newFileName)){
				showTip (String.Format ("File_Rename_IllegalCharacter_Tip".LocalString(), @"\/:*?""<>,|&"));
				return;
			}

			if (newFileName.Length > 50){
				showTip ("File_Rename_Illegal_Length_Tip".LocalString());
				return;
			}
			onClickAction (1, this.txtNewname.StringValue);
		}

		private void showTip(string tip)
		{
			this.imgTip.Hidden = false;
			this.lblTip.Hidden = false;

			this.lblTip.StringValue = tip;
			var oldTipRect = lblTip.Frame;
			var oldWindowRect = Window.Frame;

			var newLblTipRect = this.lblTip.TextBounds(33, 0f);//为什么要加33?因为有个图标想要靠左多显示些
			// dHeight is negative when the wrapped tip needs more height than the label has. For
			// example, a 17-point label needing 34 gives -17, and the window grows by 17.
			var dHeight = oldTipRect.Height - newLblTipRect.Height;
			if (dHeight < 0)
			{
				//太长时，尝试折行
				Window.SetFrame(new CGRect(oldWindowRect.Location, new CGSize(oldWindowRect.Width, oldWindowRect.Height - dHeight)), true);
			}

		}

		void btnCancel_Activated (object sender, EventArgs e)
		{
			onClickAction (0, "");
		}

		private void onClickAction(nint code, string newName)
		{
			if(ClickAction != null)
				ClickAction (code,newName);

			// The callback runs first, then the window is hidden, closed and ended as a sheet.
			Window.ReleasedWhenClosed = true;
			Window.OrderOut (null);
			Window.Close ();
			NSApplication.SharedApplication.EndSheet (Window);
		}

		/// <summary>
		/// The cast means the nib's window must be a Rename.
		/// </summary>
		public new Rename Window
		{
			get { return (Rename)base.Window; }
		}
	}
}
