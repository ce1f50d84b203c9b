/*
 * Event data for one download: the request URL, save path, file name, total length, received
 * length, speed and a cancel flag. The URL, path, name and total length are fixed at construction.
 * ReceiveLength, Speed and Cancel have setters, so the same instance can be updated while the
 * download runs, and a handler can set Cancel for the raiser to read back.
 */
using System;

namespace quameVik.CoreFoundation
{
    //下载事件参数
    public class DownLoadEventArgs : EventArgs
    {
        //请求url
        private string mRequestUrl = "";
        //文件保存路径
        private string mFullFilePath = "";
        //文件名称
        private string mFileName = "";

        //文件总长度
        private long mLength;
        //已接收数据长度
        private long mReceiveLength;

        //下载速度
        private long mSpeed;

        //自定义的取消操作
        private bool mCancel;

        //参数初始化
        public DownLoadEventArgs(string requestUrl, string fullFilePath, string fileName, long length, long receiveLength) :
          this(requestUrl, fullFilePath, fileName, length, receiveLength, 0)
        {
        }
        /// <summary>
        /// Every constructor ends here; the five-argument overload passes speed as 0. Cancel is
        /// never set by a constructor, so it starts false.
        /// </summary>
        public DownLoadEventArgs(string requestUrl, string fullFilePath, string fileName, long length, long receiveLength, long speed)
        {
            mRequestUrl = requestUrl;
            mFullFilePath = fullFilePath;
            mFileName = fileName;
            mLength = length;
            mReceiveLength = receiveLength;
            mSpeed = speed;
        }

        public string RequestUrl
        {
            get { return mRequestUrl; }
        }

        public string FullFilePath
        {
            get { return mFullFilePath; }
        }

        public string FileName
        {
            get { return mFileName; }
        }

        public long Length
        {
            get { return mLength; }
        }

        public long ReceiveLength
        {
            get { return mReceiveLength; }
            // Settable so progress can be advanced on an existing instance without building a new
            // one.
            set { mReceiveLength = value; }
        }

        public long Speed
        {
            get { return mSpeed; }
            set { mSpeed = value; }
        }

        //是否取消
        public bool Cancel
        {
            get { return mCancel; }
            set { mCancel = value; }
        }
    }
}
