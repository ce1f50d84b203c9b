namespace System.Windows.Forms
{
    /// <summary>
    /// Specifies the state of a <see cref="CheckBox" /> control.
    /// </summary>
    public enum CheckState
    {
        /// <summary>
        /// The <see cref="CheckBox" /> is checked.
        /// </summary>
        Checked = 1,
        /// <summary>
        /// The <see cref="CheckBox" /> is in an indeterminate state.
        /// </summary>
        Indeterminate = 2,
        /// <summary>
        /// The <see cref="CheckBox" /> is unchecked.
        /// </summary>
        Unchecked = 0,
    }
}
