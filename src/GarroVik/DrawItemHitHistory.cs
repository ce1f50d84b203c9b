/*
 * Records one history entry for a drawn item, defaulting to a create action stamped with the
 * current pid; disposing the entry also disposes the item it holds.
 */
using System;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	public class DrawItemHitHistory : IDisposable
	{
		public DrawItemHistoryType Type { get; set; }

		public string Identify { get; set; }

		public bool IsComplete { get; set; }

		public long Pid { get; set; }

		public ScreenshotImageDrawItem Object { get; set; }

		public DrawItemHitHistory()
		{
			Type = DrawItemHistoryType.Create;
			Pid = DateTimeHelper.CurrentPid;
		}

		public void Dispose()
		{
			if (this.Object != null)
			{
				this.Object.Dispose();
			}
		}
	}
}
