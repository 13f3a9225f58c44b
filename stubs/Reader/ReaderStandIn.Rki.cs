// Stand-in for the card reader device: remote key injection (RKI).
// The reader holds an RSA key with its certificate from the stand-in CA (RkiCertificate), the key host's certificate
// sent to it, and the keys loaded into its slots (Keys). The SDK code does not show the RKI crypto, so the reader and
// the key-host stand-ins (stubs/KeyHost, stubs/Services/RALRINORService.cs) agree on the plainest scheme its fields show:
// - key request: three fields, each led by a 2-byte little-endian length: KN (keys remaining, 4 bytes), the reader's
//   nonce, and the reader's signature (SHA-256 RSA) over KN | reader nonce | host nonce (the command data);
// - set keys / load key: a 16-byte key RSA-wrapped (PKCS#1) under the reader's key, signed by the host's certificate
//   key over wrapped key | reader nonce (TR-34 style) or wrapped key | key-request reply (IDG key host); for the VP3300
//   key server (no certificates) the key comes masked with SHA-256(host nonce | key-request reply), then the host's
//   signature, which the reader cannot check;
// - key verification: the key's check value (AES-128 of a zero block, 3 bytes); TR-34 style as the ASN.1 token that
//   SelnoLor.RALRINOR.Parse_ASN1_Structure reads, then the nonce and the reader's signature over token | nonce.
// Commands: TR-34 style P2 B9/04 certificates, B9/05 key request, B9/11 set keys, B9/07 key verification;
// IDG key host relay P2 55/02 host certificate, 55/03 key request, 55/04 load key, 55/05 key verification (CmdString);
// VP3300 key server raw B9 05, B9 11, B9 07 (replies lead with 70 = good).
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.X509;
using StandIns;

namespace IDTechSDK.Stubs
{
    public partial class ReaderStandIn
    {
        public int KeySlots = 10;
        public readonly Dictionary<int, byte[]> Keys = new Dictionary<int, byte[]>();
        AsymmetricCipherKeyPair rkiKey;
        X509Certificate rkiCert, hostCert;
        byte[] readerNonce, hostNonce, keyRequest, rkmsNonce;
        int lastSlot;

        /// <summary>The reader's RKI certificate (DER), issued by the stand-in CA on first use.</summary>
        public byte[] RkiCertificate()
        {
            if (rkiCert == null)
            {
                rkiKey = StandInCA.NewKey();
                rkiCert = StandInCA.Issue(new X509Name("CN=" + SerialNumber), rkiKey.Public);
            }
            return rkiCert.GetEncoded();
        }

        static byte[] Field(byte[] v) { return Cat(new[] { (byte)v.Length, (byte)(v.Length >> 8) }, v); }
        static byte[] BE32(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

        byte[] KeyRequest(byte[] nonce)
        {
            RkiCertificate();
            hostNonce = nonce;
            readerNonce = StandInCA.RandomBytes(16);
            byte[] kn = BE32(KeySlots - Keys.Count);
            byte[] sign = StandInCA.Sign(Cat(kn, readerNonce, nonce), rkiKey.Private);
            return keyRequest = Cat(Field(kn), Field(readerNonce), Field(sign));
        }

        // Unwraps a key signed by the host certificate over wrapped | signed; stores it in the slot (null: refused).
        byte[] LoadKey(byte[] wrapped, byte[] signature, byte[] signed, int slot)
        {
            if (rkiKey == null || hostCert == null || !StandInCA.Verify(Cat(wrapped, signed), signature, hostCert.GetPublicKey())) return null;
            var rsa = new Pkcs1Encoding(new RsaEngine());
            rsa.Init(false, rkiKey.Private);
            try { return Keys[lastSlot = slot] = rsa.ProcessBlock(wrapped, 0, wrapped.Length); }
            catch (InvalidCipherTextException) { return null; }
        }

        static byte[] CheckValue(byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key; aes.Mode = CipherMode.ECB; aes.Padding = PaddingMode.None;
                return aes.CreateEncryptor().TransformFinalBlock(new byte[16], 0, 16).Take(3).ToArray();
            }
        }

        byte[] HostCertificate(byte[] der)
        {
            X509Certificate c = ReadCertificate(der);
            return (hostCert = c != null && StandInCA.Trusts(c) ? c : null) == null ? null : der;
        }

        // B9/04: CEK and CSK certificates, each led by a 2-byte big-endian length. The CSK signs the keys.
        [P2(0xB9, 0x04)]
        byte[] RkiCertificatesReply(Command c)
        {
            byte[] d = c.Data;
            int k = d.Length < 2 ? -1 : d[0] << 8 | d[1];
            bool good = k > 0 && d.Length >= 4 + k && HostCertificate(d.Skip(4 + k).Take(d[2 + k] << 8 | d[3 + k]).ToArray()) != null;
            return P2Frame(c.Cmd, good ? (byte)0 : Refused, new byte[0]);
        }

