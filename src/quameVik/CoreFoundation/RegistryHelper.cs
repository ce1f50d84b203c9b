/*
 * Static wrappers that read, write and delete Windows registry values and keys through
 * RegistryKey64, plus a scan of installed .NET Framework versions. Each method picks the 64-bit
 * registry view on a 64-bit operating system and the default view otherwise, opens the key at
 * pathName under the given hive and performs one operation on it. Failures are absorbed: readers
 * return null or what they have gathered so far, writers return silently, and some paths log
 * through Utility.LogException. GetFramworkVersion walks the NDP subkeys and returns one
 * DotnetVersionInfo per entry that passes its Install and SP checks.
 */
using System;

using quameVik.CoreFoundation;
using Microsoft.Win32;
using System.Collections.Generic;

namespace quameVik.CoreFoundation
{
    public class RegistryHelper
    {
        /// <summary>
        /// Returns null when the key is missing, the value is absent or an exception occurs. The
        /// read uses hReg and the same view as the writers.
        /// </summary>
        public static object GetRegister(RegistryHive hReg, string pathName, string keyName)
        {
            Object text = null;
            try
            {
                RegistryKey64.RegWow64Options options = RegistryKey64.RegWow64Options.None;
                if (RegistryKey64.Is64BitOperatingSystem())
                {
                    // On a 64-bit system this flag makes a 32-bit process see the native 64-bit
                    // view rather than the redirected one, so reads and writes meet the same keys
                    // whatever the process bitness.
                    options = RegistryKey64.RegWow64Options.KEY_WOW64_64KEY;
                }
                // Opened read-only; a null key is handled by leaving text null rather than
                // throwing.
                RegistryKey64 registryKey64 = RegistryKey64.OpenKey(hReg, pathName, false, options);
                if (registryKey64 != null)
                {
                    text = registryKey64.GetValue(keyName);
                    registryKey64.Close();
                }
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "Get Register From Id error.");
            }
            return text;
        }


