/*
 * Runs a feedback window whose content is the Feedback.html page inside a TBWebView, passing data
 * both ways between that page and the native side. The page raises TBWebView events: page loaded,
 * navigating, "active" operations and feedback actions. The controller answers by calling the
 * page's PC_API script function with a method name and a JSON string. Images picked in an open
 * panel become cloud TaskInfo uploads that are added to TransferManager and kept in
 * _lstUploadfile, and TransferManager's TaskUpdate events become state, speed and progress updates
 * on the page. Submitting posts the form on a worker thread, binds the completed images to the
 * returned feedback id, optionally uploads the local log and asks the chosen phone to send its
 * log, then shows a success page or a fail tip. Script calls from other threads are re-posted to
 * the main thread, and once _isCloseWindow is set they are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using AppKit;
using Foundation;
using WebKit;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace GarroVik
{
    [Register("FeedbackController")]
    public class FeedbackController : NSWindowController
    {
        /// <summary>
        /// Device id given to every task created here, and the id FindTask searches under, so
        /// lookups by page item id only find this window's uploads.
        /// </summary>
        private const string _cntDeviceId = "@Feedback_Tran_log";
        /// <summary>
        /// Prefix of the Identify of log uploads; taskUpdate matches it case-insensitively to
        /// choose which failure key to report.
        /// </summary>
        private const string _cntLogFileKey = "LogFile_";
        /// <summary>
        /// Prefix of the Identify of image uploads, also used by taskUpdate to tell image failures
        /// from log failures.
        /// </summary>
        private const string _cntImageFileKey = "LogImage_";

        /// <summary>
        /// May be null when the window is built without a socket. The code below guards its uses
        /// with Invalid() before reading user devices or account data.
        /// </summary>
        private AirSocket _socket;
        /// <summary>
        /// Set in the WillClose handler. The script-calling methods and taskUpdate return early
        /// once it is true, so late callbacks do not touch a closing web view.
        /// </summary>
        private bool _isCloseWindow;

        [Outlet]
        WebView webFeedback { get; set; }

        /// <summary>
        /// Disposes the web view outlet and clears the reference, so a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (webFeedback != null) {
                webFeedback.Dispose ();
                webFeedback = null;
            }
        }

        //-----other-------------------------------------------------------
        public bool IsSubmit { get; set; }
        //--Image-----------------------------------
        List<TaskInfo> _lstUploadfile = new List<TaskInfo>();

        //titleBar的高度
        nfloat _titleHeight = 22f;

        #region -- 构造函数 --

        public FeedbackController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public FeedbackController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        /// <summary>
        /// Loads the window from the "Feedback" nib. The socket callback is only hooked when a
        /// socket is given, and it keeps the page's device list current on DeviceChanged.
        /// </summary>
        public FeedbackController (AirSocket socket) : base ("Feedback")
        {
            _socket = socket;
            if (_socket != null)
                _socket.CallBack += airSocket_CallBack;

            Initialize ();
        }

        void Initialize ()
        {
        }

        #endregion

        new public Feedback Window {
            get { return (Feedback)base.Window; }
        }

        public override void WindowDidLoad ()
        {
            base.WindowDidLoad ();

            this.ToCenter ();
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();

            // Title bar height is the window frame height minus the content view height, e.g. a
            // 522-point frame around 500 points of content gives 22. triggerWebviewResize adds it
            // back when it sizes the window from the page's content height.
            var realRect = Window.ContentView.Frame;
            var frame = Window.Frame;
            _titleHeight = frame.Height - realRect.Height;         

            // initWindow must come before initControls: it styles the window and installs the
            // title view, and only then is the web page loaded and the WillClose and TaskUpdate
            // handlers attached.
            using (new NSAutoreleasePool ()) {
                initWindow ();
                initControls ();
                initControlTitles ();
                initControlActions ();
            }
        }

        #region -- Event --

        #region Image Upload 

        private void getUploadPic ()
        {
            // A single-file picker limited to jpg, bmp, png and gif, shown as a sheet on the
            // feedback window.
            var nsp = new NSOpenPanel () {
                AllowsMultipleSelection = false,
                AllowsOtherFileTypes = false,
                CanChooseDirectories = false,
                CanCreateDirectories = false,
                CanChooseFiles = true,
                ReleasedWhenClosed = true,
                AnimationBehavior = NSWindowAnimationBehavior.AlertPanel,
                AllowedFileTypes = new string[]{"jpg", "bmp", "png", "gif"}
            };           

            // The sheet callback gets the modal response code. Only OK reads the chosen path;
            // cancel falls through to the alert callback below.
            nsp.BeginSheet (Window, (code) => {
                string strimgFile = string.Empty;
                if (code == (int)NSModalResponse.OK) {
                    strimgFile = nsp.Url.Path;

                    //选择了重复图片，提示重复
                    if (!_lstUploadfile.Any (a => a.FilePath.Compare (strimgFile))) {
                        TDConnector.ShareInstance.Collect (null, AirModelKey.Feedback, AirModelKey.FeedbackComfirmUploadPic, "");
                        uploadImageFile(strimgFile);
                    }
                    else {
                        showFailTip(-2);
                    }
                }

                // Runs after every sheet completion, whether OK or cancelled.
                AirSocket.ShareInstance.OnCallBack(AirMsgType.ShowAlert);
            });
        }

        /// <summary>
        /// Builds a cloud upload with FeedbackId 0, because no feedback exists yet. After a
        /// successful submit, submitFeedbackThread binds the finished upload to the new id through
        /// its CloudKey. The task is queued, tracked in _lstUploadfile and added to the page as a
        /// new item.
        /// </summary>
        private void uploadImageFile (string imageFile){
            var task = new TaskInfo ();
            var fileInfo = new FileInfo (imageFile);

            task.TransferFrom = AirTransferFrom.LogFile;
            task.FilePath = imageFile;
            task.FileName = Path.GetFileName (imageFile);
            task.FileSize = fileInfo.Length;
            task.IsCloud = true;
            task.FeedbackId = 0;
            task.SizeLimit = false;
            // The image prefix plus a new GUID makes the id the page uses to name this item in
            // delete and retry actions.
            task.Identify = _cntImageFileKey + Common.NewGuid ();
            task.Device = new AirDevice (_cntDeviceId);
            TransferManager.ShareInstance.Add (task);
            _lstUploadfile.Add(task);

            refreshWebViewContent(task,true);
        }

        /// <summary>
        /// Queues the current log file for upload under an existing feedback id. The task is not
        /// added to _lstUploadfile, so closing the window does not delete it.
        /// </summary>
        private void uploadLogFile (int feedbackId){
            try {              
                var logFile = Log.DefaultLogFile;
                if (File.Exists(logFile)) {
                    // The transfer reads a copy under a GUID name in the temp folder. FileName
                    // keeps the original log's name, and FileSize is the original's length read
                    // before the copy.
                    var copyFile = Path.Combine (Folder.TempFolder, Common.NewGuid () + ".log");
                    var fileInfo = new FileInfo (logFile);
                    var task = new TaskInfo ();

                    File.Copy (logFile, copyFile);

                    if (File.Exists(copyFile)) {
                        task.TransferFrom = AirTransferFrom.LogFile;
                        task.FilePath = copyFile;
                        task.FileName = Path.GetFileName (logFile);
                        task.FileSize = fileInfo.Length;
                        task.IsCloud = true;
                        task.FeedbackId = feedbackId;
                        task.SizeLimit = false;
                        task.Identify = _cntLogFileKey + Common.NewGuid ();
                        task.Device = new AirDevice (_cntDeviceId);
                        TransferManager.ShareInstance.Add (task);
                    }                
                } 

            } catch (Exception ex) {
                // Failures here are only logged, so a successful submit still ends on the success
                // page.
                Log.Warning (ex, "FeedbackController.uploadLogFile");                
            }
        }   

        #endregion

        /// <summary>
        /// web交互处理
        /// </summary>
        /// <param name="method">Method.</param>
        /// <param name="json">Json.</param>
        /// <param name="clearAll">If set to <c>true</c> clear all.</param>
        private void webFeedbackCallWebScript (string method, string json, bool clearAll)
        {
            // Page methods for this window are named with a "Feedback_" prefix, e.g. showFailTip
            // becomes Feedback_showFailTip.
            webViewCallWebScript ("Feedback_" + method, json, clearAll);
        }

        /// <summary>
        /// Calls the page's PC_API function and is the shared path for all script calls except the
        /// success page. Common_initEnv goes through here directly, without the Feedback_ prefix.
        /// </summary>
        private void webViewCallWebScript (string method, string json, bool clearAll)
        {
            if (_isCloseWindow)
                return;

            // When called off the main thread it re-posts itself with the same arguments and
            // returns; the closed check runs again when the posted call executes.
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread (() => {
                    webViewCallWebScript (method, json, clearAll);
                });
                return;
            }

            // With clearAll, Feedback_clearAll is sent first, before any method call in the same
            // request.
            if (clearAll) {
                ((TBWebView)webFeedback).CallWebScriptMethod ("PC_API", new NSObject[]{ new NSString ("Feedback_clearAll") });
            }
            // A call with an empty method or empty JSON sends nothing, apart from the optional
            // clearAll.
            if (!string.IsNullOrEmpty (method) && !string.IsNullOrEmpty (json)) {
                ((TBWebView)webFeedback).CallWebScriptMethod ("PC_API", new NSObject[]{ new NSString (method), new NSString (json) });
            }
        }          

        /// <summary>
        /// Clears the tracked uploads, so their tasks are no longer deleted on close and no longer
        /// bound to a later submission, and switches the page to its success view.
        /// </summary>
        private void showSuccessPage ()
        {    
            if (_isCloseWindow)
                return;

            // Called from the submit worker thread's finally block, so it re-posts itself to the
            // main thread.
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread (showSuccessPage);
                return;
            }

            _lstUploadfile.Clear (); 
            ((TBWebView)webFeedback).CallWebScriptMethod ("PC_API", new NSObject[]{ new NSString ("Feedback_showSuccessPage")});
        }

        private void showFailTip (int code)
        {             
            // Produces compact JSON such as {"code":-2} for a duplicate image, or {"code":0} when
            // a submit fails before any server code is read.
            var json = new JObject ();
            json.Add ("code", code);
            var content = json.ToString (Formatting.None);

            webFeedbackCallWebScript ("showFailTip", content, false);
        }

        /// <summary>
        /// Wraps one task as {"list":[item],"time":date,"order":order} for the page's addFileItems.
        /// If anything throws while the item is built, the warning is logged and whatever was added
        /// so far is returned, e.g. "{}".
        /// </summary>
        private string getFileTransfers (TaskInfo task, string date, int order)
        {
            var json = new JObject ();
            try {
                var list = new JArray ();

                var j = new JObject ();
                j.Add ("id", task.Identify);
                j.Add ("type", (int)task.Type);               
                j.Add ("name", task.FileName);                
                j.Add ("size", FileHelper.FormatFileSize (task.FileSize, true));
                j.Add ("date", DateTimeHelper.ToUnixMilliseconds (task.CreateTime));
                j.Add ("state", task.GetState ().ToString ());
                // Direction codes: an upload to the cloud gives from "1" and to "3", and a cloud
                // download gives from "3" and to "1". Non-cloud transfers use "2" for the other
                // side.
                j.Add ("from", task.IsDownload ? (task.IsCloud ? "3" : "2") : "1");
                j.Add ("to", task.IsDownload ? "1" : (task.IsCloud ? "3" : "2"));
                j.Add ("saveDay", DateTimeHelper.GetDayWithToDay (task.ExpireTime));               

                list.Add (j);
                json.Add ("list", list);
                json.Add ("time", date);
                json.Add ("order", order);
            } catch (Exception ex) {
                Log.Warning (ex.ToString (), "getFileTransfers");
            }


            return json.ToString ();
        }

        /// <summary>
        /// Turns a task into page calls. A new task becomes an addFileItems entry with time "0" and
        /// order 1. For an update, a started task gets state "1", plus speed and progress unless
        /// the task is Text, and any other status sends GetState's text. A Deleted task also has
        /// its item removed.
        /// </summary>
        private void refreshWebViewContent (TaskInfo task, bool isNew)
        {
            string info;

            if (isNew) {
                info = getFileTransfers (task, "0", 1);
                webFeedbackCallWebScript ("addFileItems", info, false);
            }
            else {
                JObject json = null;


                //更新状态
                if (task.Status == TaskStatusEnum.Start) {
                    json = new JObject ();
                    json.Add ("id", task.Identify);
                    json.Add ("state", "1");
                    webFeedbackCallWebScript ("setFileState", json.ToString (), false);

                    //更新进度 传输中
                    if (task.Type != TaskTypeEnum.Text) {                     
                        json = new JObject ();
                        json.Add ("id", task.Identify);
                        json.Add ("speed", task.Speed);
                        webFeedbackCallWebScript ("updateFileSpeed", json.ToString (), false);

                        json = new JObject ();
                        json.Add ("id", task.Identify);
                        json.Add ("progress", task.ProgressValue);
                        webFeedbackCallWebScript ("updateFileProgress", json.ToString (), false);                    
                    }
                } 
                else {                   
                    json = new JObject ();
                    json.Add ("id", task.Identify);
                    json.Add ("state", task.GetState ().ToString ());
                    webFeedbackCallWebScript ("setFileState", json.ToString (), false);
                }

                //删除
                if (task.Status == TaskStatusEnum.Deleted) {
                    deletetUploadImage (task.Identify);
                }
            }
        }

        /// <summary>
        /// Removes the task from _lstUploadfile by Identify and tells the page to drop the item
        /// with operation 1, the same code the page sends when it asks for a delete. Exceptions are
        /// logged and swallowed.
        /// </summary>
        private void deletetUploadImage (string identify)
        {
            try {
                _lstUploadfile.Removes (a => a.Identify.Compare (identify));

                var json = new JObject ();
                json.Add ("id", identify);
                json.Add ("operation", 1);
                webFeedbackCallWebScript ("fileOperate", json.ToString (), false);
            } catch (Exception ex) {
                Log.Warning (ex, "deletetUploadImage");                
            }
        }

        /// <summary>
        /// Handler for TransferManager.TaskUpdate. It has no filter, so updates for any task reach
        /// the page. Failed tasks whose Identify has the image or log prefix are reported with a
        /// matching key before the page is refreshed.
        /// </summary>
        private void taskUpdate (TaskInfo sender, EventArgs e)
        {            
            if (_isCloseWindow)
                return;

            Log.Debug ("FeedbackController->Identify={0},Status={1},ProgressSize={2},ProgressValue={3}", 
                sender.Identify, sender.Status.ToString(), sender.CompletedSize, sender.ProgressValue);

            if (sender.Status == TaskStatusEnum.Failed) {
                var model = AirModelKey.None;
                // The prefix test is case-insensitive. A task with neither prefix leaves the key
                // at None, and nothing is reported for it.
                if (sender.Identify.StartsWith (_cntImageFileKey, StringComparison.OrdinalIgnoreCase))
                    model = AirModelKey.FeedbackUploadPicFail;
                else if (sender.Identify.StartsWith (_cntLogFileKey, StringComparison.OrdinalIgnoreCase))
                    model = AirModelKey.FeedbackUploadLogFail;

                if (model != AirModelKey.None) {
                    TDConnector.ShareInstance.Collect (null, AirModelKey.Feedback, model, "");
                }
            }

            refreshWebViewContent (sender, false);
        }


        #endregion

        #region Override Methods

        /// <summary>
        /// Loads Feedback.html and attaches the four page handlers. Each is removed before it is
        /// added, so running this again does not attach duplicates.
        /// </summary>
        void initWebView ()
        {
            try {
                var webView = webFeedback.ToObject<TBWebView> (); 
                webView.LoadRequest (ResourcesHelper.GetHtmlResource ("Feedback.html"));
                webView.TriggerPageLoadedEventHandler -= triggerPageLoaded;
                webView.TriggerPageLoadedEventHandler += triggerPageLoaded;
                webView.TriggerActiveHandler -= triggerActiveHandler;
                webView.TriggerActiveHandler += triggerActiveHandler; 
                webView.TriggerNavigatingEventHandler -= triggerNavigatingEventHandler;
                webView.TriggerNavigatingEventHandler += triggerNavigatingEventHandler;                
                webView.FireFeedbackHandler -= fireFeedbackHandler; 
                webView.FireFeedbackHandler += fireFeedbackHandler;                    
            } catch (Exception ex) {
                Log.Warning (ex, "Feedback.initWebView");                
            }
        }

        /// <summary>
        /// Handles file actions from the page: operation "1" deletes an image and "8" retries a
        /// transfer. Other operations are ignored, and exceptions from bad arguments are logged.
        /// </summary>
        private void feedbackFileAction (JToken args)
        {
            try {
                JObject json = args as JObject;
                string id = "";
                string operation = "";
                TaskInfo task = null;

                id = json.GetValue<string> ("id");
                operation = json.GetValue<string> ("operation");

                switch (operation) {
                case "1": //删除上传图片
                    if (id.IsEmpty ())
                        return;

                    TDConnector.ShareInstance.Collect (null, AirModelKey.Feedback, AirModelKey.FeedbackDeletePic, "");
                    // If TransferManager still knows the task, only TransferManager.Delete is
                    // called here. If not, the item is removed from the list and the page
                    // directly.
                    task = TransferManager.ShareInstance.FindTask (_cntDeviceId, id);
                    if (task != null)                   
                        TransferManager.ShareInstance.Delete (task);                          
                    else 
                        deletetUploadImage (id);
                    break;
                case "8": //重试
                    // A retry with an unknown id does nothing, and no event is reported for it.
                    task = TransferManager.ShareInstance.FindTask (_cntDeviceId, id);
                    if (task != null) {                      
                        TDConnector.ShareInstance.Collect (null, AirModelKey.Feedback, AirModelKey.FeedbackRetryTransfer, "");
                        TransferManager.ShareInstance.ReSet (task);
                    }
                    break;
                default:
                    break;
                }
            } catch (Exception ex) {
                Log.Warning (ex, "feedbackFileAction");
            }
        }

        /// <summary>
        /// The submit runs on a worker thread started by ThreadManager under the name
        /// "submitFeedback". The posts below wait for their results, so the page handler returns at
        /// once.
        /// </summary>
        private void submitFeedback (JToken args)
        {
            ThreadStart ts = new ThreadStart (() => {
                submitFeedbackThread (args);
            });

            ThreadManager.ShareInstance.Start ("submitFeedback", ts);
        }

        /// <summary>
        /// 提交反馈信息
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void submitFeedbackThread (JToken args)
        {            
            // Only a server code of 1 counts as success. Any other value, including 0 after a
            // network failure or an exception before the code is read, is passed to showFailTip.
            int result = 0;

            try {
                var json = args as JObject;
                var feedbackType = "0";
                var content = "";
                var email = "";
                var uploadLog = "0";
                var lang = "";
                var deviceId = "";
                var deviceName = "";
                byte[] postBody;

                // IsSubmit stays true for the whole run and is reset in the finally block.
                IsSubmit = true;
                feedbackType = json.GetValue<string> ("feedbackType");
                content = json.GetValue<string> ("content");
                email = json.GetValue<string> ("email");
                uploadLog = json.GetValue<string> ("uploadLog");
                lang = json.GetValue<string> ("lang");
                deviceId = json.GetValue<string> ("deviceId");             

                // The device name is looked up only with a valid socket. If no user device matches
                // deviceId, device_name is sent empty.
                if (!_socket.Invalid()) {
                    var device = _socket.UserDevices.Find (aa => aa.DeviceID.Compare (deviceId));
                    if (device != null)
                        deviceName = device.Name;
                }

                var _json = new JObject ();
                // Without a valid socket, the MAC address stands in for account_id; it is always
                // sent as unique_id.
                var uniqueId = AirCommon.GetMacAddress();
                if (_socket.Invalid())
                    _json.Add ("account_id", uniqueId);
                else
                    _json.Add ("account_id", _socket.User.AccountId);
                _json.Add ("os_type", "mac");
                _json.Add ("app_version", Common.GetSoftVersion (true));
                _json.Add ("channel", Common.GetChannelID ());
                _json.Add ("unique_id", uniqueId);             
                _json.Add ("device_type", AirHelper.Biz_Device_Type);
                // Convert.ToInt32 throws on a non-numeric string, which ends the submit with a
                // fail tip of code 0, and gives 0 for null.
                _json.Add ("is_upload_log", Convert.ToInt32(uploadLog));
                _json.Add ("ui_lang", lang);
                _json.Add ("email", email);
                _json.Add ("content", content);
                _json.Add ("feedback_type", feedbackType);
                _json.Add ("lang", NSLocale.CurrentLocale.LocaleIdentifier.ToLower());
                _json.Add ("device_id", deviceId);   
                _json.Add ("device_name", deviceName);   
                _json.Add ("product_type", 1);
                // The feedback body is encrypted with the business key. The binding post below
                // uses the overload without a key.
                postBody = AirHelper.GetEncryptArrayForParamQ (_json.ToString (Formatting.None), AirCommon.Get_Business_Key);

                var ret = WebHelper.ShareInstance.PostData (AirSetting.UrlBusinessFeedback, postBody);
                if (ret.IsOk) {
                    var reply = JsonParser.ParseString (ret.ToString ());
                    if (reply != null) {
                        result = reply.GetInt ("code");
                        if (result == 1) {
                            var data = reply.GetObject ("data");
                            if (data != null) {
                                var newfeedbackId = data.GetInt ("feedbackid");
                                // A feedbackid of 0 skips image binding, the log upload and the
                                // phone request. The result is still 1, so the success page is
                                // shown.
                                if (newfeedbackId != 0) {
                                    ///bind feekback id
                                    if (_lstUploadfile.Count > 0) {
                                        // Only uploads already Completed are bound, each as
                                        // {"key": CloudKey, "feedback_id": id}. Images still
                                        // uploading or failed are left unbound.
                                        var uploadedFiles = _lstUploadfile.FindAll (a => a.Status == TaskStatusEnum.Completed);
                                        if (uploadedFiles.Any ()) {
                                            var bindings = new JArray ();
                                            foreach (var item in uploadedFiles) {
                                                var info = new JObject ();
                                                info.Add ("key", item.CloudKey);
                                                info.Add ("feedback_id", newfeedbackId);      
                                                bindings.Add (info);
                                            }
                                            postBody = AirHelper.GetEncryptArrayForParamQ (bindings.ToString (Formatting.None));
                                            ret = WebHelper.ShareInstance.PostData (AirSetting.UrlFeedbackBind, postBody);
                                            // A failed binding post throws. Since result is
                                            // already 1, the finally block still shows the success
                                            // page, but the log upload and the phone request are
                                            // skipped.
                                            if (!ret.IsOk) {
                                                Log.Information ("FeedbackControler->submitFeedback.Bind-> Code={0},Message={1}", ret.ReturnCode, ret.Message);
                                                throw new Exception (ret.Message);
                                            }
                                            reply = JsonParser.ParseString (ret.ToString ());
                                            // A binding reply code below 1 is treated the same way
                                            // as a failed post.
                                            if (reply.GetInt ("code") < 1) {
                                                throw new Exception ("code != 1");
                                            }
                                        }    
                                    }                                    

                                    //upload log file
                                    if (uploadLog.Compare ("1")) {
                                        TDConnector.ShareInstance.Collect (null, AirModelKey.Feedback, AirModelKey.FeedbackUploadLog, "");
                                        uploadLogFile (newfeedbackId);
                                    }

                                    //send push                                    
                                    if (!_socket.Invalid()) {
                                        // For a linked device, the phone is asked over the socket
                                        // to send its log for this feedback id, and a push is sent
                                        // only if that reply's Code is not 1. An unlinked device
                                        // always gets the push.
                                        var pDevice = _socket.UserDevices.Find (aa => aa.Equals (deviceId));
                                        if (pDevice != null) {
                                            if (pDevice.IsLinked) {                                               
                                                //通知phone上传log
                                                var info = _socket.GetDataFromPhone (pDevice, string.Format (AirPhoneInterface.URL_FEEDBACK_SENDLOG, newfeedbackId), false);
                                                Log.Debug ("FeedbackController.submitFeedbackThread -> call {0} to upload log file, id: {1}, ret: {2}", 
                                                    pDevice.Name, newfeedbackId, info);
                                                //通知phone管理器推送
                                                if (info.Code != 1) {
                                                    AirSocket.ShareInstance.SendFeedbackPush (pDevice, newfeedbackId);
                                                }                                               
                                            }
                                            else {
                                                //通知管理器推送
                                                AirSocket.ShareInstance.SendFeedbackPush (pDevice, newfeedbackId);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    Log.Information ("FeedbackControler->sendFeedbackHandler-> Code={0},Message={1}", ret.ReturnCode, ret.Message);
                }
            } catch (Exception ex) {
                Log.Warning (ex.ToString (), "sendFeedbackHandler");                
            } finally {
                // Both result paths post themselves to the main thread, so calling them from this
                // worker thread is allowed.
                IsSubmit = false;
                if (result != 1)                    
                    showFailTip (result);                                 
                else 
                    showSuccessPage ();
            }
        }   

        /// <summary>
        /// Entry point for actions from the page, chosen by the "action" field. Unknown or empty
        /// actions are ignored, and exceptions are logged.
        /// </summary>
        private void fireFeedbackHandler (JToken args)
        {
            try {                 
                var action = (args as JObject).GetValue<string> ("action");
                if (action.IsEmpty ())
                    return;

                switch (action) {
                case "feedbackFileAction": //反馈操作（删除、重试等）
                    feedbackFileAction (args);
                    break;
                case "sendFeedback": //提交反馈
                    TDConnector.ShareInstance.Collect (null, AirModelKey.Feedback, AirModelKey.FeedbackSubmit, "");
                    submitFeedback (args);
                    break;
                case "triggerWebviewResize":
                    triggerWebviewResize (args);
                    break;
                default:
                    break;
                }
            } catch (Exception ex) {
                Log.Warning (ex, "fireFeedbackHandler");              
            }
        }

        /// <summary>
        /// 更新webview 大小
        /// </summary>
        /// <param name="args"></param>
        void triggerWebviewResize (JToken args){
            // Fits the window to the content size the page reports. A height of 0 is ignored. The
            // title bar height is added, and the width never shrinks below the current window
            // width.
            nfloat width, height, y, x;

            var winFrame = Window.Frame;
            var json = args as JObject;
            width = json.GetValue<int> ("width");
            height = json.GetValue<int> ("height");

            if (height == 0)
                return;

            height += _titleHeight;
            if (width < winFrame.Width)
                width = winFrame.Width;
            // Top here is the frame's y origin, so y drops by the growth and the top edge stays
            // put. For example, an origin of 100 with height 500 that grows to 622 gives y = 100 -
            // 122 = -22, and y + height stays 600.
            y = winFrame.Top - (height - winFrame.Height);
            x = winFrame.Left;

            // The new frame is applied with display and animation both on.
            Window.SetFrame(new CoreGraphics.CGRect(new CoreGraphics.CGPoint(x,y),new CoreGraphics.CGSize(width,height)), true, true);
            Console.WriteLine ("webFeedback.Frame={0},Window.Frame={1}",  webFeedback.Frame,Window.Frame);
        }

        /// <summary>
        /// A link the page navigates to is URL-decoded, given the basic info parameters, and opened
        /// through NSWorkspace. Empty arguments are ignored.
        /// </summary>
        private void triggerNavigatingEventHandler (string args)
        {
            if (!args.IsEmpty ()) {
                var url = WebHelper.ShareInstance.UrlDecode (args);
                url = WebHelper.ShareInstance.AppendBasicInfoToUrl (url, true, true, "", "");

                NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString (url));
            }
        }

        /// <summary>
        /// Handles numbered page operations: "11" opens the image picker, "5" clears the app
        /// delegate's Feedback reference, and "13" reports which help or question link was clicked.
        /// </summary>
        private void triggerActiveHandler (string operation, JToken args)
        {
            JObject json = args as JObject;
            try {
                switch (operation) {
                case "11":
                    TDConnector.ShareInstance.Collect (null, AirModelKey.Feedback, AirModelKey.FeedbackUploadPic, "");
                    getUploadPic ();
                    break;
                case "5": //关闭
                    TDConnector.ShareInstance.Collect (null, AirModelKey.Feedback, AirModelKey.FeedbackClose, "");
                    AppDelegate.ShareDelegate.Feedback = null;          
                    break;
                case "13"://触发其他文件反馈界面跳转
                    var evt = json.GetValue<string> ("event");
                    var model = AirModelKey.None;
                    int questionNo = 0;

                    // Recommended question clicks 1 to 6 map to question numbers 1001 to 1006
                    // under FeedbackOtherUrl. An unknown event leaves the key at None, and it is
                    // still reported.
                    switch (evt) {
                    case "click__recommend_qa_1":
                        questionNo = 1001;
                        model = AirModelKey.FeedbackOtherUrl;
                        break;
                    case "click__recommend_qa_2":
                        questionNo = 1002;
                        model = AirModelKey.FeedbackOtherUrl;
                        break;
                    case "click__recommend_qa_3":
                        questionNo = 1003;
                        model = AirModelKey.FeedbackOtherUrl;
                        break;
                    case "click__recommend_qa_4":
                        questionNo = 1004;
                        model = AirModelKey.FeedbackOtherUrl;
                        break;
                    case "click__recommend_qa_5":
                        questionNo = 1005;
                        model = AirModelKey.FeedbackOtherUrl;
                        break;
                    case "click__recommend_qa_6":
                        questionNo = 1006;
                        model = AirModelKey.FeedbackOtherUrl;
                        break;
                    case "click__success_help":
                        model = AirModelKey.FeedbackSuccHelperUrl;
                        break;
                    case "click__another_question":
                        model = AirModelKey.FeedbackContinue;
                        break;
                    case "click__form_help":
                        model = AirModelKey.FeedbackHelperUrl;
                        break;
                    }
                    // The question number goes in the last argument of Collect only for the
                    // recommended questions; other events pass an empty string.
                    if (questionNo > 0)
                        TDConnector.ShareInstance.Collect (null, AirModelKey.Feedback, model, questionNo.ToString ());
                    else 
                        TDConnector.ShareInstance.Collect (null, AirModelKey.Feedback, model, "");
                    break;
                default:
                    break;
                }
            } catch (Exception ex) {
                Log.Warning (ex.ToString (), "Feedback.triggerActiveHandler");
            }
        }

        //3、Mac端调用JS注入方法“Common_initEnv”初始化网页环境
        private void triggerPageLoaded (PageLoadedEventArgs args)
        {        
            // Runs only for the "Feedback" module and only when IsInit is false. It sends the page
            // its environment: language, the current web view height, the device list and, with a
            // valid socket, the account email. deviceCount is always sent as 0.
            try {
                if (args.Module.Compare ("Feedback") && !args.IsInit) {
                    var json = new JObject ();
                    json.Add ("isBiz", "1");    
                    json.Add ("lang", AirConfig.ShareInstance.CLanguageName);
                    json.Add ("deviceCount", 0);
                    if (!_socket.Invalid())
                        json.Add ("email", _socket.User?.Account);

                    json.Add ("height",(float)webFeedback.Frame.Height);
                    json.Add ("devices",getDeviceList());

                    webViewCallWebScript ("Common_initEnv", json.ToString(), false);
                }
            } catch (Exception ex) {
                Log.Warning (ex, "Feedback.TriggerPageLoaded");
            }
        }
        #endregion

        #region Init Methods

        void initControlActions ()
        {
        }

        void initControlImages ()
        {
        }

        void initControlTitles ()
        {
        }

        public bool IsCloseWindow {
            get { return _isCloseWindow; }
        }

        /// <summary>
        /// Styles the window and hides all three standard buttons. A TBTitleView built with a close
        /// button and the localized title is installed in their place. Errors are logged and do not
        /// stop loading.
        /// </summary>
        void initWindow ()
        {
            try {
                var win = Window;
                win.AcceptsMouseMovedEvents = true;
                win.Level = NSWindowLevel.Normal;
                win.HasShadow = true;
                win.IsOpaque = false;
                win.MovableByWindowBackground = true;
                win.Title = "";
                win.Identifier = "Feedback";
                win.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;
                win.StandWindowButtonHide (NSWindowButton.MiniaturizeButton);
                win.StandWindowButtonHide (NSWindowButton.CloseButton);
                win.StandWindowButtonHide (NSWindowButton.ZoomButton);
                ShouldCascadeWindows = false;
                Window.BackgroundColor = ImageHelper.NSColorFromRgb (242, 242, 242);

                var winTitle = new TBTitleView (Window.Frame.Size, 26, StandWindowButtonEnum.Close) {
                    DrawLeftBar = false,
                    DrawLogoImage = false,
                    DrawTitleBar = false,
                    BackgroundColor = ImageHelper.NSColorFromRgb (242, 242, 242),
                    Title = "Business_Feedback_logs_title".LocalBString (true),
                    TitleFont = ThemeFont.SystemFontRegular,
                    TitleColor = ThemeColor.BlackTextColor
                };
                winTitle.ButtonRect = winTitle.NormalButtonRect;
                Window.ToObject<tbNSWindow> ().SetTitleView (winTitle);
            } catch (Exception ex) {
                Log.Warning (ex, "initWindow");                
            }
        }

        /// <summary>
        /// Loads the page and hooks WillClose. On close, the flag is set first so pending script
        /// calls are dropped. Then every tracked upload is deleted from TransferManager, the list
        /// is released, and the app delegate is told to close the feedback window.
        /// </summary>
        void initControls ()
        {
            using (new NSAutoreleasePool ()) {
                initWebView ();
          
                Window.WillClose += (sender, e) => {
                    _isCloseWindow = true;

                    try {                    
                        if (_lstUploadfile != null && _lstUploadfile.Count > 0) {
                            foreach (var task in _lstUploadfile) {
                                TransferManager.ShareInstance.Delete (task);
                            }
                            _lstUploadfile = null;
                        }
                    } catch (Exception ex) {
                        Log.Warning (ex, "Feedback.initControls");                        
                    }

                    AppDelegate.ShareDelegate.CloseFeedback ();
                };
            }

            // Removed before it is added, so TaskUpdate calls taskUpdate once even if initControls
            // runs again.
            TransferManager.ShareInstance.TaskUpdate -= taskUpdate;
            TransferManager.ShareInstance.TaskUpdate += taskUpdate;
        }    

        /// <summary>
        /// Returns [{"id":..., "name":...}] for each user device. It is an empty array when the
        /// socket is invalid.
        /// </summary>
        private JArray getDeviceList ()
        {
            var list = new JArray (); 
            if (!_socket.Invalid ()) {
                foreach (var item in _socket.UserDevices) {
                    var j = new JObject ();
                    j.Add ("id", item.DeviceID);
                    j.Add ("name", item.Name);
                    list.Add (j);
                }
            }

            return list;
        }

        #endregion

        /// <summary>
        /// Socket events are re-posted to the main thread before they are handled. Only
        /// DeviceChanged is handled: it sends the page a fresh deviceList through
        /// Feedback_deviceChanged.
        /// </summary>
        private void airSocket_CallBack (object sender, AirEventArgs e)
        {
            //使用线程调用UI
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread (() => {
                    airSocket_CallBack (sender, e);
                });
                return;
            }

            var info = e.Type;
            switch (info) {
            case AirMsgType.DeviceChanged:
                var json = new JObject ();
                json.Add ("deviceList", getDeviceList ());              
                webFeedbackCallWebScript ("deviceChanged", json.ToString (Formatting.None), false);
                break;
            default:
                break;
            }
        }
    }
}
