/*
 * Keys for database info records, with fixed codes 0 to 4.
 */
namespace GarroVik
{
    public enum DBInfoKey
    {
        key_Version = 0,
        key_isShowGuidForm = 1,
        key_WeatherCityName = 2,
        key_iTunesDllOffset = 3,
        key_iTunesGuidOffset = 4,
    }
}
