using System.Collections.Generic;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Implementers must also satisfy every IUSB member. Both InstalledApplications overloads
    /// return a dictionary keyed by string, and the isRefresh overload lets a caller ask for a
    /// forced reload.
    /// </summary>
    public interface IDevice : IUSB
    {
        /// <summary>
        /// 是否成功连接
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// 已安装的应用程序
        /// </summary>
        /// <param name="appType">应用类型</param>
        /// <returns>应用程序集合</returns>
        Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType);
        /// <summary>
        /// 已安装的应用程序
        /// </summary>
        /// <param name="appType">应用类型</param>
        /// <param name="isRefresh">是否强制刷新</param>
        /// <returns>应用程序集合</returns>
        Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType, bool isRefresh);
    }
}
