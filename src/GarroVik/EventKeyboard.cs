namespace GarroVik
{
    /// <summary>
    /// Which key event to send: press, release, or both.
    /// </summary>
    public enum EventKeyboard
    {
        KeyDown,
        KeyUp,
        KeyDownAndUp
    }
}
