/*
 * Builds the web addresses the client calls, all from one lazily created shared instance. Shares
 * creates that instance under a lock, seeds the test flag from Common.IsDebug and calls LoadUrl.
 * LoadUrl fills each domain field from one of two StringTable entries, chosen by that flag. Most
 * Url properties join a domain field, sometimes the apid segment, and a path read from StringTable
 * on each call; a few choose a whole address by the flag or return a fixed entry. Setting IsTest
 * runs LoadUrl again on the existing instance, so later reads follow the new mode.
 */
namespace GarroVik
{
    /// <summary>
    /// URL管理类，管理GarroVik 中用到的URL
    /// </summary>
    public class AirUrl
    {
        /// <summary>
        /// Shared instance: the first read creates and loads it, and every later read returns that
        /// same object.
        /// </summary>
        public static AirUrl Shares
        {
            get
            {
                // Fast path: once the instance exists, readers return it without taking the lock.
                if (null != singleton)
                {
                    return singleton;
                }

                // A second null check inside the lock stops two threads that both missed the fast
                // path from each building and loading an instance; only the first to enter creates
                // one.
                lock (singletonlock)
                {
                    if (null == singleton)
                    {
                        // The flag is seeded from Common.IsDebug only here, at first creation. A
                        // value given to IsTest before the first read of Shares is replaced at
                        // this point, so a mode set in code has to be set after Shares has been
                        // read once.
                        isTest = Common.IsDebug;
                        AirUrl instance = new AirUrl();
                        instance.LoadUrl();
                        // Stored only after LoadUrl has filled the domain fields, so the instance
                        // returned from this path never has empty domains.
                        singleton = instance;
                    }
                }
                return singleton;
            }
        }
        /// <summary>
        /// Null until the first read of Shares. Within this class it is assigned only once, inside
        /// the lock, and is never cleared.
        /// </summary>
        static AirUrl singleton = null;
        static readonly object singletonlock = new object();
        /// <summary>
        /// Mode flag shared by every URL property. It is static, so the IsTest setter and the
        /// getters that choose an address by mode read the same value.
        /// </summary>
        static bool isTest = false;

        /// <summary>
        /// Switches between test and production addresses at run time, for the domain-based
        /// properties and the flag-chosen ones alike.
        /// </summary>
        public static bool IsTest
        {
            get => isTest;
            set
            {
                // Setting the current value again returns at once, without reloading the domain
                // fields.
                if (value == isTest) return;

                isTest = value;
                // With no instance yet there is nothing to reload; the domain fields are filled
                // when Shares first creates the instance.
                if (singleton != null)
                {
                    // Refreshes the domain fields in place, so any Url property read after this
                    // returns the address for the new mode. Strings that callers fetched earlier
                    // keep the old address.
                    singleton.LoadUrl();
                }
            }
        }

        /// <summary>
        /// Domain prefixes filled by LoadUrl. Each domain-based URL property concatenates one of
        /// them with a path, so they stay empty until LoadUrl has run.
        /// </summary>
        string shareDomain = string.Empty;
        string businessDomain = string.Empty;
        string rsserverDomain = string.Empty;
        string downloadDomain = string.Empty;
        string logDomain = string.Empty;
        string businessWebDomain = string.Empty;
        string webDomain = string.Empty;
        string dataDomain = string.Empty;
        string vncDomain = string.Empty;
        /// <summary>
        /// Base for the share-code, deploy, contact, RS login, RS token and SOS share addresses.
        /// </summary>
        string shareurl = string.Empty;
        /// <summary>
        /// Segment placed between businessDomain and many business API paths. It is read once when
        /// the instance is built, and LoadUrl never assigns it, so it stays the same when IsTest
        /// changes.
        /// </summary>
        string apid = StringTable.Get(415280);

