using Foundation;

namespace GarroVik
{
    partial class AirMirrorAlert
    {
        void ReleaseDesignerOutlets ()
        {
        }
    }
}
