using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// The sidebar's send-files screen ("mc.send"): holds the SendFilesController and tells the
	/// main window whether a send task is running, so quitting can ask first and abort it.
	/// </summary>
	[Register("SDFSeletorController")]
	public class SDFSeletorController : NSViewController
	{
		readonly SendFilesController _sendFiles;

		public SDFSeletorController(IntPtr handle) : base(handle)
		{
			_sendFiles = new SendFilesController();
		}

		public SDFSeletorController()
		{
			_sendFiles = new SendFilesController();
		}

		public override void LoadView()
		{
			var sendView = _sendFiles.View;
			View = new NSView(sendView.Frame);
			sendView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			View.AddSubview(sendView);
		}

		/// <summary>
		/// A send task has been started and not finished or cancelled.
		/// </summary>
		public bool IsSendFiles
		{
			get { return _sendFiles.TaskStep != TaskStepEnum.None; }
		}

		/// <summary>
		/// The delete-files screen is not part of this program, so no delete task ever runs here.
		/// </summary>
		public bool IsDeleteFiles
		{
			get { return false; }
		}

		public void AbortSendFiles()
		{
			_sendFiles.AbortSendFiles();
		}

		public void AbortDeleteFiles()
		{
		}
	}
}
