/*
 * Routes JSON messages from a web page to host callbacks. Parse reads the "action" string and
 * pulls the typed fields that action needs. It then calls a private helper that invokes the
 * matching public delegate field, but only if that field is set. A null message or an unknown
 * action does nothing. If a field lookup, a conversion or a handler throws, the exception is
 * caught and logged, and the message is dropped. Six actions share one WebRSEventHandler, which
 * receives the action key and a value chosen for that action.
 */
using System;
using Newtonsoft.Json.Linq;
using AppKit;
using Foundation;

namespace GarroVik
{
	public class WebViewDelegate
	{
		/// <summary>
		/// Set once by the constructor.
		/// </summary>
		public object WebView { get; private set; }
		public bool AllowsRenderView { get; set; }

		public EventHandler Activated;
		public HitTestDelegate HitTestHandler;
		public DragOperationEventHandler DraggingOperation;
		public EventHandler ClearEmailEventHandler;
		public SendEmailDelegate SendEmailEventHandler;
		public FileActionDelegate FileActionEventHandler;
		public TextActionDelegate TextActionEventHandler;
		public AskContactDelegate AskContactEventHandler;
		public AskMessageDelegate AskMessageEventHandler;
		public AskFileUploadDelegate AskFileUploadEventHandler;
		public TriggerSMSDelegate TriggerSMSEventHandler;
		public JsonDelegate GetSelectionEventHandler;
		public ShowSendSMSItemDelegate ShowSendSMSItemEventHandler;
		public AddRecipientDelegate AddRecipientEventHandler;
		public ClearAllDelegate ClearAllEventHandler;
		public EventHandler PerformDragEventhandler;
		public TriggerNavigatingDelegate TriggerNavigatingEventHandler;
		public TriggerPageLoadedDelegate TriggerPageLoadedEventHandler;
		public JsonDelegate GetSelectDelFilesEventHandler;
		public JsonDelegate GetSelectDelSMSsEventHandler;

		/// <summary>
		/// Receives the whole message for sendFeedback, triggerWebviewResize and
		/// feedbackFileAction.
		/// </summary>
		public JsonDelegate FireFeedbackHandler;
		public JsonDelegate SMSActionHandler;
		/// <summary>
		/// Receives the whole message for four actions: notificationDisturbSetting,
		/// notificationAction, appNotificationAction and friendAction.
		/// </summary>
		public JsonDelegate TriggerNotificationDisturbHandler;
		/// <summary>
		/// Normally gets the message's "operation" string and the whole message; triggerCropImage
		/// instead passes the fixed string "99" and only the "data" token.
		/// </summary>
		public TriggerActiveDelegate TriggerActiveHandler;
		public TriggerActiveDelegate NonRootActiveHandler;
		public TriggerActiveDelegate UsbDeploymentHandler;
		public EventHandler PageCreatedEventHandler;
		/// <summary>
		/// The single handler for connectStatusChange, remoteDeviceName, requestFullscreen,
		/// closeWindow, writeClipboard and readClipboard.
		/// </summary>
		public EventHandler<WebRSActionEventArg> WebRSEventHandler;
		public JsonDelegate AskMessageSearchHandler;
		public JsonDelegate ClipboardActionHandler;
		public WebViewDelegate(object webView)
		{
			WebView = webView;
		}

