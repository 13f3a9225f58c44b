using System;
using System.Collections.Generic;
using System.Threading;
using IDTechSDK.Stubs;
using Xunit;

namespace IDTechSDK.Tests
{
    [Collection("Reader")]
    public class CardTests : IDisposable
    {
        readonly ReaderFixture fx;
        public CardTests(ReaderFixture fx) { this.fx = fx; fx.Use(); }
        public void Dispose() { Profile.closeAllDevices(); fx.Use(); }

        // One connection, as the type whose result frames the parser decodes (IDT_DEVICE_IDTECH_VP3300_USB for the VP3300).
        static void connectAs(IDT_DEVICE_Types type)
        {
            Profile.closeAllDevices();
            IDT_Device.setDeviceType(type, DEVICE_INTERFACE_Types.TCP, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, "127.0.0.1");
        }

        // The outcome of one armed swipe: tracks 1, 2 and the reader serial (copied: the parser clears them after the callback),
        // "timeout" or the decode error.
        static object swipe(Func<SwipeCallback, TimeoutCallback, FailureCallback, RETURN_CODE> start, Action cardEvent)
        {
            object outcome = null;
            var done = new ManualResetEventSlim();
            // Each of the three callbacks stores its outcome and releases the wait. The success
            // outcome is a string array, so Assert.Equal compares it element by element. The start
            // call must return success before cardEvent runs.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, start(d => { outcome = new[] { d.msr_track1, d.msr_track2, d.device_RSN }; done.Set(); }, () => { outcome = "timeout"; done.Set(); },
                e => { outcome = e; done.Set(); }));
            cardEvent();
            // The wait's result is ignored. If no callback comes within 5000 ms, outcome stays
            // null and the caller's Assert.Equal fails on that null.
            done.Wait(5000);
            return outcome;
        }

        const string Track1 = "%B5413330089010434^TEST/CARD^2512101000000?", Track2 = ";5413330089010434=25121010000?";

        [Fact]
        public void ContactlessResultArrivesInTheCallback()
        {
            connectAs(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB);
            // 9F1B is the EMV terminal floor limit. The value 0x00001388 is 5000, which is 50.00
            // in minor units, and the offline approval asserted below depends on it.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_ctls.IDTech_ctls.ctls_setTerminalData(Common.getByteArray("9F1B0400001388")));
            IDTTransactionData got = null; Dictionary<string, string> tags = null;
            var done = new ManualResetEventSlim();
            IDT_Device.callback = (s, t, state, data, cd, rt, ip) =>
            {
                // Only the SWIPE_COMPLETED state carries the transaction data, so other states are
                // ignored and cannot release the wait early.
                if (state != DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED) return;
                got = cd; tags = Common.processTLVUnencrypted(cd.emv_unencryptedTags); done.Set();
            };
            // Amount 12.5 should come back in tag 9F02 as twelve digits in minor units,
            // 000000001250. The fifth argument, 30, is the timeout, which must be 1 to 250. The
            // return code is not checked here; the tap result is what gets asserted.
            VP3300_ctls.IDTech_ctls.ctls_startTransaction(12.5, 0, 2, 0, 30, null, false);
            Assert.True(fx.Reader.TapCard(new ReaderStandIn.ContactlessCard { Tags = { { "5A", "4761739001010010" } } }));
            Assert.True(done.Wait(5000));
            // The handler is cleared before the asserts, so a failing assert does not leave it set
            // for later tests.
            IDT_Device.callback = null;
            Assert.Equal(EMV_RESULT_CODE.IDTECH_EMV_APPROVED_OFFLINE, got.emv_resultCode);   // 12.50 is within the floor limit 50.00
            Assert.Equal("000000001250", tags["9F02"]);
            Assert.Equal("4761739001010010", tags["5A"]);
        }

        [Fact]
        public void SwipeTracksReachTheSwipeCallback()
        {
            connectAs(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB);
            Assert.Equal(new[] { Track1, Track2, fx.Reader.SerialNumber },
                swipe((s, t, f) => VP3300_msr.IDTech_msr.msr_startMSRSwipe(10, "", s, t, f), () => fx.Reader.Swipe(Track1, Track2, null)));
        }

        // Decode rules: the NEO2 reports a swipe as a TLV result whose DFEE23 carries the Enhanced MSR block.
        [Fact]
        public void Neo2SwipeTracksAreReadFromTheEnhancedBlockInDFEE23()
        {
            connectAs(IDT_DEVICE_Types.IDT_DEVICE_VP5300);
            Assert.Equal(new[] { Track1, Track2, fx.Reader.SerialNumber },
                swipe((s, t, f) => NEO2_msr.IDTech_msr.msr_startMSRSwipe(10, "", s, t, f), () => fx.Reader.Swipe(Track1, Track2, null)));
        }

        // Error paths.
        [Fact]
        public void ContactlessTimeoutOutside1To250IsRefused()
        {
            // Timeout 251 is one past the allowed 1 to 250 range, so the call is refused with
            // BAD_PARAM and no connectAs is needed.
            Assert.Equal(RETURN_CODE.RETURN_CODE_BAD_PARAM, VP3300_ctls.IDTech_ctls.ctls_startTransaction(1, 0, 2, 0, 251, null, false));
            Assert.False(fx.Reader.TapCard(new ReaderStandIn.ContactlessCard()));   // nothing reached the reader
        }

        [Fact]
        public void NoSwipeBeforeTheTimeoutFiresTheTimeoutCallback()
        {
            connectAs(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB);
            // With a timeout of 1 and no card event, the timeout callback fires well inside
            // swipe's 5000 ms wait.
            Assert.Equal("timeout", swipe((s, t, f) => VP3300_msr.IDTech_msr.msr_startMSRSwipe(1, "", s, t, f), () => { }));
        }

        [Fact]
        public void UnreadableSwipeFiresTheDecodeErrorCallback()
        {
            connectAs(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB);
            // A swipe with no track data makes the failure callback fire with ICCMSR_FAILED, which
            // swipe returns as the outcome.
            Assert.Equal(RETURN_CODE.ICCMSR_FAILED, swipe((s, t, f) => VP3300_msr.IDTech_msr.msr_startMSRSwipe(10, "", s, t, f), () => fx.Reader.Swipe(null, null, null)));
        }

        [Fact]
        public void CancelDuringASwipeDisarmsTheReader()
        {
            connectAs(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB);
            // The callbacks are null because this test checks only arming and cancelling, not a
            // swipe result.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_msr.IDTech_msr.msr_startMSRSwipe(10, "", null, null, null));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_msr.IDTech_msr.msr_cancelMSRSwipe(""));
            // Swipe returns false because the cancel disarmed the reader, so a second cancel has
            // nothing to cancel.
            Assert.False(fx.Reader.Swipe(Track1, Track2, null));
            Assert.Equal(RETURN_CODE.FAIL_NO_SWIPE_TO_CANCEL, VP3300_msr.IDTech_msr.msr_cancelMSRSwipe(""));
        }

        [Fact]
        public void ContactCardPowerOnSelectAndPowerOff()
        {
            fx.Reader.InsertCard(new ReaderStandIn.ChipCard
            {
                Atr = ReaderStandIn.Hex("3B02145091"),
                Applications = new Dictionary<string, string> { { "A0000000031010", "VISA" } }
            });
            byte[] atr = null, resp = null;
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_icc.IDTech_icc.icc_powerOnICC(ref atr, 0));
            Assert.Equal("3B02145091", Common.getHexStringFromBytes(atr).ToUpper());
            // This is a SELECT by name (00 A4 04 00) with Lc 07, the AID listed in Applications,
            // and Le 00.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_icc.IDTech_icc.icc_exchangeAPDU("00A4040007A000000003101000", ref resp));
            // The response ends with tag 50, length 04, the ASCII bytes of VISA and status 9000.
            Assert.EndsWith("500456495341" + "9000", Common.getHexStringFromBytes(resp).ToUpper());
            VP3300_icc.IDTech_icc.icc_exchangeAPDU("00A4040007A000000004101000", ref resp);
            // An AID not in Applications gives only status 6A82, file not found under ISO 7816-4.
            // The return code is not asserted.
            Assert.Equal("6A82", Common.getHexStringFromBytes(resp).ToUpper());
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_icc.IDTech_icc.icc_powerOffICC());
            fx.Reader.RemoveCard();
            // Once the card is removed, power-on reports NO_CARD instead of an ATR.
            Assert.Equal(RETURN_CODE.RETURN_CODE_NO_CARD, VP3300_icc.IDTech_icc.icc_powerOnICC(ref atr, 0));
        }
    }
}
