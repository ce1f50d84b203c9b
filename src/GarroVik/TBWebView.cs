using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObjCRuntime;
using System;
using System.Collections.Generic;
using WebKit;

namespace GarroVik
{
#if false // second copies (identical), built from src/GarroVik/EnumTypes.cs
    public delegate NSView HitTestDelegate(CGPoint point);
    public delegate NSDragOperation DragOperationEventHandler(NSDraggingInfo sender);
#endif
    public delegate void TriggerSMSDelegate(string args);
#if false // second copies (identical), built from src/GarroVik/EnumTypes.cs
    public delegate void AskContactDelegate();
    public delegate void AskMessageDelegate(AskMessageActionEventArgs args);
    public delegate void AskFileUploadDelegate(AskFileUploadActionEventArgs args);
    public delegate void SendEmailDelegate(SendEmailEventArgs args);
    public delegate void FileActionDelegate(FileActionEventArgs args);
#endif
    public delegate void TextActionDelegate(TextActionEventArgs args);
#if false // second copies (identical), built from src/GarroVik/EnumTypes.cs and HandlerDelegates.cs (AddRecipientDelegate)
    public delegate void ClearAllDelegate();
    public delegate void JsonDelegate(JToken args);
    public delegate void ShowSendSMSItemDelegate(string args);
    public delegate void AddRecipientDelegate(string args);
#endif
    public delegate void TriggerNavigatingDelegate(string args);
    public delegate void TriggerPageLoadedDelegate(PageLoadedEventArgs args);
    public delegate void TriggerActiveDelegate(string operation, JToken args);

	[Register("TBWebView")]
    public class TBWebView : WebView
    {
        public event HitTestDelegate HitTestHandler;
        public event DragOperationEventHandler DraggingOperation;
        public event EventHandler ClearEmailEventHandler;
        public event SendEmailDelegate SendEmailEventHandler;
        public event FileActionDelegate FileActionEventHandler;
        public event TextActionDelegate TextActionEventHandler;
        public event AskContactDelegate AskContactEventHandler;
        public event AskMessageDelegate AskMessageEventHandler;
        public event AskFileUploadDelegate AskFileUploadEventHandler;
        public event TriggerSMSDelegate TriggerSMSEventHandler;
        public event JsonDelegate GetSelectionEventHandler;
        public event ShowSendSMSItemDelegate ShowSendSMSItemEventHandler;
        public event AddRecipientDelegate AddRecipientEventHandler;
        public event ClearAllDelegate ClearAllEventHandler;
        public event EventHandler PerformDragEventhandler;
        public event TriggerNavigatingDelegate TriggerNavigatingEventHandler;
        public event TriggerPageLoadedDelegate TriggerPageLoadedEventHandler;
        public event JsonDelegate GetSelectDelFilesEventHandler;
        public event JsonDelegate GetSelectDelSMSsEventHandler;
        public event JsonDelegate FireFeedbackHandler;
        public event JsonDelegate SMSActionHandler;
        public event JsonDelegate TriggerNotificationDisturbHandler;
        public event TriggerActiveDelegate TriggerActiveHandler;
        public event TriggerActiveDelegate NonRootActiveHandler;
        public event JsonDelegate AskMessageSearchHandler;
        public event JsonDelegate ClipboardActionHandler;

        public bool AllowsRenderView { get; set; }

        public TBWebView() => initWhenCreate();

        public TBWebView(IntPtr handle) : base(handle) => initWhenCreate();

        /// <summary>
        /// 初始化WebView
        /// </summary>
        public void initWhenCreate()
        {
            //设置UIDelegate
            UIDelegate = new TBWebUIDelegate();

            WindowScriptObject.SetValueForKey(this, new NSString("TBWebView"));
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);
            if (AllowsRenderView)
                renderView();
        }

        /// <summary>
        /// 渲染界面（选择性在Resize时渲染）
        /// </summary>
        void renderView()
        {
            try
            {
                var size = new JObject
                {
                    { "height", (float)Frame.Height },
                    { "width", (float)Frame.Width },
                };

                CallWebScriptMethod("PC_API", new NSObject[] { new NSString("Common_renderView"), new NSString(size.ToString()) });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBWebView.renderView");
            }
        }

