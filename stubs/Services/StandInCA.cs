// Stand-in for the certificate authority behind the remote PKI and RALRINOR web services
// (CertService, RALRINOR). It makes its own CA key on first use, issues X.509 certificates from
// PKCS#10 CSRs, signs data as PKCS#7, and remembers which certificates it issued to which device.
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace StandIns
{
    public static class StandInCA
    {
        static readonly SecureRandom random = new SecureRandom();
        static long serialCounter = DateTime.UtcNow.Ticks;
        public static readonly AsymmetricCipherKeyPair Key = NewKey();
        public static readonly X509Certificate Cert = Issue(new X509Name("CN=Stand-in PKI CA"), Key.Public, true);
        // device serial number -> certificates issued to it
        static readonly Dictionary<string, List<X509Certificate>> issued = new Dictionary<string, List<X509Certificate>>();

        public static AsymmetricCipherKeyPair NewKey()
        {
            var g = new RsaKeyPairGenerator();
            g.Init(new KeyGenerationParameters(random, 2048));
            return g.GenerateKeyPair();
        }

        public static X509Certificate Issue(X509Name subject, AsymmetricKeyParameter publicKey, bool isCA = false)
        {
            var g = new X509V3CertificateGenerator();
            g.SetSerialNumber(BigInteger.ValueOf(System.Threading.Interlocked.Increment(ref serialCounter)));
            g.SetIssuerDN(isCA ? subject : Cert.SubjectDN);
            g.SetSubjectDN(subject);
            g.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            g.SetNotAfter(DateTime.UtcNow.AddYears(isCA ? 10 : 2));
            g.SetPublicKey(publicKey);
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(isCA));
            return g.Generate(new Asn1SignatureFactory("SHA256WITHRSA", Key.Private, random));
        }

        // Verifies a DER PKCS#10 request and issues the device certificate for it.
        public static X509Certificate SignCsr(byte[] csrDer, string serialnum)
        {
            var csr = new Pkcs10CertificationRequest(csrDer);
            if (!csr.Verify())
                throw new ArgumentException("CSR signature does not verify");
            X509Certificate cert = Issue(csr.GetCertificationRequestInfo().Subject, csr.GetPublicKey());
            lock (issued)
            {
                if (!issued.ContainsKey(serialnum ?? "")) issued[serialnum ?? ""] = new List<X509Certificate>();
                issued[serialnum ?? ""].Add(cert);
            }
            return cert;
        }

        public static X509Certificate[] IssuedTo(string serialnum)
        {
            lock (issued)
                return issued.TryGetValue(serialnum ?? "", out var l) ? l.ToArray() : new X509Certificate[0];
        }

        // True when the certificate was signed by this CA and is in its validity period.
        public static bool Trusts(X509Certificate cert)
        {
            try { cert.Verify(Cert.GetPublicKey()); cert.CheckValidity(); return true; }
            catch (Exception) { return false; }
        }

        // PKCS#7 SignedData (data encapsulated) by the CA key, PEM armoured.
        public static string SignPkcs7(byte[] data)
        {
            var g = new CmsSignedDataGenerator();
            g.AddSigner(Key.Private, Cert, CmsSignedGenerator.DigestSha256);
            g.AddCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(new[] { Cert }));
            byte[] der = g.Generate(new CmsProcessableByteArray(data), true).GetEncoded();
            string b64 = Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks);
            return "-----BEGIN PKCS7-----\r\n" + b64 + "\r\n-----END PKCS7-----";
        }

        public static byte[] Sign(byte[] data, AsymmetricKeyParameter privateKey)
        {
            ISigner s = SignerUtilities.GetSigner(privateKey is RsaKeyParameters ? "SHA256WITHRSA" : "SHA256WITHECDSA");
            s.Init(true, new ParametersWithRandom(privateKey, random));
            s.BlockUpdate(data, 0, data.Length);
            return s.GenerateSignature();
        }

        public static bool Verify(byte[] data, byte[] signature, AsymmetricKeyParameter publicKey)
        {
            ISigner s = SignerUtilities.GetSigner(publicKey is RsaKeyParameters ? "SHA256WITHRSA" : "SHA256WITHECDSA");
            s.Init(false, publicKey);
            s.BlockUpdate(data, 0, data.Length);
            return s.VerifySignature(signature);
        }

        public static byte[] RandomBytes(int n)
        {
            byte[] b = new byte[n];
            random.NextBytes(b);
            return b;
        }

        public static string Hex(byte[] b) => IDTechSDK.Common.getHexStringFromBytes(b);

        // Hex text to bytes; throws FormatException on anything that is not an even run of hex digits.
        public static byte[] FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
                throw new FormatException("not hex");
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
