using System;
using IDTechSDK;

namespace No_lcd
{
    class IDTech_lcd
    {
       #region Version Information

        /// <summary>
        /// This method returns the .dll file's version.
        /// </summary>
        /// <returns>Library version as a string.</returns>
        public static string DLL_Version()
        {
            // The version is read from the file of the assembly running this code, so it reports
            // this library's version rather than the host application's.
            string productName = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            string productVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            // The result is "<ProductName>, Version <FileVersion>" followed by CRLF, so callers
            // appending it to a log get a line break.
            return String.Format(@"{0}, Version {1}" + "\r\n", productName, productVersion);
        }
        #endregion

        /// <summary>
        /// Turn on/off LCD Custom Display Mode
        /// </summary>
        /// <param name="enable">True to turn on Custom Display Mode, False to turn off Custom Display Mode</param>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_customDisplayMode(bool enable)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true, 2000);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            // On SUCCESS the reply is read as at least 12 bytes. Byte 11 is a status where 0 means
            // OK, and byte 9 is passed with it to build the error code.
            if (bOut[11] != 0)
                return Common.getIDGError(bOut[9], bOut[11]);

            retCode = RETURN_CODE.SUCCESS;
            
            return retCode;
        }

        /// <summary>
        /// Captures an electronic signature from the LCD display.
        /// </summary>
        /// <param name="timeout">The amount of time to wait for signature capture complete.</param>
        /// <returns>See IDT_Return<see cref="RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_captureSignature(int timeout)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            // The timeout is taken in seconds and turned into milliseconds with five extra seconds
            // of margin, e.g. 30 becomes 35000. Values above 2147478 overflow int.
            int internalTimeout = (timeout + 5) * 1000;
            // The listen timeout is set before the command is sent so that the wait for the
            // signature covers the whole capture window. The 2000 passed to sendCommand is a
            // separate value.
            IDTechSDK.IDTechComm.setListenTimeout(internalTimeout);
            // The unscaled seconds value is stored here, not internalTimeout.
            IDT_Device._timeout = timeout;
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;
            IDTechComm.waitForAdditionalData(false);

