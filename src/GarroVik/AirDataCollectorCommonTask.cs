/*
 * Pairs a handler with the object it works on and a retry counter that starts at zero.
 */
namespace GarroVik
{
    class AirDataCollectorCommonTask
    {
        public AirDataCollectorTaskHandler Handler;
        public object Data;
        public int CurrentRetry;

        public AirDataCollectorCommonTask(AirDataCollectorTaskHandler handler, object objData)
        {
            Handler = handler;
            Data = objData;
            CurrentRetry = 0;
        }
    }
}
