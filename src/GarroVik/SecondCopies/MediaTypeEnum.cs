/*
 * Media kinds: Image is 0 and the default, Video is 1.
 */
namespace GarroVik
{
    public enum MediaTypeEnum
    {
        Image = 0,
        Video = 1,
    }
}
