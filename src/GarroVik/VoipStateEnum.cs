/*
 * Fail is -1, so None is 0 and the members run up to Nopermission at 7.
 */
namespace GarroVik
{
    public enum VoipStateEnum
    {
        Fail = -1,
        None,
        Call,
        Cancel,
        Accept,
        Refuse,
        Finish,
        Timeout,
        Nopermission
    }
}
