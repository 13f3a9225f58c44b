/*
 * Runs secure-manufacturing and secure-message commands against the reader held by the shared
 * "Reader" fixture, then checks both the return codes and the state the reader records (serial
 * number, clock, MSR whitelist). Each test calls fx.Use() when it is built and again when it is
 * disposed. Before issuing commands, each test picks a protocol through Use. LoadServiceCA has to
 * run before a signed certificate is loaded or a nonce-based command is sent, because those steps
 * rely on the CA already being on the reader.
 */
using System;
using SelnoLor;
using Xunit;

namespace IDTechSDK.Tests
{
    // Secure-manufacturing and secure-message commands against the stand-in reader.
    [Collection("Reader")]
    public class SecureMfgTests : IDisposable
    {
        /// <summary>
        /// Shared through the "Reader" collection, so tests in this class never run in parallel
        /// with other tests that use the same reader.
        /// </summary>
        readonly ReaderFixture fx;
        public SecureMfgTests(ReaderFixture fx) { this.fx = fx; fx.Use(); }
        public void Dispose() { fx.Use(); }

        /// <summary>
        /// Reads the current device type and connection back and passes them in again, so only the
        /// protocol changes for the calls that follow.
        /// </summary>
        static void Use(DEVICE_PROTOCOL_Types protocol)
        {
            IDT_Device.setDeviceType(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), protocol);
        }

        // The reader trusts the signing service's CA once it is loaded into it.
        static void LoadServiceCA()
        {
            // Sets its own protocol, so a caller that needs a different protocol must switch after
            // this call, not before it.
            Use(DEVICE_PROTOCOL_Types.ENHANCED_NGA);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, UMFG.LoadCertificate(StandIns.StandInCA.Cert.GetEncoded()));
        }

        [Fact]
        public void ActivatedReaderValidatesItsLoadedCertificateTree()
        {
            Use(DEVICE_PROTOCOL_Types.ENHANCED_NGA);
            byte[] csr = null, cert = null; string[] list = null, values = null; string response = "", rtc = "";
            // Fills csr with the request that pki_SignCert turns into cert, using the reader's
            // serial number.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, UMFG.ActivateDeviceSecurity(ref csr));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, PKIWeb.API.pki_SignCert(true, csr, fx.Reader.SerialNumber, ref cert, ref list, ref values, ref response));
            // Validation fails at this point because neither the CA nor the signed certificate is
            // on the reader yet.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_FAIL, UMFG.ValidateCertTree(ref response, 3000));
            // The CA must be loaded before the signed certificate, or that certificate has no
            // trusted issuer for the tree check.
            LoadServiceCA();
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, UMFG.LoadCertificate(cert));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, UMFG.ValidateCertTree(ref response, 3000));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, UMFG.SetRTC(ref rtc));
            // The clock bytes are rendered as hex digits, so Substring(4) skips the first two
            // bytes and the rest must match today's UTC date.
            Assert.Equal(DateTime.UtcNow.ToString("yyyyMMdd"), Common.getHexStringFromBytes(fx.Reader.Clock).Substring(4)); // hour, minute, then the date
            // An empty certificate is answered with NO_DEVICE_CONNECTED, not RETURN_CODE_DO_FAIL.
            Assert.Equal(RETURN_CODE.NO_DEVICE_CONNECTED, UMFG.LoadCertificate(new byte[0]));
        }

        [Fact]
        public void NonceSignedMasterResetRunsOnTheReader()
        {
            LoadServiceCA();
            // The switch comes after LoadServiceCA, which would otherwise reset the protocol to
            // ENHANCED_NGA.
            Use(DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY);
            string dataTosign = "", signdata = "", response = "";
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, SMFG.MasterReset(fx.Reader.SerialNumber, "", ref dataTosign, ref signdata, ref response));
            // The data to sign must end with the serial number written as hex text, followed by
            // 4401.
            Assert.EndsWith(Common.stringToHexString(fx.Reader.SerialNumber) + "4401", dataTosign);
        }

        [Fact]
        public void CommandWithANonceTheReaderDidNotIssueIsRefused()
        {
            LoadServiceCA();
            Use(DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY);
            byte[] nonce = null;
            string dataTosign = "", signdata = "", response = "";
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, SMFG.GetDeviceNonce(fx.Reader.SerialNumber, ref nonce));
            // Flipping the lowest bit of the first byte makes the nonce differ from the one the
            // reader issued, while keeping its length.
            nonce[0] ^= 0x01;
            // Any non-success code passes, because the test only requires that the command is
            // refused.
            Assert.NotEqual(RETURN_CODE.RETURN_CODE_DO_SUCCESS, SMFG.SMFG_SendCommandUsingNonce(new byte[] { 0x51 }, new byte[] { 0x01 }, nonce,
                fx.Reader.SerialNumber, "1820262612100000", ref dataTosign, ref signdata, ref response));
        }

        [Fact]
        public void MsrWhitelistReachesTheReader()
        {
            Use(DEVICE_PROTOCOL_Types.SECURE_CREDENTIAL);
            string response = "";
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, SMSG.SMSG_SetMSRWhitelist(new[] { "343131313131", "353435343534" }, ref response));
            // Whitelist entries are kept as bytes, so they are compared through their hex form.
            Assert.Contains(fx.Reader.MsrWhitelist, e => Common.getHexStringFromBytes(e) == "353435343534");
            // A list containing an empty entry is refused as a whole.
            Assert.Equal(RETURN_CODE.RETURNCODE_FAIL, SMSG.SMSG_SetMSRWhitelist(new[] { "343131313131", "" }, ref response));
        }
    }
}
