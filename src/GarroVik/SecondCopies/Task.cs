/*
 * Declares a task callback plus enums for task kind and verification state. Their values are
 * positional, so with Unknow at -1, File is 0 and Event is 7.
 */
using System;
using SeldeVia;
using Newtonsoft.Json.Linq;
using Serilog;
using AppKit;
using Foundation;
using CoreFoundation;

namespace GarroVik
{
    public delegate void TaskActionDelegate(TaskInfo sender, System.EventArgs e);
    
    //任务类型
    public enum TaskType
    {
        Unknow = -1,
        File,
        FolderStart,
        FolderTransfer,
        FolderEnd,
        Text,
        Verify,
        Batch,
        Event
    }

    public enum TaskVerifyType : int
    {
        Default = 0,
        RequestVerify = 1,
        Allows,
        Refuse,
        NoNeedVerify,
        Cancelled,
        NearbyRetry
    }
}
