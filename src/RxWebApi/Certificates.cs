using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// The public keys the API server may present when public key pinning is on
    /// (AppConfigs.EnablePublicKeyPinning), each as the base64 SHA-256 hash of its
    /// SubjectPublicKeyInfo. The configured API URLs are plain HTTP, so none are pinned and a pinned
    /// check refuses every certificate.
    /// </summary>
    public static class Certificates
    {
        public static readonly string[] PinnedPublicKeys = new string[0];

        /// <summary>
        /// True when the public key of the DER-encoded certificate is one of the pinned keys.
        /// </summary>
        public static bool ValidatePublicKey(byte[] encodedCertificate)
        {
            using (var certificate = X509CertificateLoader.LoadCertificate(encodedCertificate))
            {
                byte[] keyHash = SHA256.HashData(certificate.PublicKey.ExportSubjectPublicKeyInfo());
                return PinnedPublicKeys.Contains(Convert.ToBase64String(keyHash));
            }
        }
    }
}