        /// <summary>
        /// Each assignment picks the first table entry when the flag is true and the second
        /// otherwise. Calling this again just overwrites every domain field with the values for the
        /// current mode.
        /// </summary>
        public void LoadUrl(bool relpaceUrl = false)
        {
            shareDomain = isTest ? StringTable.Get(402560) : StringTable.Get(402494);
            businessDomain = isTest ? StringTable.Get(402686) : StringTable.Get(402628);
            rsserverDomain = isTest ? StringTable.Get(402810) : StringTable.Get(402746);
            downloadDomain = isTest ? StringTable.Get(402942) : StringTable.Get(402884);
            downloadDomain = isTest ? StringTable.Get(403004) : StringTable.Get(402884);
            logDomain = isTest ? StringTable.Get(403126) : StringTable.Get(403064);
            businessWebDomain = isTest ? StringTable.Get(403242) : StringTable.Get(403190);
            webDomain = isTest ? StringTable.Get(403356) : StringTable.Get(403304);
            dataDomain = isTest ? StringTable.Get(403476) : StringTable.Get(403418);
            vncDomain = isTest ? StringTable.Get(403602) : StringTable.Get(403544);
            // Reads the same two table ids as rsserverDomain, one id for each mode.
            shareurl = isTest ? StringTable.Get(402810) : StringTable.Get(402746);
        }

