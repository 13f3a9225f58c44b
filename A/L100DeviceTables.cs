// The obfuscator's constant table (LF.B) and string table (IF.Q) read by L100_device/IDTech_device.Commands.cs.
// Recovered by aligning that file method by method with its readable twin VP3300_device/IDTech_device.Commands.cs
// (same 21 methods in the same order; device_pingDevice(ip, comm) with VP3300_device/IDTech_device.Files.cs).
// LF indexes rise by 4 in IL order, so each LF.B(n) lines up with one twin literal or name; the names below are the twin's.
// "use:" marks values no twin shows, fixed by how the file uses them. Unknown command strings are "": those methods
// (device_getNonce for nonces under 20 bytes, device_getDateTime, device_setDateTime) stop at their length guard.
using System.Threading.Tasks;
using IDTechSDK;

namespace A
{
    /// <summary>
    /// LF.B maps an index that rises in steps of 4 to the integer the command code needs at that
    /// point. Cases share a value when several methods repeat the same literal or check.
    /// </summary>
    internal static class LF
    {
        /// <summary>
        /// B finds its result through one switch. An enum member is cast to int, and an IDTechComm
        /// field is read at call time. Any index not listed falls through to the throw at the end.
        /// </summary>
        internal static int B(int n)
        {
            switch (n)
            {
                case 6412: case 6416: case 6436: case 6440: // use: buffers the twin lacks, sized like its others
                case 6460: case 6464: case 6532: case 6536: case 6688: case 6692: case 6708: case 6712: case 6724: case 6728:
                case 6860: case 6864: case 6884: case 6888: case 6904: case 6908: case 7136: case 7140: case 7216: case 7220:
                case 7304: case 7308: case 7380: case 7384: return 256;
                case 6420: case 6444: return 2048;
                case 6424: case 6448: return (int)RETURN_CODE.INVALID_FIRMWARE_LENGTH;
                case 6428: case 6528: case 6984: return (int)TaskCreationOptions.None;
                case 6432: case 6452: case 7132: case 7492: return (int)RETURN_CODE.SUCCESS;
                case 6988: return (int)RETURN_CODE.SUCCESS; // use: returned after starting the task (twin body differs)
                case 6456: case 7012: case 7016: case 7020: case 7048: case 7508: return (int)RETURN_CODE.FAILED;
                case 6468: return 32;
                case 6540: case 6696: case 6716: case 6732: case 6868: case 6892: case 6912: case 7144: case 7224: case 7312:
                case 7396: return 20;
                case 6472: case 6544: case 6700: case 6720: case 6736: case 6872: case 6896: case 6916: case 7148: case 7228:
                case 7316: case 7400: return (int)RETURN_CODE.INVALID_COMMAND_LENGTH;
                case 6476: case 6548: case 6740: case 6876: case 6900: case 6920: case 7072: case 7092: case 7112: case 7152:
                // LOGGING_ENABLED is read on each call and turned into 1 or 0, so a caller
                // comparing against an int follows the flag's current setting.
                case 7232: case 7320: case 7404: return IDTechComm.LOGGING_ENABLED ? 1 : 0;
                // The firmware, MAC and EMV commands each take their own IDTechComm timeout field,
                // read when B is called, so changing one field retimes only that command.
                case 6480: return IDTechComm.CMD_FW_commandTimeout;
                case 6744: return IDTechComm.CMD_MAC_commandTimeout;
                case 6880: return IDTechComm.CMD_EMV_commandTimeout;
                // ACK reply check: response[3] != ACK || Length < 8; Length 5 or 7 and [0] == ESCAPE -> ([1] << 8) + [2]
                case 6484: case 6552: case 6924: case 7156: case 7236: case 7324: case 7408: return 3;
                // The reply-check groups line up column by column. For each column, 6484 gives
                // offset 3, 6488 gives ACK, 6492 gives minimum length 8, 6496 and 6500 give the
                // short lengths, 6504 gives index 0, and 6508 gives ESCAPE.
                case 6488: case 6556: case 6928: case 7160: case 7240: case 7328: case 7412: return IDTechComm.ACK;
                case 6492: case 6560: case 6932: case 7164: case 7244: return 8;
                // Worked example: a 5-byte reply whose byte 0 equals ESCAPE, with bytes 1 and 2 of
                // 0x12 and 0x34, gives (0x12 << 8) + 0x34 = 0x1234.
                case 6496: case 6564: case 6936: case 7168: case 7248: case 7332: case 7416: return 5;
                case 6500: case 6568: case 6940: case 7172: case 7252: case 7336: case 7420: return 7;
                // Index 0 and the value 0 share this row, so renumbering it would shift every one
                // of the seven reply checks at once.
                case 6504: case 6572: case 6944: case 7176: case 7256: case 7340: case 7424: return 0;
                case 6508: case 6576: case 6948: case 7180: case 7260: case 7344: case 7428: return IDTechComm.ESCAPE;
                case 6512: case 6580: case 6952: case 7184: case 7264: case 7348: case 7432: return 1;
                case 6516: case 6584: case 6956: case 7188: case 7268: case 7352: case 7436: return 8;
                case 6520: case 6588: case 6960: case 7192: case 7272: case 7356: case 7440: return 2;
                // Each of the seven columns ends with INVALID_ACK, so a method running this check
                // gets its failure code from the same column as its offsets.
                case 6524: case 6592: case 6964: case 7196: case 7276: case 7360: case 7444: return (int)RETURN_CODE.INVALID_ACK;
                // device_getSpectrumProKSN
                case 6596: return 5;
                case 6600: return 6;
                case 6604: case 6612: case 6636: return 0;
                case 6608: case 6616: case 6648: case 6652: return 1;
                case 6620: case 6668: return 8;
                case 6624: case 6644: case 6664: return 2;
                // 0x3F and 0xC0 are complementary patterns (0x3F | 0xC0 = 0xFF), with 0xFF also
                // returned at 6672 and 6680.
                case 6628: case 6660: return 0x3F;
                case 6632: case 6656: return 16;
                case 6640: return 0xC0;
                case 6672: case 6680: return 0xFF;
                case 6676: return 3;
                case 6684: case 6704: return 1; // isExtendedCommand = true
                // device_retrieveAIDList
                case 6748: case 6768: case 6776: case 6792: case 6800: return 8;
                case 6752: case 6828: return 4;
                case 6756: return (int)RETURN_CODE.ICC_EMV_TLV_DATA_FORMAT_NOTSUPPORTED;
                case 6760: case 6812: case 6816: case 6820: case 6844: case 6852: return 0;
                case 6764: return 9;
                case 6772: return 0xED;
                case 6780: return 0x7F;
                case 6784: case 6832: return 2;
                case 6788: case 6804: case 6808: return 10;
                case 6796: return 6;
                // device_getNonce
                case 6968: case 6980: return 16;
                case 6972: return 7;
                case 6976: return 0;
                // device_startRALRINOR_PKI_Task, device_startRALRINOR
                case 6992: return (int)RETURN_CODE.RESPONSE_AVAILABLE;
                case 6996: case 7004: case 7064: case 7084: case 7104: return 1;
                case 7000: case 7008: case 7076: case 7096: case 7120: case 7124: return 0;
                case 7024: case 7044: return 0; // use: while (step == B(7044)) must enter once, as the twin's loop does
                case 7028: return (int)RETURN_CODE.URL_CANT_REACH_TO_SERVER;
                case 7032: return (int)RETURN_CODE.RALRINOR_PARAMETER_INCORRECT;
                case 7036: return 99;
                case 7040: return (int)RETURN_CODE.INVALID_RESPONSE;
                case 7052: return (int)RETURN_CODE.SERIALNO_NOTSET;
                case 7056: return (int)RETURN_CODE.LAST_RESPONSE_NEEDED;
                case 7060: case 7080: case 7100: case 7128: return 16;
                case 7068: case 7088: case 7108: return 2;
                case 7116: return 1500;
                // device_pollCardReader, device_getBatteryVoltage, device_getDateTime, device_setDateTime
                case 7200: case 7212: return 2;
                case 7204: return 6;
                case 7208: case 7284: case 7372: case 7388: return 0;
                case 7280: case 7296: case 7300: case 7364: return 7;
                case 7288: return 5;
                case 7292: return 1;
                case 7368: return 11;
                case 7376: return 3;
                case 7392: return 12;
                // device_listenForCardRemoval
                case 7448: return Common.ICC_STATUS_SCR_ABSENT;
                case 7452: case 7500: return 100;
                case 7456: return Common.LED_STATUS_READY;
                case 7460: return Common.ICC_CMD_LEDCONTROL_IDLE;
                case 7464: case 7468: return Common.LED_IDLE_OFFBUSY;
                case 7472: return Common.ICC_CMD_LEDCONTROL_CARDREMOVED;
                case 7476: return Common.LED_CARDREMOVED;
                case 7480: return Common.LED_STATUS_OFF;
                // The event type and device state are enum members cast to int, so a renumbered
                // EVENT_NOTIFICATION_Types or DeviceState is picked up on rebuild.
                case 7484: return (int)EVENT_NOTIFICATION_Types.PROCESSCARD_CLEANUP;
                case 7488: return (int)DeviceState.Connected;
                case 7496: return 4000;
                case 7504: return Common.LED_IDLE_READY;
                // device_pingDevice(ip, comm), twin IDTech_device.Files.cs
                case 7512: return 32;
                case 7516: return 0; // twin: new byte[0], filled there by grsiP2Command, here never
                case 7520: return Common.grsiP2Min_Len; // use: twin Constants.MIN_COMMAND_LEN has no value in the code
                case 7524: return (int)RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
                case 7528: case 7560: case 7572: return 1;
                // The ping timeout comes from IDT_Device.RP_SDK_TIMEOUT rather than a literal, so
                // it moves with that setting.
                case 7532: return IDT_Device.RP_SDK_TIMEOUT;
                case 7536: case 7548: return 0;
                case 7540: case 7544: case 7552: return 2; // 7540 use: the length guard before reading [2]
                case 7556: return 0xFF;
                case 7564: return 6;
                case 7568: return 7;
                // Success and failure use RETURN_CODE_DO_SUCCESS and RETURN_CODE_NG, distinct from
                // the SUCCESS and FAILED codes the other methods get.
                case 7576: return (int)RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                case 7580: return (int)RETURN_CODE.RETURN_CODE_NG;
            }
            // An index with no case throws, so a misaligned index fails loudly instead of silently
            // yielding 0.
            throw new System.ArgumentOutOfRangeException(nameof(n));
        }
    }

