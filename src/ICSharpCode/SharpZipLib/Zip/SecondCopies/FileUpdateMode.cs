/*
 * Two update modes, where Safe is zero and therefore the default value.
 */
namespace ICSharpCode.SharpZipLib.Zip
{
    public enum FileUpdateMode
    {
        Safe = 0,
        Direct = 1,
    }
}
