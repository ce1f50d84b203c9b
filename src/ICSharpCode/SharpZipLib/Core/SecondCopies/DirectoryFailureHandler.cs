/*
 * Failure handler signature that shares ScanFailureEventArgs with FileFailureHandler.
 */
namespace ICSharpCode.SharpZipLib.Core
{
    public delegate void DirectoryFailureHandler(
        System.Object sender, ICSharpCode.SharpZipLib.Core.ScanFailureEventArgs 
        e);
}
