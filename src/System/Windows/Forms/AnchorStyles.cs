namespace System.Windows.Forms
{
    /// <summary>
    /// Specifies how a control will behave when its parent control is resized.
    /// </summary>
    public enum AnchorStyles
    {
        /// <summary>
        /// The control is anchored to the bottom edge of the form.
        /// </summary>
        Bottom = 0x2,
        /// <summary>
        /// The control is anchored to the left edge of the form.
        /// </summary>
        Left = 0x4,
        /// <summary>
        /// The control is not anchored to any of the form's edges.
        /// </summary>
        None = 0x0,
        /// <summary>
        /// The control is anchored to the right edge of the form.
        /// </summary>
        Right = 0x8,
        /// <summary>
        /// The control is anchored to the top edge of the form.
        /// </summary>
        Top = 0x1,
    }
}
