/*
 * Two choices: FindFirstError is 0 and the default, and FindAllErrors is 1.
 */
namespace ICSharpCode.SharpZipLib.Zip
{
    public enum TestStrategy
    {
        FindFirstError,
        FindAllErrors,
    }
}
