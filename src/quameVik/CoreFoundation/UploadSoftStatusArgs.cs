/*
 * Plain data carriers for status reports: purchase details, download progress, install results and
 * login state. Each carrier starts from empty strings or sentinel values set in its initializers
 * or constructor. The download status carrier can be filled straight from a multi-thread download
 * item, which copies its timing, progress, status, speed, server, URL and size.
 */
using System;

namespace quameVik.CoreFoundation
{
    public class SalesInfoPara
    {
        public string PurchaseDate { get; set; }
        public string LastUnbrickDate { get; set; }
        public string CovEndDate { get; set; }
        public string PurchCountry { get; set; }

        public SalesInfoPara()
        {
            PurchaseDate = "";
            LastUnbrickDate = "";
            CovEndDate = "";
            PurchCountry = "";
        }
    }
    /// <summary>
    /// 下载状态
    /// </summary>
    public class UploadSoftStatusArgs
    {
        public string UrlId { get; set; } = "";
        public UploadSoftStatus DownloadStatus { get; set; } = UploadSoftStatus.None;
        /// <summary>
        /// The MinValue and -1 defaults mark times, progress, state and speed that were never set,
        /// as with the id-only constructor.
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.MinValue;
        public DateTime UpdateTime { get; set; } = DateTime.MinValue;
        public Int32 Progress { get; set; } = -1;
        public int State { get; set; } = -1;
        public string ServerIP { get; set; } = string.Empty;
        public Int64 Speed { get; set; } = -1;

        public string Url { get; set; } = string.Empty;

        public string Size { get; set; } = string.Empty;

        /// <summary>
        /// Only the id and status are set, so every other field keeps its default.
        /// </summary>
        public UploadSoftStatusArgs(string id, UploadSoftStatus downloadStatus)
        {
            UrlId = id;
            DownloadStatus = downloadStatus;
        }
        public UploadSoftStatusArgs(MultiThreadDownloadItemInfo info, UploadSoftStatus downloadStatus)
        {
            DownloadStatus = downloadStatus;
            // Prefers a non-empty LoadId as the identifier and falls back to the item's UrlId, so
            // an empty LoadId yields info.UrlId.
            if (info.LoadId.Length > 0)
                UrlId = info.LoadId;
            else
                UrlId = info.UrlId;
            CreateTime = info.CreateTime;
            UpdateTime = info.UpdateTime;
            Progress = info.Progress;
            // The status is stored as its integer enum value, so State holds a number rather than
            // the enum type.
            State = (int)info.Status;
            Speed = info.AverageSpeed;
            ServerIP = info.ServerIP;
            Url = info.Url;
            Size = info.ResourceSize.ToString();
        }
    }

    /// <summary>
    /// 安装状态
    /// </summary>
    public class InstallSoftStatusArgs
    {
        public string UrlId { get; set; }
        public UploadSoftStatus InstallStatus { get; set; }

        public bool IsCracked { get; set; }

        public string DeviceIdentity { get; set; }

        public string DownloadSpeed { get; set; }
        public string ErrorInfo { get; set; }

        /// <summary>
        /// The defaults describe an install with no result yet: status Unknow, not cracked, and
        /// empty identity, speed and error text.
        /// </summary>
        public InstallSoftStatusArgs()
        {
            UrlId = "";
            InstallStatus = UploadSoftStatus.Unknow;
            DeviceIdentity = "";
            DownloadSpeed = "";
            ErrorInfo = "";
        }
    }

    /// <summary>
    /// 登陆状态
    /// </summary>
    public class AppleBySoftStatusArgs
    {
        private string _extraInfo;

        public string AppleAccount { get; set; }
        public string ItemId { get; set; }
        public SoftDownloadErrorState Type { get; set; }
        public string Info { get; set; }
        public bool IsTBAccount { get; set; }

        public bool IsLoginStatus { get; set; }

        /// <summary>
        /// Only the login flag varies between instances, while Type starts at Nomal and every
        /// string starts empty.
        /// </summary>
        public AppleBySoftStatusArgs(bool isLogin)
        {
            AppleAccount = "";
            ItemId = "";
            Type = SoftDownloadErrorState.Nomal;
            Info = "";
            _extraInfo = "";
            IsLoginStatus = isLogin;
        }
    }
}
