/*
 * Tests the LCD, secure-message PIN and certificate and key-loading calls against the fixture's
 * reader. The tests check both the return codes and the state the reader records: screens, display
 * lines and loaded keys. Private PIN message data is reached by reflection.
 */
using System.Reflection;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection do not run in parallel, so two tests never drive the
    /// shared reader at once.
    /// </summary>
    [Collection("Reader")]
    public class LcdPinWsTests
    {
        readonly ReaderFixture fx;
        /// <summary>
        /// xUnit builds a new instance for each test, so fx.Use() runs before every test.
        /// </summary>
        public LcdPinWsTests(ReaderFixture fx) { this.fx = fx; fx.Use(); }

        /// <summary>
        /// Calls the private static pin_getSecureMessage(id) and returns the named public field of
        /// its result. A field name that does not exist makes GetField return null, and the call
        /// then throws.
        /// </summary>
        static object SecureMessage(int id, string field)
        {
            object m = typeof(VP3300_pin.IDTech_pin).GetMethod("pin_getSecureMessage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { id });
            return m.GetType().GetField(field).GetValue(m);
        }

        /// <summary>
        /// Bytes count up from b and wrap past 255: Filled(3, 7) is 7, 8, 9, and Filled(260, 1)
        /// holds 0 at index 255.
        /// </summary>
        static byte[] Filled(int n, byte b) { byte[] r = new byte[n]; for (int i = 0; i < n; i++) r[i] = (byte)(b + i); return r; }


        [Fact]
        public void ScreenWithTextIsCreatedShownAndLinesDisplayed()
        {
            ushort id = 0;
            var item = new lcdItem();
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, NEO2_lcd.IDTech_lcd.lcd_createScreen("T10", ref id, ""));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, NEO2_lcd.IDTech_lcd.lcd_addText("T10", "Amount", 0, 10, 30, 0, 0, 0, new byte[4], "Due 5.00", ref item, ""));
            // The text box is expected to take 8 units per character and 16 rows: "Due 5.00" has 8
            // characters, so starting at (10, 30) it ends at (74, 46).
            Assert.Equal(new ushort[] { id, 10, 30, 10 + 8 * 8, 46 }, new[] { item.screenID, item.topLeftX, item.topLeftY, item.bottomRightX, item.bottomRightY });
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, NEO2_lcd.IDTech_lcd.lcd_addButton("T10", "Ok", 0x42, 0, 10, 60, "OK", ref item, name => { }, ""));
            Assert.Equal("OK", fx.Reader.ScreenItems["T10"].Find(o => o.Name == "Ok").Label);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, NEO2_lcd.IDTech_lcd.lcd_showScreen("T10", ""));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, NEO2_lcd.IDTech_lcd.lcd_displayMessage(2, "Thank you"));
            Assert.Equal("T10", fx.Reader.ActiveScreen);
            Assert.Equal("Thank you", fx.Reader.LcdLines[1]);
        }

        [Fact]
        public void ReaderWithoutDisplayAnswersWithItsErrorCode()
        {
            Assert.Equal(RETURN_CODE.BUFFER_INADEQUATE_ERR, No_lcd.IDTech_lcd.lcd_displayMessage(1, "Hello"));
        }

        [Fact]
        public void SecureMessageHasPromptLimitsAndSignature()
        {
            Assert.Equal("Enter Expiration", SecureMessage(4, "line1"));
            Assert.Equal(4, SecureMessage(4, "minLen"));
            Assert.Equal(256, ((byte[])SecureMessage(4, "signature")).Length);
        }

        [Fact]
        public void CertificatesAreLoadedAndReadBackThenKeysLoad()
        {
            byte[] csk = Filled(180, 7);
            // Only the second certificate passed in is expected back from ws_getCertificate.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, NEO2_ws.IDTech_ws.ws_sendCertificates(Filled(260, 1), csk));
            byte[] back = new byte[0];
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, NEO2_ws.IDTech_ws.ws_getCertificate(ref back));
            Assert.Equal(csk, back);
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, NEO2_ws.IDTech_ws.ws_keyLoading(3, true, Filled(40, 9), new byte[8], new byte[16], new byte[256]));
            Assert.Equal(Filled(40, 9), fx.Reader.LoadedKeys[fx.Reader.LoadedKeys.Count - 1]);
        }

        // ---- rules and error paths

        [Fact]
        public void ReaderStatusIsDecodedFromEachEngineLayout()
        {
            ushort id = 0;
            // NEO2 LCD: status [7], pair [9],[10]; a screen name longer than the reader takes
            Assert.Equal((RETURN_CODE)0x3005, NEO2_lcd.IDTech_lcd.lcd_createScreen("AScreenNameTooLong", ref id, ""));
            // NEO2 ws: status [17], pair [19],[20]; a key block with no key
            Assert.Equal((RETURN_CODE)0x3005, NEO2_ws.IDTech_ws.ws_keyLoading(0, true, new byte[0], new byte[8], new byte[16], new byte[256]));
        }

        [Fact]
        public void MistakesAreRefusedBeforeSending()
        {
            // A 31-character message is over the limit and is refused with a parameter error.
            Assert.Equal(RETURN_CODE.RETURN_CODE_PARAM_ERR, NEO2_lcd.IDTech_lcd.lcd_displayMessage(1, new string('x', 31)));
            // A 255-byte and 172-byte pair is refused, while the 260-byte and 180-byte pair above
            // is accepted.
            Assert.Equal(RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER, NEO2_ws.IDTech_ws.ws_sendCertificates(new byte[255], new byte[172]));
            Assert.Equal(RETURN_CODE.RETURN_CODE_INVALID_PARAMETER, VP3300_pin.IDTech_pin.pin_getFunctionKey(181, "", null, null, null, null));
            // Message 8 is expected to exist but to have no first line, since a missing message
            // would make SecureMessage throw.
            Assert.Null(SecureMessage(8, "line1"));
        }
    }
}
