using System;
using System.Net;
using IDTechSDK;

namespace VP3300_device
{
    // Members of the VP3300 device engine that its files call but no file of it holds. (LOGGING_ENABLED, ACK, ESCAPE and the
    // CMD_*_commandTimeout values that IDTech_device.Commands.cs reads come from IDTechComm through its "using static IDTechSDK.IDTechComm".)
    internal partial class IDTech_device
    {
        // timeout of a NEO II firmware setup/final packet (ms); the same as the NEO II update's start command (IDTech_device.FirmwareNEOII.cs)
        private const int TRANSACTION_TIMEOUT_NEOII = 10000;

        // the ICC LED is LED 0 of device_controlLED (picked: no file numbers the LEDs)
        private const byte ICC_LED = 0x00;

        /// <summary>
        /// Sends an IDG (ViVOpay protocol 2) command and gives back the data of its reply.
        /// Reply frame: "ViVOtech2\0", command, status, length (2 bytes, big-endian), data, CRC (2 bytes).
        /// </summary>
        public static RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse)
        {
            byte[] reply = new byte[0];
            byte[] cmd = Common.grsiP2Command(command, subCommand, data);

            if (noResponse)
                IDTechComm.noResponse();

            RETURN_CODE ret;
            // A timeout of 0 or less uses sendCommand's default timeout.
            if (timeout > 0)
                ret = IDTechComm.sendCommand(cmd, ref reply, false, timeout);
            else
                ret = IDTechComm.sendCommand(cmd, ref reply, false);

            // With noResponse, the send result is discarded and response is left as passed.
            if (noResponse)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return ret;

            // 14 bytes is the shortest frame: the 10-byte "ViVOtech2\0" header, command, status
            // and two length bytes.
            if (reply.Length < 14)
                return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            if (reply[11] != 0x00)
                return Common.getIDGError(reply[9], reply[11]);

            // The length is big-endian: 0x01, 0x02 gives 258. Only 14 + len bytes are required;
            // the trailing CRC is neither required nor checked.
            int len = (reply[12] << 8) + reply[13];
            if (reply.Length < 14 + len)
                return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;

            response = new byte[len];
            Array.Copy(reply, 14, response, 0, len);
            return ret;
        }

        public static RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            return device_sendVivoCommandP2_ext(command, subCommand, data, ref response, 0, false);
        }

        public static RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return device_sendDataCommand_ext(cmd, calcLRC, ref response, 0, false);
        }

        /// <summary>Sets the ICC LED: controlMode as device_controlLED's control byte, interval in ms.</summary>
        public static RETURN_CODE device_controlLED_ICC(int controlMode, int interval)
        {
            // interval is passed as both timing arguments of device_controlLED, and the device is
            // addressed by IDT_Device._ip.
            return device_controlLED(ICC_LED, (byte)controlMode, interval, interval, IDT_Device._ip);
        }
    }

    // The NEO II firmware update command of the VP3300M (group and sub-command), as the NEO II-1050 update sends it (IDTech_device.FirmwareNEOII1050.cs: 0xF0, 0x10).
    internal static class Device_VP3300M
    {
        internal static readonly byte[] firmwareUpdateCommand = { 0xF0, 0x10 };
    }

    // The TFTP transfer that startTFTP runs on a task (the closure of the L100 twin, L100_device/IDTech_device.cs startTFTP).
    internal class TftpTransfer
    {
        public IPEndPoint endpoint;
        public string localFilename, remoteFilename;
        public bool isDownload;
        public TFTPClient.Settings settings;

        public void Run()
        {
            // using disposes the client even when Download or Upload throws.
            using (var client = new TFTPClient(endpoint, settings))
            {
                if (isDownload)
                    client.Download(localFilename, remoteFilename);
                else
                    client.Upload(localFilename, remoteFilename);
            }
        }
    }
}
