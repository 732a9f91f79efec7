/*
 * Gives RSA on net48 an ImportFromPem that reads the PEM text with BouncyCastle and imports the
 * key's parameters.
 */
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Calredex.LicenceValidator
{
    /// <summary>
    /// Members of newer .NET that net48 lacks.
    /// </summary>
    internal static class NetFrameworkExtensions
    {
        extension(RSA rsa)
        {
            public void ImportFromPem(string input)
            {
                // The PEM must hold one RSA key that PemReader returns as RsaKeyParameters; any
                // other object makes the cast throw.
                var key = (RsaKeyParameters)new PemReader(new StringReader(input)).ReadObject();
                rsa.ImportParameters(DotNetUtilities.ToRSAParameters(key));
            }
        }
    }
}
