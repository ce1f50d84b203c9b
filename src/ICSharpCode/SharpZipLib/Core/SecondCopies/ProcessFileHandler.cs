/*
 * Handler signature that takes a sender and a ScanEventArgs, the same shape as
 * CompletedFileHandler.
 */
namespace ICSharpCode.SharpZipLib.Core
{
    public delegate void ProcessFileHandler(
        System.Object sender, ICSharpCode.SharpZipLib.Core.ScanEventArgs e);
}
