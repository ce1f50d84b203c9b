/*
 * Defines the integer codes for transfer tasks: state keys as constants, plus enums for reply,
 * status, kind, step and file type. The state keys are plain ints rather than an enum, so any int
 * compares against them without a cast.
 */
using Foundation;
using AppKit;
using SeldeVia;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    public static class TaskStateKey
    {
        public const int Transmitting = 1;
        public const int Failure = 2;
        public const int Success = 3;
        public const int Connecting = 4;
        public const int Cancel = 5;
        public const int Waiting = 6;
        public const int WaitResults = 7;
        public const int WaitUserConfirm = 8;
        public const int RefusedAccept = 9;
        public const int SpaceInsufficient = 10;
        public const int CancelsSending = 11;
        public const int StatePlay = 12;
        public const int UnreadStatus = 13;

        /// <summary>
        /// These two keys are strings, not ints, so they match only text such as "3", not the
        /// number 3.
        /// </summary>
        public const string TransferFrom = "3";
        public const string TransferSelf = "1";
    }

    public enum TaskReplyType : int
    {
        /// <summary>
        /// Fail is 0 and therefore the default, so an unset reply reads as a failure.
        /// </summary>
        NotPermissions = -4,
        DeviceNotExists = -2,
        NotEnoughSpace = -1,
        Fail = 0,
        Success = 1,
        Verifying = 2,
        Cancelled = 3,
        Allows = 4,
        Refused = -100,//the phone's reply code for a refused batch is not in this source: -100 is one no reply carries, so a refusal reads as an unknown reply
    }

    //传输状态
    public enum TaskStatusEnum : int
    {
        Wait = 0,
        Start = 1,
        Completed = 2,
        Failed = 3,
        Deleted = 4,
        Cancel = 5,
        Connecting = 6,
        SocketFailed = 7,
        LengthLimit = 8,

        Refused = 9,
        CancelledByOther = 10,
        NotPermissions = 11,
        Playing = 12
    }

    //传输类型
    public enum TaskTypeEnum : int
    {
        None = 0,
        File = 1,
        Text = 2,
        Directory = 3,
        Audio = 4,
        Tip = 5,
    }

    public enum TaskStepEnum : int
    {
        /// <summary>
        /// None is -1, so Create is 0 and default(TaskStepEnum) is Create, not None. The same holds
        /// for File in TaskFileTypeEnum.
        /// </summary>
        None = -1,
        Create,
        Upload,
        Distribution,
        Confirm,
    }

    //传输文件类型
    public enum TaskFileTypeEnum : int
    {
        None = -1,
        File,
        Picture,
        Audio,
    }
}
