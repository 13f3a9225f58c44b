/*
 * Runs remote key injection end to end across the key host, the RALRINOR web and PrinoLor calls,
 * and the reader. It checks each step's code and that the reader gains a key, and it also checks
 * the command-string builders and reply parsers against fixed hex. Each test starts with the
 * reader's serial registered on the host and the reader selected, and Dispose selects the reader
 * again afterward.
 */
using System;
using System.Linq;
using IDTechSDK.Stubs;
using SelnoLor;
using Xunit;
using PL = PrinoLor.API;

namespace IDTechSDK.Tests
{
    // Remote key injection against the key host, the RALRINOR service stand-ins and the stand-in reader.
    [Collection("Reader")]
    public class RkiTests : IDisposable, IClassFixture<KeyHostStandIn>
    {
        readonly ReaderFixture fx;
        readonly KeyHostStandIn host;
        /// <summary>
        /// The host object is shared across the class, but the constructor runs for each test, so
        /// every test re-registers the serial and calls host.UseForSettings() again.
        /// </summary>
        public RkiTests(ReaderFixture fx, KeyHostStandIn host)
        {
            this.fx = fx; this.host = host; fx.Use();
            host.UseForSettings();
            host.Devices.Add(fx.Reader.SerialNumber);
        }
        public void Dispose() { fx.Use(); }

        /// <summary>
        /// Changes only the protocol, keeping the current device and connection type.
        /// </summary>
        static void Use(DEVICE_PROTOCOL_Types protocol)
        {
            IDT_Device.setDeviceType(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), protocol);
        }

        /// <summary>
        /// Upper-case hex text, the form passed to ralrinor_PEDK below.
        /// </summary>
        static string HexUpper(byte[] b) { return Common.getHexStringFromBytes(b).ToUpper(); }

        [Fact]
        public void KeyHostInjectsAKeyThroughTheReader()
        {
            Use(DEVICE_PROTOCOL_Types.PROT_ITP);
            int keys = fx.Reader.Keys.Count;
            string rkmsBB = "", log = "";
            // A registered serial yields success, "0000" from the host and exactly one extra key
            // on the reader.
            Assert.True(RALRINORWeb.API.ProcessRKIPKI(DEVICE_PROTOCOL_Types.PROT_ITP, fx.Reader.SerialNumber, fx.Reader.RkiCertificate(), ref rkmsBB, ref log));
            Assert.Equal("0000", rkmsBB);
            Assert.Equal(keys + 1, fx.Reader.Keys.Count);
        }

        [Fact]
        public void UnknownSerialIsRefusedByTheKeyHostAndTheKeyServer()
        {
            Use(DEVICE_PROTOCOL_Types.PROT_ITP);
            string rkmsBB = "", log = "";
            // Prefixing "X" makes the serial unknown to the host. Once the real serial is also
            // removed, device_startRALRINOR fails as well.
            Assert.False(RALRINORWeb.API.ProcessRKIPKI(DEVICE_PROTOCOL_Types.PROT_ITP, "X" + fx.Reader.SerialNumber, fx.Reader.RkiCertificate(), ref rkmsBB, ref log));
            Assert.StartsWith("DEVICE NOT REGISTERED", log);
            host.Devices.Remove(fx.Reader.SerialNumber);
            Assert.Equal(RETURN_CODE.RETURN_CODE_FAIL, VP3300_device.IDTech_device.device_startRALRINOR());
        }

