/*
 * Passes each start, stop and indexed read or write straight to SessionHost, keeping no state or
 * checks of its own.
 */
namespace Forwarding
{
    internal sealed class ServiceForwarder : wCe9QcCNgo1CJ7eDii5.IServiceHost
    {
        public void Start()
        {
            SessionHost.Start();
        }
        public void Stop()
        {
            SessionHost.Stop();
        }
        /// <summary>
        /// Any index limits or failures come from SessionHost.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return SessionHost[index];
            }
            set
            {
                SessionHost[index] = value;
            }
        }
    }
}
