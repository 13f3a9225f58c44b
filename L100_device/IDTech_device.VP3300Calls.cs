using IDTechSDK;

namespace L100_device
{
    // Members of the L100 device engine that its files call but no file of it holds.
    // The L100 files are ports of the VP3300 device engine (same IDG protocol); these hand over to the VP3300 members of the same name.
    internal partial class IDTech_device
    {
        /// <summary>
        /// Each member forwards its arguments unchanged and returns the VP3300 result. Any change
        /// in the VP3300 member therefore changes L100 behaviour too.
        /// </summary>
        public static RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse)
        {
            return VP3300_device.IDTech_device.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse);
        }

        public static RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            return VP3300_device.IDTech_device.device_sendVivoCommandP2(command, subCommand, data, ref response);
        }

        public static RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse)
        {
            return VP3300_device.IDTech_device.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse);
        }

        public static RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return VP3300_device.IDTech_device.device_sendDataCommand(cmd, calcLRC, ref response);
        }

        public static RETURN_CODE device_controlLED_ICC(int controlMode, int interval)
        {
            return VP3300_device.IDTech_device.device_controlLED_ICC(controlMode, interval);
        }

        public static RETURN_CODE device_getRT1050FirmwareVersion(ref string version, string ip)
        {
            return VP3300_device.IDTech_device.device_getRT1050FirmwareVersion(ref version, ip);
        }

        public static RETURN_CODE GetDeviceCert2(ref byte[] certCSK, ref byte[] certCEK)
        {
            return VP3300_device.IDTech_device.GetDeviceCert2(ref certCSK, ref certCEK);
        }

        private static void device_startRALRINOR_Symmetric()
        {
            VP3300_device.IDTech_device.device_startRALRINOR_Symmetric();
        }

        // as the VP3300 engine's updateFirmware (IDTech_device.FirmwareUpdate.cs): the firmware task runs the IDG packet update
        private void updateFirmware()
        {
            // updateFirmwareIDG is static and reads the static firmwareFile, so every instance
            // sends the same loaded file.
            updateFirmwareIDG();
        }
    }
}
