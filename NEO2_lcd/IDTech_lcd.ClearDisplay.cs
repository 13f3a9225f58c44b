using IDTechSDK;

namespace NEO2_lcd
{
    // lcd_clearDisplay, which lcd_setForeBackColor calls and no file of the engine holds; written as lcd_clearAllLines, for one line.
    partial class IDTech_lcd
    {
        /// <summary>Clears a line of the display (1 or 2; 0 clears all lines).</summary>
        public static RETURN_CODE lcd_clearDisplay(int lineNumber)
        {
            byte[] data = new byte[0];
            // Values outside 0 to 2 return PARAM_ERR before any command is built.
            if (lineNumber < 0 || lineNumber > 2)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;

            // The line number is the one payload byte, so 0 to 2 go out as 0x00 to 0x02.
            byte[] sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_CLEAR_DISPLAY[0], IDTechSDK.Commands.CMD_LCD_CLEAR_DISPLAY[1], new byte[] { (byte)lineNumber });
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, "");
            // Codes above EXE_USB_ERR are exchange failures and are returned as they are.
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
    }
}
