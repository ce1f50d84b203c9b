/*
 * Loads a table of named URL and resource strings from a file in Folder.ResourceFolder once per
 * application domain, and exposes each entry as a read-only static property. The static
 * constructor chooses the file name from 地区 and reads the bytes. It tries DES decryption with a
 * key built from 资源密钥, parses the result as UTF-8 XML, and stores each child of the 根节点 element in
 * rstrs under its element name. Entries whose name starts with 推送前缀 and whose text contains 推送目录之前
 * are formatted at load time with the assembly version and region. The Page properties that call
 * string.Format are formatted on each read with the version and Folder.LangName. Every property
 * reads rstrs, so an entry the constructor did not store throws KeyNotFoundException when read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Utility = GarroVik.Utility;

namespace quameVik.CoreFoundation
{
    public partial class WebUrl
    {
        /// <summary>
        /// Maps XML element names to their text. Keys use the default ordinal, case-sensitive
        /// comparer, so a property's string literal must match the element name exactly.
        /// </summary>
        static Dictionary<string, string> rstrs;

        /// <summary>
        /// Runs once, before the first access to any WebUrl member. Exceptions from the loading
        /// steps are caught and logged rather than propagated. After a failure, reading a property
        /// whose key was not stored throws KeyNotFoundException instead of a type-initialization
        /// error.
        /// </summary>
        static WebUrl()
        {
            // Created before the try so the dictionary exists even when loading returns early or
            // fails. Property reads then throw KeyNotFoundException rather than
            // NullReferenceException.
            rstrs = new Dictionary<string, string>();
            try
            {
                string region = 地区;
                // The file name is the 资源前缀 format with one argument: the lower-cased region,
                // after every occurrence of 非中文地区 in it is replaced by 默认地区. Replace runs after
                // ToLower and is case-sensitive, so 非中文地区 only matches if it is itself lower case.
                // The un-lowered region from 地区 is what push entries receive later.
                string file = string.Format(资源前缀, region.ToLower().Replace(非中文地区, 默认地区));
                string path = Path.Combine(Folder.ResourceFolder, file);
                // A missing file is not treated as an error. The constructor returns with rstrs
                // empty and logs nothing, so every property read afterwards throws
                // KeyNotFoundException.
                if (File.Exists(path) == false) return;
                byte[] bs = File.ReadAllBytes(path);

                // ASCII encoding turns each character of 资源密钥 into one byte. The same array is
                // then passed as both the key and the IV argument of DecryptDES.
                byte[] DESKey = Encoding.ASCII.GetBytes(资源密钥);
                byte[] data = Utility.DecryptDES(bs, DESKey, DESKey);
                // When DecryptDES returns null, the raw file bytes are kept and decoded as UTF-8
                // XML in place of decrypted bytes.
                if (data != null)
                {
                    bs = data;
                }
                string configString = Encoding.UTF8.GetString(bs);
                var doc = new XmlDocument();
                // Malformed XML throws XmlException here. The outer catch logs it with 资源错误, and
                // no entries are stored.
                doc.LoadXml(configString);
                // Computed once before the loop and used as argument {0} for push entries.
                // ToString(4) gives the four-part form, for example 1.2.3.4.
                var AssemblyVersion = tbAssemblyInfo.Version.ToString(4);
                // doc[根节点] returns the first child element with that name, or null when there is
                // none; in that case ChildNodes throws and the outer catch ends loading. Only
                // direct children are read. Each child's name becomes a key, and its InnerText,
                // the joined text of the node and all its descendants, becomes the value.
                foreach (XmlNode node in doc[根节点].ChildNodes)
                {
                    // The inner try isolates each entry, so one bad value is logged with 资源格式 and
                    // skipped while the later elements are still stored.
                    try
                    {
                        string key = node.Name;
                        string value = node.InnerText;
                        // A value is formatted at load time only when both conditions hold. Its
                        // name must start with 推送前缀, compared ignoring case. Its text must contain
                        // 推送目录之前, compared ordinally and case-sensitively. Every other value is
                        // stored verbatim, with any braces left as they are.
                        if (key.StartsWith(推送前缀, StringComparison.OrdinalIgnoreCase) && value.Contains(推送目录之前))
                        {
                            value = string.Format(value, AssemblyVersion, region);
                        }
                        // Uses indexer assignment rather than Add, so a repeated element name
                        // overwrites the earlier value instead of throwing.
                        rstrs[key] = value;
                    }
                    catch (Exception ex)
                    {
                        Utility.LogException(ex.ToString(), 资源格式);
                    }
                }
            }
            catch (Exception ex)
            {
                // The failures that reach this handler all come from steps that run before the
                // first entry is stored, so rstrs stays empty afterwards.
                Utility.LogException(ex.ToString(), 资源错误);
            }
        }

        /// <summary>
        /// Each getter looks up its key on every read and returns the stored string as is. The
        /// string literal, not the property name, must equal the XML element name, so literals such
        /// as ServerAssitantUpdate must keep their exact spelling and case.
        /// </summary>
        public static string ServerAssitantUpdate { get { return rstrs["ServerAssitantUpdate"]; } }
        public static string ServerAssitantUpdateNew { get { return rstrs["ServerAssitantUpdateNew"]; } }
        public static string ServerAssitantUpdateLog { get { return rstrs["ServerAssitantUpdateLog"]; } }
        public static string ServerAssitantMacZSUpdateLog { get { return rstrs["ServerAssitantMacZSUpdateLog"]; } }
        public static string ServerAssitantUpdateLogV3 { get { return rstrs["ServerAssitantUpdateLogV3"]; } }
        public static string ServerAssitantUpdateLogV3Abroad { get { return rstrs["ServerAssitantUpdateLogV3Abroad"]; } }
        public static string ServerWechatMasterWinUpdateLog { get { return rstrs["ServerWechatMasterWinUpdateLog"]; } }
        public static string ServeriDataRecoveryUpdateLog { get { return rstrs["ServeriDataRecoveryUpdateLog"]; } }
        public static string ServeriDataRecoveryUpdateLogAbroad { get { return rstrs["ServeriDataRecoveryUpdateLogAbroad"]; } }
        public static string ServeriWeChatMigrationUpdateLog { get { return rstrs["ServeriWeChatMigrationUpdateLog"]; } }
        public static string ServeriWechatAssistantUpdateLog { get { return rstrs["ServeriWechatAssistantUpdateLog"]; } }
        public static string ServeriWechatRecoveryForAndroidUpdateLog { get { return rstrs["ServeriWechatRecoveryForAndroidUpdateLog"]; } }
        public static string ServeriVoiceMergeUpdateLog { get { return rstrs["ServeriVoiceMergeUpdateLog"]; } }
        public static string ServerMacWechatUpdateLog { get { return rstrs["ServerMacWechatUpdateLog"]; } }
        public static string ServerZxkefuUpdateLog { get { return rstrs["ServerZxkefuUpdateLog"]; } }

        public static string ServeriTunesOffset { get { return rstrs["ServeriTunesOffset"]; } }
        public static string ServeriTunesOffsetCig { get { return rstrs["ServeriTunesOffsetCig"]; } }
        public static string ServeriTunesOffsetSCInfo { get { return rstrs["ServeriTunesOffsetSCInfo"]; } }

        public static string ServerSoftInfo { get { return rstrs["ServerSoftInfo"]; } }
        public static string ServerSoftUpdate { get { return rstrs["ServerSoftUpdate"]; } }
        public static string ServerSettings { get { return rstrs["ServerSettings"]; } }
        public static string ServerSettingszxKefu { get { return rstrs["ServerSettingszxKefu"]; } }
        public static string FirmwarePlist { get { return rstrs["FirmwarePlist"]; } }
        public static string ServerGrappaData { get { return rstrs["ServerGrappaData"]; } }

        public static string ServerAuthorize { get { return rstrs["ServerAuthorize"]; } }
        /// <summary>
        /// Has no key of its own. It takes the ServerAuthorize value and replaces every occurrence
        /// of portal-gql with mj-gql, using an ordinal, case-sensitive match. Without that text the
        /// ServerAuthorize value comes back unchanged, and the property throws whenever
        /// ServerAuthorize was not loaded.
        /// </summary>
        public static string ServerAuthorizePhone { get { return rstrs["ServerAuthorize"].Replace("portal-gql", "mj-gql"); } }
        public static string ServerAuthorizeReset { get { return rstrs["ServerAuthorizeReset"]; } }
        public static string ServerAuthorizeSecond { get { return rstrs["ServerAuthorizeSecond"]; } }

        public static string ServerLookupAppInfo { get { return rstrs["ServerLookupAppInfo"]; } }
        public static string ServerOneKeyAPI { get { return rstrs["ServerOneKeyAPI"]; } }
        public static string ServerPopMsg { get { return rstrs["ServerPopMsg"]; } }

        public static string ServerInstall { get { return rstrs["ServerInstall"]; } }

        public static string ServerCheckCosignOverdue { get { return rstrs["ServerCheckCosignOverdue"]; } }

        /// <summary>
        /// 助手国际版服务器
        /// </summary>
        public static string ServerAssistantAbroad { get { return rstrs["ServerAssistantAbroad"]; } }

        /// <summary>
        /// 微信管理服务器
        /// </summary>
        public static string ServerWechatManage { get { return rstrs["ServerWechatManage"]; } }

        /// <summary>
        /// 助手微信服务器
        /// </summary>
        public static string ServerAssistantWechat { get { return rstrs["ServerAssistantWechat"]; } }

        public static string PostDownloadStatus { get { return rstrs["PostDownloadStatus"]; } }

        public static string PostDeviceInfo { get { return rstrs["PostDeviceInfo"]; } }
        public static string PostAndroidDeviceInfo { get { return rstrs["PostAndroidDeviceInfo"]; } }
        public static string PostAssistantInfo { get { return rstrs["PostAssistantInfo"]; } }
        public static string PostInstalledSoft { get { return rstrs["PostInstalledSoft"]; } }
        public static string PostAuthroizeResult { get { return rstrs["PostAuthroizeResult"]; } }
        public static string PostActionData { get { return rstrs["PostActionData"]; } }

        public static string PostActionDataTimeSpan { get { return rstrs["PostActionDataTimeSpan"]; } }

        public static string ResourceAppPayment { get { return rstrs["ResourceAppPayment"]; } }
        public static string ResourceDownHeader { get { return rstrs["ResourceDownHeader"]; } }
        public static string ResourceScreenShotDeviceOld { get { return rstrs["ResourceScreenShotDeviceOld"]; } }
        public static string ResourceScreenShotDevice { get { return rstrs["ResourceScreenShotDevice"]; } }
        public static string ResourceScreenShotShell { get { return rstrs["ResourceScreenShotShell"]; } }
        public static string ResourceScreenShotBangs { get { return rstrs["ResourceScreenShotBangs"]; } }
        public static string ResourceScreenShotMounterIni { get { return rstrs["ResourceScreenShotMounterIni"]; } }
        public static string ResourceRegular { get { return rstrs["ResourceRegular"]; } }
        public static string ResourceSitePlist { get { return rstrs["ResourceSitePlist"]; } }
        public static string ResourceSitePlistV3 { get { return rstrs["ResourceSitePlistV3"]; } }
        public static string ResourceVendors { get { return rstrs["ResourceVendors"]; } }
        public static string ResourceAppDetailCSS { get { return rstrs["ResourceAppDetailCSS"]; } }
        public static string ResourceAppDetailjQuery { get { return rstrs["ResourceAppDetailjQuery"]; } }
        public static string ResourceAppDetailJS { get { return rstrs["ResourceAppDetailJS"]; } }
        public static string ResourceAppAPI { get { return rstrs["ResourceAppAPI"]; } }

        public static string PageFeedback { get { return rstrs["PageFeedback"]; } }

        public static string PageWelcome { get { return rstrs["PageWelcome"]; } }
        public static string PageFAQ { get { return string.Format(rstrs["PageFAQ"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageRegisterAppleID { get { return string.Format(rstrs["PageRegisterAppleID"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageNoDevice { get { return string.Format(rstrs["PageNoDevice"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageInstallFailed { get { return string.Format(rstrs["PageInstallFailed"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageHome { get { return string.Format(rstrs["PageHome"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageJailbreakPlugins { get { return string.Format(rstrs["PageJailbreakPlugins"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PagePhotoRepair { get { return string.Format(rstrs["PagePhotoRepair"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageNote { get { return string.Format(rstrs["PageNote"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageInstalliTunes { get { return string.Format(rstrs["PageInstalliTunes"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageUnInstalliTunes { get { return string.Format(rstrs["PageUnInstalliTunes"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageTuiPhotoHelp { get { return string.Format(rstrs["PageTuiPhotoHelp"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageInstalliTunesFailed { get { return string.Format(rstrs["PageInstalliTunesFailed"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        public static string PageAuthroizeHelper { get { return string.Format(rstrs["PageAuthroizeHelper"], tbAssemblyInfo.Version.ToString(4), Folder.LangName); } }
        /// <summary>
        /// Unlike the entries just above, this value is returned without formatting. Any {0} or {1}
        /// in it reaches the caller literally, unless the load-time push formatting already
        /// replaced them.
        /// </summary>
        public static string PageWelmero5 { get { return rstrs["PageWelmero5"]; } }

        /// <summary>
        /// 助手国际版页面地址
        /// </summary>
        public static string PageAssistantAbroad { get { return rstrs["PageAssistantAbroad"]; } }

        /// <summary>
        /// 助手微信iOS版页面地址
        /// </summary>
        public static string PageAssistantWechatiOS { get { return rstrs["PageAssistantWechatiOS"]; } }

        /// <summary>
        /// 微信管理页面地址
        /// </summary>
        public static string PageWechatManage { get { return rstrs["PageWechatManage"]; } }

        /// <summary>
        /// MAC微信购买
        /// </summary>
        public static string PageMacWeChatPurchase { get { return rstrs["PageMacWeChatPurchase"]; } }

        /// <summary>
        /// 数据恢复
        /// </summary>
        public static string PageiDataRecovery { get { return rstrs["PageiDataRecovery"]; } }

        /// <summary>
        /// 助手微信Android多媒体恢复主页
        /// </summary>
        public static string PageAssistantWechatAndroidMedia { get { return rstrs["PageAssistantWechatAndroidMedia"]; } }

        /// <summary>
        /// 助手微信iOS数据迁移功能主页
        /// </summary>
        public static string PageAssistantWechatiOSDataMove { get { return rstrs["PageAssistantWechatiOSDataMove"]; } }

        /// <summary>
        /// 数据恢复国际版
        /// </summary>
        public static string PageiDataRecoveryAbroad { get { return rstrs["PageiDataRecoveryAbroad"]; } }

        /// <summary>
        /// 设备购买页
        /// </summary>
        public static string PageiRecoveryDevicePurchase { get { return rstrs["PageiRecoveryDevicePurchase"]; } }

        /// <summary>
        /// A plain lookup value differs from its XML text only when the entry matched the push
        /// condition in the static constructor.
        /// </summary>
        public static string PageReOpeniOSUpgrade { get { return rstrs["PageReOpeniOSUpgrade"]; } }
        public static string PageCanceliOSUpgrade { get { return rstrs["PageCanceliOSUpgrade"]; } }

        public static string ChinaAppDetail { get { return rstrs["ChinaAppDetail"]; } }
        public static string ChinaCarrierHelper { get { return rstrs["ChinaCarrierHelper"]; } }
        public static string ChinaCarrierTheme { get { return rstrs["ChinaCarrierTheme"]; } }
        public static string ChinaCarrierNotVaild { get { return rstrs["ChinaCarrierNotVaild"]; } }
        public static string ChinaMusicSearchKey { get { return rstrs["ChinaMusicSearchKey"]; } }

        public static string ServerTui { get { return rstrs["ServerTui"]; } }
        public static string ServerTuiFor12 { get { return rstrs["ServerTuiFor12"]; } }
        public static string ServerTuiPanda { get { return rstrs["ServerTuiPanda"]; } }
        public static string ServerTuiPersonal { get { return rstrs["ServerTuiPersonal"]; } }

        public static string ChinaRubbishUserCount { get { return rstrs["ChinaRubbishUserCount"]; } }
        public static string ChinaRubbishUnClearApp { get { return rstrs["ChinaRubbishUnClearApp"]; } }

        public static string ChinaGetAppData { get { return rstrs["ChinaGetAppData"]; } }
        public static string ChinaGetAppUrl { get { return rstrs["ChinaGetAppUrl"]; } }
        public static string ChinaMoreHome { get { return rstrs["ChinaMoreHome"]; } }
        public static string ChinaMoreTui { get { return rstrs["ChinaMoreTui"]; } }
        public static string ChinaMoreApp { get { return rstrs["ChinaMoreApp"]; } }
        public static string ChinaYueYuZhuShou { get { return rstrs["ChinaYueYuZhuShou"]; } }

        public static string ChinaCheckWelmeroApp { get { return rstrs["ChinaCheckWelmeroApp"]; } }

        public static string FlashBBS { get { return rstrs["FlashBBS"]; } }

        public static string iTunesBackupCourse { get { return rstrs["iTunesBackupCourse"]; } }

        #region 安卓
        //安卓
        public static string ServerAndroidDaemon { get { return rstrs["ServerAndroidDaemon"]; } }
        public static string ServerAndroidRedPacket { get { return rstrs["ServerAndroidRedPacket"]; } }
        public static string ServerAndroidMarket { get { return rstrs["ServerAndroidMarket"]; } }
        public static string ServerApkUpdate { get { return rstrs["ServerApkUpdate"]; } }
        public static string ServerTuiAndroid { get { return rstrs["ServerTuiAndroid"]; } }


        public static string ServerTuiApple { get { return rstrs["ServerTuiApple"]; } }
        public static string ServerAssitantUpdateLogKK { get { return rstrs["ServerAssitantUpdateLogKK"]; } }
        public static string ServerAssitantUpdateLogWXEmoticon { get { return rstrs["ServerAssitantUpdateLogWXEmoticon"]; } }

        public static string ServerAssitantUpdateLogPanda { get { return rstrs["ServerAssitantUpdateLogPanda"]; } }

        public static string ServerSoftRepair { get { return rstrs["ServerSoftRepair"]; } }

        public static string ServerPCPush { get { return rstrs["ServerPCPush"]; } }
        public static string ServerGetAppleId { get { return rstrs["ServerGetAppleId"]; } }


        /// <summary>
        /// Nothing in this file writes to rstrs after the static constructor, so repeated reads of
        /// a plain lookup property like this one return equal strings.
        /// </summary>
        public static string ServerSoftUpdate219 { get { return rstrs["ServerSoftUpdate219"]; } }

        public static string ServerGetDsidUrl { get { return rstrs["ServerGetDsidUrl"]; } }

        public static string ServerRepairPayment { get { return rstrs["ServerRepairPayment"]; } }

        public static string ServerTime { get { return rstrs["ServerTime"]; } }

        public static string ServerGetCosigned { get { return rstrs["ServerGetCosigned"]; } }

        public static string ServerWelmeroLogin { get { return rstrs["ServerWelmeroLogin"]; } }

        public static string ServerAppDown { get { return rstrs["ServerAppDown"]; } }

        public static string ServerTuiMobileConfig { get { return rstrs["ServerTuiMobileConfig"]; } }

        public static string ServerPopMsgShowInfo { get { return rstrs["ServerPopMsgShowInfo"]; } }

        public static string ResourceAndroidVendors { get { return rstrs["ResourceAndroidVendors"]; } }
        public static string PostSalesInfo { get { return rstrs["PostSalesInfo"]; } }
        public static string PageApkDownInfo { get { return rstrs["PageApkDownInfo"]; } }
        public static string PageIpaDownInfo { get { return rstrs["PageIpaDownInfo"]; } }
        public static string PageAppShare { get { return rstrs["PageAppShare"]; } }
        public static string PageApp { get { return rstrs["PageApp"]; } }
        public static string PageAssistantWeibo { get { return rstrs["PageAssistantWeibo"]; } }
        public static string PageJailbreak { get { return rstrs["PageJailbreak"]; } }

        public static string PageAssitantSupport { get { return rstrs["PageAssitantSupport"]; } }
        public static string PageAssitantHome { get { return rstrs["PageAssitantHome"]; } }
        public static string PageUnrecognizeDevice { get { return rstrs["PageUnrecognizeDevice"]; } }
        public static string PageiTunesDownload { get { return rstrs["PageiTunesDownload"]; } }
        public static string PageWeixinEmoticon { get { return rstrs["PageWeixinEmoticon"]; } }

        public static string PageWelmeroAccount { get { return rstrs["PageWelmeroAccount"]; } }

        public static string PageWelmeroZJAccount { get { return rstrs["PageWelmeroZJAccount"]; } }


        public static string PageWelmeroAccountForget { get { return rstrs["PageWelmeroAccountForget"]; } }

        public static string PageRepairPayment { get { return rstrs["PageRepairPayment"]; } }
        public static string PageLogin { get { return rstrs["PageLogin"]; } }
        public static string PageAppleIdRegister { get { return rstrs["PageAppleIdRegister"]; } }
        public static string PageAppleIdClause { get { return rstrs["PageAppleIdClause"]; } }
        public static string PageAppleIdClausePanda { get { return rstrs["PageAppleIdClausePanda"]; } }

        public static string PageiTunesFramework { get { return rstrs["PageiTunesFramework"]; } }

        public static string PageiTunesPlugin { get { return rstrs["PageiTunesPlugin"]; } }

        public static string PageLivePhotosResources { get { return rstrs["PageLivePhotosResources"]; } }

        public static string PageVipGuide { get { return rstrs["PageVipGuide"]; } }

        public static string PageReInstalliTunes { get { return rstrs["PageReInstalliTunes"]; } }

        public static string KeFuApiUrl { get { return rstrs["KeFuApiUrl"]; } }

        public static string WeChatKeFuUrl { get { return rstrs["WeChatKeFuUrl"]; } }

        /// <summary>
        /// The AltSigner entries share the one dictionary with every other key. Their element names
        /// must therefore not collide with any other element, since a later duplicate silently
        /// replaces the earlier value.
        /// </summary>
        public static string AltSignerServerUpdate { get { return rstrs["AltSignerServerUpdate"]; } }
        public static string AltSignerServerPackResult { get { return rstrs["AltSignerServerPackResult"]; } }
        public static string AltSignerServerAppInfo { get { return rstrs["AltSignerServerAppInfo"]; } }
        public static string AltSignerServerAppList { get { return rstrs["AltSignerServerAppList"]; } }

        public static string AltSignerPageHome { get { return rstrs["AltSignerPageHome"]; } }
        public static string AltSignerPageVideo { get { return rstrs["AltSignerPageVideo"]; } }
        public static string AltSignerPageNoiTunes { get { return rstrs["AltSignerPageNoiTunes"]; } }
        public static string AltSignerPageiTunesTooLow { get { return rstrs["AltSignerPageiTunesTooLow"]; } }
        public static string AltSignerPageGetUDID { get { return rstrs["AltSignerPageGetUDID"]; } }
        #endregion
    }
}
