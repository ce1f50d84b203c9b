using Foundation;

namespace GarroVik
{
    partial class BusinessFileManagerTrans
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
