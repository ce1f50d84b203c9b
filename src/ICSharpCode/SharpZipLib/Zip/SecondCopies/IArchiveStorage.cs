/*
 * Storage contract that exposes an update mode plus methods each returning a Stream: temporary
 * output, its final form, a temporary copy, or a direct-update stream.
 */
using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
    public interface IArchiveStorage
    {
        FileUpdateMode UpdateMode
        {
            get;
        }

        Stream GetTemporaryOutput();

        Stream ConvertTemporaryToFinal();

        Stream MakeTemporaryCopy(Stream stream);

        Stream OpenForDirectUpdate(Stream stream);

        void Dispose();
    }
}
