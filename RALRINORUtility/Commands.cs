/*
 * Supplies fixed device command strings, written as space-separated hex bytes, through methods
 * that copy the chosen string into a ref argument and always return true.
 */
using RALRINORUtility;
namespace RALRINORUtility
{
    public class IDG
    {
        private string _cmdDeviceReset = "DF 2C 03 BE 07 01 01 00";
        private string _cmdSetRTC = "DF 2C 0A BE 0E ";
        private string _cmdGetFirmwareVersion = "DF 2C 02 BE 06 02 00";

        public IDG()
        {

        }
        public bool cmdDeviceReset(ref string _commandString)
        {
            _commandString = _cmdDeviceReset;
            return true;
        }
        /// <summary>
        /// The returned prefix ends with a space and carries no time value.
        /// </summary>
        public bool cmdSetRTC(ref string _commandString)
        {
            _commandString = _cmdSetRTC;
            return true;
        }
        public bool cmdGetFWVersion(ref string _commandString)
        {
            _commandString = _cmdGetFirmwareVersion;
            return true;
        }
    }
}
