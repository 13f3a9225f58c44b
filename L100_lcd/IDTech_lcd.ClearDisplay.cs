using IDTechSDK;

namespace L100_lcd
{
    // lcd_clearDisplay, which lcd_clearAllLines calls and no file of the engine holds. The L100 engine has the NEO2 LCD engine's API
    // (NEO2_lcd/IDTech_lcd.cs); this clears the whole display as the NEO2 engine's lcd_clearDisplay(0) does.
    partial class IDTech_lcd
    {
        public static RETURN_CODE lcd_clearDisplay()
        {
            // The argument 0 is handed to the NEO2 engine unchanged, and its RETURN_CODE comes
            // back as this method's own result, with no checks added here.
            return NEO2_lcd.IDTech_lcd.lcd_clearDisplay(0);
        }
    }
}
