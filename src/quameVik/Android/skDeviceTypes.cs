namespace quameVik.Android
{
    /// <summary>
    /// A device's network options ("netOpts"): the port its app answers on.
    /// </summary>
    public class skPingInfo
    {
        public int port;
    }

    /// <summary>
    /// The relay addresses the server gives a device ("forward_url"); wss is the WebSocket one.
    /// </summary>
    public class skForwardUrl
    {
        public string wss = string.Empty;
    }

    /// <summary>
    /// A device's signalling server data as the server sends it; nothing in the program reads a
    /// field of it.
    /// </summary>
    public class skSignalInfo
    {
    }

    /// <summary>
    /// A device's TURN server data as the server sends it; nothing in the program reads a field
    /// of it.
    /// </summary>
    public class skTurnInfo
    {
    }

    /// <summary>
    /// Common base of the push and remote-session socket messages.
    /// </summary>
    public class skSocketMsgBase
    {
    }

    /// <summary>
    /// The parts of a push message (PushEvent); only the push client, which the program does not
    /// use, fills them.
    /// </summary>
    public class skSocketMsgForPush : skSocketMsgBase
    {
    }

    public class skSocketBodyForPush
    {
    }

    public class skSocketDataForPush
    {
    }
}