        ///////////////////// 共享测试
        /// <summary>
        /// 共享码校验
        /// </summary>
        public string UrlSharecodeVerify
        {
            // This is the common pattern: the path entry is appended directly to the base with
            // nothing in between, so any separator has to be part of the table strings.
            get { return shareurl + StringTable.Get(403670); }
        }
        public string UrlLocalDeployGetConfig
        {
            // One table entry with no domain in front, so the result is the same in test and
            // production.
            get { return StringTable.Get(403732); }
        }
        public string UrlBindRS
        {
            // Built on businessWebDomain, not businessDomain, and without the apid segment.
            get { return businessWebDomain + StringTable.Get(403800); }
        }
        /// <summary>
        /// 布署
        /// </summary>
        public string UrlShareDeploy
        {
            get { return shareurl + StringTable.Get(403866); }
        }
        ///////////////////////////////////////  系统接口 ///////////////////////
        public string UrlWorkbenchOperationLog
        {
            // Three parts, businessDomain + apid + path; every business API property that includes
            // apid uses this order.
            get { return businessDomain + apid + StringTable.Get(403910); }
        }
        /// <summary>
        /// 获取终端详细信息
        /// </summary>
        public string UrlGetPhoneInfo
        {
            get { return businessDomain + apid + StringTable.Get(404024); }
        }
        /// <summary>
        /// 获取业务端用户信息
        /// </summary>
        public string UrlGetBizInfo
        {
            get { return businessDomain + apid + StringTable.Get(404110); }
        }
        /// <summary>
        /// 获取业务列表，添加设备时使用
        /// </summary>
        public string UrlGetDevices
        {
            get { return businessDomain + apid + StringTable.Get(404192); }
        }
        /// <summary>
        /// 获取终端详细信息
        /// </summary>
        public string UrlGetRSPhoneInfo
        {
            // RS counterpart of the phone info lookup. It is built on rsserverDomain and has no
            // apid segment.
            get { return rsserverDomain + StringTable.Get(404286); }
        }
        /// <summary>
        /// 发送心跳，需要发送机器ID，当前用户ID
        /// </summary>
        public string UrlHeartbeat
        {
            // The share-domain addresses (heartbeat, features, turn server, notifications, avatars
            // and others) all follow the share domain chosen by LoadUrl.
            get { return shareDomain + StringTable.Get(404350); }
        }
        public string UrlGarrovikLbs
        {
            get
            {
                // Chooses a whole address from the flag on every call instead of using a domain
                // field. The result does not depend on LoadUrl having run, only on the current
                // flag.
                if (isTest)
                {
                    return StringTable.Get(404420);
                }
                else
                {
                    return StringTable.Get(404600);
                }
            }
        }
        /// <summary>
        /// 网络切换时验证域名是否可用
        /// </summary>
        public string UrlCheckDomain
        {
            // Returns shareDomain itself, with no path appended; in test mode this is the test
            // share domain.
            get { return shareDomain; }
        }
        /// <summary>
        /// 获取手机联系人
        /// </summary>
        public string UrlGetRSContact
        {
            get { return shareurl + StringTable.Get(404778); }
        }
        /// <summary>
        /// streaming log
        /// </summary>
        public string UrlStreamingLog
        {
            // The log-domain addresses, here and further down, all change with the mode through
            // logDomain.
            get { return logDomain + StringTable.Get(404824); }
        }
        /// <summary>
        /// personal log
        /// </summary>
        public string UrlStreamingRSLog
        {
            get { return logDomain + StringTable.Get(404874); }
        }
        public string UrlRemoteResponse
        {
            get { return downloadDomain + StringTable.Get(404928); }
        }
        /// <summary>
        /// 获取设备信息
        /// </summary>
        public string UrlGetBizDevicesInfo
        {
            // Device info on the business API, in the businessDomain + apid + path form.
            get { return businessDomain + apid + StringTable.Get(404980); }
        }
        /// <summary>
        /// 检查功能状态
        /// </summary>
        public string UrlCheckFeaturesStatus
        {
            get { return shareDomain + StringTable.Get(405056); }
        }
        public string UrlTurnServer
        {
            get { return shareDomain + StringTable.Get(405142); }
        }
        public string UrlReset2FA
        {
            get { return businessDomain + apid + StringTable.Get(405194); }
        }
        public string UrlReset2FABackupCode
        {
            get { return businessDomain + apid + StringTable.Get(405256); }
        }
        public string UrlGarroVikHelp
        {
            // Formats table entry 405320 with table entry 62842 as its one argument. What comes
            // out depends on the placeholders in the first entry, and it uses no domain field, so
            // it is the same in both modes.
            get { return string.Format(StringTable.Get(405320), StringTable.Get(62842)); }
        }
        public string UrlDevice6xAuthorizeHelp
        {
            // Fixed table entry with no domain, unaffected by IsTest.
            get { return StringTable.Get(405442); }
        }
        /// <summary>
        /// Classic quick guide page for both user and administrator.
        /// </summary>
        public string UrlQuickGuide
        {
            get { return StringTable.Get(405584); }
        }
        public string UrlGetBusinessGroup
        {
            get { return businessDomain + apid + StringTable.Get(405692); }
        }
        public string UrlGetRSGroup
        {
            // RS group lookup: rsserverDomain plus a path, with no apid, like the other RS server
            // addresses.
            get { return rsserverDomain + StringTable.Get(405734); }
        }
        public string UrlUpdateRSDeviceInfo
        {
            get { return rsserverDomain + StringTable.Get(405764); }
        }
        public string UrlGetRSDeviceInfo
        {
            get { return rsserverDomain + StringTable.Get(405824); }
        }
        /// <summary>
        /// 新任务处理流程
        /// </summary>
        public string UrlBizTask
        {
            // The task, delete-task and file-list addresses in this group are all built on
            // downloadDomain.
            get { return downloadDomain + StringTable.Get(405874); }
        }
        /// <summary>
        /// 获取任务详情
        /// </summary>
        public string UrlBizTaskDetail
        {
            get { return downloadDomain + StringTable.Get(405900); }
        }
        /// <summary>
        /// 业务端下载出错后，由用户点击重试
        /// </summary>
        public string UrlBizRetry
        {
            get { return downloadDomain + StringTable.Get(405938); }
        }
        /// <summary>
        /// 业务端异常状态下删除任务，只是本地处理
        /// </summary>
        public string UrlBizTaskDelete
        {
            get { return downloadDomain + StringTable.Get(405978); }
        }
        /// <summary>
        /// 列表
        /// </summary>
        public string UrlBizDelTaskList
        {
            get { return downloadDomain + StringTable.Get(406028); }
        }
        /// <summary>
        /// 重试delete task
        /// </summary>
        public string UrlBizDelTaskRetry
        {
            get { return downloadDomain + StringTable.Get(406072); }
        }
        /// <summary>
        /// 建立新的delete task
        /// </summary>
        public string UrlBizDelTaskCreate
        {
            get { return downloadDomain + StringTable.Get(406118); }
        }
        /// <summary>
        /// 删除task
        /// </summary>
        public string UrlBizDelTaskDelete
        {
            get { return downloadDomain + StringTable.Get(406166); }
        }
        /// <summary>
        /// 获取task详细
        /// </summary>
        public string UrlBizDelTaskDetail
        {
            get { return downloadDomain + StringTable.Get(406208); }
        }
        /// <summary>
        /// 获取task的文件列表-业务端发送post包
        /// </summary>
        public string UrlBizTaskFileList
        {
            get { return downloadDomain + StringTable.Get(406250); }
        }
        /// <summary>
        /// 保存组信息
        /// </summary>
        public string UrlSaveTeamMsg
        {
            get { return shareDomain + StringTable.Get(406294); }
        }
        public string UrlGetAvatar
        {
            get { return shareDomain + StringTable.Get(406338); }
        }
        /// <summary>
        /// 修改业务端用户昵称
        /// </summary>
        public string UrlChangeNickname
        {
            // Unlike most businessDomain addresses, this one has no apid segment.
            get { return businessDomain + StringTable.Get(406392); }
        }

