// Stand-in for the HTTP key hosts that the SDK posts to: the RALRINOR key host of RALRINORWeb.API
// (PKI/IDG, CALE, NGA, symmetric and legacy remote key injection, custom keys), the VP3300 keyserver
// (device_startRALRINOR's GET requests) and the authentication page of PKIWeb.AuthAPI.ProcessAuth.
// One HttpListener on 127.0.0.1; UseForSettings() points the SDK's URL settings at it.
// Injection is relayed in three steps between the key host and the reader, as the callers run them:
//  1. the reader's identity (its certificate, or its reply to the first command) -> the host answers with
//     its certificate (PKI flows) or a fresh nonce, for the reader's key request;
//  2. the reader's key request -> a fresh 16-byte key, RSA-wrapped under the reader's certificate key
//     (PKI flows; otherwise masked with SHA-256(nonce | request)), followed by the host's signature;
//  3. the reader's key verification -> accepted when it holds the key's check value (AES-128 of a zero
//     block, first 3 bytes); the final answer carries BB "0000".
// Replies are laid out as RALRINORWeb.API reads them: "89" + 26-char header + 4-char step + hex payload
// (PKI flows), or "89" + hex payload (symmetric, legacy, custom keys); anything else is an error.
// Devices, users and custom keys come from the run (Devices, CustomKeys, StandIns.AuthServer.AddUser).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;
using RALRINORWeb;
using StandIns;

namespace IDTechSDK.Stubs
{
    public class KeyHostStandIn : IDisposable
    {
        public readonly int Port;
        public string Prefix => "http://127.0.0.1:" + Port + "/";
        public readonly HashSet<string> Devices = new HashSet<string>();
        public readonly Dictionary<string, string> CustomKeys = new Dictionary<string, string>();
        readonly HttpListener listener = new HttpListener();
        readonly AsymmetricCipherKeyPair hostKey = StandInCA.NewKey();
        readonly X509Certificate hostCert;
        class Session { public int Step; public byte[] Nonce, Key; public X509Certificate DeviceCert; }
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        string keyserverSerial;

        public KeyHostStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            hostCert = StandInCA.Issue(new X509Name("CN=Stand-in key host"), hostKey.Public);
            listener.Prefixes.Add(Prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void UseForSettings()
        {
            CmdString.KeyHost = Prefix;
            PKIWeb.SiteGlobal.AuthServiceURL = Prefix + "PKIWeb/PKIServices/PKIServices.asmx";
            PKIWeb.SiteGlobal.RegServiceURL = Prefix + "SPED_PKIService/PKIServices/PKIServices.asmx";
            PKIWeb.SiteGlobal.RALRINORServiceURL = Prefix + "RALRINORWeb/PKIServices/PKIServices.asmx";
        }

        public void Dispose() { try { listener.Stop(); } catch (Exception) { } }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd(), reply;
                try { lock (sessions) reply = Answer(ctx.Request.Url.AbsolutePath, body); }
                catch (Exception e) { reply = "01" + e.Message; }
                byte[] b = Encoding.UTF8.GetBytes(reply);
                ctx.Response.ContentLength64 = b.Length;
                ctx.Response.OutputStream.Write(b, 0, b.Length);
                ctx.Response.Close();
            }
        }

