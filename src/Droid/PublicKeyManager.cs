/*
 * Checks server certificates against the system trust store first. When pinning is enabled, it
 * also checks the first two certificates of the chain with Certificates.ValidatePublicKey, but
 * only when the leaf's subject name contains the API base domain.
 */
using System;
using Android.Runtime;
using Java.Security;
using Java.Security.Cert;
using Javax.Net.Ssl;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;

namespace TorvaNia.Droid
{
    public class PublicKeyManager : Java.Lang.Object, IX509TrustManager
    {
        /// <summary>
        /// Cached across instances after the first successful lookup. A null result is not cached,
        /// so the lookup repeats next time.
        /// </summary>
        private static IX509TrustManager systemTrustManager;

        private static IX509TrustManager GetSystemTrustManager()
        {
            if (systemTrustManager != null)
                return systemTrustManager;

            var factory = TrustManagerFactory.GetInstance(TrustManagerFactory.DefaultAlgorithm);
            factory.Init((KeyStore)null);
            foreach (var manager in factory.GetTrustManagers())
            {
                try
                {
                    // Takes the first trust manager that casts to the X509 interface.
                    systemTrustManager = manager.JavaCast<IX509TrustManager>();
                    return systemTrustManager;
                }
                catch (InvalidCastException)
                {
                }
            }
            return null;
        }

        public void CheckClientTrusted(X509Certificate[] chain, string authType)
        {
        }

        public void CheckServerTrusted(X509Certificate[] chain, string authType)
        {
            // If the system check fails it throws, and no pin is checked.
            GetSystemTrustManager()?.CheckServerTrusted(chain, authType);

            if (AppConfigs.EnablePublicKeyPinning) { 
                if (chain.Length == 0)
                    throw new CertificateException("Invalid certificate");

                string baseUrlDomain = WebApi.GetBaseUrlDomain();
                // Certificates for other hosts pass on the system check alone.
                if (!chain[0].SubjectDN.Name.Contains(baseUrlDomain))
                    return;

                // At most two certificates are checked: a chain of three checks indexes 0 and 1,
                // and a chain of one checks only index 0.
                int maxDepth = chain.Length;
                if (maxDepth > 2)
                    maxDepth = 2; // never go lower than depth 2 up 

                for (int i = 0; i < maxDepth; i++)
                {
                    {
                        if (!Certificates.ValidatePublicKey(chain[i].GetEncoded()))
                        {
                            throw new CertificateException("Invalid certificate");
                        }
                    }
                }
            }
        }

        public X509Certificate[] GetAcceptedIssuers()
        {
            return null;
        }

       
    }
}
