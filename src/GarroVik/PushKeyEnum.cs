/*
 * Push codes grouped by the P, E and RS prefixes, one per platform; the numbers are fixed and not
 * sequential.
 */
namespace GarroVik
{
    public enum PushKeyEnum
    {
        P_Android = 100,
        P_WindowAndMac = 200,
        P_iOS = 400,
        P_Win = 603,

        E_Android = 801,
        E_iOS = 802,
        E_WindowAndMac = 803,

        RS_Android = 601,
        RS_iOS = 602,
        
    }
}
