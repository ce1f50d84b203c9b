/*
 * Uploads one file to cloud storage in fixed-size blocks. The constructor picks the storage
 * service from the task's CloudType, which fixes BlockSize. Start splits the file into per-block
 * records kept in taskInfo.BlockExtra, then hands the task and the update delegate to an S3 or
 * Qiniu client. Stop shuts that client down.
 */
using System;
using System.Collections.Specialized;

namespace GarroVik
{
    public class BlkputClient
    {
        #region Properties

        private TaskActionDelegate onTaskUpdate;

        /// <summary>
        /// Lock-free subscribe and unsubscribe. Each loop retries CompareExchange until no other
        /// thread has changed onTaskUpdate between the read and the swap.
        /// </summary>
        public event TaskActionDelegate TaskUpdate
        {
            add
            {
                TaskActionDelegate d;
                TaskActionDelegate onEvent = onTaskUpdate;

                do
                {
                    d = onEvent;
                    TaskActionDelegate d2 = (TaskActionDelegate)Delegate.Combine(d, value);
                    onEvent = System.Threading.Interlocked.CompareExchange(ref onTaskUpdate, d2, d);
                } while (onEvent != d);
            }

            remove
            {
                TaskActionDelegate d;
                TaskActionDelegate onEvent = onTaskUpdate;

                do
                {
                    d = onEvent;
                    TaskActionDelegate d2 = (TaskActionDelegate)Delegate.Remove(d, value);
                    onEvent = System.Threading.Interlocked.CompareExchange(ref onTaskUpdate, d2, d);
                } while (onEvent != d);
            }
        }

        private TaskInfo taskInfo;

        private IClient client;

        private bool useS3;

        /// <summary>
        /// Bytes per block. It defaults to 4 MiB and is replaced by the configured size for AWS or
        /// Qiniu.
        /// </summary>
        public long BlockSize;

        #endregion Properties


        public BlkputClient(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            BlockSize = 1024 * 1024 * 4;

            if (taskUpdate != null)
            {
                onTaskUpdate = taskUpdate;
            }
            useS3 = false;
            taskInfo = task;

            switch (taskInfo.CloudType)
            {
                case TaskAction.AMAZON_CLOUD:
                    useS3 = true;
                    BlockSize = (int)AirConfig.Shares.AWSBlockSize;
                    break;
                case TaskAction.QINIU_CLOUD:
                    // Qiniu
                    BlockSize = (int)AirConfig.Shares.QiniuBlockSize;
                    break;
                // An unrecognised cloud type marks the task Failed, and BlockSize keeps the 4 MiB
                // default.
                default:

                    taskInfo.Status = TaskStatusEnum.Failed;
                    break;
            }
        }

        public void Start()
        {
            var fileName = taskInfo.FilePath;
            var fileSize = taskInfo.FileSize;
            // Rounds up, so a 10 MiB file with 4 MiB blocks gives 3 blocks, and an empty file
            // gives none.
            var blkCount = GetBlkCount(taskInfo.FileSize);

            if (taskInfo.BlockExtra == null)
            {
                taskInfo.BlockExtra = new BlkputExtra(3);
            }

            // An existing Blocks array is kept as it is. Only null slots below get new records, so
            // earlier per-block state such as OK or Ctx survives a restart.
            if (taskInfo.BlockExtra.Blocks == null)
            {
                taskInfo.BlockExtra.Blocks = new BlkputRet[blkCount];
            }

            var length = BlockSize;

            for (var i = 0; i < blkCount; i++)
            {
                // Only the last block is shorter. In the 10 MiB example the offsets are 0, 4 and 8
                // MiB, and the last length is 10 − 2×4 = 2 MiB.
                if (i == blkCount - 1)
                {
                    length = taskInfo.FileSize - i * BlockSize;
                }

                if (taskInfo.BlockExtra.Blocks[i] == null)
                {
                    taskInfo.BlockExtra.Blocks[i] = new BlkputRet() { Index = i, Offset = i * BlockSize, Length = length };                    
                }
            }

            if (useS3)
            {
                // The chosen client gets the same taskInfo, including the block array filled
                // above, and reports progress through onTaskUpdate.
                client = new S3.S3Client(taskInfo, onTaskUpdate);
            }
            else
            {
                client = new Qiniu.QiniuClient(taskInfo, onTaskUpdate);
            }

            client.Start();
        }

        public void Stop()
        {
            if (client != null)
            {
                client.Stop();
                // Clearing the reference makes a second Stop do nothing.
                client = null;
            }
        }

        private int GetBlkCount(long fileSize)
        {
            return (int)Math.Ceiling((double)fileSize / (double)BlockSize);
        }
    }

    /// <summary>
    /// Upload settings and per-block state carried on a TaskInfo. TryTimes defaults to 3.
    /// </summary>
    public class BlkputExtra
    {
        #region Properties

        public NameValueCollection CallbackParams;

        public string CustomMeta;

        public string MimeType;

        public int ChunkSize;

        public int TryTimes;

        public BlkputRet[] Blocks;

        #endregion Properties

        public BlkputExtra(int tryTimes = 3)
        {
            TryTimes = tryTimes;
        }
    }

    #region BlkputRet
    /// <summary>
    /// Record for one block of the file: its position and size, set when Start creates it, and the
    /// results filled in by the upload client.
    /// </summary>
    public class BlkputRet
    {
        #region Properties

        private long offset;

        /// <summary>
        /// offset
        /// </summary>
        public long Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        private long length;

        /// <summary>
        /// length
        /// </summary>
        public long Length
        {
            get { return length; }
            set { length = value; }
        }

        private bool isSent;

        public bool IsSent
        {
            get { return isSent; }
            set { isSent = value; }
        }

        private int index;

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        private bool ok;
        /// <summary>
        /// 上传是否成功
        /// </summary>
        public bool OK
        {
            get { return ok; }
            set { ok = value; }
        }

        private string ctx;
        /// <summary>
        /// Block返回的Ctx
        /// </summary>
        public string Ctx
        {
            get { return ctx; }
            set { ctx = value; }
        }

        private string checkSum;
        /// <summary>
        /// Block传输后生成的checksum
        /// </summary>
        public string CheckSum
        {
            get { return checkSum; }
            set { checkSum = value; }
        }

        private uint crc32;

        public uint Crc32
        {
            get { return crc32; }
            set { crc32 = value; }
        }

        private string eTag;

        public string ETag
        {
            get { return eTag; }
            set { eTag = value; }
        }
        #endregion Properties


        #region Construct
        public BlkputRet()
        {
        }

        #endregion
    }
    #endregion
}
