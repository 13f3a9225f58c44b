using System;
using System.Collections.Generic;
using IDTechSDK.Stubs;

namespace IDTechSDK.Example
{
    // Jobs 6-8: contactless, contact card, magnetic-stripe swipe.
    partial class Program
    {
        static string hex(byte[] b) { return b == null ? "-" : BitConverter.ToString(b).Replace("-", ""); }

        static void Job7_ContactCard(ReaderStandIn reader)
        {
            var rnd = new Random();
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
            rt = VP3300_icc.IDTech_icc.icc_exchangeAPDU("00A40400" + (aid.Length / 2).ToString("X2") + aid + "00", ref resp);
            Console.WriteLine("Job 7: SELECT " + aid + " -> " + rt + ", R-APDU " + hex(resp));
            rt = VP3300_icc.IDTech_icc.icc_exchangeAPDU("00A4040007A000000004306000", ref resp);
            Console.WriteLine("Job 7: SELECT A0000000043060 (not on the card) -> " + rt + ", R-APDU " + hex(resp));
            rt = VP3300_icc.IDTech_icc.icc_powerOffICC();
            Console.WriteLine("Job 7: icc_powerOffICC -> " + rt);
            // Mistake: an APDU to a card that is no longer powered.
            rt = VP3300_icc.IDTech_icc.icc_exchangeAPDU("00A40400" + (aid.Length / 2).ToString("X2") + aid + "00", ref resp);
            Console.WriteLine("Job 7: APDU after power off -> " + rt + " (0x" + ((int)rt).ToString("X") + ")");
            reader.RemoveCard();
        }
    }
}
