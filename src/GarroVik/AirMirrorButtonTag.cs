/*
 * Assigns each Air Mirror button a fixed integer tag; None is -1 and the buttons run from 0 to 12
 * without gaps.
 */
namespace GarroVik
{
    /// <summary>
    /// Air Mirror按钮映射
    /// </summary>
    public enum AirMirrorButtonTag
    {
        None = -1,
        OK = 0,
        Close = 1,
        Retry = 2,
        UpdateCheck = 3,
        ShowGuid = 4,
        UseNotRoot = 5,
        ShowPermissionSet = 6,
        CameraFirstUse = 7,
        Backup = 8,
        ScreenIsntReady = 9,
        SwitchToSimple = 10,
        ShowMoreControl = 11,
        CloseARCarema = 12
    }
}
