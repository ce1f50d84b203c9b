namespace System
{
    /// <summary>
    /// Defines identifiers that specify the reason the current user session is ending.
    /// </summary>
    public enum SessionEndReasons
    {
        /// <summary>
        /// Starts at 1, so 0 names no reason.
        /// </summary>
        Logoff = 1,
        SystemShutdown = 2
    }
}
