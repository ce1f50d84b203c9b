namespace GarroVik
{
    /// <summary>
    /// Names the ThreadManager keeps worker threads under; only this program uses them.
    /// </summary>
    public static class Threads
    {
        public const string ListenReStart = "ListenReStart";
    }
}
