/*
 * Four consecutive long-backed codes, 0x97 through 0x9A, one per run type.
 */
namespace GarroVik
{
    public enum RunType : long
    {
        GarroVik = 0x97L,
        GarroVikMirror = 0x98L,
        GarroVikBusiness = 0x99L,
        GarroVikCast = 0x9AL
    }
}
