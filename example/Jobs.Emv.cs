using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IDTechSDK.Stubs;

namespace IDTechSDK.Example
{
    // Job 5: contact EMV transaction on the VP3300 and the NEO2 engines; its results reach the application through the
    // listener, VP3300_parse.IDTech_parse (job 9) and the registered callback.
    partial class Program
    {
        // Waits for the callback, then lets the listener finish with that result before the next EMV command
        // (the parser resets the transaction state after it calls back).
        static void Await(AutoResetEvent arrived)
        {
            // An AutoResetEvent unsignals itself when WaitOne releases, so each result satisfies
            // exactly one Await. After 5 seconds with no result it prints a note and moves on.
            if (!arrived.WaitOne(5000)) Console.WriteLine("  (no result)");
            // The pause runs on both paths, whether the result arrived or timed out.
            Thread.Sleep(200);
        }

        static void Job5_ContactEmv(ReaderStandIn reader)
        {
            // One Random supplies every amount, PAN digit and cardholder suffix in this job.
            var rnd = new Random();
            // Starts unsignalled, so the first Await blocks until a callback that carries card
            // data arrives.
            var arrived = new AutoResetEvent(false);
            IDT_Device.Callback app = IDT_Device.callback;
            // Callbacks without cardData are printed but never call Set, so Await keeps waiting
            // for one that carries card data.
            IDT_Device.callback = (sender, type, state, data, cardData, rt, ip) =>
            {
                Console.WriteLine("  callback " + sender + " " + state + " " + rt);
                if (cardData == null) return;
                // If the parser returns null, an empty dictionary stands in, so the Select below
                // prints no tags instead of throwing.
                var tags = Common.processTLVUnencrypted(cardData.emv_unencryptedTags) ?? new Dictionary<string, string>();
                Console.WriteLine("    Job 9 decoded: event " + cardData.Event + ", result " + cardData.emv_resultCode + ", icc " + cardData.iccPresent +
                                  ", tags " + string.Join(" ", tags.Select(t => t.Key + "=" + t.Value)));
                arrived.Set();
            };
            // Profile.isNEO2 decides which engine each type uses. The output labels the two passes
            // "VP3300" and "NEO2".
            foreach (IDT_DEVICE_Types device in new[] { IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB, IDT_DEVICE_Types.IDT_DEVICE_VP5300 })
            {
                bool neo2 = Profile.isNEO2(device);
                string name = "Job 5 " + (neo2 ? "NEO2" : "VP3300") + ": ";
                // Every open device is closed before each switch of device type.
                Profile.closeAllDevices();
                IDT_Device.setDeviceType(device, DEVICE_INTERFACE_Types.TCP, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, "127.0.0.1");
                // Next's upper bound is exclusive, so the cents run from 5000 to 29999 and the
                // amount from 50.00 to 299.99. For example, 12345 becomes 123.45.
                double amount = rnd.Next(5000, 30000) / 100.0;
                byte[] tags = ReaderStandIn.Hex("5F2A020840" + "9F350122");
                // Both engines get the same arguments. Only the fifth, 30, changes in the NEO2
                // mistake case below, where the comment calls it the timeout.
                RETURN_CODE rt = neo2 ? NEO2_emv.IDTech_emv.emv_startTransaction(amount, 0, 2, 0, 30, tags, false)
                                      : VP3300_emv.IDTech_emv.emv_startTransaction(amount, 0, 2, 0, 30, tags, false);
                Console.WriteLine(name + "emv_startTransaction(" + amount.ToString("0.00") + ", type 00, tags " + hex(tags) + ") -> " + rt);
                // Gives 2 + 8 + 6 = 16 digits, e.g. "47" + "12345678" + "654321" =
                // 4712345678654321.
                string pan = "47" + rnd.Next(10000000, 99999999) + rnd.Next(100000, 999999);
                // The four TLVs are joined into one byte array. The PAN goes under tag 5A and the
                // name becomes "CARDHOLDER/" plus two digits.
                byte[] card = ReaderStandIn.Cat(ReaderStandIn.Tlv("4F", ReaderStandIn.Hex("A0000000031010")), ReaderStandIn.Tlv("5A", ReaderStandIn.Hex(pan)),
                    ReaderStandIn.Tlv("5F20", ReaderStandIn.Ascii("CARDHOLDER/" + rnd.Next(10, 99))), ReaderStandIn.Tlv("5F24", ReaderStandIn.Hex("301231")));
                reader.InsertCard(new ReaderStandIn.ChipCard { Atr = ReaderStandIn.Hex("3B6800000073C84013009000") }, card);
                Console.WriteLine(name + "inserted a chip card, PAN " + pan);
                // Waits for the callback that follows the card insertion.
                Await(arrived);
                rt = neo2 ? NEO2_emv.IDTech_emv.emv_authenticateTransaction(null) : VP3300_emv.IDTech_emv.emv_authenticateTransaction(null);
                Console.WriteLine(name + "emv_authenticateTransaction -> " + rt);
                Await(arrived);
                // The authorization code is the two ASCII characters "00".
                byte[] authCode = ReaderStandIn.Ascii("00");
                rt = neo2 ? NEO2_emv.IDTech_emv.emv_completeTransaction(false, authCode, null, null, null)
                          : VP3300_emv.IDTech_emv.emv_completeTransaction(false, authCode, null, null, null);
                Console.WriteLine(name + "emv_completeTransaction(auth code \"00\") -> " + rt);
                Await(arrived);
                // Only the VP3300 engine is asked to retrieve a result. The NEO2 pass skips this
                // step.
                if (!neo2)
                {
                    IDTTransactionData result = null;
                    // result starts null and is filled through ref. The ?. lets the print line
                    // cope if it stays null.
                    rt = VP3300_emv.IDTech_emv.emv_retrieveTransactionResult(ReaderStandIn.Hex("9F269F27"), ref result);
                    Console.WriteLine(name + "emv_retrieveTransactionResult(9F26 9F27) -> " + rt + ", " + hex(result?.emv_unencryptedTags));
                }
                // Cancel: a transaction cancelled before the card comes brings no result.
                reader.RemoveCard();
                // The second start reuses this pass's amount and tags.
                rt = neo2 ? NEO2_emv.IDTech_emv.emv_startTransaction(amount, 0, 2, 0, 30, tags, false)
                          : VP3300_emv.IDTech_emv.emv_startTransaction(amount, 0, 2, 0, 30, tags, false);
                Console.WriteLine(name + "emv_startTransaction again -> " + rt);
                // The cancel is sent while no card is inserted. The card comes only on the next
                // line.
                rt = neo2 ? NEO2_emv.IDTech_emv.emv_cancelTransaction() : VP3300_emv.IDTech_emv.emv_cancelTransaction();
                reader.InsertCard(new ReaderStandIn.ChipCard { Atr = ReaderStandIn.Hex("3B6800000073C84013009000") }, card);
                // Calls WaitOne(1000) directly instead of Await. If a callback signalled within
                // one second, the result prints "a result" and that signal is used up here.
                Console.WriteLine(name + "emv_cancelTransaction -> " + rt + ", then a card: " + (arrived.WaitOne(1000) ? "a result" : "no result"));
                // Removing the card lets the mistake case, and the next device's pass, start with
                // no card.
                reader.RemoveCard();
                // Mistakes: the VP3300 takes amounts up to 99999999.99; the NEO2 a timeout of 5 to 254 seconds.
                rt = neo2 ? NEO2_emv.IDTech_emv.emv_startTransaction(amount, 0, 2, 0, 3, tags, false)
                          : VP3300_emv.IDTech_emv.emv_startTransaction(100000000, 0, 2, 0, 30, tags, false);
                // The output names whichever bad value this engine received.
                Console.WriteLine(name + (neo2 ? "timeout 3 s" : "amount 100000000.00") + " -> " + rt);
            }
            // All devices are closed before the default selection is restored.
            Profile.closeAllDevices();
            IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_INTERFACE_Types.TCP, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, "127.0.0.1");
            // Must follow the device reset, so the application's callback is back in place for
            // later jobs.
            IDT_Device.callback = app;
        }
    }
}
