/*
 * Creates, loads and deletes the agent's certificate file. Certificate loads the file lazily and
 * caches it, and both the create and the delete method clear the cache so the next read sees the
 * file as it now is.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ServerMonitoringAgent.Linux;

/// <summary>
/// Owns the agent's signing certificate: an RSA key pair in a self-signed certificate, kept as a
/// PKCS#12 file beside agentconfig.json.
/// </summary>
internal static class CertificateManager
{
    internal const string FileName = "agentcertificate.pfx";

    private static X509Certificate2 certificate;

    internal static X509Certificate2 Certificate
    {
        get
        {
            if (certificate == null && File.Exists(FileName))
            {
                // Exportable lets the private key be exported again, and the null password matches
                // the passwordless Export below.
                certificate = X509CertificateLoader.LoadPkcs12FromFile(FileName, null, X509KeyStorageFlags.Exportable);
            }

            return certificate;
        }
    }

    internal static void GenerateKeyPairAndCertificateForSigning(string subjectName)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Starting one day in the past keeps the certificate valid on a clock that runs a little
        // behind; it stays valid for twenty years.
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(20));
        File.WriteAllBytes(FileName, created.Export(X509ContentType.Pkcs12));
        certificate = null;
    }

    internal static void DeleteCertificate()
    {
        File.Delete(FileName);
        certificate = null;
    }
}
