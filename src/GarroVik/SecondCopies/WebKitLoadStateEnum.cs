/*
 * None is explicitly 0, so Loading, LoadFail and LoadSuccess take 1 to 3.
 */
namespace GarroVik
{
    public enum WebKitLoadStateEnum
    {
        None = 0,
        Loading,
        LoadFail,
        LoadSuccess
    }
}
