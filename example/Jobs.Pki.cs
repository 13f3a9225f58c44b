using System;
using IDTechSDK.Stubs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace IDTechSDK.Example
{
    // PKI web-service jobs: command signing (19), a device's client certificates (20), auth login and 3DES (21).
    // They run against the CertService / AuthService stand-ins (and the key host stand-in for PostLogin).
    partial class Program
    {
        static string Brief(string s) { return s.Length <= 60 ? s : s.Replace("\r\n", " ").Substring(0, 60) + "... (" + s.Length + " chars)"; }

        // Job 19: command data signed by the CertService stand-in's CA key.
        static void Job19_SignCommand()
        {
            var rnd = new Random();
            string serial = "PKI" + rnd.Next(100000, 999999), response = "";
            byte[] nonce = new byte[4], data = new byte[8];
            rnd.NextBytes(nonce); rnd.NextBytes(data);
            byte[] cmd = { 0x88, 0xB2 }, sub = { 0x01 };
            RETURN_CODE rt = PKIWeb.API.pki_SignMFGCommand(true, nonce, cmd, sub, serial, data, ref response);
            Console.WriteLine("Job 19: pki_SignMFGCommand(nonce " + BitConverter.ToString(nonce) + ", 88B2/01, " + serial + ") -> " + rt + ", " + Brief(response));
            rt = PKIWeb.API.pki_SignMFGCommand_NGA(true, serial, data, ref response);
            Console.WriteLine("Job 19: pki_SignMFGCommand_NGA(" + BitConverter.ToString(data) + ") -> " + rt + ", " + Brief(response));
            rt = PKIWeb.API.pki_SignSecureMSG(true, nonce, cmd, sub, serial, data, ref response);
            Console.WriteLine("Job 19: pki_SignSecureMSG -> " + rt + ", " + Brief(response));
            // Mistakes: a command other than the MFG SAS request 88B2; no command data to sign (the service answers an error).
            rt = PKIWeb.API.pki_SignMFGCommand(true, nonce, new byte[] { 0x44 }, sub, serial, data, ref response);
            Console.WriteLine("Job 19: pki_SignMFGCommand with command 44 -> " + rt + ", " + response);
            rt = PKIWeb.API.pki_SignMFGCommand_NGA(true, serial, new byte[0], ref response);
            Console.WriteLine("Job 19: pki_SignMFGCommand_NGA with no data -> " + rt + ", " + response);
        }

        // Job 20: two CSRs of a device are signed, then the device's client certificates are listed.
        static void Job20_DeviceClientCerts()
        {
            string serial = "PKI" + new Random().Next(100000, 999999), response = "";
            byte[] cert = null; string[] list = null, values = null;
            for (int i = 1; i <= 2; i++)
            {
                var g = new ECKeyPairGenerator();
                g.Init(new KeyGenerationParameters(new SecureRandom(), 256));
                AsymmetricCipherKeyPair key = g.GenerateKeyPair();
                byte[] csr = new Pkcs10CertificationRequest("SHA256WITHECDSA", new X509Name("CN=" + serial + ",OU=client" + i), key.Public, null, key.Private).GetEncoded();
                PKIWeb.API.pki_SignCertSingle(true, csr, serial, ref cert, ref list, ref values, ref response);
            }
            RETURN_CODE rt = PKIWeb.SMFG.DeviceClientCerts(serial, ref list, ref values, ref response);
            Console.WriteLine("Job 20: DeviceClientCerts(" + serial + ") -> " + rt + ", " + list.Length + " certificates");
            for (int i = 0; i < list.Length; i++)
                Console.WriteLine("  " + list[i] + ": " + values[i].Length / 2 + "-byte certificate " + values[i].Substring(0, 16) + "...");
            // Mistake: a device the service issued nothing to.
            rt = PKIWeb.SMFG.DeviceClientCerts("NOSUCHDEVICE", ref list, ref values, ref response);
            Console.WriteLine("Job 20: DeviceClientCerts(NOSUCHDEVICE) -> " + rt + ", " + response);
        }

        // Job 21: a user the auth stand-in knows logs in (SOAP Login, HTTP PostLogin); an unknown one is refused; 3DES round trip.
        static void Job21_AuthAndCryptor()
        {
            var rnd = new Random();
            string user = "operator" + rnd.Next(1000, 9999), supervisor = "SUP" + rnd.Next(1000, 9999), op = "OP" + rnd.Next(1000, 9999);
            StandIns.AuthServer.AddUser(user, supervisor, op);
            string token = PKIWeb.CryptorEngine.Encrypt(user, true);
            string back = PKIWeb.CryptorEngine.Decrypt(token, true);
            Console.WriteLine("Job 21: CryptorEngine.Encrypt(\"" + user + "\") -> " + token + ", Decrypt -> \"" + back + "\"");
            string session = "", sup = "", oper = "", response = "";
            bool ok = PKIWeb.AuthAPI.Login(true, token, supervisor, op, user, ref session, ref sup, ref oper, ref response);
            Console.WriteLine("Job 21: Login(" + user + ") -> " + ok + ", session key " + session + ", supervisor " + sup + ", operator " + oper);
            using (var host = new KeyHostStandIn())
            {
                host.UseForSettings();
                session = "";
                ok = PKIWeb.AuthAPI.PostLogin(true, token, supervisor, op, user, ref session, ref sup, ref oper, ref response);
                Console.WriteLine("Job 21: PostLogin(" + user + ") -> " + ok + ", session key " + session);
            }
            // Mistake: a user the service does not know.
            string stranger = "stranger" + rnd.Next(1000, 9999);
            ok = PKIWeb.AuthAPI.Login(true, PKIWeb.CryptorEngine.Encrypt(stranger, true), supervisor, op, stranger, ref session, ref sup, ref oper, ref response);
            Console.WriteLine("Job 21: Login(" + stranger + ") -> " + ok + ", " + response);
        }
    }
}
