/*
 * Drives the SDK's key-injection paths from the host side. Each job builds what a flow needs from
 * the reader and key host objects that Main creates, then calls the SDK or service wrappers in the
 * order the flow takes. Every output is passed into the next call and printed. Jobs 25 and 26
 * switch the device protocol for their own run and set it back to IDG before returning. Each job
 * ends with a call given a wrong input, such as an unknown serial, an empty certificate or an
 * empty user name, and prints the outcome.
 */
using System;
using System.Linq;
using IDTechSDK.Stubs;
using SelnoLor;
using PL = PrinoLor.API;

namespace IDTechSDK.Example
{
    // Jobs 25-29: remote key injection (RKI) through the key host stand-in, TR-34 style RKI through the RALRINOR service
    // stand-ins, offline RKI command strings, the VP3300 key server, and a user's custom keys.
    partial class Program
    {
        /// <summary>
        /// A null array prints as an empty string instead of throwing, so the outputs of a step
        /// that failed can still be printed.
        /// </summary>
        static string HexUpper(byte[] b) { return b == null ? "" : Common.getHexStringFromBytes(b).ToUpper(); }
        /// <summary>
        /// Gives the last non-empty line of a log, or null when the log has no lines.
        /// </summary>
        static string LastLine(string log) { return log.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault(); }

        // Job 25: the reader's certificate goes to the key host (IDG flow); the host's certificate, key and
        // verification are relayed through the reader; the host's final answer carries rkmsBB.
        static void Job25_KeyHostRki(ReaderStandIn reader, KeyHostStandIn host)
        {
            // The protocol is switched for this job only; the IDG call at its end restores the
            // protocol that Main gives the device.
            UseProtocol(DEVICE_PROTOCOL_Types.PROT_ITP);
            // The key host's Step throws "Device not registered" for any request that does not
            // start with a serial in Devices, so the reader is registered before the first call.
            host.Devices.Add(reader.SerialNumber);
            byte[] csk = reader.RkiCertificate();
            string rkmsBB = "", log = "";
            // csk is the reader's certificate; the key host goes on only when StandInCA trusts it,
            // and rkmsBB and log come back through ref.
            bool ok = RALRINORWeb.API.ProcessRKIPKI(DEVICE_PROTOCOL_Types.PROT_ITP, reader.SerialNumber, csk, ref rkmsBB, ref log);
            Console.WriteLine("Job 25: ProcessRKIPKI(" + reader.SerialNumber + ", certificate " + csk.Length + " bytes) -> " + ok +
                              ", rkmsBB " + rkmsBB + "; reader key slots now " + string.Join(",", reader.Keys.Keys));
            // The log holds one step per line; lines starting with "IDT Host" are dropped and the
            // rest are joined, so "a\r\nIDT Host x\r\nb" prints as "a | b".
            Console.WriteLine("Job 25: steps: " + string.Join(" | ", log.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => !l.StartsWith("IDT Host"))));
            rkmsBB = ""; log = "";
            // With the "NOSUCH" prefix, the serial no longer starts the request, so the host finds
            // no registered device; only the log text before the first ';' is printed.
            ok = RALRINORWeb.API.ProcessRKIPKI(DEVICE_PROTOCOL_Types.PROT_ITP, "NOSUCH" + reader.SerialNumber, csk, ref rkmsBB, ref log);
            Console.WriteLine("Job 25: unknown serial -> " + ok + ", host: " + log.Split(';')[0]);
            // Mistake: a protocol that is neither ITP nor NGA.
            ok = RALRINORWeb.API.ProcessRKIPKI(DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, reader.SerialNumber, csk, ref rkmsBB, ref log);
            Console.WriteLine("Job 25: protocol IDG -> " + ok + ", rkmsBB " + rkmsBB + ", " + log);
            UseProtocol(DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
        }