        public string UrlBizAuth
        {
            get { return downloadDomain + StringTable.Get(406452); }
        }

        public string UrlBizCompleteTask
        {
            get { return downloadDomain + StringTable.Get(406478); }
        }

        public string UrlS3PartAuth
        {
            // The S3 part authorization and completion addresses sit on downloadDomain, while the
            // upload address below is a fixed entry.
            get { return downloadDomain + StringTable.Get(406520); }
        }

        public string UrlS3PartComplete
        {
            get { return downloadDomain + StringTable.Get(406676); }
        }

        public string UrlS3PartBizComplete
        {
            get { return downloadDomain + StringTable.Get(406788); }
        }

        public string UrlS3PartRSComplete
        {
            get { return downloadDomain + StringTable.Get(406906); }
        }
        public string UrlS3PartUpload
        {
            // Fixed table entry, the same in both modes.
            get { return StringTable.Get(407030); }
        }
        public string UrlSystemNotifyResp
        {
            get { return shareDomain + StringTable.Get(407154); }
        }
        public string UrlSystemNotify
        {
            get { return shareDomain + StringTable.Get(407214); }
        }
        public string UrlGetBetaRelation
        {
            get { return shareDomain + StringTable.Get(407266); }
        }

        public string UrlLog
        {
            get { return logDomain + StringTable.Get(407328); }
        }
        /// <summary>
        /// 获取推送流统计
        /// </summary>
        public string UrlPushCollect
        {
            get { return logDomain + StringTable.Get(407346); }
        }

        public string UrlFriend
        {
            get { return shareDomain + StringTable.Get(407388); }
        }

        public string UrlAppMsgStat
        {
            get { return logDomain + StringTable.Get(407416); }
        }

        public string UrlPostActionData
        {
            // The only property built on dataDomain.
            get { return dataDomain + StringTable.Get(407440); }
        }
        public string UrlThirdPartyLogin
        {
            // Third-party login and the user lookup below are on businessDomain without apid.
            get { return businessDomain + StringTable.Get(407478); }
        }

        // 请求用户关联信息。
        public string UrlThirdPartyRegUser
        {
            get { return businessDomain + StringTable.Get(407626); }
        }

        public string UrlUpgradeLog
        {
            get { return logDomain + StringTable.Get(407670); }
        }

        public string UrlAirMirrorUseLog
        {
            get { return logDomain + StringTable.Get(407726); }
        }

