/*
 * Two layout directions: Vertical is the zero default and Horizontal is one.
 */
namespace GarroVik
{
    public enum CGRectDirectionEnum
    {
        Vertical = 0,
        Horizontal = 1
    }
}
