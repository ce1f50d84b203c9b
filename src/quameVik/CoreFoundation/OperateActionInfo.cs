/*
 * Holds the fields of one operation log record (page, device, user, business, search key and
 * result) as plain string properties with no checks on their content. fromtype and deviceid, and
 * operateTime in the second class, do not return null, because their getters turn a null or empty
 * backing field into string.Empty and store it. version has no setter; it is built on first read
 * from tbAssemblyInfo.Version and then cached. OperateActionInfoTimeSpan carries a smaller record
 * of operate time, time span, group, model and business id.
 */
using System;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Apart from version and the getters below that normalise to string.Empty, unset properties
    /// stay null.
    /// </summary>
    public class OperateActionInfo
    {
        /// <summary>
        /// 来源类型
        /// </summary>
        private string _fromtype;
        public string fromtype  //页面名称
        {
            get
            {
                // An empty or null value is written back as string.Empty, so a record whose
                // fromtype was never set still yields "" instead of null.
                if (string.IsNullOrEmpty(_fromtype))
                {
                    _fromtype = string.Empty;
                }
                return _fromtype;
            }
            set { _fromtype = value; }
        }

        private string _deviceid;
        public string deviceid  //设备唯一身份识别码
        {
            get
            {
                if (string.IsNullOrEmpty(_deviceid))
                {
                    _deviceid = string.Empty;
                }
                return _deviceid;
            }
            set { _deviceid = value; }
        }
        /// <summary>
        /// 原来的类型
        /// </summary>
        public string sourceModel
        {
            get;
            set;
        }
        /// <summary>
        /// 当前类型
        /// </summary>
        public string model
        {
            get;
            set;
        }
        /// <summary>
        /// 资源类型
        /// </summary>
        public string dataType
        {
            get;
            set;
        }

        /// <summary>
        /// 操作时间
        /// </summary>
        public string operateTime { get; set; }

        /// <summary>
        /// 设备端当前的手机号码
        /// </summary>
        public string PhoneNumberDes { get; set; }

        /// <summary>
        /// 设备端序列号
        /// </summary>
        public string SerialNumber { get; set; }

        public string modelIndex { get; set; }
        /// <summary>
        /// 搜索字串
        /// </summary>
        public string searchKey { get; set; }

        /// <summary>
        /// 业务ID	1 苹果服务  2 安卓服务 3导入资源
        /// </summary>
        public string businessId { get; set; }

        /// <summary>
        /// 唯一身份识别码，用于区分活跃用户数
        /// </summary>
        public string userId { get; set; }

        private string _version = string.Empty;
        public string version
        {
            get
            {
                // Returns the cached text once it is built; the initial string.Empty makes the
                // first read compute it, and later reads do not see any change to
                // tbAssemblyInfo.Version.
                if (_version != string.Empty && _version.Length > 0)
                {
                    return _version;
                }

                if (tbAssemblyInfo.Version.MinorRevision == 0)
                {
                    _version = tbAssemblyInfo.Version.ToString(3);  //小于第三位才要去掉
                }
                else
                {
                    _version = tbAssemblyInfo.Version.ToString(4);
                }
                return _version;
            }
        }

        private string _succeed;
        /// <summary>
        /// 标记操作是否成功
        /// </summary>
        public string succeed
        {
            get
            {
                return _succeed;
            }
            set
            {
                _succeed = value;
            }
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        private string _errormessage;
        public string errormessage
        {
            get
            {
                return _errormessage;
            }
            set
            {
                _errormessage = value;
            }
        }
        /// <summary>
        /// 唯一终端标识
        /// </summary>
        private string _IDFA;
        public string IDFA
        {
            get
            {
                return _IDFA;
            }
            set
            {
                _IDFA = value;
            }
        }

        /// <summary>
        /// 手机型号
        /// </summary>
        private string _devicemodel;
        public string devicemodel
        {
            get
            {
                return _devicemodel;
            }
            set
            {
                _devicemodel = value;
            }
        }

        /// <summary>
        /// 系统的版本
        /// </summary>
        private string _osversion;
        public string osversion
        {
            get
            {
                return _osversion;
            }
            set
            {
                _osversion = value;
            }
        }

        /// <summary>
        /// 简介
        /// </summary>
        private string _memo;
        public string memo
        {
            get
            {
                return _memo;
            }
            set
            {
                _memo = value;
            }
        }
    }

    /// <summary>
    /// operateTime is normalised to string.Empty in the same way as in OperateActionInfo, while the
    /// other four properties are plain auto-properties that stay null until set.
    /// </summary>
    public class OperateActionInfoTimeSpan
    {
        private string _operateTime;
        public string operateTime
        {
            get
            {
                if (string.IsNullOrEmpty(_operateTime))
                {
                    _operateTime = string.Empty;
                }
                return _operateTime;
            }
            set { _operateTime = value; }
        }

        public string timeSpan { get; set; }

        public string group { get; set; }

        public string model { get; set; }

        public string businessId { get; set; }

    }
}
