/*
 * Tests the licence validator and the licence manager against keys signed by an RSA pair made
 * inside the test itself. DoSignWithTestKeyPair builds a key as the base64 payload, a dot, and a
 * base64 SHA-512 PKCS#1 signature, and returns it with the matching PEM public key. The validator
 * test passes that PEM in. A good key must give back its payload, and a changed payload, an extra
 * dot-separated part or an empty string must raise LicenceInvalidException. The manager test never
 * hands it this PEM, so the same key is expected to fail both when saved and when read.
 */
using System.Security.Cryptography;
using System.Text;
using Calredex.Common.Licence;
using Calredex.LicenceValidator;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Xunit;

namespace Calredex.Tests;

public class LicenceTests
{
    /// <summary>
    /// A key pair made here for the test; no key is ever made for the product's own public key.
    /// </summary>
    private static (string key, string publicKey) DoSignWithTestKeyPair(string payload)
    {
        // Each call makes a new 2048-bit pair, so a key from one call does not verify against the
        // public key from another.
        using var rsa = new RSACryptoServiceProvider(2048);
        var writer = new StringWriter();
        var pemWriter = new PemWriter(writer);
        // Passing false exports only the public parameters, which are turned into a BouncyCastle
        // key that PemWriter can write.
        pemWriter.WriteObject(DotNetUtilities.GetRsaPublicKey(rsa.ExportParameters(false)));
        // Flushing puts the full PEM text into the StringWriter before ToString reads it.
        pemWriter.Writer.Flush();
        byte[] payloadBytes = Encoding.UTF8.GetBytes(payload);
        // The signature covers the same UTF-8 bytes that are base64-encoded into the key.
        byte[] signature = rsa.SignData(payloadBytes, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
        return (Convert.ToBase64String(payloadBytes) + "." + Convert.ToBase64String(signature), writer.ToString());
    }

    [Fact]
    public void Validator_accepts_a_signed_key_and_refuses_a_tampered_one()
    {
        var (key, publicKey) = DoSignWithTestKeyPair("20991231|3|user|user@example.com|Perpetual");
        var validator = new LicenceValidator.LicenceValidator();

        Assert.Equal("20991231|3|user|user@example.com|Perpetual", validator.Validate(key, publicKey));

        // Substring from the dot keeps the dot and the original signature, so only the payload
        // differs.
        string tampered = Convert.ToBase64String(Encoding.UTF8.GetBytes("20991231|3|other|user@example.com|Perpetual"))
                          + key.Substring(key.IndexOf('.'));
        Assert.Throws<LicenceInvalidException>(() => validator.Validate(tampered, publicKey));
        Assert.Throws<LicenceInvalidException>(() => validator.Validate(key + ".x", publicKey));
        Assert.Throws<LicenceInvalidException>(() => validator.Validate(string.Empty, publicKey));
    }

    [Fact]
    public void LicenceManager_gives_NoKey_without_a_key_and_Invalid_for_a_key_it_cannot_verify()
    {
        // A fresh temp folder holds no lic.dat, so the manager reports NoKey.
        var folderPath = Directory.CreateTempSubdirectory().FullName;
        var licenceManager = new LicenceManager();
        Assert.Equal(LicenceResult.NoKey, licenceManager.GetLicenceData("3", folderPath).LicenceResult);

        var (key, _) = DoSignWithTestKeyPair("20991231|3|user|user@example.com|Perpetual");
        var saveFolderPath = Path.Combine(folderPath, "save");
        // The key is signed by a pair the manager never sees, so saving must throw and, as the
        // next line checks, leave no lic.dat behind.
        Assert.ThrowsAny<Exception>(() => licenceManager.SaveLicence(key, "3", saveFolderPath));
        Assert.False(File.Exists(Path.Combine(saveFolderPath, "lic.dat")));

        // Writing the file directly skips SaveLicence, so reading finds a key and gives Invalid
        // rather than NoKey.
        File.WriteAllText(Path.Combine(folderPath, "lic.dat"), key);
        Assert.Equal(LicenceResult.Invalid, licenceManager.GetLicenceData("3", folderPath).LicenceResult);
    }
}
