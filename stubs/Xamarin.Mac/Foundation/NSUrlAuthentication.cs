// Stand-in for macOS (Foundation): the authentication side of URL loading — NSUrlProtectionSpace,
// NSUrlCredential, NSUrlAuthenticationChallenge and its sender. A server-trust challenge carries
// the server's certificate chain as a Security.SecTrust; the sender records the delegate's answer
// for the loader (HttpLoader) that waits on it.
using System;
using System.Threading;
using Security;

namespace Foundation
{
    [Register("NSURLProtectionSpace", true)]
    public class NSUrlProtectionSpace : NSObject
    {
        public static NSString AuthenticationMethodServerTrust { get; } = new NSString("NSURLAuthenticationMethodServerTrust");

        internal NSUrlProtectionSpace(string host, nint port, string protocol, string method, SecTrust trust)
        {
            Host = host;
            Port = port;
            Protocol = protocol;
            AuthenticationMethod = method;
            ServerSecTrust = trust;
        }

        public string Host { get; }
        public nint Port { get; }
        public string Protocol { get; }
        public string AuthenticationMethod { get; }
        public SecTrust ServerSecTrust { get; }
    }

    [Register("NSURLCredential", true)]
    public class NSUrlCredential : NSObject
    {
        NSUrlCredential() { }

        public static NSUrlCredential FromTrust(SecTrust trust) => new NSUrlCredential { Trust = trust };
        internal SecTrust Trust { get; private set; }
    }

    public interface INSUrlAuthenticationChallengeSender : INativeObject
    {
        void UseCredential(NSUrlCredential credential, NSUrlAuthenticationChallenge challenge);
        void ContinueWithoutCredential(NSUrlAuthenticationChallenge challenge);
        void CancelAuthenticationChallenge(NSUrlAuthenticationChallenge challenge);
    }

    [Register("NSURLAuthenticationChallenge", true)]
    public class NSUrlAuthenticationChallenge : NSObject
    {
        internal NSUrlAuthenticationChallenge(NSUrlProtectionSpace space, INSUrlAuthenticationChallengeSender sender)
        {
            ProtectionSpace = space;
            Sender = sender;
        }

        public NSUrlProtectionSpace ProtectionSpace { get; }
        public INSUrlAuthenticationChallengeSender Sender { get; }
    }

    /// <summary>The answer to a server-trust challenge, given once (by the delegate, its completion
    /// handler, or the loader's default handling).</summary>
    internal sealed class ChallengeAnswer : NSObject, INSUrlAuthenticationChallengeSender
    {
        internal enum Kind { None, Accept, Default, Cancel }

        readonly ManualResetEventSlim given = new ManualResetEventSlim(false);
        Kind kind;

        public Kind Wait(TimeSpan timeout) => given.Wait(timeout) ? kind : Kind.Cancel;

        public void Give(Kind k)
        {
            lock (given) { if (given.IsSet) return; kind = k; given.Set(); }
        }

        public void UseCredential(NSUrlCredential credential, NSUrlAuthenticationChallenge challenge)
            => Give(credential?.Trust != null ? Kind.Accept : Kind.Default);
        public void ContinueWithoutCredential(NSUrlAuthenticationChallenge challenge) => Give(Kind.Default);
        public void CancelAuthenticationChallenge(NSUrlAuthenticationChallenge challenge) => Give(Kind.Cancel);
    }
}
