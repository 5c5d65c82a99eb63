/*
 * Signs a text message with a certificate's RSA private key and checks signatures against its
 * public key, returning and accepting each signature as Base64 text. SignedMessage holds a message
 * and its signature side by side as strings. Signing encodes the message as UTF-8 once, in its
 * constructor, and both GetSignature and Verify work on those same bytes.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using log4net;
using Newtonsoft.Json;

namespace ServerMonitoring.Common
{
    public class SignedMessage
    {
        public string Message
        {
            get => message;
            set => message = value;
        }

        private string message;

        public string Signature
        {
            get => signature;
            set => signature = value;
        }

        private string signature;
    }

    public class Signing
    {
        private readonly X509Certificate2 certificate;
        /// <summary>
        /// Fixed at construction, so an instance can only sign or verify the one message it was
        /// built with.
        /// </summary>
        private readonly byte[] messageBytes;

        public Signing(X509Certificate2 certificate, string message)
        {
            this.certificate = certificate;
            messageBytes = Encoding.UTF8.GetBytes(message);
        }

        public string GetSignature()
        {
            using (var rsa = certificate.GetRSAPrivateKey())
            {
                // Uses SHA-1 with PKCS#1 v1.5 padding. Verify must use the same hash and
                // padding, or every check fails.
                return Convert.ToBase64String(rsa.SignData(messageBytes, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            }
        }

        internal bool Verify(string signature)
        {
            // Malformed Base64 makes Convert.FromBase64String throw a FormatException before any
            // key is read.
            byte[] signatureBytes = Convert.FromBase64String(signature);
            using (var rsa = certificate.GetRSAPublicKey())
            {
                return rsa.VerifyData(messageBytes, signatureBytes, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
