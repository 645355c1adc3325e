/*
 * Builds an HTTP handler whose construction installs a process-wide TLS context that checks
 * servers through PublicKeyManager. Setting SSLContext.Default and the default HttpsURLConnection
 * socket factory affects every later connection that uses those defaults, not only this handler.
 */
using Android.Util;
using Java.Security;
using Java.Security.Cert;
using Javax.Net.Ssl;
using Xamarin.Android.Net;

namespace TorvaNia.Droid
{
    public class PinningHandler : AndroidClientHandler
    {
        public PinningHandler() {
            Initialize();
        }

        private void Initialize()
        {
            var algorithm = TrustManagerFactory.DefaultAlgorithm;
            var trustManageFactory = TrustManagerFactory.GetInstance(algorithm);
            trustManageFactory.Init((KeyStore)null);

            var publicKeyManager = new ITrustManager[] { new PublicKeyManager()};

            var sslContext = SSLContext.GetInstance("TLS");
            sslContext.Init(null, publicKeyManager, null);
            SSLContext.Default = sslContext;
            HttpsURLConnection.DefaultSSLSocketFactory = sslContext.SocketFactory;
        }

     }
}
