using System.Collections.Generic;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// The download queue's contract; the program reaches the queue only through
    /// MultiThreadDownload.Instance().
    /// </summary>
    public interface IMultiThreadDownload
    {
    }

    /// <summary>
    /// Per download address: how many connections to it were counted while the download was
    /// young (count), and the parts now downloading from it (list).
    /// </summary>
    public class IWThreadCountInfo
    {
        public int count;

        public List<MultiThreadDownloadSubThreadInfo> list = new List<MultiThreadDownloadSubThreadInfo>();
    }
}
