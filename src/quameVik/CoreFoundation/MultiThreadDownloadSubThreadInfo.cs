/*
 * Holds the state of one byte range of a download: its bounds, bytes received, URLs, retry count,
 * timing, error and the owning MultiThreadDownloadEventArgs. Completion and throughput are worked
 * out from these fields on request rather than stored. Setting Url or ReferenceUrl recomputes
 * SubInfoLenght, the serialized size that Save writes first for each record.
 */
using System;
using System.Text;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// MultiThreadDownloadEventArgs的子线程信息，保存多线程的下载信息
    /// </summary>
    public class MultiThreadDownloadSubThreadInfo
    {
        private long _OffSet = 0;
        /// <summary>
        /// 在保存文件中的偏移量
        /// </summary>
        public long OffSet
        {
            get { return _OffSet; }
            set { _OffSet = value; }
        }

 
        private long _SubInfoLenght;
        /// <summary>
        /// 这份子信息的串行化长度
        /// </summary>
        public long SubInfoLenght
        {
            get { return _SubInfoLenght; }
            set { _SubInfoLenght = value; }
        }


        private long _From = 0;
        /// <summary>
        /// 起始位置
        /// </summary>
        public long From
        {
            get { return _From; }
            set { _From = value; }
        }
        private long _To = 0;
        /// <summary>
        /// 目标的结束位置
        /// </summary>
        public long To
        {
            get { return _To; }
            set { _To = value; }
        }

        private long _ReceiveLength = 0;
        /// <summary>
        /// 接收到的长度
        /// </summary>
        public long ReceiveLength
        {
            get { return _ReceiveLength; }
            set { _ReceiveLength = value; }
        }

        /// <summary>
        /// 布尔值，判断这个线程是否已经下载完成
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                // Example: with From 0 and To 499999, the range is complete once ReceiveLength
                // reaches 500000, since 0 + 500000 - 1 is no longer below To. A To of zero or
                // below, as in a new record or the unknown-size case, always reports incomplete.
                if ((From + ReceiveLength - 1 < To) || To <= 0)
                    return false;


                return true;
            }
        }

        private string _Url;
        /// <summary>
        /// 下载的网址
        /// </summary>
        public string Url
        {
            get { return _Url; }
            // Each setter recomputes the serialized length so SubInfoLenght tracks the current
            // strings; assigning null makes the UTF-8 byte count throw.
            set { _Url = value;RefreshSubInfoLenght(); }
        }

        private string _ReferenceUrl;

        

        /// <summary>
        /// 下载时的引用网址
        /// </summary>
        public string ReferenceUrl
        {
            get { return _ReferenceUrl; }
            set { _ReferenceUrl = value;RefreshSubInfoLenght(); }
        }

	    private int _RetryCount = 0;
        /// <summary>
        /// 当前重试计数
        /// </summary>
	    public int RetryCount
	    {
		    get { return _RetryCount;}
		    set { _RetryCount = value;}
	    }
	
	    private DateTime _StartTime = DateTime.MinValue;
	    /// <summary>
	    /// 开始时间
	    /// </summary>
	    public DateTime StartTime
	    {
		    get { return _StartTime;}
		    set { _StartTime = value;}
	    }

	    private DateTime _CompleteTime = DateTime.MinValue;
	    /// <summary>
	    /// 完成时间
	    /// </summary>
	    public DateTime CompleteTime
	    {
		    get 
            {
                // An unset completion time reads as the current time, so Thruput and ToString
                // reflect a range still in progress.
                if (_CompleteTime == DateTime.MinValue)
                    return DateTime.Now;

                return _CompleteTime;

            }
		    set { _CompleteTime = value;}
	    }

        private long _LastReceiveLength = 0;
        /// <summary>
        /// 上次接收数量
        /// </summary>
	    public long LastReceiveLength
	    {
		    get { return _LastReceiveLength;}
		    set { _LastReceiveLength = value;}
	    }

        /// <summary>
        /// 下载速度
        /// </summary>
        public double Thruput
        {
            get
            {
                


                // Bytes gained since LastReceiveLength divided by the seconds from StartTime to
                // CompleteTime; for example, 100,000 bytes over 4 seconds gives 25,000 per second.
                // A zero span is treated as one second to avoid dividing by zero.
                double timeLength = CompleteTime.Subtract(StartTime).TotalSeconds;
                if (timeLength == 0) timeLength = 1;
                return (double)(ReceiveLength - LastReceiveLength)/ timeLength;
            }
        }


	
	    public override string ToString()
	    {
            return string.Format("FROM:{0} TO:{1} \r\n{2}\r\nSTART:{3} COMPLETE:{4}\r\nERROR:{5}", From, To, Url, StartTime, CompleteTime, Error);
	    }

	
	    private DownloadError _Error = DownloadError.None;
        /// <summary>
        /// 下载错误
        /// </summary>
	    public DownloadError Error
	    {
		    get { return _Error;}
		    set { _Error = value;}
	    }
	
        /// <summary>
        /// Set only by the constructor, so a record stays tied to the download that created it.
        /// </summary>
        private MultiThreadDownloadEventArgs _MainInfo;
        /// <summary>
        /// 回指父MultiThreadDownloadEventArgs对象
        /// </summary>
        public MultiThreadDownloadEventArgs MainInfo
        {
            get { return _MainInfo; }
        }

        /// <summary>
        /// 刷新在配置文件中保存时的长度
        /// </summary>
        void RefreshSubInfoLenght()
        {
            // Six 8-byte longs (the length itself, From, To, ReceiveLength and two byte-count
            // prefixes) plus the UTF-8 bytes of both URLs, matching one record as Save writes it;
            // for example, a 20-byte URL and an empty referrer give 48 + 20 = 68.
            _SubInfoLenght = BitConverter.GetBytes(From).Length * 6 + Encoding.UTF8.GetBytes(_Url).Length
                    + Encoding.UTF8.GetBytes(_ReferenceUrl).Length;

        }

	    private Foundation.NSUrlConnection _Connection;
	    public Foundation.NSUrlConnection Connection {
		    get {
			    return _Connection;
		    }
		    set {
			    _Connection = value;
		    }
	    }

	    /// <summary>
	    /// Both strings are set to empty before RefreshSubInfoLenght runs, so the first computed
	    /// length is 48 and the UTF-8 calls never see null.
	    /// </summary>
	    public MultiThreadDownloadSubThreadInfo(MultiThreadDownloadEventArgs mainInfo)
	    {
		    _Url = string.Empty;
		    _ReferenceUrl = string.Empty;
		    _StartTime = DateTime.MinValue;
		    _CompleteTime = DateTime.MinValue;
		    _MainInfo = mainInfo;
            RefreshSubInfoLenght();
	    }
    }
}
