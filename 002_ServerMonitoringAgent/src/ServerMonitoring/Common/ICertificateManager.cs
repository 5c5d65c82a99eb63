using System.Security.Cryptography.X509Certificates;

namespace ServerMonitoring.Common
{
    /// <summary>
    /// Abstraction for creating and removing the certificate that carries the public half of a
    /// signing key pair.
    /// </summary>
    public interface ICertificateManager
    {
        X509Certificate2 Certificate { get; }

        /// <summary>
        /// Generate a RSA key pair and an X509 certificate to use as a store for public key part of the key pair
        /// </summary>
        public void GenerateKeyPairAndCertificateForSigning(string subjectName);

        /// <summary>
        /// Deletes the underlying certificate file and clears the reference to it
        /// </summary>
        public void DeleteCertificate();
    }
}
