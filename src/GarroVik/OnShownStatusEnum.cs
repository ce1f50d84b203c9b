/*
 * Three shown-status values, numbered from zero: FirstImage, QualityChanged and AddToolView.
 */
namespace GarroVik
{
    public enum OnShownStatusEnum
    {
        FirstImage = 0,
        QualityChanged = 1,
        AddToolView = 2
    }
}
