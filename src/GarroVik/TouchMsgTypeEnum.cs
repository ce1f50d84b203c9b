/*
 * Message kinds are grouped by value range: touch fields take 1 to 7, and further blocks start at
 * 0x11, 0x20, 0x30, 0x40 and 0x50, where the PC members continue from 0x50 through 0x54.
 */
namespace GarroVik
{
    public enum TouchMsgTypeEnum
    {
        TouchKind = 1,
        TouchId,
        TouchX,
        TouchY,
        TouchKeepCs,
        TouchPressure = 6,
        TouchPC,
        FUN_KEY_KIND = 0x11,
        FUN_KEY_PRESSED = 0x12,
        GESTURE_KIND = 0x20,
        AR_FUN_KEY = 0x30,
        UART_FUN_KEY = 0x40,
        UART_KEYBOARD = 0x41,
        PC_Key_Type = 0x50,
        PC_Key_Code,
        PC_Key_Ctrl,
        PC_Text,
        PC_Image
    }
}
