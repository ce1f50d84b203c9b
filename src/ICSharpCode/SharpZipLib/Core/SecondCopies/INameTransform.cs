/*
 * Maps names to new forms, taking a replace flag for files but none for directories.
 */
using System;

namespace ICSharpCode.SharpZipLib.Core
{
    public interface INameTransform
    {
        String TransformFile(String name, bool blnReplaceFileName);

        String TransformDirectory(String name);
    }
}
