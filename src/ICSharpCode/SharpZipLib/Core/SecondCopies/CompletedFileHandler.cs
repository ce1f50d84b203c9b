/*
 * Handler signature that takes a sender and a ScanEventArgs, the same shape as ProcessFileHandler.
 */
namespace ICSharpCode.SharpZipLib.Core
{
    public delegate void CompletedFileHandler(
        System.Object sender, ICSharpCode.SharpZipLib.Core.ScanEventArgs 
        e);
}
