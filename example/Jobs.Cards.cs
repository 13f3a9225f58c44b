/*
 * Drives the three card jobs against the reader object. Each job chooses a device type through
 * useReader, calls an engine to arm a read, makes the reader present a card (tap, swipe or insert)
 * and prints what comes back. Tap and swipe results arrive asynchronously, so awaitCallback
 * installs its own IDT_Device.callback for the duration and waits up to 3 s for card data. The
 * contact-card job exchanges APDUs synchronously instead. Job 7 chooses no type and runs with
 * whatever type is current; Jobs 6 and 8 both leave that type at IDT_DEVICE_VP3300.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IDTechSDK.Stubs;

namespace IDTechSDK.Example
{
    // Jobs 6-8: contactless, contact card, magnetic-stripe swipe.
    partial class Program
    {
        /// <summary>
        /// BitConverter.ToString gives dash-separated uppercase pairs such as "0A-1B", and removing
        /// the dashes yields "0A1B". A null array prints as "-" so log lines keep their shape.
        /// </summary>
        static string hex(byte[] b) { return b == null ? "-" : BitConverter.ToString(b).Replace("-", ""); }

        static void printCardData(IDTTransactionData d)
        {
            Console.WriteLine("    event " + d.Event + ", EMV result " + d.emv_resultCode + ", isCTLS " + d.isCTLS + ", iccPresent " + d.iccPresent);
            // The track line is printed only when at least one track is set, so EMV-only results
            // show just the event line and the tags. The reader serial is appended only when it is
            // present.
            if (d.msr_track1 != null || d.msr_track2 != null || d.msr_track3 != null)
                Console.WriteLine("    track1 " + d.msr_track1 + " | track2 " + d.msr_track2 + " | track3 " + d.msr_track3 + (d.device_RSN == null ? "" : " | reader " + d.device_RSN));
            if (d.emv_unencryptedTags != null)
                foreach (var t in Common.processTLVUnencrypted(d.emv_unencryptedTags))
                    Console.WriteLine("    tag " + t.Key + " = " + t.Value);
        }

        // Runs start, then the card event, and waits for the application callback (printing what it received).
        static void awaitCallback(Func<RETURN_CODE> start, string what, Action cardEvent)
        {
            // This event is set only by a callback that carries card data; status-only callbacks
            // are logged but do not end the wait.
            var got = new ManualResetEventSlim();
            // The previous application callback is kept so it can be restored at the end. While
            // the job's lambda is installed, callbacks do not reach it.
            IDT_Device.Callback app = IDT_Device.callback;
            IDT_Device.callback = (sender, type, state, data, cardData, rt, ip) =>
            {
                Console.WriteLine("  callback " + state + " " + rt);
                if (cardData != null) { printCardData(cardData); got.Set(); }
            };
            // start runs before cardEvent so the read is armed before the card is presented, and
            // its return code is printed with the description.
            Console.WriteLine(what + " -> " + start());
            cardEvent();
            // The wait is bounded at 3000 ms; on timeout the message is printed and the callback
            // is still restored.
            if (!got.Wait(3000)) Console.WriteLine("  (no card data reached the callback)");
            IDT_Device.callback = app;
        }

        // Connects to the reader as this type (one connection at a time, as with a real reader). The VP3300 result and
        // swipe frames decode for the sender IDT_DEVICE_IDTECH_VP3300_USB.
        static void useReader(IDT_DEVICE_Types type)
        {
            // Dropping every cached connection first makes the next command open a new one.
            // IDTechComm.dataHandler discards events whose type differs from
            // IDT_Device._deviceType, so card events on a connection left over from another type
            // would be lost.
            Profile.closeAllDevices();
            IDT_Device.setDeviceType(type, DEVICE_INTERFACE_Types.TCP, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, "127.0.0.1");
        }

        static void Job6_Contactless(ReaderStandIn reader)
        {
            useReader(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB);
            var rnd = new Random();
            // The floor limit is random in 2000..4999 and goes into tag 9F1B as 4 bytes: 3000
            // becomes "00000BB8", and the next line prints 3000 / 100.0 = 30.
            int floor = rnd.Next(2000, 5000);
            byte[] terminal = Common.getByteArray("9F1A0208405F2A0208409F1B04" + floor.ToString("X8"));
            Console.WriteLine("Job 6: ctls_setTerminalData(floor limit " + floor / 100.0 + ") -> " + VP3300_ctls.IDTech_ctls.ctls_setTerminalData(terminal));
            // Six random digits between the fixed prefix and suffix give a 16-digit PAN. It is
            // reused in tag 5A and at the start of tag 57, before the D separator.
            string pan = "476173" + rnd.Next(100000, 999999) + "0010";
            var card = new ReaderStandIn.ContactlessCard { Tags = new Dictionary<string, string> {
                { "5A", pan }, { "5F24", "271231" }, { "4F", "A0000000031010" }, { "57", pan + "D2712201" + "00000000000F" } } };
            // rnd.Next(100, 9999) / 100.0 gives 1.00..99.98; for example, 1234 becomes 12.34.
            double amount = rnd.Next(100, 9999) / 100.0;
            // The fifth argument, 30 here, is the one the call below sets to 0.
            awaitCallback(() => VP3300_ctls.IDTech_ctls.ctls_startTransaction(amount, 0, 2, 0, 30, Common.getByteArray("9F3501229F4005F000F0A001"), false),
                "Job 6: ctls_startTransaction(" + amount + ") then a tapped card " + pan, () => reader.TapCard(card));
            // Mistake: a timeout outside 1..250 seconds.
            Console.WriteLine("Job 6: ctls_startTransaction with timeout 0 -> " + VP3300_ctls.IDTech_ctls.ctls_startTransaction(amount, 0, 2, 0, 0, null, false));
            useReader(IDT_DEVICE_Types.IDT_DEVICE_VP3300);
        }

        static void Job8_Swipe(ReaderStandIn reader)
        {
            var rnd = new Random();
            // "5413", eight random digits and "1234" make a 16-digit PAN. It sits in track 1
            // between %B and ^ and in track 2 between ; and =, and each track ends with ?.
            string pan = "5413" + rnd.Next(10000000, 99999999) + "1234";
            string t1 = "%B" + pan + "^TESTER/CARD^2712101" + rnd.Next(100000, 999999) + "?", t2 = ";" + pan + "=2712101" + rnd.Next(10000, 99999) + "?";
            SwipeCallback swiped = d => Console.WriteLine("  msrCallback: track1 " + d.msr_track1 + " | track2 " + d.msr_track2);
            TimeoutCallback timedOut = () => Console.WriteLine("  msrTimeoutCallback");
            FailureCallback failed = e => Console.WriteLine("  msrDecodeErrorCallback " + e);
            Console.WriteLine("Job 8: card " + pan);
            useReader(IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB);
            awaitCallback(() => VP3300_msr.IDTech_msr.msr_startMSRSwipe(10, "", swiped, timedOut, failed), "Job 8: VP3300 msr_startMSRSwipe, then a swipe",
                () => reader.Swipe(t1, t2, null));
            // This swipe carries no track at all. If no card data reaches the callback,
            // awaitCallback reports that after 3 s.
            awaitCallback(() => VP3300_msr.IDTech_msr.msr_startMSRSwipe(10, "", swiped, timedOut, failed), "Job 8: VP3300 msr_startMSRSwipe, then a swipe that does not read",
                () => reader.Swipe(null, null, null));
            // This arms a 1 s swipe window with no swipe. The 1500 ms sleep outlasts it, so a
            // timeout can be reported before the next swipe is armed; IDTechComm's listener checks
            // its deadline every 100 ms.
            Console.WriteLine("Job 8: VP3300 msr_startMSRSwipe(1 s), no swipe -> " + VP3300_msr.IDTech_msr.msr_startMSRSwipe(1, "", swiped, timedOut, failed));
            Thread.Sleep(1500);
            // String concatenation evaluates left to right, so the swipe is armed before
            // msr_cancelMSRSwipe runs.
            Console.WriteLine("Job 8: VP3300 msr_startMSRSwipe -> " + VP3300_msr.IDTech_msr.msr_startMSRSwipe(10, "", swiped, timedOut, failed)
                + ", msr_cancelMSRSwipe -> " + VP3300_msr.IDTech_msr.msr_cancelMSRSwipe(""));
            // Mistake: cancel when no swipe is armed.
            Console.WriteLine("Job 8: msr_cancelMSRSwipe with no swipe armed -> " + VP3300_msr.IDTech_msr.msr_cancelMSRSwipe(""));

            // IDT_DEVICE_VP5300 is one of the types Profile.isNEO2 accepts, so the swipe is
            // repeated through the NEO2 engine.
            useReader(IDT_DEVICE_Types.IDT_DEVICE_VP5300);
            awaitCallback(() => NEO2_msr.IDTech_msr.msr_startMSRSwipe(10, "", swiped, timedOut, failed), "Job 8: NEO2 msr_startMSRSwipe, then a swipe",
                () => reader.Swipe(t1, t2, null));
            Console.WriteLine("Job 8: NEO2 msr_startMSRSwipe -> " + NEO2_msr.IDTech_msr.msr_startMSRSwipe(10, "", swiped, timedOut, failed)
                + ", msr_cancelMSRSwipe -> " + NEO2_msr.IDTech_msr.msr_cancelMSRSwipe(""));
            useReader(IDT_DEVICE_Types.IDT_DEVICE_VP3300);
        }

        static void Job7_ContactCard(ReaderStandIn reader)
        {
            var rnd = new Random();
            // rnd.Next(1, 9) gives 1..8, so the AID is 14 hex digits (7 bytes), for example
            // "A0000000031010".
            string aid = "A0000000" + rnd.Next(1, 9).ToString("X2") + "1010";
            reader.InsertCard(new ReaderStandIn.ChipCard
            {
                Atr = ReaderStandIn.Hex("3B6800000073C84013" + rnd.Next(0, 256).ToString("X2") + "9000"),
                Applications = new Dictionary<string, string> { { aid, "CARD " + rnd.Next(100, 999) } }
            });
            byte[] atr = null, resp = null;
            byte status = 0;
            Console.WriteLine("Job 7: inserted a chip card holding AID " + aid);
            RETURN_CODE rt = VP3300_icc.IDTech_icc.icc_powerOnICC(ref atr, 0);
            Console.WriteLine("Job 7: icc_powerOnICC -> " + rt + ", ATR " + hex(atr));
            rt = VP3300_icc.IDTech_icc.icc_getICCReaderStatus(ref status);
            Console.WriteLine("Job 7: icc_getICCReaderStatus -> " + rt + ", status 0x" + status.ToString("X2"));
            // This is SELECT by name: CLA 00, INS A4, P1 04, P2 00, then Lc = aid.Length / 2 (14 /
            // 2 = 7, written "07"), the AID, and Le 00.
            rt = VP3300_icc.IDTech_icc.icc_exchangeAPDU("00A40400" + (aid.Length / 2).ToString("X2") + aid + "00", ref resp);
            Console.WriteLine("Job 7: SELECT " + aid + " -> " + rt + ", R-APDU " + hex(resp));
            // The same SELECT is sent with a 7-byte AID the card does not hold, so the R-APDU
            // shows the not-found answer.
            rt = VP3300_icc.IDTech_icc.icc_exchangeAPDU("00A4040007A000000004306000", ref resp);
            Console.WriteLine("Job 7: SELECT A0000000043060 (not on the card) -> " + rt + ", R-APDU " + hex(resp));
            rt = VP3300_icc.IDTech_icc.icc_powerOffICC();
            Console.WriteLine("Job 7: icc_powerOffICC -> " + rt);
            // Mistake: an APDU to a card that is no longer powered.
            rt = VP3300_icc.IDTech_icc.icc_exchangeAPDU("00A40400" + (aid.Length / 2).ToString("X2") + aid + "00", ref resp);
            // The return code is also printed in hex so it can be compared with numeric status
            // values.
            Console.WriteLine("Job 7: APDU after power off -> " + rt + " (0x" + ((int)rt).ToString("X") + ")");
            // Removing the card leaves the reader empty for later jobs.
            reader.RemoveCard();
        }
    }
}
