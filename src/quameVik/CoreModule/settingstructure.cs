/*
 * Keeps the program's settings in static fields of SettingCache, and defines the data classes for
 * recorded touch, mouse and key actions. On first use of SettingCache, its static constructor
 * reads the VIP flag from the program INI file and then calls Load. Load fills every other field
 * through IniHelper, picks hotkey defaults by Folder.IsGarroVikCast, rebuilds ListHotKey and
 * passes the click mode to each Bluetooth device. Reset writes default values back to storage and
 * then calls Load, so the fields follow what is stored. GetKeyString turns a key event into hotkey
 * text such as "Ctrl+H". The other classes hold one point, one key event, one action entry and a
 * whole recording, and provide a comparer that orders recordings by modification time.
 */
using CoreGraphics;
using quameVik.CoreFoundation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace quameVik.CoreModule
{
    /// <summary>
    /// 软件配置。
    /// </summary>
    public class SettingCache
    {
        /// <summary>
        /// 自动登录状态。
        /// </summary>
        public static bool AutoLogin = false;

        /// <summary>
        /// 码率。
        /// </summary>
        public static int AndroidBitRate = 0;

        /// <summary>
        /// 帧率。
        /// </summary>
        public static int AndroidFrameRate = 0;

        /// <summary>
        /// 分辨率。
        /// </summary>
        public static int AndroidResolution = 0;

        /// <summary>
        /// 鼠标方向。
        /// </summary>
        public static bool NormalMouseDirection = true;

        /// <summary>
        /// 鼠标点击模式。
        /// </summary>
        public static bool MouseModeClick = false;

        /// <summary>
        /// 竖屏锁定。
        /// </summary>
        public static bool PortraitLock = true;

        /// <summary>
        /// 鼠标灵敏度。
        /// </summary>
        public static int MouseSensity = 50;

        /// <summary>
        /// 滚轮灵敏度。
        /// </summary>
        public static int MouseWheelSensity = 30;

        /// <summary>
        /// 鼠标移动频率。
        /// </summary>
        public static int MouseMoveInterval = 15;

        /// <summary>
        /// 限制移动距离最小值。
        /// </summary>
        public static int MouseMoveLimitMin = 1;

        /// <summary>
        /// 限制移动距离最大值。
        /// </summary>
        public static int MouseMoveLimitMax = 1;

        /// <summary>
        /// 释放鼠标。
        /// </summary>
        public static string HotKeyUnlockMouse = string.Empty;

        /// <summary>
        /// 返回。
        /// </summary>
        public static string HotKeyBack = string.Empty;

        /// <summary>
        /// 主页。
        /// </summary>
        public static string HotKeyHome = string.Empty;

        /// <summary>
        /// 任务。
        /// </summary>
        public static string HotKeyTask = string.Empty;

        /// <summary>
        /// 控制中心。
        /// </summary>
        public static string HotKeyControlCenter = string.Empty;

        /// <summary>
        /// 通知中心。
        /// </summary>
        public static string HotKeyNoticeCenter = string.Empty;

        /// <summary>
        /// 音量上。
        /// </summary>
        public static string HotKeyUpArrow = string.Empty;

        /// <summary>
        /// 音量下。
        /// </summary>
        public static string HotKeyDownArrow = string.Empty;

        /// <summary>
        /// 脚本目录。
        /// </summary>
        public static string ScriptDir = string.Empty;

        /// <summary>
        /// 任务目录。
        /// </summary>
        public static string TaskDir = string.Empty;

        /// <summary>
        /// 键盘映射目录。
        /// </summary>
        public static string MappingDir = string.Empty;

        /// <summary>
        /// 语言。
        /// </summary>
        public static string Language = string.Empty;

        /// <summary>
        /// 用来保存非重复热键的名字。
        /// </summary>
        public static List<string> ListHotKey = new List<string>();

        /// <summary>
        /// 是否需要VIP。
        /// </summary>
        public static bool IsNeedVIP = false;

        /// <summary>
        /// Runs once, before any static member of SettingCache is first used, so every field has
        /// been loaded from storage before callers read it.
        /// </summary>
        static SettingCache()
        {
            // Unlike the other settings, this one names the section and IniHelper.ProgramIniFile
            // explicitly. It is read only here and not in Load, so later calls to Load or Reset do
            // not refresh it.
            IsNeedVIP = IniHelper.GetValue<Boolean>(SessionKey.Setting, SettingKey.IsNeedVIP, false, IniHelper.ProgramIniFile);
            Load();
        }

        /// <summary>
        /// 加载设置。
        /// </summary>
        public static void Load()
        {
            // Each setting is read with its own fallback value, and that fallback replaces the
            // field initializer above once the static constructor has called Load. For example,
            // MouseMoveLimitMax becomes 50 rather than 1, and MouseModeClick becomes true rather
            // than false, unless a stored value says otherwise.
            AutoLogin = IniHelper.GetValue<bool>(SettingKey.AutoLogin, false);
            AndroidBitRate = IniHelper.GetValue<int>(SettingKey.AndroidBitRate, 0);
            AndroidFrameRate = IniHelper.GetValue<int>(SettingKey.AndroidFrameRate, 0);
            AndroidResolution = IniHelper.GetValue<int>(SettingKey.AndroidResolution, 0);
            NormalMouseDirection = IniHelper.GetValue<bool>(SettingKey.NormalMouseDirection, true);
            // The stored key is SettingKey.ClickMode even though the field is MouseModeClick. Its
            // value also drives the cursor mode of the Bluetooth devices at the end of this
            // method.
            MouseModeClick = IniHelper.GetValue<bool>(SettingKey.ClickMode, true);
            PortraitLock = IniHelper.GetValue<bool>(SettingKey.PortraitLock, true);
            MouseSensity = IniHelper.GetValue<int>(SettingKey.MouseSensity, 50);
            MouseWheelSensity = IniHelper.GetValue<int>(SettingKey.MouseWheelSensity, 30);
            MouseMoveInterval = IniHelper.GetValue<int>(SettingKey.MouseMoveInterval, 15);
            MouseMoveLimitMin = IniHelper.GetValue<int>(SettingKey.MouseMoveLimitMin, 1);
            MouseMoveLimitMax = IniHelper.GetValue<int>(SettingKey.MouseMoveLimitMax, 50);
            HotKeyHome = IniHelper.GetValue<string>(SettingKey.HotKeyHome, "Ctrl+Alt+H");
            HotKeyTask = IniHelper.GetValue<string>(SettingKey.HotKeyTask, "Ctrl+Alt+T");
            HotKeyBack = IniHelper.GetValue<string>(SettingKey.HotKeyBack, "Ctrl+Alt+B");
            // The hotkey defaults depend on Folder.IsGarroVikCast. The volume up/down hotkeys are
            // only read in that mode, so otherwise they keep their previous value, which is empty
            // on first load.
            if (Folder.IsGarroVikCast==false)
            {
                HotKeyControlCenter = IniHelper.GetValue<string>(SettingKey.HotKeyControlCenter, "Ctrl+Alt+C");
                HotKeyNoticeCenter = IniHelper.GetValue<string>(SettingKey.HotKeyNoticeCenter, "Ctrl+Alt+U");
                HotKeyUnlockMouse = IniHelper.GetValue<string>(SettingKey.HotKeyUnlockMouse, "Opt+Tab");
            }
            else
            {
                HotKeyControlCenter = IniHelper.GetValue<string>(SettingKey.HotKeyControlCenter, "Ctrl+Alt+O");
                HotKeyNoticeCenter = IniHelper.GetValue<string>(SettingKey.HotKeyNoticeCenter, "Ctrl+Alt+U");
                HotKeyUpArrow = IniHelper.GetValue<string>(SettingKey.HotKeyUpArrow, "Ctrl+Alt+↑");
                HotKeyDownArrow = IniHelper.GetValue<string>(SettingKey.HotKeyDownArrow, "Ctrl+Alt+↓");
                HotKeyUnlockMouse = IniHelper.GetValue<string>(SettingKey.HotKeyUnlockMouse, "Opt+Tab");
            }

            // A stored bare "Tab" is read back as "Opt+Tab". GetKeyString returns "Tab" for
            // Ctrl+Alt when Folder.IsGarroVikCast is set.
            if (HotKeyUnlockMouse=="Tab")
            {
                HotKeyUnlockMouse="Opt+Tab";
            }
            // The directory defaults are built under Folder.DocumentFolder with Path.Combine, and
            // nothing here creates the folders.
            ScriptDir = IniHelper.GetValue<string>(SettingKey.ScriptDir, System.IO.Path.Combine(Folder.DocumentFolder, "quameVikScript"));
            TaskDir = IniHelper.GetValue<string>(SettingKey.TaskDir, System.IO.Path.Combine(Folder.DocumentFolder, "quameVikTask"));
            MappingDir = IniHelper.GetValue<string>(SettingKey.MappingDir, System.IO.Path.Combine(Folder.DocumentFolder, "KeyMapping"));
            Language = IniHelper.GetValue<string>(SettingKey.Language, "zh-cn");
            // The list is cleared before it is refilled, so calling Load again, as Reset does,
            // rebuilds it without keeping entries from the previous load.
            ListHotKey.Clear();
            // The entries are appended in a fixed order with no check for repeats: Home, Task,
            // Back, UnlockMouse and NoticeCenter, then the two volume keys in
            // Folder.IsGarroVikCast mode, then ControlCenter.
            ListHotKey.Add(HotKeyHome);
            ListHotKey.Add(HotKeyTask);
            ListHotKey.Add(HotKeyBack);
            ListHotKey.Add(HotKeyUnlockMouse);
            ListHotKey.Add(HotKeyNoticeCenter);
            // The volume hotkeys are listed only in this mode, matching the branch above that
            // reads them, so the list holds six entries in the other mode and eight in this one.
            if (Folder.IsGarroVikCast)
            {
                ListHotKey.Add(HotKeyUpArrow);
                ListHotKey.Add(HotKeyDownArrow);
            }
            ListHotKey.Add(HotKeyControlCenter);


            // Each known device's cursor mode is set to the opposite of the click mode. With
            // MouseModeClick true, IsUseCursorMode becomes false, so a reload after the click mode
            // changes also reaches devices that are already listed.
            foreach (var item in MyBluetooth.DictDevice.Values)
            {
                item.IsUseCursorMode = !MouseModeClick; ;
            }
        }

        /// <summary>
        /// 重置为默认值。
        /// </summary>
        public static void Reset()
        {
            // Writes the default values to storage, and Load at the end reads them back into the
            // fields. AutoStart, Remember, Minimize and ScreenshotDir are written here but not
            // read by Load. MouseWheelSensity, MouseMoveInterval, the move limits and Language are
            // read by Load but not written here, so they keep their stored values.
            IniHelper.SetValue(SettingKey.AutoLogin, false);
            IniHelper.SetValue(SettingKey.AutoStart, true);
            IniHelper.SetValue(SettingKey.Remember, false);
            IniHelper.SetValue(SettingKey.Minimize, false);
            IniHelper.SetValue(SettingKey.AndroidBitRate, 0);
            IniHelper.SetValue(SettingKey.AndroidFrameRate, 0);
            IniHelper.SetValue(SettingKey.AndroidResolution, 0);
            IniHelper.SetValue(SettingKey.ScreenshotDir, System.IO.Path.Combine(Folder.DocumentFolder, "screenshot"));
            IniHelper.SetValue(SettingKey.HotKeyHome, "Ctrl+Alt+H");
            IniHelper.SetValue(SettingKey.HotKeyTask, "Ctrl+Alt+T");
            IniHelper.SetValue(SettingKey.HotKeyBack, "Ctrl+Alt+B");
            // This branches on the same flag as Load, so the written defaults match the fallbacks
            // Load would use in each mode.
            if (Folder.IsGarroVikCast)
            {
                IniHelper.SetValue(SettingKey.HotKeyControlCenter, "Ctrl+Alt+O");
                IniHelper.SetValue(SettingKey.HotKeyNoticeCenter, "Ctrl+Alt+U");
                IniHelper.SetValue(SettingKey.HotKeyUpArrow, "Ctrl+Alt+↑");
                IniHelper.SetValue(SettingKey.HotKeyDownArrow, "Ctrl+Alt+↓");
                IniHelper.SetValue(SettingKey.HotKeyUnlockMouse, "Opt+Tab");
            }
            else
            {
                IniHelper.SetValue(SettingKey.HotKeyControlCenter, "Ctrl+Alt+C");
                IniHelper.SetValue(SettingKey.HotKeyNoticeCenter, "Ctrl+Alt+U");
                IniHelper.SetValue(SettingKey.HotKeyUnlockMouse, "Opt+Tab");
            }
            IniHelper.SetValue(SettingKey.MouseSensity, 50);
            IniHelper.SetValue(SettingKey.NormalMouseDirection, true);
            IniHelper.SetValue(SettingKey.ClickMode, true);
            IniHelper.SetValue(SettingKey.PortraitLock, true);
            IniHelper.SetValue(SettingKey.ScriptDir, System.IO.Path.Combine(Folder.DocumentFolder, "quameVikScript"));
            IniHelper.SetValue(SettingKey.TaskDir, System.IO.Path.Combine(Folder.DocumentFolder, "quameVikTask"));
            IniHelper.SetValue(SettingKey.MappingDir, System.IO.Path.Combine(Folder.DocumentFolder, "KeyMapping"));
            // Reloading afterwards refreshes the static fields, rebuilds ListHotKey and pushes the
            // click mode to the devices, the same as at startup.
            Load();
        }

        /// <summary>
        /// 从按键随记录得到组合键状态。
        /// </summary>
        /// <param name="e">按键事件参数。</param>
        public static string GetKeyString(KeyEventArgs e)
        {
            // keyValue adds the numeric modifier and key codes in parallel with the text.
            Int32 keyValue = 0;
            String returnvalue = String.Empty;
            // Marking the event handled while not suppressing KeyPress lets the caller consume the
            // key for hotkey capture without blocking the following KeyPress event.
            e.SuppressKeyPress = false;
            e.Handled = true;

            // Only the exact modifier combinations listed are matched, and each is shown with a
            // Mac-style label. For example, Shift+Ctrl is shown as "Cmd+" and Alt+Shift as
            // "Opt+Shift+". Any other combination adds no prefix.
            if (e.Modifiers != Keys.None)
            {
                switch (e.Modifiers)
                {
                    case Keys.Control:
                        returnvalue += "Ctrl+";
                        keyValue = (int)e.Modifiers;
                        break;
                    case Keys.Alt:
                        returnvalue += "Alt+";
                        keyValue = (int)e.Modifiers;
                        break;
                    case Keys.Shift:
                        returnvalue += "Shift+";
                        keyValue = (int)e.Modifiers;
                        break;
                    // With Folder.IsGarroVikCast set, Ctrl+Alt yields "Tab", which Load turns into
                    // "Opt+Tab".
                    case (Keys)(Keys.Alt | Keys.Control):
                        if (Folder.IsGarroVikCast)
                        {
                            returnvalue += "Tab";
                        }
                        else
                        {
                            returnvalue += "Opt+";
                        }
                        keyValue = (int)e.Modifiers;
                        break;
                    case (Keys)(Keys.Shift | Keys.Control):
                        returnvalue += "Cmd+";
                        keyValue = (int)e.Modifiers;
                        break;
                    case (Keys)(Keys.Alt | Keys.Shift):
                        returnvalue += "Opt+Shift+";
                        keyValue = (int)e.Modifiers;
                        break;
                    case (Keys)(Keys.Alt | Keys.Shift | Keys.Control):
                        returnvalue += "Cmd+Opt+Shift+";
                        keyValue = (int)e.Modifiers;
                        break;
                }

                // Modifier keys themselves add no key name, where Menu is the key code for Alt.
                // Pressing Ctrl alone therefore returns "Ctrl+", Ctrl+D3 returns "Ctrl+3", and
                // Shift+Ctrl+F5 returns "Cmd+F5".
                if (e.KeyCode != Keys.None && e.KeyCode != Keys.ControlKey && e.KeyCode != Keys.Menu && e.KeyCode != Keys.ShiftKey)
                {
                    keyValue += (int)e.KeyCode;
                    returnvalue += GetKeyString(e.KeyCode);
                }
            }
            else if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                // Delete or Backspace without any modifier clears the hotkey, so the result is an
                // empty string.
                returnvalue = "";
                keyValue = -1;
            }
            else if (e.KeyCode != Keys.None)
            {
                // A key pressed without modifiers sets only keyValue and leaves the text empty.
                // Pressing F5 alone therefore returns "".
                keyValue = (int)e.KeyCode;
            }

            if (keyValue == 0)
            {
                keyValue = -1;
            }

            // Only returnvalue is returned; keyValue is not part of the result. For Ctrl+Alt+H
            // outside Folder.IsGarroVikCast, the result is "Opt+H".
            return returnvalue;
        }

        /// <summary>
        /// Gives the display name of a single key, dropping the enum prefix from digit keys so that
        /// the top row and the numeric keypad read the same.
        /// </summary>
        private static string GetKeyString(Keys key)
        {
            if (key >= Keys.D0 && key <= Keys.D9)
            {
                // Top-row digits are named "D0" to "D9", so removing the first character turns
                // "D7" into "7".
                return key.ToString().Remove(0, 1);
            }

            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
            {
                // "NumPad4" becomes "4", the same text as the top-row 4.
                return key.ToString().Replace("NumPad", "");
            }

            // Every other key uses its enum name unchanged, for example "F5", "Tab" or "OemMinus".
            return key.ToString();
        }
    }

    /// <summary>
    /// 行为点。
    /// </summary>
    public class scActionPoint
    {
        /// <summary>
        /// 鼠标按键类型。
        /// </summary>
        public EventButton Button;

        /// <summary>
        /// 触控或者手势类型。
        /// </summary>
        public EventTouch TouchType;

        /// <summary>
        /// 触控位置。
        /// </summary>
        public CGPoint TouchLocation;

        /// <summary>
        /// Only TouchLocation is set explicitly. Button and TouchType keep the default values of
        /// their enums.
        /// </summary>
        public scActionPoint()
        {
            TouchLocation = CGPoint.Empty;
        }
    }

    /// <summary>
    /// 行为按键。
    /// </summary>
    public class scActionKey
    {
        /// <summary>
        /// 按键类型。
        /// </summary>
        public EventKeyboard KeyType;

        /// <summary>
        /// 按键。
        /// </summary>
        public scEventKeyArgs KeyEvent;
    }

    /// <summary>
    /// 按键事件。
    /// </summary>
    public class scEventKeyArgs : System.EventArgs
    {
        /// <summary>
        /// Alt按下。
        /// </summary>
        public Boolean Alt;

        /// <summary>
        /// Ctrl按下。
        /// </summary>
        public Boolean Control;

        /// <summary>
        /// 键值。
        /// </summary>
        public Keys KeyCode;

        /// <summary>
        /// 键码。
        /// </summary>
        public Int32 KeyValue;

        /// <summary>
        /// 键值集合。
        /// </summary>
        public Keys KeyData;

        /// <summary>
        /// 修饰键。
        /// </summary>
        public Keys Modifiers;

        /// <summary>
        /// Shift按下。
        /// </summary>
        public Boolean Shift;

        /// <summary>
        /// 输入文本。
        /// </summary>
        public string TextInput=string.Empty;
        /// <summary>
        /// Leaves every field at its default and TextInput empty, so the caller fills the fields
        /// one by one.
        /// </summary>
        public scEventKeyArgs()
        {

        }
        /// <summary>
        /// Copies the key state into plain fields, so the object can be kept after the WinForms
        /// event is gone. TextInput is not taken from the argument and stays empty.
        /// </summary>
        public scEventKeyArgs(KeyEventArgs arg)
        {
            Alt = arg.Alt;
            Control = arg.Control;
            KeyCode = arg.KeyCode;
            KeyValue = arg.KeyValue;
            KeyData = arg.KeyData;
            Modifiers = arg.Modifiers;
            Shift = arg.Shift;
        }
    }

    /// <summary>
    /// 行为条目。
    /// </summary>
    public class scActionItem : System.EventArgs
    {
        /// <summary>
        /// 标签。
        /// </summary>
        public scActionType Key;

        /// <summary>
        /// 内容。
        /// </summary>
        public Object Value;

        /// <summary>
        /// 缓存的时间点。
        /// </summary>
        internal Int32 tmpTimePoint = -9999;

        /// <summary>
        /// 用于倍速回放的临时时间变量。
        /// </summary>
        internal Int32 tmpTimePointAccelerate;

        /// <summary>
        /// 缓存的触控位置。
        /// </summary>
        internal CGPoint tmpTouchPoint = CGPoint.Empty;

        public scActionItem()
        {

        }
        /// <summary>
        /// Value stays null when only the type is given.
        /// </summary>
        public scActionItem(scActionType key)
        {
            Key = key;
        }
        public scActionItem(scActionType key, Object value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// 行为。
    /// </summary>
    public class scActionInfo : System.EventArgs
    {
        /// <summary>
        /// 设备操作系统版本要求。
        /// </summary>
        public string OSRequire;

        /// <summary>
        /// 安卓精灵版本要求。
        /// </summary>
        public string DemonRequire;

        /// <summary>
        /// 设备的优化布局。
        /// </summary>
        public CGSize ScreenSizeOnDevice;

        /// <summary>
        /// 电脑的优化布局。
        /// </summary>
        public CGSize ScreenSizeOnComputer;

        /// <summary>
        /// 行为项。
        /// </summary>
        public List<scActionItem> Actions;

        /// <summary>
        /// 行为记录生成时间。
        /// </summary>
        public DateTime Time;

        /// <summary>
        /// 行为记录修改时间。
        /// </summary>
        public DateTime ModifyDate;

        /// <summary>
        /// 描述。
        /// </summary>
        public string Description;

        /// <summary>
        /// 按键映射名称。
        /// </summary>
        internal String tmpMappingName;

        /// <summary>
        /// 前一个触控的位置。
        /// </summary>
        internal CGPoint tmpLastTouchPoint;

        /// <summary>
        ///     前一个触控的时间。
        /// </summary>
        internal DateTime tmpLastTouchTime;

        /// <summary>
        /// Fills every field, so a new recording starts with an empty Actions list, empty screen
        /// sizes, an empty description and fixed default version requirements.
        /// </summary>
        public scActionInfo()
        {
            OSRequire = "1.2.16";
            DemonRequire = "4.1.4.8";
            ScreenSizeOnDevice = CGSize.Empty;
            ScreenSizeOnComputer = CGSize.Empty;
            Actions = new List<scActionItem>();
            // Time, ModifyDate and tmpLastTouchTime each read DateTime.Now separately, so they can
            // differ by a few ticks.
            Time = DateTime.Now;
            ModifyDate = DateTime.Now;
            Description = string.Empty;
            tmpMappingName = string.Empty;
            tmpLastTouchPoint = CGPoint.Empty;
            tmpLastTouchTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Orders recordings by ModifyDate, oldest first. Because Compare is implemented explicitly, it
    /// can only be called through the IComparer&lt;scActionInfo&gt; interface, as
    /// List.Sort(comparer) does.
    /// </summary>
    public class scActionInfoComparer : System.Collections.Generic.IComparer<scActionInfo>
    {
        int System.Collections.Generic.IComparer<scActionInfo>.Compare(scActionInfo x, scActionInfo y)
        {
            // Both arguments must be non-null, because ModifyDate is read directly from each of
            // them.
            var result = (x.ModifyDate - y.ModifyDate).TotalMilliseconds;
            if (result > 1.0)
            {
                return 1;
            }
            else if (result < -1.0)
            {
                return -1;
            }
            // Differences of up to one millisecond in either direction count as equal. For
            // example, a 0.5 ms gap returns 0, while x being 2 ms later returns 1.
            return 0;
        }
    }
}
