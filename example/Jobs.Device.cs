/*
 * Runs the device-level jobs through the VP3300, NEO2 and L100 engines. Most are set-then-get
 * round trips whose parsed result is printed through Show, so empty, null and zero-padded strings
 * stay visible. Starting values such as slot -1 and mode 0xFF make a get that wrote nothing stand
 * out. MakeFirmwareImage builds a synthetic Intel-HEX image for Job 14. Job 14 swaps
 * IDT_Device.callback like the card jobs, but it forwards other senders to the saved callback and
 * waits for a final status.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace IDTechSDK.Example
{
    // Device jobs: identity (2), settings (3), EMV kernel configuration (4), firmware update (14), pass-through (15),
    // modes and records (16). Each prints what the engine parsed from the reader and one mistake the code refuses.
    partial class Program
    {
        /// <summary>
        /// Null shows as (null), and other strings are quoted with each NUL shown as \0, so "" and
        /// a zero-padded field look different.
        /// </summary>
        static string Show(string s) { return s == null ? "(null)" : "\"" + s.Replace("\0", "\\0") + "\""; }

        static void Job2_DeviceIdentity()
        {
            string serial = "", version = "", model = "";
            RETURN_CODE rt = VP3300_config.IDTech_config.config_getSerialNumber(ref serial, "");
            Console.WriteLine("Job 2: VP3300 config_getSerialNumber -> " + rt + ", serial " + Show(serial));
            rt = VP3300_device.IDTech_device.device_getFirmwareVersion(ref version, "");
            Console.WriteLine("Job 2: VP3300 device_getFirmwareVersion -> " + rt + ", " + Show(version));
            byte[] type = new byte[6];
            rt = VP3300_device.IDTech_device.device_getProductType(ref type);
            Console.WriteLine("Job 2: VP3300 device_getProductType -> " + rt + ", " + Show(Encoding.ASCII.GetString(type)));
            rt = NEO2_config.IDTech_config.config_getSerialNumber(ref serial, "");
            Console.WriteLine("Job 2: NEO2 config_getSerialNumber -> " + rt + ", serial " + Show(serial));
            rt = L100_config.IDTech_config.config_getModelNumber(ref model);
            Console.WriteLine("Job 2: L100 config_getModelNumber -> " + rt + ", model " + Show(model));
            // Mistake: an address where no reader answers.
            rt = VP3300_config.IDTech_config.config_getSerialNumber(ref serial, "127.0.0.2");
            Console.WriteLine("Job 2: config_getSerialNumber at an address with no reader -> " + rt);
        }

        static void Job3_ReaderSettings()
        {
            // With zero starting values, a get that writes nothing prints zeros and NUL mask
            // characters.
            byte pre = 0, post = 0, ascii = 0, hex = 0, format = 0;
            bool exp = false;
            RETURN_CODE rt = NEO2_config.IDTech_config.config_setMasking(2, 3, (byte)'*', (byte)'0', true);
            RETURN_CODE rt2 = NEO2_config.IDTech_config.config_getMasking(ref pre, ref post, ref ascii, ref hex, ref exp);
            // The mask bytes are cast back to char, so the '*' and '0' that were set can be read
            // directly in the output.
            Console.WriteLine("Job 3: NEO2 config_setMasking(2, 3, '*', '0', true) -> " + rt + "; config_getMasking -> " + rt2 +
                              ": prePAN " + pre + ", postPAN " + post + ", ascii '" + (char)ascii + "', hex '" + (char)hex + "', maskExp " + exp);
            rt = NEO2_config.IDTech_config.config_setTrackFormat(4);
            rt2 = NEO2_config.IDTech_config.config_getTrackFormat(ref format);
            Console.WriteLine("Job 3: NEO2 config_setTrackFormat(4) -> " + rt + "; config_getTrackFormat -> " + rt2 + ", format " + format);
            // slot starts at -1, outside any slot, so a get that wrote nothing is visible.
            int slot = -1, y = 0, m = 0, d = 0;
            rt = VP3300_config.IDTech_config.config_setPINKeySlot(1);
            rt2 = VP3300_config.IDTech_config.config_getPINKeySlot(ref slot);
            Console.WriteLine("Job 3: VP3300 config_setPINKeySlot(1) -> " + rt + "; config_getPINKeySlot -> " + rt2 + ", slot " + slot);
            rt = VP3300_config.IDTech_config.config_setDate(2031, 7, 14);
            rt2 = VP3300_config.IDTech_config.config_getDate(ref y, ref m, ref d);
            // The date prints without zero padding, as plain numbers joined by dashes.
            Console.WriteLine("Job 3: VP3300 config_setDate(2031, 7, 14) -> " + rt + "; config_getDate -> " + rt2 + ", " + y + "-" + m + "-" + d);
            // Mistake: 7 clear PAN digits at the front (0..6 allowed).
            rt = NEO2_config.IDTech_config.config_setMasking(7, 4, 0x20, 0x46, false);
            Console.WriteLine("Job 3: config_setMasking with prePAN 7 -> " + rt);
        }

        static void Job4_EmvKernelConfiguration()
        {
            // terminal country code 9F1A, terminal type 9F35, additional capabilities 9F40
            byte[] tlv = Common.getByteArray("9F1A0208409F3501229F4005F000F0A001");
            RETURN_CODE rt = NEO2_emv.IDTech_emv.emv_setTerminalData(tlv);
            Console.WriteLine("Job 4: NEO2 emv_setTerminalData(9F1A, 9F35, 9F40) -> " + rt);
            rt = VP3300_emv.IDTech_emv.emv_setTerminalData(Common.getByteArray("9F33036028C89F1C083132333435363738"));
            Console.WriteLine("Job 4: VP3300 emv_setTerminalData(9F33, 9F1C) -> " + rt);
            byte[] back = null;
            // back stays null if the engine returns no data, and then "no TLV" is printed instead
            // of a parse.
            rt = NEO2_emv.IDTech_emv.emv_retrieveTerminalData(ref back);
            var tags = back == null ? null : Common.processTLVUnencrypted(back);
            Console.WriteLine("Job 4: NEO2 emv_retrieveTerminalData -> " + rt + ", " + (tags == null ? "no TLV" : string.Join(" ", tags.Select(t => t.Key + "=" + t.Value))));
            var rnd = new Random();
            // Two CAPK indexes are sent under the same RID; they print as "92" and "94".
            foreach (byte index in new byte[] { 0x92, 0x94 })
            {
                byte[] modulus = new byte[128];
                rnd.NextBytes(modulus);
                // The CAPK is the RID (5 bytes), the index, two fixed bytes and a 128-byte random
                // modulus: 5 + 1 + 2 + 128 = 136 bytes, the length printed.
                byte[] capk = Common.combineByteArrays(Common.getByteArray("A000000003" + index.ToString("X2") + "0101"), modulus);
                rt = NEO2_emv.IDTech_emv.emv_setCAPK(capk);
                Console.WriteLine("Job 4: NEO2 emv_setCAPK(RID A000000003, index " + index.ToString("X2") + ", " + capk.Length + " bytes) -> " + rt);
            }
            string kernel = "";
            rt = VP3300_emv.IDTech_emv.emv_getEMVKernelVersion(ref kernel);
            Console.WriteLine("Job 4: VP3300 emv_getEMVKernelVersion -> " + rt + ", " + Show(kernel));
            // Mistakes: an empty TLV; bytes that are not TLV.
            Console.WriteLine("Job 4: emv_setTerminalData(empty) -> " + NEO2_emv.IDTech_emv.emv_setTerminalData(new byte[0]) +
                              "; emv_setTerminalData(9F1A with a missing byte) -> " + NEO2_emv.IDTech_emv.emv_setTerminalData(Common.getByteArray("9F1A0208")));
        }

        /// <summary>An Intel-HEX image in the layout updateFirmwareIDG reads: `packets` 16-byte data records (":10", first two
        /// bytes the packet's extra length, 0), then the loader records at 0x8000, 0x9C40 and 0xC350, then end of file.</summary>
        static byte[] MakeFirmwareImage(int packets, Random rnd)
        {
            var sb = new StringBuilder();
            // Builds one Intel-HEX record: a colon, the count, a 4-digit address, record type 00,
            // the data and a checksum byte.
            Func<int, int, byte[], string> line = (count, addr, data) =>
            {
                // The checksum is the two's complement of the low byte of count + both address
                // bytes + data. A sum of 0x123 gives (byte)-0x123 = 0xDD, and 0x123 + 0xDD = 0x200
                // ends in 00.
                int sum = count + (addr >> 8) + (addr & 0xFF) + data.Sum(b => b);
                return ":" + count.ToString("X2") + addr.ToString("X4") + "00" + Common.getHexStringFromBytes(data) + ((byte)-sum).ToString("X2") + "\r\n";
            };
            // Zeroing bytes 0 and 1 makes every packet's extra length 0.
            Func<int, byte[]> packet = n => { byte[] p = new byte[n]; rnd.NextBytes(p); p[0] = p[1] = 0; return p; };
            // Addresses step by 16 from 0, and X4 keeps four digits only while i * 16 ≤ 0xFFFF.
            // Packets from 2048 up would reach the loader address 0x8000.
            for (int i = 0; i < packets; i++)
                sb.Append(line(0x10, i * 16, packet(16)));
            // the loader records carry the 16-byte packet that the parser copies (more than their count field says)
            sb.Append(line(0x08, 0x8000, packet(16))).Append(line(0x08, 0x9C40, packet(16))).Append(line(0x18, 0xC350, packet(24)));
            // This is the end-of-file record: count 00, type 01, checksum FF.
            sb.Append(":00000001FF\r\n");
            // With 260 packets, the image has 260 data lines of 45 characters, two loader lines of
            // 45, one of 61 and the 13-character end record, for 11864 bytes.
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        static void Job14_FirmwareUpdate(Stubs.ReaderStandIn reader)
        {
            // 260 packets keep the image far above the 2048-byte minimum tried at the end of the
            // job.
            byte[] image = MakeFirmwareImage(260, new Random());
            var done = new ManualResetEventSlim();
            IDT_Device.Callback app = IDT_Device.callback;
            IDT_Device.callback = (sender, type, state, data, cardData, rt, ip) =>
            {
                // Callbacks from other senders go on to the saved application callback, so only
                // firmware progress is handled here.
                if (sender != "firmware") { app?.Invoke(sender, type, state, data, cardData, rt, ip); return; }
                // Bytes 1-2 and 3-4 are big-endian packet numbers. Because << binds tighter than
                // |, bytes 0x01, 0x2C give 300.
                int w = data == null ? 0 : data[1] << 8 | data[2], last = data == null ? 0 : data[3] << 8 | data[4];
                // DO_CONTINUE progress is printed only for every 100th packet; any other code
                // always prints, with its raw data.
                if (rt != RETURN_CODE.RETURN_CODE_DO_CONTINUE || w % 100 == 0)
                    Console.WriteLine("  firmware callback " + rt + (data == null ? "" : rt == RETURN_CODE.RETURN_CODE_DO_CONTINUE ? ", packet " + w + " of 0.." + last : ", data " + BitConverter.ToString(data)));
                // Any code other than OK, DO_CONTINUE or DO_NEXT is taken as the end of the
                // update.
                if (rt != RETURN_CODE.RETURN_CODE_OK && rt != RETURN_CODE.RETURN_CODE_DO_CONTINUE && rt != RETURN_CODE.RETURN_CODE_DO_NEXT)
                    done.Set();
            };
            RETURN_CODE r = VP3300_device.IDTech_device.device_updateDeviceFirmware(image, "");
            Console.WriteLine("Job 14: VP3300 device_updateDeviceFirmware(" + image.Length + "-byte Intel-HEX image) -> " + r + " (runs in the background)");
            // The wait lasts at most 60 s; the callback is restored even if no end was reported.
            done.Wait(60000);
            IDT_Device.callback = app;
            // The packet count comes from the reader object's own record, not from the engine.
            Console.WriteLine("Job 14: the reader's loader took " + reader.FirmwarePackets.Count + " packets");
            // Mistake: an image shorter than 2048 bytes.
            Console.WriteLine("Job 14: device_updateDeviceFirmware(100 bytes) -> " + VP3300_device.IDTech_device.device_updateDeviceFirmware(new byte[100], ""));
        }

        static void Job15_PassThrough()
        {
            // Each query is sent as a pass-through string with a 2000 ms timeout. answer starts as
            // "" so an unset answer prints as "".
            foreach (string q in new[] { "MODEL", "FIRMWARE" })
            {
                string answer = "";
                RETURN_CODE rt = L100_device.IDTech_device.device_sendPAE(q, ref answer, 2000, "");
                Console.WriteLine("Job 15: L100 device_sendPAE(\"" + q + "\") -> " + rt + ", " + Show(answer));
            }
            // Mistake: a data command shorter than 5 bytes.
            byte[] resp = null;
            // "7E26" is 2 bytes as hex, below the 5-byte minimum.
            Console.WriteLine("Job 15: VP3300 device_sendDataCommand_ext(\"7E26\") -> " + VP3300_device.IDTech_device.device_sendDataCommand_ext("7E26", true, ref resp, 1000, false));
        }

        static void Job16_ModesAndRecords()
        {
            // mode starts at 0xFF, not the mode being set, so an unwritten result is visible.
            byte mode = 0xFF;
            RETURN_CODE rt = VP3300_device.IDTech_device.device_setPollMode(1);
            RETURN_CODE rt2 = VP3300_device.IDTech_device.device_getPollMode(ref mode);
            Console.WriteLine("Job 16: VP3300 device_setPollMode(1) -> " + rt + "; device_getPollMode -> " + rt2 + ", mode " + mode);
            rt = VP3300_device.IDTech_device.device_setBurstMode(1);
            // Reads burstMode off the current IDTechComm, which shows whether the engine recorded
            // the mode on the connection object.
            Console.WriteLine("Job 16: VP3300 device_setBurstMode(1) -> " + rt + ", connection burstMode " + IDTechComm.currentComm().burstMode);
            // Each row holds an index, a merchant ID and a URL, and the index is parsed with
            // int.Parse for both the set and the get.
            string[][] merchants = { new[] { "1", "MERCHANT-0001", "https://pay.example.net/m1" }, new[] { "3", "MERCHANT-0003", "https://pay.example.net/m3" } };
            foreach (string[] m in merchants)
            {
                byte[] record = null;
                rt = VP3300_device.IDTech_device.device_setMerchantRecord(int.Parse(m[0]), true, m[1], m[2]);
                rt2 = VP3300_device.IDTech_device.device_getMerchantRecord(int.Parse(m[0]), ref record);
                Console.WriteLine("Job 16: device_setMerchantRecord(" + m[0] + ", " + m[1] + ", " + m[2] + ") -> " + rt +
                                  "; device_getMerchantRecord(" + m[0] + ") -> " + rt2 + ", " + Show(record == null ? null : Encoding.ASCII.GetString(record)));
            }
            // Mistake: merchant record index 5 (0..4 allowed).
            Console.WriteLine("Job 16: device_setMerchantRecord(5, ...) -> " + VP3300_device.IDTech_device.device_setMerchantRecord(5, true, "M", "u"));
        }
    }
}
