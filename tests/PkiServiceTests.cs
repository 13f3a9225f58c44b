/*
 * Calls the PKI web-service entry points against services reached through configured URLs. They
 * sign a manufacturing command, list a device's issued certificates, log a user in, and run the
 * 3DES text cipher used on user names. Each reply comes back as text in the ref response argument;
 * the tests parse PKCS#7 with BouncyCastle or look for error markers. One test swaps the static
 * SiteGlobal.AuthServiceURL and restores it in finally, so the other tests still reach the auth
 * service.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IDTechSDK;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Xunit;

namespace IDTechSDK.Tests
{
// PKI web-service entries against the CertService / AuthService stand-ins.
public class PkiServiceTests
{
    // The signed content is nonce | hex(serial) | command | subcommand | data.
    [Fact]
    public void SignMFGCommand_SignsNonceSerialAndCommand()
    {
        string response = "";
        // Tracing the expected bytes 01020304 4142 88B2 01 55 gives: the nonce, the ASCII bytes of
        // "AB", the bytes 88 B2, the byte 01, then the data byte 55.
        RETURN_CODE rc = PKIWeb.API.pki_SignMFGCommand(true, new byte[] { 1, 2, 3, 4 }, new byte[] { 0x88, 0xB2 }, new byte[] { 0x01 },
            "AB", new byte[] { 0x55 }, ref response);
        Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, rc);
        // Once the PEM markers are stripped, what is left is base64 of the DER-encoded CMS
        // SignedData.
        string b64 = response.Replace("-----BEGIN PKCS7-----", "").Replace("-----END PKCS7-----", "");
        var signed = new CmsSignedData(Convert.FromBase64String(b64));
        var content = new System.IO.MemoryStream();
        // SignedContent is the encapsulated content, so writing it out gives exactly the bytes
        // that were signed.
        signed.SignedContent.Write(content);
        Assert.Equal("01020304414288B20155", BitConverter.ToString(content.ToArray()).Replace("-", ""));
    }

    // The certificates issued to a device are listed by subject with their hex DER.
    [Fact]
    public void DeviceClientCerts_ListsIssuedCertificates()
    {
        var g = new ECKeyPairGenerator();
        g.Init(new KeyGenerationParameters(new SecureRandom(), 256));
        AsymmetricCipherKeyPair key = g.GenerateKeyPair();
        byte[] csr = new Pkcs10CertificationRequest("SHA256WITHECDSA", new X509Name("CN=PKI20TEST"), key.Public, null, key.Private).GetEncoded();
        byte[] cert = null; string[] list = null, values = null; string response = "";
        // Signing a CSR first gives the service an issued certificate for the subject, and its DER
        // is then expected back as the one listed value.
        PKIWeb.API.pki_SignCertSingle(true, csr, "PKI20TEST", ref cert, ref list, ref values, ref response);
        RETURN_CODE rc = PKIWeb.SMFG.DeviceClientCerts("PKI20TEST", ref list, ref values, ref response);
        Assert.Equal(RETURN_CODE.SUCCESS, rc);
        Assert.Equal("CN=PKI20TEST", list.Single());
        // The values are uppercase hex with no separators, matching BitConverter output once its
        // dashes are removed.
        Assert.Equal(BitConverter.ToString(cert).Replace("-", ""), values.Single());
    }

    // A known user logs in; the decrypted reply gives the session key and the security values.
    [Fact]
    public void Login_KnownUserGetsSessionKey()
    {
        // The user is registered with the auth service first. Login receives the user name both
        // encrypted and in plain text.
        StandIns.AuthServer.AddUser("pki21user", "SUP21", "OP21");
        string session = "", sup = "", op = "", response = "";
        Assert.True(PKIWeb.AuthAPI.Login(true, PKIWeb.CryptorEngine.Encrypt("pki21user", true), "SUP21", "OP21", "pki21user",
            ref session, ref sup, ref op, ref response));
        // The session key is 32 uppercase hex digits, so 16 bytes.
        Assert.Matches("^[0-9A-F]{32}$", session);
        Assert.Equal(new[] { "SUP21", "OP21" }, new[] { sup, op });
    }

    // Error replies are recognised: <ErrorCode> in a signing reply, <ERROR> in the certificate list.
    [Fact]
    public void ErrorReplies_AreRecognised()
    {
        string response = "";
        // The signing reply here holds <ErrorCode>, which maps to RETURN_CODE_FAIL. The
        // certificate list maps its <ERROR> reply to RETURN_CODE.FAIL, a different member of the
        // enum.
        Assert.Equal(RETURN_CODE.RETURN_CODE_FAIL, PKIWeb.API.pki_SignMFGCommand_NGA(true, "AB", new byte[0], ref response));
        string[] list = null, values = null;
        Assert.Equal(RETURN_CODE.FAIL, PKIWeb.SMFG.DeviceClientCerts("NOCERTS", ref list, ref values, ref response));
        Assert.Contains("<ERROR>", response);
    }

    // With the auth host unreachable PostLogin reports the failure instead of decrypting the error text.
    [Fact]
    public void PostLogin_UnreachableHostIsRefused()
    {
        string url = PKIWeb.SiteGlobal.AuthServiceURL, session = "", sup = "", op = "", response = "";
        // No service listens on port 1 of the loopback host, so the request cannot connect.
        PKIWeb.SiteGlobal.AuthServiceURL = "http://127.0.0.1:1/PKIWeb/PKIServices/PKIServices.asmx";
        try
        {
            Assert.False(PKIWeb.AuthAPI.PostLogin(true, PKIWeb.CryptorEngine.Encrypt("pki21nobody", true), "S", "O", "pki21nobody",
                ref session, ref sup, ref op, ref response));
        }
        finally { PKIWeb.SiteGlobal.AuthServiceURL = url; }
    }

    [Fact]
    public void Login_UnknownUserIsRefused()
    {
        string session = "", sup = "", op = "", response = "";
        Assert.False(PKIWeb.AuthAPI.Login(true, PKIWeb.CryptorEngine.Encrypt("pki21nobody", true), "S", "O", "pki21nobody",
            ref session, ref sup, ref op, ref response));
        Assert.StartsWith("Unknown user pki21nobody", response);
    }

    // 3DES round trip; a text encrypted under another key does not decrypt.
    [Fact]
    public void Cryptor_RoundTripAndWrongKey()
    {
        Assert.Equal("card reader", PKIWeb.CryptorEngine.Decrypt(PKIWeb.CryptorEngine.Encrypt("card reader", true), true));
        var tdes = TripleDES.Create();
        // The other key is the 16-byte MD5 hash of a different passphrase, used as a 3DES key in
        // ECB mode. ThrowsAny passes for CryptographicException or any type derived from it.
        tdes.Key = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("OTHER"));
        tdes.Mode = CipherMode.ECB;
        byte[] plain = Encoding.UTF8.GetBytes("card reader");
        string other = Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
        Assert.ThrowsAny<CryptographicException>(() => PKIWeb.CryptorEngine.Decrypt(other, true));
    }
}
}
