namespace GarroVik
{
    /// <summary>
    /// What to do when a transfer fails, as kept in AirConfig.TransferFailedAlert. DoNotSet (ask
    /// each time) is 0, the value an unset setting reads as.
    /// </summary>
    public enum EnumTransferFailedAlertAction
    {
        DoNotSet = 0,
        TransferByCloud = 1,
        NoTransfer = 2
    }
}
