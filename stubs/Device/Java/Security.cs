// Stands in for the Java TLS classes PinningHandler and PublicKeyManager use (Java.Security,
// Java.Security.Cert, Javax.Net.Ssl) and for Xamarin.Android.Net.AndroidClientHandler. The
// system trust manager validates a chain with the .NET X509Chain; AndroidClientHandler asks the
// trust managers of the default SSLContext about every server chain.
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using Java.Security.Cert;
using Javax.Net.Ssl;
using DotNetCert = System.Security.Cryptography.X509Certificates.X509Certificate2;
using DotNetChain = System.Security.Cryptography.X509Certificates.X509Chain;

namespace Java.Security
{
    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message) : base(message) { }
    }

    /// <summary>Null stands for the system store everywhere it is passed.</summary>
    public class KeyStore : Java.Lang.Object
    {
    }

    public class SecureRandom : Java.Lang.Object
    {
    }

    public interface IPrincipal
    {
        string Name { get; }
    }
}

namespace Java.Security.Cert
{
    public class CertificateException : Java.Security.GeneralSecurityException
    {
        public CertificateException(string message) : base(message) { }
    }

    public class X509Certificate : Java.Lang.Object
    {
        private sealed class Principal : Java.Security.IPrincipal
        {
            public string Name { get; set; }
        }

        internal DotNetCert Certificate { get; }

        internal X509Certificate(DotNetCert certificate) { Certificate = certificate; }

        public Java.Security.IPrincipal SubjectDN => new Principal { Name = Certificate.Subject };

        public byte[] GetEncoded() => Certificate.RawData;
    }
}

namespace Javax.Net.Ssl
{
    public interface ITrustManager : global::Android.Runtime.IJavaObject
    {
    }

    public interface IKeyManager : global::Android.Runtime.IJavaObject
    {
    }

    public interface IX509TrustManager : ITrustManager
    {
        void CheckClientTrusted(X509Certificate[] chain, string authType);
        void CheckServerTrusted(X509Certificate[] chain, string authType);
        X509Certificate[] GetAcceptedIssuers();
    }

    public class TrustManagerFactory : Java.Lang.Object
    {
        /// <summary>The platform trust manager: the chain must build to a trusted root.</summary>
        private sealed class SystemTrustManager : Java.Lang.Object, IX509TrustManager
        {
            /// <summary>
            /// Accepts every client chain, whereas the Android trust manager rejects client chains
            /// that do not build to a trusted root.
            /// </summary>
            public void CheckClientTrusted(X509Certificate[] chain, string authType) { }

            public void CheckServerTrusted(X509Certificate[] chain, string authType)
            {
                if (chain == null || chain.Length == 0)
                    throw new CertificateException("Empty certificate chain");
                using (var built = new DotNetChain())
                {
                    foreach (var c in chain.Skip(1))
                        built.ChainPolicy.ExtraStore.Add(c.Certificate);
                    if (!built.Build(chain[0].Certificate))
                        throw new CertificateException("Trust anchor for certification path not found.");
                }
            }

            /// <summary>
            /// Empty here; the Android trust manager returns the trusted CA certificates.
            /// </summary>
            public X509Certificate[] GetAcceptedIssuers() => new X509Certificate[0];
        }

        public static string DefaultAlgorithm => "PKIX";

        private ITrustManager[] managers;

        private TrustManagerFactory() { }

        /// <summary>
        /// The algorithm is ignored, while Java throws NoSuchAlgorithmException for an unknown
        /// name.
        /// </summary>
        public static TrustManagerFactory GetInstance(string algorithm) => new TrustManagerFactory();

        /// <summary>
        /// A key store passed here is ignored, while Java uses its certificates as the trust
        /// anchors; every factory gets the platform check.
        /// </summary>
        public void Init(Java.Security.KeyStore keyStore) { managers = new ITrustManager[] { new SystemTrustManager() }; }

        public ITrustManager[] GetTrustManagers() => managers;
    }

    public class SSLSocketFactory : Java.Lang.Object
    {
        internal SSLContext Context { get; }
        internal SSLSocketFactory(SSLContext context) { Context = context; }
    }

    public class SSLContext : Java.Lang.Object
    {
        internal ITrustManager[] TrustManagers { get; private set; }

        private SSLContext() { }

        /// <summary>Connections made without a context of their own use this one.</summary>
        public static SSLContext Default { get; set; }

        public static SSLContext GetInstance(string protocol) => new SSLContext();

        /// <summary>
        /// Key managers and the random source are dropped, so client certificates are never
        /// offered.
        /// </summary>
        public void Init(IKeyManager[] keyManagers, ITrustManager[] trustManagers, Java.Security.SecureRandom random)
        {
            TrustManagers = trustManagers;
        }

        public SSLSocketFactory SocketFactory => new SSLSocketFactory(this);
    }

    public class HttpsURLConnection : Java.Lang.Object
    {
        public static SSLSocketFactory DefaultSSLSocketFactory { get; set; }
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>
    /// An HttpClientHandler whose TLS trust is decided as Android's would be: by the trust managers
    /// of the default SSLContext when one is set, otherwise by the platform check.
    /// </summary>
    public class AndroidClientHandler : HttpClientHandler
    {
        public AndroidClientHandler()
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
            {
                var managers = SSLContext.Default?.TrustManagers;
                if (managers == null)
                    return errors == SslPolicyErrors.None;
                var javaChain = chain.ChainElements.Cast<System.Security.Cryptography.X509Certificates.X509ChainElement>()
                    .Select(e => new X509Certificate(e.Certificate)).ToArray();
                try
                {
                    foreach (var manager in managers.OfType<IX509TrustManager>())
                        manager.CheckServerTrusted(javaChain, "RSA");
                    return true;
                }
                catch (CertificateException)
                {
                    return false;
                }
            };
        }
    }
}
