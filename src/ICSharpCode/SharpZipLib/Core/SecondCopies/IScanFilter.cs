/*
 * Single predicate that decides whether a given name matches.
 */
using System;

namespace ICSharpCode.SharpZipLib.Core
{
    public interface IScanFilter
    {
        Boolean IsMatch(String name);
    }
}
