using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IDTechSDK
{
    // The Common members the engines call that the joined Common (Common.Commands.cs) lacks.
    // Constants the code gives no value for are picked to fit their use (each says so below).
    public partial class Common
    {
        // ---- reader command frame -------------------------------------------------------------
        // "ViVOtech2\0" | command | sub-command | data length (2, MSB first) | data | CRC16 (CCITT, LSB first, as grsiP1Command)
        private static readonly byte[] grsiP2Header = Encoding.ASCII.GetBytes("ViVOtech2\0");
        public const int grsiP2Min_Len = 16;            // a frame without data
        public const int grsiP23300_Min_Len = 16;

        public static byte[] grsiP2Command(byte command, byte sub, byte[] data = null)
        {
            int len = data == null ? 0 : data.Length;
            // Size is the 10-byte header, command, sub-command, 2 length bytes, the data and 2 CRC
            // bytes. With no data that is 16 bytes, grsiP2Min_Len.
            byte[] cmd = new byte[grsiP2Header.Length + 4 + len + 2];
            Array.Copy(grsiP2Header, cmd, grsiP2Header.Length);
            int i = grsiP2Header.Length;
            cmd[i++] = command;
            cmd[i++] = sub;
            // Only the low 16 bits of the length are written, so data must stay under 65536 bytes.
            cmd[i++] = (byte)(len >> 8);
            cmd[i++] = (byte)len;
            if (len > 0)
                Array.Copy(data, 0, cmd, i, len);
            // The CRC covers everything before the two CRC bytes, header included, and is stored
            // low byte first.
            int crc = CalculateCRC(cmd, cmd.Length - 2);
            cmd[cmd.Length - 2] = (byte)(crc & 0xff);
            cmd[cmd.Length - 1] = (byte)((crc & 0xff00) >> 8);
            return cmd;
        }

        // data as a hex string ("" = no data); the extra parameter keeps grsiP2Command(c, s, null) on the byte[] form
        public static byte[] grsiP2Command(byte command, byte sub, string data, bool hex = true)
        {
            // With hex true, an invalid hex string becomes empty data, and the frame is still
            // built with length 0. With hex false, the text goes out as ASCII.
            return grsiP2Command(command, sub, hex ? getByteArray(data) : EncodeStringToBytes(data));
        }

        // ---- offsets into a "ViVOtech2\0" reply (IDTech_device.TerminalSettings.cs): header(10) cmd status lenMSB lenLSB data CRC
        public const int TRANS_OFFSET = 0;
        public const int idgOffset = 11;
        public const int lenOffset = 12;
        public const int strOffset = 13;
        public const int dataOffset = 14;
        public const int klen_uniqueIDs = 16;
        // a reply that starts (or, after a 2-byte report header, continues) with the V3 function class byte carries a prefix
        public const byte GRSI_V3_FUNC_CLASS_A1 = 0xA1;     // picked: no file shows a value
        public const int GRS_V3_PREFIX_LEN = 3;              // picked: class byte and the 2 bytes before it

        // timeout argument of the NEO2 config bulk transfers (picked: the longest timeout literal the engines pass)
        public const int comType_bulk = 0x1000;

        // ---- IDTech_device.Commands.cs date/time and card-removal LED (picked; no file shows values) -------
        public const byte ICC_CMD_DUKPT_CONTROL = 0x25;
        public const byte ICC_CMD_LEDCONTROL_IDLE = 0x01;
        public const byte ICC_CMD_LEDCONTROL_CARDREMOVED = 0x02;
        public const byte ICC_STATUS_SCR_ABSENT = 0x00;      // icc_getICCReaderStatus: 0 = no card
        public const int LED_STATUS_OFF = 0;                 // parse.cs: _ledStatus 0 = off
        public const int LED_STATUS_READY = 1;
        public const int LED_IDLE_READY = 3;                 // parse.cs: 2 = card inserted fail state
        public const int LED_IDLE_OFFBUSY = 4;
        public const int LED_CARDREMOVED = 5;

        public enum DEVICE_ACTION : uint
        {
            DEVICE_ACTION_MSR_CANCELED = 0x01,
        }

        // key of a group's tags in processTLVByFFE4's result (the parser reads "unencrypted")
        public const string AIDstring = "unencrypted";

        // ---- BCD, hex and version strings --------------------------------------------------------
        public static byte BcdToDec(byte bcd)
        {
            // 0x42 gives 42. Nibbles above 9 are not rejected: 0x1A gives 20.
            return (byte)((bcd >> 4) * 10 + (bcd & 0x0F));
        }

        public static byte DecToBcd(byte dec)
        {
            // Valid for 0..99: 42 gives 0x42, while 100 gives 0xA0.
            return (byte)(((dec / 10) << 4) | (dec % 10));
        }

        public static string getHexString(byte[] data)
        {
            return getHexStringFromBytes(data);
        }

        // the dotted version number inside a firmware version string ("VP3300 FW v1.01.023" -> "1.01.023")
        public static string extractVersionString(string version)
        {
            if (version == null)
                return "";
            // The match needs at least one dot, so "v12" gives "". Only the first match is used.
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(version, @"\d+(\.\d+)+");
            return m.Success ? m.Value : "";
        }

        // true when version v1 is earlier than v2, comparing the dotted numbers part by part; a part that one side
        // lacks or writes as '~' ("FW_01.50.~") matches any number
        public static bool version1Earlier2(string v1, string v2)
        {
            string[] a = extractVersionString(v1).Split('.');
            string[] b = extractVersionString(v2).Split('.');
            // Example: "1.2.10" against "1.10" compares 1 with 1, then 2 with 10, and returns
            // true. Equal versions give false, as does a side with no version, whose Split gives
            // one empty part.
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                if (a[i].Length == 0 || b[i].Length == 0)
                    break;
                int x = int.Parse(a[i]), y = int.Parse(b[i]);
                if (x != y)
                    return x < y;
            }
            return false;
        }

        // ---- BER-TLV ----------------------------------------------------------------------------
        // Tags and values are upper-case hex strings. A tag whose first byte ends in 11111 continues while bit 8 is set
        // (DFEE26, FFEE01), except the reader's 2-byte group tags FFE0..FFED;
        // a length >= 0x80 gives the number of length bytes that follow (0x81 xx, 0x82 xx xx).
        // skipPadding: '00' bytes may stand before, between or after the data objects (EMV Book 3, Annex B).

        // one data object at index; null when the buffer ends inside it
        private static string readTLV(byte[] data, ref int index, out string value)
        {
            value = null;
            int i = index;
            if (i >= data.Length)
                return null;
            int tagStart = i;
            // Example: 9F 02 06 ... reads tag 9F02, because 0x9F ends in 11111 and 0x02 has bit 8
            // clear. FF E4 stops after two bytes even though E4 has bit 8 set.
            if (data[i] == 0xFF && i + 1 < data.Length && data[i + 1] >= 0xE0 && data[i + 1] < 0xEE)
                i += 2;                                     // the reader's group tags FFE0..FFED (FFE4, FFE7) are 2 bytes
            else if ((data[i++] & 0x1F) == 0x1F)
                while (i < data.Length && (data[i++] & 0x80) == 0x80) { }
            if (i >= data.Length)
                return null;
            string tag = getHexStringFromBytes(subBytes(data, tagStart, i - tagStart));
            int len = data[i++];
            // 81 C8 gives 200 and 82 01 2C gives 300. More than three length bytes, or 0x80 alone,
            // make the object unreadable.
            if (len > 0x80)
            {
                int n = len & 0x7F;
                if (n > 3 || i + n > data.Length)
                    return null;
                len = 0;
                for (int k = 0; k < n; k++)
                    len = (len << 8) + data[i++];
            }
            else if (len == 0x80)
                return null;
            if (i + len > data.Length)
                return null;
            value = getHexStringFromBytes(subBytes(data, i, len));
            // index advances only when the whole object lies in the buffer; on a null return it
            // stays where it was.
            index = i + len;
            return tag;
        }

        /// <summary>
        /// Matches readTLV's length for values under 65536 bytes: 200 gives 81 C8 and 300 gives 82
        /// 01 2C. Longer values keep only the low 16 bits.
        /// </summary>
        private static byte[] encodeLength(int len)
        {
            if (len < 0x80)
                return new byte[] { (byte)len };
            if (len < 0x100)
                return new byte[] { 0x81, (byte)len };
            return new byte[] { 0x82, (byte)(len >> 8), (byte)len };
        }

        public static Dictionary<string, string> processTLVUnencrypted(byte[] tlv)
        {
            return processTLVUnencrypted(tlv, false);
        }

        // all data objects of a TLV stream; null when the stream is not valid TLV
        public static Dictionary<string, string> processTLVUnencrypted(byte[] tlv, bool skipPadding)
        {
            if (tlv == null)
                return null;
            Dictionary<string, string> tags = new Dictionary<string, string>();
            int index = 0;
            while (index < tlv.Length)
            {
                if (skipPadding && tlv[index] == 0x00)
                {
                    index++;
                    continue;
                }
                string value;
                string tag = readTLV(tlv, ref index, out value);
                if (tag == null)
                    return null;
                // A repeated tag overwrites the earlier value. One broken object discards the
                // whole result, including tags read before it. An empty array gives an empty
                // dictionary.
                tags[tag] = value;
            }
            return tags;
        }

        // the stream's data objects by set; the reader marks no encrypted or masked set in these streams,
        // so all go to "unencrypted" (the key the parser reads)
        public static Dictionary<string, Dictionary<string, string>> processTLV(byte[] tlv, bool skipPadding)
        {
            Dictionary<string, Dictionary<string, string>> sets = new Dictionary<string, Dictionary<string, string>>();
            // An invalid stream gives an empty set here, never null.
            sets["unencrypted"] = processTLVUnencrypted(tlv, skipPadding) ?? new Dictionary<string, string>();
            return sets;
        }

        // one entry per FFE4 group (a group of tags per AID / configuration), its tags under AIDstring
        public static Dictionary<string, Dictionary<string, string>>[] processTLVByFFE4(byte[] tlv)
        {
            List<Dictionary<string, Dictionary<string, string>>> groups = new List<Dictionary<string, Dictionary<string, string>>>();
            int index = 0;
            while (tlv != null && index < tlv.Length)
            {
                // Padding is always skipped here. Tags other than FFE4 are read and dropped, and
                // the first broken object ends the scan, keeping the groups found so far.
                if (tlv[index] == 0x00)
                {
                    index++;
                    continue;
                }
                string value;
                string tag = readTLV(tlv, ref index, out value);
                if (tag == null)
                    break;
                if (tag == "FFE4")
                {
                    Dictionary<string, Dictionary<string, string>> group = new Dictionary<string, Dictionary<string, string>>();
                    // Inner tags are read with padding skipped. A group that does not parse still
                    // adds an entry with no tags.
                    group[AIDstring] = processTLVUnencrypted(getByteArray(value), true) ?? new Dictionary<string, string>();
                    groups.Add(group);
                }
            }
            return groups.ToArray();
        }

        public static void processTLVStream(byte[] tlv, ref IDTTransactionData data)
        {
            processTLVStream(tlv, ref data, false);
        }

        // puts the stream's data objects into the transaction data's tag sets (getNextTag says which set)
        public static void processTLVStream(byte[] tlv, ref IDTTransactionData data, bool skipPadding)
        {
            int index = 0;
            while (tlv != null && index < tlv.Length)
            {
                if (skipPadding && tlv[index] == 0x00)
                {
                    index++;
                    continue;
                }
                Dictionary<string, string> tags = null;
                int used = 0;
                // getNextTag always returns 0, so every object goes to emv_unencryptedTags,
                // appended in stream order with repeats kept.
                int set = getNextTag(tlv, index, ref tags, ref used);
                // A broken object gives an empty dictionary, which ends the loop; tags already
                // appended stay.
                if (tags.Count == 0)
                    break;
                index += used;
                byte[] encoded = encodeTagsNoSort(tags);
                if (set == 1)
                    data.emv_encryptedTags = combineByteArrays(data.emv_encryptedTags, encoded);
                else if (set == 2)
                    data.emv_maskedTags = combineByteArrays(data.emv_maskedTags, encoded);
                else
                    data.emv_unencryptedTags = combineByteArrays(data.emv_unencryptedTags, encoded);
            }
        }

        // reads the data object at index into tags, sets used to its size, and returns its set (0 = unencrypted,
        // 1 = encrypted, 2 = masked: the parser's switch). A broken object gives no tag and uses the rest of the buffer.
        public static int getNextTag(byte[] data, int index, ref Dictionary<string, string> tags, ref int used)
        {
            tags = new Dictionary<string, string>();
            int end = index;
            string value;
            string tag = readTLV(data, ref end, out value);
            if (tag == null)
            {
                // At least 1, so a caller advancing by used always moves forward.
                used = Math.Max(1, data.Length - index);
                return 0;
            }
            tags[tag] = value;
            used = end - index;
            return 0;
        }

        // the tags as TLV bytes, in tag order
        public static byte[] encodeTags(Dictionary<string, string> tags)
        {
            if (tags == null)
                return new byte[0];
            // Ordinal order on the hex strings: "5A" before "9F02" before "DF01".
            return encodeTagsNoSort(tags.OrderBy(t => t.Key, StringComparer.Ordinal).ToDictionary(t => t.Key, t => t.Value));
        }

        // the tags as TLV bytes, in the dictionary's order
        public static byte[] encodeTagsNoSort(Dictionary<string, string> tags)
        {
            List<byte> tlv = new List<byte>();
            if (tags == null)
                return new byte[0];
            foreach (KeyValuePair<string, string> t in tags)
            {
                // A key or value that is not valid hex encodes as zero bytes.
                byte[] value = getByteArray(t.Value);
                tlv.AddRange(getByteArray(t.Key));
                tlv.AddRange(encodeLength(value.Length));
                tlv.AddRange(value);
            }
            return tlv.ToArray();
        }

        // ---- Enhanced Encryption MSR format (the readable twin is IDTech_parse.parserUniPayEncryptionMSRFormat) ----
        // [0] card encode type (bit 7 set = enhanced format), [1] track status, [2..4] track 1-3 lengths,
        // (block size as the twin: 16 when setTransactionAttributes marked TDES, else 8)
        // [5] clear/masked data sent (bits 0-2: tracks 1-3), [6] encrypted/hash data sent (bits 0-2 encrypted tracks,
        // 3-5 hashes, 6 session ID, 7 KSN); then masked tracks, encrypted tracks (padded to the key's block), session ID (8),
        // hashes (20 each), serial number (10), KSN (10). A block that still carries STX and its 2 length bytes is read after them.
        public static void parserEnhancedEncryptionMSRFormat(IDTTransactionData cData, byte[] resData, bool fromReader)
        {
            // A leading 0x02 (in more than 3 bytes) is read as STX and two length bytes, so the
            // fields start at 3. resData must hold at least p + 7 bytes.
            int p = resData[0] == 0x02 && resData.Length > 3 ? 3 : 0;
            // An msr_rawData set earlier is kept.
            if (cData.msr_rawData == null)
                cData.msr_rawData = resData;
            byte encodeType = resData[p];
            // Bit 7 is masked off and 1 is added: 0x80 gives 1.
            cData.msr_cardType = (CAPTURE_ENCODE_TYPE)((encodeType & 0x7F) + 1);      // 0 ISO/ABA, 1 AAMVA, ...
            cData.msr_captureEncodeStatus = resData[p + 1];
            int[] len = { resData[p + 2], resData[p + 3], resData[p + 4] };
            byte clearSent = resData[p + 5];
            byte encSent = resData[p + 6];
            int block = cData.captureEncryptType == CAPTURE_ENCRYPT_TYPE.IDT_TDES_ENCRYPT ? 16 : 8;
            int pos = p + 7;
            string[] tracks = new string[3];
            for (int t = 0; t < 3; t++)
            {
                // Masked tracks come first, in order 1 to 3, only when the clear bit is set and
                // the length is nonzero.
                if ((clearSent & (1 << t)) == 0 || len[t] == 0)
                    continue;
                tracks[t] = byteToString(resData, pos, len[t]);
                pos += len[t];
            }
            cData.msr_track1 = tracks[0]; cData.msr_track1Length = len[0];
            cData.msr_track2 = tracks[1]; cData.msr_track2Length = len[1];
            cData.msr_track3 = tracks[2]; cData.msr_track3Length = len[2];
            byte[][] enc = new byte[3][];
            for (int t = 0; t < 3; t++)
            {
                if ((encSent & (1 << t)) == 0 || len[t] == 0)
                    continue;
                // Encrypted tracks are rounded up to whole blocks: a 37-byte track takes 40 bytes
                // with block 8 and 48 with block 16. A track of length 0 takes none even when its
                // bit is set.
                int n = (len[t] + block - 1) / block * block;
                enc[t] = subBytes(resData, pos, n);
                pos += n;
            }
            cData.msr_encTrack1 = enc[0]; cData.msr_encTrack2 = enc[1]; cData.msr_encTrack3 = enc[2];
            if ((encSent & 0x40) == 0x40)
            {
                cData.msr_sessionID = subBytes(resData, pos, 8);
                pos += 8;
            }
            byte[][] hash = new byte[3][];
            for (int t = 0; t < 3; t++)
            {
                // Hashes depend only on bits 3-5, not on the track lengths, and take 20 bytes
                // each.
                if ((encSent & (0x08 << t)) == 0)
                    continue;
                hash[t] = subBytes(resData, pos, 20);
                pos += 20;
            }
            cData.msr_hashTrack1 = hash[0]; cData.msr_hashTrack2 = hash[1]; cData.msr_hashTrack3 = hash[2];
            // The serial number is read whenever 10 bytes remain, with no flag bit. The KSN then
            // needs bit 7 and another 10 bytes.
            if (resData.Length - pos >= 10)
            {
                cData.device_RSN = byteToString(resData, pos, 10);
                pos += 10;
            }
            if ((encSent & 0x80) == 0x80 && resData.Length - pos >= 10)
                cData.msr_KSN = subBytes(resData, pos, 10);
        }
    }
}
