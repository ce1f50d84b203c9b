namespace GarroVik
{
    /// <summary>
    /// Names the ThreadManager keeps AirSocket's worker threads under; only this program uses them.
    /// </summary>
    public static class ThreadName
    {
        public const string Login_Biz = "Login_Biz";

        public const string RefreshDevice = "RefreshDevice";

        public const string LoadMsg_Biz = "LoadMsg_Biz";
    }
}
