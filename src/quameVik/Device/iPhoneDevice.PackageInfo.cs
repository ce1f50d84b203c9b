/*
 * Builds and refreshes per-app FileSharingPackageInfo records, keyed by identifier, from nested
 * dictionaries of app attributes read from a connected device.
 * ConvertInstallationProxyDetailToPackageInfo creates the records.
 * UpdateInstallationProxyBrowseToPackageInfo and
 * ConvertMortInstallationProxyBrowseToFileSharingPackageInfo then update records that already
 * exist in a map: the first refreshes disk usage, and the second adds store metadata parsed from
 * embedded XML property-list bytes. InstalledApplicationsDetail runs those updates against the
 * shared installedApps map under appsBrowseLock, each browse at most once, and filters the result
 * by application type. UpdateFileSharingPackageInfo fills one record's metadata, either by copying
 * it from installedApps or, on lower device versions, by downloading and parsing a metadata file
 * over an AFC handle.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

using Framework;
using ClearApp;
using quameVik.Android;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB
    {
        /// <summary>
        /// 返回传入数据已经完整安装的文件共享应用
        /// </summary>
        /// <param name="data">详细的原始数据</param>
        /// <returns>已经处理的</returns>
        private Dictionary<string, FileSharingPackageInfo> ConvertInstallationProxyDetailToPackageInfo(Dictionary<object, object> data)
        {
            // A null input gives null rather than an empty map, so callers must check for both.
            if (data == null)
            {
                return null;
            }

            // The try below covers the whole loop, so an exception on one entry ends the loop, and
            // the records added before it are still returned.
            Dictionary<string, FileSharingPackageInfo> map = new Dictionary<string, FileSharingPackageInfo>();
            try
            {
                foreach (KeyValuePair<object, object> kvp in data)
                {
                    // Entries with a null key or a null value are skipped without creating a
                    // record.
                    if (kvp.Key != null && kvp.Value != null)
                    {
                        FileSharingPackageInfo info = new FileSharingPackageInfo();

                        // The key's string form becomes the Identifier, which is also the map key
                        // used at the end of the loop.
                        info.Identifier = kvp.Key.ToString();
                        // A value that is not a Dictionary<object, object> throws here, and the
                        // outer catch then ends processing of all remaining entries.
                        Dictionary<object, object> v = (Dictionary<object, object>)kvp.Value;

                        if (v.ContainsKey((Welmero._t("ApplicationType"))))
                        {
                            // PackageType uses a case-insensitive test: "User" or "user" gives
                            // PackageType.User, and any other text, such as "System", gives
                            // PackageType.System.
                            string tempString = v[Welmero._t("ApplicationType")].ToString();
                            info.PackageType = tempString.ToLower() == "user" ? PackageType.User : PackageType.System;

                            try
                            {
                                // Enum.Parse is case-sensitive. When the text matches no
                                // ApplicationType member, the failure is logged and
                                // ApplicationType keeps its earlier value, while PackageType above
                                // is already set.
                                info.ApplicationType = (ApplicationType)Enum.Parse(typeof(ApplicationType), tempString);
                            }
                            catch (System.Exception e1)
                            {
                                Common.LogException(tempString + " is Enum parse failure: " + e1.ToString(), Welmero._t("Invoke_DetailToPackageInfo"));
                            }
                        }

                        // The Version text is always stored, but it becomes AppleVersion only when
                        // it contains a dot. For example, "1.2.3" sets both fields, while "45"
                        // sets only Version.
                        if (v.ContainsKey(Welmero._t("Version")))
                        {
                            try
                            {
                                string temp = v[Welmero._t("Version")].ToString();
                                if (temp.Contains("."))
                                {
                                    info.AppleVersion = temp;
                                }

                                info.Version = temp;
                            }
                            catch
                            {
                            }
                        }

                        // CFBundleVersion is read before the fallback below, so it is stored
                        // whatever the result of that fallback.
                        if (v.ContainsKey((Welmero._t("CFBundleVersion"))))
                        {
                            info.CFBundleVersion = v[Welmero._t("CFBundleVersion")].ToString();
                        }

                        // This is a fallback for when Version gave no dotted value. With Version
                        // "45" and CFBundleVersion "2.1", AppleVersion becomes "2.1" and Version
                        // stays "45". Version takes CFBundleVersion only when Version is still
                        // empty. Any exception in this block is swallowed and leaves the fields
                        // unchanged.
                        if (string.IsNullOrEmpty(info.AppleVersion) && v.ContainsKey((Welmero._t("CFBundleVersion"))))
                        {
                            try
                            {
                                string temp = v[Welmero._t("CFBundleVersion")].ToString();
                                if (temp.Contains("."))
                                {
                                    info.AppleVersion = temp;
                                }

                                if (info.Version.Length == 0)
                                {
                                    info.Version = temp;
                                }
                            }
                            catch
                            {
                            }
                        }

                        if (v.ContainsKey((Welmero._t("CFBundleDisplayName"))))
                        {
                            info.DisplayName = v[Welmero._t("CFBundleDisplayName")].ToString();
                        }

                        if (v.ContainsKey((Welmero._t("CFBundleName"))))
                        {
                            info.Name = v[Welmero._t("CFBundleName")].ToString();
                        }

                        // Name falls back to DisplayName, so an app that has only a display name
                        // still gets a record.
                        if (string.IsNullOrEmpty(info.Name) && !string.IsNullOrEmpty(info.DisplayName))
                        {
                            info.Name = info.DisplayName;
                        }

                        // An entry that still has no name is dropped from the map here, before any
                        // later field is read.
                        if (string.IsNullOrEmpty(info.Name))
                        {
                            continue;
                        }

                        if (v.ContainsKey((Welmero._t("MinimumOSVersion"))))
                        {
                            info.MinimumOSVersion = v[Welmero._t("MinimumOSVersion")].ToString();
                        }

                        if (v.ContainsKey((Welmero._t("ItemId"))))
                        {
                            info.ItemId = v[Welmero._t("ItemId")].ToString();
                        }

                        // StaticDiskUsage fills AppDocomentDiskUsage and DynamicDiskUsage fills
                        // AppDiskUsage. A value that Convert.ToInt64 cannot convert throws into
                        // the outer catch, which ends the loop.
                        if (v.ContainsKey((Welmero._t("StaticDiskUsage"))))
                        {
                            info.AppDocomentDiskUsage = Convert.ToInt64(v[Welmero._t("StaticDiskUsage")]);
                        }

                        if (v.ContainsKey((Welmero._t("DynamicDiskUsage"))))
                        {
                            info.AppDiskUsage = Convert.ToInt64(v[Welmero._t("DynamicDiskUsage")]);
                        }

                        if (v.ContainsKey((Welmero._t("UIFileSharingEnabled"))))
                        {
                            object obj = v[Welmero._t("UIFileSharingEnabled")];
                            // A boolean is taken as it is. A string counts as true when it matches
                            // either Welmero._t value, ignoring case. Any other type leaves
                            // UIFileSharingEnabled unchanged.
                            if (obj is bool)
                            {
                                info.UIFileSharingEnabled = Convert.ToBoolean(obj);
                            }
                            else if (obj is string)
                            {
                                info.UIFileSharingEnabled = Convert.ToBoolean(string.Compare(obj.ToString(), Welmero._t("YES"), true) == 0 || string.Compare(obj.ToString(), Welmero._t("Yes"), true) == 0);
                            }
                        }

                        if (v.ContainsKey((Welmero._t("Path"))))
                        {
                            info.ApplicationPath = v[Welmero._t("Path")].ToString();
                        }

                        if (v.ContainsKey((Welmero._t("Container"))))
                        {
                            info.ContainerPath = v[Welmero._t("Container")].ToString();
                        }

                        if (v.ContainsKey((Welmero._t("UIDeviceFamily"))))
                        {
                            object temp = v[Welmero._t("UIDeviceFamily")];
                            // The check accepts any array type, since the runtime type is always
                            // a derived one. Two families give iPhoneAndiPad. A single family of 2 gives
                            // iPad, and any other array gives iPhone. For example, [1, 2] gives
                            // iPhoneAndiPad, [2] gives iPad and [1] gives iPhone.
                            if (temp is Array)
                            {
                                Array families = temp as Array;
                                if (families.Length == 2)
                                {
                                    info.UIDeviceFamily = UIDeviceFamily.iPhoneAndiPad;
                                }
                                else if (families.Length == 1 && Convert.ToInt64(families.GetValue(0)) == 2L)
                                {
                                    info.UIDeviceFamily = UIDeviceFamily.iPad;
                                }
                                else
                                {
                                    info.UIDeviceFamily = UIDeviceFamily.iPhone;
                                }
                            }
                            else if (temp.GetType() == typeof(UIDeviceFamily))
                            {
                                info.UIDeviceFamily = (UIDeviceFamily)temp;
                            }
                        }

                        if (v.ContainsKey((Welmero._t("DVDSID"))))
                        {
                            info.ApplicationDSID = v[Welmero._t("DVDSID")].ToString();
                        }

                        if (v.ContainsKey(Welmero._t("SignerIdentity")))
                        {
                            info.CosignedName = v[Welmero._t("SignerIdentity")].ToString();
                        }

                        // Signer classification happens only when VersionNumber is at least 700.
                        // On lower versions CrackedInfo keeps its earlier value.
                        if (this.VersionNumber >= 700)
                        {
                            // UnCraked needs an exact, case-sensitive match of the signer name and
                            // a non-empty ApplicationDSID. Otherwise the prefix checks below are
                            // tried in order, the first match wins, and Craked is the catch-all.
                            if (string.Compare(info.CosignedName, "Apple iPhone OS Application Signing") == 0 && info.ApplicationDSID.Length > 0)
                            {
                                info.CrackedInfo = CrakedInfo.UnCraked;
                            }
                            else
                            {
                                if (info.CosignedName.StartsWith(Welmero._t("iPhone Distribution")))
                                {
                                    info.CrackedInfo = CrakedInfo.Personal;
                                }
                                else if (info.CosignedName.StartsWith(Welmero._t("iPhone Developer")))
                                {
                                    info.CrackedInfo = CrakedInfo.Enterprise;
                                }
                                else
                                {
                                    info.CrackedInfo = CrakedInfo.Craked;
                                }
                            }
                        }

                        if (v.ContainsKey((Welmero._t("CFBundleURLTypes"))))
                        {
                            try
                            {
                                // appendComma becomes true at the first scheme when UrlSchemes is
                                // still empty, and it then stays true, so every later scheme in
                                // the array is appended too. If UrlSchemes already holds text when
                                // the loop starts, no array scheme is added.
                                bool appendComma = false;

                                // Each element is cast to a dictionary, and a null element skips
                                // the check below. An element that is not a dictionary throws into
                                // the catch at the end, which keeps whatever UrlSchemes holds at
                                // that point.
                                foreach (Dictionary<object, object> item in (IEnumerable)v[Welmero._t("CFBundleURLTypes")])
                                {
                                    if (item != null && item.ContainsKey(Welmero._t("CFBundleURLSchemes")))
                                    {
                                        if (item[Welmero._t("CFBundleURLSchemes")] is Array)
                                        {
                                            foreach (string sc in (IEnumerable)item[Welmero._t("CFBundleURLSchemes")])
                                            {
                                                if (info.UrlSchemes.Length == 0)
                                                {
                                                    appendComma = true;
                                                }

                                                if (appendComma)
                                                {
                                                    // Each scheme is passed through the format string
                                                    // from Welmero._t("op_Addition") and concatenated,
                                                    // so the form of the list depends on that format.
                                                    info.UrlSchemes += string.Format(Welmero._t("op_Addition"), sc);
                                                }
                                            }
                                        }
                                        else if (item[Welmero._t("CFBundleURLSchemes")] is string)
                                        {
                                            info.UrlSchemes += string.Format(Welmero._t("op_Addition"), item[Welmero._t("CFBundleURLSchemes")].ToString());
                                        }

                                        // TrimEnd removes any trailing commas that the
                                        // concatenated pieces leave at the end of the list.
                                        info.UrlSchemes = info.UrlSchemes.TrimEnd(',');
                                        // Only the first URL-type entry that has a schemes key is
                                        // used. Later entries are ignored.
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Debug.Print(ex.ToString());
                            }
                        }

                        PackageInfoReader.InitTuiType(info, v);

                        // The indexer assignment replaces any earlier record with the same
                        // identifier string instead of throwing.
                        map[info.Identifier] = info;
                        // DoEvents processes pending Windows Forms messages once per record, so
                        // the UI keeps responding during a long conversion. It also lets other UI
                        // handlers run while this loop is in progress.
                        Application.DoEvents();
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.Print(e.ToString());
                // The partial map built before the exception is still returned below.
                Common.LogException(e.ToString(), Welmero._t("DetailToDataGridViewItemInfo"));
            }

            return map;
        }

        /// <summary>
        /// 修改info
        /// </summary>
        /// <param name="data">data</param>
        /// <param name="packages">res</param>
        private void UpdateInstallationProxyBrowseToPackageInfo(Dictionary<object, object> data, Dictionary<string, FileSharingPackageInfo> packages)
        {
            // Nothing is updated when either argument is null.
            if (data == null || packages == null)
            {
                return;
            }

            try
            {
                foreach (KeyValuePair<object, object> kvp in data)
                {
                    // Only identifiers already present in packages are updated, and no new records
                    // are added, so this method depends on an earlier conversion having filled the
                    // map.
                    if (kvp.Key != null && packages.ContainsKey(kvp.Key.ToString()))
                    {
                        FileSharingPackageInfo info = packages[kvp.Key.ToString()];
                        // The as cast yields null for a value that is not a dictionary. The
                        // ContainsKey call then throws into the catch below, which ends the loop.
                        Dictionary<object, object> v = kvp.Value as Dictionary<object, object>;
                        // These disk-usage values overwrite the ones set when the record was
                        // created.
                        if (v.ContainsKey(Welmero._t("StaticDiskUsage")))
                        {
                            info.AppDocomentDiskUsage = Convert.ToInt64(v[Welmero._t("StaticDiskUsage")]);
                        }

                        if (v.ContainsKey(Welmero._t("DynamicDiskUsage")))
                        {
                            info.AppDiskUsage = Convert.ToInt64(v[Welmero._t("DynamicDiskUsage")]);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.Print(e.ToString());
                Common.LogException(e.ToString(), Welmero._t("UpdateInstallationProxyBrowseToPackageInfo"));
            }
        }

        /// <summary>
        /// Parses each known app's SignerOverride bytes as an XML property list and copies store
        /// metadata from them into the existing record. Apps that have no such bytes, or that are
        /// not in packages, are left unchanged.
        /// </summary>
        private void ConvertMortInstallationProxyBrowseToFileSharingPackageInfo(Dictionary<object, object> data, Dictionary<string, FileSharingPackageInfo> packages)
        {
            if (data == null || packages == null)
            {
                return;
            }

            try
            {
                foreach (KeyValuePair<object, object> kvp in data)
                {
                    if (kvp.Key != null && packages.ContainsKey(kvp.Key.ToString()))
                    {
                        Dictionary<object, object> v = kvp.Value as Dictionary<object, object>;
                        if (v.ContainsKey(Welmero._t("SignerOverride")))
                        {
                            FileSharingPackageInfo info = packages[kvp.Key.ToString()];
                            // A direct cast: a value that is not a byte array throws into the
                            // catch below, which ends processing of the remaining apps.
                            byte[] obj = (byte[])v[Welmero._t("SignerOverride")];
                            if (obj != null && obj.Length > 0)
                            {
                                // The parsed property list must be a dictionary, or the cast
                                // throws. A null parse result leaves the record unchanged.
                                Dictionary<object, object> o = (Dictionary<object, object>)CoreFoundation.ManagedPropertyListFromXMLData(obj);
                                if (o != null)
                                {
                                    // The lower-case itemId key is preferred over ItemId, and
                                    // either one replaces the ItemId set during conversion.
                                    if (o.ContainsKey(Welmero._t("itemId")))
                                    {
                                        info.ItemId = o[Welmero._t("itemId")].ToString();
                                    }
                                    else if (o.ContainsKey(Welmero._t("ItemId")))
                                    {
                                        info.ItemId = o[Welmero._t("ItemId")].ToString();
                                    }
                                    // A top-level download-info value is taken as the AppleId text
                                    // directly. Otherwise the AppleId is read through the nested
                                    // iTunesMetadata, purchaserAppleID and appleId dictionaries.
                                    if (o.ContainsKey(Welmero._t("com_apple_iTunesStore_DownloadInfo")))
                                    {
                                        info.AppleId = o[Welmero._t("com_apple_iTunesStore_DownloadInfo")].ToString();
                                    }
                                    else if (o.ContainsKey(Welmero._t("iTunesMetadata")))
                                    {
                                        Dictionary<object, object> m = o[Welmero._t("iTunesMetadata")] as Dictionary<object, object>;
                                        if (m != null && m.ContainsKey(Welmero._t("purchaserAppleID")))
                                        {
                                            Dictionary<object, object> n = m[Welmero._t("purchaserAppleID")] as Dictionary<object, object>;
                                            if (n.ContainsKey(Welmero._t("appleId")))
                                            {
                                                info.AppleId = n[Welmero._t("appleId")].ToString();
                                            }
                                        }
                                    }

                                    if (o.ContainsKey(Welmero._t("storeFront")))
                                    {
                                        info.StoreId = o[Welmero._t("storeFront")].ToString();
                                    }

                                    if (o.ContainsKey(Welmero._t("softwareVersionExternalIdentifier")))
                                    {
                                        info.VersionId = Convert.ToInt64(o[Welmero._t("softwareVersionExternalIdentifier")]);
                                    }

                                    if (o.ContainsKey(Welmero._t("softwareIconNeedsShine")))
                                    {
                                        info.GenreId = o[Welmero._t("softwareIconNeedsShine")].ToString();
                                    }

                                    if (o.ContainsKey(Welmero._t("genre")))
                                    {
                                        info.Genre = o[Welmero._t("genre")].ToString();
                                    }

                                    if (o.ContainsKey(Welmero._t("kind")))
                                    {
                                        info.SoftwareType = o[Welmero._t("kind")].ToString();
                                    }

                                    if (!info.AppleId.Contains("@") || info.AppleId.Contains("dev-docs.i4.cn"))
                                    {
                                        info.AppleId = "";
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.Print(ex.ToString());
                Common.LogException(ex.ToString(), Welmero._t("LoadMetaDataInfo"));
            }
        }

        /// <summary>
        /// 更新指定包的metadata信息
        /// </summary>
        /// <param name="info">指定APP</param>
        public void UpdateFileSharingPackageInfo(FileSharingPackageInfo info)
        {
            // This overload neither forces a reload nor reads the install date.
            UpdateFileSharingPackageInfo(info, false, false);
        }

        /// <summary>
        /// 更新指定文件共享应用
        /// </summary>
        /// <param name="info">指定文件共享应用</param>
        /// <param name="blnReload">是否强制重新加载</param>
        public void UpdateFileSharingPackageInfo(FileSharingPackageInfo info, bool blnReload)
        {
            // This overload does not read the install date.
            UpdateFileSharingPackageInfo(info, blnReload, false);
        }

        /// <summary>
        /// 更新指定文件共享应用
        /// </summary>
        /// <param name="info">指定文件共享应用</param>
        /// <param name="blnReload">是否强制重新加载</param>
        /// <param name="blnGetInstallDate">是否重新获取指定应用的安装时间</param>
        public void UpdateFileSharingPackageInfo(FileSharingPackageInfo info, bool blnReload, bool blnGetInstallDate)
        {
            // The load block runs when a reload is forced, or when a User app has not loaded its
            // metadata yet. Other apps skip straight to the AppleId cleanup at the end.
            if (blnReload || (!info.HasLoadiTunesMetadata && info.ApplicationType == ApplicationType.User))
            {
                // hd can be filled here by the install-date step and then reused by the
                // lower-version branch below.
                IntPtr hd = IntPtr.Zero;
                bool afcFailed = false;

                if (blnGetInstallDate)
                {
                    string filePath = string.Empty;
                    // Jailbroken devices at version 830 or higher stat the app path through the
                    // default handle. Other devices stat the root of a per-app handle from
                    // GetAfcByFileSharing.
                    if (this.VersionNumber >= 830 && Jailbreaked)
                    {
                        filePath = info.ApplicationPath;
                        hd = this.DefaultAfcHandle;
                    }
                    else
                    {
                        filePath = "/";
                        hd = GetAfcByFileSharing(info.Identifier, HouseArrestType.Internal, false);
                    }

                    // Without a handle, all metadata loading below is skipped.
                    // HasLoadiTunesMetadata is still set at the end, so only a forced reload will
                    // try again.
                    if (hd == IntPtr.Zero)
                    {
                        afcFailed = true;
                    }
                    else
                    {
                        iPhoneFileInfo ifi = null;
                        // IsDirectory fills ifi through the ref parameter. When ifi is set, its
                        // birth time becomes LastModifyDate.
                        IsDirectory(hd, filePath, ref ifi);
                        if (ifi != null)
                        {
                            info.LastModifyDate = ifi.st_birthtime;
                        }
                    }
                }

                if (!afcFailed)
                {
                    // On version 600 or higher, metadata comes from the shared installedApps map.
                    // Only non-empty or positive values are copied, so fields that are already
                    // known are never blanked, and SoftwareType is not copied in this path.
                    if (this.VersionNumber >= 600)
                    {
                        // The return value is ignored. The call is made for its one-time metadata
                        // browse into installedApps, which is then read directly.
                        InstalledApplicationsDetail(ApplicationType.User, true);
                        if (installedApps != null && installedApps.ContainsKey(info.Identifier))
                        {
                            FileSharingPackageInfo v = installedApps[info.Identifier];
                            if (!string.IsNullOrEmpty(v.ItemId))
                            {
                                info.ItemId = v.ItemId;
                            }

                            if (!string.IsNullOrEmpty(v.AppleId))
                            {
                                info.AppleId = v.AppleId;
                            }

                            if (!string.IsNullOrEmpty(v.StoreId))
                            {
                                info.StoreId = v.StoreId;
                            }

                            if (v.VersionId > 0)
                            {
                                info.VersionId = v.VersionId;
                            }

                            if (!string.IsNullOrEmpty(v.GenreId))
                            {
                                info.GenreId = v.GenreId;
                            }

                            if (!string.IsNullOrEmpty(v.Genre))
                            {
                                info.Genre = v.Genre;
                            }
                        }
                    }
                    else
                    {
                        // Lower versions reuse the handle from the install-date step if there is
                        // one, and otherwise open a per-app handle.
                        if (hd == IntPtr.Zero)
                        {
                            hd = GetAfcByFileSharing(info.Identifier, HouseArrestType.Internal, false);
                        }

                        if (hd != IntPtr.Zero)
                        {
                            string iTunesMetadata = Welmero._t("STR_iTunesMetadata");
                            if (Exists(hd, iTunesMetadata))
                            {
                                // The metadata file is downloaded to a temporary path, parsed from
                                // there, and deleted afterwards.
                                string temp = Folder.GetTempFilePath();
                                if (DownFromPhone(hd, iTunesMetadata, temp) && File.Exists(temp))
                                {
                                    Dictionary<object, object> bdict = (Dictionary<object, object>)CoreFoundation.ManagedPropertyListFromXMLData(temp);
                                    if (bdict == null)
                                    {
                                        // When the parse gives no dictionary, the method returns
                                        // at once. This skips the AppleId cleanup and leaves
                                        // HasLoadiTunesMetadata unchanged, so a later call tries
                                        // again.
                                        return;
                                    }

                                    // These fields are read in the same way, and with the same key
                                    // preference, as from the SignerOverride property list in the
                                    // browse path above.
                                    if (bdict.ContainsKey(Welmero._t("itemId")))
                                    {
                                        info.ItemId = bdict[Welmero._t("itemId")].ToString();
                                    }
                                    else if (bdict.ContainsKey(Welmero._t("ItemId")))
                                    {
                                        info.ItemId = bdict[Welmero._t("ItemId")].ToString();
                                    }

                                    if (bdict.ContainsKey(Welmero._t("com_apple_iTunesStore_DownloadInfo")))
                                    {
                                        info.AppleId = bdict[Welmero._t("com_apple_iTunesStore_DownloadInfo")].ToString();
                                    }
                                    else if (bdict.ContainsKey(Welmero._t("iTunesMetadata")))
                                    {
                                        Dictionary<object, object> m = (Dictionary<object, object>)bdict[Welmero._t("iTunesMetadata")];
                                        if (m != null && m.ContainsKey(Welmero._t("purchaserAppleID")))
                                        {
                                            Dictionary<object, object> n = (Dictionary<object, object>)m[Welmero._t("purchaserAppleID")];
                                            if (n.ContainsKey(Welmero._t("appleId")))
                                            {
                                                info.AppleId = n[Welmero._t("appleId")].ToString();
                                            }
                                        }
                                    }

                                    if (bdict.ContainsKey(Welmero._t("storeFront")))
                                    {
                                        info.StoreId = bdict[Welmero._t("storeFront")].ToString();
                                    }

                                    if (bdict.ContainsKey(Welmero._t("softwareVersionExternalIdentifier")))
                                    {
                                        info.VersionId = Convert.ToInt64(bdict[Welmero._t("softwareVersionExternalIdentifier")]);
                                    }

                                    if (bdict.ContainsKey(Welmero._t("softwareIconNeedsShine")))
                                    {
                                        info.GenreId = bdict[Welmero._t("softwareIconNeedsShine")].ToString();
                                    }

                                    if (bdict.ContainsKey(Welmero._t("genre")))
                                    {
                                        info.Genre = bdict[Welmero._t("genre")].ToString();
                                    }

                                    if (bdict.ContainsKey(Welmero._t("kind")))
                                    {
                                        info.SoftwareType = bdict[Welmero._t("kind")].ToString();
                                    }
                                }

                                // A failed delete is only printed and does not affect the loaded
                                // metadata.
                                try
                                {
                                    File.Delete(temp);
                                }
                                catch (System.Exception ex)
                                {
                                    Debug.Print(ex.ToString());
                                }
                            }
                        }
                    }
                }
            }

            // This cleanup runs on every call, including calls that skipped loading, so an AppleId
            // set elsewhere is filtered the same way.
            if (!info.AppleId.Contains("@") || info.AppleId.Contains("dev-docs.i4.cn"))
            {
                info.AppleId = "";
            }

            // This runs after AppleId has been cleared above, so an UnCraked app with no usable
            // buyer account is moved to UnCrakedWelmero.
            if (info.CrackedInfo == CrakedInfo.UnCraked && info.AppleId == "")
            {
                info.CrackedInfo = CrakedInfo.UnCrakedWelmero;
            }

            // Marking the record as loaded makes later calls without a forced reload skip the load
            // block.
            info.HasLoadiTunesMetadata = true;
        }

        /// <summary>
        /// 返回已经安装的应用列表
        /// </summary>
        /// <param name="appType">应用类型</param>
        /// <returns>以Identifier为key的FileSharingPackageInfo对象集合</returns>
        public Dictionary<string, FileSharingPackageInfo> InstalledApplicationsDetail(ApplicationType appType)
        {
            // This overload uses the detail browse and does not load metadata.
            return this.InstalledApplicationsDetail(appType, false);
        }

        /// <summary>
        /// 返回已经安装的应用列表
        /// </summary>
        /// <param name="appType">应用类型</param>
        /// <param name="isLoadMetadata">是否返回的结果中包含有效的Metadata信息</param>
        /// <returns>以Identifier为key的FileSharingPackageInfo对象集合</returns>
        public Dictionary<string, FileSharingPackageInfo> InstalledApplicationsDetail(ApplicationType appType, bool isLoadMetadata)
        {
            // For Any, this empty map is replaced by the shared installedApps reference itself, so
            // changes a caller makes affect the shared state. For User or System, it is a new map
            // that holds the same record objects.
            Dictionary<string, FileSharingPackageInfo> result = new Dictionary<string, FileSharingPackageInfo>();

            try
            {
                // This lock serialises the one-time browse flags and the reads of installedApps.
                lock (appsBrowseLock)
                {
                    if (isLoadMetadata)
                    {
                        // The metadata browse runs at most once. isAppsMetadataLoaded is set only when the
                        // browse returned data, so a failed browse is retried on the next call.
                        if (isAppsMetadataLoaded == false)
                        {
                            // If this returns null, isAppsMetadataLoaded stays false and the
                            // records are not touched.
                            Dictionary<object, object> a = GetInstalledApps(false, false, false, true);
                            if (a != null)
                            {
                                isAppsMetadataLoaded = true;
                                ConvertMortInstallationProxyBrowseToFileSharingPackageInfo(a, installedApps);
                            }
                        }
                    }
                    else
                    {
                        // Unlike the metadata flag, isAppsDetailLoaded is set before the browse,
                        // so a null or failed browse is not retried. A null browse result makes
                        // both update calls return without changes.
                        if (isAppsDetailLoaded == false)
                        {
                            isAppsDetailLoaded = true;
                            // Disk usage is refreshed first, then the store metadata, into the
                            // same installedApps map.
                            Dictionary<object, object> data = GetInstalledApps(true, false);
                            UpdateInstallationProxyBrowseToPackageInfo(data, installedApps);
                            ConvertMortInstallationProxyBrowseToFileSharingPackageInfo(data, installedApps);
                        }
                    }

                    // Any appType other than User, System or Any leaves the result empty.
                    switch (appType)
                    {
                        case ApplicationType.User:
                        case ApplicationType.System:
                            {
                                // A null installedApps gives an empty result instead of an
                                // exception.
                                if (installedApps != null)
                                {
                                    foreach (KeyValuePair<string, FileSharingPackageInfo> item in installedApps)
                                    {
                                        // The filter compares the parsed ApplicationType, not
                                        // PackageType, so records whose type text failed to parse
                                        // are matched by whatever value they kept.
                                        if (item.Value.ApplicationType == appType)
                                        {
                                            result[item.Key] = item.Value;
                                        }
                                    }
                                }
                            }
                            break;
                        case ApplicationType.Any:
                            if (installedApps != null)
                            {
                                result = installedApps;
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged, and the caller gets whatever result held at that
                // point, which can be empty.
                Common.LogException(e.ToString(), Welmero._t("InstalledFileSharingApplications"));
            }

            return result;
        }

        /// <summary>
        /// 返回已经安装的应用列表
        /// </summary>
        /// <param name="appType">应用类型</param>
        /// <returns>以Identifier为key的FileSharingPackageInfo对象集合</returns>
        public Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType)
        {
            return this.InstalledApplications(appType, false);
        }
    }
}
