/*
 * Sign-in provider codes with fixed values 0 to 4; Facebook is the default 0.
 */
namespace GarroVik
{
    public enum AirTpType
    {
        Facebook = 0,//已经乱了,服务端也不能修改,这里直接写认识的东西
        Google = 1,
        Twitter = 2,
        Account = 3,
        Token = 4,
    }
}
