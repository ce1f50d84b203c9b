/*
 * Keeps the Android-side settings in three ini files in the document folder. Trusted devices and
 * history devices are held in static lists, which the static constructor loads once. Each edit
 * changes a list in memory and then rewrites that whole list as one DES-encrypted ini value.
 * Entries are joined with "<-1->", and the two fields within an entry with "<-0->". The scalar
 * options read and write their ini key directly on every get and set, with a default when the key
 * is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public class MySetting
    {
        /// <summary>
        /// The paths are set in the static constructor and are reused by every read and write
        /// below.
        /// </summary>
        private static string SettingConfigPath;
        private static string DeviceConfigPath;
        private static string HistroyConfigPath;

        /// <summary>
        /// The list is shared by the whole process; every Add, Remove, Edit and Clear method
        /// changes it and then saves it.
        /// </summary>
        private static List<TrustDevice> _TrustDevices;
        public static List<TrustDevice> TrustDevices
        {
            get { return _TrustDevices; }
            set { _TrustDevices = value; }
        }

        private static List<HistroyDevice> _HistroyDevices;
        public static List<HistroyDevice> HistroyDevices
        {
            get { return _HistroyDevices; }
            set { _HistroyDevices = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        static MySetting()
        {
            // The paths must be assigned before GetDeviceConfig and GetHistroyConfig run, because
            // both read through these fields.
            SettingConfigPath = Path.Combine(Folder.DocumentFolder, "Setting.ini");
            DeviceConfigPath = Path.Combine(Folder.DocumentFolder, "Device.ini");
            HistroyConfigPath = Path.Combine(Folder.DocumentFolder, "Histroy.ini");

            TrustDevices = GetDeviceConfig();
            HistroyDevices = GetHistroyConfig();
        }

        #region Device

        /// <summary>
        /// 获取信任设备列表
        /// </summary>
        /// <returns></returns>
        public static List<TrustDevice> GetDeviceConfig()
        {
            List<TrustDevice> devices = new List<TrustDevice>();
            // If the key is missing or empty, the method returns an empty list and never attempts
            // decryption.
            string jsonListString = quameVik.CoreModule.IniHelper.GetValue<string>("Android", "TrustDevices", "", DeviceConfigPath, 10000);
            if (!string.IsNullOrEmpty(jsonListString))
            {
                // The stored value is DES ciphertext; an empty result after decryption also leads
                // to an empty list.
                jsonListString = quameVik.CoreFoundation.Common.DecryptDES(jsonListString, quameVik.CoreFoundation.Common.RgbKeyString, quameVik.CoreFoundation.Common.RgbKeyString);
                if (!string.IsNullOrEmpty(jsonListString))
                {
                    foreach (string jsonString in quameVik.CoreModule.IniHelper.GetValueAsArray(jsonListString, true))
                    {
                        // Each entry is parsed in the "UniqueId<-0->Name" form. An entry without
                        // two non-empty parts is still added, with both fields left null.
                        devices.Add(new TrustDevice(jsonString));
                    }
                }
            }
            return devices;
        }

        /// <summary>
        /// 将信任设备列表保存到文件中
        /// </summary>
        private static void SaveTrustDevicesToIniFile()
        {
            // Entries are written in list order, so the newest-first order from TrustDevicesAdd
            // survives a reload.
            List<string> DeviceConfigItems = new List<string>();

            foreach (TrustDevice device in MySetting.TrustDevices)
            {
                DeviceConfigItems.Add(device.DeviceJson);
            }
            // Two devices A/Phone and B/Tab are joined to "A<-0->Phone<-1->B<-0->Tab" before
            // encryption. An empty list encrypts and writes the empty string.
            string DeviceString = quameVik.CoreFoundation.Common.EncryptDES(string.Join("<-1->", DeviceConfigItems.ToArray()), CoreFoundation.Common.RgbKeyString, CoreFoundation.Common.RgbKeyString);
            quameVik.CoreModule.IniHelper.SetValue("Android", "TrustDevices", DeviceString, DeviceConfigPath);
        }

        /// <summary>
        /// 添加到本机可信任的Android设备
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <param name="name"></param>
        public static void TrustDevicesAdd(string uniqueId, string name)
        {
            // A UniqueId that is already trusted is left as it is: its name is not updated and
            // nothing is saved.
            TrustDevice device = TrustDevices.FirstOrDefault(f => f.UniqueId == uniqueId);
            if (device != null)
            {
                return;
            }

            // New devices go in at index 0, so the list runs from most recently added to oldest.
            TrustDevices.Insert(0, new TrustDevice()
            {
                UniqueId = uniqueId,
                Name = name,
            });
            SaveTrustDevicesToIniFile();
        }

        /// <summary>
        /// 从本机可信任的Android删除设备
        /// </summary>
        /// <param name="uniqueId"></param>
        public static void TrustDevicesRemove(string uniqueId)
        {
            // Every entry with the id is removed, and the file is rewritten even when nothing
            // matched.
            TrustDevices.RemoveAll(r => r.UniqueId == uniqueId);
            SaveTrustDevicesToIniFile();
        }

        /// <summary>
        /// 编辑备注名时保存
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <param name="name"></param>
        public static void TrustDevicesEdit(string uniqueId, string name)
        {
            TrustDevice device = TrustDevices.FirstOrDefault(r => r.UniqueId == uniqueId);
            // The first device with this UniqueId is renamed in place, and the list is then saved
            // again.
            device.Name = name;
            SaveTrustDevicesToIniFile();
        }

        /// <summary>
        /// 清除文件
        /// </summary>
        public static void TrustDevicesClear()
        {
            // The key is rewritten with the encryption of an empty join; the file itself is kept.
            TrustDevices.Clear();
            SaveTrustDevicesToIniFile();
        }

        #endregion

        #region Histroy

        /// <summary>
        /// 获取历史设备列表
        /// </summary>
        /// <returns></returns>
        public static List<HistroyDevice> GetHistroyConfig()
        {
            List<HistroyDevice> histroys = new List<HistroyDevice>();
            // This mirrors GetDeviceConfig, but reads the "Histroys" key from Histroy.ini.
            string jsonListString = quameVik.CoreModule.IniHelper.GetValue<string>("Android", "Histroys", "", HistroyConfigPath, 10000);
            if (!string.IsNullOrEmpty(jsonListString))
            {
                jsonListString = quameVik.CoreFoundation.Common.DecryptDES(jsonListString, quameVik.CoreFoundation.Common.RgbKeyString, quameVik.CoreFoundation.Common.RgbKeyString);
                if (!string.IsNullOrEmpty(jsonListString))
                {
                    foreach (string jsonString in quameVik.CoreModule.IniHelper.GetValueAsArray(jsonListString, true))
                    {
                        // Each entry is parsed in the "Code<-0->Name" form; an entry without two
                        // non-empty parts keeps null fields.
                        histroys.Add(new HistroyDevice(jsonString));
                    }
                }
            }
            return histroys;
        }

        /// <summary>
        /// 将历史设备列表保存到文件
        /// </summary>
        private static void SaveHistroyToIniFile()
        {
            List<string> HistroyConfigItems = new List<string>();

            foreach (HistroyDevice device in MySetting.HistroyDevices)
            {
                HistroyConfigItems.Add(device.DeviceJson);
            }
            // The format is the same as for the trusted list: entries joined with "<-1->", then
            // DES-encrypted.
            string DeviceString = quameVik.CoreFoundation.Common.EncryptDES(string.Join("<-1->", HistroyConfigItems.ToArray()), CoreFoundation.Common.RgbKeyString, CoreFoundation.Common.RgbKeyString);
            quameVik.CoreModule.IniHelper.SetValue("Android", "Histroys", DeviceString, HistroyConfigPath);
        }

        /// <summary>
        /// 添加到历史设备名称时
        /// </summary>
        /// <param name="code"></param>
        /// <param name="name"></param>
        public static void HistroyDevicesAdd(string code, string name)
        {
            // The history list acts as a most-recent-first list keyed by Code.
            HistroyDevice device = HistroyDevices.FirstOrDefault(f => f.Code == code);
            if (device != null)
            {
                // An existing entry is moved to the front rather than duplicated, and it keeps its
                // old Name; the name argument is used only for new entries.
                HistroyDevices.Remove(device);
            }
            else
            {
                device = new HistroyDevice()
                {
                    Code = code,
                    Name = name,
                };
            }

            // Adding Y to [X, Y, Z] gives [Y, X, Z]; adding W gives [W, X, Y, Z].
            HistroyDevices.Insert(0, device);
            SaveHistroyToIniFile();
        }

        /// <summary>
        /// 从本机历史连接删除设备
        /// </summary>
        /// <param name="code"></param>
        public static void HistroyDevicesRemove(string code)
        {
            // All entries with the code are removed, and the file is saved even when none matched.
            HistroyDevices.RemoveAll(r => r.Code == code);
            SaveHistroyToIniFile();
        }

        /// <summary>
        /// 编辑备注名时保存
        /// </summary>
        /// <param name="code"></param>
        /// <param name="name"></param>
        public static void HistroyDevicesEdit(string code, string name)
        {
            HistroyDevice device = HistroyDevices.FirstOrDefault(r => r.Code == code);
            // The first entry with this Code is renamed in place before the list is saved.
            device.Name = name;
            SaveHistroyToIniFile();
        }

        /// <summary>
        /// 清除文件
        /// </summary>
        public static void HistroyDevicesClear()
        {
            HistroyDevices.Clear();
            // As with the trusted list, clearing writes an encrypted empty value instead of
            // deleting the file.
            SaveHistroyToIniFile();
        }

        /// <summary>
        /// 获取最后一次推送的消息ID
        /// </summary>
        /// <param name="strUserID"></param>
        /// <returns></returns>
        public static long GetLastPushMid(string strUserID)
        {
            long result = 0;
            // A null or empty user id returns 0 without touching the ini file.
            if (!string.IsNullOrEmpty(strUserID))
            {
                // The ini key is the user id AES-encrypted to hex, so the key must be built the
                // same way here and in SetLastPushMid for a stored value to be found.
                string enUserID = AES.EncryptToHexString(strUserID, null, null);
                string strMid = IniClass.GetIniSectionKey("LastPushMid", enUserID, SettingConfigPath);
                if (!string.IsNullOrEmpty(strMid))
                {
                    // A missing value leaves the result at 0.
                    result = Common.GetLong(strMid);
                }
            }
            return result;
        }

        public static void SetLastPushMid(string strUserID, long value)
        {
            string enUserID = AES.EncryptToHexString(strUserID);
            // The value is stored as decimal text under the "LastPushMid" section of Setting.ini.
            IniClass.SetIniSectionKey("LastPushMid", enUserID, value.ToString(), SettingConfigPath);
        }

        #endregion

        #region 设置配置文件

        /// <summary>
        /// 是否显示了主屏
        /// </summary>
        public static int FirstScreen
        {
            get
            {
                int result = 0;
                // These flags live in Device.ini under the "Android" section, the same file that
                // holds the trusted-device list.
                string strValue = IniClass.GetIniSectionKey("Android", "FirstScreen", DeviceConfigPath);
                if (!string.IsNullOrEmpty(strValue))
                {
                    // int.TryParse sets result to 0 when it fails, so non-numeric text reads as 0.
                    int.TryParse(strValue, out result);
                }
                return result;
            }
            set
            {
                // The setter writes -1 as 0, so reading back never returns -1 from this path.
                if (value == -1)
                {
                    value = 0;
                }
                IniClass.SetIniSectionKey("Android", "FirstScreen", value.ToString(), DeviceConfigPath);
            }
        }

        /// <summary>
        /// 语音连接状态
        /// </summary>
        public static int VoiceStatus
        {
            get
            {
                int result = 0;
                string strValue = IniClass.GetIniSectionKey("Android", "VoiceStatus", DeviceConfigPath);
                if (!string.IsNullOrEmpty(strValue))
                {
                    int.TryParse(strValue, out result);
                }
                return result;
            }
            set
            {
                // As in FirstScreen, -1 is stored as 0.
                if (value == -1)
                {
                    value = 0;
                }
                IniClass.SetIniSectionKey("Android", "VoiceStatus", value.ToString(), DeviceConfigPath);
            }
        }

        /// <summary>
        /// 发送至安卓端麦克
        /// </summary>
        public static int SendMicrophoneStatus
        {
            get
            {
                int result = 0;
                string strValue = IniClass.GetIniSectionKey("Android", "SendMicrophoneStatus", DeviceConfigPath);
                if (!string.IsNullOrEmpty(strValue))
                {
                    int.TryParse(strValue, out result);
                }
                return result;
            }
            set
            {
                // As in FirstScreen, -1 is stored as 0.
                if (value == -1)
                {
                    value = 0;
                }
                IniClass.SetIniSectionKey("Android", "SendMicrophoneStatus", value.ToString(), DeviceConfigPath);
            }
        }

        /// <summary>
        /// 接收安卓端麦克
        /// </summary>
        public static int ReceMicrophoneStatus
        {
            get
            {
                int result = 0;
                string strValue = IniClass.GetIniSectionKey("Android", "ReceMicrophoneStatus", DeviceConfigPath);
                if (!string.IsNullOrEmpty(strValue))
                {
                    int.TryParse(strValue, out result);
                }
                return result;
            }
            set
            {
                // As in FirstScreen, -1 is stored as 0.
                if (value == -1)
                {
                    value = 0;
                }
                IniClass.SetIniSectionKey("Android", "ReceMicrophoneStatus", value.ToString(), DeviceConfigPath);
            }
        }

        /// <summary>
        /// 截屏FPS
        /// </summary>
        public static int StreamingFPS
        {
            get
            {
                // A missing key gives 15, but text that is present and non-numeric gives 0,
                // because TryParse overwrites result on failure.
                int result = 15;
                string strValue = IniClass.GetIniSectionKey("Android", "StreamingFPS", DeviceConfigPath);
                if (!string.IsNullOrEmpty(strValue))
                {
                    int.TryParse(strValue, out result);
                }
                return result;
            }
            set
            {
                // Unlike the status flags, any value, including -1, is written unchanged.
                IniClass.SetIniSectionKey("Android", "StreamingFPS", value.ToString(), DeviceConfigPath);
            }
        }

        /// <summary>
        /// 截屏质量
        /// </summary>
        public static int StreamingQuality
        {
            get
            {
                // The default is 2 only when the key is missing; unparsable text reads as 0.
                int result = 2;
                string strValue = IniClass.GetIniSectionKey("Android", "StreamingQuality", DeviceConfigPath);
                if (!string.IsNullOrEmpty(strValue))
                {
                    int.TryParse(strValue, out result);
                }
                return result;
            }
            set
            {
                IniClass.SetIniSectionKey("Android", "StreamingQuality", value.ToString(), DeviceConfigPath);
            }
        }

        #endregion

        #region TrustDevice 本机已经添加信任的设备

        /// <summary>
        /// This is one trusted device: an id plus a display name, kept as a single
        /// "&lt;-0-&gt;"-joined string in the encrypted list.
        /// </summary>
        public class TrustDevice
        {
            private string _UniqueId;
            public string UniqueId
            {
                get { return _UniqueId; }
                set { _UniqueId = value; }
            }

            private string _Name;
            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }

            public string DeviceJson
            {
                // This text is what SaveTrustDevicesToIniFile joins, and what the string
                // constructor parses back.
                get { return this.UniqueId + "<-0->" + this.Name; }
            }

            public TrustDevice()
            {
            }

            public TrustDevice(string deviceJson)
            {
                // "A<-0->Phone" splits to ["A", "Phone"]. "A<-0->" splits to ["A"] because empty
                // parts are dropped, so both fields stay null. Any parts after the second are
                // ignored.
                string[] keys = deviceJson.Split(new string[] { "<-0->" }, StringSplitOptions.RemoveEmptyEntries);
                if (keys.Count() >= 2)
                {
                    this.UniqueId = keys[0];
                    this.Name = keys[1];
                }
            }
        }

        #endregion

        #region HistroyDevice 历史连接过的设备

        /// <summary>
        /// This is one previously connected device: a Code plus a display name, stored in the same
        /// form as TrustDevice.
        /// </summary>
        public class HistroyDevice
        {
            private string _Code;
            public string Code
            {
                get { return _Code; }
                set { _Code = value; }
            }

            private string _Name;
            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }

            public string DeviceJson
            {
                get { return this.Code + "<-0->" + this.Name; }
            }

            public HistroyDevice()
            {
            }

            public HistroyDevice(string histroyJson)
            {
                // Parsing works as in TrustDevice: empty parts are dropped, and fewer than two
                // parts leave Code and Name null.
                string[] keys = histroyJson.Split(new string[] { "<-0->" }, StringSplitOptions.RemoveEmptyEntries);
                if (keys.Count() >= 2)
                {
                    this.Code = keys[0];
                    this.Name = keys[1];
                }
            }
        }

        #endregion
    }
}
