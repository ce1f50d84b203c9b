/*
 * Bridges NSUrlConnection delegate callbacks to a single .NET handler. tbUrlConnectionDataDelegate
 * overrides the redirect, response, upload-progress, data, finish and failure callbacks. Each one
 * writes the connection, a tbUrlConnCallBackState naming the callback, and that callback's own
 * values into one shared tbUrlConnDataArgs, then raises CallBack with it. Because that args object
 * is reused, handlers read State to know which fields are current, while values such as Data or
 * Error from earlier callbacks stay in place. Redirects can be refused by turning AutoRedirect
 * off, and the refused target URL is then kept in RedirectUrl.
 */
using System;

using Foundation;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Carries the values of one delegate callback; only the fields that callback sets are current.
	/// </summary>
	public class tbUrlConnDataArgs : EventArgs
	{
		private NSUrlConnection m_Connection;
		private NSUrlRequest m_Request;
		private NSHttpUrlResponse m_Response;
		private NSError m_Error;
		private NSData m_Data;

		/// <summary>
		/// Upload progress counters, filled only by SentBodyData and widened from nint to long.
		/// </summary>
		public long bytesWritten;
		public long totalBytesWritten;
		public long totalBytesExpectedToWrite;

		private tbUrlConnCallBackState m_State;

		public NSUrlConnection Connection
		{
			get
			{
				return m_Connection;
			}
			set
			{
				m_Connection = value;
			}
		}
		public NSUrlRequest Request
		{
			get
			{
				return m_Request;
			}
			set
			{
				m_Request = value;
			}
		}
		public NSHttpUrlResponse Response
		{
			get
			{
				return m_Response;
			}
			set
			{
				m_Response = value;
			}
		}
		public NSError Error
		{
			get
			{
				return m_Error;
			}
			set
			{
				m_Error = value;
			}
		}
		public NSData Data
		{
			get
			{
				return m_Data;
			}
			set
			{
				m_Data = value;
			}
		}

		public tbUrlConnCallBackState State
		{
			get
			{
				return m_State;
			}
			set
			{
				m_State = value;
			}
		}
	}

	[Register("tbUrlConnectionDataDelegate")]
	public class tbUrlConnectionDataDelegate : NSUrlConnectionDataDelegate
	{
		/// <summary>
		/// A public delegate field rather than an event, so any holder can assign or invoke it.
		/// Each callback calls it synchronously.
		/// </summary>
		public EventHandler<tbUrlConnDataArgs> CallBack;

		/// <summary>
		/// Created once in the constructor and handed to every CallBack invocation, so a handler
		/// that keeps the reference sees it change on later callbacks.
		/// </summary>
		private tbUrlConnDataArgs m_callbackArgs;

		private bool m_bAutoRedirect;
		private string m_sOriginUrl;
		private string m_sRedirectUrl;
		public string RedirectUrl
		{
			get
			{
				return m_sRedirectUrl;
			}
			set
			{
				m_sRedirectUrl = value;
			}
		}
		public bool AutoRedirect
		{
			get
			{
				return m_bAutoRedirect;
			}
			set
			{
				m_bAutoRedirect = value;
			}
		}

		/// <summary>
		/// AutoRedirect starts as true, so redirects are followed until a caller turns it off.
		/// </summary>
		public tbUrlConnectionDataDelegate(string originUrl)
		{
			m_bAutoRedirect = true;
			m_sOriginUrl = string.Empty;
			m_sOriginUrl = originUrl;
			m_callbackArgs = new tbUrlConnDataArgs();
		}

        public override NSUrlRequest WillSendRequest(NSUrlConnection connection, NSUrlRequest request, NSUrlResponse response)
        {
            // Any request whose URL differs from the one given to the constructor counts as a
            // redirect. With AutoRedirect off, its URL is recorded and null is returned, which
            // tells NSUrlConnection not to follow it. CallBack is not raised in that case.
            if (request.Url.AbsoluteString != m_sOriginUrl && !m_bAutoRedirect)
            {
                m_sRedirectUrl = request.Url.AbsoluteString;
                return null;
            }
            m_callbackArgs.Connection = connection;
            m_callbackArgs.State = tbUrlConnCallBackState.WillSendRequest;
            m_callbackArgs.Request = request;
            // The as cast yields null when the response is not an HTTP response.
            m_callbackArgs.Response = response as NSHttpUrlResponse;
            if (CallBack != null)
            {
                CallBack(this, m_callbackArgs);
            }
            // The handler may replace Request on the args to change what is sent; whatever the
            // args hold after CallBack returns is the request used.
            return m_callbackArgs.Request;
        }
		public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
		{
			m_callbackArgs.Connection = connection;
			m_callbackArgs.State = tbUrlConnCallBackState.ReceivedResponse;
			m_callbackArgs.Response = response as NSHttpUrlResponse;
			if (CallBack != null)
			{
				CallBack(this, m_callbackArgs);
			}
		}

		public override void SentBodyData(NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite)
		{
			m_callbackArgs.Connection = connection;
			m_callbackArgs.State = tbUrlConnCallBackState.SentBodyData;
			m_callbackArgs.bytesWritten = (long)bytesWritten;
			m_callbackArgs.totalBytesWritten = (long)totalBytesWritten;
			m_callbackArgs.totalBytesExpectedToWrite = (long)totalBytesExpectedToWrite;
			if (CallBack != null)
			{
				CallBack(this, m_callbackArgs);
			}
		}

		public override void ReceivedData(NSUrlConnection connection, NSData data)
		{
			m_callbackArgs.Connection = connection;
			m_callbackArgs.State = tbUrlConnCallBackState.ReceivedData;
			// Data holds only this chunk, not the whole body. A handler must copy or append it
			// before the next ReceivedData replaces it.
			m_callbackArgs.Data = data;
			if (CallBack != null)
			{
				CallBack(this, m_callbackArgs);
			}
		}

		public override void FinishedLoading(NSUrlConnection connection)
		{
			m_callbackArgs.Connection = connection;
			m_callbackArgs.State = tbUrlConnCallBackState.FinishedLoading;
			if (CallBack != null)
			{
				CallBack(this, m_callbackArgs);
			}
		}

		public override void FailedWithError(NSUrlConnection connection, NSError error)
		{
			m_callbackArgs.Connection = connection;
			m_callbackArgs.State = tbUrlConnCallBackState.FailedWithError;
			// Error is set here only and is not cleared by later callbacks on the same delegate.
			m_callbackArgs.Error = error;
			if (CallBack != null)
			{
				CallBack(this, m_callbackArgs);
			}
		}
	}

}
