// Stand-in for macOS (Foundation): NSUrlSession, its configuration, data tasks and delegates. A
// task loads on a pool thread (HttpLoader); the delegate is called on the session's delegate queue
// (a serial queue of its own when none is given), and the loader waits for the completion handlers
// of the response and challenge calls, as macOS does.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation
{
    public enum NSUrlSessionAuthChallengeDisposition : long
    {
        UseCredential = 0,
        PerformDefaultHandling = 1,
        CancelAuthenticationChallenge = 2,
        RejectProtectionSpace = 3,
    }

    public enum NSUrlSessionResponseDisposition : long
    {
        Cancel = 0,
        Allow = 1,
        BecomeDownload = 2,
        BecomeStream = 3,
    }

    public enum NSUrlSessionTaskState : long
    {
        Running = 0,
        Suspended = 1,
        Canceling = 2,
        Completed = 3,
    }

    public interface INSUrlSessionDelegate : INativeObject { }

    [Register("NSURLSessionDelegate", false)]
    public class NSUrlSessionDelegate : NSObject, INSUrlSessionDelegate
    {
        public virtual void DidReceiveChallenge(NSUrlSession session, NSUrlAuthenticationChallenge challenge,
            Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
            => completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
    }

    [Register("NSURLSessionTaskDelegate", false)]
    public class NSUrlSessionTaskDelegate : NSUrlSessionDelegate
    {
        public virtual void DidReceiveChallenge(NSUrlSession session, NSUrlSessionTask task, NSUrlAuthenticationChallenge challenge,
            Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
            => completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
        public virtual void DidCompleteWithError(NSUrlSession session, NSUrlSessionTask task, NSError error) { }
    }

    [Register("NSURLSessionDataDelegate", false)]
    public class NSUrlSessionDataDelegate : NSUrlSessionTaskDelegate
    {
        public virtual void DidReceiveResponse(NSUrlSession session, NSUrlSessionDataTask dataTask, NSUrlResponse response,
            Action<NSUrlSessionResponseDisposition> completionHandler) => completionHandler(NSUrlSessionResponseDisposition.Allow);
        public virtual void DidReceiveData(NSUrlSession session, NSUrlSessionDataTask dataTask, NSData data) { }
    }

    [Register("NSURLSessionConfiguration", true)]
    public class NSUrlSessionConfiguration : NSObject
    {
        NSUrlSessionConfiguration() { }

        public static NSUrlSessionConfiguration DefaultSessionConfiguration => new NSUrlSessionConfiguration();

        public double TimeoutIntervalForRequest { get; set; } = 60;
    }

    [Register("NSURLSession", true)]
    public class NSUrlSession : NSObject
    {

        NSUrlSession(NSUrlSessionConfiguration configuration, INSUrlSessionDelegate sessionDelegate, NSOperationQueue delegateQueue)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            Delegate = sessionDelegate;
            DelegateQueue = delegateQueue ?? NSOperationQueue.Serial();
        }

        public static NSUrlSession FromConfiguration(NSUrlSessionConfiguration configuration, INSUrlSessionDelegate sessionDelegate, NSOperationQueue delegateQueue)
            => new NSUrlSession(configuration, sessionDelegate, delegateQueue);

        public NSUrlSessionConfiguration Configuration { get; }
        public INSUrlSessionDelegate Delegate { get; }
        public NSOperationQueue DelegateQueue { get; }

        public NSUrlSessionDataTask CreateDataTask(NSUrlRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            return new NSUrlSessionDataTask(this, Prepare(request));
        }

        /// <summary>The request with the configuration's timeout when it has the default one.</summary>
        NSUrlRequest Prepare(NSUrlRequest request)
        {
            var r = (NSMutableUrlRequest)request.MutableCopy();
            if (request.TimeoutInterval == 60) r.TimeoutInterval = Configuration.TimeoutIntervalForRequest;
            return r;
        }
    }

    [Register("NSURLSessionTask", true)]
    public class NSUrlSessionTask : NSObject
    {
        internal readonly NSUrlSession session;
        internal readonly CancellationTokenSource cancel = new CancellationTokenSource();
        int resumed;

        internal NSUrlSessionTask(NSUrlSession session, NSUrlRequest request)
        {
            this.session = session;
            OriginalRequest = request;
        }

        public NSUrlRequest OriginalRequest { get; }
        public NSUrlResponse Response { get; internal set; }
        public NSError Error { get; internal set; }
        public NSUrlSessionTaskState State { get; internal set; } = NSUrlSessionTaskState.Suspended;

        /// <summary>Starts the task (the first time; a task cannot be restarted).</summary>
        public void Resume()
        {
            if (State != NSUrlSessionTaskState.Suspended || Interlocked.Exchange(ref resumed, 1) != 0) return;
            State = NSUrlSessionTaskState.Running;
            var sink = new Sink(this);
            Task.Run(() => HttpLoader.Run(OriginalRequest, sink, cancel.Token));
        }

        public void Cancel()
        {
            if (State == NSUrlSessionTaskState.Completed) return;
            State = NSUrlSessionTaskState.Canceling;
            cancel.Cancel();
            if (Volatile.Read(ref resumed) == 0) new Sink(this).Finished(NSError.Make(NSError.NSUrlErrorDomain, -999, "cancelled"));
        }

        static bool Overrides(object d, string name, int parameters)
        {
            foreach (var m in d?.GetType().GetMethods() ?? new System.Reflection.MethodInfo[0])
                if (m.Name == name && m.GetParameters().Length == parameters && m.DeclaringType != m.GetBaseDefinition().DeclaringType) return true;
            return false;
        }

        /// <summary>Reports to the session's delegate on its queue.</summary>
        sealed class Sink : HttpLoader.Sink
        {
            readonly NSUrlSessionTask t;
            int finished;
            NSUrlSessionDelegate D => t.session.Delegate as NSUrlSessionDelegate;
            NSUrlSessionTaskDelegate TD => t.session.Delegate as NSUrlSessionTaskDelegate;
            NSUrlSessionDataDelegate DD => t.session.Delegate as NSUrlSessionDataDelegate;

            public Sink(NSUrlSessionTask task) { t = task; }

            void Post(Action call) => t.session.DelegateQueue.AddOperation(call);

            /// <summary>Calls the delegate with a completion handler and waits for its answer.</summary>
            T Ask<T>(Action<Action<T>> call, T otherwise)
            {
                var answer = new TaskCompletionSource<T>();
                Post(() => call(v => answer.TrySetResult(v)));
                try { answer.Task.Wait(t.cancel.Token); return answer.Task.Result; }
                catch (OperationCanceledException) { return otherwise; }
            }

            public override NSUrlRequest WillRedirect(NSUrlRequest newRequest, NSHttpUrlResponse redirectResponse)
            {
                return newRequest;
            }

            public override ChallengeAnswer.Kind Challenge(NSUrlAuthenticationChallenge challenge, ChallengeAnswer answer)
            {
                Action<Action<(NSUrlSessionAuthChallengeDisposition, NSUrlCredential)>> call;
                var td = TD;
                var d = D;
                if (td != null && Overrides(td, nameof(NSUrlSessionTaskDelegate.DidReceiveChallenge), 4))
                    call = h => td.DidReceiveChallenge(t.session, t, challenge, (disp, cred) => h((disp, cred)));
                else if (d != null && Overrides(d, nameof(NSUrlSessionDelegate.DidReceiveChallenge), 3))
                    call = h => d.DidReceiveChallenge(t.session, challenge, (disp, cred) => h((disp, cred)));
                else
                    return ChallengeAnswer.Kind.Default;
                var (disposition, credential) = Ask(call, (NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge, (NSUrlCredential)null));
                switch (disposition)
                {
                    case NSUrlSessionAuthChallengeDisposition.UseCredential:
                        return credential?.Trust != null ? ChallengeAnswer.Kind.Accept : ChallengeAnswer.Kind.Default;
                    case NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge:
                        return ChallengeAnswer.Kind.Cancel;
                    default:
                        return ChallengeAnswer.Kind.Default;
                }
            }

            public override bool Response(NSUrlResponse response)
            {
                t.Response = response;
                var dd = DD;
                if (dd == null || !(t is NSUrlSessionDataTask dt)) return true;
                return Ask<NSUrlSessionResponseDisposition>(h => dd.DidReceiveResponse(t.session, dt, response, h), NSUrlSessionResponseDisposition.Cancel)
                       == NSUrlSessionResponseDisposition.Allow;
            }

            public override void Data(NSData data)
            {
                var dd = DD;
                if (dd != null && t is NSUrlSessionDataTask dt) Post(() => dd.DidReceiveData(t.session, dt, data));
            }

            public override void Finished(NSError error)
            {
                if (Interlocked.Exchange(ref finished, 1) != 0) return;
                t.Error = error;
                t.State = NSUrlSessionTaskState.Completed;
                var td = TD;
                if (td != null) Post(() => td.DidCompleteWithError(t.session, t, error));
            }
        }
    }

    [Register("NSURLSessionDataTask", true)]
    public class NSUrlSessionDataTask : NSUrlSessionTask
    {
        internal NSUrlSessionDataTask(NSUrlSession session, NSUrlRequest request) : base(session, request) { }
    }
}
