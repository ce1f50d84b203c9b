/*
 * A client that can be started and stopped and reports progress through its TaskUpdate event.
 */
namespace GarroVik
{
    public interface IClient
    {
        event TaskActionDelegate TaskUpdate;

        void Start();

        void Stop();
    }

}
