/*
 * None is -1, so File takes 0 and the following members run up to Audio at 4.
 */
namespace GarroVik
{
    public enum TaskFileTypeEnum
    {
        None = -1,
        File,
        Picture,
        Voice,
        Video,
        Audio
    }
}
