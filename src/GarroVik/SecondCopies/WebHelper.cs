/*
 * Synchronous HTTP helper for the client: it builds request URLs, sends GET and POST requests on
 * the calling thread, and turns the replies into strings, raw data or ExecuteResult values. Most
 * callers go through a GetString or PostData overload. These append basic client info and an
 * encrypted token param to the URL, send the request through SendSynchronousRequest or
 * SendSynchronousRequestForDownload, and then read the JSON code in the reply to raise events,
 * call back into AirSocket or refresh the token and retry. Every request blocks until it finishes
 * or times out, so callers are expected to run off the main thread. Each response also updates the
 * shared SCNetworkReachability connected flag.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.IO;
using Foundation;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Web;

namespace GarroVik
{
	/// <summary>
	/// Shared helper that holds no per-request state; the only mutable field is the lazily created
	/// singleton.
	/// </summary>
	public class WebHelper : NSObject
	{
		/// <summary>
		/// Backing field for Shares; it stays null until the first read of Shares creates it.
		/// </summary>
		private static WebHelper _shares = null;
		private static readonly object lockHelper = new object ();

		/// <summary>
		/// Timeout values in seconds, assigned to NSUrlRequest.TimeoutInterval: 15 is the default
		/// for GetString and PostData, and 30 is used for downloads and PostStringForGA.
		/// </summary>
		public const int LanTimeout = 15;
		public const int WanTimeout = 30;

		/// <summary>
		/// The single instance in mac client.
		/// <example>
		/// If you want to get login status in client, you need do like this:
		/// var result = WebHelper.Shares.GetString(url, timeOut, false, "", 1, false);
		/// </example>
		/// </summary>
		public static WebHelper Shares {
			get {
				// Double-checked locking: the unlocked null check keeps the common path lock-free,
				// and the second check inside the lock keeps two racing threads from creating two
				// instances.
				if (_shares != null)
					return _shares;
				lock (lockHelper) {
					if (_shares == null) {
						_shares = new WebHelper ();
					}
				}
				return _shares;
			}
		}

		/// <summary>
		/// UrlEncode
		/// </summary>
		/// <param name="value">Value.</param>
		public string UrlEncode (string value)
		{
			// Starts from the input, so if HttpUtility throws, the caller gets the unencoded value
			// back; UrlDecode and HtmlDecode below use the same fallback.
			string outString = value;
			try {
				outString = HttpUtility.UrlEncode (value);
			} catch (Exception e) {
				Console.WriteLine (e.ToString ());
			}
			return outString;
		}

		public string UrlDecode (string value)
		{
			string tempValue = value;
			try {
				tempValue = HttpUtility.UrlDecode (value);
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}
			return tempValue;
		}

		public string HtmlDecode (string value)
		{
			string tempValue = value;
			try {
				tempValue = HttpUtility.HtmlDecode (value);
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}
			return tempValue;
		}

		/// <summary>
		/// 检查URL对应的文件是否存在，并下载文件到本地；此处使用同步方法，依赖于文件的同步
		/// </summary>
		/// <param name="url">网络路径</param>
		/// <param name="path">本地路径</param>
		public bool DownloadFileForSync (string url, string path)
		{
			// Only writes a console warning; the call still goes ahead and blocks whichever thread
			// called it.
			if (NSThread.IsMain) {
				Console.WriteLine ("Sync Method Do not recommend call by the main thread!! ");
			}

			// An empty post string keeps the request a GET, and isUrlSession true sends it through
			// the NSUrlSession delegate path with the 30 second timeout.
			var result = SendSynchronousRequest (url, WanTimeout, "", true);
			var bResult = false;

			if (result.Error == null) {
				if (result.Data != null && result.Data.Length > 0) {
					try {
						// Writes to "<path>.tmp" first, so an existing file at path is only
						// replaced once the new data has been saved.
						var tempPath = path + ".tmp";
						// The second argument asks NSData to write atomically; any failure comes
						// back in saveError instead of as an exception.
						result.Data.Save (tempPath, true, out var saveError);

						if (saveError == null) {
							// The old file is deleted before the move because File.Move throws
							// when the destination already exists.
							if (File.Exists (path)) {
								File.Delete (path);
							}

							if (tempPath.IsNotEmpty () && File.Exists (tempPath)) {
								File.Move (tempPath, path);
							}

							// True is set once the save reports no error, even if the temp file
							// was not found for the move.
							bResult = true;
						}

						result.Data.Dispose ();
					} catch (Exception ex) {
						Console.WriteLine (ex.ToString ());
					}
				} else {
					Console.WriteLine ("Error: Data is empty!");
				}
			} else {
				Console.WriteLine ("DownloadFileForSync is error:{0}, with url:{1}", result.Error != null ? result.Error.ToString () : "", url);
			}

			return bResult;
		}

		/// <summary>
		/// Same send-and-check logic as SendSynchronousRequest, but it takes a request the caller
		/// has already built (method, headers and body) and disposes it when done.
		/// </summary>
		private SendSynchronousRequestResult SendSynchronousRequestForDownload (NSMutableUrlRequest urlRequest, int timeout, bool isUrlSession)
		{
			var result = new SendSynchronousRequestResult ();

			try {
				using (var pool = new NSAutoreleasePool ()) {
					try {
						// When isUrlSession is true the request goes through an NSUrlSession with
						// MyUrlSessionDelegate, built from the default session configuration. When
						// it is false, it goes through the blocking NSUrlConnection call.
						if (isUrlSession) {
							//保持最新的Http请求状态，防止使用系统网络限制cellular data
							var config = NSUrlSessionConfiguration.DefaultSessionConfiguration;
							var myUrlSessionDelegate = new MyUrlSessionDelegate (timeout);
							var session = NSUrlSession.FromConfiguration (config, myUrlSessionDelegate, null);
							var task = session.CreateDataTask (urlRequest);
							task.Resume ();

							// Blocks in WaitOne and then copies Data, Error and Response off the
							// delegate; the timeout is passed to the delegate's constructor as
							// well as being set on the request.
							myUrlSessionDelegate.WaitOne ();
							result.Data = myUrlSessionDelegate.Data;
							result.Error = myUrlSessionDelegate.Error;
							result.Response = myUrlSessionDelegate.Response;
						} else {
							result.Data = NSUrlConnection.SendSynchronousRequest (urlRequest, out var urlResponse, out var error);
							result.Error = error;
							result.Response = urlResponse;
						}


						// Updates the shared connected flag from the transport error before any
						// HTTP status is turned into an error, so a non-200 reply still counts as
						// connected.
						SetNetworkStatus (result.Error);

						if (result.Error == null && result.Response != null) {
							var content = result.Data != null ? result.Data.ToString () : "";
							var response = result.Response as NSHttpUrlResponse;
							// A non-200 HTTP status becomes an NSError whose domain is the
							// response body and whose code is the negated status. For example, a
							// 404 reply yields code -404, which GetString and PostData then copy
							// into ExecuteResult.ErrorCode.
							if (response != null && response.StatusCode != 200) {
								result.Error = new NSError ((NSString)(content), -(nint)response.StatusCode);
							}
						}
					} catch (System.Threading.ThreadAbortException) {
						//The thread that is released when you start the download is set to Abort,The download will display an error getting the results, without any exception implementations.
						//此线程是在线程开始下载时被设置为Abort释放的，下载会提示获取结果出错，不做任何异常处理。
					} catch (Exception ex) {
						Log.Warning (ex.ToString (), "Send");
					} finally {
						// The request is disposed in finally, so callers must not use urlRequest
						// after this call returns.
						if (urlRequest != null) {
							urlRequest.Dispose ();
						}
					}
				}
			} catch (System.Threading.ThreadAbortException) {
			} catch (Exception ex) {
				Log.Warning (ex.ToString (), "Send");
			}

			return result;
		}

		/// <summary>
		/// Builds a GET, or a JSON POST when postDataString is non-empty, for url and sends it
		/// synchronously. It returns an empty result, with no data, error or response, when url is
		/// null or empty.
		/// </summary>
		private SendSynchronousRequestResult SendSynchronousRequest (string url, int timeout, string postDataString = "", bool isUrlSession = true, bool checkDomains = true)
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("SendSynchronousRequest with url:{0}", url);
			}

			var result = new SendSynchronousRequestResult ();
			if (string.IsNullOrEmpty (url)) {
				return result;
			}

			try {
				using (var pool = new NSAutoreleasePool ()) {
					var urlRequest = new NSMutableUrlRequest ();
					try {
						urlRequest.HttpMethod = WebHelperKeys._httpMethodOfGet;
						// Leading whitespace is trimmed before the string is turned into an NSUrl;
						// checkDomains is passed to the ToNSUrl extension.
						urlRequest.Url = url.TrimStart ().ToNSUrl (checkDomains);

						// A non-empty body switches the method to POST and sets the JSON content
						// type; the body is built with NSData.FromString.
						if (!string.IsNullOrEmpty (postDataString)) {
							urlRequest.Body = NSData.FromString (postDataString);
							urlRequest [WebHelperKeys._contentType] = WebHelperKeys._contentTypeOfJson;

							urlRequest.HttpMethod = WebHelperKeys._httpMethodOfPost;
						}

						// TimeoutInterval is in seconds, so the int timeout (15 or 30 from the
						// constants) is used as-is.
						urlRequest.TimeoutInterval = timeout;

						if (isUrlSession) {
							//保持最新的Http请求状态，防止使用系统网络限制cellular data
							var config = NSUrlSessionConfiguration.DefaultSessionConfiguration;
							var myUrlSessionDelegate = new MyUrlSessionDelegate (timeout);
							var session = NSUrlSession.FromConfiguration (config, myUrlSessionDelegate, null);
							var task = session.CreateDataTask (urlRequest);
							task.Resume ();

							myUrlSessionDelegate.WaitOne ();
							result.Data = myUrlSessionDelegate.Data;
							result.Error = myUrlSessionDelegate.Error;
							result.Response = myUrlSessionDelegate.Response;
						} else {
							result.Data = NSUrlConnection.SendSynchronousRequest (urlRequest, out var urlResponse, out var error);
							result.Error = error;
							result.Response = urlResponse;
						}

						SetNetworkStatus (result.Error);

						if (result.Error == null && result.Response != null) {
							var content = result.Data != null ? result.Data.ToString () : "";
							var response = result.Response as NSHttpUrlResponse;
							if (response != null && response.StatusCode != 200) {
								result.Error = new NSError ((NSString)(content), -(nint)response.StatusCode);
							}
						}
					} catch (System.Threading.ThreadAbortException) {
						//The thread that is released when you start the download is set to Abort,The download will display an error getting the results, without any exception implementations.
						//此线程是在线程开始下载时被设置为Abort释放的，下载会提示获取结果出错，不做任何异常处理。
					} catch (Exception ex) {
						Log.Warning (ex.ToString (), "Send");
					} finally {
						if (urlRequest != null) {
							urlRequest.Dispose ();
						}
					}
				}
			} catch (System.Threading.ThreadAbortException) {
			} catch (Exception ex) {
				Log.Warning (ex.ToString (), "Send");
			}

			return result;
		}

		/// <summary>
		/// 依据http结果设置网络状态
		/// </summary>
		private void SetNetworkStatus (NSError error)
		{
			// Only error code -1009 clears the connected flag; any other error leaves it as it
			// was, and any call with no error sets it to true.
			if (error != null) {
				int errCode = (int)error.Code;
				if (errCode == -1009) {
					SCNetworkReachability.Shares.IsNetworkConnected = false;
				}
			} else {
				SCNetworkReachability.Shares.IsNetworkConnected = true;
			}
		}

		/// <summary>
		/// Post方式上传state给Server
		/// </summary>
		/// <returns>The string for json.</returns>
		/// <param name="url">统一为/client/v1/status/b</param>
		/// <param name="postDataString">Post data string.</param>
		public string PostStringForJson (string url, string postDataString, string mode_Type = "")
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("PostStringForJson with url:{0}", url);
			}

			var strOut = "";
			try {
				using (NSAutoreleasePool pool = new NSAutoreleasePool ()) {
					// The URL gets basic info and the encrypted token param added; the cache is
					// bypassed and the 30 second timeout is set both in the constructor and in the
					// initializer.
					var urlRequest = new NSMutableUrlRequest (AppendBasicInfoToUrl (url, true, true, "", mode_Type).ToNSUrl (), NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 30.0) {
						HttpMethod = WebHelperKeys._httpMethodOfPost,
						TimeoutInterval = 30.0,
						Body = NSData.FromArray (Encoding.UTF8.GetBytes (postDataString))
					};
					// Content-Length is the UTF-8 byte count, not the character count, so a body
					// with multi-byte characters still matches what is sent.
					urlRequest [WebHelperKeys._contentLength] = Encoding.UTF8.GetByteCount (postDataString).ToString ();
					urlRequest [WebHelperKeys._contentType] = WebHelperKeys._contentTypeOfJson;

					var receivedResponse = new NSUrlResponse ();
					var error = new NSError (new NSString ("PostStringForJson"), 0, new NSDictionary ());
					// Uses the blocking NSUrlConnection call directly; the pre-made response and
					// error objects are replaced by the out parameters.
					var receivedData = NSUrlConnection.SendSynchronousRequest (urlRequest, out receivedResponse, out error);
					// Returns an empty string on any transport error or empty body; the HTTP
					// status is not checked here.
					if (error != null) {
						Log.Warning (error.ToString (), "PostStringForJson");
					} else {
						if (receivedData != null && receivedData.Length > 0) {
							strOut = receivedData.ToString ();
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
				Log.Warning (ex, "PostStringForJson");
			}

			return strOut;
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
			// The suffix is added to the module name that is used as the NSError domain and as the
			// log context.
			fromModule += "_PostToJira";
			try {
				using (var pool = new NSAutoreleasePool ()) {
					var urlRequest = new NSMutableUrlRequest (url.ToNSUrl (), NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 20) {
						HttpMethod = WebHelperKeys._httpMethodOfPost,
						TimeoutInterval = 20
					};

					// The random boundary delimits the parts of the multipart body; the second
					// Content-Type assignment replaces the first, so the multipart type with this
					// boundary is the one sent.
					var boundary = tbCommon.RandomBoundary ();
					urlRequest [WebHelperKeys._contentType] = WebHelperKeys._contentTypeOfZip;
					urlRequest [WebHelperKeys._contentType] = "multipart/form-data;boundary=" + boundary;
					urlRequest ["From"] = "feedback@reports.example";
					urlRequest ["User-Agent"] = "IOS";
					// Builds a multipart body with no extra form fields; GetPostDataFromFile
					// returns null when it cannot read the file.
					urlRequest.Body = GetPostDataFromFile (zipFile, new NameValueCollection (), boundary);

					// Content-Length is taken from the built body, after the file bytes and
					// closing boundary have been appended.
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
								// On success the return value is "succeeded" for HTTP 200 and
								// otherwise the numeric status as text, for example "500". A body
								// is only returned when the response is not an NSHttpUrlResponse.
								// On a transport error the result is an empty string.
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

		public string PostStringForGA (string url, string postDataString)
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("PostStringForGA with url:{0}", url);
			}

			var strOut = "";
			try {
				using (NSAutoreleasePool pool = new NSAutoreleasePool ()) {
					var urlRequest = new NSMutableUrlRequest (url.ToNSUrl (), NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 30.0);
					urlRequest.HttpMethod = WebHelperKeys._httpMethodOfPost;
					urlRequest.TimeoutInterval = 30.0;
					// The body is raw UTF-8 with no Content-Type header set, and no basic info or
					// token is added to the URL.
					urlRequest.Body = NSData.FromArray (Encoding.UTF8.GetBytes (postDataString));
					urlRequest [WebHelperKeys._contentLength] = Encoding.UTF8.GetByteCount (postDataString).ToString ();

					var receivedResponse = new NSUrlResponse ();
					var error = new NSError (new NSString ("PostStringForGA"), 0, new NSDictionary ());
					// Sent through the NSUrlSession delegate path with the 30 second timeout; that
					// call disposes urlRequest before returning.
					var result = SendSynchronousRequestForDownload (urlRequest, WanTimeout, true);
					if (result.Error != null) {
						Log.Warning (error.ToString (), "PostStringForGA");
					} else {
						// A non-200 status comes back as result.Error, so only a 200 reply with a
						// body yields a non-empty string.
						if (result.Data != null && result.Data.Length > 0) {
							strOut = result.Data.ToString ();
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
				Log.Warning (ex, "PostStringForGA");
			}

			return strOut;
		}

		/// <summary>
		/// Gets the common config.
		/// </summary>
		/// <returns>The common config.</returns>
		/// <param name="key">Key.</param>
		/// <param name="deviceType">Device type.</param>
		public ExecuteResult GetCommonConfig (string key, string deviceType = "")
		{
			var airSocket = AirSocket.Shares;
			// Returns code -100 without sending anything when the shared AirSocket is invalid.
			if (airSocket.Invalid ()) {
				return new ExecuteResult (-100, "if airSocket nil, error occur");
			}

			var json = new JObject ();
			json.Add ("key", key);
			// AccountId and Country come from BizUser through null-conditional access, so they are
			// added as null values when no user is set.
			json.Add (CommonKeys.accountid, airSocket.BizUser?.AccountId);
			json.Add (CommonKeys.device_id, airSocket.Biz_DeviceID);
			json.Add (CommonKeys.country, airSocket.BizUser?.Country);
			json.Add (CommonKeys.devicetype, AirHelper.Biz_Device_Type);

			// The JSON is serialized without indentation, encrypted with the business key, and
			// sent as the param query value.
			var param = AirHelper.GetEncryptString (json.ToString (Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
			var url = string.Format ("{0}?param={1}", AirSetting.UrlGetBusinessCommonConfig, param);
			// Arguments in order: the 15 second timeout, a timestamp, no body, one token retry, a
			// token param, the default account, service tips on, string output, no mode type,
			// session path off, then deviceType.
			var result = Shares.GetString (url, WebHelper.LanTimeout, true, "", 1, true, "", true, false, "", false, deviceType);
			return result;
		}

		/// <summary>
		/// Gets the string without json token.
		/// </summary>
		/// <returns>The string without json token.</returns>
		/// <param name="url">URL.</param>
		/// <param name="timeout">Timeout.</param>
		public ExecuteResult GetStringWithoutJToken (string url, int timeout, string jsonParam = "", string accountId = "", bool allowCertificateTrust = false)
		{
			// Passes tryCount 0 and addJtoken false, so no token param is added and an expired
			// token is not retried; service error tips are also turned off.
			return GetString (url, timeout, true, jsonParam, 0, false, accountId, false, false, "", allowCertificateTrust);
		}

		/// <summary>
		/// While while-loop will call this method, you can't call step logging method.
		/// </summary>
		public ExecuteResult GetStringWithoutTry (string url, string session = "")
		{
			// Adds the session as "&session=…" when the URL already has a query and as
			// "?session=…" otherwise; the GetString overloads below that take a session do the
			// same.
			if (url.Contains ("?")) {
				url = string.Format ("{0}&{1}={2}", url, WebHelperKeys._session, session);
			} else {
				url = string.Format ("{0}?{1}={2}", url, WebHelperKeys._session, session);
			}

			// The value is given raw, without UrlEncode, so a session value containing & or =
			// changes the query.
			return GetString (url, LanTimeout, false);
		}

		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="url">URL.</param>
		public ExecuteResult GetString (string url)
		{
			// With three arguments this resolves to GetString(string, int, bool
			// allowCertificateTrust), so false is allowCertificateTrust. That overload still adds
			// a timestamp, a token and one retry.
			return GetString (url, LanTimeout, false);
		}

		/// <summary>
		/// 获取数据并设置modeType
		/// </summary>
		public ExecuteResult GetString (string url, string uToken, string mode_Type, long windowId = 0L, bool allowServicesTip = true)
		{
			// The uToken argument is not used; the token comes from TokenManager through
			// mode_Type, and windowId is passed on so a service error tip can be tied to a window.
			return GetString (url, LanTimeout, true, "", 1, true, "", allowServicesTip, false, mode_Type, false, "", windowId, true);
		}

		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="url">URL.</param>
		/// <param name="timeout">Timeout.</param>
		public ExecuteResult GetString (string url, int timeout, bool allowCertificateTrust = false)
		{
			// Uses the full defaults: timestamp, one retry after a token refresh, token param and
			// service tips. allowCertificateTrust selects the session-delegate path in
			// SendSynchronousRequest.
			return GetString (url, timeout, true, "", 1, true, "", true, false, "", allowCertificateTrust);
		}

		public ExecuteResult GetString (string url, string session)
		{
			if (url.Contains ("?")) {
				url = string.Format ("{0}&{1}={2}", url, WebHelperKeys._session, session);
			} else {
				url = string.Format ("{0}?{1}={2}", url, WebHelperKeys._session, session);
			}

			return GetString (url);
		}

		public ExecuteResult GetString (string url, string session, int timeout, bool allowCertificateTrust = false)
		{
			if (url.Contains ("?")) {
				url = string.Format ("{0}&{1}={2}", url, WebHelperKeys._session, session);
			} else {
				url = string.Format ("{0}?{1}={2}", url, WebHelperKeys._session, session);
			}

			return GetString (url, timeout, true, "", 1, true, "", true, false, "", allowCertificateTrust);
		}

		public ExecuteResult GetString (string url, string session, int timeout, string mode_Type)
		{
			if (url.Contains ("?")) {
				url = string.Format ("{0}&{1}={2}", url, WebHelperKeys._session, session);
			} else {
				url = string.Format ("{0}?{1}={2}", url, WebHelperKeys._session, session);
			}

			return GetString (url, timeout, true, "", 1, true, "", true, false, mode_Type, false);
		}

		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="url">URL.</param>
		/// <param name="timeout">Timeout.</param>
		/// <param name="addTimeStamp">If set to <c>true</c> add time stamp.</param>
		public ExecuteResult GetString (string url, int timeout, bool addTimeStamp, string jsonParam = "", int tryCount = 1, bool addJtoken = true, string accountId = "", bool allowServicesTip = true, bool onlyReturnData = false, string mode_Type = "", bool allowCertificateTrust = false, string device_Type = "", long windowId = 0L, bool checkDomains = true)
		{
			// Central GET path: it adds a timestamp and basic info, sends the request, and then
			// maps the server's JSON code onto the result. The main-thread check only logs and
			// does not stop the call.
			if (NSThread.IsMain) {
				Console.WriteLine ("GetString with url:{0}", url);
			}

			var executeResult = new ExecuteResult () {
				Code = (int)ExecuteResultCode.None,
				Message = "",
				Value = ""
			};
			// When the reachability flag reports no network, the call returns Code None with an
			// empty Message and Value, without sending anything.
			if (!SCNetworkReachability.Shares.NetworkIsConnected) {
				return executeResult;
			}

			try {
				var tempUrl = url;
				var result = new SendSynchronousRequestResult ();

				// The millisecond timestamp is appended here; AppendBasicInfoOnce later skips its
				// own timestamp because the key is then already present.
				if (addTimeStamp) {
					string timeStamp = DateTimeHelper.CurrentUnixMilliseconds.ToString ();
					if (tempUrl.Contains ("?")) {
						tempUrl = string.Format ("{0}&{1}={2}", tempUrl, WebHelperKeys._timestamp, timeStamp);
					} else {
						tempUrl = string.Format ("{0}?{1}={2}", tempUrl, WebHelperKeys._timestamp, timeStamp);
					}
				}

				// The original url is kept for logging and for the retry, so a retry rebuilds the
				// timestamp, basic info and encrypted token from scratch.
				tempUrl = AppendBasicInfoToUrl (tempUrl, addJtoken, true, accountId, mode_Type, device_Type);
				// jsonParam becomes a JSON POST body when non-empty, and allowCertificateTrust
				// goes in the isUrlSession position of SendSynchronousRequest.
				result = SendSynchronousRequest (tempUrl, timeout, jsonParam, allowCertificateTrust, checkDomains);

				// A transport error or non-200 status leaves Code at None and puts the NSError
				// code, for example -404, in ErrorCode.
				if (result.Error != null) {
					executeResult.ErrorCode = (int)result.Error.Code;
					executeResult.Message = result.Error.ToString ();
					Log.Information ("GetString end, request {Url} error: '{Error}'", url, executeResult.Message, executeResult.ErrorCode);
				} else if (result.Data != null) {
					// With onlyReturnData the raw NSData is returned in Value and the body is not
					// inspected.
					if (onlyReturnData) {
						executeResult.Code = 1;
						executeResult.Value = result.Data;
					} else {
						// Code 1 is the default for any body; it is only overridden when the text
						// contains one of the code-sign markers and parses as JSON.
						string ret = (string)result.Data.ToString (NSStringEncoding.UTF8);
						executeResult.Code = 1;
						executeResult.Value = ret;
						if (ret.IsNotEmpty () && (ret.Contains (CommonKeys.code_sign) || ret.Contains (CommonKeys.Code_sign))) {
							var retJson = JsonParser.ParseString (ret);
							if (retJson != null) {
								// GET 资源类型的接口，只需要取到headers中的Code标识即可。
								bool isUpperCode = retJson.ContainsKey (CommonKeys.Code);
								// The uppercase key takes precedence when both forms exist;
								// otherwise the lowercase code is read.
								int code = isUpperCode ? retJson.GetInt (CommonKeys.Code) : retJson.GetInt (CommonKeys.code);
								executeResult.Code = code;
								executeResult.JsonObject = retJson;

								switch (code) {
								case (int)ExecuteResultCode.ServicesError:
									if (allowServicesTip) {
										ShowServicesErrorTipEventArgs arg = new ShowServicesErrorTipEventArgs {
											JsonObject = retJson,
											WindowId = windowId
										};
										EventBus.Shares.Post (arg);
									}
									break;
								// For the lowercase form, Code is replaced by the integer under
								// "url" when that key exists, and Message takes "msg".
								case (int)ExecuteResultCode.RSofTransfering:
									if (!isUpperCode) {
										if (retJson.ContainsKey ("url")) {
											executeResult.Code = retJson.GetInt ("url");
										}
										executeResult.Message = retJson.GetString ("msg");
									}

									Log.Information ("GetString end and return {url}, result is: {result}", url, ret);
									break;
								// Codes 1 and 10001 count as success and keep the parsed JSON
								// without logging.
								case 1:
								case 10001:
									break;
								case (int)ExecuteResultCode.BusinessClientLoginKnockOut:
									if (AirSocket.Shares.IsConnected) {
										AirSocket.Shares.OnCallbackForJTokenKnockout ();
									}
									break;
								case (int)ExecuteResultCode.JTokenExpire:
									// Retries recursively with tryCount minus one, so the default
									// of 1 allows exactly one refresh and resend. If the refresh
									// fails, the result keeps the expiry code.
									if (tryCount > 0) {
										if (AirSocket.Shares.RefreshUToken (mode_Type, true, "GetString")) {
											executeResult = GetString (url, timeout, addTimeStamp, jsonParam, tryCount-1, addJtoken, accountId, allowServicesTip, onlyReturnData, mode_Type, allowCertificateTrust, device_Type, windowId, checkDomains);
										}
									}
									break;
								case (int)ExecuteResultCode.AccountNotExistError:
									if (AirSocket.Shares.IsConnected) {
										AirSocket.Shares.OnCallbackForRSAccountNotExist ();
									}
									break;
								default:
									executeResult.Message = ret;
									Log.Information ("GetString end and return {url}, result is: {result}", url, ret);
									break;
								}
							}
						}
					}
				}
			} catch (System.Threading.ThreadAbortException) {
			} catch (Exception ex) {
				// Any other exception becomes UnknowError with the exception text in Message; a
				// ThreadAbortException returns the result as it stood.
				executeResult.ErrorCode = (int)ExecuteResultCode.UnknowError;
				executeResult.Message = ex.ToString ();
				Log.Warning (ex, "GetString");
			}

			return executeResult;
		}

		/// <summary>
		/// 添加业务申请到url
		/// </summary>
		private string AppendBasicInfoOnce (string fullUrl, string url, string hashKey, string insertValue)
		{
			// The check runs against fullUrl, the normalized original URL, so a key the caller
			// already put in the query is not added again; the new pair is appended to url, which
			// here is the growing suffix.
			if (!fullUrl.Contains (string.Format ("{0}=", hashKey))) {
				url = string.Format ("{0}&{1}={2}", url, hashKey, insertValue);
			}

			return url;
		}

		/// <summary>
		/// Appnds the basic info to URL.
		/// </summary>
		/// <returns>The basic info to URL.</returns>
		/// <param name="url">URL.</param>
		public string AppendBasicInfoToUrl (string url, bool addJtoken = true, bool addBasicUrl = true, string accountId = "", string mode_Type = "", string device_Type = "")
		{
			string tempAccountId = accountId;
			// An empty mode_Type uses the Biz token entry; otherwise the entry for that mode
			// supplies the token, device type and mode type.
			var tokenInfo = string.IsNullOrEmpty(mode_Type) ? TokenManager.Biz : TokenManager.Item(mode_Type);
			if (string.IsNullOrEmpty (tempAccountId)) {
				// Falls back to the shared AirSocket account, which also decides below whether a
				// token param can be added.
				tempAccountId = AirSocket.Shares.AccountID;
			}

			if (addBasicUrl) {
				// The suffix starts as the separator the URL still needs: "&" when it already has
				// a query, "?" when it does not.
				var action = url.Contains ("?") ? "&" : "?";

				// Every "?" becomes "&" and "&amp;" is removed, so "key=" can be searched for the
				// same way whether the key comes first or later in the query.
				var fullUrl = url.Replace ("?", "&").Replace ("&amp;", "");

				// Each pair is added as "&key=value"; for example, a URL "h/p?a=1" that has
				// nothing else yields "h/p?a=1&appver=…&devicetype=…" and so on through the
				// timestamp.
				action = AppendBasicInfoOnce (fullUrl, action, CommonKeys.appver, Common.GetSoftVersion (true));
				action = AppendBasicInfoOnce (fullUrl, action, CommonKeys.devicetype, string.IsNullOrEmpty(device_Type) ? tokenInfo.Device_Type : device_Type);
				action = AppendBasicInfoOnce (fullUrl, action, CommonKeys.appchannel, UrlEncode (Common.GetChannelID ()));

				action = AppendBasicInfoOnce (fullUrl, action, CommonKeys.lang, AirConfig.Shares.FilterLanguageName);
				action = AppendBasicInfoOnce (fullUrl, action, CommonKeys.modetype, tokenInfo.Mode_Type);
				action = AppendBasicInfoOnce (fullUrl, action, CommonKeys.accountid, tempAccountId);
				action = AppendBasicInfoOnce (fullUrl, action, CommonKeys.version, Common.GetVersionNumber ().ToString ());
				action = AppendBasicInfoOnce (fullUrl, action, CommonKeys.osverion, Common.GetOSVersion ());
				action = AppendBasicInfoOnce (fullUrl, action, WebHelperKeys._timestamp, DateTimeHelper.CurrentUnixMilliseconds.ToString ());

				// Trims a trailing "&"; when every key was already present the suffix "&" trims to
				// empty and the URL is left unchanged.
				action = action.TrimEnd ('&');
				url = url + action;
			}

			// With no account ID, no token param is added even when addJtoken is true.
			if (addJtoken && tempAccountId.IsNotEmpty ()) {
				var json = new JObject ();
				json.Add (CommonKeys.utoken, tokenInfo.Token);
				json.Add (CommonKeys.accountid, tempAccountId);
				json.Add (CommonKeys.modetype, tokenInfo.Mode_Type);
				// The token, account ID and mode type are packed into compact JSON and encrypted
				// with the business key, in the same way GetCommonConfig builds its param.
				string param = AirHelper.GetEncryptString (json.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);

				if (url.Contains ("?")) {
					url = string.Format ("{0}&param={1}", url, param);
				} else {
					url = string.Format ("{0}?param={1}", url, param);
				}
			}

			return url;
		}

		public string GetBasicInfoOfUrl ()
		{
			// Returns a fixed query fragment whose os and lang values are constant; only the
			// version, device type and encoded channel vary.
			return string.Format ("os=ios&appver={0}&devicetype={1}&appchannel={2}&lang=zh-CN"
				, Common.GetSoftVersion (true), AirHelper.Biz_Device_Type, UrlEncode (Common.GetChannelID ()));
		}

		public NSMutableData GetPostDataFromFile (string fileName, NameValueCollection formData, string boundary, string cloundType = "", string file_key = "")
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("GetPostDataFromFile with url:{0}", fileName);
			}

			// The body is built in order: form fields, the file part header, the file bytes, then
			// the closing boundary.
			var postData = new NSMutableData ();
			try {
				var sb = new StringBuilder ();
				var pszFileName = Path.GetFileName (fileName);
				// Each form field becomes its own part: a boundary line, a Content-Disposition
				// with the field name, a blank line, then the value.
				foreach (var key in formData.Keys) {
					var val = formData [(string)key];
					sb.AppendFormat ("--{0}\r\n", boundary)
						.AppendFormat ("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n", key, val);
				}


				// When cloundType matches the literal checked here, the part's name and filename
				// both use file_key; otherwise the name is UploadFile and the filename is the
				// local file's name.
				if (cloundType.Compare (@"CosLab")) {
					sb.AppendFormat ("--{0}\r\n", boundary)
						.AppendFormat ("Content-Disposition: form-data;name=\"{0}\";filename=\"{0}\"\r\n", file_key)
						.Append ("\r\n");
				} else {
					sb.AppendFormat ("--{0}\r\n", boundary)
						.AppendFormat ("Content-Disposition: form-data; name=\"UploadFile\";filename=\"{0}\"\r\n", pszFileName)
						.Append ("\r\n");
				}

				// The header text is encoded as UTF-8, so non-ASCII field values or file names are
				// sent as UTF-8 bytes.
				var endBoundaryBytes = Encoding.UTF8.GetBytes (sb.ToString ());
				postData.AppendBytes (endBoundaryBytes);

				using (FileStream fs = new FileStream (fileName, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)) {
					try {
						// Reads the file in 4 MiB chunks and appends only bytesRead from each
						// chunk, so the last partial chunk adds no stale bytes.
						var clientData = new byte[4 * 1024 * 1024];
						int bytesRead = 0;
						while ((bytesRead = fs.Read (clientData, 0, clientData.Length)) != 0) {
							// Write data to the stream.
							postData.AppendBytes (clientData, 0, bytesRead);
						}

						if (clientData.Length > 0) {
							Array.Clear (clientData, 0, clientData.Length);
						}
						clientData = null;
					} catch {
						// Any read error returns null instead of a partly built body; callers then
						// set a null Body.
						return null;
					}
				}

				// The closing delimiter is the boundary with a trailing "--", preceded by CRLF so
				// it starts on its own line after the file bytes.
				var endBoundary = string.Format ("\r\n--{0}--\r\n\r\n", boundary);
				var endBytes = Encoding.UTF8.GetBytes (endBoundary);
				postData.AppendBytes (endBytes);
			} catch (System.Threading.ThreadAbortException) {
			} catch (Exception e) {
				Console.WriteLine (e.ToString (), @"GetPostDataFromFile");
				// Any other failure, such as the file not opening, also returns null.
				postData = null;
			}

			return postData;
		}

		/// <summary>
		/// 使用处理json数据，并添加到basic_info
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="json">Json.</param>
		/// <param name="timeout">Timeout.</param>
		public ExecuteResult PostData (string url, string json, int timeout = WebHelper.LanTimeout, int tryCount = 1, bool allowShowErrorTip = true,string mode_Type="", bool allowCertificateTrust = false)
		{
			// Passes tryCount 0, so an expired-token reply is returned as-is instead of being
			// retried.
			return PostData (url, NSData.FromString (json), WebHelperKeys._contentTypeOfUrlEncoded, timeout, true, true, allowShowErrorTip, mode_Type, 0, allowCertificateTrust);
		}

		/// <summary>
		/// 使用处理byte[]数据，并添加到basic_info
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="arrPost">Post data.</param>
		/// <param name="timeout">Timeout.</param>
		public ExecuteResult PostData (string url, byte[] arrPost, int timeout = WebHelper.LanTimeout, int tryCount = 1, bool addJtoken = true, bool allowShowErrorTip = true, string mode_Type = "", bool allowCertificateTrust = false, string content_type = "")
		{
			// An empty content_type falls back to the URL-encoded form type; tryCount is passed
			// on, so the default of 1 allows one retry.
			var tempContentType = string.IsNullOrEmpty (content_type) ? WebHelperKeys._contentTypeOfUrlEncoded : content_type;
			return PostData (url, NSData.FromArray (arrPost), tempContentType, timeout, addJtoken, true, allowShowErrorTip, mode_Type, tryCount, allowCertificateTrust);
		}

		/// <summary>
		/// 使用TextHtml上传数据，并添加到basic_info
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="json">Json.</param>
		/// <param name="timeout">Timeout.</param>
		public ExecuteResult PostDataForTextHtml (string url, string json, int timeout = WebHelper.LanTimeout, bool allowShowErrorTip = false, string mode_Type = "")
		{
			return PostData (url, NSData.FromString (json), WebHelperKeys._contentTypeOfTextHtml, timeout, true, true, allowShowErrorTip, mode_Type, 0, false);
		}

		/// <summary>
		/// 使用处理byte[]数据，但不检查json token
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="arrPost">Post data.</param>
		/// <param name="timeout">Timeout.</param>
		public ExecuteResult PostDataNoCheckJToken (string url, byte[] arrPost, int timeout = WebHelper.LanTimeout, bool allowShowErrorTip = false, bool allowCertificateTrust = false)
		{
			return PostData (url, NSData.FromArray (arrPost), WebHelperKeys._contentTypeOfUrlEncoded, timeout, true, true, allowShowErrorTip, "", 0, allowCertificateTrust);
		}

		/// <summary>
		/// 使用处理byte[]数据，但参数中不要添加jtoken
		/// </summary>
		public ExecuteResult PostDataWithoutJToken (string url, byte[] arrPost, int timeout = WebHelper.LanTimeout, bool allowCertificateTrust = false)
		{
			// Goes through the byte[] overload with addJtoken false and one retry, so basic info
			// is still added but no token param is.
			return PostData (url, arrPost, timeout, 1, false, true, "", allowCertificateTrust);
		}

		/// <summary>
		/// Central POST path: it adds basic info to the URL, sends the body with the given content
		/// type through SendSynchronousRequestForDownload, and maps the JSON code in the same way
		/// as GetString.
		/// </summary>
		private ExecuteResult PostData (string url, NSData arrPost, string strContentType, int timeout, bool addJtoken = true, bool addBasicUrl = true, bool allowShowErrorTip = true, string mode_Type = "", int tryCount = 0, bool allowCertificateTrust = false)
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("PostData with url:{0}", url);
			}

			var executeResult = new ExecuteResult () {
				Code = (int)ExecuteResultCode.None,
				Message = "",
				Value = ""
			};
			// When the network is flagged as disconnected, the call returns Code None without
			// sending, just as GetString does.
			if (!SCNetworkReachability.Shares.NetworkIsConnected) {
				return executeResult;
			}

			try {
				using (NSAutoreleasePool pool = new NSAutoreleasePool ()) {
					var strOut = "";
					// The account ID is passed as empty, so the shared AirSocket account is used
					// for both the query and the token param.
					var newPost = AppendBasicInfoToUrl(url, addJtoken, addBasicUrl,"", mode_Type);
					
					var urlRequest = new NSMutableUrlRequest (newPost.ToNSUrl (), NSUrlRequestCachePolicy.ReloadIgnoringCacheData, timeout) {
						HttpMethod = WebHelperKeys._httpMethodOfPost
					};
					if (strContentType.IsNotEmpty ()) {
						urlRequest [WebHelperKeys._contentType] = strContentType;
					}
					// Content-Length is the byte length of the body data, and it is set before the
					// body itself.
					urlRequest [WebHelperKeys._contentLength] = arrPost.Length.ToString ();
					urlRequest.Body = arrPost;
					urlRequest.TimeoutInterval = timeout;

					// allowCertificateTrust selects the NSUrlSession delegate path; that call
					// disposes urlRequest, so it is not touched afterwards.
					var result = SendSynchronousRequestForDownload (urlRequest, timeout, allowCertificateTrust);
					if (result.Error == null) {
						if (result.Data != null && result.Data.Length > 0) {
							strOut = (string)result.Data.ToString (NSStringEncoding.UTF8);
						}

						executeResult.Value = strOut ;
						// Code 1 is returned for any successful reply, including an empty one,
						// unless a parsed code overrides it below.
						executeResult.Code = 1;
						// If the result is json data and there is no Code_sign, do not deal with it further.
						if (strOut.IsNotEmpty () && (strOut.Contains (CommonKeys.code_sign) || strOut.Contains (CommonKeys.Code_sign))) {
							var retJson = JsonParser.ParseString (strOut);
							if (retJson != null) {
								// In interface Header is Code (uppercase) for other situations Code
								int code = retJson.ContainsKey (CommonKeys.Code) ? retJson.GetInt (CommonKeys.Code) : retJson.GetInt (CommonKeys.code);
								executeResult.Code = code;
								executeResult.JsonObject = retJson;

								switch (code) {
								case (int)ExecuteResultCode.ServicesError:
									if (allowShowErrorTip) {
										ShowServicesErrorTipEventArgs arg = new ShowServicesErrorTipEventArgs {
											JsonObject = retJson
										};
										EventBus.Shares.Post (arg);
									}
									break;
								case 1:
								case 10001:
									break;
								case (int)ExecuteResultCode.BusinessClientLoginKnockOut:
									if (AirSocket.Shares.IsConnected) {
										AirSocket.Shares.OnCallbackForJTokenKnockout ();
									}
									break;
								case (int)ExecuteResultCode.JTokenExpire:
									if (tryCount > 0) {
										if (AirSocket.Shares.RefreshUToken (mode_Type, true, "PostData")) {
											// Resends the same body after a successful token
											// refresh with tryCount minus one; the URL is rebuilt,
											// so it carries the new token.
											executeResult = PostData (url, arrPost, strContentType, timeout, addJtoken, addBasicUrl, allowShowErrorTip, mode_Type, tryCount - 1, allowCertificateTrust);
										}
									}
									break;
								case (int)ExecuteResultCode.AccountNotExistError:
									if (AirSocket.Shares.IsConnected) {
										AirSocket.Shares.OnCallbackForRSAccountNotExist ();
									}
									break;
								default:
									executeResult.Message = strOut;
									Log.Information ("PostData end and return {url}, result is: {result}", url, strOut);
									break;
								}
							}
						}
					} else {
						// A transport error or non-200 status leaves Code None and copies the
						// NSError code into ErrorCode, for example -500 for an HTTP 500.
						executeResult.ErrorCode = (int)result.Error.Code;
						executeResult.Message = result.Error.ToString ();
						Log.Information("PostData end, request {Url} error: '{Error}'", url, executeResult.Message, executeResult.ErrorCode);
					}
				}
			} catch (System.Threading.ThreadAbortException) {
			} catch (Exception ex) {
				// Unlike GetString, this path does not log the exception; it only records
				// UnknowError and the text.
				executeResult.ErrorCode = (int)ExecuteResultCode.UnknowError;
				executeResult.Message = ex.ToString ();
			}

			return executeResult;
		}
	}
}