        public string UrlGetUserPackapk
        {
            // Business API address, so it includes the apid segment.
            get { return businessDomain + apid + StringTable.Get(407792); }
        }
        /// <summary>
        /// 取消布署共享模式
        /// </summary>
        public string UrlUndeploy
        {
            get { return businessDomain + apid + StringTable.Get(407840); }
        }
        /// <summary>
        /// 取消授权请求
        /// </summary>
        public string UrlRSUndeploy
        {
            // Built on shareurl, unlike the business undeploy above, which uses businessDomain and
            // apid.
            get { return shareurl + StringTable.Get(407890); }
        }
        /// <summary>
        /// 当添加了设备昵称时，上传昵称
        /// </summary>
        public string UrlUpdateDeviceInfo
        {
            get { return businessDomain + apid + StringTable.Get(407934); }
        }
        /// <summary>
        /// 获取业务配置
        /// </summary>
        public string UrlBusinessSetting
        {
            get { return businessDomain + apid + StringTable.Get(408000); }
        }
        /// <summary>
        /// 获取远程协助的业务配置
        /// </summary>
        public string UrlRSSetting
        {
            // RS settings come from rsserverDomain with no apid, while the business settings above
            // use the apid form.
            get { return rsserverDomain + StringTable.Get(408128); }
        }
        /// <summary>
        /// 获取用户权限
        /// </summary>
        public string UrlGetUserAuthinfo
        {
            get { return businessDomain + apid + StringTable.Get(408228); }
        }
        /// <summary>
        /// 获取远程控制用户的权限
        /// </summary>
        public string UrlGetRSUserAuthinfo
        {
            get { return rsserverDomain + StringTable.Get(408362); }
        }
        /// <summary>
        /// 文件的操作记录
        /// </summary>
        public string UrlBizFileOperation
        {
            get { return logDomain + StringTable.Get(408432); }
        }
        /// <summary>
        /// 链接通道建立过程中的状态统计
        /// </summary>
        public string UrlLinkDeviceStat
        {
            get { return logDomain + StringTable.Get(408482); }
        }
        /// <summary>
        /// 发送反馈建议
        /// </summary>
        public string UrlFeedback
        {
            get
            {
                // Chooses a whole address by the flag on every call, independent of the domain
                // fields, so it follows IsTest at once.
                if (isTest)
                {
                    return StringTable.Get(408514);
                }
                return StringTable.Get(408640);
            }
        }
        /// <summary>
        /// 发送反馈建议
        /// </summary>
        public string UrlBusinessFeedback
        {
            // The business feedback address is built on shareDomain, unlike the flag-chosen
            // general feedback address above.
            get { return shareDomain + StringTable.Get(408756); }
        }
        /// <summary>
        /// 登录负载
        /// </summary>
        public string UrlPushLB
        {
            // vncDomain serves only this group of load-balancer and forward addresses.
            get { return vncDomain + StringTable.Get(408804); }
        }
        public string UrlPostLB
        {
            get { return vncDomain + StringTable.Get(408878); }
        }
        /// <summary>
        /// vnc adb forward post
        /// </summary>
        public string UrlVNCForward
        {
            get { return vncDomain + StringTable.Get(408952); }
        }
        /// <summary>
        /// 登录负载
        /// </summary>
        public string UrlDataLB
        {
            get { return vncDomain + StringTable.Get(409004); }
        }
        public string UrlBitDataLB
        {
            get { return vncDomain + StringTable.Get(409076); }
        }
        public string UrlPushStat
        {
            get
            {
                if (isTest)
                {
                    // Flag-chosen address, read fresh on each call like the other conditional
                    // getters.
                    return StringTable.Get(409154);
                }
                else
                {
                    return StringTable.Get(409236);
                }
            }
        }
        /// <summary>
        /// 手机被使用
        /// </summary>
        public string UrlBizNodeUse
        {
            get { return logDomain + StringTable.Get(409326); }
        }

        /// <summary>
        /// 建立反向通道
        /// </summary>
        public string UrlBizForwardClient
        {
            get { return logDomain + StringTable.Get(409356); }
        }
        /// <summary>
        /// 异常捕捉
        /// </summary>
        public string UrlErrorCollection
        {
            get { return logDomain + StringTable.Get(409396); }
        }

