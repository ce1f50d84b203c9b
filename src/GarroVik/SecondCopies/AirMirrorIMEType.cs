namespace GarroVik
{
    /// <summary>
    /// IME显示类型
    /// </summary>
    public enum AirMirrorIMEType
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,
        /// <summary>
        /// 显示
        /// </summary>
        Show,
        /// <summary>
        /// 隐藏
        /// </summary>
        Hide
    }
}
