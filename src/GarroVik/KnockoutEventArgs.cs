/*
 * Holds no data; the event type alone carries the notification.
 */
using Newtonsoft.Json;
namespace GarroVik {
    /// <summary>
    /// 被其他端挤下线事件
    /// </summary>
    public class KnockoutEventArgs {
        public KnockoutEventArgs() {
        }
    }
}
