/*
 * Event data for a closing form: it can be cancelled through the inherited Cancel flag and records
 * the reason for closing in a settable CloseReason.
 */
using System.Windows.Forms;

using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.ComponentModel;


using CoreGraphics;
using AppKit;
using Foundation;
namespace System.Windows.Forms {
	public class FormClosingEventArgs : CancelEventArgs {
		private CloseReason closeReason;
		public CloseReason CloseReason {
			get {
				return closeReason;
			}
			set {
				closeReason = value;
			}
		}
	}
}
