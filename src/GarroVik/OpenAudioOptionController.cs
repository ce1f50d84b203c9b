using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// Two-button prompt run modally over a window: shown as an AlertController; a button ends the
	/// modal run and reports its code (DefaultCode or AlternateCode) to Action.
	/// </summary>
	public class OpenAudioOptionController : NSWindowController
	{
		AlertController _alert;

		public NSImage Icon { get; set; }
		public NSWindow DocWindow { get; set; }
		public string Title { get; set; }
		public string DescriptionValue { get; set; }
		public string DefaultButton { get; set; }
		public nint DefaultCode { get; set; }
		public string AlternateButton { get; set; }
		public nint AlternateCode { get; set; }
		public Action<nint> Action { get; set; }

		AlertController alert
		{
			get
			{
				if (_alert == null)
				{
					_alert = new AlertController(Title, DefaultButton, AlternateButton, DescriptionValue)
					{
						Icon = Icon,
						DocWindow = DocWindow,
						Action = onAction
					};
				}
				return _alert;
			}
		}

		public override NSWindow Window
		{
			get { return alert.Window; }
			set { base.Window = value; }
		}

		public override void ShowWindow(NSObject sender)
		{
			alert.ShowWindow(sender);
		}

		void onAction(AirAlertButtonEnum code, bool autoClose)
		{
			NSApplication.SharedApplication.StopModal();
			Action?.Invoke(code == AirAlertButtonEnum.Alternate ? AlternateCode : DefaultCode);
		}
	}
}
