using Foundation;

namespace GarroVik
{
	partial class SendFiles
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
