using Foundation;

namespace GarroVik
{
    partial class BusinessSetting
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