        /// <summary>
        /// 登录获取 token
        /// </summary>
        public string UrlGetToken
        {
            // Token request on businessDomain without apid, while the U-token refresh below
            // includes apid.
            get { return businessDomain + StringTable.Get(409446); }
        }

        /// <summary>
        /// 获取刷新token
        /// </summary>
        public string UrlOfRefreshToken
        {
            get { return businessDomain + StringTable.Get(409520); }
        }

        /// <summary>
        /// 获取刷新token
        /// </summary>
        public string UrlOfRefreshUToken
        {
            get { return businessDomain + apid + StringTable.Get(409658); }
        }
        /// <summary>
        /// 获取离线消息
        /// </summary>
        public string UrlOffLineMsg
        {
            // Fixed table entry with no domain prefix.
            get { return StringTable.Get(409812); }
        }

        public string UrlPCStat
        {
            get { return logDomain + StringTable.Get(409882); }
        }

        ////////////////////////////////////////////////////////////// PC
        /// <summary>
        /// 解除绑定
        /// </summary>
        public string UrlUnbindPC
        {
            // PC unbind is a share-domain address; the sign-out below uses the business API form
            // with apid.
            get { return shareDomain + StringTable.Get(410384); }
        }

        public string UrlSignout
        {
            get { return businessDomain + apid + StringTable.Get(410456); }
        }

        public string UrlPushToDevice
        {
            // Fixed table entry, so IsTest does not change it.
            get { return StringTable.Get(410532); }
        }

        public string UrlUpdatePC
        {
            get { return shareDomain + StringTable.Get(410730); }
        }

        #region 获取上传商授权
        public string UrlGetUploadAuth
        {
            // The upload-authorization addresses in this region sit on downloadDomain, except the
            // registered-user lookup, which uses businessDomain.
            get { return downloadDomain + StringTable.Get(410890); }
        }

        public string UrlGetSOSUploadAuth
        {
            get { return downloadDomain + StringTable.Get(410916); }
        }

        public string UrlCloudResponse
        {
            get { return downloadDomain + StringTable.Get(410960); }
        }

        public string UrlGetRegUser
        {
            get { return businessDomain + StringTable.Get(410994); }
        }
        #endregion

        public string UrlForgetPassword
        {
            // webDomain addresses such as password pages, login records and legal pages change
            // with the mode through LoadUrl.
            get { return webDomain + StringTable.Get(411030); }
        }

        public string UrlBusinessGetDevices
        {
            get { return businessDomain + apid + StringTable.Get(411082); }
        }

        public string UrlRSGetDevices
        {
            get { return rsserverDomain + StringTable.Get(411148); }
        }

        public string UrlChangePassword
        {
            get { return webDomain + StringTable.Get(411202); }
        }
        public string UrlBusinessLogin
        {
            get { return businessDomain + apid + StringTable.Get(411258); }
        }
        public string UrlNewBusinessLogin
        {
            get
            {
                // Whole address chosen by the flag at each read, not built from businessDomain.
                if (isTest)
                {
                    return StringTable.Get(411320);
                }
                else
                {
                    return StringTable.Get(411434);
                }
            }
        }
        /// <summary>
        /// 获取流量信息
        /// </summary>
        public string UrlGetDataflow
        {
            // Share-domain address; it changes only when LoadUrl refreshes shareDomain.
            get { return shareDomain + StringTable.Get(411538); }
        }
        public string UrlLoginRecord
        {
            get { return webDomain + StringTable.Get(411592); }
        }

        public string UrlAppIcon
        {
            get { return shareDomain + StringTable.Get(411656); }
        }

        public string UrlUploadStat
        {
            get { return logDomain + StringTable.Get(411750); }
        }
        public string UrlDownloadStat
        {
            get { return logDomain + StringTable.Get(411778); }
        }

        public string UrlCheckBusinessUpgrade
        {
            get { return shareDomain + StringTable.Get(411810); }
        }

