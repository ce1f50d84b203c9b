/*
 * Holds no data; the event type alone carries the notification.
 */
using Newtonsoft.Json;
namespace GarroVik {
    /// <summary>
    /// 原程序端终止,使本地断开连接
    /// </summary>
    public class TerminateEventArgs {
        public TerminateEventArgs() {
        }
    }
}
