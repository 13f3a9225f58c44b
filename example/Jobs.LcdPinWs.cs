using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Org.BouncyCastle.Asn1.X509;
using StandIns;

namespace IDTechSDK.Example
{
    // Jobs 10-13 and 17: the NEO2 display, the L100 display, a reader without display, the PIN pad, reader certificates and key loading.
    partial class Program
    {
        static void Job10_LcdScreens()
        {
            // The six-digit time suffix keeps screen names from one run apart from the names a
            // previous run left on the reader.
            string run = DateTime.Now.ToString("HHmmss");
            foreach (string screen in new[] { "Main" + run, "Pay" + run })
            {
                // Filled through ref with the ID the reader assigns to the new screen.
                ushort id = 0;
                // One lcdItem is reused for every text item; each lcd_addText overwrites its
                // fields through ref.
                var item = new lcdItem();
                RETURN_CODE rt = NEO2_lcd.IDTech_lcd.lcd_createScreen(screen, ref id, "");
                Console.WriteLine("Job 10: lcd_createScreen \"" + screen + "\" -> " + rt + ", screen ID " + id);
                // Each tuple holds the text, alignment and x, y position: "Title" with alignment 1
                // at (160, 20), and "Hint" with alignment 2 at (310, 200).
                foreach (var (text, align, x, y) in new[] { ("Title", 1, 160, 20), ("Hint", 2, 310, 200) })
                {
                    // The shown text is the item name plus the screen name, e.g. "Title of
                    // Main123456".
                    rt = NEO2_lcd.IDTech_lcd.lcd_addText(screen, text, (byte)align, (ushort)x, (ushort)y, 0, 0, 2, new byte[] { 0, 255, 255, 255 }, text + " of " + screen, ref item, "");
                    Console.WriteLine("Job 10: lcd_addText \"" + text + "\" -> " + rt + ", item " + item.objectID + " on screen " + item.screenID +
                                      " at (" + item.topLeftX + "," + item.topLeftY + ")-(" + item.bottomRightX + "," + item.bottomRightY + ")");
                }
            }
            // count and screens are shared by both queries below; each line prints what they hold
            // after its own call.
            byte count = 0;
            var screens = new Dictionary<ushort, string>();
            NEO2_lcd.IDTech_lcd.lcd_getAllScreens(ref count, ref screens, "");
            Console.WriteLine("Job 10: the reader holds " + count + " screens: " + string.Join(", ", screens.Select(s => s.Key + "=" + s.Value)));
            // The items of screen "Pay" plus the suffix are returned through the same ref
            // variables used for the screen list.
            NEO2_lcd.IDTech_lcd.lcd_getAllObjects("Pay" + run, ref count, ref screens, "");
            Console.WriteLine("Job 10: screen Pay" + run + " holds " + count + " items: " + string.Join(", ", screens.Select(s => s.Key + "=" + s.Value)));
            Console.WriteLine("Job 10: lcd_showScreen \"Pay" + run + "\" -> " + NEO2_lcd.IDTech_lcd.lcd_showScreen("Pay" + run, ""));
            Console.WriteLine("Job 10: lcd_displayMessage line 1 -> " + NEO2_lcd.IDTech_lcd.lcd_displayMessage(1, "Total 12.34 at " + run) +
                              ", line 2 -> " + NEO2_lcd.IDTech_lcd.lcd_displayMessage(2, "Insert or tap card"));
            // Mistakes: a screen name longer than the reader takes; a message longer than a line.
            ushort none = 0;
            // "CheckoutScreen" is 14 characters and the suffix 6, so the name has 20. The return
            // code is cast to int and printed as four hex digits.
            Console.WriteLine("Job 10: lcd_createScreen with a 20-character name -> 0x" + ((int)NEO2_lcd.IDTech_lcd.lcd_createScreen("CheckoutScreen" + run, ref none, "")).ToString("X4") +
                              "; lcd_displayMessage of 31 characters -> " + NEO2_lcd.IDTech_lcd.lcd_displayMessage(1, new string('x', 31)));
        }

        static void Job11_L100Lcd()
        {
            Console.WriteLine("Job 11: L100_lcd is not in the build: its commands, lengths and reply offsets come from the obfuscator table UID, which was not recovered");
        }

