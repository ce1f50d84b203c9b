/*
 * Remote key codes: after Unknown at -1, Left through TaskList count up from 0 to 10. Explicit
 * codes follow, among them FK_4 to FK_9 at 11 to 16, volume and lock at 24 to 26, and FK_0, FK_1
 * and FK_3 at 907 to 909.
 */
namespace GarroVik
{
    public enum MouseFunctionKey
    {
        Unknown = -1, //未知按键
        Left,
        Right, 
        Up,
        Down,
        Home,
        End,
        Menu,
        Esc,
        Enter,
        Homepage,//首页
        TaskList,//TaskList
        Delete = 13,
        FK_0 = 907, //画中画
        FK_1 = 908, //悬浮窗口
        FK_3 = 909, //切换画中画
        FK_4 = 11,
        FK_5 = 12,
        FK_6 = 13,
        FK_7 = 14,
        FK_8 = 15,
        FK_9 = 16,
        VoiceVolumn_Up = 24, // 音量加
        VoiceVolumn_Down = 25, //音量减
        LockScreen = 26, //锁屏
    }
}
