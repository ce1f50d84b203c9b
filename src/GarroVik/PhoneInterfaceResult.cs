/*
 * Carries a phone interface call's result code, with an error code and message.
 */
namespace GarroVik
{
    /// <summary>
    /// 电话接口的返回值
    /// </summary>
    public class PhoneInterfaceResult
    {
        public int Result { get; set; }
        public int Error_Code { get; set; }
        public string Error_Msg { get; set; }
    }
}