        static void Job12_NoLcd()
        {
            // The same call goes to the No_lcd engine here.
            Console.WriteLine("Job 12: No_lcd lcd_displayMessage(1, \"Hello\") -> " + No_lcd.IDTech_lcd.lcd_displayMessage(1, "Hello"));
        }

        static void Job13_PinPad()
        {
            // The method is non-public and static, so it is looked up with both binding flags and
            // invoked with a null target.
            MethodInfo get = typeof(VP3300_pin.IDTech_pin).GetMethod("pin_getSecureMessage", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (int id in new[] { 1, 4 })
            {
                // The id is boxed into the argument array, and the result comes back as a plain
                // object.
                object m = get.Invoke(null, new object[] { id });
                // GetField without binding flags finds public instance fields. f returns each
                // field's value as an object for the casts below.
                Func<string, object> f = n => m.GetType().GetField(n).GetValue(m);
                // The function byte is cast to the FUNCTION_KEY_SECURE_MESSAGE_TXT_FUNCTION enum
                // so its name prints. Only the signature's length is shown.
                Console.WriteLine("Job 13: pin_getSecureMessage(" + id + ") -> \"" + f("line1") + "\" / \"" + f("line2") + "\", length " + f("minLen") + "-" + f("maxLen") +
                                  ", function " + (IDTechSDKGLOBAL.FUNCTION_KEY_SECURE_MESSAGE_TXT_FUNCTION)(byte)f("function") + ", signature " + ((byte[])f("signature")).Length + " bytes");
            }
            Console.WriteLine("Job 13: pin_getFunctionKey(30 s) -> " + VP3300_pin.IDTech_pin.pin_getFunctionKey(30, "", null, null, null, null) + " (its command was hollowed: nothing is sent)");
            // The same call again with a 200-second timeout.
            Console.WriteLine("Job 13: pin_getFunctionKey(200 s) -> " + VP3300_pin.IDTech_pin.pin_getFunctionKey(200, "", null, null, null, null));
        }

        static void Job17_CertificatesAndKeys()
        {
            // Each certificate gets a fresh key and a subject carrying the current ticks, so every
            // run sends different DER bytes.
            byte[] cek = StandInCA.Issue(new X509Name("CN=Key host encryption " + DateTime.Now.Ticks), StandInCA.NewKey().Public).GetEncoded();
            byte[] csk = StandInCA.Issue(new X509Name("CN=Key host signing " + DateTime.Now.Ticks), StandInCA.NewKey().Public).GetEncoded();
            Console.WriteLine("Job 17: ws_sendCertificates (CEK " + cek.Length + " bytes, CSK " + csk.Length + " bytes) -> " + NEO2_ws.IDTech_ws.ws_sendCertificates(cek, csk));
            byte[] back = new byte[0];
            // back starts empty and is filled through ref. The next line parses it with
            // BouncyCastle and prints its subject.
            RETURN_CODE rt = NEO2_ws.IDTech_ws.ws_getCertificate(ref back);
            Console.WriteLine("Job 17: ws_getCertificate -> " + rt + ", " + new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(back).SubjectDN);
            var rnd = new Random();
            // k takes the values 2 and 1, so the two calls announce 1 key to follow, then 0.
            for (int k = 2; k > 0; k--)
            {
                // Random buffers of 48, 32, 16 and 256 bytes fill the four key-loading inputs.
                byte[] skt = new byte[48], ans1 = new byte[32], nonce = new byte[16], sign = new byte[256];
                rnd.NextBytes(skt); rnd.NextBytes(ans1); rnd.NextBytes(nonce); rnd.NextBytes(sign);
                Console.WriteLine("Job 17: ws_keyLoading (" + (k - 1) + " keys to follow) -> " + NEO2_ws.IDTech_ws.ws_keyLoading(k - 1, true, skt, ans1, nonce, sign));
            }
            // The 100-byte CEK contains only zero bytes; the CSK is the valid one from above.
            Console.WriteLine("Job 17: ws_sendCertificates with a 100-byte CEK -> " + NEO2_ws.IDTech_ws.ws_sendCertificates(new byte[100], csk));
        }
    }
}
