using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
    /// <summary>
    /// Single method that supplies a Stream as a data source.
    /// </summary>
    public interface IStaticDataSource
    {
        Stream GetSource();
    }
}
