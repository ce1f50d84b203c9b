// Stand-in for macOS (Foundation): the authentication side of URL loading — NSUrlProtectionSpace,
// NSUrlCredential, NSUrlAuthenticationChallenge and its sender. A server-trust challenge carries
// the server's certificate chain as a Security.SecTrust; the sender records the delegate's answer
// for the loader (HttpLoader) that waits on it.
using System;
using System.Threading;
using Security;

namespace Foundation
{
    public enum NSUrlCredentialPersistence : ulong
    {
        None = 0,
        ForSession = 1,
        Permanent = 2,
        Synchronizable = 3,
    }

    [Register("NSURLProtectionSpace", true)]
    public class NSUrlProtectionSpace : NSObject
    {
        public static NSString AuthenticationMethodServerTrust { get; } = new NSString("NSURLAuthenticationMethodServerTrust");
        public static NSString AuthenticationMethodDefault { get; } = new NSString("NSURLAuthenticationMethodDefault");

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
        public string Realm => null;
        public SecTrust ServerSecTrust { get; }
    }

    [Register("NSURLCredential", true)]
    public class NSUrlCredential : NSObject
    {
        NSUrlCredential() { }

        public static NSUrlCredential FromTrust(SecTrust trust) => new NSUrlCredential { Trust = trust };
        public static NSUrlCredential FromUserPasswordPersistance(string user, string password, NSUrlCredentialPersistence persistence)
            => new NSUrlCredential { User = user, Password = password, Persistence = persistence };

        internal SecTrust Trust { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public NSUrlCredentialPersistence Persistence { get; private set; }
        public bool HasPassword => Password != null;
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
        public nint PreviousFailureCount => 0;
        public NSUrlCredential ProposedCredential => null;
        public NSUrlResponse FailureResponse => null;
        public NSError Error => null;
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
        public void PerformDefaultHandling(NSUrlAuthenticationChallenge challenge) => Give(Kind.Default);
        public void RejectProtectionSpaceAndContinue(NSUrlAuthenticationChallenge challenge) => Give(Kind.Default);
    }
}
