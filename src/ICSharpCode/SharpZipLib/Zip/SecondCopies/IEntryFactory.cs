/*
 * Builds ZipEntry objects for files or directories, with overloads that add flags for using the
 * file system and for replacing the file name. It also exposes a settable INameTransform, whose
 * TransformFile takes the same kind of replace flag.
 */
using ICSharpCode.SharpZipLib.Core;

namespace ICSharpCode.SharpZipLib.Zip
{
    public interface IEntryFactory
    {
        ZipEntry MakeFileEntry(string fileName);

        ZipEntry MakeFileEntry(string fileName, bool useFileSystem);

        ZipEntry MakeFileEntry(string fileName, bool useFileSystem, bool blnReplaceFileName);

        ZipEntry MakeDirectoryEntry(string directoryName);

        ZipEntry MakeDirectoryEntry(string directoryName, bool useFileSystem);

        INameTransform NameTransform
        {
            get; set;
        }
    }
}
