/*
 * Serializable event payloads that carry a result code (default -1) and text, with generic
 * variants adding a typed data value and an extra typed value.
 */
using System;

namespace quameVik.CoreFoundation
{
    [Serializable]
    public class ServerArgs : EventArgs
    {
        public int Code = -1;
        public string Msg = string.Empty;

        public string Message = string.Empty;

    }

    [Serializable]
    public class ServerArgs<T> : ServerArgs
    {
        public T Data;
    }

    [Serializable]
    public class ServerExtraArgs<T1,T2> : EventArgs
    {
        public int Code = -1;
        public string Msg = string.Empty;
        public T1 Data;
        public T2 Extra;
    }


}
