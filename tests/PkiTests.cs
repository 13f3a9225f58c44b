/*
 * Checks certificate signing through PKIWeb.API.pki_SignCert. MakeCsr builds a PKCS#10 request for
 * a fresh 256-bit EC key pair, signed with SHA-256 ECDSA under the given subject. A valid request
 * must yield a certificate with that subject and the expected issuer. Three bytes that are not a
 * CSR must yield RETURN_CODE_FAIL, an <ErrorCode> reply and no certificate.
 */
using System.Security.Cryptography.X509Certificates;
using IDTechSDK;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Xunit;

namespace IDTechSDK.Tests
{
public class PkiTests
{
    /// <summary>
    /// Each call creates a new key pair, so every request carries its own public key; the caller
    /// chooses only the subject.
    /// </summary>
    static byte[] MakeCsr(string subject)
    {
        var g = new ECKeyPairGenerator();
        g.Init(new KeyGenerationParameters(new SecureRandom(), 256));
        AsymmetricCipherKeyPair key = g.GenerateKeyPair();
        return new Pkcs10CertificationRequest("SHA256WITHECDSA", new X509Name(subject), key.Public, null, key.Private).GetEncoded();
    }

    // A device CSR is signed into a certificate through the CertService stand-in.
    [Fact]
    public void SignCert_IssuesDeviceCertificate()
    {
        byte[] cert = null; string[] list = null, values = null; string response = "";
        RETURN_CODE rc = PKIWeb.API.pki_SignCert(true, MakeCsr("CN=PKI18TEST"), "PKI18TEST", ref cert, ref list, ref values, ref response);
        Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, rc);
        var x = new X509Certificate2(cert);
        Assert.Equal("CN=PKI18TEST", x.Subject);
        Assert.Equal("CN=Stand-in PKI CA", x.Issuer);
    }

    [Fact]
    public void SignCert_RefusesDataThatIsNotACsr()
    {
        byte[] cert = null; string[] list = null, values = null; string response = "";
        RETURN_CODE rc = PKIWeb.API.pki_SignCert(true, new byte[] { 0x12, 0x34, 0x56 }, "PKI18TEST", ref cert, ref list, ref values, ref response);
        Assert.Equal(RETURN_CODE.RETURN_CODE_FAIL, rc);
        Assert.Contains("<ErrorCode>", response);
        Assert.Null(cert);
    }
}
}
