/*
 * Callback that receives the TarArchive, the TarEntry concerned and a text message.
 */
namespace ICSharpCode.SharpZipLib.Tar
{
    public delegate void ProgressMessageHandler(
        ICSharpCode.SharpZipLib.Tar.TarArchive archive, ICSharpCode.SharpZipLib.Tar.TarEntry 
        entry, System.String message);
}
