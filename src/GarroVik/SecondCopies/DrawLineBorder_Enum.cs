/*
 * Border sides are the bits 1 to 8; All is 15, the OR of every side.
 */
namespace GarroVik
{
    public enum DrawLineBorder_Enum
    {
        None = 0,
        Top = 1,
        Left = 2,
        Right = 4,
        Bottom = 8,
        All = 15,
    }
}