		public void Parse(JObject json)
		{
			try
			{
				if (json != null)
				{
					// If "action" is missing, the indexer yields null and ToObject throws; the
					// catch below logs the exception and drops the message.
					var actionKey = json ["action"].ToObject<string>();
					switch (actionKey)
					{
						case "sendFeedback":
							case "triggerWebviewResize":
							case "feedbackFileAction":
							fireFeedbackAction(json);
							break;
						case "fileAction":
							case "emailFileAction":
							// Both actions build identical arguments. The integer is cast to
							// WebFileAction without a range check, so an undefined number passes
							// through as is.
							fileActionOperate(new FileActionEventArgs(json["id"].ToObject<string>(), (WebFileAction)json["operation"].ToObject<int>(), string.Empty));
							break;
						case "textAction":
							textActionOperate(new TextActionEventArgs(json["id"].ToObject<string>(), (WebTextAction)json["operation"].ToObject<int>(), json["content"].ToObject<string>(), string.Empty));
							break;
						case "askMessageData":
							// askFileUploadData reads the same order, time and count fields, and
							// its order is also cast to WebAskMessageAction.
							askMessageOperate(new AskMessageActionEventArgs((WebAskMessageAction)json["order"].ToObject<int>(), json["time"].ToObject<long>(), json["count"].ToObject<int>(), string.Empty));
							break;
						case "askContactData":
							askContactOperate();
							break;
						case "askFileUploadData":
							askFileUploadOperate(new AskFileUploadActionEventArgs((WebAskMessageAction)json["order"].ToObject<int>(), json["time"].ToObject<long>(), json["count"].ToObject<int>(), string.Empty));
							break;
						case "triggerSMSAction":
							triggerSMSOperate(json["phone"].ToObject<string>());
							break;
						case "getSelectContacts":
							getSelectionOperate(json["data"]);
							break;
						case "showSendSMSItem":
							// showSendSMSItem and addRecipient ignore the message body and always
							// pass an empty string.
							showSendSMSItemOperate(string.Empty);
							break;
						case "addRecipient":
							addRecipientOperate(string.Empty);
							break;
						case "clearAll":
							clearAllOperate();
							break;
						case "triggerNavigating":
							triggerNavigatingOperate(json["url"].ToObject<string>());
							break;
						case "triggerPageLoaded":
							// The message is skipped when "module" is absent or null; when it is
							// present, "isInit" is required as well.
							if (json.Value<string>("module") !=  null) {
								triggerPageLoadedOperate(new PageLoadedEventArgs(json["isInit"].ToObject<bool>(), json["module"].ToObject<string>()));
							}
							break;
						case "pageCreated":
							pageCreatedEventHandlerOperate();
							break;
						case "getSelectDelFiles":
							getSelectDelFiles(json["data"]);
							break;
						case "getSelectDelSMSs":
							getSelectDelSMSs(json["data"]);
							break;
						case "notificationDisturbSetting":
							triggerNotificationDisturb(json);
							break;
						case "notificationAction":
							triggerNotificationDisturb(json);
							break;
						case "appNotificationAction": 
							triggerNotificationDisturb(json);
							break;
						case "friendAction":
							triggerNotificationDisturb(json);
							break;
						case "nonRootAction":
							nonRootActiveOperate(json["operation"].ToObject<string>(), json);
							break;
						case "usbEnrollmentAction":
							usbInstallActiveOperate(json["operation"].ToObject<string>(), json);
							break;
						case "triggerActive":
							triggerActiveOperate(json["operation"].ToObject<string>(), json);
							break;
						case "triggerCropImage":
							triggerActiveOperate("99", json["data"]);
							break;
						case "sendEmail":
							sendEmailOperate(new SendEmailEventArgs(json["email"].ToObject<string>(), json["topic"].ToObject<string>(), json["content"].ToObject<string>()));
							break;
						case "clearEmailFile":
							clearEmailOperate();
							break;
						case "askMessageSearchData":
							askMessageSearchData(json);
							break;
						case "clipboardAction":
							clipboardAction(json);
							break;
						case "smsAction":
							// Unlike the other actions, this one invokes its handler directly
							// instead of going through a helper method.
							SMSActionHandler?.Invoke(json);
							break;
						case "connectStatusChange":
							case "remoteDeviceName":
							case "requestFullscreen":
							case "closeWindow":
							case "writeClipboard":
							case "readClipboard":
							webRsAction(actionKey, json);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				// The log tag comes from this string literal, not from this class's name.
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

		void clearEmailOperate()
		{
			// The handler is copied to a local before the null check, so a reassignment to null
			// between the check and the call cannot throw; the ?. calls above behave the same way.
			var handler = ClearEmailEventHandler;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Value per action: "status" as int, "deviceName" as string, "fullscreen" as bool, an
		/// empty string for closeWindow, the whole message for writeClipboard, and null for
		/// readClipboard.
		/// </summary>
		void webRsAction(string actionKey, JObject json)
		{
			object value = null;

			switch (actionKey)
			{
				case "connectStatusChange":
					value = json.GetValue<int>("status");
					break;
				case "remoteDeviceName":
					value = json.GetValue<string>("deviceName");
					break;
				case "requestFullscreen":
					value = json.GetValue<bool>("fullscreen");
					break;
				case "closeWindow":
					value = "";
					break;
				case "writeClipboard":
					value = json;
					break;
				case "readClipboard":
					break;
			}

			// Raised for all six actions, even when the value stays null.
			WebRSEventHandler?.Invoke(this, new WebRSActionEventArg
			{
				ActionKey = actionKey,
				Value = value
			});
		}

		void sendEmailOperate(SendEmailEventArgs args)
		{
			var handler = SendEmailEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void fileActionOperate(FileActionEventArgs args)
		{
			var handler = FileActionEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void textActionOperate(TextActionEventArgs args)
		{
			var handler = TextActionEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void askContactOperate()
		{
			var handler = AskContactEventHandler;
			if (handler != null)
			{
				handler();
			}
		}

		void askMessageOperate(AskMessageActionEventArgs args)
		{
			var handler = AskMessageEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void askFileUploadOperate(AskFileUploadActionEventArgs args)
		{
			var handler = AskFileUploadEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void triggerSMSOperate(string args)
		{
			var handler = TriggerSMSEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void getSelectionOperate(JToken args)
		{
			var handler = GetSelectionEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void fireFeedbackAction(JToken args)
		{
			var handler = FireFeedbackHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void showSendSMSItemOperate(string args)
		{
			var handler = ShowSendSMSItemEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void addRecipientOperate(string args)
		{
			var handler = AddRecipientEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void clearAllOperate()
		{
			var handler = ClearAllEventHandler;
			if (handler != null)
			{
				handler();
			}
		}
			
		void triggerNotificationDisturb(JToken args)
		{
			var handler = TriggerNotificationDisturbHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		/// <summary>
		/// Like the two helpers below, it forwards an operation string with a token to its own
		/// handler.
		/// </summary>
		void triggerActiveOperate(string operation, JToken args)
		{
			var handler = TriggerActiveHandler;
			if (handler != null)
			{
				handler(operation, args);
			}
		}

		void nonRootActiveOperate(string operation, JToken args)
		{
			var handler = NonRootActiveHandler;
			if (handler != null)
			{
				handler(operation, args);
			}
		}

		void usbInstallActiveOperate(string operation, JToken args)
		{
			var handler = UsbDeploymentHandler;
			if (handler != null)
			{
				handler(operation, args);
			}
		}

		void triggerNavigatingOperate(string args)
		{
			var handler = TriggerNavigatingEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void triggerPageLoadedOperate(PageLoadedEventArgs args)
		{
			var handler = TriggerPageLoadedEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void pageCreatedEventHandlerOperate()
		{
			var handler = PageCreatedEventHandler;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}

		}

		/// <summary>
		/// Gets only the message's "data" token, like getSelectDelSMSs and getSelectionOperate.
		/// </summary>
		void getSelectDelFiles(JToken args)
		{
			var handler = GetSelectDelFilesEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}

		void getSelectDelSMSs(JToken args)
		{
			var handler = GetSelectDelSMSsEventHandler;
			if (handler != null)
			{
				handler(args);
			}
		}
	}
}
