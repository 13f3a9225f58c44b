// Stand-in for the card reader device: the NEO2 display (custom screens, text items, the two message lines),
// answered in the layout NEO2_lcd.IDTech_lcd parses: status [7]; on error the status pair [9] (frame), [10] (code),
// which Common.getIDGError decodes; data from [9]. Command codes are those of IDTechSDK.Commands.CMD_LCD_*.
// Reader rules (picked, no file shows them): names up to 16 characters, a screen must exist before use; a refusal
// carries status 0x05 (incorrect parameter). Text is laid out in cells of (8 + 2*font) x (16 + 4*font) pixels, starting at,
// centred on or ending at x by its alignment (0, 1, 2), and not left of the display edge.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IDTechSDK.Stubs
{
    public partial class ReaderStandIn
    {
        public const int LcdNameMax = 16;
        public class LcdItem { public ushort ID; public string Name, Label; public byte Type; public int X, Y, X2, Y2; }
        public readonly Dictionary<string, ushort> Screens = new Dictionary<string, ushort>();
        public readonly Dictionary<string, List<LcdItem>> ScreenItems = new Dictionary<string, List<LcdItem>>();
        public string ActiveScreen;
        public readonly string[] LcdLines = new string[2];
        ushort lastObjectID;

        static byte[] LcdReply(byte[] data) { return Cat(new byte[9], data); }
        static byte[] LcdRefusal() { byte[] r = new byte[11]; r[7] = 0x05; r[10] = 0x05; return r; }

        // Splits NUL-terminated names off the front of the data; the rest starts at 'next'.
        static string[] LcdCStrings(byte[] d, int count, out int next)
        {
            var s = new string[count];
            next = 0;
            for (int i = 0; i < count; i++)
            {
                int end = Array.IndexOf(d, (byte)0, next);
                if (end < 0) end = d.Length;
                s[i] = System.Text.Encoding.ASCII.GetString(d, next, end - next);
                next = end + 1;
            }
            return s;
        }

        [P2(0xF2, 0x10)]
        byte[] LcdCreateScreen(Command c)
        {
            string name = LcdCStrings(c.Data, 1, out _)[0];
            if (name.Length == 0 || name.Length > LcdNameMax) return LcdRefusal();
            if (!Screens.ContainsKey(name)) { Screens[name] = (ushort)(Screens.Count + 1); ScreenItems[name] = new List<LcdItem>(); }
            return LcdReply(BE16(Screens[name]));
        }

        [P2(0xF2, 0x20)]
        byte[] LcdAddItem(Command c)
        {
            string[] n = LcdCStrings(c.Data, 2, out int i);
            if (!Screens.ContainsKey(n[0]) || n[1].Length == 0 || n[1].Length > LcdNameMax) return LcdRefusal();
            byte[] d = c.Data;
            var it = new LcdItem { ID = ++lastObjectID, Name = n[1], Type = d[i], X = d[i + 2] | d[i + 3] << 8, Y = d[i + 4] | d[i + 5] << 8 };
            int align = d[i + 1], font = 0;
            i += 6;
            if (it.Type == 0x56) { font = d[i + 4]; i += 9; }
            if (it.Type == 0x00 || it.Type == 0x41 || it.Type == 0x42 || it.Type == 0x56) it.Label = LcdCStrings(d.Skip(i).ToArray(), 1, out _)[0];
            int w = (it.Label ?? "").Length * (8 + 2 * font), h = 16 + 4 * font;
            it.X = Math.Max(0, it.X - align * w / 2);
            it.X2 = it.X + w; it.Y2 = it.Y + h;
            ScreenItems[n[0]].RemoveAll(o => o.Name == it.Name);
            ScreenItems[n[0]].Add(it);
            return LcdReply(Cat(BE16(Screens[n[0]]), BE16(it.ID), BE16(it.X), BE16(it.Y), BE16(it.X2), BE16(it.Y2)));
        }

        [P2(0xF2, 0x12)]
        byte[] LcdShowScreen(Command c)
        {
            string name = LcdCStrings(c.Data, 1, out _)[0];
            if (!Screens.ContainsKey(name)) return LcdRefusal();
            ActiveScreen = name;
            return LcdReply(new byte[0]);
        }

        // lcd_getAllScreens / lcd_getAllObjects: count [9], then per entry a 2-byte ID and a NUL-terminated name.
        [P2(0xF2, 0x15)]
        byte[] LcdAllScreens(Command c)
        {
            return LcdReply(Cat(new[] { (byte)Screens.Count }, Cat(Screens.Select(s => Cat(BE16(s.Value), Ascii(s.Key), new byte[1])).ToArray())));
        }

        [P2(0xF2, 0x25)]
        byte[] LcdAllObjects(Command c)
        {
            string name = LcdCStrings(c.Data, 1, out _)[0];
            if (!ScreenItems.TryGetValue(name, out List<LcdItem> items)) return LcdRefusal();
            return LcdReply(Cat(new[] { (byte)items.Count }, Cat(items.Select(o => Cat(BE16(o.ID), Ascii(o.Name), new byte[1])).ToArray())));
        }

        // lcd_displayMessage: the line's ASCII text.
        [P2(0xF2, 0x01), P2(0xF2, 0x02)]
        byte[] LcdLine(Command c)
        {
            LcdLines[c.Sub - 1] = System.Text.Encoding.ASCII.GetString(c.Data);
            return LcdReply(new byte[0]);
        }
    }
}
