namespace quameVik.Android
{
    /// <summary>
    /// Names the WebRTC library uses in its messages.
    /// </summary>
    public static class WebRTC
    {
        /// <summary>
        /// Event log kinds; compared with the messages by name.
        /// </summary>
        public enum EventLog
        {
            usage_state
        }
    }

    /// <summary>
    /// The program's hidden-string lookup as the WebRTC wrapper calls it. The strings are not
    /// decoded: every id gives null, as StringTable.Get does.
    /// </summary>
    internal static class Interop
    {
        public static string GetString(int id)
        {
            return null;
        }
    }
}
