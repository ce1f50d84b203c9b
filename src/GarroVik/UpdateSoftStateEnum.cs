/*
 * Negative codes run consecutively from -1020004 to -1020011, and none is zero, so the default
 * value matches no named member.
 */
namespace GarroVik
{
    public enum UpdateSoftStateEnum
    {
        ShowWin = -1020004,
        UpdateNow = -1020005,
        UpdateIgnore = -1020006,
        UpdateRemindMeLater = -1020007,
        UpdateWinClose = -1020008,
        UpdateSuccess = -1020009,
        DownloadUploadPkgFailed = -1020010,
        MD5NotMatch = -1020011
    }
}
