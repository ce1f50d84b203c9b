/*
 * Reports how a socket closed: a heartbeat-timeout flag and an integer error code. Both are set
 * when the object is built and can still be changed.
 */
using System;
namespace GarroVik {
    /// <summary>
    /// //vnc是否因为心跳状态超时导致退出
    /// </summary>
    public class CloseVncSocketArgs : EventArgs {
        public CloseVncSocketArgs(bool isTimeout, int errorCode) {
            IsHeartbeatTimeout = isTimeout;
            ErrorCode = errorCode;
        }

        public bool IsHeartbeatTimeout { get; set; }
        public int ErrorCode { get; set; }
    }
}
