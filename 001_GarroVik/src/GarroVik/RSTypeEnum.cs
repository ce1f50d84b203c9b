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
    }
}
