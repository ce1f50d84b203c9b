/*
 * The window shown in full screen; None is 0 and is the default value.
 */
namespace GarroVik
{
    public enum OnSelfFullScreenEnum
    {
        None = 0,
        Mirror,
        FileManager, //文件管理器
        RSWindow,//remotesupport
    }
}
