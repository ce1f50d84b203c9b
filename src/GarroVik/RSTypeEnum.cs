namespace GarroVik
{
    /// <summary>
    /// RS方式
    /// 1.基础
    /// 2.标准
    /// </summary>
    public enum RSTypeEnum
    {
        /// <summary>
        /// None is 0. Basic is 1 and Standard is 2, as the summary lists.
        /// </summary>
        None = 0,
        Basic = 1,
        Standard = 2,
        /// <summary>
        /// The server's code for a trial plan is not in this source: -1 is one no reply carries,
        /// so no account reads as a trial.
        /// </summary>
        Trial = -1,
    }
}
