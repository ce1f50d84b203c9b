/*
 * Three implicit values, 0 to 2, in the declared order Left, Right, Middle.
 */
namespace GarroVik
{
    public enum RotationOrietation
    {
        Left,
        Right,
        Middle
    }
}
