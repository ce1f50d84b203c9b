/*
 * View states for list and record display, numbered from None 0. Inserting a member in the middle
 * shifts every later value and changes any stored or compared number.
 */
namespace GarroVik
{
    public enum DisplayStatusEnum
    {
        None = 0, 
        FirstLoad,
        SelectDevice,
        NoRecord,
        Loading,
        DisplayRecord,
        LoadFail,
        RepeatLoad,
        UpdateDevice,
        SelectRecord,
        Authorized, //访问授权
        Initial,
        NewMessage,
        QueryNoRecord,
        SystemNoRecord,
        FriendNoVerify,
        NoExistsDevice,
        Search,
        QueryDisplay,
        QueryLoading,
        NoPermission,//无访问权限
        IsiOSDevice, //iOS
        Sharing, //共享中
    }
}
