/*
 * Same shape as DirectoryFailureHandler: a sender plus a ScanFailureEventArgs.
 */
namespace ICSharpCode.SharpZipLib.Core
{
    public delegate void FileFailureHandler(
        System.Object sender, ICSharpCode.SharpZipLib.Core.ScanFailureEventArgs 
        e);
}
