/*
 * Describes an available software update: current and new version strings, download, log and
 * navigation URLs, a hash, an inner version number, and flags for whether it can be ignored or is
 * forced.
 */
using System;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	public class AirSoftUpdateArgs : EventArgs
	{

		public string CurrentVersion { get; set; }
		public string NewVersion { get; set; }
		public string FileUrl { get; set; }
		public string UpdateLogUrl { get; set; }
		public string NavigateUrl { get; set; }
		public string HashCode { get; set; }
		public int InnerVersion { get; set; }

		public bool CanIgnore { get; set; }
		public bool IsForce { get; set; }

		public AirSoftUpdateArgs()
		{

		}
	}
}
