namespace GarroVik
{
    /// <summary>
    /// Kind of a guide tip, passed as its show time.
    /// </summary>
    public enum PopoverType
    {
        Succeed,
        Closing
    }
}