        // Job 26: PEDI -> SendCertificates -> KeyRequest -> PEDK -> SetKeys -> KeyVerification -> PEDV.
        static void Job26_Tr34Rki(ReaderStandIn reader)
        {
            // The same protocol switch as Job 25, here to IDTECH_VIVOPAY.
            UseProtocol(DEVICE_PROTOCOL_Types.IDTECH_VIVOPAY);
            // The group name takes the serial after its first four characters, so "VP33123456"
            // gives "DG-123456"; pwd is a 32-character GUID without dashes.
            string serial = reader.SerialNumber, user = "rki-" + serial, pwd = Guid.NewGuid().ToString("N"), group = "DG-" + serial.Substring(4);
            // The user and the group are registered with RkiServer first, because every later
            // service call passes the same user, password and group.
            StandIns.RkiServer.AddUser(user, pwd);
            StandIns.RkiServer.AddDeviceGroup(group);
            string[] groups = null;
            string log = "", csk = "", cek = "", nonce = "";
            // groups may stay null, so it is printed through an empty array.
            Console.WriteLine("Job 26: ralrinor_DeviceKeyGroup -> " + PL.ralrinor_DeviceKeyGroup(ref groups, serial, user, pwd, ref log) + ", groups " + string.Join(",", groups ?? new string[0]));
            PL.RETURN_CODE rt = PL.ralrinor_PEDI(true, reader.RkiCertificate(), group, serial, user, pwd, ref csk, ref cek, ref nonce, ref log);
            // csk and cek are hex strings, so Length / 2 is their size in bytes.
            Console.WriteLine("Job 26: ralrinor_PEDI -> " + rt + ", RKMS CSK " + csk.Length / 2 + " bytes, CEK " + cek.Length / 2 + " bytes, nonce " + nonce);
            byte[] response = null, kn = null, sign1 = null, deviceNonce = null;
            // PEDI's hex strings are converted to bytes for the reader, with the CEK passed first.
            Console.WriteLine("Job 26: RALRINOR_SendCertificates -> " + RALRINOR.RALRINOR_SendCertificates(Common.getByteArray(cek), Common.getByteArray(csk), ref response));
            // KeyRequest gets PEDI's nonce and returns KN, a signature and the reader's own nonce
            // as byte arrays.
            RETURN_CODE r = RALRINOR.RALRINOR_KeyRequest(nonce, ref kn, ref sign1, ref deviceNonce, ref log);
            Console.WriteLine("Job 26: RALRINOR_KeyRequest -> " + r + ", KN " + HexUpper(kn) + ", device nonce " + HexUpper(deviceNonce) + ", signature " + (sign1 ?? new byte[0]).Length + " bytes");
            string xml = "", ap = "", rkn = "", ka = "", kb = "", ce = "", pedkNonce = "";
            // PEDK takes KN and the device nonce back as uppercase hex and the signature as raw
            // bytes; it returns the AP, RKN, KA, KB and a new nonce, which SetKeys consumes.
            rt = PL.ralrinor_PEDK(true, group, HexUpper(kn), sign1, HexUpper(deviceNonce), serial, user, pwd, ref xml, ref ap, ref rkn, ref ka, ref kb, ref ce, ref pedkNonce, ref log);
            Console.WriteLine("Job 26: ralrinor_PEDK -> " + rt + ", AP " + ap + ", KB " + kb.Length / 2 + " bytes, KA " + ka.Length / 2 + " bytes, nonce " + pedkNonce);
            string cmd = "";
            // SetKeys passes PEDK's outputs to the reader; reader.Keys is then read to show which
            // key slots it now holds.
            r = RALRINOR.RALRINOR_SetKeys(rkn, ap, kb, ka, pedkNonce, "00000000", ref cmd, ref log);
            Console.WriteLine("Job 26: RALRINOR_SetKeys -> " + r + ", " + log + " reader key slots now " + string.Join(",", reader.Keys.Keys));
            string kv = "", pedkKA = "", pedknonce = "", outlog = "";
            // Verification uses the PEDK nonce; kv is then parsed for the slot, KSN and check
            // value that are printed.
            r = RALRINOR.RALRINOR_KeyVerification(pedkNonce, ref kv, ref pedkKA, ref pedknonce, ref log, ref outlog);
            string tr31 = "", type = "", ksn = "", slot = "", name = "", kcv = "";
            RALRINOR.Parse_ASN1_Structure("<ASN1_PASSWORD>", kv, ref tr31, ref type, ref ksn, ref slot, ref name, ref kcv, ref log);
            Console.WriteLine("Job 26: RALRINOR_KeyVerification -> " + r + ", key slot " + slot + ", KSN " + ksn + ", check value " + kcv);
            string rkmsBB = "";
            // PEDV gets the verification outputs converted from hex to bytes; rkmsBB is filled on
            // success.
            rt = PL.ralrinor_PEDV(true, group, Common.getByteArray(kv), Common.getByteArray(pedkKA), Common.getByteArray(pedknonce), serial, user, pwd, ref rkmsBB, ref xml, ref log);
            Console.WriteLine("Job 26: ralrinor_PEDV -> " + rt + ", rkmsBB " + rkmsBB);
            // The parsed check value inside kv is replaced with "000000", so PEDV receives
            // verification data whose check value differs from the one the reader produced.
            rt = PL.ralrinor_PEDV(true, group, Common.getByteArray(kv.Replace(kcv, "000000")), Common.getByteArray(pedkKA), Common.getByteArray(pedknonce), serial, user, pwd, ref rkmsBB, ref xml, ref log);
            Console.WriteLine("Job 26: ralrinor_PEDV with another check value -> " + rt + ", " + log);
            // Mistake: no device certificate.
            Console.WriteLine("Job 26: ralrinor_PEDI(empty certificate) -> " + PL.ralrinor_PEDI(true, new byte[0], group, serial, user, pwd, ref csk, ref cek, ref nonce, ref log));
            // IDG is restored for the jobs that follow.
            UseProtocol(DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
        }

        // Job 27: RKI command strings and parsers offline, on certificates, nonces and replies the run makes.
        static void Job27_OfflineRkiStrings()
        {
            // A certificate issued by StandInCA for a fresh key gives the command builders real
            // DER input without a reader.
            var key = StandIns.StandInCA.NewKey();
            byte[] cert = StandIns.StandInCA.Issue(new Org.BouncyCastle.Asn1.X509.X509Name("CN=RKI offline"), key.Public).GetEncoded();
            // 8 random bytes, so nonce is a 16-character uppercase hex string.
            string nonce = HexUpper(StandIns.StandInCA.RandomBytes(8)), cmd = "", log = "";
            // The same certificate fills both certificate arguments; cmd is hex, so Length / 2 is
            // its byte count and its first 12 characters are its first six bytes.
            RETURN_CODE r = RALRINOR.Create_SendCertificatesCommandString("IDTECH_VIVOPAY", HexUpper(cert), HexUpper(cert), ref cmd);
            Console.WriteLine("Job 27: Create_SendCertificatesCommandString -> " + r + ", " + cmd.Length / 2 + " bytes, starts " + cmd.Substring(0, 12));
            r = RALRINOR.Create_KeyRequestCommandString("IDTECH_VIVOPAY", nonce, ref cmd);
            Console.WriteLine("Job 27: Create_KeyRequestCommandString(nonce " + nonce + ") -> " + r + ", " + cmd);
            r = RALRINOR.Create_KeyVerificationCommandString("IDTECH_VIVOPAY", nonce, ref cmd);
            Console.WriteLine("Job 27: Create_KeyVerificationCommandString -> " + r + ", " + cmd);
            string kn = "", rsa = "", deviceNonce = "";
            // A key-request reply built by hand from fixed hex pieces and the run's nonce is split
            // by the parser into KN, signature and device nonce.
            r = RALRINOR.Parse_KeyRequest("IDTECH_VIVOPAY", "0400" + "0000000A" + "0800" + nonce + "0300" + "ABCDEF", ref kn, ref rsa, ref deviceNonce, ref log);
            Console.WriteLine("Job 27: Parse_KeyRequest -> " + r + ", KN " + kn + ", device nonce " + deviceNonce + ", signature " + rsa);
            string tr31 = "", type = "", ksn = "", slot = "", name = "", kcv = "";
            // A fixed hex input is parsed here instead of a reader's verification data, and every
            // out field is printed.
            bool ok = RALRINOR.Parse_ASN1_Structure("<ASN1_PASSWORD>", "0200B1AA" + "0100" + "02" + "0A5FF33F02731E996C2C65C3" + "0100" + "05" + "0300" + "4B4559" + "0300" + "123456",
                                                    ref tr31, ref type, ref ksn, ref slot, ref name, ref kcv, ref log);
            Console.WriteLine("Job 27: Parse_ASN1_Structure -> " + ok + ", TR-31 " + tr31 + ", type " + type + ", KSN " + ksn + ", slot " + slot + ", name " + name + ", check value " + kcv);
            // parseSetKeys is given five fixed bytes, and its result is printed directly.
            Console.WriteLine("Job 27: RALRINORUtility parseSetKeys(76 00 36 00 00) -> " + new RALRINORUtility.RALRINOR().parseSetKeys(new byte[] { 0x76, 0x00, 0x36, 0x00, 0x00 }));
            new RALRINORUtility.CommandHelper().create_IDGCommandString(new[] { "0102030405" }, ref cmd, ref log);
            Console.WriteLine("Job 27: CommandHelper.create_IDGCommandString(0102030405) -> " + cmd);
            // GetTempFileName creates an empty file; the nonce text is written into it, read back
            // as hex, and the file is deleted.
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, nonce);
            Console.WriteLine("Job 27: IO.ReadHexFileReturnHexString -> " + RALRINORUtility.IO.ReadHexFileReturnHexString(file));
            System.IO.File.Delete(file);
            // Mistake: a wrong ASN.1 token password.
            ok = RALRINOR.Parse_ASN1_Structure("password", "0100AA", ref tr31, ref type, ref ksn, ref slot, ref name, ref kcv, ref log);
            Console.WriteLine("Job 27: Parse_ASN1_Structure(wrong password) -> " + ok + ", " + log);
        }

