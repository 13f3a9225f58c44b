// Stand-in for the card reader device: jobs 6-8, the cards the run hands the reader (an inserted chip card, a tapped
// contactless card, a magnetic-stripe swipe) and the commands that use them, answered in the layout each engine parses.
// Picked (no file shows them): ICC reader status bit 0 = card seated, bit 1 = card powered; ICC error status 0x0A with
// detail 0x02 = card not powered; an APDU the card does not know gets 6D 00.
using System;
using System.Collections.Generic;
using System.Linq;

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
            byte[] f = Cat(new byte[7], new[] { status, detail }, BE16(data.Length), data, new byte[2]);
            int crc = Crc16(f, f.Length - 2);
            f[f.Length - 2] = (byte)crc; f[f.Length - 1] = (byte)(crc >> 8);
            return f;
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

        /// <summary>A BER-TLV item (tag hex, value); lengths up to 255.</summary>
        public static byte[] Tlv(string tag, byte[] value)
        {
            byte[] len = value.Length < 0x80 ? new[] { (byte)value.Length } : new byte[] { 0x81, (byte)value.Length };
            return Cat(Hex(tag), len, value);
        }
    }
}
