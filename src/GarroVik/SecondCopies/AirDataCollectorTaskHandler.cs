/*
 * Declares a callback that takes one untyped data object and returns a bool.
 */
namespace GarroVik
{
    public delegate bool AirDataCollectorTaskHandler(object objData);
}
