/*
 * Collects the body, response and error of an NSUrlConnection and lets another thread block until
 * the load finishes, fails, is cancelled or a timer expires. Every ending path goes through close
 * or Cancel. Both signal the ManualResetEvent once and then drop it, so later WaitOne calls return
 * at once.
 */
using System.Threading;
using Foundation;
using Security;

namespace GarroVik
{
	/// <summary>
	/// Url链接代理
	/// </summary>
	public class UrlConnectionDelegate : NSUrlConnectionDataDelegate
	{
		/// <summary>
		/// Makes close run only once; Cancel does not set it.
		/// </summary>
		private bool _isClosed = false;

		/// <summary>
		/// 数据
		/// </summary>
		/// <value>The data.</value>
		public NSMutableData Data { get; private set; }

		/// <summary>
		/// 错误
		/// </summary>
		/// <value>The error.</value>
		public NSError Error { get; private set; }

		/// <summary>
		/// 响应
		/// </summary>
		/// <value>The response.</value>
		public NSUrlResponse Response { get; private set; }

		private ManualResetEvent _waitOne = new ManualResetEvent(false);
		public UrlConnectionDelegate(int timeOut)
		{
			// The timer is scheduled from the main thread, so it runs on the main run loop. After
			// timeOut seconds it calls close, releasing waiters even if the connection never
			// reports back.
			InvokeOnMainThread(() => {
				NSTimer.CreateScheduledTimer(timeOut, (obj) =>
				{
					close();
				});
			});
		}

		public void WaitOne()
		{
			// After close or Cancel the field is null, so this returns immediately instead of
			// blocking.
			_waitOne?.WaitOne();
		}

		public void WaitOne(int timeOut)
		{
			_waitOne?.WaitOne(timeOut);
		}

		public void Cancel()
		{
			if (_waitOne != null)
			{
				_waitOne?.Set();
				_waitOne = null;
			}
		}

		/// <summary>
		/// 设置是否可以提供授权
		/// </summary>
		/// <returns><c>true</c>, if authenticate against protection space was caned, <c>false</c> otherwise.</returns>
		/// <param name="connection">Connection.</param>
		/// <param name="protectionSpace">Protection space.</param>
		public override bool CanAuthenticateAgainstProtectionSpace(NSUrlConnection connection, NSUrlProtectionSpace protectionSpace)
		{
			// Answers yes only when the authentication method compares equal to the server-trust
			// method name.
			return protectionSpace.AuthenticationMethod.Compare("NSURLAuthenticationMethodServerTrust");
		}

		/// <summary>
		/// 授权挑战
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <param name="challenge">Challenge.</param>
		public override void ReceivedAuthenticationChallenge(NSUrlConnection connection, NSUrlAuthenticationChallenge challenge)
		{
			if (challenge.ProtectionSpace.AuthenticationMethod.Compare("NSURLAuthenticationMethodServerTrust"))
			{
				var trust = challenge.ProtectionSpace.ServerSecTrust;
				// A missing trust object counts as Invalid. Proceed and Unspecified are accepted
				// with a credential built from the trust, and any other result cancels the
				// challenge.
				var trustResult = trust != null ? trust.Evaluate() : SecTrustResult.Invalid;
				if (trustResult == SecTrustResult.Proceed || trustResult == SecTrustResult.Unspecified)
				{
					challenge.Sender.UseCredential(NSUrlCredential.FromTrust(trust), challenge);
				}
				else
				{
					challenge.Sender.CancelAuthenticationChallenge(challenge);
				}
				return;
			}
			// Challenges of any other method continue without a credential.
			challenge.Sender.ContinueWithoutCredential(challenge);
		}

		/// <summary>
		/// 收到数据
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <param name="data">Data.</param>
		public override void ReceivedData(NSUrlConnection connection, NSData data)
		{
			// Data stays null until the first chunk arrives, so an empty body leaves Data null.
			if (Data == null)
			{
				Data = new NSMutableData();
			}
			Data.AppendData(data);
		}

		/// <summary>
		/// 失败，并且出错
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <param name="error">Error.</param>
		public override void FailedWithError(NSUrlConnection connection, NSError error)
		{
			// Error is stored before close, so a waiter woken by close can already read it.
			Error = error;
			close();
		}

		/// <summary>
		/// 加载完成
		/// </summary>
		/// <param name="connection">Connection.</param>
		public override void FinishedLoading(NSUrlConnection connection)
		{
			close();
		}

		private void close()
		{
			if (_isClosed)
			{
				return;
			}
			_isClosed = true;
			if (_waitOne != null)
			{
				_waitOne?.Set();
				_waitOne = null;
			}
		}

		public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
		{
			Response = response;
		}
	}
}
