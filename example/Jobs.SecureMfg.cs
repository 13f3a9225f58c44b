/*
 * Runs the reader's secure-manufacturing and secure-message commands. Each job switches the global
 * protocol with UseProtocol before its commands and switches back to IDG at the end. Job 23 has
 * the reader's CSR signed and keeps the device certificate in the static deviceCert. Job 22 later
 * sends that certificate with LoadCertificateNonce, so Job 23 must run before Job 22. Job 24 sets
 * the reader's MSR whitelist, then tries a list with an empty entry.
 */
using System;
using System.Linq;
using SelnoLor;

namespace IDTechSDK.Example
{
    // Jobs 22-24: the reader's secure-manufacturing and secure-message commands, signed by the CertService stand-in.
    partial class Program
    {
        /// <summary>
        /// Set through ref by pki_SignCert in Job 23 and read by Job 22. It stays null until Job 23
        /// runs.
        /// </summary>
        static byte[] deviceCert;

        static void UseProtocol(DEVICE_PROTOCOL_Types protocol)
        {
            // Keeps the current device type and connection type and changes only the protocol.
            IDT_Device.setDeviceType(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), protocol);
        }

        // Job 23: activate the reader's security (its CSR), have the CSR signed, load the CA and device certificates,
        // let the reader check their tree, and set its clock.
        static void Job23_ReaderSecurity(string serial)
        {
            UseProtocol(DEVICE_PROTOCOL_Types.ENHANCED_NGA);
            byte[] csr = null;
            // csr is filled through ref. The print handles a null CSR, but the value is passed on
            // to pki_SignCert as it is either way.
            RETURN_CODE rt = UMFG.ActivateDeviceSecurity(ref csr);
            Console.WriteLine("Job 23: ActivateDeviceSecurity -> " + rt + ", CSR " + (csr == null ? "none" :
                csr.Length + " bytes, subject " + new Org.BouncyCastle.Pkcs.Pkcs10CertificationRequest(csr).GetCertificationRequestInfo().Subject));
            string[] list = null, values = null; string response = "";
            // list and values are parallel arrays: each name in list has its certificate as a hex
            // string in values at the same index.
            rt = PKIWeb.API.pki_SignCert(true, csr, serial, ref deviceCert, ref list, ref values, ref response);
            // The CA is the first non-empty name that does not contain the serial. For {"PKI123456
            // device", "Root"} this gives 1. With no match, or a null list, it gives -1.
            int ca = Array.FindIndex(list ?? new string[0], s => !string.IsNullOrEmpty(s) && !s.Contains(serial));
            Console.WriteLine("Job 23: pki_SignCert -> " + rt + ", chain " + string.Join(" / ", (list ?? new string[0]).Where(s => !string.IsNullOrEmpty(s))));
            if (ca >= 0)
                Console.WriteLine("Job 23: LoadCertificate(CA) -> " + UMFG.LoadCertificate(Common.getByteArray(values[ca])));
            Console.WriteLine("Job 23: LoadCertificate(device) -> " + UMFG.LoadCertificate(deviceCert));
            string strResponse = "";
            Console.WriteLine("Job 23: ValidateCertTree -> " + UMFG.ValidateCertTree(ref strResponse, 3000));
            string rtc = "";
            // rtc is filled with the time that was sent to the reader.
            rt = UMFG.SetRTC(ref rtc);
            Console.WriteLine("Job 23: SetRTC -> " + rt + ", time sent " + rtc);
            // Mistake: an empty certificate.
            Console.WriteLine("Job 23: LoadCertificate(empty) -> " + UMFG.LoadCertificate(new byte[0]));
            // Switches back to IDG so later jobs start on the usual protocol.
            UseProtocol(DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
        }

        // Job 22: nonce-signed commands: each gets the reader's nonce, has nonce|serial|command|data signed, and sends it.
        static void Job22_NonceSignedCommands(string serial)
        {
            UseProtocol(DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY);
            string dataTosign = "", signdata = "", strResponse = "";
            byte[] utc = null;
            // Fills utc through ref; it is then sent to SetUTCNonce as a hex string.
            Utility.getUTCDate(ref utc);
            RETURN_CODE rt = SMFG.SetUTCNonce(serial, Common.getHexStringFromBytes(utc), ref dataTosign, ref signdata, ref strResponse);
            // signdata is hex, so half its length is the byte count, e.g. 512 characters are 256
            // bytes.
            Console.WriteLine("Job 22: SetUTCNonce -> " + rt + ", signed " + dataTosign + ", signature " + signdata.Length / 2 + " bytes");
            rt = SMFG.LoadCertificateNonce(serial, Common.getHexStringFromBytes(deviceCert), ref dataTosign, ref signdata, ref strResponse);
            Console.WriteLine("Job 22: LoadCertificateNonce(device certificate) -> " + rt);
            rt = SMFG.DeleteKeys(serial, "", ref dataTosign, ref signdata, ref strResponse);
            Console.WriteLine("Job 22: DeleteKeys -> " + rt + ", signed " + dataTosign);
            // Mistake: a nonce the reader did not issue.
            rt = SMFG.SMFG_SendCommandUsingNonce(new byte[] { 0x44 }, new byte[] { 0x01 }, new byte[16], serial, "", ref dataTosign, ref signdata, ref strResponse);
            // Prints the code's name and its value as four hex digits.
            Console.WriteLine("Job 22: master reset with a nonce the reader did not issue -> " + rt + " (0x" + ((int)rt).ToString("X4") + ")");
            // A real master reset follows the refused one above.
            rt = SMFG.MasterReset(serial, "", ref dataTosign, ref signdata, ref strResponse);
            Console.WriteLine("Job 22: MasterReset -> " + rt);
            UseProtocol(DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
        }

        // Job 24: secure-message reader commands: the MSR whitelist.
        static void Job24_SecureMessage()
        {
            UseProtocol(DEVICE_PROTOCOL_Types.SECURE_CREDENTIAL);
            string strResponse = "";
            // Both whitelist entries are sent as hex strings of their characters, not as raw
            // digits.
            string[] whitelist = { Common.stringToHexString("411111"), Common.stringToHexString("545454") };
            RETURN_CODE rt = SMSG.SMSG_SetMSRWhitelist(whitelist, ref strResponse);
            Console.WriteLine("Job 24: SMSG_SetMSRWhitelist(" + string.Join(", ", whitelist) + ") -> " + rt);
            // Mistake: an empty second entry.
            rt = SMSG.SMSG_SetMSRWhitelist(new[] { whitelist[0], "" }, ref strResponse);
            // The output shows both the return code and the reader's response text.
            Console.WriteLine("Job 24: SMSG_SetMSRWhitelist with an empty entry -> " + rt + ", " + strResponse);
            // Switches back to IDG, as the other jobs do at their end.
            UseProtocol(DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
        }
    }
}
