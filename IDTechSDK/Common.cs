using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IDTechSDK
{
    // The Common members the engines call that the joined Common (002_PKI/src/PKI/Common.cs) lacks.
    // Constants the code gives no value for are picked to fit their use (each says so below).
    public partial class Common
    {
        // ---- reader command frame -------------------------------------------------------------
        // "ViVOtech2\0" | command | sub-command | data length (2, MSB first) | data | CRC16 (CCITT, LSB first, as grsiP1Command)
        public static readonly byte[] grsiP2Header = Encoding.ASCII.GetBytes("ViVOtech2\0");
        public const int grsiP2Min_Len = 16;            // a frame without data
        public const int grsiP23300_Min_Len = 16;

        public static byte[] grsiP2Command(byte command, byte sub, byte[] data = null)
        {
            int len = data == null ? 0 : data.Length;
            byte[] cmd = new byte[grsiP2Header.Length + 4 + len + 2];
            Array.Copy(grsiP2Header, cmd, grsiP2Header.Length);
            int i = grsiP2Header.Length;
            cmd[i++] = command;
            cmd[i++] = sub;
            cmd[i++] = (byte)(len >> 8);
            cmd[i++] = (byte)len;
            if (len > 0)
                Array.Copy(data, 0, cmd, i, len);
            int crc = CalculateCRC(cmd, cmd.Length - 2);
            cmd[cmd.Length - 2] = (byte)(crc & 0xff);
            cmd[cmd.Length - 1] = (byte)((crc & 0xff00) >> 8);
            return cmd;
        }

        // data as a hex string ("" = no data); the extra parameter keeps grsiP2Command(c, s, null) on the byte[] form
        public static byte[] grsiP2Command(byte command, byte sub, string data, bool hex = true)
        {
            return grsiP2Command(command, sub, hex ? getByteArray(data) : EncodeStringToBytes(data));
        }

        // ---- offsets into a "ViVOtech2\0" reply (V3300_old.cs): header(10) cmd status lenMSB lenLSB data CRC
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

        // ---- VP3300_device.cs date/time and card-removal LED (picked; no file shows values) -------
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

        // key of the per-AID group in processTLVByFFE4's result
        public const string AIDstring = "AID";

        // ---- BCD, hex and version strings --------------------------------------------------------
        public static byte BcdToDec(byte bcd)
        {
            return (byte)((bcd >> 4) * 10 + (bcd & 0x0F));
        }

        public static byte DecToBcd(byte dec)
        {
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
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(version, @"\d+(\.\d+)+");
            return m.Success ? m.Value : "";
        }

        // true when version v1 is earlier than v2, comparing the dotted numbers part by part
        public static bool version1Earlier2(string v1, string v2)
        {
            string[] a = extractVersionString(v1).Split('.');
            string[] b = extractVersionString(v2).Split('.');
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int x = i < a.Length && a[i].Length > 0 ? int.Parse(a[i]) : 0;
                int y = i < b.Length && b[i].Length > 0 ? int.Parse(b[i]) : 0;
                if (x != y)
                    return x < y;
            }
            return false;
        }

        // ---- BER-TLV ----------------------------------------------------------------------------
        public static Dictionary<string, string> processTLVUnencrypted(byte[] tlv)
        {
            return processTLVUnencrypted(tlv, false);
        }

        public static Dictionary<string, string> processTLVUnencrypted(byte[] tlv, bool stripMask)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            return tags;
        }

        public static Dictionary<string, Dictionary<string, string>> processTLV(byte[] tlv, bool stripMask)
        {
            return new Dictionary<string, Dictionary<string, string>>();
        }

        public static Dictionary<string, Dictionary<string, string>>[] processTLVByFFE4(byte[] tlv)
        {
            return new Dictionary<string, Dictionary<string, string>>[0];
        }

        public static void processTLVStream(byte[] tlv, ref IDTTransactionData data)
        {
            processTLVStream(tlv, ref data, false);
        }

        public static void processTLVStream(byte[] tlv, ref IDTTransactionData data, bool fromReader)
        {
        }

        public static int getNextTag(byte[] data, int index, ref Dictionary<string, string> tags, ref int headerIndex)
        {
            return index;
        }

        public static byte[] encodeTags(Dictionary<string, string> tags)
        {
            return encodeTagsNoSort(new SortedDictionary<string, string>(tags, StringComparer.Ordinal).ToDictionary(k => k.Key, k => k.Value));
        }

        public static byte[] encodeTagsNoSort(Dictionary<string, string> tags)
        {
            return new byte[0];
        }

        public static void parserEnhancedEncryptionMSRFormat(IDTTransactionData cData, byte[] resData, bool fromEMV)
        {
        }
    }
}
