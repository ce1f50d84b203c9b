/*
 * Event-argument and summary types passed from device-handling code to its listeners: SMS counters
 * and message notices, application install and uninstall progress and results, file delete
 * requests and file transfer progress. Most are plain holders filled by a constructor or by
 * setters, and a handler reads them afterward. InstallArgs can wrap an InstallApplicationEventArgs
 * and reads through to its LastErrMsg when its own error text is empty. No type here raises events
 * or shares state between instances.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Counters held in public fields with no logic; each starts at zero until whoever builds the
    /// object assigns it.
    /// </summary>
    public class SMSOverView
    {
        public SMSOverView() { }
        public int AllCount;
        public int UnreadCount;
        public int DraftCount;
        public int ErrorCount;
        public int GroupCount;
        public int UnreadGroupCount;
        public int DraftGroupCount;
        public int FailGroupCount;
    }

    /// <summary>
    /// Public fields only: the strings start as null, Time as DateTime.MinValue and GroupID as 0
    /// until the sender assigns them.
    /// </summary>
    public class SMSMessageArriveEventArgs : EventArgs
    {
        public SMSMessageArriveEventArgs() { }
        public string PhoneNumber;
        public string Address;
        public string Content;
        public DateTime Time;
        public long GroupID;
    }

    /// <summary>
    /// Result defaults to false and both ids to 0, so a handler cannot tell an unset result from a
    /// failed one.
    /// </summary>
    public class SMSMessageSendResultArgs : EventArgs
    {
        public SMSMessageSendResultArgs() { }
        public long ID;
        public long GroupID;
        public bool Result;
    }

    public class SMSMessageChangeArgs : EventArgs
    {
        public SMSMessageChangeArgs() { }
        public long GroupID;
    }

    /// <summary>
    /// The constructors form two chains: progress-only overloads funnel into the three-argument one
    /// and path-plus-progress overloads into the four-argument one, filling in InstallFailureUnknow
    /// and "" as defaults.
    /// </summary>
    public class InstallApplicationEventArgs : EventArgs
    {
        public InstallApplicationEventArgs() { }

        /// <summary>
        /// Sets only the path and the user-install flag; InstallProgress and LastErrType keep their
        /// enum zero values and LastErrMsg stays "".
        /// </summary>
        public InstallApplicationEventArgs(string PackagePath, bool userInstall)
        {
            m_PackagePath = PackagePath;
            m_userInstall = userInstall;
        }

        /// <summary>
        /// PackagePath stays "" on this chain because the target constructor never assigns it.
        /// </summary>
        public InstallApplicationEventArgs(InstallapplicationProgress progress)
            : this(progress, InstallFailureType.InstallFailureUnknow, "")
        {
        }

        public InstallApplicationEventArgs(InstallapplicationProgress progress, string LastErrMsg)
            : this(progress, InstallFailureType.InstallFailureUnknow, LastErrMsg)
        { }

        /// <summary>
        /// Leaves m_userInstall alone, so UserInstall stays true from its field initializer; a null
        /// LastErrMsg is stored as null, replacing the "" default.
        /// </summary>
        public InstallApplicationEventArgs(InstallapplicationProgress progress, InstallFailureType errType, string LastErrMsg)
        {
            m_InstallProgress = progress;
            m_LastErrMsg = LastErrMsg;
            m_LastErrType = errType;
        }

        public InstallApplicationEventArgs(string PackagePath, InstallapplicationProgress progress)
            : this(PackagePath, progress, InstallFailureType.InstallFailureUnknow, "")
        {
        }

        public InstallApplicationEventArgs(string PackagePath, InstallapplicationProgress progress, string LastErrMsg)
            : this(PackagePath, progress, InstallFailureType.InstallFailureUnknow, LastErrMsg)
        {
        }

        /// <summary>
        /// Same as the three-argument form plus the path; UserInstall again stays true.
        /// </summary>
        public InstallApplicationEventArgs(string PackagePath, InstallapplicationProgress progress, InstallFailureType errType, string LastErrMsg)
        {
            m_PackagePath = PackagePath;
            m_InstallProgress = progress;
            m_LastErrMsg = LastErrMsg;
            m_LastErrType = errType;
        }

        /// <summary>
        /// LastErrType has no setter, so only the progress-taking constructors can change it; the
        /// other two leave the enum zero value.
        /// </summary>
        private InstallFailureType m_LastErrType;
        private string m_LastErrMsg = "";
        /// <summary>
        /// ErrorCode and ErrorDescription are never set by a constructor, only through their
        /// setters.
        /// </summary>
        private string m_ErrorCode = "";
        private string m_ErrorDescription = "";
        private InstallapplicationProgress m_InstallProgress;
        private string m_PackagePath = "";
        private bool m_userInstall = true;

        public bool UserInstall
        {
            get { return m_userInstall; }
            set { m_userInstall = value; }
        }

        public InstallapplicationProgress InstallProgress
        {
            get { return m_InstallProgress; }
            set { m_InstallProgress = value; }
        }

        public InstallFailureType LastErrType
        {
            get { return m_LastErrType; }
        }

        public string LastErrMsg
        {
            get { return m_LastErrMsg; }
            set { m_LastErrMsg = value; }
        }

        public string ErrorCode
        {
            get { return m_ErrorCode; }
            set { m_ErrorCode = value; }
        }

        public string ErrorDescription
        {
            get { return m_ErrorDescription; }
            set { m_ErrorDescription = value; }
        }

        /// <summary>
        /// Read-only; it is set only by the constructors that take a path, otherwise it is "".
        /// </summary>
        public string PackagePath
        {
            get { return m_PackagePath; }
        }

    }


    public class InstallApplicationCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// m_Importer_UDID is first set to empty and then overwritten through the UDID setter, so a
        /// null identifier ends up as null.
        /// </summary>
        public InstallApplicationCompletedEventArgs(bool blnResult,string identifier,FileSharingPackageInfo item)
        {
            m_Importer_UDID = string.Empty;
            m_Result = blnResult;
            UDID = identifier;
            Info = item;
        }

        private bool m_Result;
        private string m_Importer_UDID;
        private FileSharingPackageInfo m_Info;
        public bool Result
        {
            get { return m_Result; }
            set { m_Result = value; }
        }

        public string UDID
        {
            get { return m_Importer_UDID; }
            set { m_Importer_UDID = value; }
        }

        public FileSharingPackageInfo Info
        {
            get { return m_Info; }
            set { m_Info = value; }
        }
    }

    public class UninstallApplicationCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// As above, the empty default is overwritten straight away, so Identifier holds whatever
        /// was passed, null included.
        /// </summary>
        public UninstallApplicationCompletedEventArgs(string identifier)
        {
            m_Identifier = string.Empty;
            Identifier = identifier;
        }

        private string m_Identifier;
        public string Identifier
        {
            get { return m_Identifier; }
            set { m_Identifier = value; }
        }
    }


    /// <summary>
    /// The count is fixed at construction and exposed read-only.
    /// </summary>
    public class UpdateInstallCountArgs : EventArgs
    {
        public UpdateInstallCountArgs(int installCount)
        {
            m_istallCount = installCount;

        }

        private int m_istallCount;

        public int InstallCount
        {
            get { return m_istallCount; }
        }

    }


    /// <summary>
    /// Install state carrier: a state, the package or packages involved, an optional wrapped
    /// InstallApplicationEventArgs and progress or error details, each set by whichever constructor
    /// the sender uses.
    /// </summary>
    public class InstallArgs : EventArgs
    {

        #region Private Field
        private string m_FailFilePath = "";
        /// <summary>
        /// Default state is Nomal, which IsProcessing counts as in progress.
        /// </summary>
        private InstallState m_InstallState = InstallState.Nomal;
        private InstallApplicationEventArgs m_InstallApplicationEventArgs;
        private int m_TransferProgress;
        private bool m_Cancel = false;
        private string m_ErrorMsg = "";
        private string m_ErrorDescription = string.Empty;
        private PackageInfo m_packageInfo;
        private List<PackageInfo> m_lstPackageInfos = new List<PackageInfo>();
        #endregion

        #region Property
        public string FailFilePath
        {
            get { return m_FailFilePath; }
        }

        public InstallState InstallState
        {
            get { return m_InstallState; }
            set { m_InstallState = value; }
        }

        public InstallApplicationEventArgs InstallApplicationEventArgs
        {
            get { return m_InstallApplicationEventArgs; }
            set { m_InstallApplicationEventArgs = value; }
        }

        /// <summary>
        /// Falls back to the wrapped args: with m_ErrorMsg "" and a wrapped LastErrMsg of "timeout"
        /// it returns "timeout"; with no wrapped args it returns empty; any non-empty value set
        /// here takes precedence.
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                if (string.IsNullOrEmpty(m_ErrorMsg))
                {
                    if (InstallApplicationEventArgs != null)
                        return InstallApplicationEventArgs.LastErrMsg;
                    else
                        return string.Empty;
                }
                return m_ErrorMsg;
            }
            set { m_ErrorMsg = value; }
        }

        public string ErrorDescription
        {
            get { return m_ErrorDescription; }
            set { m_ErrorDescription = value; }
        }

        public int TransferProgress
        {
            get { return m_TransferProgress; }
            set { m_TransferProgress = value; }
        }

        public bool Cancel
        {
            get { return m_Cancel; }
            set { m_Cancel = value; }
        }

        public PackageInfo PackageInfo
        {
            get { return m_packageInfo; }
            set { m_packageInfo = value; }
        }

        /// <summary>
        /// No setter; only the list constructor swaps in another list, otherwise this is the
        /// initial empty list.
        /// </summary>
        public List<PackageInfo> LstPackageInfos
        {
            get { return m_lstPackageInfos; }
        }

        /// <summary>
        /// Set only by the constructor taking a CheckState; otherwise it keeps its enum zero value.
        /// </summary>
        private CheckFamilySharingStatus _checkFamilySharingStatus;

        public CheckFamilySharingStatus CheckFamilySharingStatus
        {
            get { return _checkFamilySharingStatus; }
        }

        /// <summary>
        /// True for the nine states listed and false for any other, so a freshly made InstallArgs
        /// with the default Nomal state reports true.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                bool result = false;

                if (this.InstallState == InstallState.Add2DataGridView ||
                    this.InstallState == InstallState.Nomal ||
                    this.InstallState == InstallState.PreparedToInstall ||
                    this.InstallState == InstallState.Transfering ||
                    this.InstallState == InstallState.Installing ||
                    this.InstallState == InstallState.AuthBegin ||
                    this.InstallState == InstallState.CheckFamilySharingStatus ||
                    this.InstallState == InstallState.Ready2Install ||
                    this.InstallState == InstallState.UnZipping
                    )
                    result = true;

                return result;
            }
        }

        #endregion

        #region Constructor
        public InstallArgs()
        {
        }
        public InstallArgs(InstallState state)
        {
            m_InstallState = state;
        }
        /// <summary>
        /// FailFilePath copies info.PackagePath only when info is non-null, otherwise it stays "".
        /// </summary>
        public InstallArgs(InstallState state, PackageInfo info, InstallApplicationEventArgs args, string strErrorMsg)
        {
            if (info != null)
                m_FailFilePath = info.PackagePath;
            m_InstallState = state;
            m_packageInfo = info;
            m_InstallApplicationEventArgs = args;
            m_ErrorMsg = strErrorMsg;

        }

        public InstallArgs(InstallState state, CheckState cState, PackageInfo info)
        {
            if (info != null)
                m_FailFilePath = info.PackagePath;
            m_InstallState = state;
            m_packageInfo = info;
            // Converts through int, so the mapping depends on the two enums sharing numeric
            // values: a CheckState with value 2 becomes the CheckFamilySharingStatus with value 2.
            _checkFamilySharingStatus = (CheckFamilySharingStatus)Convert.ToInt32(cState);

        }

        /// <summary>
        /// Precondition: info must be non-null, since PackagePath is read without a check before
        /// any field is set.
        /// </summary>
        public InstallArgs(InstallState state, PackageInfo info, int progress)
        {
            m_FailFilePath = info.PackagePath;
            m_packageInfo = info;
            m_InstallState = state;
            m_TransferProgress = progress;
        }

        /// <summary>
        /// Stores the caller's list reference and takes its first element as PackageInfo, so
        /// lstInfo must be non-null and non-empty; an empty list throws
        /// ArgumentOutOfRangeException. FailFilePath is not set here and stays "".
        /// </summary>
        public InstallArgs(List<PackageInfo> lstInfo, InstallState state)
        {
            m_lstPackageInfos = lstInfo;
            this.PackageInfo = m_lstPackageInfos[0];
            m_InstallState = state;
        }


        #endregion
    }


    /// <summary>
    /// Inherits Cancel from CancelEventArgs, false by default, next to the path and a directory
    /// flag.
    /// </summary>
    public class FileDeleteEventArgs:CancelEventArgs
    {
        /// <summary>
        /// The field ends up holding strPath after three assignments; a null path stays null.
        /// </summary>
        public FileDeleteEventArgs(string strPath)
        {
            m_FilePath = string.Empty;
            m_FilePath = strPath;
        }

        private string m_FilePath = string.Empty;
        public string FilePath
        {
            get { return m_FilePath; }
            set { m_FilePath = value; }
        }

        private bool m_isDirectory;

        public bool IsDirectory
        {
            get { return m_isDirectory; }
            set { m_isDirectory = value; }
        }
    }


    /// <summary>
    /// Transfer progress between a phone-side and a PC-side path; sizes are long, while speed and
    /// last chunk size are int.
    /// </summary>
    public class DataTransferEventArgs : EventArgs
    {
        #region Construction

        /// <summary>
        /// Leaves both paths "", every size and the speed 0, and Success true.
        /// </summary>
        public DataTransferEventArgs() { }

        /// <summary>
        /// Sets only the two paths; sizes and speed stay 0 until assigned.
        /// </summary>
        public DataTransferEventArgs(string strFileOnPhone, string strFileOnPC)
        {
            m_strFileOnPhone = strFileOnPhone;
            m_FileOnPC = strFileOnPC;
        }

        /// <summary>
        /// Fills every size, speed and path at once; Success, Cancel and ErrorType keep their
        /// defaults.
        /// </summary>
        public DataTransferEventArgs(long lngFileSize, long lngTransSize, int intSpeed, string strFileOnPhone, string strFileOnPC, int intLastTransSize)
        {
            m_lngFileSize = lngFileSize;
            m_lngTransSize = lngTransSize;
            m_intSpeed = intSpeed;
            m_strFileOnPhone = strFileOnPhone;
            m_FileOnPC = strFileOnPC;
            m_intLastTransSize = intLastTransSize;
        }
        #endregion

        #region private variables

        private string m_strFileOnPhone = "";
        private string m_FileOnPC = "";
        private string m_LastErrMsg = "";
        private long m_lngFileSize = 0;
        private long m_lngTransSize = 0;
        private int m_intLastTransSize = 0;
        private int m_intSpeed = 0;
        /// <summary>
        /// Starts true, so a failure has to be flagged explicitly through the setter.
        /// </summary>
        private bool m_Success = true; //传输是否成功
        private bool m_Cancel = false;
        /// <summary>
        /// Left at the enum zero value unless a sender sets it.
        /// </summary>
        private ErrorType m_ErrType;

        #endregion

        #region public properties

        public bool Success
        {
            get { return m_Success; }
            set { m_Success = value; }
        }

        /// <summary>
        /// FileOnPhone and FileOnPC have no setters; only the path-taking constructors fill them.
        /// </summary>
        public string FileOnPhone
        {
            get { return m_strFileOnPhone; }
        }

        public string FileOnPC
        {
            get { return m_FileOnPC; }
        }

        public long FileSize
        {
            get { return m_lngFileSize; }
            set { m_lngFileSize = value; }
        }

        public long TransSize
        {
            get { return m_lngTransSize; }
            set { m_lngTransSize = value; }
        }

        public string LastErrMsg
        {
            get { return m_LastErrMsg; }
            set { m_LastErrMsg = value; }
        }

        public int LastTransSize
        {
            get { return m_intLastTransSize; }
            set { m_intLastTransSize = value; }
        }

        public int Speed
        {
            get { return m_intSpeed; }
            set { m_intSpeed = value; }
        }

        public bool Cancel
        {
            get { return m_Cancel; }
            set { m_Cancel = value; }
        }

        public ErrorType ErrorType
        {
            get { return m_ErrType; }
            set { m_ErrType = value; }
        }
        #endregion
    }

}
