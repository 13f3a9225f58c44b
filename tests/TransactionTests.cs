/*
 * Drives contact EMV transactions through the VP3300 and NEO2 (VP5300) APIs, and feeds hand-built
 * result frames straight to the VP3300 parser. The constructor installs a device callback that
 * copies each event's state, return code, result, advise and reversal flags, and decoded tags into
 * calls. Whenever card data is present, the callback also signals arrived. Result waits on that
 * signal and returns the newest record. Dispose removes the callback, clears emvEvent and closes
 * all devices, so state from one test does not reach the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IDTechSDK.Stubs;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>Contact EMV transactions and the decoding of unsolicited reader data.</summary>
    [Collection("Reader")]
    public class TransactionTests : IDisposable
    {
        readonly ReaderFixture fx;
        /// <summary>
        /// Written by the callback and read by Result, always under a lock on the list itself.
        /// </summary>
        readonly List<(DeviceState state, RETURN_CODE rt, EMV_RESULT_CODE result, bool advise, bool reversal, Dictionary<string, string> tags)> calls =
            new List<(DeviceState, RETURN_CODE, EMV_RESULT_CODE, bool, bool, Dictionary<string, string>)>();
        /// <summary>
        /// Signalled only by callbacks that carry card data; being an AutoResetEvent, each WaitOne
        /// consumes exactly one signal.
        /// </summary>
        readonly AutoResetEvent arrived = new AutoResetEvent(false);

        public TransactionTests(ReaderFixture fx)
        {
            this.fx = fx;
            fx.Use();
            // the parser clears the card data after the callback: keep what it decoded
            IDT_Device.callback = (sender, type, state, data, cd, rt, ip) =>
            {
                // When there is no card data, the record holds result 0, both flags false and null
                // tags.
                lock (calls) calls.Add((state, rt, cd?.emv_resultCode ?? 0, cd?.emv_hasAdvise ?? false, cd?.emv_hasReversal ?? false,
                    cd == null ? null : Common.processTLVUnencrypted(cd.emv_unencryptedTags)));
                if (cd != null) arrived.Set();
            };
        }

        public void Dispose()
        {
            IDT_Device.callback = null;
            IDT_Device.emvEvent = false; // a frame the parser took without a result leaves it set
            Profile.closeAllDevices();
            fx.Use();
        }

        // the last result, once the listener is done with it
        (DeviceState state, RETURN_CODE rt, EMV_RESULT_CODE result, bool advise, bool reversal, Dictionary<string, string> tags) Result()
        {
            // If no card-data callback arrives within 5 seconds, the test fails.
            Assert.True(arrived.WaitOne(5000));
            Thread.Sleep(200);
            // Returns the newest record, which is not necessarily the one that set arrived.
            lock (calls) return calls.Last();
        }

        /// <summary>
        /// XORs every byte with 0x55; applying it twice gives back the input. The decode tests
        /// expect the parser to recover the TLV from bytes in this form.
        /// </summary>
        static byte[] Obfuscated(byte[] b) { return b.Select(x => (byte)(x ^ 0x55)).ToArray(); }

        // result frames as parse.cs reads them: VP3300 (sender IDT_DEVICE_IDTECH_VP3300_USB) with its two little-endian lengths, NEO2 without
        static byte[] Frame(bool neo2, byte r4, byte r5, byte[] tlv)
        {
            // Each length fits in one byte. For example, a 4-byte TLV gives {0, 6, 0, 4, 0}; a TLV
            // longer than 253 bytes would wrap.
            byte[] lengths = neo2 ? new byte[0] : new byte[] { 0, (byte)(tlv.Length + 2), 0, (byte)tlv.Length, 0 };
            // Layout is a 7-byte header carrying r4 and r5 at offsets 4 and 5, then the lengths,
            // the TLV, and a 00 00 03 trailer. A 4-byte TLV therefore yields 7 + 5 + 4 + 3 = 19
            // bytes on VP3300 and 14 on NEO2.
            return ReaderStandIn.Cat(new byte[] { 0x02, 0, 0, 0x06, r4, r5, 0x00 }, lengths, tlv, new byte[] { 0, 0, 0x03 });
        }

        void Decode(IDT_DEVICE_Types sender, byte[] data)
        {
            // Set before every parse; Dispose clears it because a frame parsed without a result
            // leaves it set.
            IDT_Device.emvEvent = true;
            VP3300_parse.IDTech_parse.processReceivedData(sender, data);
        }

        [Fact]
        public void ContactEmvTransactionIsApprovedOnlineOnVP3300AndNEO2()
        {
            byte[] card = ReaderStandIn.Cat(ReaderStandIn.Tlv("5A", ReaderStandIn.Hex("4761739001010119")), ReaderStandIn.Tlv("5F24", ReaderStandIn.Hex("301231")));
            foreach (var device in new[] { IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB, IDT_DEVICE_Types.IDT_DEVICE_VP5300 })
            {
                bool neo2 = Profile.isNEO2(device);
                // Closing first lets each device type in the loop start from a fresh connection.
                Profile.closeAllDevices();
                IDT_Device.setDeviceType(device, DEVICE_INTERFACE_Types.TCP, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, "127.0.0.1");
                // The amount 250.75 comes back in tag 9F02 as 12 digits in minor units, giving
                // 000000025075.
                Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, neo2 ? NEO2_emv.IDTech_emv.emv_startTransaction(250.75, 0, 2, 0, 30, null, false)
                                                                      : VP3300_emv.IDTech_emv.emv_startTransaction(250.75, 0, 2, 0, 30, null, false));
                fx.Reader.InsertCard(new ReaderStandIn.ChipCard { Atr = ReaderStandIn.Hex("3B00") }, card);
                var r = Result();
                // Inserting the card produces the first card-data callback, which already carries
                // both the PAN and the amount tag.
                Assert.Equal(EMV_RESULT_CODE.IDTECH_EMV_SWIPE_NOT_ALLOWED_MSG, r.result);
                Assert.Equal("4761739001010119", r.tags["5A"]);
                Assert.Equal("000000025075", r.tags["9F02"]);
                Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, neo2 ? NEO2_emv.IDTech_emv.emv_authenticateTransaction(null) : VP3300_emv.IDTech_emv.emv_authenticateTransaction(null));
                r = Result();
                Assert.Equal(EMV_RESULT_CODE.IDTECH_EMV_ONLINE_REQUIRED, r.result);
                Assert.Equal("80", r.tags["9F27"]);
                // The response code is sent as ASCII, so tag 8A reads back as the hex 3030.
                byte[] code = ReaderStandIn.Ascii("00");
                Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, neo2 ? NEO2_emv.IDTech_emv.emv_completeTransaction(false, code, null, null, null)
                                                                      : VP3300_emv.IDTech_emv.emv_completeTransaction(false, code, null, null, null));
                r = Result();
                Assert.Equal(EMV_RESULT_CODE.IDTECH_EMV_APPROVED, r.result);
                Assert.Equal("3030", r.tags["8A"]);
                fx.Reader.RemoveCard();
            }
            // The cancel goes through the NEO2 API after the loop, while the VP5300 is still the
            // selected device.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, NEO2_emv.IDTech_emv.emv_cancelTransaction());
        }

        [Fact]
        public void NEO2AmountIsSentAsDigitsWhereTheDecimalSeparatorIsAComma()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // In de-DE the decimal separator is a comma, yet 63.91 must still reach 9F02 as
            // 000000006391.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_VP5300, DEVICE_INTERFACE_Types.TCP, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, "127.0.0.1");
                Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, NEO2_emv.IDTech_emv.emv_startTransaction(63.91, 0, 2, 0, 30, null, false));
                fx.Reader.InsertCard(new ReaderStandIn.ChipCard { Atr = ReaderStandIn.Hex("3B00") }, ReaderStandIn.Tlv("5A", ReaderStandIn.Hex("4761739001010119")));
                Assert.Equal("000000006391", Result().tags["9F02"]);
            }
            finally
            {
                // The finally block restores the thread culture even when an assertion fails, then
                // removes the card and cancels the transaction so no later test inherits them.
                Thread.CurrentThread.CurrentCulture = culture;
                fx.Reader.RemoveCard();
                NEO2_emv.IDTech_emv.emv_cancelTransaction();
            }
        }

        [Fact]
        public void ObfuscatedResultFramesAreDecodedIntoTransactionData()
        {
            byte[] tlv = ReaderStandIn.Cat(ReaderStandIn.Tlv("5A", ReaderStandIn.Hex("5413330089010434")), ReaderStandIn.Tlv("9F27", new byte[] { 0x80 }));
            // The same TLV is sent in both frame layouts, so both records must decode identically.
            Decode(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB, Obfuscated(Frame(false, 0x00, 0x04, tlv)));
            Decode(IDT_DEVICE_Types.IDT_DEVICE_VP5300, Obfuscated(Frame(true, 0x00, 0x04, tlv)));
            // One frame gives exactly one callback.
            Assert.Equal(2, calls.Count);
            Assert.All(calls, c =>
            {
                Assert.Equal(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, c.state);
                Assert.Equal(EMV_RESULT_CODE.IDTECH_EMV_ONLINE_REQUIRED, c.result);
                Assert.Equal("5413330089010434", c.tags["5A"]);
                Assert.Equal("80", c.tags["9F27"]);
            });
        }

        [Fact]
        public void ResultCodeComesFromTagDFEE25BeforeTheFrameBytes()
        {
            // frame bytes: [4] bit 0 = advise, [5] = result
            Decode(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB, Obfuscated(Frame(false, 0x01, 0x02, ReaderStandIn.Tlv("9F27", new byte[] { 0x40 }))));
            // DFEE25: result with 0x0200 = reversal, 0x0100 = advise
            Decode(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB, Obfuscated(Frame(false, 0x01, 0x02, ReaderStandIn.Tlv("DFEE25", new byte[] { 0x02, 0x03 }))));
            // With no DFEE25 tag, frame byte 5 = 0x02 gives APPROVED and bit 0 of byte 4 sets
            // advise.
            Assert.Equal((EMV_RESULT_CODE.IDTECH_EMV_APPROVED, true, false), (calls[0].result, calls[0].advise, calls[0].reversal));
            // DFEE25 = 0x0203 takes precedence over the frame bytes: low byte 0x03 gives DECLINED,
            // 0x0200 sets reversal, and advise is false because 0x0100 is clear, even though byte
            // 4 still has bit 0 set.
            Assert.Equal((EMV_RESULT_CODE.IDTECH_EMV_DECLINED, false, true), (calls[1].result, calls[1].advise, calls[1].reversal));
        }

        [Fact]
        public void NotificationFrameIsTakenWithoutCallback()
        {
            Decode(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB, Obfuscated(ReaderStandIn.Hex("0100023B4D0003")));
            // This frame must not reach the callback at all.
            Assert.Empty(calls);
        }

        [Fact]
        public void StartRefusesAmountOrTimeoutOutOfRange()
        {
            // Each API answers out-of-range arguments with its own code: 100000000 as the amount
            // or 61 as the timeout are refused here with RETURN_CODE_INVALID_PARAMETER_ERROR_NE.
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE, VP3300_emv.IDTech_emv.emv_startTransaction(100000000, 0, 2, 0, 30, null, false));
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE, VP3300_emv.IDTech_emv.emv_startTransaction(10, 0, 2, 0, 61, null, false));
            // On NEO2, a negative amount gives RETURN_CODE_INVALID_PARAMETER and a timeout of 4
            // gives RETURN_CODE_INVALID_TIMEOUT.
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_PARAMETER, NEO2_emv.IDTech_emv.emv_startTransaction(-1, 0, 2, 0, 30, null, false));
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_TIMEOUT, NEO2_emv.IDTech_emv.emv_startTransaction(10, 0, 2, 0, 4, null, false));
            // A start that was refused must leave processingEMV false, so a later start is not
            // blocked.
            Assert.False(IDTechComm.currentComm().processingEMV);
        }
    }
}
