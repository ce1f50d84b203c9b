/*
 * Loads an encrypted JSON list of account, signature or area-code entries from a cache file once,
 * keeps it in a static dictionary keyed by entry text, and answers two lookups against it.
 * GetCosigneds parses the file through ParseFromJson on its first call and returns the cached
 * dictionary afterwards, so both checks share one load. The account check allows by default and
 * blocks only listed inactive entries; the game check denies by default and allows only listed
 * active Game entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GarroVik;

namespace quameVik.CoreFoundation
{
    public class CosignedHelper
    {
        /// <summary>
        /// Set after the first load attempt, even when the file is missing or unreadable, so later
        /// calls return _localCosigneds without reading the file again.
        /// </summary>
        private static bool isLowerCase = false;
        private static Dictionary<string, Cosigned> _localCosigneds = new Dictionary<string, Cosigned>();

        // 下载联签数据
        public static void DownloadCosigned()
        {
            
        }

        // 检查联签数据文件是否可用 -- 主要是(限账号)
        public static bool CheckCosignedAvailable(string strCosigned)
        {
            // Allowed unless the data lists this entry as inactive; no data, an unknown key, or a
            // caught lookup failure such as a null key (which Dictionary rejects) all leave it
            // true.
            bool bAvailable = true;

            Dictionary<string, Cosigned> dCosigneds = GetCosigneds();
            if (dCosigneds == null || dCosigneds.Count <= 0)
            {
                return bAvailable;
            }

            try
            {
                if (dCosigneds.ContainsKey(strCosigned) &&
                    dCosigneds[strCosigned].IsActive == false)
                {
                    bAvailable = false;
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "CheckCosigned");
            }

            return bAvailable;
        }

        // 检查联签数据文件是否可用 -- 主要是(限游戏)
        public static bool CheckGameCosigned(string strCosigned)
        {
            Common.LogException("CheckGameCosigned:" + strCosigned);
            // Opposite default to the account check: no data, an unknown key or a null key returns
            // false.
            bool bAvailable = false;

            Dictionary<string, Cosigned> dCosigneds = GetCosigneds();
            if (dCosigneds == null || dCosigneds.Count <= 0)
            {
                return bAvailable;
            }

            try
            {
                // With an entry {status:1, accountorsign:"abc", type:2} this is true for "abc";
                // status 0 or type 3 makes it false.
                if (dCosigneds.ContainsKey(strCosigned) &&
                    dCosigneds[strCosigned].IsActive == true &&
                    dCosigneds[strCosigned].AccountOrSignType == AccountOrSignType.Game)
                {
                    Common.LogException("CheckGameCosigned:FOUND");
                    bAvailable = true;
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "CheckCosigned");
            }

            Common.LogException("CheckGameCosigned:TRUE");

            return bAvailable;
        }

        // 获取联签数据
        public static Dictionary<string, Cosigned> GetCosigneds()
        {
            if (isLowerCase)
            {
                return _localCosigneds;
            }

            string libJsonContent = string.Empty;
            try
            {
                string strFile = GetCosigneFile();
                // A missing file or a read failure leaves no content, so an empty dictionary is
                // cached.
                if (File.Exists(strFile))
                {
                    Encoding encoding = Utility.CheckFileEncoding(strFile);
                    using (StreamReader sr = new StreamReader(strFile, encoding))
                    {
                        libJsonContent = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "GetCosigneds");
            }

            _localCosigneds = ParseFromJson(libJsonContent);
            isLowerCase = true;
            return _localCosigneds;
        }

        // 获取离线联签数据文件存放路径
        private static string GetCosigneFile()
        {
            // The file name depends on whether the process was started from the package installer;
            // both live under the same cache folder.
            if (Folder.IsRunFromPkgInstaller())
            {
                return Path.Combine(Folder.CacheAppInfo, "fffffflj2.db");
            }

            return Path.Combine(Folder.CacheAppInfo, "fffffflj3.db");
        }

        // 解析联签数据
        private static Dictionary<string, Cosigned> ParseFromJson(string libJsonContent)
        {
            Dictionary<string, Cosigned> dCosigneds = new Dictionary<string, Cosigned>();

            try
            {
                if (string.IsNullOrEmpty(libJsonContent))
                {
                    return dCosigneds;
                }

                // The file holds encrypted text that must be decrypted before JSON parsing.
                libJsonContent = Common.DecryptDES(libJsonContent, "<DESKEY>", "<DESKEY>");

                JsonObject jo = JsonParser.ParseString(libJsonContent);
                // Expected shape: an object whose "list" array holds objects with status,
                // accountorsign and type fields.
                if (jo == null || jo.ContainsKey("list") == false)
                {
                    return dCosigneds;
                }

                JsonArray jsonList = (JsonArray)jo["list"];
                if (jsonList == null || jsonList.Count <= 0)
                {
                    return dCosigneds;
                }

                // Each element is cast to JsonObject; a non-object element or a field of the wrong
                // JSON type throws, and the catch below returns the entries added before it.
                foreach (JsonObject _jo in jsonList)
                {
                    Cosigned cosigned = new Cosigned();

                    // Only status 1 marks an entry active; any other number, or no status field,
                    // leaves IsActive false.
                    if (_jo.ContainsKey("status"))
                    {
                        if (((JsonNumber)_jo["status"]).Value == 1)
                        {
                            cosigned.IsActive = true;
                        }
                        else
                        {
                            cosigned.IsActive = false;
                        }
                    }

                    if (_jo.ContainsKey("accountorsign"))
                    {
                        string strContent = ((JsonString)_jo["accountorsign"]).Value;
                        cosigned.AccountOrSign = strContent;
                    }

                    if (_jo.ContainsKey("type"))
                    {
                        // Type codes 0–3 map to All, Welmero, Game and Other. Any other value,
                        // such as 7, leaves the default Other.
                        double lType = ((JsonNumber)_jo["type"]).Value;

                        if (lType == 0)
                        {
                            cosigned.AccountOrSignType = AccountOrSignType.All;
                        }
                        else if (lType == 1)
                        {
                            cosigned.AccountOrSignType = AccountOrSignType.Welmero;
                        }
                        else if (lType == 2)
                        {
                            cosigned.AccountOrSignType = AccountOrSignType.Game;
                        }
                        else if (lType == 3)
                        {
                            cosigned.AccountOrSignType = AccountOrSignType.Other;
                        }

                    }

                    // The entry text is the key, so a later duplicate overwrites an earlier one,
                    // and lookups are case-sensitive with the default string comparer.
                    dCosigneds[cosigned.AccountOrSign] = cosigned;
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "ParseFromJson");
            }

            return dCosigneds;
        }
    }
}
