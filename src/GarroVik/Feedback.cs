using System;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// Window class bound to the XIB of the same registered name; FeedbackController sets it up.
	/// </summary>
	[Register("Feedback")]
	public class Feedback : tbNSWindow
	{
		public Feedback(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public Feedback(NSCoder coder) : base(coder)
		{
		}
	}
}
