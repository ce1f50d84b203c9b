namespace GarroVik
{
    /// <summary>
    /// The switch_on value asked of the phone for the input method when accessibility is on. The
    /// phone's values are not in this source; these are the plain off and on values.
    /// </summary>
    public enum ImeActiveStatusEnum
    {
        DisableTetherLan,
        OpenTetherLan
    }
}