        [P2(0xB9, 0x05), P2(0x55, 0x03)]
        byte[] RkiKeyRequestReply(Command c) { return P2Frame(c.Cmd, 0, KeyRequest(c.Data)); }

        // B9/11 set keys: IDG fields KN, status code, AP (key slot), KB (wrapped key), RKMS nonce, KA (host signature).
        [P2(0xB9, 0x11)]
        byte[] RkiSetKeysReply(Command c)
        {
            List<byte[]> f = IdgFields(c.Data);
            bool good = f != null && f.Count == 6 && readerNonce != null &&
                        LoadKey(f[3], f[5], readerNonce, f[2].Aggregate(0, (a, b) => a << 8 | b)) != null;
            if (good) rkmsNonce = f[4];
            return P2Frame(c.Cmd, good ? (byte)0 : Refused, new byte[0]);
        }

        // B9/07 key verification: the ASN.1 token of the loaded key (TR-31 header, key type, KSN, key slot, key name,
        // check value; each [length][0][value]), the nonce, and the reader's signature over token | nonce.
        [P2(0xB9, 0x07)]
        byte[] RkiKeyVerificationReply(Command c)
        {
            List<byte[]> f = IdgFields(c.Data);
            if (f == null || f.Count != 1 || !f[0].SequenceEqual(rkmsNonce ?? new byte[0]) || !Keys.ContainsKey(lastSlot))
                return P2Frame(c.Cmd, Refused, new byte[0]);
            byte[] token = new[] { Ascii("D0000B1AX00N0000"), Ascii("B1"), Cat(Hex("FFFF"), BE32(lastSlot), Hex("00E00000")),
                                   BE32(lastSlot), Ascii("RKI key " + lastSlot), CheckValue(Keys[lastSlot]) }
                           .SelectMany(v => Cat(new[] { (byte)v.Length, (byte)0 }, v)).ToArray();
            return P2Frame(c.Cmd, 0, Cat(Field(token), Field(f[0]), Field(StandInCA.Sign(Cat(token, f[0]), rkiKey.Private))));
        }

        [P2(0x55, 0x02)]
        byte[] RkiHostCertificateReply(Command c) { return P2Frame(c.Cmd, HostCertificate(c.Data) != null ? (byte)0 : Refused, new byte[0]); }

        // 55/04 load key: wrapped key (the reader key's size), then the host signature over wrapped key | key request.
        [P2(0x55, 0x04)]
        byte[] RkiLoadKeyReply(Command c)
        {
            int n = rkiCert == null ? 0 : ((Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)rkiCert.GetPublicKey()).Modulus.BitLength / 8;
            bool good = n > 0 && c.Data.Length > n && keyRequest != null &&
                        LoadKey(c.Data.Take(n).ToArray(), c.Data.Skip(n).ToArray(), keyRequest, Keys.Count + 1) != null;
            return P2Frame(c.Cmd, good ? (byte)0 : Refused, new byte[0]);
        }

        [P2(0x55, 0x05)]
        byte[] RkiCheckValueReply(Command c)
        {
            return Keys.ContainsKey(lastSlot) ? P2Frame(c.Cmd, 0, CheckValue(Keys[lastSlot])) : P2Frame(c.Cmd, Refused, new byte[0]);
        }

        // VP3300 key server: B9 05 nonce; B9 11 masked key | host signature; B9 07 nonce.
        [Raw("B905")]
        byte[] KeyServerKeyRequestReply(Command c) { return keyRequest = Cat(new byte[] { 0x70 }, KeyRequest(c.Bytes.Skip(2).ToArray())); }

        [Raw("B911")]
        byte[] KeyServerLoadKeyReply(Command c)
        {
            if (keyRequest == null || c.Bytes.Length < 18) return new byte[] { 0x66, 0x01 };
            byte[] mask = SHA256.Create().ComputeHash(Cat(hostNonce, keyRequest));
            Keys[lastSlot = Keys.Count + 1] = c.Bytes.Skip(2).Take(16).Select((b, i) => (byte)(b ^ mask[i])).ToArray();
            return new byte[] { 0x70 };
        }

        [Raw("B907")]
        byte[] KeyServerCheckValueReply(Command c)
        {
            return Keys.ContainsKey(lastSlot) ? Cat(new byte[] { 0x70 }, CheckValue(Keys[lastSlot])) : new byte[] { 0x66, 0x01 };
        }
    }
}