        // Job 28: the VP3300 relays the key server's commands (key request, set keys, verification) and its replies.
        static void Job28_KeyServerRki(ReaderStandIn reader, KeyHostStandIn host)
        {
            // The key count is taken first, so the output shows how many keys the key-server flow
            // added to the reader.
            int before = reader.Keys.Count;
            // device_startRALRINOR reaches the key host through CmdString.KeyServer, which
            // UseForSettings set; the host finds the reader by the hex of its ASCII serial in the
            // request path.
            RETURN_CODE rt = VP3300_device.IDTech_device.device_startRALRINOR();
            Console.WriteLine("Job 28: device_startRALRINOR (" + reader.SerialNumber + " registered) -> " + rt + ", reader keys " + before + " -> " + reader.Keys.Count);
            // Once the serial is removed, the host's lookup fails and it answers a JSON error
            // whose reason is RETURN_CODE_FAIL in hex; rt is also printed in hex so the two can be
            // compared.
            host.Devices.Remove(reader.SerialNumber);
            rt = VP3300_device.IDTech_device.device_startRALRINOR();
            Console.WriteLine("Job 28: device_startRALRINOR (serial not registered) -> " + rt + " (0x" + ((int)rt).ToString("X") + ")");
            // The serial is registered again, so the host is left as this job found it.
            host.Devices.Add(reader.SerialNumber);
        }

        // Job 29: a user's custom keys from the key host.
        static void Job29_CustomKeys(KeyHostStandIn host)
        {
            // The user name depends on the account running the program: an account named "build"
            // gives "build-rki".
            string user = Environment.UserName + "-rki", reply = "";
            // The host answers GetCustomKeys with its success code followed by this stored text,
            // which holds a random 5-byte KSID and a 16-byte BDK in hex.
            host.CustomKeys[user] = "KSID=" + HexUpper(StandIns.StandInCA.RandomBytes(5)) + ";BDK=" + HexUpper(StandIns.StandInCA.RandomBytes(16));
            bool ok = RALRINORWeb.API.GetCustomKeys(true, false, user, ref reply);
            // The reply is split after two characters: first the code, then the stored key text.
            Console.WriteLine("Job 29: GetCustomKeys(" + user + ") -> " + ok + ", code " + reply.Substring(0, 2) + ", keys " + reply.Substring(2));
            // Mistake: an empty user name.
            ok = RALRINORWeb.API.GetCustomKeys(true, false, "", ref reply);
            Console.WriteLine("Job 29: GetCustomKeys(\"\") -> " + ok + ", " + reply);
        }
    }
}
