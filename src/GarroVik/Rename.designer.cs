// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using System.Linq;
using Foundation;
using AppKit;

namespace GarroVik
{
	partial class Rename
	{
		
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
