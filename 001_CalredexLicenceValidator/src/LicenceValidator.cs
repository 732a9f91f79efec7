/*
 * Checks a licence key made of two Base64 parts, a payload and a signature joined by a dot,
 * against an RSA public key given as PEM text, and returns the payload as UTF-8 text once the
 * signature verifies.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Calredex.LicenceValidator
{
    public class LicenceValidator
    {
        public string Validate(string licenceKey, string publicKey)
        {
            if (string.IsNullOrEmpty(licenceKey))
            {

                throw new LicenceInvalidException("Licence key is empty.");
            }
            string[] segments = licenceKey.Split('.');
            // Exactly one dot is allowed: "a.b.c" splits into three segments and is rejected.
            if (segments.Length != 2)
            {
                throw new LicenceInvalidException("Invalid licence key format.");
            }
            string base64Payload = segments[0];
            string base64Signature = segments[1];
            byte[] payloadBytes = Convert.FromBase64String(base64Payload);
            byte[] signatureBytes = Convert.FromBase64String(base64Signature);
            var publicrsa = RSA.Create();
            publicrsa.ImportFromPem(publicKey.ToString());
            // Verification uses SHA-512 with PKCS#1 v1.5 padding over the raw payload bytes.
            if (!publicrsa.VerifyData(payloadBytes, signatureBytes, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1))
            {
                throw new LicenceInvalidException("Invalid key");
            }
            return Encoding.UTF8.GetString(payloadBytes);
        }
    }
}