            // This is set before sendCommand so the flag is already in place while the exchange
            // runs. Moving it after the send would leave it unset for that whole call.
            IDT_Device.sigEvent = true;
            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true, 2000);
            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            retCode = RETURN_CODE.SUCCESS;

            return retCode;
        }

        /// <summary>
        /// Sets the Display Screen Fore and Back colors.
        /// </summary>
        /// <param name="foreRGB">Array containing the RGB values for the foreground.</param>
        /// <param name="backRGB">Array containing the RGB values for the background.</param>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_setForeBackColor(byte[] foreRGB, byte[] backRGB)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true, 2000);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            if (bOut[11] != 0)
                return Common.getIDGError(bOut[9], bOut[11]);

            retCode = RETURN_CODE.SUCCESS;
            lcd_clearDisplay(0);
            return retCode;
        }

        /// <summary>
        /// Resets the LCD screen to the Initial State.
        /// </summary>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_resetInitialState()
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true, 2000);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            if (bOut[11] != 0)
                return Common.getIDGError(bOut[9], bOut[11]);

            retCode = RETURN_CODE.SUCCESS;

            return retCode;
        }

        /// <summary>
        /// Clears the contents displayed on the device.
        /// </summary>
        /// <param name="lineNumber">1-8, or 0 to clear all contents.</param>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_clearDisplay(int lineNumber)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            // Unlike the colour, image and mode commands, no timeout argument is given here.
            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            return retCode;
        }

        /// <summary>
        /// Clears the contents displayed on all lines on the device.
        /// </summary>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_clearAllLines()
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            // A first byte of 6 (ASCII ACK) is taken as success. Any other value is treated as a
            // failure.
            if (bOut[0] != 6)
            {
                // A reply that starts with 21 (ASCII NAK) and is 3 or 6 bytes long carries a
                // reader error in bytes 1 and 2, high byte first. For example 0x01, 0x02 gives
                // 0x0102 = 258, cast directly to RETURN_CODE. Any other shape maps to
                // RESPONSE_UNKNOWN_ERR.
                if (((bOut.Length == 3) || (bOut.Length == 6)) && (bOut[0] == 21))
                    return (RETURN_CODE)((bOut[1] << 8) + bOut[2]); // Return Error from Reader
                else
                    return RETURN_CODE.RESPONSE_UNKNOWN_ERR;
            }
            return retCode;
        }

        /// <summary>
        /// Saves a prompt on the device.
        /// </summary>
        /// <param name="promptNumber"></param>
        /// <param name="prompt"></param>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_savePrompt(int promptNumber, string prompt)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            if (bOut[0] != 6)
            {
                if (((bOut.Length == 3) || (bOut.Length == 6)) && (bOut[0] == 21))
                    return (RETURN_CODE)((bOut[1] << 8) + bOut[2]); // Return Error from Reader
                else
                    return RETURN_CODE.RESPONSE_UNKNOWN_ERR;
            }
            return retCode;
        }

        /// <summary>
        /// Displays a saved prompt on the device.
        /// </summary>
        /// <param name="promptNumber"></param>
        /// <param name="lineNumber">0 to clear the prompt, 1-8 to display the prompt on the specified line.</param>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_displayPrompt(int promptNumber, int lineNumber)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            if (bOut[0] != 6)
            {
                if (((bOut.Length == 3) || (bOut.Length == 6)) && (bOut[0] == 21))
                    return (RETURN_CODE)((bOut[1] << 8) + bOut[2]); // Return Error from Reader
                else
                    return RETURN_CODE.RESPONSE_UNKNOWN_ERR;
            }
            return retCode;
        }
        /// <summary>
        /// Displays a message on the device.
        /// </summary>
        /// <param name="lineNumber">1-8 to display the prompt on the specified line.</param>
        /// <param name="message">The message to display to the user.</param>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_displayMessage(int lineNumber, string message)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            if (bOut[0] != 6)
            {
                if (((bOut.Length == 3) || (bOut.Length == 6)) && (bOut[0] == 21))
                    return (RETURN_CODE)((bOut[1] << 8) + bOut[2]); // Return Error from Reader
                else
                    return RETURN_CODE.RESPONSE_UNKNOWN_ERR;
            }
            return retCode;
        }

        /// <summary>
        /// Turns the backlight of the device on or off.
        /// </summary>
        /// <param name="enable">True to turn on backlight, False to turn it off.</param>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_enableBacklight(bool enable)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            if (bOut[0] != 6)
            {
                if (((bOut.Length == 3) || (bOut.Length == 6)) && (bOut[0] == 21))
                    return (RETURN_CODE)((bOut[1] << 8) + bOut[2]); // Return Error from Reader
                else
                    return RETURN_CODE.RESPONSE_UNKNOWN_ERR;
            }
            return retCode;
        }

        public static RETURN_CODE lcd_getBacklightStatus(ref bool enabled)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            if (bOut[0] != 6)
            {
                if (((bOut.Length == 3) || (bOut.Length == 6)) && (bOut[0] == 21))
                    return (RETURN_CODE)((bOut[1] << 8) + bOut[2]); // Return Error from Reader
                else
                    return RETURN_CODE.RESPONSE_UNKNOWN_ERR;
            }

            // Byte 5 of the ACK reply holds the backlight state, and any nonzero value counts as
            // on. The ref value is written only on this path, so on any error the caller's value
            // is left unchanged.
            enabled = (bOut[5] == 0) ? false : true;
            return retCode;
        }

        /// <summary>
        /// Set the background image of the LCD Panel.
        /// </summary>
        /// <param name="file">File path to the image file. Max 127 characters.<seealso cref="IDTechSDK.RETURN_CODE"/></param>
        /// <param name="enable">True to set the background image, False to clear existing background image.</param>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>

        public static RETURN_CODE lcd_setBackgroundImage(string file, bool enable)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];

            // The file is checked only when enabling, so a null or empty file is accepted when
            // clearing the image.
            if (enable)
            {
                if (file == null)
                    return RETURN_CODE.PARAMETER_INVALID_ERR;
                if ((file.Length == 0) || (file.Length > 127))  // File length must be 1 to 127 because with 1 delimiter, adds up to 128 total
                    return RETURN_CODE.PARAMETER_INVALID_ERR;
                // The payload is a NUL-terminated flag "1" followed by the NUL-terminated path. A
                // 127-character path gives 1+1+127+1 = 130 bytes before encoding.
                bOut = Common.EncodeStringToBytes("1" + '\0' + file + '\0');
            }
            else
            {
                // Clearing sends only the flag "0" and its terminator.
                bOut = Common.EncodeStringToBytes("0" + '\0');
            }
            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            // bOut goes in holding the payload and is read afterwards as the reply, which is why
            // it is passed by ref.
            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true, 2000);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            if (bOut[11] != 0)
                return Common.getIDGError(bOut[9], bOut[11]);

            retCode = RETURN_CODE.SUCCESS;

            return retCode;
        }

        /// <summary>
        /// Set an image to be displayed and optionally to allow a signature to be captured.
        /// </summary>
        /// <param name="file">File path to the image file. Max 127 characters.<seealso cref="IDTechSDK.RETURN_CODE"/></param>
        /// <param name="posX">The x position (0-320) of the image that the signature will be placed relative.</param>
        /// <param name="posY">The y position (0-132) of the image that the signature will be placed relative.</param>
        /// <param name="posMode">0x0 = bottom left,0x1 = bottom middle,0x2 = bottom right,0x3 = middle left,0x4 = middle,0x5 = middle right,0x6 = top left,0x7 = top middle,0x8 = top right.</param>
        /// <param name="touchEnable">True to allow a signature to be captured, False to disable signature capture.</param>
        /// <param name="clearScreen">True to clear the screen, False to not clear the screen.</param>
        /// <returns>See IDT_Return<see cref="IDTechSDK.RETURN_CODE"/></returns>
        public static RETURN_CODE lcd_setDisplayImage(string file, int posX, int posY, int posMode, bool touchEnable, bool clearScreen)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];

            if (file == null)
                return RETURN_CODE.PARAMETER_INVALID_ERR;
            if (file.Length == 0)
                return RETURN_CODE.PARAMETER_INVALID_ERR;

            // The position code packs several values: posMode*2, plus 1 for clearScreen, plus 8
            // for touchEnable. For example, posMode 1 with both flags gives 2+1+8 = 11.
            int commandPos = posMode * 2;
            
            if (clearScreen)
                commandPos++;
            if (touchEnable)
                commandPos += 8;

            string position = "";
            // The code is sent as a single hex digit: 0-9 as is, 10-15 as "A"-"F". So 11 becomes
            // "B".
            if (commandPos < 10)
                position = Convert.ToString(commandPos);
            else
            {
                // Values above 15 match no case, and position stays an empty string. That is
                // possible here, e.g. posMode 5 with touchEnable gives 18.
                switch (commandPos)
                {
                    case 10:
                        position = "A";
                        break;
                    case 11:
                        position = "B";
                        break;
                    case 12:
                        position = "C";
                        break;
                    case 13:
                        position = "D";
                        break;
                    case 14:
                        position = "E";
                        break;
                    case 15:
                        position = "F";
                        break;
                }
            }

            // The field order is fixed: posX, posY, position code, file, each terminated by NUL.
            // There is no length limit on file here, unlike the background image.
            bOut = Common.EncodeStringToBytes(Convert.ToString(posX) + '\0' + Convert.ToString(posY) + '\0' + position + '\0' + file + '\0');

            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true, 2000);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            if (bOut[11] != 0)
                return Common.getIDGError(bOut[9], bOut[11]);

            retCode = RETURN_CODE.SUCCESS;

            return retCode;
        }

        /// <summary>
        /// Loads a list of images specified in the files string parameter.  First and last images are seperated by ~,  each image is separated by |.
        /// </summary>
        /// <param name="files"></param>
        /// <param name="posX">The x position (0-320) of the image that the signature will be placed relative.</param>
        /// <param name="posY">The y position (0-132) of the image that the signature will be placed relative.</param>
        /// <param name="posMode">0x0 = bottom left,0x1 = bottom middle,0x2 = bottom right,0x3 = middle left,0x4 = middle,0x5 = middle right,0x6 = top left,0x7 = top middle,0x8 = top right.</param>
        /// <param name="touchEnable">True to allow a signature to be captured, False to disable signature capture.</param>
        /// <param name="recursion">True to enable recursion, False to disable recursion.</param>
        /// <param name="touchTerminate">True to enable touch terminate, False to disable touch terminate.</param>
        /// <param name="delay"> The length of time in 10ths of a second the image will be displayed.</param>
        /// <param name="loops">The number of times the entire list of images will be displayed.</param>
        /// <param name="clearScreen">True to clear the screen, False to not clear the screen.</param>
        /// <returns></returns>
        public static RETURN_CODE lcd_startSlideShow(string files, int posX, int posY, int posMode, bool touchEnable, bool recursion, bool touchTerminate, int delay, int loops, bool clearScreen)
        {
            byte[] bOut = new byte[1];
            byte[] bIn = new byte[1];

            if (files == null)
                return RETURN_CODE.PARAMETER_INVALID_ERR;
            if (files.Length == 0)
                return RETURN_CODE.PARAMETER_INVALID_ERR;

            // This uses the same packing as lcd_setDisplayImage, with recursion adding 16 and
            // touchTerminate adding 32.
            int commandPos = posMode * 2;

            if (clearScreen)
                commandPos++;
            if (touchEnable)
                commandPos += 8;
            if (recursion)
                commandPos += 16;
            if (touchTerminate)
                commandPos += 32;
            string position = "";
            if (commandPos < 10)
                position = Convert.ToString(commandPos);
            else
            {
                switch (commandPos)
                {
                    case 10:
                        position = "A";
                        break;
                    case 11:
                        position = "B";
                        break;
                    case 12:
                        position = "C";
                        break;
                    case 13:
                        position = "D";
                        break;
                    case 14:
                        position = "E";
                        break;
                    case 15:
                        position = "F";
                        break;
                }
            }
            
            // The recursion (1) and touchTerminate (2) bits are also encoded as a separate leading
            // digit. It is prepended only when nonzero, e.g. both flags give a prefix of "3".
            int pos = 0;
            if (recursion)
                pos++;
            if (touchTerminate)
                pos += 2;
            if (pos > 0)
                position = Convert.ToString(pos) + position;

            // The fields are posX, posY, position code, delay, loops and the file list, each
            // NUL-terminated. delay is in tenths of a second, so 25 shows each image for 2.5 s.
            // The file list is passed through as given, with its ~ and | separators unchecked.
            bOut = Common.EncodeStringToBytes(Convert.ToString(posX) + '\0' + Convert.ToString(posY) + '\0' + position + '\0' + Convert.ToString(delay) + '\0' + Convert.ToString(loops) + '\0' + files + '\0');

            if (bIn.Length < 2)
                return RETURN_CODE.BUFFER_INADEQUATE_ERR;

            RETURN_CODE retCode = IDTechSDK.IDTechComm.sendCommand(bIn, ref bOut, true, 2000);

            if (retCode != RETURN_CODE.SUCCESS)
                return retCode;

            if (bOut[11] != 0)
                return Common.getIDGError(bOut[9], bOut[11]);

            retCode = RETURN_CODE.SUCCESS;
            return retCode;
        }
    }
}
