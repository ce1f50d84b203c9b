/*
 * Runs a borderless dialog where the user picks one of three quality options through image-styled
 * buttons that act as a radio group. QualityMode must hold the current value before the nib loads,
 * because AwakeFromNib reads it to preselect a button. On OK the checked option is written back to
 * QualityMode, using the D_ values when the constructor's mode is Camera or VirtualDisplay and the
 * plain values otherwise. Cancel closes the window without touching QualityMode.
 */
using System;
using AppKit;
using System.Linq;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	public partial class AirMirrorQualityController : NSWindowController
	{
		/// <summary>
		/// The default of AirMirror means the handle and XIB constructors produce the plain
		/// LD/SD/HD values on OK.
		/// </summary>
		private AirFeatureTypeEnum _mode = AirFeatureTypeEnum.AirMirror;

		#region Constructors

		// Called when created from unmanaged code
		public AirMirrorQualityController(IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public AirMirrorQualityController(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Loads the "AirMirrorQuality" nib and records which set of quality values OK should
		/// produce.
		/// </summary>
		public AirMirrorQualityController(AirFeatureTypeEnum mode) : base("AirMirrorQuality")
		{
			_mode = mode;
		}

		#endregion

		//strongly typed window accessor
		public new AirMirrorQuality Window {
			get { return (AirMirrorQuality)base.Window; }
		}

		/// <summary>
		/// Overwritten only when OK is clicked with an option on, so callers can read it after the
		/// window closes.
		/// </summary>
		public AirMirrorQualityEnum QualityMode;

		/// <summary>
		/// When set, this handler replaces the default centering, so it becomes responsible for
		/// placing the window.
		/// </summary>
		public EventHandler OnShowWindow;

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// All three steps use outlets, which are connected only once the nib has loaded, so
			// they run here rather than in a constructor.
			initWindow();
			initControls();
			initControlActions();
		}

		private void initControls()
		{
			lblTitle.StringValue = "AirMirror_ChangeQuality_Title".LocalBString();
			btnOk.Title = "Common_OK".LocalString();
			btnCancel.Title = "Common_Cancel".LocalString();

			optLD.Title = string.Format("    {0}", "AirMirror_LD_Title".LocalBString());
			optSD.Title = string.Format("    {0}", "AirMirror_SD_Title".LocalBString());
			optHD.Title = string.Format("    {0}", "AirMirror_HD_Title".LocalBString());

			optLD.Image = NSImageExtension.LocalImage("radio-button-off.png");
			optLD.AlternateImage = NSImageExtension.LocalImage("radio-button-on.png");

			optSD.Image = NSImageExtension.LocalImage("radio-button-off.png");
			optSD.AlternateImage = NSImageExtension.LocalImage("radio-button-on.png");

			optHD.Image = NSImageExtension.LocalImage("radio-button-off.png");
			optHD.AlternateImage = NSImageExtension.LocalImage("radio-button-on.png");

			// Plain and D_ values map to the same button, so a value saved in either mode
			// reselects its option. Any other value leaves all three buttons off.
			switch (QualityMode)
			{
				case AirMirrorQualityEnum.HD:
				case AirMirrorQualityEnum.D_HD:
					optHD.State = NSCellStateValue.On;
					break;

				case AirMirrorQualityEnum.LD:
				case AirMirrorQualityEnum.D_LD:
					optLD.State = NSCellStateValue.On;
					break;

				case AirMirrorQualityEnum.SD:
				case AirMirrorQualityEnum.D_SD:
					optSD.State = NSCellStateValue.On;
					break;
			}

			((tbButton)btnOk).SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_Business.png"), ResourcesHelper.GetImage("Button_Normal_Blue.png"), ResourcesHelper.GetImage("Button_Alternate_Business.png"));
			((tbButton)btnCancel).SetStyle(true, "4,4,4,4", ThemeColor.BlackTextColor, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_White.png"), ResourcesHelper.GetImage("Button_Normal_White.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"));
		}

		public override void ShowWindow(NSObject sender)
		{
			base.ShowWindow(sender);

			if (OnShowWindow != null)
				OnShowWindow(this, EventArgs.Empty);
			else
			{
				this.ToCenter();
			}
		}

		private void initWindow()
		{
			Window.HideTitleBar();
			// Inserts viewQuality behind the frame view's first existing subview, so it draws as a
			// background beneath the window's content.
			Window.ContentView.Superview.AddSubview(this.viewQuality, NSWindowOrderingMode.Below, Window.ContentView.Superview.Subviews[0]);
			Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = true;
			Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;
			Window.StandardWindowButton(NSWindowButton.MiniaturizeButton).Hidden = true;

			// Sized to the whole window frame from the origin, so it also covers the hidden title
			// bar area.
			this.viewQuality.Frame = new CGRect(CGPoint.Empty, Window.Frame.Size);
			this.viewQuality.ToObject<WhiteView>().CornerRadius = 4.0F;
		}

		private void initControlActions()
		{
			this.btnCancel.Activated += (sender, e) => Window.Close();
			// Checks SD, then HD, then LD. If none is on, QualityMode keeps its previous value and
			// the window still closes.
			this.btnOk.Activated += (sender, e) => {
				// Save
				if (_mode == AirFeatureTypeEnum.Camera || _mode == AirFeatureTypeEnum.VirtualDisplay)
				{
					if (optSD.State == NSCellStateValue.On)
					{
						QualityMode = AirMirrorQualityEnum.D_SD;
					}
					else if (optHD.State == NSCellStateValue.On)
					{
						QualityMode = AirMirrorQualityEnum.D_HD;
					}
					else if (optLD.State == NSCellStateValue.On)
					{
						QualityMode = AirMirrorQualityEnum.D_LD;
					}
				}
				else
				{
					if (optSD.State == NSCellStateValue.On)
					{
						QualityMode = AirMirrorQualityEnum.SD;
					}
					else if (optHD.State == NSCellStateValue.On)
					{
						QualityMode = AirMirrorQualityEnum.HD;
					}
					else if (optLD.State == NSCellStateValue.On)
					{
						QualityMode = AirMirrorQualityEnum.LD;
					}	
				}
				Window.Close();
			};

			// Each option handler turns the other two off by hand, because the three buttons are
			// separate controls with no shared grouping.
			this.optSD.Activated += (sender, e) => {
				this.optHD.State = this.optLD.State = NSCellStateValue.Off;
				this.optSD.State = NSCellStateValue.On;
			};

			this.optHD.Activated += (sender, e) => {
				this.optSD.State = optLD.State = NSCellStateValue.Off;
				this.optHD.State = NSCellStateValue.On;
			};

			this.optLD.Activated += (sender, e) => {
				this.optHD.State = optSD.State = NSCellStateValue.Off;
				this.optLD.State = NSCellStateValue.On;
			};
		}
	}
}
