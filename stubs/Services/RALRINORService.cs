// Stand-in for the remote RALRINOR (remote key injection) SOAP web services, as reached through the
// generated client proxies PrinoLor.PKIRKIService (test), PrinoLor.PKIRKIServiceProduction (production,
// one DoRALRINOR operation chosen by the CMD header field) and PrinoLor.RALRINORService (test PEDV).
// It does the key host's steps locally: PEDI checks the user and the device certificate (issued by
// StandInCA) and answers with its host certificates and a nonce; PEDK checks the device's signature and
// wraps a fresh key under the device key, signed by the host; PEDV checks the device's key-verification
// signature; the device-group list comes from the records the run gives it (AddUser, AddDeviceGroup).
// Replies are the XML the callers parse: <DATA><TAG/><NAME/><VALUE/></DATA> items, or <Response> on error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;

namespace StandIns
{
    public class RkiHeader
    {
        public string Username, Password, SerialNumber, ProductName, AuthenticatedToken,
                      SC, EC, DG, DeviceGroup, KN, KA, RD, AP, CMD, KV;
    }

    public static class RkiServer
    {
        static readonly Dictionary<string, string> users = new Dictionary<string, string>();
        static readonly List<string> groups = new List<string>();
        class Session { public X509Certificate DeviceCert; public string Nonce; }
        static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        static AsymmetricCipherKeyPair hostKey;
        static X509Certificate hostCSK, hostCEK;

        public static void AddUser(string user, string password) { lock (users) users[user] = password; }
        public static void AddDeviceGroup(string group) { lock (groups) groups.Add(group); }

        static void HostCerts()
        {
            lock (users)
                if (hostKey == null)
                {
                    hostKey = StandInCA.NewKey();
                    hostCSK = StandInCA.Issue(new X509Name("CN=RKMS CSK"), hostKey.Public);
                    hostCEK = StandInCA.Issue(new X509Name("CN=RKMS CEK"), hostKey.Public);
                }
        }

        static string Response(string code, string message) =>
            "<RALRINOR><Response><Code>" + code + "</Code><Status>ERROR</Status><Message>" + message + "</Message></Response></RALRINOR>";

        static string Data(params string[] nameValues)
        {
            StringBuilder sb = new StringBuilder("<RALRINOR>");
            for (int i = 0; i < nameValues.Length; i += 2)
                sb.Append("<DATA><TAG>" + (i / 2 + 1) + "</TAG><NAME>" + nameValues[i] + "</NAME><VALUE>" + nameValues[i + 1] + "</VALUE></DATA>");
            return sb.Append("</RALRINOR>").ToString();
        }

        static string CheckUser(RkiHeader h)
        {
            lock (users)
                return users.TryGetValue(h.Username ?? "", out string pwd) && pwd == h.Password ? null
                     : Response("02", "User " + h.Username + " not authorised");
        }

        public static string PEDI(RkiHeader h)
        {
            string err = CheckUser(h);
            if (err != null) return err;
            lock (groups) if (!groups.Contains(h.DG)) return Response("03", "Device group " + h.DG + " not found");
            X509Certificate device;
            try { device = new X509CertificateParser().ReadCertificate(StandInCA.FromHex(h.SC)); }
            catch (Exception) { device = null; }
            if (device == null || !StandInCA.Trusts(device)) return Response("04", "Device certificate not trusted");
            HostCerts();
            Session s = new Session { DeviceCert = device, Nonce = StandInCA.Hex(StandInCA.RandomBytes(16)) };
            lock (sessions) sessions[h.SerialNumber ?? ""] = s;
            return Data("RKMSCSK", StandInCA.Hex(hostCSK.GetEncoded()), "RKMSCEK", StandInCA.Hex(hostCEK.GetEncoded()), "RKMSnonce", s.Nonce);
        }

        static Session Find(RkiHeader h)
        {
            lock (sessions) return sessions.TryGetValue(h.SerialNumber ?? "", out Session s) ? s : null;
        }

