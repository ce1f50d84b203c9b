/*
 * Handler signature that takes a sender and a ProgressEventArgs.
 */
namespace ICSharpCode.SharpZipLib.Core
{
    public delegate void ProgressHandler(
        System.Object sender, ICSharpCode.SharpZipLib.Core.ProgressEventArgs 
        e);
}
