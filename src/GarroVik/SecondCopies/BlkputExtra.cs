using System.Collections.Specialized;

namespace GarroVik
{
    /// <summary>
    /// Upload options and the state of each block kept on a task so an interrupted upload can
    /// resume.
    /// </summary>
    public class BlkputExtra
    {
        /// <summary>
        /// 上传成功后，Qiniu-Callback-Body 的额外响应字段列表
        /// </summary>
        public NameValueCollection CallbackParams;
        /// <summary>
        /// 自定义元数据，必须以"x-qn-meta-"前缀开头
        /// </summary>
        public string CustomMeta;
        /// <summary>
        /// 文件类型
        /// </summary>
        public string MimeType;
        /// <summary>
        /// 上传时块大小
        /// </summary>
        public int ChunkSize;
        /// <summary>
        /// 上传时尝试次数
        /// </summary>
        public int TryTimes;

        /// <summary>
        /// 上传的块的进再处理
        /// </summary>
        public BlkputRet[] Blocks;

        public BlkputExtra(int tryTimes = 3)
        {
            TryTimes = tryTimes;
        }

    }
}
