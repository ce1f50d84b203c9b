namespace System
{
    /// <summary>
    /// Specifies the style of dashed lines drawn with a <see cref="T:System.Drawing.Pen" /> object. 
    /// </summary>
    /// <filterpriority>1</filterpriority>
    public enum DashStyle
    {
        /// <summary>
        /// Specifies a line consisting of a single straight line. 
        /// </summary>
        /// <filterpriority>1</filterpriority>
        Solid,
        /// <summary>
        /// Specifies a line consisting of dashes. 
        /// </summary>
        /// <filterpriority>1</filterpriority>
        Dash,
        /// <summary>
        /// Specifies a line consisting of dots. 
        /// </summary>
        /// <filterpriority>1</filterpriority>
        Dot,
        /// <summary>
        /// Specifies a line consisting of a repeating pattern of dash-dot. 
        /// </summary>
        /// <filterpriority>1</filterpriority>
        DashDot,
        /// <summary>
        /// Specifies a line consisting of a repeating pattern of dash-dot-dot. 
        /// </summary>
        /// <filterpriority>1</filterpriority>
        DashDotDot,
        /// <summary>
        /// Specifies a user-defined custom dash style. 
        /// </summary>
        /// <filterpriority>1</filterpriority>
        Custom,
    }
}