        /// <summary>
        /// Opens the key writable; if OpenKey returns null nothing is written, and every exception
        /// is swallowed without logging, so callers get no sign of failure.
        /// </summary>
        public static void SetRegister(RegistryHive hReg, string pathName, string keyName, Object objValue)
        {
            try
            {
                RegistryKey64 registryKey64 = null;
                if (RegistryKey64.Is64BitOperatingSystem())
                {
                    registryKey64 = RegistryKey64.OpenKey(hReg, pathName, true, RegistryKey64.RegWow64Options.KEY_WOW64_64KEY);
                }
                else
                {
                    registryKey64 = RegistryKey64.OpenKey(hReg, pathName, true, RegistryKey64.RegWow64Options.None);
                }

                if (registryKey64 != null)
                {
                    registryKey64.SetValue(keyName, objValue);
                    registryKey64.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes a single value under pathName, not the key itself; any exception is swallowed
        /// without logging.
        /// </summary>
        public static void DeleteRegister(RegistryHive hReg, string pathName, string keyName)
        {
            try
            {
                RegistryKey64 registryKey64 = null;
                if (RegistryKey64.Is64BitOperatingSystem())
                {
                    registryKey64 = RegistryKey64.OpenKey(hReg, pathName, true, RegistryKey64.RegWow64Options.KEY_WOW64_64KEY);
                }
                else
                {
                    registryKey64 = RegistryKey64.OpenKey(hReg, pathName, true, RegistryKey64.RegWow64Options.None);
                }

                if (registryKey64 != null)
                {
                    registryKey64.DeleteValue(keyName);

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes subKeyName beneath pathName; any exception is swallowed without logging.
        /// </summary>
        public static void DeleteSubKey(RegistryHive hReg, string pathName, string subKeyName)
        {
            try
            {

                RegistryKey64 registryKey64 = null;
                if (RegistryKey64.Is64BitOperatingSystem())
                {
                    registryKey64 = RegistryKey64.OpenKey(hReg, pathName, true, RegistryKey64.RegWow64Options.KEY_WOW64_64KEY);
                }
                else
                {
                    registryKey64 = RegistryKey64.OpenKey(hReg, pathName, true, RegistryKey64.RegWow64Options.None);
                }

                if (registryKey64 != null)
                {
                    registryKey64.DeleteSubKey(subKeyName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens pathName writable and creates subKeyName under it; unlike the other writers, an
        /// exception here is logged.
        /// </summary>
        public static void CreateSubKey(RegistryHive hReg, string pathName, string subKeyName)
        {
            try
            {

                RegistryKey64 registryKey64 = null;
                if (RegistryKey64.Is64BitOperatingSystem())
                {
                    registryKey64 = RegistryKey64.OpenKey(hReg, pathName, true, RegistryKey64.RegWow64Options.KEY_WOW64_64KEY);
                }
                else
                {
                    registryKey64 = RegistryKey64.OpenKey(hReg, pathName, true, RegistryKey64.RegWow64Options.None);
                }

                if (registryKey64 != null)
                {
                    registryKey64.CreateSubKey(subKeyName, true);
                    registryKey64.Close();
                }
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "Error CreateSubKey ");
            }
        }
        /// <summary>
        /// Reads SOFTWARE\Microsoft\NET Framework Setup\NDP under HKLM with the same view choice as
        /// the other methods, also echoing what it finds to the console.
        /// </summary>
        public static System.Collections.Generic.List<DotnetVersionInfo> GetFramworkVersion()
        {
            List<DotnetVersionInfo> ret = new List<DotnetVersionInfo>();

            try
            {
                RegistryKey64.RegWow64Options options = RegistryKey64.RegWow64Options.None;
                if (RegistryKey64.Is64BitOperatingSystem())
                {
                    options = RegistryKey64.RegWow64Options.KEY_WOW64_64KEY;
                }
                // If OpenKey returns null here, the GetSubKeyNames call throws, and the catch logs
                // it and returns an empty list.
                using (RegistryKey64 ndpKey = RegistryKey64.OpenKey(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\", false, options))
                {
                    foreach (string adp in ndpKey.GetSubKeyNames())
                    {

                        // Only subkeys whose names start with a lowercase "v", such as "v3.5" or
                        // "v4", are examined; all others are skipped.
                        if (adp.StartsWith("v"))
                        {
                            RegistryKey64 OpenedKey = ndpKey.OpenSubKey(adp);
                            // The cast throws if Version is stored as a non-string type, which
                            // ends the whole scan in the catch with the entries gathered so far.
                            string name = (string)OpenedKey.GetValue("Version", "");
                            string sp = OpenedKey.GetValue("SP", "").ToString();
                            string install = OpenedKey.GetValue("Install", "").ToString();

                            // No Install value adds the entry whatever its SP; Install = "1" adds
                            // it only with a non-empty SP; any other value, e.g. "0", adds nothing
                            // at this level. Example: v3.5 with Install "1" and SP "1" becomes
                            // Name "v3.5", ServicePack "1".
                            if (install == "")
                            {
                                DotnetVersionInfo dvi = new DotnetVersionInfo();
                                dvi.Name = adp;
                                dvi.Version = name;
                                dvi.ServicePack = sp;
                                ret.Add(dvi);

                                System.Console.WriteLine(adp + "  " + name);
                            }
                            else if (sp != "" && install == "1")
                            {
                                DotnetVersionInfo dvi = new DotnetVersionInfo();
                                dvi.Name = adp;
                                dvi.Version = name;
                                dvi.ServicePack = sp;
                                ret.Add(dvi);

                                System.Console.WriteLine(adp + "  " + name + "  SP" + sp);
                            }

                            // A key with no Version of its own, such as v4 holding Client and Full
                            // subkeys, is searched one level down. If it also had no Install value
                            // it was already added above, so the list can hold both "v4" with an
                            // empty Version and "v4\Full".
                            if (name == "")
                            {
                                foreach (string subKey in OpenedKey.GetSubKeyNames())
                                {
                                    RegistryKey64 subOpenedKey = OpenedKey.OpenSubKey(subKey);

                                    name = (string)subOpenedKey.GetValue("Version", "");
                                    if (name != "")
                                        sp = subOpenedKey.GetValue("SP", "").ToString();


                                    install = subOpenedKey.GetValue("Install", "").ToString();
                                    // At this level an entry without Install is only printed, not
                                    // added, the opposite of the parent level.
                                    if (install == "")
                                    {
                                        System.Console.WriteLine(adp + "  " + name);
                                    }
                                    else if (sp != "" && install == "1")
                                    {
                                        DotnetVersionInfo dvi = new DotnetVersionInfo();
                                        dvi.Name = string.Format("{0}\\{1}", adp, subKey);
                                        dvi.Version = name;
                                        dvi.ServicePack = sp;
                                        ret.Add(dvi);

                                        System.Console.WriteLine("  " + subKey + "  " + name + "  SP" + sp);
                                    }
                                    else if (install == "1")
                                    {
                                        DotnetVersionInfo dvi = new DotnetVersionInfo();
                                        dvi.Name = string.Format("{0}\\{1}", adp, subKey);
                                        dvi.Version = name;
                                        dvi.ServicePack = sp;
                                        ret.Add(dvi);

                                        System.Console.WriteLine("  " + subKey + "  " + name);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), " RegistryHelper GetFramworkVersion " );

            }


            // Returns whatever was collected before any exception stopped the scan.
            return ret;


        }
    }

    /// <summary>
    /// Fields start empty rather than null; Name is the path relative to NDP, such as "v3.5" or
    /// "v4\Full".
    /// </summary>
    public class DotnetVersionInfo
    {
        public string Name = string.Empty;
        public string Version = string.Empty;
        public string ServicePack = string.Empty;
    }
}
