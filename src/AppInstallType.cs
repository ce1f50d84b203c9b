/// <summary>
/// Outcome of an app install: success, or which stage failed; default value is Succeed.
/// </summary>
public enum AppInstallType
{
    Succeed, 
    LinkError, 
    DownloadError,
    AppleAnalyseError, 
    InstallError
}
