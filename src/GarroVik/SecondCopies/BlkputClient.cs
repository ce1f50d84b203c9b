/*
 * Splits a task's file into fixed-size blocks and hands the upload to an S3 or Qiniu client,
 * chosen by the task's cloud type. The constructor takes the block size from shared config. Start
 * builds any missing per-block records on the task and then creates and starts the client. Stop
 * stops that client and releases it.
 */
using System;
using Qiniu;
namespace GarroVik
{
    public class BlkputClient
    {
        private TaskInfo _task;
        private IClient _client;
        private bool _isAmazon;

        /// <summary>
        /// Defaults to 4 MiB (4 * 1024 * 1024 bytes). The constructor replaces it for known cloud
        /// types, and Start derives the block count and the offsets from it.
        /// </summary>
        public long BlockSize = 4 * 1024 * 1024;

        public event TaskActionDelegate TaskUpdate;

        public BlkputClient(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            if (taskUpdate != null)
            {
                TaskUpdate = taskUpdate;
            }

            _isAmazon = false;
            _task = task;

            switch (_task.CloudType)
            {
                case "a":
                    _isAmazon = true;
                    BlockSize = (int)AirConfig.ShareInstance.AWSBlockSize;
                    break;
                case "q":
                    BlockSize = (int)AirConfig.ShareInstance.QiniuBlockSize;
                    break;
                // An unrecognised cloud type marks the task Failed and keeps the default block
                // size.
                default:
                    _task.Status = TaskStatusEnum.Failed;
                    break;
            }

        }

        public void Start()
        {
            var fname = _task.FilePath;
            var fsize = _task.FileSize;

            int blkCount = block_count(_task.FileSize);

            if (_task.BlockExtra == null)
            {
                _task.BlockExtra = new BlkputExtra(3);
            }

            if (_task.BlockExtra.Blocks == null)
            {
                _task.BlockExtra.Blocks = new BlkputRet[blkCount];
            }

            long size = BlockSize;

            for (int i = 0; i < blkCount; i++)
            {
                // Every block except the last is BlockSize long, and the last takes the remainder.
                // A 10 MiB file with 4 MiB blocks gives 3 blocks at offsets 0, 4 and 8 MiB, and
                // the last one is 2 MiB long.
                if (i == blkCount - 1)
                {
                    size = _task.FileSize - i * BlockSize;
                }

                // Only empty slots are filled, so block records already on a resumed task keep
                // their sent flags and results.
                if (_task.BlockExtra.Blocks[i] == null)
                {
                    _task.BlockExtra.Blocks[i] = new BlkputRet();
                    _task.BlockExtra.Blocks[i].Index = i;
                    _task.BlockExtra.Blocks[i].Offset = i * BlockSize;
                    _task.BlockExtra.Blocks[i].Length = size;
                }

            }

            if (_isAmazon)
            {
                _client = new S3.S3Client (_task,TaskUpdate);
            }
            else
            {
                _client = new Qiniu.QiniuClient(_task,TaskUpdate);
            }

            _client.Start();

        }

        public void Stop()
        {
            if (_client != null)
            {
                _client.Stop();
                // Clearing the reference makes a second Stop call do nothing.
                _client = null;
            }
        }

        /// <summary>
        /// 分块数
        /// </summary>
        /// <returns>The count.</returns>
        /// <param name="fsize">Fsize.</param>
        private int block_count(long fsize)
        {
            // Rounding up gives a partial tail its own block, and a zero-byte file gives zero
            // blocks.
            return ((int)Math.Ceiling((double)fsize / (double)BlockSize));
        }

    }
}
