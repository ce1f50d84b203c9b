// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	partial class PreviewView
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
