/*
 * Outer view styles: None is the zero default, followed by Focus and Error.
 */
namespace GarroVik
{
    public enum OuterViewStyleEnum
    {
        None = 0,
        Focus = 1,
        Error = 2
    }
}
