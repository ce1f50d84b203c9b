namespace GarroVik
{
	using AppKit;
	using CoreGraphics;
	using Foundation;
	using ObjCRuntime;

	[Register ("UpdateSoft")]
	partial class UpdateSoft
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
