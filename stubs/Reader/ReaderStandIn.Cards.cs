// Stand-in for the card reader device: the cards the run hands the reader (an inserted chip card, a tapped
// contactless card, a magnetic-stripe swipe) and the commands that use them, answered in the layout each engine parses.
// Card events go out as unsolicited data (SendEvent) in the layout VP3300_parse.IDTech_parse.processReceivedData decodes.
// Picked (no file shows them): ICC reader status bit 0 = card seated, bit 1 = card powered; ICC error status 0x0A with
// detail 0x02 = card not powered; an APDU the card does not know gets 6D 00; a contactless result is approved offline
// (CID 40) when the amount is within the terminal floor limit 9F1B, else online required (CID 80); a failed swipe read
// is reported as 15 0A 2B (ICCMSR_FAILED).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IDTechSDK.Stubs
{
    public partial class ReaderStandIn
    {
        /// <summary>A chip card: its ATR and the applications it holds (AID hex -> application label).</summary>
        public class ChipCard
        {
            public byte[] Atr;
            public Dictionary<string, string> Applications = new Dictionary<string, string>();
            public bool Powered;
        }

        public ChipCard InsertedCard;
        public void InsertCard(ChipCard card) { InsertedCard = card; }
        public void RemoveCard() { InsertedCard = null; }

        // VP3300 icc replies: status [7], status detail [8], length [9..10], data from [11], CRC; no card: 2 bytes 00 00.
        static byte[] IccReply(byte status, byte detail, byte[] data)
        {
            return WithCrc(Cat(new byte[7], new[] { status, detail }, BE16(data.Length), data, new byte[2]));
        }

        [P2(0x03, 0x00)]
        byte[] IccPowerOn(Command c)
        {
            if (InsertedCard == null) return new byte[2];
            InsertedCard.Powered = true;
            return IccReply(0, 0, InsertedCard.Atr);
        }

        [P2(0x03, 0x01)]
        byte[] IccPowerOff(Command c)
        {
            if (InsertedCard == null) return new byte[2];
            InsertedCard.Powered = false;
            return IccReply(0, 0, new byte[0]);
        }

        // icc_getICCReaderStatus: command echo [0..1], status [2], length [3..4], data [5..6] (status byte at [6]).
        [P2(0x04, 0x03)]
        byte[] IccReaderStatus(Command c)
        {
            byte s = (byte)(InsertedCard == null ? 0 : InsertedCard.Powered ? 3 : 1);
            return new byte[] { c.Cmd, c.Sub, 0, 0, 2, 0, s };
        }

        // icc_exchangeAPDU: data = 00 | C-APDU; the card answers SELECT by AID from the applications it holds.
        [P2(0x04, 0x01)]
        byte[] IccApdu(Command c)
        {
            if (InsertedCard == null) return new byte[2];
            if (!InsertedCard.Powered) return IccReply(0x0A, 0x02, new byte[0]);
            byte[] apdu = c.Data.Skip(1).ToArray();
            if (apdu.Length < 5 || apdu[1] != 0xA4 || apdu[2] != 0x04) return IccReply(0, 0, Hex("6D00"));
            string aid = BitConverter.ToString(apdu, 5, apdu[4]).Replace("-", "");
            if (!InsertedCard.Applications.TryGetValue(aid, out string label)) return IccReply(0, 0, Hex("6A82"));
            byte[] a5 = Tlv("A5", Tlv("50", Ascii(label)));
            return IccReply(0, 0, Cat(Tlv("6F", Cat(Tlv("84", Hex(aid)), a5)), Hex("9000")));
        }

        // ---- contactless (VP3300 ctls) ----
        /// <summary>A contactless card: its EMV tags (tag hex -> value hex), e.g. 5A PAN, 5F24 expiry, 57 track 2, 4F AID.</summary>
        public class ContactlessCard { public Dictionary<string, string> Tags = new Dictionary<string, string>(); }

        Dictionary<string, string> ctlsTransaction;   // the tags of the transaction waiting for a tap

        static Dictionary<string, string> TlvItems(byte[] tlv, int start)
        {
            var d = new Dictionary<string, string>();
            for (int i = start; i < tlv.Length; )
            {
                int t = i++;
                if ((tlv[t] & 0x1F) == 0x1F) while ((tlv[i++] & 0x80) == 0x80) { }
                string tag = BitConverter.ToString(tlv, t, i - t).Replace("-", "");
                int len = tlv[i++];
                if (len > 0x80) { int n = len & 0x7F; len = 0; while (n-- > 0) len = len << 8 | tlv[i++]; }
                d[tag] = BitConverter.ToString(tlv, i, len).Replace("-", "");
                i += len;
            }
            return d;
        }

        // ctls_setTerminalData: group 03 sub 10, data = TLV; reply: command echo, status [2], 0.
        [P2(0x03, 0x10)]
        byte[] CtlsSetTerminalData(Command c)
        {
            foreach (var t in TlvItems(c.Data, 0)) Settings["ctls." + t.Key] = Hex(t.Value);
            return new byte[] { c.Cmd, c.Sub, 0, 0 };
        }

        // ctls_startTransaction: 02 01, data = timeout | TLV. The result goes out when a card is tapped.
        [P2(0x02, 0x01)]
        byte[] CtlsActivate(Command c)
        {
            ctlsTransaction = TlvItems(c.Data, 1);
            return null;
        }

        /// <summary>Taps a card on the reader; false when no transaction is waiting. The result frame: [3] status,
        /// [4..5] EMV result code, [6] attributes (bit 0: not a contact card), [8..9] and [10..11] TLV length (LSB first), TLV from [12].</summary>
        public bool TapCard(ContactlessCard card)
        {
            Dictionary<string, string> tx = ctlsTransaction;
            if (tx == null) return false;
            ctlsTransaction = null;
            var tags = new Dictionary<string, string>(card.Tags);
            foreach (var t in Settings.Where(k => k.Key.StartsWith("ctls."))) tags[t.Key.Substring(5)] = BitConverter.ToString(t.Value).Replace("-", "");
            foreach (var t in tx) tags[t.Key] = t.Value;
            bool offline = tags.ContainsKey("9F1B") && long.Parse(tags["9F02"]) <= Convert.ToInt64(tags["9F1B"], 16);
            tags["9F27"] = offline ? "40" : "80";
            // The cryptogram here is the first 8 bytes of SHA-1 over the tags sorted by key, each
            // tag followed by its value, so the same tags always give the same 9F26. A real EMV
            // card computes its application cryptogram with a key held in the card.
            byte[] ac = new System.Security.Cryptography.SHA1Managed().ComputeHash(Ascii(string.Concat(tags.OrderBy(k => k.Key).Select(k => k.Key + k.Value))));
            tags["9F26"] = BitConverter.ToString(ac, 0, 8).Replace("-", "");
            byte[] tlv = Cat(tags.Select(t => Tlv(t.Key, Hex(t.Value))).ToArray());
            byte[] len = { (byte)tlv.Length, (byte)(tlv.Length >> 8) };
            SendEvent(Cat(new byte[] { 0, 0, 0, 0, 0, (byte)(offline ? 0x00 : 0x04), 0x01, 0 }, len, len, tlv));
            return true;
        }

        // ---- magnetic stripe (VP3300 and NEO2 msr) ----
        string msrArmed;   // null, "VP3300" (19-byte swipe parameters) or "NEO2" (1/3/4-byte timeout)
        Timer msrTimer;

        // msr_startMSRSwipe: 6C 02. When the timeout passes with no swipe, the VP3300 layout reports 83 (no swipe).
        // Reply 8 bytes: [5] action, [6] frame, [7] status (both engines read it as success).
        [P2(0x6C, 0x02)]
        byte[] MsrStartSwipe(Command c)
        {
            msrArmed = c.Data.Length == 19 ? "VP3300" : "NEO2";
            int seconds = c.Data.Length == 3 ? c.Data[2] << 8 | c.Data[1] : c.Data[c.Data.Length == 4 ? 1 : 0];
            msrTimer?.Dispose();
            msrTimer = new Timer(_ => { if (msrArmed == "VP3300") SendEvent(new byte[] { 0x83 }); msrArmed = null; }, null, seconds * 1000, Timeout.Infinite);
            return new byte[8];
        }

        // msr_cancelMSRSwipe: 6C 03. Armed: 8 bytes with [5] = 01 (MSR canceled); nothing to cancel: 1 byte 00.
        [P2(0x6C, 0x03)]
        byte[] MsrCancelSwipe(Command c)
        {
            if (msrArmed == null) return new byte[1];
            msrArmed = null;
            return new byte[] { 0, 0, 0, 0, 0, 0x01, 0, 0 };
        }

        /// <summary>Swipes a card with these tracks (null: track absent; all null: a read that fails to decode);
        /// false when no swipe is armed. VP3300: the Enhanced MSR block; NEO2: a result frame ([3] status, [4..5] result,
        /// [6] attributes, TLV from [7], 3 trailing bytes) whose tag DFEE23 holds the block as 02, length, block, LRC, sum, 03.</summary>
        public bool Swipe(string track1, string track2, string track3)
        {
            string armed = msrArmed;
            if (armed == null) return false;
            msrArmed = null;
            msrTimer?.Dispose();
            byte[][] t = { Ascii(track1), Ascii(track2), Ascii(track3) };
            byte sent = (byte)((t[0].Length > 0 ? 1 : 0) | (t[1].Length > 0 ? 2 : 0) | (t[2].Length > 0 ? 4 : 0));
            byte[] block = Cat(new byte[] { 0x80, sent, (byte)t[0].Length, (byte)t[1].Length, (byte)t[2].Length, sent, 0 }, t[0], t[1], t[2],
                Ascii(SerialNumber.PadRight(10).Substring(0, 10)));
            if (sent == 0) SendEvent(new byte[] { 0x15, 0x0A, 0x2B });
            else if (armed == "VP3300") SendEvent(block);
            else
            {
                byte[] wrapped = Cat(new byte[] { 0x02, (byte)block.Length, (byte)(block.Length >> 8) }, block,
                    new[] { block.Aggregate((a, b) => (byte)(a ^ b)), (byte)block.Sum(b => b), (byte)0x03 });
                SendEvent(Cat(new byte[] { 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01 }, Tlv("DFEE23", wrapped), new byte[3]));
            }
            return true;
        }

        /// <summary>A BER-TLV item (tag hex, value); lengths up to 255.</summary>
        public static byte[] Tlv(string tag, byte[] value)
        {
            byte[] len = value.Length < 0x80 ? new[] { (byte)value.Length } : new byte[] { 0x81, (byte)value.Length };
            return Cat(Hex(tag), len, value);
        }
    }
}
