/*
 * Groups a list of byte-range download records under an integer index, and the constructor starts
 * that list empty so records can be added straight away.
 */
using System.Collections.Generic;
using quameVik.CoreFoundation;

namespace MonoDevelopTools
{
    internal class DownloadThreadGroup
    {
        public int Index;
        public List<MultiThreadDownloadSubThreadInfo> SubThreadInfos;
        public DownloadThreadGroup()
        {
            SubThreadInfos = new List<MultiThreadDownloadSubThreadInfo>();
        }
    }
}
