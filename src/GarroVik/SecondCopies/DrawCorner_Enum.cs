/*
 * Corners are the single bits 1, 2, 4 and 8, so they can be combined with bitwise OR.
 */
namespace GarroVik
{
    public enum DrawCorner_Enum
    {
        None = 0, 
        Top_Left = 1, 
        Top_Right = 2, 
        Bottom_Left = 4, 
        Bottom_Right = 8,
    }
}
