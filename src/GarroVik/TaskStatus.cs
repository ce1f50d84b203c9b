namespace GarroVik
{
    /// <summary>
    /// The State a transfer is stored with in the database: TaskInfo.GetState writes these
    /// numbers (TaskStateKey names them), and the stored state is read back through them.
    /// READY_DOWN is a received file waiting for the user to accept it, and WEB_READED an audio
    /// item that has been played, as the reader treats them.
    /// </summary>
    public enum TaskStatus
    {
        START = TaskStateKey.Transmitting,
        FAILED = TaskStateKey.Failure,
        COMPLETED = TaskStateKey.Success,
        CONNECTING = TaskStateKey.Connecting,
        CANCELED = TaskStateKey.Cancel,
        READY = TaskStateKey.Waiting,
        READY_DOWN = TaskStateKey.WaitUserConfirm,
        REFUSED = TaskStateKey.RefusedAccept,
        CancelledByOther = TaskStateKey.CancelsSending,
        WEB_READED = TaskStateKey.StatePlay,
        WEB_NO_READ = TaskStateKey.UnreadStatus
    }
}
