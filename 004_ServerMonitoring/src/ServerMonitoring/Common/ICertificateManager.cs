/*
 * Exposes one X509 certificate that can be created with its key pair for signing under a subject
 * name, then deleted.
 */
using System.Security.Cryptography.X509Certificates;

namespace ServerMonitoring.Common
{
    public interface ICertificateManager
    {
        X509Certificate2 Certificate { get; }
        void GenerateKeyPairAndCertificateForSigning(string subjectName);
        void DeleteCertificate();
    }
}
