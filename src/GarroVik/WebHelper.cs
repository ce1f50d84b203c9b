/*
 * Wraps the app's HTTP traffic in blocking calls on Foundation's NSUrlConnection, reached through
 * one lazily created shared instance. GetString, postData, PostStringForJson and
 * DownloadFileForSync first pass the URL through AppendBasicInfoToUrl. That method adds app,
 * device, language and mode query parameters and, when an account id is known, an encrypted token
 * parameter built from TokenManager and the AirSocket user. GetString and postData turn each reply
 * into an ExecuteResult. Transport errors and non-200 statuses become ErrorCode and Message, and
 * JSON bodies carrying a "code" field have that code copied and acted on: showing a service tip on
 * the main thread, notifying AirSocket, or refreshing the token and retrying while tryCount is
 * above zero. Many methods print a console line when called on the main thread but still run, so
 * callers are expected to use a background thread.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Util;
using GarroVik;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	/// <summary>
	/// Derives from NSObject so that the instance can call BeginInvokeOnMainThread to show service
	/// error tips from the background thread a request runs on.
	/// </summary>
	public class WebHelper : NSObject
	{
		/// <summary>
		/// Second name for ShareInstance; both return the same object.
		/// </summary>
		public static WebHelper Shares => ShareInstance;
		/// <summary>
		/// Double-checked creation: the first null test skips the lock once the instance exists,
		/// and the second test inside the lock stops two threads that race on first use from each
		/// building their own instance.
		/// </summary>
		public static WebHelper ShareInstance
		{
			get
			{
				if (WebHelper._instance != null)
				{
					return WebHelper._instance;
				}
				lock (WebHelper._objLocker)
				{
					if (WebHelper._instance == null)
					{
						WebHelper._instance = new WebHelper();
					}
				}
				return WebHelper._instance;
			}
		}

		public string UrlEncode(string value)
		{
			string result = value;
			try
			{
				// HttpEncoder.Current is a static, process-wide setting, so assigning it here
				// affects every later HttpUtility call. If anything throws, the method returns the
				// input string unchanged.
				HttpEncoder.Current = HttpEncoder.Default;
				// Spaces become '+' and reserved characters are percent-encoded, e.g. "a b&c"
				// gives "a+b%26c".
				result = HttpUtility.UrlEncode(value);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return result;
		}

		public string UrlDecode(string value)
		{
			string result = value;
			try
			{
				HttpEncoder.Current = HttpEncoder.Default;
				result = HttpUtility.UrlDecode(value);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return result;
		}

		public string HtmlDecode(string value)
		{
			string result = value;
			try
			{
				HttpEncoder.Current = HttpEncoder.Default;
				result = HttpUtility.HtmlDecode(value);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Returns true only when the request reports no error, the body is non-empty and saving it
		/// reports no error. The private two-argument sendSynchronousRequest it calls adds basic
		/// info and the token to the URL and uses a fixed 30 second timeout.
		/// </summary>
		public bool DownloadFileForSync(string url, string path)
		{
			if (NSThread.IsMain)
			{
				Console.WriteLine("DownloadFileForSync in MainThread");
			}
			NSError nserror;
			NSData nsdata = this.sendSynchronousRequest(url, out nserror);
			bool result = false;
			if (nserror == null)
			{
				if (nsdata != null && nsdata.Length > 0U)
				{
					try
					{
						// The bytes go to path + ".tmp" first (e.g. "a/b.zip" becomes
						// "a/b.zip.tmp"), so an existing file at path is removed only after the
						// new content has been written in full; a failed save leaves the old file
						// in place.
						string tempPath = path + ".tmp";
						NSError saveError;
						nsdata.Save(tempPath, true, out saveError);
						if (saveError == null)
						{
							// File.Move throws when the destination already exists, so the old
							// file has to be deleted before the temporary file is moved onto its
							// name.
							if (File.Exists(path))
							{
								File.Delete(path);
							}
							if (ObjectExtension.IsNotEmpty(tempPath) && File.Exists(tempPath))
							{
								File.Move(tempPath, path);
							}
							result = true;
						}
						nsdata.Dispose();
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex.ToString());
					}
				}
				else
				{
					Console.WriteLine("DownloadFileForSync data is null or data length = 0");
				}
			}
			else
			{
				Console.WriteLine("DownloadFileForSync error = {0}， url ={1}", nserror.ToString(), url);
			}
			return result;
		}

		/// <summary>
		/// Used by the main GetString. Sends a GET, or a POST with a UTF-8 JSON body when jsonParam
		/// is non-empty. A non-200 HTTP status is turned into an NSError whose code is the negated
		/// status (404 gives -404) and whose message is the body text. The data is returned even
		/// when error is set, and null comes back for an empty url.
		/// </summary>
		private NSData sendSynchronousRequest(string url, int timer, out NSError error, string jsonParam = "")
		{
			if (NSThread.IsMain)
			{
				Console.WriteLine("sendSynchronousRequest in NSThread.IsMain -> {0}", url);
			}
			NSData nsdata = null;
			error = null;
			if (string.IsNullOrEmpty(url))
			{
				return nsdata;
			}
			try
			{
				using (NSAutoreleasePool nsautoreleasePool = new NSAutoreleasePool())
				{
					NSMutableUrlRequest request = new NSMutableUrlRequest();
					NSUrlResponse nsurlResponse = null;
					try
					{
						request.HttpMethod = "GET";
						try
						{
							// If this constructor throws, control jumps past the JSON body setup,
							// so the fallback request below stays a GET with no body even when
							// jsonParam was given.
							request.Url = new NSUrl(url.TrimStart());
							if (!string.IsNullOrEmpty(jsonParam))
							{
								request.Body = NSData.FromString(jsonParam);
								request["Content-Type"] = "application/json; charset=UTF-8";
								request.HttpMethod = "POST";
							}
						}
						catch (Exception)
						{
							request.Url = NSUrl.FromString(url.TrimStart());
						}
						// TimeoutInterval is measured in seconds, so callers pass whole seconds,
						// such as the 20 that GetString defaults to.
						request.TimeoutInterval = timer;
						nsdata = NSUrlConnection.SendSynchronousRequest(request, out nsurlResponse, out error);
						if (error == null && nsurlResponse != null)
						{
							string message = (nsdata != null) ? nsdata.ToString() : "";
							NSHttpUrlResponse nshttpUrlResponse = nsurlResponse as NSHttpUrlResponse;
							if (nshttpUrlResponse != null && nshttpUrlResponse.StatusCode != 200L)
							{
								// Example: a 500 reply with body "oops" becomes an NSError with
								// code -500 and message "oops", which GetString copies into
								// ErrorCode and Message.
								error = new NSError((NSString)message, -1 * nshttpUrlResponse.StatusCode);
							}
						}
					}
					catch (ThreadAbortException)
					{
					}
					catch (Exception e)
					{
						Log.Warning(e.ToString(), new object[]
						{
							"SendSynchronousRequest"
						});
					}
					finally
					{
						// The request is disposed inside the autorelease pool whether the send
						// succeeded, failed or threw.
						if (request != null)
						{
							request.Dispose();
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception e2)
			{
				Log.Warning(e2.ToString(), new object[]
				{
					"SendSynchronousRequest"
				});
			}
			return nsdata;
		}

		/// <summary>
		/// Public overload that also hands back the raw response. The URL is sent exactly as given:
		/// no TrimStart, no basic info, no token, and always as a GET. Non-200 statuses map to an
		/// NSError with the negated status, as in the private overload.
		/// </summary>
		public NSData SendSynchronousRequest(string url, int timer, out NSError error, out NSUrlResponse response)
		{
			if (NSThread.IsMain)
			{
				Console.WriteLine("sendSynchronousRequest in NSThread.IsMain url = {0}", url);
			}
			NSData nsdata = null;
			error = null;
			response = null;
			if (string.IsNullOrEmpty(url))
			{
				return nsdata;
			}
			try
			{
				using (NSAutoreleasePool nsautoreleasePool = new NSAutoreleasePool())
				{
					NSMutableUrlRequest request = new NSMutableUrlRequest();
					try
					{
						request.Url = new NSUrl(url);
						request.HttpMethod = "GET";
						request.TimeoutInterval = timer;
						nsdata = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
						if (error == null && response != null)
						{
							string message = (nsdata != null) ? nsdata.ToString() : "";
							NSHttpUrlResponse nshttpUrlResponse = response as NSHttpUrlResponse;
							if (nshttpUrlResponse != null && nshttpUrlResponse.StatusCode != 200L)
							{
								error = new NSError((NSString)message, -1 * nshttpUrlResponse.StatusCode);
							}
						}
					}
					catch (ThreadAbortException)
					{
					}
					catch (Exception ex)
					{
						Console.WriteLine("sendSynchronousRequest.ex = " + ex.ToString());
					}
					finally
					{
						if (request != null)
						{
							request.Dispose();
						}
					}
				}
			}
			catch (Exception ex2)
			{
				Console.WriteLine(ex2.ToString());
			}
			return nsdata;
		}

		/// <summary>
		/// Fixed 30 second GET for DownloadFileForSync. It appends basic info and the token for the
		/// default mode and discards the data whenever the connection reports an error. Unlike the
		/// timer overload, it does not look at the HTTP status code.
		/// </summary>
		private NSData sendSynchronousRequest(string url, out NSError error)
		{
			if (NSThread.IsMain)
			{
				Console.WriteLine("sendSynchronousRequest in NSThread.IsMain url = {0}", url);
			}
			NSData nsdata = null;
			error = null;
			try
			{
				using (NSAutoreleasePool nsautoreleasePool = new NSAutoreleasePool())
				{
					NSMutableUrlRequest request = new NSMutableUrlRequest();
					NSUrlResponse response = new NSUrlResponse();
					NSUrl requestUrl = NSUrl.FromString(this.AppendBasicInfoToUrl(url, true, true, "", ""));
					// When NSUrl.FromString yields null, nothing is sent and the method returns
					// null with error still null, so DownloadFileForSync reports "data is null"
					// rather than an error.
					if (requestUrl != null)
					{
						try
						{
							request.Url = requestUrl;
							request.HttpMethod = "GET";
							request.TimeoutInterval = 30.0;
							nsdata = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
							if (error != null)
							{
								nsdata = null;
							}
						}
						catch (ThreadAbortException)
						{
						}
						catch (Exception e)
						{
							Log.Warning(e.ToString(), new object[]
							{
								"sendSynchronousRequest"
							});
						}
						finally
						{
							if (request != null)
							{
								request.Dispose();
							}
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Console.WriteLine("sendSynchronousRequest.ex = " + ex.ToString());
			}
			return nsdata;
		}

		/// <summary>
		/// POSTs the string as UTF-8 JSON to the URL after basic info and the token for mode_Type
		/// are appended. Returns the body text, or "" when the connection reports an error, the
		/// body is empty or an exception is thrown.
		/// </summary>
		public string PostStringForJson(string url, string postDataString, string mode_Type = "")
		{
			if (NSThread.IsMain)
			{
				Console.WriteLine("PostStringForJson in NSThread.IsMain url = {0}", url);
			}
			string response = "";
			try
			{
				using (NSAutoreleasePool nsautoreleasePool = new NSAutoreleasePool())
				{
					// ReloadIgnoringLocalCacheData makes every call go to the network instead of
					// answering from a cached reply.
					NSMutableUrlRequest nsmutableUrlRequest = new NSMutableUrlRequest(NSUrl.FromString(this.AppendBasicInfoToUrl(url, true, true, "", mode_Type)), NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 30.0)
					{
						HttpMethod = "POST",
						TimeoutInterval = 30.0,
						Body = NSData.FromArray(Encoding.UTF8.GetBytes(postDataString))
					};
					// The header carries the UTF-8 byte count, not the character count: "é" is one
					// character but two bytes.
					nsmutableUrlRequest["Content-Length"] = Encoding.UTF8.GetByteCount(postDataString).ToString();
					nsmutableUrlRequest["Content-Type"] = "application/json";
					NSUrlResponse nsurlResponse = new NSUrlResponse();
					NSError nserror = new NSError(new NSString("PostStringForUpload"), 0, new NSDictionary());
					// The out argument replaces the NSError built on the line before, so only an
					// error reported by this call reaches the check below.
					NSData nsdata = NSUrlConnection.SendSynchronousRequest(nsmutableUrlRequest, out nsurlResponse, out nserror);
					if (nserror != null)
					{
						Log.Warning(nserror.ToString(), new object[]
						{
							"PostStringForUpload"
						});
					}
					else if (nsdata != null && nsdata.Length > 0U)
					{
						// The HTTP status is not examined, so the body text is returned for any
						// status as long as the connection reported no error.
						response = nsdata.ToString();
					}
					if (nsurlResponse != null)
					{
						nsurlResponse.Dispose();
					}
					if (nsmutableUrlRequest != null)
					{
						nsmutableUrlRequest.Dispose();
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception e)
			{
				Log.Warning(e, "PostStringForUpload", Array.Empty<object>());
			}
			return response;
		}

		/// <summary>
		/// Same flow as PostStringForJson, but the URL is used unchanged (no basic info or token)
		/// and no Content-Type header is set.
		/// </summary>
		public string PostStringForGA(string url, string postDataString)
		{
			if (NSThread.IsMain)
			{
				Console.WriteLine("PostStringForGA in NSThread.IsMain url = {0}", url);
			}
			string response = "";
			try
			{
				using (NSAutoreleasePool nsautoreleasePool = new NSAutoreleasePool())
				{
					NSMutableUrlRequest nsmutableUrlRequest = new NSMutableUrlRequest(NSUrl.FromString(url), NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 30.0)
					{
						HttpMethod = "POST",
						TimeoutInterval = 30.0,
						Body = NSData.FromArray(Encoding.UTF8.GetBytes(postDataString))
					};
					nsmutableUrlRequest["Content-Length"] = Encoding.UTF8.GetByteCount(postDataString).ToString();
					NSUrlResponse nsurlResponse = new NSUrlResponse();
					NSError nserror = new NSError(new NSString("PostStringForGA"), 0, new NSDictionary());
					NSData nsdata = NSUrlConnection.SendSynchronousRequest(nsmutableUrlRequest, out nsurlResponse, out nserror);
					if (nserror != null)
					{
						Log.Warning(nserror.ToString(), new object[]
						{
							"PostStringForGA"
						});
					}
					else if (nsdata != null && nsdata.Length > 0U)
					{
						response = nsdata.ToString();
					}
					if (nsurlResponse != null)
					{
						nsurlResponse.Dispose();
					}
					if (nsmutableUrlRequest != null)
					{
						nsmutableUrlRequest.Dispose();
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception e)
			{
				Log.Warning(e, "PostStringForGA", Array.Empty<object>());
			}
			return response;
		}

		public ExecuteResult GetCommonConfig(string key)
		{
			// Returns Code -1 with a failure message when ObjectExtension.Invalid reports the
			// AirSocket instance as invalid; otherwise the request is built and sent.
			AirSocket airSocket = AirSocket.ShareInstance;
			if (!ObjectExtension.Invalid(airSocket))
			{
				JObject jobject = new JObject();
				jobject.Add("key", key);
				// User may be null here, in which case account_id and country are added with null
				// values.
				jobject.Add("account_id", airSocket.User?.AccountId);
				jobject.Add("device_id", airSocket.DeviceID);
				jobject.Add("country", airSocket.User?.Country);
				jobject.Add("device_type", AirHelper.Biz_Device_Type);
				// The compact JSON is encrypted with the business key and sent as the q parameter;
				// GetString then adds the timestamp, basic info and token on top.
				string encryptString = AirHelper.GetEncryptString(jobject.ToString(Formatting.None, Array.Empty<JsonConverter>()), AirCommon.Get_Business_Key);
				string url = string.Format("{0}?q={1}", AirSetting.UrlGetBusinessCommonConfig, encryptString);
				return WebHelper.ShareInstance.GetString(url);
			}
			return new ExecuteResult(-1, "GetCommonConfig fail");
		}

		/// <summary>
		/// Sends no token and shows no service tip. With a tryCount of 0, a 40002 reply is returned
		/// as is without a token refresh.
		/// </summary>
		public ExecuteResult GetStringWithoutJToken(string url, int timeout, string jsonParam = "", string accountId = "")
		{
			return this.GetString(url, timeout, true, jsonParam, 0, false, accountId, false, false, "");
		}

		public ExecuteResult GetStringWithoutTry(string url, string session = "")
		{
			if (url.Contains("?"))
			{
				url = string.Format("{0}&{1}={2}", url, "session", session);
			}
			else
			{
				url = string.Format("{0}?{1}={2}", url, "session", session);
			}
			return this.GetString(url, 20, true, "", 1, true, "", true, false, "");
		}

		/// <summary>
		/// Posts to jira.
		/// </summary>
		/// <returns>The to jira.</returns>
		/// <param name="url">URL.</param>
		/// <param name="zipFile">Zip file.</param>
		/// <param name="fromModule">From module.</param>
		public string PostToJira (string url, string zipFile, string fromModule)
		{
			var strOut = "";
			// The suffixed module name is the tag on every warning logged below.
			fromModule += "_PostToJira";
			try {
				using (var pool = new NSAutoreleasePool ()) {
					var urlRequest = new NSMutableUrlRequest (url.ToNSUrl (), NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 20) {
						HttpMethod = WebHelperKeys._httpMethodOfPost,
						TimeoutInterval = 20
					};

					var boundary = tbCommon.RandomBoundary ();
					urlRequest [WebHelperKeys._contentType] = WebHelperKeys._contentTypeOfZip;
					// Assigning the same header a second time replaces the zip type set on the
					// line before, so the request goes out as multipart/form-data with this
					// boundary, which must match the one used to build the body.
					urlRequest [WebHelperKeys._contentType] = "multipart/form-data;boundary=" + boundary;
					urlRequest ["From"] = "feedback@reports.example";
					urlRequest ["User-Agent"] = "IOS";
					// The body holds the file as a single multipart part with no extra form
					// fields.
					urlRequest.Body = GetPostDataFromFile (zipFile, new NameValueCollection (), boundary);

					// Content-Length is taken from the finished body, so it counts the boundary
					// lines and part headers as well as the file bytes.
					urlRequest [WebHelperKeys._contentLength] = urlRequest.Body.Length.ToString ();

					var receivedResponse = new NSUrlResponse ();
					var error = new NSError ((NSString)fromModule, 0, new NSDictionary ());
					var receivedData = NSUrlConnection.SendSynchronousRequest (urlRequest, out receivedResponse, out error);
					if (error != null) {
						Log.Warning (error.ToString (), fromModule);
					} else {
						if (receivedData != null && receivedData.Length > 0) {
							strOut = receivedData.ToString ();
						}
						if (receivedResponse != null) {
							var response = receivedResponse as NSHttpUrlResponse;
							if (response != null) {
								long statusCode = response.StatusCode;
								// For an HTTP response the body text is overwritten: 200 yields
								// "succeeded" and any other status yields its number as text, e.g.
								// "413". The body text survives only when the response is not an
								// HTTP response.
								if (statusCode == 200) {
									strOut = "succeeded";
								} else {
									strOut = response.StatusCode.ToString ();
								}
							}
						}
					}

					if (receivedResponse != null) {
						receivedResponse.Dispose ();
					}
					if (urlRequest != null) {
						urlRequest.Dispose ();
					}
				}
			} catch (System.Threading.ThreadAbortException) {
			} catch (Exception ex) {
				Log.Warning (ex, fromModule);
			}

			return strOut;
		}

		/// <summary>
		/// Defaults: 20 second timeout, timestamp, one token-refresh retry, token attached, service
		/// tips allowed, text result, default mode.
		/// </summary>
		public ExecuteResult GetString(string url)
		{
			return this.GetString(url, 20, true, "", 1, true, "", true, false, "");
		}

		/// <summary>
		/// Passes mode_Type through so that the mode parameter and the token come from
		/// TokenManager.Item(mode_Type) instead of the default entry.
		/// </summary>
		public ExecuteResult GetString(string url, string uToken, string mode_Type)
		{
			return this.GetString(url, 20, true, "", 1, true, "", true, false, mode_Type);
		}

		public ExecuteResult GetString(string url, int timeout)
		{
			return this.GetString(url, timeout, true, "", 1, true, "", true, false, "");
		}

		/// <summary>
		/// Adds the session parameter the same way as GetStringWithoutTry, then uses the default
		/// settings of GetString(url).
		/// </summary>
		public ExecuteResult GetString(string url, string session)
		{
			if (url.Contains("?"))
			{
				url = string.Format("{0}&{1}={2}", url, "session", session);
			}
			else
			{
				url = string.Format("{0}?{1}={2}", url, "session", session);
			}
			return this.GetString(url);
		}

		public ExecuteResult GetString(string url, string session, int timeout)
		{
			if (url.Contains("?"))
			{
				url = string.Format("{0}&{1}={2}", url, "session", session);
			}
			else
			{
				url = string.Format("{0}?{1}={2}", url, "session", session);
			}
			return this.GetString(url, timeout);
		}

		public ExecuteResult GetString(string url, string session, int timeout, string mode_Type)
		{
			if (url.Contains("?"))
			{
				url = string.Format("{0}&{1}={2}", url, "session", session);
			}
			else
			{
				url = string.Format("{0}?{1}={2}", url, "session", session);
			}
			return this.GetString(url, timeout, true, "", 1, true, "", true, false, mode_Type);
		}

		/// <summary>
		/// Main GET path. It adds a timestamp, appends basic info and the token, sends the request
		/// (as a POST when jsonParam is set) and builds an ExecuteResult. Code is 0 on failure, 1
		/// on a plain success, or the server's JSON "code" when the body has one. ErrorCode holds
		/// transport or HTTP failures.
		/// </summary>
		public ExecuteResult GetString(string url, int timeout, bool addTimeStamp, string jsonParam = "", int tryCount = 1, bool addJtoken = true, string accountId = "", bool allowServicesTip = true, bool returnNSData = false, string mode_Type = "")
		{
			if (NSThread.IsMain)
			{
				Console.WriteLine("GetString in NSThread.IsMain->{0}", url);
			}
			ExecuteResult result = new ExecuteResult
			{
				Code = 0,
				Message = "",
				Value = ""
			};
			try
			{
				string requestUrl = url;
				if (addTimeStamp)
				{
					// A millisecond Unix timestamp as "_t" makes each URL distinct, e.g.
					// "...?a=1&_t=123", which keeps caches from answering repeated calls.
					string timeStamp = DateTimeHelper.CurrentUnixMilliseconds.ToString();
					if (requestUrl.Contains("?"))
					{
						requestUrl = string.Format("{0}&{1}={2}", requestUrl, "_t", timeStamp);
					}
					else
					{
						requestUrl = string.Format("{0}?{1}={2}", requestUrl, "_t", timeStamp);
					}
				}
				requestUrl = this.AppendBasicInfoToUrl(requestUrl, addJtoken, true, accountId, mode_Type);
				NSError nserror;
				NSData nsdata = this.sendSynchronousRequest(requestUrl, timeout, out nserror, jsonParam);
				// On a transport or HTTP failure Code stays 0, ErrorCode gets the error code (e.g.
				// -404 from a 404 status) and Message gets the error text.
				if (nserror != null)
				{
					result.ErrorCode = new int?((int)nserror.Code);
					result.Message = nserror.ToString();
				}
				else if (nsdata != null)
				{
					// With returnNSData the raw NSData is returned in Value with Code 1, and no
					// JSON handling is done.
					if (returnNSData)
					{
						result.Code = 1;
						result.Value = nsdata;
					}
					else
					{
						string responseText = (string)nsdata.ToString(NSStringEncoding.UTF8);
						result.Code = 1;
						result.Value = responseText;
						// Only bodies containing the literal text "code" in quotes are parsed.
						// Others keep Code 1, while parsed ones have Code replaced by the server's
						// value.
						if (ObjectExtension.IsNotEmpty(responseText) && responseText.Contains("\"code\""))
						{
							JsonObject dict = JsonParser.ParseString(responseText);
							if (dict != null)
							{
								int code = ObjectExtension.GetInt(dict, "code");
								result.Code = code;
								switch (code)
								{
									case -99999:
										if (allowServicesTip)
										{
											// The tip is shown on the main thread because this
											// method runs on a background thread.
											base.BeginInvokeOnMainThread(delegate
											{
												WinHelper.ShowServicesErrorTip(dict, true);
											});
										}
										break;
									case 0:
										// Code 0 means the server reported a failure: error_code,
										// when present, replaces Code, and msg becomes Message.
										if (dict.ContainsKey("error_code"))
										{
											result.Code = ObjectExtension.GetInt(dict, "error_code");
										}
										result.Message = ObjectExtension.GetString(dict, "msg");
										break;
									case 40001:
										// The token is reported as knocked out only while
										// AirSocket is connected, and the request is not retried.
										if (AirSocket.ShareInstance.IsConnected)
										{
											AirSocket.ShareInstance.OnCallbackForJTokenKnockout();
										}
										break;
									case 40002:
										if (tryCount > 0 && AirSocket.ShareInstance.RefreshUToken(mode_Type, true))
										{
											// The retry starts again from the original url, not
											// requestUrl, so the timestamp and the jq token are
											// rebuilt with the refreshed token. Decrementing
											// tryCount bounds the recursion: with 1 there is one
											// retry, whose tryCount of 0 stops any further one. If
											// the refresh fails, Code stays 40002.
											result = this.GetString(url, timeout, addTimeStamp, jsonParam, tryCount - 1, addJtoken, accountId, allowServicesTip, returnNSData, mode_Type);
										}
										break;
									case 40008:
										if (AirSocket.ShareInstance.IsConnected)
										{
											AirSocket.ShareInstance.OnCallbackForRSAccountNotExist();
										}
										break;
								}
							}
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception e)
			{
				// Any other exception sets ErrorCode -1 with the exception text and logs a
				// warning.
				result.ErrorCode = new int?(-1);
				result.Message = e.ToString();
				Log.Warning(e, "WebHelper.GetString", Array.Empty<object>());
			}
			return result;
		}

		public string AppendBasicInfoToUrl(string url, bool addJtoken = true, bool addBasicUrl = true, string accountId = "", string mode_type = "")
		{
			string accountIdToSend = accountId;
			// An empty mode_type selects the default Biz token entry; otherwise the entry for that
			// mode is used.
			TokenInfo tokenInfo = ObjectExtension.IsEmpty(mode_type) ? TokenManager.Biz : TokenManager.Item(mode_type);
			// Whenever a user is logged in, their account id replaces the accountId argument.
			if (AirSocket.ShareInstance.User != null)
			{
				accountIdToSend = AirSocket.ShareInstance.User?.AccountId;
			}
			if (addBasicUrl)
			{
				// A URL without "?" gets every parameter at once. A URL that already has a query
				// gets each parameter only when a substring test on the whole URL fails, so a name
				// appearing anywhere, even in the path, counts as present.
				if (!url.Contains("?"))
				{
					url = string.Format("{0}?app_ver={1}&device_type={2}&app_channel={3}&lang={4}&mode_type={5}&version={6}", new object[]
					{
						url,
						Common.GetSoftVersion(true),
						tokenInfo.Device_Type,
						this.UrlEncode(Common.GetChannelID()),
						AirConfig.ShareInstance.CurrentUILanguage,
						tokenInfo.Mode_Type,
						Common.GetVersionNumber()
					});
				}
				else
				{
					if (!url.Contains("app_ver="))
					{
						url = string.Format("{0}&app_ver={1}", url, Common.GetSoftVersion(true));
					}
					if (!url.Contains("device_type="))
					{
						url = string.Format("{0}&device_type={1}", url, tokenInfo.Device_Type);
					}
					if (!url.Contains("app_channel="))
					{
						url = string.Format("{0}&app_channel={1}", url, this.UrlEncode(Common.GetChannelID()));
					}
					if (!url.Contains("lang="))
					{
						url = string.Format("{0}&lang={1}", url, AirConfig.ShareInstance.CurrentUILanguage);
					}
					if (!url.Contains("mode_type"))
					{
						url = string.Format("{0}&mode_type={1}", url, tokenInfo.Mode_Type);
					}
					// account_id is added only in this branch and only when an account id is
					// known.
					if (!url.Contains("account_id") && ObjectExtension.IsNotEmpty(accountIdToSend))
					{
						url = string.Format("{0}&account_id={1}", url, accountIdToSend);
					}
					if (!url.Contains("version"))
					{
						url = string.Format("{0}&version={1}", url, Common.GetVersionNumber());
					}
				}
			}
			// jq carries the encrypted compact JSON {utoken, account_id, mode_type}. It is added
			// only when an account id is known, so calls made with no account send no token even
			// when addJtoken is true.
			if (addJtoken && ObjectExtension.IsNotEmpty(accountIdToSend))
			{
				JObject jobject = new JObject();
				jobject.Add("utoken", tokenInfo.Token);
				jobject.Add("account_id", accountIdToSend);
				jobject.Add("mode_type", tokenInfo.Mode_Type);
				string encryptString = AirHelper.GetEncryptString(jobject.ToString(Formatting.None, Array.Empty<JsonConverter>()), AirCommon.Get_Business_Key);
				if (url.Contains("?"))
				{
					url = string.Format("{0}&jq={1}", url, encryptString);
				}
				else
				{
					url = string.Format("{0}?jq={1}", url, encryptString);
				}
			}
			return url;
		}

		public string GetBasicInfoOfUrl()
		{
			// Returns three parameters with no leading "?" or "&"; the device type comes from
			// AirHelper rather than from a TokenManager entry.
			return string.Format("app_ver={0}&device_type={1}&app_channel={2}", Common.GetSoftVersion(true), AirHelper.Biz_Device_Type, this.UrlEncode(Common.GetChannelID()));
		}

		/// <summary>
		/// Builds a multipart/form-data body: one part per form field, then the file part. With
		/// boundary "B" and file "log.zip", the file part is "\r\n--B\r\nContent-Disposition:
		/// form-data; name="file"; filename="log.zip"\r\nContent-Type:
		/// application/octet-stream\r\n\r\n", followed by the bytes and then "\r\n--B--\r\n".
		/// Returns null when reading the file fails.
		/// </summary>
		public NSMutableData GetPostDataFromFile(string fileName, NameValueCollection formData, string boundary)
		{
			if (NSThread.IsMain)
			{
				Console.WriteLine("GetPostDataFromFile in NSThread.IsMain fileName ={0}", fileName);
			}
			NSMutableData nsmutableData = new NSMutableData();
			try
			{
				StringBuilder stringBuilder = new StringBuilder();
				// Only the last path segment goes into the filename, e.g. "/tmp/a/log.zip" gives
				// "log.zip".
				string shortFileName = Path.GetFileName(fileName);
				foreach (string key in formData.Keys)
				{
					string value = formData[key];
					stringBuilder.AppendFormat("\r\n--{0}\r\n", boundary).AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}", key, value);
				}
				stringBuilder.AppendFormat("\r\n--{0}\r\n", boundary).AppendFormat("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\n", shortFileName).Append("Content-Type: application/octet-stream\r\n\r\n");
				byte[] headerBytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
				string footer = string.Format("\r\n--{0}--\r\n", boundary);
				byte[] footerBytes = Encoding.UTF8.GetBytes(footer);
				nsmutableData.AppendBytes(headerBytes);
				// FileShare.ReadWrite allows opening a file that another handle still has open for
				// writing.
				using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					byte[] buffer;
					try
					{
						// The file is copied in chunks of 4 MiB (4 × 1024 × 1024 bytes), so it is
						// never read into memory in one piece.
						buffer = new byte[4194304];
						int read = 0;
						while ((read = fileStream.Read(buffer, 0, buffer.Length)) != 0)
						{
							nsmutableData.AppendBytes(buffer, 0, read);
						}
						if (buffer.Length != 0)
						{
							// The chunk buffer is zeroed once copying ends, so file contents do
							// not stay in it.
							Array.Clear(buffer, 0, buffer.Length);
						}
						buffer = null;
					}
					catch
					{
						// A read failure returns null at once, without the closing boundary.
						return null;
					}
				}
				nsmutableData.AppendBytes(footerBytes);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				// Any other failure also makes the method return null.
				Console.WriteLine(ex.ToString(), "GetPostData");
				nsmutableData = null;
			}
			return nsmutableData;
		}

		public ExecuteResult PostData(string url, string json, int timeout = 20, int tryCount = 1, bool allowShowErrorTip = true, string mode_Type = "")
		{
			// postData gets a tryCount of 0 here, so a 40002 reply comes back without a token
			// refresh.
			return this.postData(url, NSData.FromString(json), "application/x-www-form-urlencoded", timeout, true, true, allowShowErrorTip, mode_Type, 0);
		}

		public ExecuteResult PostData(string url, byte[] arrPost, int timeout = 20, int tryCount = 1, bool addJtoken = true, bool allowShowErrorTip = true, string mode_Type = "")
		{
			// Forwards both tryCount and addJtoken, so this is the overload that can refresh the
			// token and retry.
			return this.postData(url, NSData.FromArray(arrPost), "application/x-www-form-urlencoded", timeout, addJtoken, true, allowShowErrorTip, mode_Type, tryCount);
		}

		public ExecuteResult PostDataForTextHtml(string url, string json, int timeout = 20, bool allowShowErrorTip = false, string mode_Type = "")
		{
			// Sent as text/html, with no retry on 40002 and no service tip unless asked for.
			return this.postData(url, NSData.FromString(json), "text/html", timeout, true, true, allowShowErrorTip, mode_Type, 0);
		}

		public ExecuteResult PostDataNoCheckJToken(string url, byte[] arrPost, int timeout = 20, bool allowShowErrorTip = false)
		{
			// addJtoken is passed as true, so the token is still attached when an account id is
			// known; tryCount is 0.
			return this.postData(url, NSData.FromArray(arrPost), "application/x-www-form-urlencoded", timeout, true, true, allowShowErrorTip, "", 0);
		}

		public ExecuteResult PostDataWithoutJToken(string url, byte[] arrPost, int timeout = 20)
		{
			// This passes addJtoken false, which the PostData overload above hands on to postData,
			// so no token is attached.
			return this.PostData(url, arrPost, timeout, 1, false, true, "");
		}

		/// <summary>
		/// Shared POST path for the PostData variants. It appends basic info and the token, sends
		/// the body with the given content type and timeout, then maps the reply into an
		/// ExecuteResult the same way GetString does, including the 40002 refresh-and-retry.
		/// </summary>
		private ExecuteResult postData(string url, NSData postdata, string contentType, int timeout, bool addJtoken = true, bool addBasicUrl = true, bool allowShowErrorTip = true, string mode_Type = "", int tryCount = 0)
		{
			if (NSThread.IsMain)
			{
				Console.WriteLine("postData in NSThread.IsMain url ={0}", url);
			}
			ExecuteResult result = new ExecuteResult
			{
				Code = 0,
				Message = "",
				Value = ""
			};
			try
			{
				using (NSAutoreleasePool nsautoreleasePool = new NSAutoreleasePool())
				{
					string responseText = "";
					NSMutableUrlRequest nsmutableUrlRequest = new NSMutableUrlRequest(NSUrl.FromString(this.AppendBasicInfoToUrl(url, addJtoken, addBasicUrl, "", mode_Type)), NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, timeout)
					{
						HttpMethod = "POST"
					};
					if (ObjectExtension.IsNotEmpty(contentType))
					{
						nsmutableUrlRequest["Content-Type"] = contentType;
					}
					// Content-Length is the byte length of the NSData body.
					nsmutableUrlRequest["Content-Length"] = postdata.Length.ToString();
					nsmutableUrlRequest.Body = postdata;
					nsmutableUrlRequest.TimeoutInterval = timeout;
					NSUrlResponse nsurlResponse = new NSUrlResponse();
					NSData nsdata = NSUrlConnection.SendSynchronousRequest(nsmutableUrlRequest, out nsurlResponse, out NSError error);
					if (error != null)
					{
						result.ErrorCode = new int?((int)error.Code);
						result.Message = error.ToString();
					}
					else
					{
						if (nsdata != null && nsdata.Length > 0U)
						{
							responseText = (string)nsdata.ToString(NSStringEncoding.UTF8);
						}
						if (nsurlResponse != null)
						{
							NSHttpUrlResponse nshttpUrlResponse = nsurlResponse as NSHttpUrlResponse;
							// A non-200 status becomes an NSError with the negated status and the
							// body as message, e.g. 401 gives ErrorCode -401.
							if (nshttpUrlResponse != null && nshttpUrlResponse.StatusCode != 200L)
							{
								error = new NSError((NSString)responseText, -1 * nshttpUrlResponse.StatusCode);
							}
						}
						if (error != null)
						{
							result.ErrorCode = new int?((int)error.Code);
							result.Message = error.ToString();
						}
						else
						{
							result.Value = responseText;
							result.Code = 1;
							// As in GetString, only bodies containing the quoted word "code" are
							// parsed, and the parsed value replaces Code 1.
							if (ObjectExtension.IsNotEmpty(responseText) && responseText.Contains("\"code\""))
							{
								JsonObject dict = JsonParser.ParseString(responseText);
								if (dict != null)
								{
									int code = ObjectExtension.GetInt(dict, "code");
									result.Code = code;
									// Every code up to 10001 leaves the method with result
									// unchanged; -99999 also shows the service tip first.
									if (code <= 10001)
									{
										if (code == -99999)
										{
											if (allowShowErrorTip)
											{
												base.BeginInvokeOnMainThread(delegate
												{
													WinHelper.ShowServicesErrorTip(dict, true);
												});
											}
											return result;
										}
										if (code != 10001)
										{
											return result;
										}
									}
									else
									{
										// 40001 reports the knocked-out token while AirSocket is
										// connected and returns without a retry.
										if (code == 40001)
										{
											if (AirSocket.ShareInstance.IsConnected)
											{
												AirSocket.ShareInstance.OnCallbackForJTokenKnockout();
											}
											return result;
										}
										// 40008 reports the missing account while connected; any
										// other code above 10001 except 40002 returns as is.
										if (code != 40002)
										{
											if (code != 40008)
											{
												return result;
											}
											if (AirSocket.ShareInstance.IsConnected)
											{
												AirSocket.ShareInstance.OnCallbackForRSAccountNotExist();
											}
											return result;
										}
										else if (tryCount <= 0 || !AirSocket.ShareInstance.RefreshUToken(mode_Type, true))
										{
											return result;
										}
										// Retries from the original url so the refreshed token is
										// rebuilt into jq, reusing the same body. tryCount - 1
										// limits the number of retries.
										result = this.postData(url, postdata, contentType, timeout, addJtoken, addBasicUrl, allowShowErrorTip, mode_Type, tryCount - 1);
									}
								}
							}
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				// Exceptions set ErrorCode -1 and the exception text; unlike GetString, nothing is
				// logged.
				result.ErrorCode = new int?(-1);
				result.Message = ex.ToString();
			}
			return result;
		}

		/// <summary>
		/// Set once by ShareInstance and never cleared afterwards.
		/// </summary>
		private static WebHelper _instance = null;

		/// <summary>
		/// Lock that ShareInstance holds while creating the shared instance.
		/// </summary>
		private static readonly object _objLocker = new object();
	}
}
