using Foundation;
using System.CodeDom.Compiler;

namespace GarroVik
{
	partial class BusinessFileManager
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
