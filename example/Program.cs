using System;
using System.Linq;
using EvveRix;
using IDTechSDK.Stubs;

namespace IDTechSDK.Example
{
    // The host application's part: it starts the stand-ins, sets the device, registers the
    // callback and runs each job through the SDK's engines, printing what they computed.
    // Each group of jobs stands in its own file (Jobs.*.cs) as part of this class.
    partial class Program
    {
        static int Main(string[] args)
        {
            Job1_AudioJackWaves();
            Job18_SignDeviceCsr();

            // The stand-in reader, with the identity this run gives it.
            var rnd = new Random();
            using (var reader = new ReaderStandIn("VP33" + rnd.Next(100000, 999999), "VP3300 FW v1.01." + rnd.Next(100, 999), "VP3300"))
            {
                IDTechComm.readerPort = reader.Port;
                IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_INTERFACE_Types.TCP, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, "127.0.0.1");
                IDT_Device.callback = (sender, type, state, data, cardData, rt, ip) =>
                    Console.WriteLine("  callback " + sender + " " + state + " " + rt + (data == null ? "" : " " + BitConverter.ToString(data)));
                Console.WriteLine("Stand-in reader on 127.0.0.1:" + reader.Port + ", serial " + reader.SerialNumber);

                Job2_DeviceIdentity();
                Job3_ReaderSettings();
                Job4_EmvKernelConfiguration();
                Job14_FirmwareUpdate(reader);
                Job15_PassThrough();
                Job16_ModesAndRecords();
                Job5_ContactEmv(reader);
                Job6_Contactless(reader);
                Job7_ContactCard(reader);
                Job8_Swipe(reader);
                Job23_ReaderSecurity(reader.SerialNumber);
                Job22_NonceSignedCommands(reader.SerialNumber);
                Job24_SecureMessage();

                Profile.closeAllDevices();
            }
            return 0;
        }

        static void Job1_AudioJackWaves()
        {
            string command = "0252000103";
            byte[] wave = WaveFrames.synthesizeCommandString(command, 48000, false, "square");
            byte[] power = WaveFrames.makePowerWaveBuffer2(48000, 4000, false, "sine");
            Console.WriteLine("Job 1: command " + command + " -> " + wave.Length + " PCM bytes, starts " +
                              BitConverter.ToString(wave.Take(12).ToArray()));
            Console.WriteLine("Job 1: power-up wave -> " + power.Length + " PCM bytes, first period " +
                              BitConverter.ToString(power.Take(24).ToArray()));
        }
        // Job 18: a CSR made from a fresh key is signed into a device certificate by the CertService stand-in.
        static void Job18_SignDeviceCsr()
        {
            string serial = "PKI" + new Random().Next(100000, 999999);
            var g = new Org.BouncyCastle.Crypto.Generators.ECKeyPairGenerator();
            g.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 256));
            var key = g.GenerateKeyPair();
            byte[] csr = new Org.BouncyCastle.Pkcs.Pkcs10CertificationRequest("SHA256WITHECDSA",
                new Org.BouncyCastle.Asn1.X509.X509Name("CN=" + serial), key.Public, null, key.Private).GetEncoded();
            byte[] cert = null; string[] list = null, values = null; string response = "";
            RETURN_CODE rt = PKIWeb.API.pki_SignCert(true, csr, serial, ref cert, ref list, ref values, ref response);
            var x = cert == null ? null : new System.Security.Cryptography.X509Certificates.X509Certificate2(cert);
            Console.WriteLine("Job 18: pki_SignCert(" + csr.Length + "-byte CSR) -> " + rt +
                              (x == null ? ", " + response : ", subject " + x.Subject + ", issuer " + x.Issuer));
            // Mistake: bytes that are not a CSR.
            rt = PKIWeb.API.pki_SignCert(true, new byte[] { 0x30, 0x03, 0x02, 0x01, 0x00 }, serial, ref cert, ref list, ref values, ref response);
            Console.WriteLine("Job 18: pki_SignCert on bytes that are not a CSR -> " + rt + ", " + response);
        }
    }
}