        private NSTrackingArea _trackingArea;
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }
            if (_trackingArea == null)
            {
                _trackingArea = new NSTrackingArea(Bounds,
                            NSTrackingAreaOptions.ActiveAlways |
                           NSTrackingAreaOptions.ActiveInActiveApp |
                           NSTrackingAreaOptions.InVisibleRect |
                            NSTrackingAreaOptions.MouseEnteredAndExited |
                            NSTrackingAreaOptions.MouseMoved
                            , this, null);
            }

            AddTrackingArea(_trackingArea);
        }


        /// <summary>
        /// 定义JS可以调用的方法
        /// </summary>
        /// <param name="aSelector"></param>
        /// <returns></returns>
        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
        {
            Console.WriteLine("TBWebView.IsSelectorExcludedFromWebScript->{0}", aSelector.Name);
            if (aSelector.Name == "SendMessage:")
                return false;
            return true;
        }

        [Export("SendMessage:")]
        public void SendMessage(NSString message)
        {
            try
            {
                var actionSwitch = (JObject)JsonConvert.DeserializeObject((string)message);

                if (actionSwitch != null)
                {
                    var action = actionSwitch["action"].ToObject<string>();
                    switch (action)
                    {
                        case "emailFileAction":
                        case "fileAction"://文件操作（下载，保存等）
                            FileActionOperate(new FileActionEventArgs(
                                actionSwitch["id"].ToObject<string>(),
                (WebFileAction)actionSwitch["operation"].ToObject<int>(), string.Empty)); break;

                        case "textAction":
                            TextActionOperate(new TextActionEventArgs(
                                actionSwitch["id"].ToObject<string>(),
                    (WebTextAction)actionSwitch["operation"].ToObject<int>(),
                                   actionSwitch["content"].ToObject<string>(),
                                        string.Empty)); break;

                        case "askMessageData":
                            AskMessageOperate(new AskMessageActionEventArgs(
                         (WebAskMessageAction)actionSwitch["order"].ToObject<int>(),
                         actionSwitch["time"].ToObject<long>(),
                                                 actionSwitch["count"].ToObject<int>(),
                                                              string.Empty)); break;

                        case "askContactData"://获取联系人 
                            AskContactOperate(); break;

                        case "askFileUploadData"://获取文件列表（上传用）
                            AskFileUploadOperate(new AskFileUploadActionEventArgs(
                                 (WebAskMessageAction)actionSwitch["order"].ToObject<int>(),
                            actionSwitch["time"].ToObject<long>(),
                                                 actionSwitch["count"].ToObject<int>(),
                                                                        string.Empty)); break;

                        case "triggerSMSAction"://点击短信邮箱弹出菜单进入短信模块
                            TriggerSMSOperate(actionSwitch["phone"].ToObject<string>()); break;

                        case "getSelectContacts"://获取已选中的联系人（用于返回到短信/邮箱模块）
                            GetSelectionOperate(actionSwitch["data"]); break;

                        case "showSendSMSItem":
                            ShowSendSMSItemOperate(string.Empty); break;

                        case "addRecipient":
                            AddRecipientOperate(string.Empty); break;

                        case "clearAll":
                            ClearAllOperate(); break;

                        case "triggerNavigating":
                            TriggerNavigatingOperate(actionSwitch["url"].ToObject<string>()); break;

                        case "triggerPageLoaded":
                            if (actionSwitch.Value<string>("module") == null)
                            {
                                break;
                            }

                            TriggerPageLoadedOperate(new PageLoadedEventArgs(actionSwitch["isInit"].ToObject<bool>(),
                                                                            actionSwitch["module"].ToObject<string>()));
                            break;
                        case "sendFeedback":
                        case "triggerWebviewResize":
                        case "feedbackFileAction":
                            FireFeedbackAction(actionSwitch);
                            break;

                        case "getSelectDelFiles":
                            GetSelectDelFiles(actionSwitch["data"]);
                            break;

                        case "getSelectDelSMSs":
                            GetSelectDelSMSs(actionSwitch["data"]);
                            break;

                        case "notificationDisturbSetting":
                            TriggerNotificationDisturb(actionSwitch);
                            break;
                        case "appNotificationAction":
                        case "notificationAction":
                            TriggerNotificationDisturb(actionSwitch);
                            break;

                        case "friendAction":
                            TriggerNotificationDisturb(actionSwitch);
                            break;

                        case "nonRootAction":
                            NonRootActiveOperate(
                                actionSwitch["operation"].ToObject<string>(),
                                actionSwitch);
                            break;

                        case "triggerActive":
                            TriggerActiveOperate(
                                actionSwitch["operation"].ToObject<string>(),
                                actionSwitch);
                            break;

                        case "triggerCropImage":
                            TriggerActiveOperate(
                                "99",
                                actionSwitch["data"]);
                            break;

                        case "sendEmail":
                            SendEmailOperate(new SendEmailEventArgs(
                                            actionSwitch["email"].ToObject<string>(),
                                            actionSwitch["topic"].ToObject<string>(),
                   actionSwitch["content"].ToObject<string>()));
                            break;

                        case "clearEmailFile":
                            ClearEmailOperate();
                            break;

                        case "askMessageSearchData":
                            askMessageSearchData(actionSwitch);
                            break;

                        case "clipboardAction":
                            clipboardAction(actionSwitch);
                            break;
                        case "smsAction":
                            SMSActionHandler?.Invoke(actionSwitch);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBWebView.SendMessage");
            }
        }

        void clipboardAction(JToken args)
        {
            ClipboardActionHandler?.Invoke(args);
        }

        void askMessageSearchData(JToken args)
        {
            AskMessageSearchHandler?.Invoke(args);
        }

        public override NSView HitTest(CGPoint aPoint)
        {
            NSView v = null;

            //刷新焦点
            if (HitTestHandler != null)
            {
                v = HitTestHandler(aPoint);//告知处理
            }

            //调用本身
            if (v == null)
            {
                v = base.HitTest(aPoint);
            }

            return v;
        }

        /// <summary>
        /// 将要拖动时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            NSDragOperation op = NSDragOperation.None;
            if (DraggingOperation != null)
            {
                op = DraggingOperation(sender);
            }
            else
            {
                op = (PerformDragEventhandler != null) ? NSDragOperation.Copy : NSDragOperation.None;
            }

            return op;
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            bool op = false;

            if (PerformDragEventhandler != null)
            {
                PerformDragEventhandler(sender, EventArgs.Empty);
                op = true;
            }

            return op;
        }

        public void LoadRequest(string url)
        {
            MainFrame.LoadRequest(new NSUrlRequest(NSUrl.FromFilename(url), NSUrlRequestCachePolicy.UseProtocolCachePolicy, 60));
        }

        public void CallWebScriptMethod(string method, NSObject[] dataParams)
        {
            try
            {
                WindowScriptObject.CallWebScriptMethod(method, dataParams);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallWebScriptMethod");
            }
        }

        public override bool MouseDownCanMoveWindow
        {
            get
            {
                return true;
            }
        }

        #region custom delegate

        /// <summary>
        /// 清空文件列表
        /// </summary>
        public void ClearEmailOperate()
        {
            ClearEmailEventHandler?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="args"></param>
        public void SendEmailOperate(SendEmailEventArgs args)
        {
            SendEmailEventHandler?.Invoke(args);
        }
        /// <summary>
        /// 文件操作
        /// </summary>
        /// <param name="args"></param>
        public void FileActionOperate(FileActionEventArgs args)
        {
            FileActionEventHandler?.Invoke(args);
        }
        /// <summary>
        /// 文本操作
        /// </summary>
        /// <param name="args"></param>
        public void TextActionOperate(TextActionEventArgs args)
        {
            TextActionEventHandler?.Invoke(args);
        }
        /// <summary>
        /// 获取通讯录联系人
        /// </summary>
        public void AskContactOperate()
        {
            AskContactEventHandler?.Invoke();
        }
        public void AskMessageOperate(AskMessageActionEventArgs args)
        {
            AskMessageEventHandler?.Invoke(args);
        }

        public void AskFileUploadOperate(AskFileUploadActionEventArgs args)
        {
            AskFileUploadEventHandler?.Invoke(args);
        }

        public void TriggerSMSOperate(string args)
        {
            TriggerSMSEventHandler?.Invoke(args);
        }

        public void GetSelectionOperate(JToken args)
        {
            GetSelectionEventHandler?.Invoke(args);
        }

        public void FireFeedbackAction(JToken args)
        {
            FireFeedbackHandler?.Invoke(args);
        }

        public void ShowSendSMSItemOperate(string args)
        {
            ShowSendSMSItemEventHandler?.Invoke(args);
        }

        public void AddRecipientOperate(string args)
        {
            AddRecipientEventHandler?.Invoke(args);
        }

        public void ClearAllOperate()
        {
            ClearAllEventHandler?.Invoke();
        }

        public void TriggerNotificationDisturb(JToken args)
        {
            TriggerNotificationDisturbHandler?.Invoke(args);
        }

        public void TriggerActiveOperate(string operation, JToken args)
        {
            TriggerActiveHandler?.Invoke(operation, args);
        }

        public void NonRootActiveOperate(string operation, JToken args)
        {
            NonRootActiveHandler?.Invoke(operation, args);
        }

        public void TriggerNavigatingOperate(string args)
        {
            TriggerNavigatingEventHandler?.Invoke(args);
        }

        public void TriggerPageLoadedOperate(PageLoadedEventArgs args)
        {
            TriggerPageLoadedEventHandler?.Invoke(args);
        }

        public void GetSelectDelFiles(JToken args)
        {
            GetSelectDelFilesEventHandler?.Invoke(args);
        }

        public void GetSelectDelSMSs(JToken args)
        {
            GetSelectDelSMSsEventHandler?.Invoke(args);
        }

        #endregion

    }


    public class TBWebUIDelegate : WebUIDelegate
    {
        NSMenuItem menuItemWithTag(WebMenuItemTag tag, NSObject target, NSObject representedObject)
        {
            NSMenuItem menuItem = new NSMenuItem();
            menuItem.Tag = (int)tag;
            menuItem.Target = target;
            menuItem.RepresentedObject = representedObject;
            switch (tag)
            {
                case WebMenuItemTag.Copy:
                    menuItem.Title = "Copy";
                    menuItem.Action = new Selector("copy:");
                    return menuItem;
                case WebMenuItemTag.LookUpInDictionary:
                    menuItem.Title = "Look Up in Dictionary";
                    menuItem.Action = new Selector("_lookUpInDictionaryFromMenu:");
                    return menuItem;
                case WebMenuItemTag.SearchInSpotlight:
                    menuItem.Title = "Search in Spotlight";
                    menuItem.Action = new Selector("_searchWithSpotlightFromMenu:");
                    return menuItem;
                case WebMenuItemTag.SearchWeb:
                    menuItem.Title = "Search in Google";
                    menuItem.Action = new Selector("_searchWithGoogleFromMenu:");
                    return menuItem;
                case WebMenuItemTag.CopyLinkToClipboard:
                    menuItem.Title = "Copy";
                    menuItem.Activated += (object sender, EventArgs e) =>
                    {
                        var webElementDictionary = (sender as NSMenuItem).RepresentedObject as NSDictionary;
                        NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
                        pasteboard.DeclareTypes(new string[] { NSPasteboard.NSUrlType.ToString() }, this);
                        (webElementDictionary.ObjectForKey((NSString)"WebElementFrame") as WebFrame).WebView.WriteElement(webElementDictionary, new NSObject[] { NSPasteboard.NSUrlType }, pasteboard);
                    };
                    return menuItem;
                case WebMenuItemTag.CopyImageToClipboard:
                    menuItem.Title = "Copy";
                    menuItem.Activated += (object sender, EventArgs e) =>
                    {
                        var webElementDictionary = (sender as NSMenuItem).RepresentedObject as NSDictionary;
                        NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
                        pasteboard.DeclareTypes(new string[] { NSPasteboard.NSTiffType.ToString() }, this);
                        (webElementDictionary.ObjectForKey((NSString)"WebElementFrame") as WebFrame).WebView.WriteElement(webElementDictionary, new NSObject[] { NSPasteboard.NSTiffType }, pasteboard);
                    };
                    return menuItem;

                default: return null;
            }
        }

    }

    [Register ("tbCanMoveWebView")]
    public class tbCanMoveWebView : WebView
    {
        public event HitTestDelegate HitTestHandler;

        public tbCanMoveWebView() { }
        public tbCanMoveWebView (IntPtr handle) : base (handle) { }
        public override bool MouseDownCanMoveWindow {
            get {
                return true;
            }
        }
        public override NSView HitTest (CGPoint aPoint) {
            NSView v = null;

            //刷新焦点
            if (HitTestHandler != null) {
                v = HitTestHandler (aPoint);//告知处理
            }

            //调用本身
            if (v == null) {
                v = base.HitTest (aPoint);
            } 

            return v;
        }

    }
}