        public string UrlEula
        {
            get { return webDomain + StringTable.Get(411994); }
        }
        public string UrlSignup
        {
            get { return webDomain + StringTable.Get(412038); }
        }
        public string UrlPrivacyPolicy
        {
            get { return webDomain + StringTable.Get(412066); }
        }

        public string UrlUpgradeWebPackage
        {
            get { return shareDomain + StringTable.Get(412116); }
        }

        public string UrlBusinessAutoLogin
        {
            get { return businessDomain + apid + StringTable.Get(412252); }
        }
        public string UrlBizPremium
        {
            // The premium, browser, policy and device-wall pages are on businessWebDomain.
            get { return businessWebDomain + StringTable.Get(412322); }
        }

        public string UrlRSPremium
        {
            get { return businessWebDomain + StringTable.Get(412432); }
        }
        public string UrlGarroVikBrowser
        {
            get { return businessWebDomain + StringTable.Get(412554); }
        }

        public string UrlPolicyConfigPage
        {
            get { return businessWebDomain + StringTable.Get(412610); }
        }

        public string DownloadRSApkUrl
        {
            get
            {
                // Picks the test or production entry on every read from the static flag.
                if (isTest)
                {
                    return StringTable.Get(412700);
                }
                return StringTable.Get(412868);
            }
        }

        public string CopyRSUrl
        {
            get
            {
                // Same flag-based choice as the download address above, for the copy link.
                if (isTest)
                {
                    return StringTable.Get(413026);
                }
                return StringTable.Get(413112);
            }
        }
        public string UrlGarroVikDeviceWall
        {
            get { return businessWebDomain + StringTable.Get(413188); }
        }

        public string UrlGarroVik
        {
            // The site, download, trial, about and beta pages all sit on webDomain.
            get { return webDomain + StringTable.Get(413284); }
        }

        public string UrlGarroVikDownload
        {
            get { return webDomain + StringTable.Get(413314); }
        }

        public string UrlGarroVikBusinessTrial
        {
            get { return webDomain + StringTable.Get(413344); }
        }

        public string UrlGarroVikBusinessAboutUS
        {
            get { return webDomain + StringTable.Get(413376); }
        }

        public string UrlGarroVikBusinessDownload
        {
            get { return webDomain + StringTable.Get(413412); }
        }

        public string UrlGarroVikBeta
        {
            get { return webDomain + StringTable.Get(413440); }
        }

