/*
 * Three window-closing kinds: Nonoe is the zero default, followed by Skip and Already.
 */
namespace GarroVik
{
    public enum CloseWindowTypeEnum
    {
        Nonoe = 0,
        Skip = 1,
        Already = 2
    }
}
