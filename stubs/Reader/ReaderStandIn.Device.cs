// Stand-in for the card reader device: device settings and modes (L100 model number, MSR masking and track format,
// PIN key slot, date, EMV terminal data, CAPKs and kernel version, firmware loader, PAE pass-through, poll/burst mode,
// merchant records). Writes go to Settings (or the stores below) and reads answer from them, in the layout each engine parses.
// Picked here (no file shows them): the reader's error statuses (0x05 bad data, 0x0D no record, under frame byte 0x00), the
// firmware loader's one-byte 0x00 packet acknowledgement, and the PAE text queries "MODEL", "SERIAL", "FIRMWARE".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IDTechSDK.Stubs
{
    public partial class ReaderStandIn
    {
        public string KernelVersion = "EMV L2 Kernel 1.0";
        /// <summary>EMV terminal data (tag -> whole TLV), CAPKs (RID+index -> key), merchant records (index -> record).</summary>
        public readonly SortedDictionary<string, byte[]> TerminalData = new SortedDictionary<string, byte[]>();
        public readonly Dictionary<string, byte[]> Capks = new Dictionary<string, byte[]>();
        public readonly Dictionary<int, byte[]> MerchantRecords = new Dictionary<int, byte[]>();
        /// <summary>Firmware packets received since the last erase; Loading while the loader takes packets.</summary>
        public readonly List<byte[]> FirmwarePackets = new List<byte[]>();
        public bool Loading;

        const byte BadData = 0x05, NoRecord = 0x0D;

        byte[] setting(string name, byte[] dflt) { return Settings.TryGetValue(name, out byte[] v) ? v : dflt; }

        // BER-TLV data objects (tag 1-3 bytes, length 1-3 bytes) of b from index i; null when b is not TLV.
        static List<KeyValuePair<string, byte[]>> tlvs(byte[] b, int i)
        {
            var list = new List<KeyValuePair<string, byte[]>>();
            while (i < b.Length)
            {
                int start = i;
                if ((b[i++] & 0x1F) == 0x1F) while (i < b.Length && (b[i++] & 0x80) != 0) { }
                if (i >= b.Length) return null;
                string tag = BitConverter.ToString(b, start, i - start).Replace("-", "");
                int len = b[i++];
                if (len > 0x80) { int n = len & 0x7F; len = 0; while (n-- > 0 && i < b.Length) len = len << 8 | b[i++]; }
                if (i + len > b.Length) return null;
                i += len;
                list.Add(new KeyValuePair<string, byte[]>(tag, b.Skip(start).Take(i - start).ToArray()));
            }
            return list;
        }

        // ---- L100 config_getModelNumber: [0]=00, then the model from [3], 1 trailing byte.
        [Raw("10 F3")]
        byte[] L100ModelReply(Command c)
        {
            return Cat(new byte[3], Ascii(Model), new byte[1]);
        }

        // ---- NEO2 masking and track format ("57" form: 57, length (2), status, TLV).
        static byte[] form57(byte status, byte[] tlv) { return Cat(new byte[] { 0x57 }, BE16(tlv.Length), new[] { status }, tlv); }

        [P2(0x01, 0x41)]
        byte[] NEO2SetMasking(Command c)
        {
            if (c.Data.Length != 5) return form57(BadData, new byte[0]);
            Settings["masking"] = new[] { c.Data[1], c.Data[2], c.Data[3], c.Data[4], c.Data[0] }; // pre post ascii hex flag
            return form57(0, new byte[0]);
        }

        [P2(0x01, 0x42)]
        byte[] NEO2GetMasking(Command c)
        {
            byte[] m = setting("masking", null);
            return form57(0, m == null ? new byte[0] : Cat(new byte[] { 0x30, 0x05 }, m));
        }

        [P2(0x01, 0x43)]
        byte[] NEO2SetTrackFormat(Command c)
        {
            if (c.Data.Length < 6) return form57(BadData, new byte[0]);
            Settings["trackFormat"] = new[] { c.Data[5] };
            return form57(0, new byte[0]);
        }

        [P2(0x01, 0x44)]
        byte[] NEO2GetTrackFormat(Command c)
        {
            return form57(0, Cat(new byte[] { 0x61, 0x01 }, setting("trackFormat", new byte[1])));
        }

        // VP3300 config_setPINKeySlot "53 10 03 01 slot" / config_getPINKeySlot "53 10": status, length, data.
        [Raw("53 10")]
        byte[] VP3300PINKeySlot(Command c)
        {
            if (c.Bytes.Length == 5 && c.Bytes[2] == 0x03 && c.Bytes[3] == 0x01)
            {
                Settings["pinKeySlot"] = new[] { c.Bytes[4] };
                return new byte[] { 0x00, 0x00 };
            }
            return Cat(new byte[] { 0x00, 0x01 }, setting("pinKeySlot", new byte[1]));
        }

        // VP3300 config_setDate / config_getDate: status [0], command echo [1..2], length [3], BCD century year month day [4..7].
        [P2(0xC1, 0x50)]
        byte[] VP3300SetDate(Command c)
        {
            if (c.Data.Length != 4) return new byte[] { BadData, 0x00, BadData, 0x00 };
            Settings["date"] = c.Data;
            return new byte[] { 0x00, c.Cmd, c.Sub, 0x00 };
        }

        [P2(0xC1, 0x51)]
        byte[] VP3300GetDate(Command c)
        {
            DateTime now = DateTime.Now;
            byte[] d = setting("date", new[] { bcd(now.Year / 100), bcd(now.Year % 100), bcd(now.Month), bcd(now.Day) });
            return Cat(new byte[] { 0x00, c.Cmd, c.Sub, (byte)d.Length }, d);
        }

        static byte bcd(int v) { return (byte)(v / 10 << 4 | v % 10); }

        // ---- EMV configuration.
        // NEO2 emv form: status [0] (>= 0x80 error; then frame [2], status [3]), command echo [1..2], length [5..6], data from [7].
        static byte[] neo2Emv(Command c, byte[] data) { return Cat(new byte[] { 0x00, c.Cmd, c.Sub, 0x00, 0x00 }, BE16(data.Length), data); }
        static byte[] neo2EmvError(byte status) { return new byte[] { 0x80, 0x00, 0x00, status, 0x00, 0x00, 0x00 }; }

        // terminal data after a count byte and a separator byte (NEO2 "00", VP3300 "FF")
        bool storeTerminalData(byte[] data)
        {
            var items = data.Length > 2 ? tlvs(data, 2) : null;
            if (items == null || items.Count == 0) return false;
            foreach (var t in items) TerminalData[t.Key] = t.Value;
            return true;
        }

        [P2(0xE4, 0x15)]
        byte[] NEO2SetTerminalData(Command c) { return storeTerminalData(c.Data) ? neo2Emv(c, new byte[0]) : neo2EmvError(BadData); }

        [P2(0xE6, 0x20)]
        byte[] NEO2RetrieveTerminalData(Command c) { return neo2Emv(c, TerminalData.Values.SelectMany(v => v).ToArray()); }

        // CAPK: RID (5) and index (1) first; at least a hash algorithm, a key algorithm and some modulus after them
        [P2(0xE3, 0x0B)]
        byte[] NEO2SetCAPK(Command c)
        {
            if (c.Data.Length < 9) return neo2EmvError(BadData);
            Capks[BitConverter.ToString(c.Data, 0, 6).Replace("-", "")] = c.Data;
            return neo2Emv(c, new byte[0]);
        }

        // VP3300 emv form: [2] neither 00 nor FF, status [7], length [8..9], data from [10].
        static byte[] vp3300Emv(Command c, byte status, byte[] data) { return Cat(new byte[] { 0x00, 0x00, c.Cmd, c.Sub, 0x00, 0x00, 0x00, status }, BE16(data.Length), data); }

        [P2(0xDF, 0x7B)]
        byte[] VP3300SetTerminalData(Command c) { return vp3300Emv(c, storeTerminalData(c.Data) ? (byte)0 : BadData, new byte[0]); }

        [P2(0xDF, 0x0B)]
        byte[] VP3300KernelVersion(Command c) { return vp3300Emv(c, 0, Ascii(KernelVersion)); }

        // ---- firmware loader (ViVOtech2 replies; data packets acknowledged with one 0x00 byte).
        [P2(0x22, 0x02)] [P2(0x22, 0x01)]
        byte[] LoaderMode(Command c) { return P2Frame(c.Cmd, 0, new byte[0]); }

        [P2(0x22, 0x04)]
        byte[] LoaderErase(Command c)
        {
            FirmwarePackets.Clear();
            Loading = true;
            return P2Frame(c.Cmd, 0, new byte[0]);
        }

        [P2(0x22, 0x06)]
        byte[] LoaderExit(Command c)
        {
            Loading = false;
            return P2Frame(c.Cmd, 0, new byte[0]);
        }

        // Any other raw command: a firmware packet while loading, else a PAE text command (ASCII, NUL padding, ETX).
        [Raw("")]
        byte[] RawData(Command c)
        {
            if (Loading)
            {
                FirmwarePackets.Add(c.Bytes);
                return new byte[] { 0x00 };
            }
            if (c.Bytes.Length < 2 || c.Bytes[c.Bytes.Length - 1] != 0x03) return null;
            string q = Encoding.ASCII.GetString(c.Bytes, 0, c.Bytes.Length - 1).TrimEnd('\0');
            string a = q == "MODEL" ? Model : q == "SERIAL" ? SerialNumber : q == "FIRMWARE" ? FirmwareVersion : null;
            return Ascii(a == null ? "ERR " + q : "OK " + a);
        }

        // ---- poll mode, burst mode, merchant records (ViVOtech2 replies).
        [P2(0x02, 0x45)]
        byte[] SetPollMode(Command c)
        {
            if (c.Data.Length != 1) return P2Frame(c.Cmd, BadData, new byte[0]);
            Settings["pollMode"] = c.Data;
            return P2Frame(c.Cmd, 0, new byte[0]);
        }

        [P2(0x03, 0x85)]
        byte[] GetPollMode(Command c) { return P2Frame(c.Cmd, 0, Cat(new byte[] { 0xDF, 0xEE, 0x7E, 0x01 }, setting("pollMode", new byte[1]))); }

        [P2(0x02, 0x0C)]
        byte[] SetBurstMode(Command c)
        {
            if (c.Data.Length != 5) return P2Frame(c.Cmd, BadData, new byte[0]);
            Settings["burstMode"] = new[] { c.Data[4] };
            return P2Frame(c.Cmd, 0, new byte[0]);
        }

        // record: 32 bytes 88.., index [32], enabled [33], merchant ID hash [34..], URL length [98], URL [99..]
        [P2(0x02, 0x1D)]
        byte[] SetMerchantRecord(Command c)
        {
            if (c.Data.Length < 99 || c.Data[32] > 4) return P2Frame(c.Cmd, BadData, new byte[0]);
            MerchantRecords[c.Data[32]] = c.Data.Take(99 + c.Data[98]).ToArray();
            return P2Frame(c.Cmd, 0, new byte[0]);
        }

        [P2(0x02, 0x1E)]
        byte[] GetMerchantRecord(Command c)
        {
            if (c.Data.Length != 1 || !MerchantRecords.TryGetValue(c.Data[0], out byte[] r)) return P2Frame(c.Cmd, NoRecord, new byte[0]);
            return P2Frame(c.Cmd, 0, r);
        }
    }
}
