/*
 * Handler signature that takes a sender and a DirectoryEventArgs.
 */
namespace ICSharpCode.SharpZipLib.Core
{
    public delegate void ProcessDirectoryHandler(
        System.Object sender, ICSharpCode.SharpZipLib.Core.DirectoryEventArgs 
        e);
}
