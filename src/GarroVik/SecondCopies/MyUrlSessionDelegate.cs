/*
 * Collects the response, body bytes and error of an NSUrlSession data task, and lets a caller
 * block until the task finishes or a timeout fires. The constructor schedules a one-shot timer on
 * the main thread. Completion and the timer both go through close, which signals the wait handle
 * only once. The caller starts the task with this delegate, then calls WaitOne and reads Data,
 * Response and Error afterwards.
 */
using System;
using Foundation;


using System.Threading;
using Security;
using System.Web;


namespace GarroVik
{
  public class MyUrlSessionDelegate : NSUrlSessionDataDelegate
  {
    private Boolean _isClosed = false;
    public NSMutableData Data { get; set; }
    public NSError Error { get; set; }
    public NSUrlResponse Response { get; set; }
    /// <summary>
    /// Once signalled, the handle is set to null, so any later WaitOne call returns at once.
    /// </summary>
    private ManualResetEvent _waitOne = new ManualResetEvent(false);
    public MyUrlSessionDelegate(int timeOut)
    {
      // NSTimer takes the interval in seconds, so timeOut is treated as seconds here; when the
      // timer fires it releases the waiter even if the task never completes.
      InvokeOnMainThread(() =>
      {
        NSTimer.CreateScheduledTimer(timeOut, (obj) =>
        {
          close();
        });
      });
    }
    public void WaitOne()
    {
      _waitOne?.WaitOne();
    }
    public void WaitOne(int timeOut)
    {
      _waitOne?.WaitOne(timeOut);
    }

    /// <summary>
    /// Releases the waiter without marking the delegate closed, so a later close skips only the
    /// signal step.
    /// </summary>
    public void Cancel()
    {
      if (_waitOne != null)
      {
        _waitOne.Set();
        _waitOne = null;
      }
    }

    /// <summary>
    /// The _isClosed flag makes this run only once, whichever of the timer or completion comes
    /// first.
    /// </summary>
    private void close()
    {
      if (_isClosed)
      {
        return;
      }

      _isClosed = true;
      if (_waitOne != null)
      {
        _waitOne.Set();
        _waitOne = null;
      }
    }

    public override void DidReceiveResponse(NSUrlSession session, NSUrlSessionDataTask dataTask, NSUrlResponse response, Action<NSUrlSessionResponseDisposition> completionHandler)
    {
      Response = response;
      completionHandler(NSUrlSessionResponseDisposition.Allow);
    }

    public override void DidReceiveChallenge(NSUrlSession session, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
    {
      // Only server-trust challenges are checked here; every other kind is left to the system's
      // default handling.
      if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
      {
        var serverTrust = challenge.ProtectionSpace.ServerSecTrust;
        if (validateServerTrust(serverTrust))
        {
          var credential = NSUrlCredential.FromTrust(serverTrust);
          completionHandler(NSUrlSessionAuthChallengeDisposition.UseCredential, credential);
        }
        else
        {
          completionHandler(NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge, null);
        }
      }
      else
      {
        completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
      }
    }

    /// <summary>
    /// Accepts a trust only when evaluation returns Unspecified or Proceed; a null trust or any
    /// other result cancels the challenge.
    /// </summary>
    bool validateServerTrust(SecTrust serverTrust)
    {
      if (serverTrust == null)
      {
        return false;
      }
      var result = serverTrust.Evaluate();
      return result == SecTrustResult.Unspecified || result == SecTrustResult.Proceed;
    }

    /// <summary>
    /// Data arrives in chunks, so the buffer is created on the first chunk and each later chunk is
    /// appended.
    /// </summary>
    public override void DidReceiveData(NSUrlSession session, NSUrlSessionDataTask dataTask, NSData data)
    {
      if (Data == null)
      {
        Data = new NSMutableData();
      }
      Data.AppendData(data);
    }


    /// <summary>
    /// Error is null on success; it is stored before close so it is already set when the waiter
    /// resumes.
    /// </summary>
    public override void DidCompleteWithError(NSUrlSession session, NSUrlSessionTask task, NSError error)
    {
      this.Error = error;
      close();
    }

  }
}
