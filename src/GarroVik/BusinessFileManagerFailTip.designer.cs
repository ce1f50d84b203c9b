using Foundation;

namespace GarroVik
{
    partial class BusinessFileManagerFailTip
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
