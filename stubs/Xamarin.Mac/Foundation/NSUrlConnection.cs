// Stand-in for macOS (Foundation): NSUrlConnection and its delegates. A connection loads on a pool
// thread (HttpLoader) and delivers the delegate's calls on the run loop of the thread that started
// it, as macOS does: a connection started on a thread that does not run its loop gets no calls
// until that loop runs.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation
{
    public interface INSUrlConnectionDelegate : INativeObject { }
    public interface INSUrlConnectionDataDelegate : INSUrlConnectionDelegate { }

    [Register("NSURLConnectionDelegate", false)]
    public class NSUrlConnectionDelegate : NSObject, INSUrlConnectionDelegate
    {
        public virtual void FailedWithError(NSUrlConnection connection, NSError error) { }
        public virtual void WillSendRequestForAuthenticationChallenge(NSUrlConnection connection, NSUrlAuthenticationChallenge challenge) { }
        public virtual bool CanAuthenticateAgainstProtectionSpace(NSUrlConnection connection, NSUrlProtectionSpace protectionSpace) => false;
        public virtual void ReceivedAuthenticationChallenge(NSUrlConnection connection, NSUrlAuthenticationChallenge challenge) { }
    }

    [Register("NSURLConnectionDataDelegate", false)]
    public class NSUrlConnectionDataDelegate : NSUrlConnectionDelegate, INSUrlConnectionDataDelegate
    {
        public virtual NSUrlRequest WillSendRequest(NSUrlConnection connection, NSUrlRequest request, NSUrlResponse response) => request;
        public virtual void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response) { }
        public virtual void ReceivedData(NSUrlConnection connection, NSData data) { }
        public virtual void SentBodyData(NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite) { }
        public virtual void FinishedLoading(NSUrlConnection connection) { }
    }

    [Register("NSURLConnection", true)]
    public class NSUrlConnection : NSObject
    {
        readonly NSUrlRequest request;
        readonly INSUrlConnectionDelegate del;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        RunLoopCore loop;
        int started;

        public NSUrlConnection(NSUrlRequest request, INSUrlConnectionDelegate connectionDelegate) : this(request, connectionDelegate, true) { }

        public NSUrlConnection(NSUrlRequest request, INSUrlConnectionDelegate connectionDelegate, bool startImmediately)
        {
            this.request = (NSUrlRequest)(request ?? throw new ArgumentNullException(nameof(request))).Copy();
            del = connectionDelegate;
            if (startImmediately) Start();
        }

        public static NSUrlConnection FromRequest(NSUrlRequest request, INSUrlConnectionDelegate connectionDelegate)
            => new NSUrlConnection(request, connectionDelegate);

        /// <summary>Starts loading (once; later calls do nothing).</summary>
        public void Start()
        {
            if (Interlocked.Exchange(ref started, 1) != 0) return;
            loop = RunLoopCore.Current;
            loop.AddSource();
            var sink = new Sink(this);
            Task.Run(() => HttpLoader.Run(request, sink, cancel.Token));
        }

        /// <summary>Stops loading; the delegate gets no further calls.</summary>
        public void Cancel()
        {
            if (cancel.IsCancellationRequested) return;
            cancel.Cancel();
            if (Volatile.Read(ref started) != 0) loop.RemoveSource();
        }

        /// <summary>Loads on the calling thread; no delegate, so server trust is judged by the system.</summary>
        public static NSData SendSynchronousRequest(NSUrlRequest request, out NSUrlResponse response, out NSError error)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var sink = new SyncSink();
            HttpLoader.Run(request, sink, CancellationToken.None);
            response = sink.error == null ? sink.response : null;
            error = sink.error;
            return sink.error == null ? sink.data : null;
        }

        sealed class SyncSink : HttpLoader.Sink
        {
            public NSUrlResponse response;
            public NSMutableData data = new NSMutableData();
            public NSError error;
            public override bool Response(NSUrlResponse r) { response = r; data = new NSMutableData(); return true; }
            public override void Data(NSData d) => data.AppendData(d);
            public override void Finished(NSError e) => error = e;
        }

        static bool Overrides(object d, string name)
        {
            var m = d?.GetType().GetMethod(name);
            return m != null && m.DeclaringType != m.GetBaseDefinition().DeclaringType;
        }

        /// <summary>Reports to the delegate on the connection's run loop.</summary>
        sealed class Sink : HttpLoader.Sink
        {
            readonly NSUrlConnection c;
            NSUrlConnectionDelegate D => c.del as NSUrlConnectionDelegate;
            NSUrlConnectionDataDelegate DD => c.del as NSUrlConnectionDataDelegate;

            public Sink(NSUrlConnection c) { this.c = c; }

            void Post(Action<NSUrlConnection> call)
            {
                c.loop.Post(() => { if (!c.cancel.IsCancellationRequested) call(c); });
            }

            T Ask<T>(Func<T> question, T otherwise)
            {
                var answer = new TaskCompletionSource<T>();
                c.loop.Post(() =>
                {
                    try { answer.TrySetResult(c.cancel.IsCancellationRequested ? otherwise : question()); }
                    catch (Exception e) { answer.TrySetException(e); throw; }
                });
                try { return answer.Task.Wait(Timeout.Infinite, c.cancel.Token) ? answer.Task.Result : otherwise; }
                catch (OperationCanceledException) { return otherwise; }
            }

            public override NSUrlRequest WillRedirect(NSUrlRequest newRequest, NSHttpUrlResponse redirectResponse)
            {
                return DD != null && Overrides(DD, nameof(NSUrlConnectionDataDelegate.WillSendRequest))
                    ? Ask(() => DD.WillSendRequest(c, newRequest, redirectResponse), null) : newRequest;
            }

            public override ChallengeAnswer.Kind Challenge(NSUrlAuthenticationChallenge challenge, ChallengeAnswer answer)
            {
                var d = D;
                if (d != null && Overrides(d, nameof(NSUrlConnectionDelegate.WillSendRequestForAuthenticationChallenge)))
                    Post(x => d.WillSendRequestForAuthenticationChallenge(x, challenge));
                else if (d != null && Overrides(d, nameof(NSUrlConnectionDelegate.CanAuthenticateAgainstProtectionSpace)))
                    Post(x =>
                    {
                        if (d.CanAuthenticateAgainstProtectionSpace(x, challenge.ProtectionSpace)) d.ReceivedAuthenticationChallenge(x, challenge);
                        else answer.Give(ChallengeAnswer.Kind.Default);
                    });
                else
                    return ChallengeAnswer.Kind.Default;
                var wait = c.request.TimeoutInterval > 0 ? TimeSpan.FromSeconds(Math.Min(c.request.TimeoutInterval, 86400)) : TimeSpan.FromDays(1);
                return answer.Wait(wait);
            }

            public override void SentBody(long written, long total, long expected)
                => Post(x => DD?.SentBodyData(x, (nint)written, (nint)total, (nint)expected));

            public override bool Response(NSUrlResponse response)
            {
                Post(x => DD?.ReceivedResponse(x, response));
                return true;
            }

            public override void Data(NSData data) => Post(x => DD?.ReceivedData(x, data));

            public override void Finished(NSError error)
            {
                c.loop.Post(() =>
                {
                    if (c.cancel.IsCancellationRequested) return;
                    c.loop.RemoveSource();
                    c.cancel.Cancel();
                    if (error != null) D?.FailedWithError(c, error);
                    else DD?.FinishedLoading(c);
                });
            }
        }
    }
}