        // The device signs KN | RD | RKMS nonce (its key request); the host answers with a fresh key KB
        // wrapped under the device public key, signed (KA) together with the device nonce.
        public static string PEDK(RkiHeader h)
        {
            string err = CheckUser(h);
            if (err != null) return err;
            Session s = Find(h);
            if (s == null) return Response("05", "No PEDI for device " + h.SerialNumber);
            try
            {
                if (!StandInCA.Verify(StandInCA.FromHex(h.KN + h.RD + s.Nonce), StandInCA.FromHex(h.KA), s.DeviceCert.GetPublicKey()))
                    return Response("06", "Device signature does not verify");
                if (!(s.DeviceCert.GetPublicKey() is RsaKeyParameters))
                    return Response("07", "Device key cannot wrap keys");
                var rsa = new Pkcs1Encoding(new RsaEngine());
                rsa.Init(true, s.DeviceCert.GetPublicKey());
                byte[] key = StandInCA.RandomBytes(16);
                byte[] kb = rsa.ProcessBlock(key, 0, key.Length);
                byte[] ka = StandInCA.Sign(kb.Concat(StandInCA.FromHex(h.RD)).ToArray(), hostKey.Private);
                s.Nonce = StandInCA.Hex(StandInCA.RandomBytes(16));
                return Data("KN", h.KN, "KA", StandInCA.Hex(ka), "KB", StandInCA.Hex(kb), "AP", h.AP ?? "",
                            "CE", StandInCA.Hex(hostCEK.GetEncoded()), "NONCE", s.Nonce);
            }
            catch (FormatException) { return Response("08", "Input is not hex"); }
        }

        // The device signs its key-verification data ASN | nonce; BB 00 = key verified.
        public static string PEDV(RkiHeader h, string asnHex, string signHex, string nonceHex)
        {
            string err = CheckUser(h);
            if (err != null) return err;
            Session s = Find(h);
            if (s == null) return Response("05", "No PEDI for device " + h.SerialNumber);
            try
            {
                if (!StandInCA.Verify(StandInCA.FromHex(asnHex + nonceHex), StandInCA.FromHex(signHex), s.DeviceCert.GetPublicKey()))
                    return Response("06", "Key verification signature does not verify");
            }
            catch (FormatException) { return Response("08", "Input is not hex"); }
            return Data("BB", "00");
        }

        public static string DeviceGroupList(RkiHeader h)
        {
            string err = CheckUser(h);
            if (err != null) return err;
            lock (groups) return "<DeviceGroups>" + string.Concat(groups.Select(g => "<Name>" + g + "</Name>")) + "</DeviceGroups>";
        }

        public static string DoRALRINOR(RkiHeader h)
        {
            switch (h.CMD)
            {
                case "PEDI": return PEDI(h);
                case "PEDK": return PEDK(h);
                case "PEDV": return PEDV(h, h.KV, h.KA, h.RD);
                default: return Response("09", "Unknown command " + h.CMD);
            }
        }
    }
}

namespace PrinoLor.PKIRKIService
{
    public class SecuredWebServiceHeader : StandIns.RkiHeader { }

    public class RALRINOR
    {
        public SecuredWebServiceHeader SecuredWebServiceHeaderValue;
        public string PEDI() => StandIns.RkiServer.PEDI(SecuredWebServiceHeaderValue);
        public string PKIRKIDeviceGroupList(string filter) => StandIns.RkiServer.DeviceGroupList(SecuredWebServiceHeaderValue);
    }
}

namespace PrinoLor.PKIRKIServiceProduction
{
    public class SecuredWebServiceHeader : StandIns.RkiHeader { }

    public class RALRINOR
    {
        public SecuredWebServiceHeader SecuredWebServiceHeaderValue;
        public string DoRALRINOR() => StandIns.RkiServer.DoRALRINOR(SecuredWebServiceHeaderValue);
    }
}

namespace PrinoLor.RALRINORService
{
    public class SecuredWebServiceHeader : StandIns.RkiHeader { }

    public class RALRINOR
    {
        public SecuredWebServiceHeader SecuredWebServiceHeaderValue;
        public string PEDV(string asnHex, string signHex, string nonceHex, string reserved1, string reserved2, string command) =>
            StandIns.RkiServer.PEDV(SecuredWebServiceHeaderValue, asnHex, signHex, nonceHex);
    }
}
