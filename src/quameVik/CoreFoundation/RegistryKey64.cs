using Microsoft.Win32;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Windows' registry, opened in its 32-bit or 64-bit view. macOS has no registry: no key
    /// opens (OpenKey gives null), Load gives the default and Save stores nothing, which the
    /// callers treat as a key that is not there.
    /// </summary>
    public class RegistryKey64
    {
        /// <summary>
        /// The registry view flags of RegOpenKeyEx.
        /// </summary>
        public enum RegWow64Options
        {
            None = 0,
            KEY_WOW64_64KEY = 0x0100,
            KEY_WOW64_32KEY = 0x0200
        }

        private RegistryKey64()
        {
        }

        public static RegistryKey64 OpenKey(RegistryHive hive, string keyName, bool writable, RegWow64Options options)
        {
            return null;
        }

        public static T Load<T>(RegistryHive hive, string keyName, string valueName, T defaultValue, RegWow64Options options)
        {
            return defaultValue;
        }

        public static bool Save<T>(RegistryHive hive, string keyName, string valueName, T value, RegWow64Options options)
        {
            return false;
        }

        public string[] GetSubKeyNames()
        {
            return new string[0];
        }

        public RegistryKey64 OpenSubKey(string name)
        {
            return null;
        }

        public object GetValue(string name)
        {
            return null;
        }
    }
}
