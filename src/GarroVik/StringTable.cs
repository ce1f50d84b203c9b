/*
 * Maps a numeric id to a string; Get returns null for every id.
 */
namespace GarroVik
{
    internal static class StringTable
    {
        public static string Get(int id)
        {
            return null;
        }
    }
}
