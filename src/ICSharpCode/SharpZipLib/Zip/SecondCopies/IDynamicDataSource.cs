using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
    public interface IDynamicDataSource
    {
        /// <summary>
        /// Get a data source for a ZipEntry
        /// </summary>
        /// <param name="entry">The entry to get a source for.</param>
        /// <param name="name">The name for data if known.</param>
        Stream GetSource(ZipEntry entry, string name);
    }
}
