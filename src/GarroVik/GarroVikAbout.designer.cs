using Foundation;
using System.CodeDom.Compiler;

namespace GarroVik
{
	partial class GarroVikAbout
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