        [Fact]
        public void Tr34ChainLoadsTheKeyAndTheHostVerifiesIt()
        {
            // The user, password and device group are derived from the serial, so each reader gets
            // its own.
            Use(DEVICE_PROTOCOL_Types.IDTECH_VIVOPAY);
            string sn = fx.Reader.SerialNumber, user = "u" + sn, pwd = "p" + sn, dg = "G" + sn;
            StandIns.RkiServer.AddUser(user, pwd);
            StandIns.RkiServer.AddDeviceGroup(dg);
            string csk = "", cek = "", nonce = "", log = "", xml = "", ap = "", kn = "", ka = "", kb = "", ce = "", pedkNonce = "", cmd = "",
                   kv = "", pedkKA = "", pedknonce = "", outlog = "", rkmsBB = "";
            byte[] response = null, maxkey = null, sign1 = null, deviceNonce = null;
            // Each step feeds the next. PEDI gives the certificates and a 32-character nonce, and
            // KeyRequest returns the reader's key, signature and nonce for it. PEDK turns these
            // into the key fields that SetKeys loads, and KeyVerification's results go to PEDV.
            Assert.Equal(PL.RETURN_CODE.RET_OK, PL.ralrinor_PEDI(true, fx.Reader.RkiCertificate(), dg, sn, user, pwd, ref csk, ref cek, ref nonce, ref log));
            Assert.Equal(32, nonce.Length);
            // cek is passed before csk.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, RALRINOR.RALRINOR_SendCertificates(Common.getByteArray(cek), Common.getByteArray(csk), ref response));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, RALRINOR.RALRINOR_KeyRequest(nonce, ref maxkey, ref sign1, ref deviceNonce, ref log));
            Assert.Equal(PL.RETURN_CODE.RET_OK, PL.ralrinor_PEDK(true, dg, HexUpper(maxkey), sign1, HexUpper(deviceNonce), sn, user, pwd, ref xml, ref ap, ref kn, ref ka, ref kb, ref ce, ref pedkNonce, ref log));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, RALRINOR.RALRINOR_SetKeys(kn, ap, kb, ka, pedkNonce, "00000000", ref cmd, ref log));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, RALRINOR.RALRINOR_KeyVerification(pedkNonce, ref kv, ref pedkKA, ref pedknonce, ref log, ref outlog));
            // Verification must return the nonce from PEDK unchanged.
            Assert.Equal(pedkNonce, pedknonce);
            Assert.Equal(PL.RETURN_CODE.RET_OK, PL.ralrinor_PEDV(true, dg, Common.getByteArray(kv), Common.getByteArray(pedkKA), Common.getByteArray(pedknonce), sn, user, pwd, ref rkmsBB, ref xml, ref log));
            // "00" is the host's value for a verified key.
            Assert.Equal("00", rkmsBB);
            // a failed verification: the token the reader signed, with another check value
            Assert.Equal(PL.RETURN_CODE.RET_ERR_DATA_INV, PL.ralrinor_PEDV(true, dg, Common.getByteArray(kv.Substring(0, kv.Length - 6) + "000000"), Common.getByteArray(pedkKA), Common.getByteArray(pedknonce), sn, user, pwd, ref rkmsBB, ref xml, ref log));
        }

        [Fact]
        public void CommandStringsMatchHandCheckedStrings()
        {
            string cmd = "";
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, RALRINOR.Create_SendCertificatesCommandString("IDTECH_VIVOPAY", "AABBCC", "010203", ref cmd));
            // The expected string is "AABBCC" and "010203", each preceded by its byte count as
            // four hex digits (0003), followed by eight zeros.
            Assert.Equal("0003AABBCC000301020300000000", cmd);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, RALRINOR.Create_KeyVerificationCommandString("IDTECH_VIVOPAY", "0102030405", ref cmd));
            Assert.Equal("0102030x00040x0505", cmd);
            Assert.Equal((RETURN_CODE)2, RALRINOR.Create_SendCertificatesCommandString("IDTECH_VIVOPAY", "AA", "010203", ref cmd));
            Assert.Equal("0A0B0C", new RALRINORUtility.StringHelper().ArrayToString(new[] { "0A", "0B", "0C" }));
        }

        [Fact]
        public void ParsersReadKeyRequestAsn1TokenAndSetKeysReply()
        {
            string kn = "", rsa = "", nonce = "", log = "", tr31 = "", type = "", ksn = "", slot = "", name = "", kcv = "";
            // The reply holds three fields, each a two-byte length, low byte first, followed by
            // that many bytes: 0200 then 0A0B, 0300 then 010203, 0100 then 0F. These are read into
            // kn, nonce and rsa in that order.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, RALRINOR.Parse_KeyRequest("IDTECH_VIVOPAY", "02000A0B030001020301000F", ref kn, ref rsa, ref nonce, ref log));
            Assert.Equal(new[] { "0A0B", "010203", "0F" }, new[] { kn.ToUpper(), nonce, rsa });
            // The same length-prefixed layout holds six fields, read in the order tr31, type, ksn,
            // slot, name, kcv. Parsing succeeds only with the "<ASN1_PASSWORD>" argument; "other"
            // is refused.
            Assert.True(RALRINOR.Parse_ASN1_Structure("<ASN1_PASSWORD>", "0100D1" + "0100B1" + "0200FFFF" + "010005" + "02004B59" + "0300ABCDEF", ref tr31, ref type, ref ksn, ref slot, ref name, ref kcv, ref log));
            Assert.Equal(new[] { "D1", "B1", "FFFF", "05", "4B59", "ABCDEF" }, new[] { tr31, type, ksn, slot, name, kcv }.Select(s => s.ToUpper()));
            Assert.False(RALRINOR.Parse_ASN1_Structure("other", "0100D1", ref tr31, ref type, ref ksn, ref slot, ref name, ref kcv, ref log));
            var ru = new RALRINORUtility.RALRINOR();
            // A reply counts as a set-keys answer when its third byte is 0x36; 0x37 is refused.
            Assert.True(ru.parseSetKeys(new byte[] { 0x76, 0x00, 0x36, 0x00, 0x00 }));
            Assert.False(ru.parseSetKeys(new byte[] { 0x76, 0x00, 0x37, 0x00, 0x00 }));
            byte[] certs = Enumerable.Range(1, 30).Select(i => (byte)i).ToArray(), got = null;
            // The certificate reply carries its length, 30, in bytes 4 and 5 with the low byte
            // first, followed by that many bytes, which are returned unchanged.
            Assert.True(ru.parseGetCertificates(new byte[] { 0x76, 0x00, 0x32, 0x00, 30, 0x00 }.Concat(certs).ToArray(), ref got));
            Assert.Equal(certs, got);
        }

        [Fact]
        public void KeyServerRelaysAKeyToTheReader()
        {
            int keys = fx.Reader.Keys.Count;
            // This relies on the constructor registering the serial; the unknown-serial test shows
            // the call fails without it.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_device.IDTech_device.device_startRALRINOR());
            Assert.Equal(keys + 1, fx.Reader.Keys.Count);
        }

        [Fact]
        public void CustomKeysComeWithTheSuccessCodeOrAnError()
        {
            string reply = "";
            // A success reply is the stored keys with "89" in front; an unknown user gets false
            // and a message naming that user.
            host.CustomKeys["user29"] = "KSID0102;BDK0A0B";
            Assert.True(RALRINORWeb.API.GetCustomKeys(true, false, "user29", ref reply));
            Assert.Equal("89KSID0102;BDK0A0B", reply);
            Assert.False(RALRINORWeb.API.GetCustomKeys(true, false, "nobody", ref reply));
            Assert.Equal("No custom keys for user nobody", reply);
        }
    }
}
