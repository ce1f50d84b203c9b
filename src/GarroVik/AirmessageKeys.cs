namespace GarroVik
{
    /// <summary>
    /// Keys of a pushed message. PType is "ptype", the message-type key the code reads plainly
    /// from pushed messages elsewhere; PData is "data", the object a message is then read from
    /// with GetDataObject. The others are not known from this source and are null, like
    /// CommonKeys.name, the hidden key of the same event name.
    /// </summary>
    public static class AirmessageKeys
    {
        public static string PType = "ptype";

        public static string PData = "data";

        public static string name;

        public static string reset_server;

        public static string DLocalPush_mResetServer_LocalPushXXResetServerTrue;
    }
}
