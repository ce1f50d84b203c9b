/*
 * Explicit values Off 0, On 1 and Dynamic 2, so Off is the default.
 */
namespace ICSharpCode.SharpZipLib.Zip
{
    public enum UseZip64
    {
        Off = 0,
        On = 1,
        Dynamic = 2,
    }
}
