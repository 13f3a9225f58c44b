// Stand-in for the card reader device: a contact EMV transaction with the chip card the run inserts. The reader's
// kernel (simplified): after start and a card it reads the card and sends its data with the result after which the SDK
// authenticates (parse.cs authenticates on IDTECH_EMV_SWIPE_NOT_ALLOWED_MSG); authenticate asks for an online decision
// (ARQC, ONLINE_REQUIRED) when online is forced or the amount (9F02) is above FloorLimit, else approves offline (TC);
// complete approves (TC) when the host answered with authorization response code 8A = "00", else declines (AAC).
// The cryptogram 9F26 is the first 8 bytes of SHA-256 over amount, PAN and ATC. Results go out as unsolicited frames:
//   VP3300 (parse.cs, sender IDT_DEVICE_IDTECH_VP3300_USB): 02 | length LE | 06 | result (2) | attribute | 00 |
//     block length LE (TLV length + 2, no MAC) | TLV length LE | TLV | LRC | sum | 03
//   NEO2 (Profile.isNEO2 senders): 02 | length LE | 06 | result (2) | attribute | TLV | LRC | sum | 03
// Attribute 00: card in the contact slot, data not TDES (parse.cs bits 0 and 1).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace IDTechSDK.Stubs
{
    public partial class ReaderStandIn
    {
        public long FloorLimit = 10000;
        byte[] emvCardTags;
        Dictionary<string, byte[]> emvTerminal;
        SortedDictionary<string, byte[]> emvLast;
        bool emvNeo2;
        int emvAtc;

        /// <summary>Inserts a chip card with its EMV data objects (TLV); an open transaction reads it.</summary>
        public void InsertCard(ChipCard card, byte[] emvTags)
        {
            emvCardTags = emvTags;
            InsertCard(card);
            if (emvTerminal != null) SendEvent(EmvResult(0x09, EmvItems()));
        }

        SortedDictionary<string, byte[]> EmvItems()
        {
            var items = new SortedDictionary<string, byte[]>(TlvItems(emvCardTags), StringComparer.Ordinal);
            foreach (var t in emvTerminal) items[t.Key] = t.Value;
            return items;
        }

        // start: VP3300 DF-46, NEO2 E5-01; data = fallback | timeout (2) | timeout (2) | TLV
        [P2(0xDF, 0x46)] [P2(0xE5, 0x01)]
        byte[] EmvStart(Command c)
        {
            emvNeo2 = c.Cmd == 0xE5;
            emvTerminal = TlvItems(c.Data.Skip(5).ToArray());
            if (InsertedCard != null && emvCardTags != null) SendAfterReply(EmvResult(0x09, EmvItems()));
            return EmvReply(0);
        }

        // authenticate: VP3300 DF-56 (force online = 00), NEO2 E5-02 (force online = 01); data = flag | timeout (2) | TLV
        [P2(0xDF, 0x56)] [P2(0xE5, 0x02)]
        byte[] EmvAuthenticate(Command c)
        {
            if (emvTerminal == null || InsertedCard == null) return EmvReply(0x08);
            foreach (var t in TlvItems(c.Data.Skip(3).ToArray())) emvTerminal[t.Key] = t.Value;
            var items = EmvItems();
            bool online = c.Data[0] == (emvNeo2 ? 0x01 : 0x00) || long.Parse(BitConverter.ToString(items["9F02"]).Replace("-", "")) > FloorLimit;
            items["9F36"] = BE16(++emvAtc);
            items["9F27"] = new[] { (byte)(online ? 0x80 : 0x40) };
            // A real EMV card computes 9F26 with a key held in the card. Here anyone can recompute
            // it from 9F02, 5A and the ATC.
            items["9F26"] = new SHA256Managed().ComputeHash(Cat(items["9F02"], items.ContainsKey("5A") ? items["5A"] : new byte[0], items["9F36"])).Take(8).ToArray();
            SendAfterReply(EmvResult(online ? 0x04 : 0x00, items));
            return EmvReply(0);
        }

        // complete: VP3300 DF-42 (comm error FF), NEO2 DF-0A (comm error 00); data = status | 8A | 91 | scripts | TLV
        [P2(0xDF, 0x42)] [P2(0xDF, 0x0A)]
        byte[] EmvComplete(Command c)
        {
            if (emvLast == null) return EmvReply(0x08);
            var host = TlvItems(c.Data.Skip(1).ToArray());
            bool approved = c.Data[0] == (emvNeo2 ? 0x01 : 0x00) && host.ContainsKey("8A") && host["8A"].SequenceEqual(Ascii("00"));
            var items = new SortedDictionary<string, byte[]>(emvLast, StringComparer.Ordinal);
            foreach (var t in host) items[t.Key] = t.Value;
            items["9F27"] = new[] { (byte)(approved ? 0x40 : 0x00) };
            SendAfterReply(EmvResult(approved ? 0x02 : 0x03, items));
            emvTerminal = null;
            return EmvReply(0);
        }

        // device_cancelTransaction: status [1] = 0
        [P2(0x05, 0x21)]
        byte[] EmvCancel(Command c)
        {
            emvTerminal = null;
            return new byte[3];
        }

        // VP3300 emv_retrieveTransactionResult: the last result's data objects that the tags name
        [P2(0xDF, 0x7A)]
        byte[] EmvRetrieveResult(Command c)
        {
            var wanted = new List<string>();
            for (int i = 0; i < c.Data.Length; ) wanted.Add(ReadTag(c.Data, ref i));
            return EmvReply(0, emvLast == null ? new byte[0] : Cat(emvLast.Where(t => wanted.Contains(t.Key)).Select(t => Tlv(t.Key, t.Value)).ToArray()));
        }

        // VP3300 EMV replies: [2] = 00 moves the status to [8] (success also when [1] = 00), length [9..10], data from [11];
        // NEO2 EMV replies: status [6] and [7]
        byte[] EmvReply(byte status, byte[] data = null)
        {
            if (emvNeo2) return new byte[] { 0, 0, 0, 0, 0, 0, status, status };
            data = data ?? new byte[0];
            return Cat(new byte[] { 0, status, 0, 0, 0, 0, 0, 0, status }, BE16(data.Length), data);
        }

        // a result follows the command's reply
        void SendAfterReply(byte[] frame) { ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(50); SendEvent(frame); }); }

        byte[] EmvResult(int result, SortedDictionary<string, byte[]> items)
        {
            emvLast = items;
            byte[] tlv = Cat(items.Select(t => Tlv(t.Key, t.Value)).ToArray());
            byte[] body = Cat(new byte[] { 0x06, (byte)(result >> 8), (byte)result, 0x00 },
                emvNeo2 ? new byte[0] : new byte[] { 0, (byte)(tlv.Length + 2), (byte)(tlv.Length + 2 >> 8), (byte)tlv.Length, (byte)(tlv.Length >> 8) }, tlv);
            byte lrc = 0, sum = 0;
            foreach (byte b in body) { lrc ^= b; sum += b; }
            return Cat(new byte[] { 0x02, (byte)body.Length, (byte)(body.Length >> 8) }, body, new[] { lrc, sum, (byte)0x03 });
        }

        /// <summary>The data objects of a BER-TLV stream (tag hex -> value).</summary>
        public static Dictionary<string, byte[]> TlvItems(byte[] b)
        {
            var items = new Dictionary<string, byte[]>();
            for (int i = 0; b != null && i < b.Length; )
            {
                string tag = ReadTag(b, ref i);
                int n = b[i++];
                if (n > 0x80) { int k = n & 0x7F; n = 0; while (k-- > 0) n = n << 8 | b[i++]; }
                items[tag] = b.Skip(i).Take(n).ToArray();
                i += n;
            }
            return items;
        }

        static string ReadTag(byte[] b, ref int i)
        {
            int t = i;
            if ((b[i++] & 0x1F) == 0x1F) while ((b[i++] & 0x80) != 0) { }
            return BitConverter.ToString(b, t, i - t).Replace("-", "");
        }
    }
}