        string Answer(string path, string body)
        {
            if (path.EndsWith("/PKIServices.asmx")) return Auth(body);
            if (path.Contains("/api/sendlastrsp/") || path.Contains("/api/getrsp/") || path.Contains("/api/RepeatUntilClosed/")) return KeyServer(path);
            if (path.EndsWith("GetCustomKeys"))
            {
                string user = body.Substring(CmdString.VM.Length);
                if (!CustomKeys.ContainsKey(user)) throw new Exception("No custom keys for user " + user);
                return CmdString.SuccessCode + CustomKeys[user];
            }
            if (body.StartsWith(CmdString.MSCR)) return CmdString.SuccessCode + Step(body.Substring(CmdString.MSCR.Length), false);
            if (body.StartsWith(CmdString.VM)) return CmdString.SuccessCode + Step(body.Substring(CmdString.VM.Length), false);
            foreach (string json in new[] { CmdString.CertRALRINORJson, CmdString.CALERKMJson })
                if (body.StartsWith(json + "?" + CmdString.SER_NUM))
                    return Pki(Step(body.Substring(json.Length + 1 + CmdString.SER_NUM.Length).Replace(CmdString.COMMA, ""), true));
            // NGA: name=value fields; DEVHK (the reader's answer to the key) is acknowledged without a step.
            var f = body.Replace(CmdString.CertRALRINORLatest, "").Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2)
                        .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First()[1]);
            if (!f.ContainsKey(CmdString.DEVID)) throw new Exception("Unknown request");
            if (f.ContainsKey(CmdString.DEVHK)) return Pki("");
            string data = new[] { CmdString.DEVCER, CmdString.DEVKR, CmdString.DEVRES, CmdString.DEVVD }.Where(f.ContainsKey).Select(k => f[k]).First();
            return Pki(Step(f[CmdString.DEVID] + data + (f.ContainsKey(CmdString.DEVCE2) ? f[CmdString.DEVCE2] : ""), true));
        }

        string Pki(string payload) =>
            CmdString.SuccessCode + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff").PadRight(26, '0') + payload;

        // serial + hex data (the serial is one of the Devices the run registered) -> 4-char step + payload
        string Step(string request, bool pki)
        {
            string serial = Devices.Where(d => request.StartsWith(d)).OrderByDescending(d => d.Length).FirstOrDefault();
            if (serial == null) throw new Exception("Device not registered");
            string hex = request.Substring(serial.Length);
            byte[] data = StandInCA.FromHex(hex);
            if (!sessions.TryGetValue(serial, out Session s) || s.Step > 2) sessions[serial] = s = new Session();
            switch (s.Step++)
            {
                case 0:
                    s.Nonce = StandInCA.RandomBytes(8);
                    if (!pki) return "0001" + StandInCA.Hex(s.Nonce);
                    s.DeviceCert = new X509CertificateParser().ReadCertificate(data);
                    if (s.DeviceCert == null || !StandInCA.Trusts(s.DeviceCert)) { s.Step = 3; throw new Exception("Device certificate not trusted"); }
                    return "0001" + StandInCA.Hex(hostCert.GetEncoded());
                case 1:
                    s.Key = StandInCA.RandomBytes(16);
                    byte[] wrapped;
                    if (s.DeviceCert?.GetPublicKey() is RsaKeyParameters rsa)
                    {
                        var enc = new Pkcs1Encoding(new RsaEngine());
                        enc.Init(true, rsa);
                        wrapped = enc.ProcessBlock(s.Key, 0, s.Key.Length);
                    }
                    else
                    {
                        byte[] mask = SHA256.Create().ComputeHash(s.Nonce.Concat(data).ToArray());
                        wrapped = s.Key.Select((k, i) => (byte)(k ^ mask[i])).ToArray();
                    }
                    return "0002" + StandInCA.Hex(wrapped) + StandInCA.Hex(StandInCA.Sign(wrapped.Concat(data).ToArray(), hostKey.Private));
                default:
                    if (!hex.Contains(CheckValue(s.Key))) throw new Exception("Key verification failed");
                    return "0003" + "000000" + "0000";
            }
        }

        static string CheckValue(byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key; aes.Mode = CipherMode.ECB; aes.Padding = PaddingMode.None;
                return StandInCA.Hex(aes.CreateEncryptor().TransformFinalBlock(new byte[16], 0, 16).Take(3).ToArray());
            }
        }

        // VP3300 keyserver: answers as device_startRALRINOR's getJsonValue reads ("ret{OK{cmd{0x..").
        // The device commands are the RALRINOR device steps: key request B9 05, set keys B9 11, verification B9 07.
        string KeyServer(string path)
        {
            string[] p = path.Split('/');
            try
            {
                if (path.Contains("/api/sendlastrsp/") && (keyserverSerial == null || !sessions.ContainsKey(keyserverSerial) || sessions[keyserverSerial].Step != 2))
                {
                    keyserverSerial = p[p.Length - 2];
                    Devices.Add(keyserverSerial);
                    sessions.Remove(keyserverSerial);
                    return "ret{OK{cmd{0xB905" + Step(keyserverSerial + p[p.Length - 1], false).Substring(4);
                }
                string step = Step(keyserverSerial + p[p.Length - 1], false);
                if (step.StartsWith("0002")) return "ret{OK{dataMessage{0xB911" + step.Substring(4);
                return path.Contains("/api/RepeatUntilClosed/") ? "ret{OK{" : "ret{OK{dataMessage{0xB907" + StandInCA.Hex(sessions[keyserverSerial].Nonce);
            }
            catch (Exception e) { return "ret{ERR {reason{" + ((int)RETURN_CODE.RETURN_CODE_FAIL).ToString("X") + "{" + e.Message; }
        }

        // AuthAPI.PostLogin's body: <REQUEST><SUPERVISORSECURITY>token</SUPERVISORSECURITY><OPERATORSECURITY>operator
        // </SUPERVISORSECURITY><OPERATORSECURITY>supervisor  (token in the supervisor slot, as PostLogin builds it).
        static string Auth(string body)
        {
            string[] v = Regex.Split(body, "<[^>]*>").Where(x => x.Length > 0).ToArray();
            if (v.Length < 3) return AuthServerError();
            return AuthServer.AuthenticateUser(v[0], v[2], v[1]);
        }

        static string AuthServerError() => "<ERROR><DESCRIPTION>Malformed request</DESCRIPTION><CODE>1</CODE><SOURCE>PKIServices</SOURCE><TIME/></ERROR>";
    }
}
