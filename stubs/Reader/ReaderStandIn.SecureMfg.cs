// Stand-in for the card reader device: its secure-manufacturing and secure-message commands.
// The reader makes its device key and CSR when its security is activated, keeps the certificates loaded into it
// and checks their tree, keeps its clock and MSR whitelist, and issues nonces. A nonce-signed command carries a
// PKCS#7 signature over nonce | serial number (ASCII) | command | sub-command | data; the reader runs it only when the
// nonce is the one it issued last (each nonce serves once) and the signer is a certificate loaded into it.
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace IDTechSDK.Stubs
{
    public partial class ReaderStandIn
    {
        public readonly List<X509Certificate> Certificates = new List<X509Certificate>();
        public readonly List<byte[]> MsrWhitelist = new List<byte[]>();
        public byte[] Clock;
        AsymmetricCipherKeyPair deviceKey;
        byte[] nonce;
        static readonly SecureRandom random = new SecureRandom();

        const byte Refused = 0x0A; // IDG status: failed

        // Nonce (VIVOPAY 72/23): 16 random bytes.
        [P2(0x72, 0x23)]
        byte[] NonceReply(Command c)
        {
            nonce = new byte[16];
            random.NextBytes(nonce);
            return P2Frame(c.Cmd, 0, nonce);
        }

        // Nonce-signed IDG commands: master reset 44/01, set UTC 51/01, load certificate 44/02, delete keys 45/05.
        [P2(0x44, 0x01), P2(0x51, 0x01), P2(0x44, 0x02), P2(0x45, 0x05)]
        byte[] NonceSignedReply(Command c)
        {
            List<byte[]> f = IdgFields(c.Data);
            byte[] issued = nonce;
            nonce = null;
            if (f == null || issued == null)
                return P2Frame(c.Cmd, Refused, new byte[0]);
            byte[] data = f.Count > 1 ? f[0] : new byte[0];
            if (!SignedByLoadedCertificate(f[f.Count - 1], Cat(issued, Ascii(SerialNumber), new[] { c.Cmd, c.Sub }, data)))
                return P2Frame(c.Cmd, Refused, new byte[0]);
            switch (c.Cmd << 8 | c.Sub)
            {
                case 0x4401: deviceKey = null; Certificates.Clear(); MsrWhitelist.Clear(); Clock = null; break; // back to factory state
                case 0x5101: Clock = data; break;
                case 0x4402:
                    X509Certificate cert = ReadCertificate(data);
                    if (cert == null) return P2Frame(c.Cmd, Refused, new byte[0]);
                    Certificates.Add(cert);
                    break;
                case 0x4505: deviceKey = null; break;
            }
            return P2Frame(c.Cmd, 0, new byte[0]);
        }

        // Activate device security (NGA 13/3C): makes the device key; the reply is its CSR (DER), subject CN=serial number.
        [P2(0x13, 0x3C)]
        byte[] ActivateSecurityReply(Command c)
        {
            var g = new ECKeyPairGenerator();
            g.Init(new KeyGenerationParameters(random, 256));
            deviceKey = g.GenerateKeyPair();
            byte[] csr;
            do // UMFG reads a reply whose hex shows "DF46" as DF46/DF44 fields
                csr = new Pkcs10CertificationRequest("SHA256WITHECDSA", new X509Name("CN=" + SerialNumber), deviceKey.Public, null, deviceKey.Private).GetEncoded();
            while (BitConverter.ToString(csr).Replace("-", "").Contains("DF46"));
            return P2Frame(c.Cmd, 0, csr);
        }

        // Set RTC (NGA 13/37): the clock bytes as UMFG sends them.
        [P2(0x13, 0x37)]
        byte[] SetRtcReply(Command c)
        {
            Clock = c.Data;
            return P2Frame(c.Cmd, 0, new byte[0]);
        }

        // NGA load certificate: E0 11 00, length (2 bytes, low first), DER certificate. Reply: function, request, status A0 (good).
        [Raw("E01100")]
        byte[] LoadCertificateReply(Command c)
        {
            int n = c.Bytes.Length < 5 ? -1 : c.Bytes[3] | c.Bytes[4] << 8;
            X509Certificate cert = n == c.Bytes.Length - 5 ? ReadCertificate(c.Bytes.Skip(5).ToArray()) : null;
            if (cert != null) Certificates.Add(cert);
            return NgaReply(c, cert != null);
        }

        // NGA validate certificate tree (E2 01 C11003): good when a loaded certificate holds the device key and is signed by another loaded one.
        [Raw("E201C11003")]
        byte[] ValidateCertTreeReply(Command c)
        {
            byte[] pub = deviceKey == null ? null : SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(deviceKey.Public).GetEncoded();
            bool good = pub != null && Certificates.Any(d => d.CertificateStructure.SubjectPublicKeyInfo.GetEncoded().SequenceEqual(pub) &&
                                                           Certificates.Any(ca => ca != d && SignedBy(d, ca)));
            return NgaReply(c, good);
        }

        // Secure message: set MSR whitelist (31/52), one entry per field.
        [P2(0x31, 0x52)]
        byte[] MsrWhitelistReply(Command c)
        {
            List<byte[]> f = IdgFields(c.Data);
            if (f == null || f.Count == 0)
                return P2Frame(c.Cmd, Refused, new byte[0]);
            MsrWhitelist.AddRange(f);
            return P2Frame(c.Cmd, 0, new byte[0]);
        }

        static byte[] NgaReply(Command c, bool good)
        {
            return new byte[] { c.Bytes[0], c.Bytes[1], (byte)(good ? 0xA0 : 0xA1), 0x00, 0x00 };
        }

        static X509Certificate ReadCertificate(byte[] der)
        {
            try { return new X509CertificateParser().ReadCertificate(der); }
            catch (Exception) { return null; }
        }

        static bool SignedBy(X509Certificate cert, X509Certificate ca)
        {
            try { cert.Verify(ca.GetPublicKey()); return true; }
            catch (Exception) { return false; }
        }

        bool SignedByLoadedCertificate(byte[] pkcs7, byte[] expected)
        {
            try
            {
                var cms = new CmsSignedData(pkcs7);
                var content = new System.IO.MemoryStream();
                cms.SignedContent.Write(content);
                if (!content.ToArray().SequenceEqual(expected)) return false;
                return cms.GetSignerInfos().GetSigners().Any(s => Certificates.Any(x => s.SignerID.Match(x) && s.Verify(x)));
            }
            catch (Exception) { return false; }
        }

        // The fields of data that CommandHelper.create_IDGCommandString built: each field with its byte count spliced
        // in, the high byte after the field's 3rd byte and the low byte after its 4th. Null when the data does not parse.
        static List<byte[]> IdgFields(byte[] d)
        {
            var f = new List<byte[]>();
            for (int i = 0; i < d.Length; )
            {
                if (i + 6 > d.Length) return null;
                int n = d[i + 3] << 8 | d[i + 5];
                if (n < 4 || i + n + 2 > d.Length) return null;
                f.Add(Cat(d.Skip(i).Take(3).ToArray(), new[] { d[i + 4] }, d.Skip(i + 6).Take(n - 4).ToArray()));
                i += n + 2;
            }
            return f;
        }
    }
}
