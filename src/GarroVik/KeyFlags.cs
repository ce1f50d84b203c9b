using System;

namespace GarroVik
{
    /// <summary>
    /// The modifier keys held down, one bit each: the code sets, clears and tests them with |=,
    /// &amp;= ~ and HasFlag.
    /// </summary>
    [Flags]
    public enum KeyFlags
    {
        None = 0,
        Control = 1,
        Alt = 2,
        Command = 4,
        Shift = 8,
        Capital = 16
    }
}
