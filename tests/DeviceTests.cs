/*
 * Drives the device, configuration, EMV, pass-through and firmware engines against the shared
 * reader, and checks that what they write can be read back. Engines named for different products
 * are mixed freely, because all of them send over the one connection that ReaderFixture.Use
 * selects. Firmware update results arrive through the static IDT_Device.callback, which the test
 * swaps in and restores. The last tests check status decoding through getIDGError and inputs that
 * the engines answer with their own error codes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace IDTechSDK.Tests
{
    // Identity, settings, EMV configuration, firmware update, pass-through and reader mode through the engines, then the status decoding and the refusals they rest on.
    [Collection("Reader")]
    public class DeviceTests
    {
        readonly ReaderFixture fx;
        public DeviceTests(ReaderFixture fx) { this.fx = fx; fx.Use(); }

        const RETURN_CODE OK = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        [Fact]
        public void IdentityIsReadFromTheReader()
        {
            string version = "", serial = "", model = "";
            // The array passed by ref is sized to the model name, because the test decodes all of
            // it as ASCII and compares it with the model.
            byte[] type = new byte[fx.Reader.Model.Length];
            Assert.Equal(OK, VP3300_device.IDTech_device.device_getFirmwareVersion(ref version, ""));
            Assert.Equal(OK, VP3300_device.IDTech_device.device_getProductType(ref type));
            // The serial and model are read through other engine classes than the version; all of
            // them reach the same selected device.
            Assert.Equal(OK, NEO2_config.IDTech_config.config_getSerialNumber(ref serial, ""));
            Assert.Equal(OK, L100_config.IDTech_config.config_getModelNumber(ref model));
            Assert.Equal(fx.Reader.FirmwareVersion, version);
            Assert.Equal(fx.Reader.Model, Encoding.ASCII.GetString(type));
            Assert.Equal(fx.Reader.SerialNumber, serial);
            Assert.Equal(fx.Reader.Model, model);
        }

        [Fact]
        public void SettingsAreReadBack()
        {
            byte pre = 0, post = 0, ascii = 0, hex = 0;
            bool exp = false;
            int slot = -1, y = 0, m = 0, d = 0;
            // The five values must come back unchanged from getMasking. Boxing them as objects
            // lets a single assertion compare the bytes and the bool together.
            Assert.Equal(OK, NEO2_config.IDTech_config.config_setMasking(1, 2, 0x23, 0x41, true));
            Assert.Equal(OK, NEO2_config.IDTech_config.config_getMasking(ref pre, ref post, ref ascii, ref hex, ref exp));
            Assert.Equal(new object[] { (byte)1, (byte)2, (byte)0x23, (byte)0x41, true }, new object[] { pre, post, ascii, hex, exp });
            Assert.Equal(OK, VP3300_config.IDTech_config.config_setPINKeySlot(1));
            Assert.Equal(OK, VP3300_config.IDTech_config.config_getPINKeySlot(ref slot));
            Assert.Equal(1, slot);
            // setDate takes year, month and day, and getDate hands them back by ref in the same
            // order.
            Assert.Equal(OK, VP3300_config.IDTech_config.config_setDate(2029, 12, 31));
            Assert.Equal(OK, VP3300_config.IDTech_config.config_getDate(ref y, ref m, ref d));
            Assert.Equal(new[] { 2029, 12, 31 }, new[] { y, m, d });
        }

        [Fact]
        public void TerminalDataAndKeysAreStored()
        {
            byte[] tlv = null;
            string kernel = "";
            // The terminal data is a TLV string of three tags. 9F1A carries two bytes and 9F33
            // three, and after parsing they come back as the hex strings checked below.
            Assert.Equal(OK, NEO2_emv.IDTech_emv.emv_setTerminalData(Common.getByteArray("9F1A0202509F3501219F3303E0F8C8")));
            // The CAPK record starts with the RID and index, the first six bytes, which the reader
            // uses as its key. After the header come 32 key bytes made from the 64 'C' hex digits.
            Assert.Equal(OK, NEO2_emv.IDTech_emv.emv_setCAPK(Common.getByteArray("A000000004FA0101" + new string('C', 64))));
            Assert.Equal(OK, NEO2_emv.IDTech_emv.emv_retrieveTerminalData(ref tlv));
            Assert.Equal(OK, VP3300_emv.IDTech_emv.emv_getEMVKernelVersion(ref kernel));
            var tags = Common.processTLVUnencrypted(tlv);
            Assert.Equal("0250", tags["9F1A"]);
            Assert.Equal("E0F8C8", tags["9F33"]);
            Assert.True(fx.Reader.Capks.ContainsKey("A000000004FA"));
            Assert.Equal(fx.Reader.KernelVersion, kernel);
        }

        /// <summary>
        /// Builds Intel HEX text. It holds the given number of 16-byte data records at addresses 16
        /// apart, then three more records of 8, 8 and 24 bytes, then the end-of-file record. For
        /// 251 data records the reader receives 251 + 3 = 254 packets.
        /// </summary>
        static byte[] firmwareImage(int packets)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < packets; i++)
                sb.Append(":10" + (i * 16).ToString("X4") + "00" + "0000" + new string('A', 28) + "00\n");
            sb.Append(":08800000" + new string('0', 34) + "\n:089C4000" + new string('0', 34) + "\n:18C35000" + new string('0', 50) + "\n:00000001FF\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        [Fact]
        public void FirmwareUpdateReportsProgressAndCompletes()
        {
            var codes = new List<RETURN_CODE>();
            var done = new ManualResetEventSlim();
            IDT_Device.Callback before = IDT_Device.callback;
            // The callback also receives events from other senders. Only "firmware" events are
            // recorded. The first code other than success, continue or next is the final result
            // and releases the wait.
            IDT_Device.callback = (sender, type, state, data, card, rt, ip) =>
            {
                if (sender != "firmware") return;
                lock (codes) codes.Add(rt);
                if (rt != OK && rt != RETURN_CODE.RETURN_CODE_DO_CONTINUE && rt != RETURN_CODE.RETURN_CODE_DO_NEXT) done.Set();
            };
            // The update call returns success once it starts, and progress arrives later through
            // the callback, hence the 30-second wait. finally restores the callback and calls
            // fx.Use, so later tests again start on the loopback TCP device.
            try
            {
                Assert.Equal(OK, VP3300_device.IDTech_device.device_updateDeviceFirmware(firmwareImage(251), ""));
                Assert.True(done.Wait(30000));
            }
            finally { IDT_Device.callback = before; fx.Use(); }
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_COMPLETED, codes.Last());
            // Each 16-byte data record brings one DO_CONTINUE, giving 251 of them. The reader's
            // count of 254 also includes the three trailing records.
            Assert.Equal(251, codes.Count(c => c == RETURN_CODE.RETURN_CODE_DO_CONTINUE));
            Assert.Equal(254, fx.Reader.FirmwarePackets.Count);
        }

        [Fact]
        public void PassThroughHandsBackTheRawReply()
        {
            string answer = "";
            // device_sendPAE sends the text command and returns the reader's text reply, here OK
            // followed by its serial.
            Assert.Equal(OK, L100_device.IDTech_device.device_sendPAE("SERIAL", ref answer, 2000, ""));
            Assert.Equal("OK " + fx.Reader.SerialNumber, answer);

            // in a key-server step the reader's reply is handed back as well
            byte[] resp = null;
            // inRALRINOR is a static flag, so finally clears it even when the assertion fails and
            // later tests never run with it set.
            IDTechComm.inRALRINOR = true;
            // The command is B9 05 followed by eight data bytes. The test only checks the first
            // byte of the reply handed back, 0x70.
            try { Assert.Equal(OK, VP3300_device.IDTech_device.device_sendDataCommand_ext("B905" + "0102030405060708", true, ref resp, 20000, false)); }
            finally { IDTechComm.inRALRINOR = false; }
            Assert.Equal(0x70, resp[0]);
        }

        [Fact]
        public void PollModeAndMerchantRecordAreReadBack()
        {
            byte mode = 0xFF;
            byte[] record = null;
            Assert.Equal(OK, VP3300_device.IDTech_device.device_setPollMode(1));
            Assert.Equal(OK, VP3300_device.IDTech_device.device_getPollMode(ref mode));
            Assert.Equal(1, mode);
            // Record 2 is written, and getMerchantRecord returns the stored URL part as ASCII
            // bytes.
            Assert.Equal(OK, VP3300_device.IDTech_device.device_setMerchantRecord(2, true, "M-2", "https://m2.example.net"));
            Assert.Equal(OK, VP3300_device.IDTech_device.device_getMerchantRecord(2, ref record));
            Assert.Equal("https://m2.example.net", Encoding.ASCII.GetString(record));
        }

        [Fact]
        public void ReaderStatusIsDecodedByGetIDGError()
        {
            // the reader refuses a CAPK too short to hold its key (status 05 under frame byte 00)
            Assert.Equal((RETURN_CODE)0x3005, NEO2_emv.IDTech_emv.emv_setCAPK(Common.getByteArray("A000000004")));
            // 0xCC puts status 0x12 under 0x1000, as 0x66 does. A zero status is success even when
            // the frame byte is not zero. 0x57 is not a recognised frame byte.
            Assert.Equal((RETURN_CODE)0x1012, Common.getIDGError(0xCC, 0x12));
            Assert.Equal(OK, Common.getIDGError(0x66, 0x00));
            Assert.Equal(RETURN_CODE.RETURN_CODE_EXCEPTION_ERROR, Common.getIDGError(0x57, 0x05));
        }

        [Fact]
        public void HarmlessMistakesAreRefusedBeforeSending()
        {
            byte[] resp = null;
            // Each call has one input out of range, and each engine answers with its own code. The
            // inputs are masking digit counts of 7 and 4, month 13, empty terminal data, a TLV
            // whose length byte outruns its data, a 2047-byte image, a two-byte command and
            // merchant record index 5.
            Assert.Equal(RETURN_CODE.INVALID_DATA_RC, NEO2_config.IDTech_config.config_setMasking(7, 4, 0x20, 0x46, false));
            Assert.Equal(RETURN_CODE.INVALID_INPUT_ERR, VP3300_config.IDTech_config.config_setDate(2030, 13, 1));
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_PARAMETER, NEO2_emv.IDTech_emv.emv_setTerminalData(new byte[0]));
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_CHALLENGE_RESPONSE, NEO2_emv.IDTech_emv.emv_setTerminalData(Common.getByteArray("9F1A02")));
            Assert.Equal(RETURN_CODE.INVALID_FIRMWARE_LENGTH, VP3300_device.IDTech_device.device_updateDeviceFirmware(new byte[2047], ""));
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH, VP3300_device.IDTech_device.device_sendDataCommand_ext("7E26", true, ref resp, 500, false));
            Assert.Equal(RETURN_CODE.BAD_INPUT, VP3300_device.IDTech_device.device_setMerchantRecord(5, true, "M", "u"));
        }
    }
}
