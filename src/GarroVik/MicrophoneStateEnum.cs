/*
 * Microphone availability; None is 0, so an unset value reads as neither usable nor busy.
 */
namespace GarroVik
{
    public enum MicrophoneStateEnum
    {
        None = 0,
        Ok = 1, //可用
        UseByAnotherApplication = 2, //其他程序正在使用
    }
}
