/*
 * Six implicit values, 0 to 5, with None as the zero default.
 */
namespace GarroVik
{
    public enum TaskTypeEnum
    {
        None,
        File,
        Text,
        Directory,
        Audio,
        Tip
    }
}
