/*
 * Method codes with explicit values, where Stored is zero and therefore the default.
 */
namespace ICSharpCode.SharpZipLib.Zip
{
    public enum CompressionMethod
    {
        Stored = 0x0000,
        Deflated = 0x0008,
        Deflate64 = 0x0009,
        BZip2 = 0x000B,
        WinZipAES = 0x0063
    }
}
