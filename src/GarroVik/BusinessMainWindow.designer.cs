namespace GarroVik
{
	partial class BusinessMainWindow
	{
		void ReleaseDesignerOutlets()
		{
		}
	}
}
