using System;
using System.Net;

namespace Qiniu
{
	/// <summary>
	/// Call return.
	/// </summary>
	public class CallRet : EventArgs
	{
		/// <summary>
		/// Gets the status code.
		/// </summary>
		/// <value>The status code.</value>
		public HttpStatusCode StatusCode { get; protected set; }
		/// <summary>
		/// Gets the exception.
		/// </summary>
		/// <value>The exception.</value>
		public Exception Exception { get; protected set; }
		/// <summary>
		/// Gets the response.
		/// </summary>
		/// <value>The response.</value>
		public string Response { get; protected set; }
		/// <summary>
		/// Gets a value indicating whether this instance is ok.
		/// </summary>
		/// <value><c>true</c> if this instance is ok; otherwise, <c>false</c>.</value>
		public bool OK
		{
			// True for any 2xx: 204 / 100 = 2 passes, 304 / 100 = 3 fails. This holds even when an
			// Exception is set.
			get { return (int)StatusCode / 100 == 2; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Qiniu.CallRet"/> class.
		/// </summary>
		/// <param name="statusCode">Status code.</param>
		/// <param name="response">Response.</param>
		public CallRet(HttpStatusCode statusCode, string response)
		{
			StatusCode = statusCode;
			Response = response;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Qiniu.CallRet"/> class.
		/// </summary>
		/// <param name="statusCode">Status code.</param>
		/// <param name="e">The exception.</param>
		public CallRet(HttpStatusCode statusCode, Exception e)
		{
			// Response stays null with this constructor.
			StatusCode = statusCode;
			Exception = e;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Qiniu.CallRet"/> class.
		/// </summary>
		/// <param name="ret">Ret.</param>
		public CallRet(CallRet ret)
		{
			// Copies the references from ret; a null ret throws.
			StatusCode = ret.StatusCode;
			Exception = ret.Exception;
			Response = ret.Response;
		}
	}
}
