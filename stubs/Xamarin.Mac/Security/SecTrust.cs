// Stand-in for macOS (Security): SecTrust over the server's .NET certificate chain. Evaluate()
// answers as macOS does for a server: Unspecified when the chain is trusted and the name matches
// the policy's host, RecoverableTrustFailure otherwise.
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Security
{
    public enum SecTrustResult
    {
        Invalid = 0,
        Proceed = 1,
        Confirm = 2,
        Deny = 3,
        Unspecified = 4,
        RecoverableTrustFailure = 5,
        FatalTrustFailure = 6,
        ResultOtherError = 7,
    }

    public class SecPolicy : Foundation.INativeObject, IDisposable
    {
        SecPolicy(string host) { Host = host; }

        internal string Host { get; }
        public IntPtr Handle => IntPtr.Zero;

        /// <summary>An SSL policy; for a server, the certificate must name the host.</summary>
        public static SecPolicy CreateSslPolicy(bool server, string hostName) => new SecPolicy(server ? hostName : null);

        public void Dispose() { }
    }

    public class SecTrust : Foundation.INativeObject, IDisposable
    {
        readonly X509Certificate2 certificate;
        readonly bool chainTrusted;
        string host;

        internal SecTrust(X509Certificate certificate, SslPolicyErrors errors, string host)
        {
            this.certificate = certificate == null ? null : new X509Certificate2(certificate);
            chainTrusted = certificate != null && (errors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None;
            this.host = host;
        }

        public IntPtr Handle => IntPtr.Zero;
        public nint Count => certificate == null ? 0 : 1;

        public void SetPolicy(SecPolicy policy) { host = policy?.Host; }

        public SecTrustResult Evaluate()
        {
            if (certificate == null) return SecTrustResult.Invalid;
            return chainTrusted && (host == null || Names(certificate).Any(n => Matches(n, host)))
                ? SecTrustResult.Unspecified : SecTrustResult.RecoverableTrustFailure;
        }

        static System.Collections.Generic.IEnumerable<string> Names(X509Certificate2 c)
        {
            var san = c.Extensions["2.5.29.17"];
            if (san != null)
                foreach (var line in san.Format(true).Split(new[] { '\n', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = line.IndexOfAny(new[] { '=', ':' });
                    if (eq > 0 && line.Substring(0, eq).Trim().StartsWith("DNS", StringComparison.OrdinalIgnoreCase))
                        yield return line.Substring(eq + 1).Trim();
                }
            yield return c.GetNameInfo(X509NameType.DnsName, false);
        }

        static bool Matches(string pattern, string host)
        {
            if (string.IsNullOrEmpty(pattern)) return false;
            if (pattern.StartsWith("*.", StringComparison.Ordinal))
            {
                int dot = host.IndexOf('.');
                return dot > 0 && string.Equals(pattern.Substring(1), host.Substring(dot), StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(pattern, host, StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose() { }
    }
}
