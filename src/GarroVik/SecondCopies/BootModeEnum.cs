namespace GarroVik
{
    public enum BootModeEnum
    {
        /// <summary>
        /// The numbering starts at 1, so 0 is not a defined mode.
        /// </summary>
        Manual = 1, //手动开启
        Automatic = 2, //自动开启
        RunningNextDay = 3, //明天预约开始
    }
}
