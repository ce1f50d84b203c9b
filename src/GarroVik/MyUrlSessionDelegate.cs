/*
 * Collects the response, body bytes and error of a URL session task and lets another thread block
 * until the task ends, a timeout elapses, or Cancel is called. A single ManualResetEvent is the
 * shared signal. Completion and the main-thread timer both go through SetTimeOut, which releases
 * waiters once. Server-trust challenges are checked against an SSL policy for the requested host.
 */
using System;
using Foundation;
using System.Threading;
using Intents;
using ObjCRuntime;

namespace GarroVik
{
    public class MyUrlSessionDelegate : NSUrlSessionDataDelegate
    {
        public NSMutableData Data { get; set; }
        public NSError Error { get; set; }
        public NSUrlResponse Response { get; set; }
        private ManualResetEvent ResetEv = null;
        bool _HasTimeOut;

        /// <summary>
        /// The timer is created on the main thread so it is scheduled on that thread's run loop;
        /// timeOut is passed to the timer as seconds.
        /// </summary>
        public MyUrlSessionDelegate(int timeOut)
        {
            ResetEv = new ManualResetEvent(false);
            InvokeOnMainThread(()=> {
                NSTimer.CreateScheduledTimer(timeOut, (obj) =>
                {
                    SetTimeOut();
                });
            });
        }

        /// <summary>
        /// Blocks until the event is set; once Cancel or SetTimeOut has cleared the event, it
        /// returns at once.
        /// </summary>
        public void WaitOne()
        {
            ResetEv?.WaitOne();
        }

        /// <summary>
        /// timeOut here is in milliseconds, unlike the constructor's timer.
        /// </summary>
        public void WaitOne(int timeOut)
        {
            ResetEv?.WaitOne(timeOut);
        }

        public void Cancel()
        {
            if (ResetEv!=null)
            {
                ResetEv.Set();
                ResetEv = null;
            }
        }

        /// <summary>
        /// Guarded by _HasTimeOut, so the timer firing after completion, or completion arriving
        /// after the timer, does nothing the second time.
        /// </summary>
        private void SetTimeOut()
        {
            if (_HasTimeOut)
            {
                return;
            }

            _HasTimeOut = true;

            if (ResetEv!=null)
            {
                ResetEv.Set();
                ResetEv = null;
            }
        }

        public override void DidReceiveResponse(NSUrlSession session, NSUrlSessionDataTask dataTask, NSUrlResponse response, Action<NSUrlSessionResponseDisposition> completionHandler)
        {
            Response = response;
            // Allow keeps the task running so body data arrives in DidReceiveData.
            completionHandler(NSUrlSessionResponseDisposition.Allow);
        }

        public override void DidReceiveChallenge(NSUrlSession session, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            try
            {
                // Server-trust challenges are checked here; other kinds get the default handling.
                if (challenge.ProtectionSpace.AuthenticationMethod.Equals(NSUrlProtectionSpace.AuthenticationMethodServerTrust))
                {
                    Security.SecTrust trust = challenge.ProtectionSpace.ServerSecTrust;
                    string host = challenge.ProtectionSpace.Host;
                    if (this.ValidateCertificateForByTrust(trust, host))
                    {
                        NSUrlCredential credential = NSUrlCredential.FromTrust(trust);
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
            catch (Exception e)
            {
                Serilog.Log.Warning(e,"DidReceiveChallenge exception");
            }
           
        }

        /// <summary>
        /// With a host, the policy checks the certificate chain and that the host name matches it.
        /// Unspecified and Proceed are the two results that count as a pass.
        /// </summary>
        private bool ValidateCertificateForByTrust(Security.SecTrust trust,string host)
        {
            if (trust == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(host))
            {
                trust.SetPolicy(Security.SecPolicy.CreateSslPolicy(true, host));
            }
            var result = trust.Evaluate();
            return result == Security.SecTrustResult.Unspecified || result == Security.SecTrustResult.Proceed;
        }

        public override void DidReceiveData(NSUrlSession session, NSUrlSessionDataTask dataTask, NSData data)
        {
            // Created lazily, so Data stays null when no body bytes arrive.
            if (Data==null)
            {
                Data = new NSMutableData();
            }
            Data.AppendData(data);
        }

        public override void DidCompleteWithError(NSUrlSession session, NSUrlSessionTask task, NSError error)
        {
            // Error is stored before waiters are released, so code after WaitOne sees it; a null
            // error means the task finished without one.
            Error = error;
            SetTimeOut();
        }

    }
}
