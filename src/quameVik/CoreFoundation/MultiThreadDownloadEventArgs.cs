/*
 * Splits a resource of known size into contiguous byte ranges, one
 * MultiThreadDownloadSubThreadInfo per range, and keeps those records in a binary config file so a
 * download can be resumed. Init stores the URL pairs and the size, then calls InitSubInfos to
 * build the ranges. SaveConfig and Save write the size followed by every record, and
 * ReLoadFromConfig reads the same layout back, replacing the records. The layout is an 8-byte
 * size, then for each record SubInfoLenght, From, To, ReceiveLength, a byte count with the URL's
 * UTF-8 bytes, and a byte count with the referrer's bytes. Read and write exceptions are
 * swallowed, so state stays wherever the failure left it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 多线程下载事件对象
    /// </summary>
    public class MultiThreadDownloadEventArgs : MultiThreadDownloadCompletedEventArgs
    {
        #region <<-- Properties -->>

        private Foundation.NSUrlConnection _Connection;
        public Foundation.NSUrlConnection Connection
        {
            get { return _Connection; }
            set { _Connection = value; }
        }

        /// <summary>
        /// Smallest chunk length used when splitting; ResourceSize divided by this gives the first
        /// candidate range count in InitSubInfos.
        /// </summary>
        long _minSpilitLength = 204800;


        /// <summary>
        /// Upper bound on the number of ranges for a single URL; InitSubInfos overwrites it with
        /// the URL count when several URLs are given.
        /// </summary>
        int _maxThreadCount = 2;


        /// <summary>
        /// In each pair, Key becomes a record's Url and Value its ReferenceUrl, as InitSubInfos
        /// assigns them.
        /// </summary>
        List<KeyValuePair<string, string>> urlInfos = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Backing list for SubThreadInfos; InitSubInfos and ReLoadFromConfig rebuild it, and Save
        /// writes it out in order.
        /// </summary>
        List<MultiThreadDownloadSubThreadInfo> subThreadInfos = new List<MultiThreadDownloadSubThreadInfo>();


        long _speed = 0;
        /// <summary>
        /// 实时速度（单位：字节/秒）
        /// </summary>
        public long Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        long _left = -1;
        /// <summary>
        /// 剩余时间（秒），小于0时未知
        /// </summary>
        public long LeftTime
        {
            get { return _left; }
            set { _left = value; }
        }

        private bool _isSingleThread = false;
        /// <summary>
        /// 使用单线程
        /// </summary>
        public bool IsSingleThread
        {
            get { return _isSingleThread; }
            set { _isSingleThread = value; }
        }


        /// <summary>
        /// 获取线程信息
        /// </summary>
        public ReadOnlyCollection<MultiThreadDownloadSubThreadInfo> SubThreadInfos
        {
            get
            {
                // Wraps the live list rather than a snapshot, so later rebuilds show through, but
                // callers cannot add or remove entries.
                return new ReadOnlyCollection<MultiThreadDownloadSubThreadInfo>(subThreadInfos);
            }
     
        }



        #endregion

        /// <summary>
        /// Example with one URL and multi-threading: a size of 1,000,000 gives count 4, which is
        /// capped to 2 with length 500,000, so the ranges are 0-499999 and 500000-999999. A size of
        /// 500,000 gives count 2, not above the cap, so length stays 204,800 and the ranges are
        /// 0-204799 and 204800-499999, the last one taking the remainder.
        /// </summary>
        void InitSubInfos()
        {
            long count = ResourceSize / _minSpilitLength;
            long length = 0L;

            // Sizes below the minimum chunk, including zero or negative sizes, divide to zero or
            // less, so count is raised to one range.
            if (count < 1) 
                count = 1;

            if (urlInfos.Count == 1)
            {
                if (_isSingleThread)
                {
                    length = ResourceSize;
                    count = 1;
                }
                else
                {
                    if (count > _maxThreadCount)
                    {
                        length = ResourceSize / _maxThreadCount;
                        count = _maxThreadCount;
                    }
                    else
                    {
                        length = _minSpilitLength;
                    }
                }
            }
            else
            {
                // A negative size with several URLs yields one range from the first URL whose To
                // is below zero.
                if (ResourceSize < 0)
                {
                    length = ResourceSize;
                    count = 1;
                }
                else
                {
                    // Capping count at the URL count keeps the index i used below within urlInfos,
                    // so each range gets its own URL.
                    _maxThreadCount = urlInfos.Count;
                    if (count > _maxThreadCount)
                    {
                        length = ResourceSize / _maxThreadCount;
                        count = _maxThreadCount;
                    }
                    else
                    {
                        length = _minSpilitLength;
                    }
                }
            }
            long currentLen = 0;
            // Clearing first makes each call replace the ranges instead of appending to them.
            subThreadInfos.Clear();

            for (int i = 0; i < count; i++)
            {
                // A single URL is shared by every range; otherwise range i uses pair i.
                int urlIndex = urlInfos.Count == 1 ? 0 : i;
                MultiThreadDownloadSubThreadInfo info = new MultiThreadDownloadSubThreadInfo(this);
                info.From = currentLen;
                info.Url = urlInfos[urlIndex].Key;
                info.ReferenceUrl = urlInfos[urlIndex].Value;
                // Sets the throughput baseline to the current received count, zero for a new
                // record, so Thruput counts only bytes received from now on.
                info.LastReceiveLength = info.ReceiveLength;
                info.StartTime = DateTime.Now;
                // The last range always ends at ResourceSize - 1, absorbing whatever integer
                // division left over.
                if (i == count - 1)
                {
                    info.To = ResourceSize - 1;
                }
                else
                {
                    info.To = currentLen + length - 1;
                }

                subThreadInfos.Add(info);

                // The next range starts directly after this one, so the ranges have no gaps or
                // overlaps.
                currentLen = info.To + 1;
            }
        }




        /// <summary>
        /// Reads the size, then records until the position reaches Length - 1; a missing or short
        /// file raises an exception that is swallowed, keeping any records read so far.
        /// </summary>
        internal void ReLoadFromConfig()
        {
            try
            {
                using (FileStream fs = new FileStream(ConfigPath, System.IO.FileMode.Open , System.IO.FileAccess.Read))
                {
                    // One 8-byte buffer is reused for every long field and length prefix.
                    byte[] bufferLength = new byte[BitConverter.GetBytes(0L).Length];

                    fs.Read(bufferLength, 0, bufferLength.Length);

                    ResourceSize = BitConverter.ToInt64(bufferLength, 0);

                    subThreadInfos.Clear();

                    while (fs.Position < fs.Length - 1)
                    {
                        MultiThreadDownloadSubThreadInfo info = new MultiThreadDownloadSubThreadInfo(this);
                        // Records where this record begins in the file, matching what Save
                        // assigns.
                        info.OffSet = fs.Position;

                        fs.Read(bufferLength, 0, bufferLength.Length);
                        info.SubInfoLenght = BitConverter.ToInt64(bufferLength, 0);

                        fs.Read(bufferLength, 0, bufferLength.Length);
                        info.From = BitConverter.ToInt64(bufferLength, 0);



                        fs.Read(bufferLength, 0, bufferLength.Length);
                        info.To = BitConverter.ToInt64(bufferLength, 0);

                        fs.Read(bufferLength, 0, bufferLength.Length);
                        info.ReceiveLength = BitConverter.ToInt64(bufferLength, 0);

                        fs.Read(bufferLength, 0, bufferLength.Length);

                        // The preceding long is the UTF-8 byte count of the URL that follows.
                        byte[] url = new byte[BitConverter.ToInt64(bufferLength, 0)];
                        fs.Read(url, 0, url.Length);

                        info.Url = System.Text.Encoding.UTF8.GetString(url);

                        fs.Read(bufferLength, 0, bufferLength.Length);

                        byte[] referenceUrl = new byte[BitConverter.ToInt64(bufferLength, 0)];
                        fs.Read(referenceUrl, 0, referenceUrl.Length);

                        info.ReferenceUrl = System.Text.Encoding.UTF8.GetString(referenceUrl);

                        // After a reload, the speed baseline and start time are reset, so Thruput
                        // measures only the resumed part.
                        info.LastReceiveLength = info.ReceiveLength;
                        info.StartTime = DateTime.Now;

                        subThreadInfos.Add(info);
                    }



                }

            }
            catch
            {
            }
        }



        /// <summary>
        /// Keeps a reference to the caller's list rather than a copy; at least one pair is needed,
        /// because InitSubInfos indexes urlInfos[0] even when the list is empty.
        /// </summary>
        internal void Init(long len, List<KeyValuePair<string, string>> urlInfos)
        {
            this.urlInfos = urlInfos;
            ResourceSize = len;

            InitSubInfos();
        }

        /// <summary>
        /// Passing null makes Save open and truncate ConfigPath itself.
        /// </summary>
        internal void SaveConfig()
        {
            Save(null);
        }

        /// <summary>
        /// A caller-supplied stream is written from its start and left open; only a stream opened
        /// here is closed.
        /// </summary>
        internal void Save(FileStream fs)
        {
            try
            {
                byte[] bufferLength = new byte[BitConverter.GetBytes(0L).Length];

                bool hasOpenStream = false;

                if (fs == null)
                {
                    fs = new FileStream(ConfigPath, FileMode.Create , FileAccess.Write);
                    hasOpenStream = true;
                }
                // A non-positive size is only logged and is still written.
                if (ResourceSize <= 0)
                {
                    Debug.WriteLine("ERROR RESOURCE SIZE:" + ResourceSize);
                }
                // Rewinding means every save overwrites the record area from the beginning.
                fs.Seek(0, SeekOrigin.Begin);

                bufferLength = BitConverter.GetBytes(ResourceSize);
                fs.Write(bufferLength, 0, bufferLength.Length);

                foreach (MultiThreadDownloadSubThreadInfo info in subThreadInfos)
                {
                    // OffSet is refreshed to the record's new position so it stays in step with
                    // the file.
                    info.OffSet = fs.Position;
                    // The stored serialized length comes first, as computed by
                    // RefreshSubInfoLenght.
                    bufferLength = BitConverter.GetBytes(info.SubInfoLenght);

                    fs.Write(bufferLength, 0, bufferLength.Length);



                    bufferLength = BitConverter.GetBytes(info.From);
                    fs.Write(bufferLength, 0, bufferLength.Length);

                    bufferLength = BitConverter.GetBytes(info.To);
                    fs.Write(bufferLength, 0, bufferLength.Length);

                    bufferLength = BitConverter.GetBytes(info.ReceiveLength);
                    fs.Write(bufferLength, 0, bufferLength.Length);

                    byte[] url = Encoding.UTF8.GetBytes(info.Url);

                    // The byte count is written as a long so ReLoadFromConfig can read it with the
                    // same 8-byte buffer.
                    bufferLength = BitConverter.GetBytes((long)url.Length);
                    fs.Write(bufferLength, 0, bufferLength.Length);

                    fs.Write(url, 0, url.Length);

                    byte[] referenceUrl = Encoding.UTF8.GetBytes(info.ReferenceUrl);
                    bufferLength = BitConverter.GetBytes((long)referenceUrl.Length);
                    fs.Write(bufferLength, 0, bufferLength.Length);
                    fs.Write(referenceUrl, 0, referenceUrl.Length);
                }
                // Only the stream opened in this method is disposed; a caller's stream stays under
                // the caller's control.
                if (hasOpenStream)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
            catch
            { }
        }
    }
}