    /// <summary>
    /// IF.Q does for strings what LF.B does for integers: one switch from an irregularly spaced
    /// index to the text the command code uses there.
    /// </summary>
    internal static class IF
    {
        /// <summary>
        /// Q returns string literals, plus one value read from Common, so no string is built at run
        /// time.
        /// </summary>
        internal static string Q(int n)
        {
            switch (n)
            {
                // Common.AIDstring is "unencrypted", the key under which processTLVByFFE4 stores
                // each FFE4 group's tags. Looking a group up with this value finds those tags.
                case 1005: return Common.AIDstring;
                case 1028: return "Response";
                case 1037: return "Name";
                case 1046: return "9F0601";
                case 1059: return "9F7C";
                case 1101: return "-3";
                case 1104: return "-1";
                // Two indexes share this value, so the command code reads the same text at two
                // separate points.
                case 1107: case 1466: return "https://keyserver.example/api/sendlastrsp/";
                case 1249: return "/";
                case 1252: return "ret";
                case 1265: return "ERR ";
                case 1274: return "reason";
                case 1295: return "cmd";
                case 1310: return "0x";
                case 1315: return "https://keyserver.example/api/getrsp/";
                case 1449: case 1600: return "dataMessage";
                case 1617: return "https://keyserver.example/api/RepeatUntilClosed/";
                // The order is seconds, minutes, 24-hour hour, day, month, two-digit year, each
                // two digits, giving 12 characters per timestamp.
                case 1768: return "ssmmHHddMMyy";
                case 1072: case 1751: case 1797: return ""; // command strings no twin shows (see top)
            }
            // As in B, an index with no case throws ArgumentOutOfRangeException instead of
            // returning null or "".
            throw new System.ArgumentOutOfRangeException(nameof(n));
        }
    }
}