        public string UrlQiniu
        {
            // Fixed table entry with no domain in front.
            get { return StringTable.Get(413456); }
        }
        /// <summary>
        /// 七牛云存储 ： 获取上传文件的授权
        /// </summary>
        public string UrlS3FeedbackAuthPart
        {
            // The feedback upload authorization and completion addresses use downloadDomain.
            get { return downloadDomain + StringTable.Get(413498); }
        }
        /// <summary>
        /// 七牛云存储 ： 多块上传 post 完成通知
        /// </summary>
        public string UrlS3FeedbackComplete
        {
            get { return downloadDomain + StringTable.Get(413664); }
        }
        /// <summary>
        /// 获取反馈上传授权
        /// </summary>
        public string UrlFeedbackAuth
        {
            get { return downloadDomain + StringTable.Get(413778); }
        }
        /// <summary>
        /// 绑定反馈客户端
        /// </summary>
        public string UrlFeedbackBind
        {
            get { return downloadDomain + StringTable.Get(413822); }
        }
        public string UrlPCFeedback
        {
            // PC feedback goes to shareDomain, not to the download domain used by the upload steps
            // above.
            get { return shareDomain + StringTable.Get(413854); }
        }
        /// <summary>
        /// 七牛文件管理统计 ： 上传文件名和大小
        /// </summary>
        public string UrlFileManagerOfUpload
        {
            // File manager upload and download statistics, both on logDomain.
            get { return logDomain + StringTable.Get(413898); }
        }
        /// <summary>
        /// 七牛文件管理统计 ： 下载文件名和大小
        /// </summary>
        public string UrlFileManagerOfDownload
        {
            get { return logDomain + StringTable.Get(413942); }
        }
        /// <summary>
        /// 添加用户登录统计
        /// </summary>
        public string UrlNewLoginStat
        {
            get { return logDomain + StringTable.Get(413990); }
        }
        /// <summary>
        /// 添加用户屏幕截图使用统计
        /// </summary>
        public string UrlScreenCaptureUseLog
        {
            get { return logDomain + StringTable.Get(414026); }
        }
        public string UrlCameraUseLog
        {
            get { return logDomain + StringTable.Get(414088); }
        }
        /// <summary>
        /// Paths of the three addresses that callers name and this class did not hold (cloud and
        /// IME statistics, the how-to-add-devices page). They are hidden strings whose table ids
        /// are not in this source, so they read as a missing lookup does (null).
        /// </summary>
        static readonly string pathAirCloudStat = null, pathAirIMEStat = null, pathHowToAddDevices = null;
        public string UrlAirCloudStat
        {
            get { return logDomain + pathAirCloudStat; }
        }
        public string UrlAirIMEStat
        {
            get { return logDomain + pathAirIMEStat; }
        }
        /// <summary>
        /// A business web page; its path takes the UI language as {0}.
        /// </summary>
        public string UrlHowToAddDevices
        {
            get { return businessWebDomain + pathHowToAddDevices; }
        }
        /// <summary>
        /// Business : GET SMS common config
        /// </summary>
        public string UrlGetBusinessCommonConfig
        {
            // Common config read from shareDomain, so it follows the current mode.
            get { return shareDomain + StringTable.Get(414136); }
        }
        public string UrlBusinessHome
        {
            // The business home and two-step pages are built on businessWebDomain.
            get { return businessWebDomain + StringTable.Get(414180); }
        }
        public string UrlBusinessTwoStepValid
        {
            get { return businessWebDomain + StringTable.Get(414274); }
        }
        public string UrlRSUseLog
        {
            get { return logDomain + StringTable.Get(414292); }
        }

        /// <summary>
        /// 获取刷新token
        /// </summary>
        public string UrlOfRefreshRSUToken
        {
            // Built on shareurl, so it follows the same per-mode table ids as rsserverDomain.
            get { return shareurl + StringTable.Get(414320); }
        }

        public string UrlRSLogin
        {
            get { return shareurl + StringTable.Get(414462); }
        }
        /// <summary>
        /// 通过PC端的SOS终端的共享码 获取其user信息
        /// </summary>
        public string UrlGetSOSShare
        {
            get { return shareurl + StringTable.Get(414500); }
        }

        public string UrlNonRootHelper
        {
            get { return businessWebDomain + StringTable.Get(414542); }
        }

        public string UrlUsbInstall
        {
            get { return businessWebDomain + StringTable.Get(414602); }
        }

        public string UrlGetProvisioning
        {
            // Provisioning addresses use the business API form, businessDomain + apid + path.
            get { return businessDomain + apid + StringTable.Get(414660); }
        }

        public string UrlGetProvisioninglist
        {
            get { return businessDomain + apid + StringTable.Get(414728); }
        }

        public string UrlGetBusinessUserPackage
        {
            // Share-domain address, not part of the business API group around it.
            get { return shareDomain + StringTable.Get(414798); }
        }

        public string UrlBusinessDeviceGroups
        {
            // The device group and batch device addresses follow the businessDomain + apid + path
            // order.
            get { return businessDomain + apid + StringTable.Get(414904); }
        }

        public string UrlBusinessBatchGetDevices
        {
            get { return businessDomain + apid + StringTable.Get(414966); }
        }

        public string UrlSignupWeb
        {
            get {
                // Like the other conditional getters, it reads the static flag on each call and
                // does not depend on LoadUrl having run.
                if (isTest)
                {
                    return StringTable.Get(415050);
                }
                else
                {
                    return StringTable.Get(415170);
                }
            }
        }
    }
}
