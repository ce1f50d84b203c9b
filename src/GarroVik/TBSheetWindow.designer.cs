using Foundation;
using System.CodeDom.Compiler;


namespace GarroVik
{
	[Register ("TBSheetWindow")]
	partial class TBSheetWindow
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
