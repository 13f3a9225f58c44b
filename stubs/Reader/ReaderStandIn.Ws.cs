// Stand-in for the card reader device: the reader's certificates (CEK, CSK) and remote key loading
// (commands 0xAF 0x97 / 0x94 / 0xA3 of NEO2_ws.IDTech_ws), answered in the layout that engine parses:
// [0] 0x6F, [1] the sub-command, [2] 0x04, status [17]; on error the status pair [19] (frame), [20] (code) for
// Common.getIDGError; data from [23]. The reader refuses (status 0x05) a key block with no key in it, and a
// certificate read before any was loaded.
using System.Collections.Generic;

namespace IDTechSDK.Stubs
{
    public partial class ReaderStandIn
    {
        public readonly Dictionary<string, byte[]> WsCertificates = new Dictionary<string, byte[]>();
        public readonly List<byte[]> LoadedKeys = new List<byte[]>();
        public int KeysRemaining;

        static byte[] WsReply(Command c, byte status, byte[] data)
        {
            byte[] r = new byte[23];
            r[0] = 0x6F; r[1] = c.Sub; r[2] = 0x04; r[17] = status; r[20] = status;
            return Cat(r, data);
        }

        // ws_sendCertificates: 2-byte big-endian length and CEK, then the same for CSK.
        [P2(0xAF, 0x97)]
        byte[] WsSendCertificates(Command c)
        {
            byte[] d = c.Data;
            int cek = d[0] << 8 | d[1], csk = d[2 + cek] << 8 | d[3 + cek];
            WsCertificates["CEK"] = WsField(d, 2, cek);
            WsCertificates["CSK"] = WsField(d, 4 + cek, csk);
            return WsReply(c, 0, new byte[0]);
        }

        [P2(0xAF, 0x94)]
        byte[] WsGetCertificate(Command c)
        {
            return WsCertificates.TryGetValue("CSK", out byte[] csk) ? WsReply(c, 0, csk) : WsReply(c, 0x05, new byte[0]);
        }

        // ws_keyLoading: 21 00 keysRemaining 00 00 00 ok, then four little-endian-length fields: SKT, ANS1, nonce, signature.
        [P2(0xAF, 0xA3)]
        byte[] WsKeyLoading(Command c)
        {
            byte[] d = c.Data;
            int sktLen = d[7] | d[8] << 8;
            if (sktLen == 0) return WsReply(c, 0x05, new byte[0]);
            LoadedKeys.Add(WsField(d, 9, sktLen));
            KeysRemaining = d[2];
            return WsReply(c, 0, new byte[0]);
        }

        static byte[] WsField(byte[] b, int at, int n) { byte[] r = new byte[n]; System.Array.Copy(b, at, r, 0, n); return r; }
    }
}
