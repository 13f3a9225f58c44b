/*
 * Pushes the firmware image in firmwareFile to an IDTECH_VENDI reader over the P2 protocol and
 * reports progress and the result through IDT_Device.sendFirmwareUpdateCallback. If the reader's
 * version string lacks "RALRINOR", it first gets a bare update command and is reconnected. The
 * image then goes out in order: a 512-byte 0x01 command, a 128-byte 0x02 command, a run of
 * 512-byte blocks, and a 12-byte 0x00 closing command. Any failure ends the update early. Once
 * set, the comm's firmwareUpdate and infirmwareUpdate flags are cleared before each later return,
 * and at the end the reader is rediscovered over USB HID or reconnected over TCP.
 */
using System;
using System.Linq;
using IDTechSDK;
using System.IO.Ports;
using RALRINORUtility;

namespace VP3300_device
{
    partial class IDTech_device
    {

        /// <summary>
        /// firmwareFile is read as a 4-byte header (length, little-endian), 512 bytes for the 0x01
        /// command, 128 bytes for the 0x02 command, 512 bytes per loop block and 12 closing bytes.
        /// With len 1536 there are two blocks, so reading runs from offset 644 to 1167.
        /// </summary>
        void updateFirmwareNEOII(IDTechComm currentComm)
        {
            // When true, the block loop builds raw P2 frames and reads the replies itself instead
            // of calling device_sendVivoCommandP2_ext. The non-null check inside it lets that
            // branch use currentComm directly.
            bool serialConnection = (currentComm != null && (currentComm.getDeviceConnection() == DEVICE_INTERFACE_Types.USB_HID || currentComm.getDeviceConnection() == DEVICE_INTERFACE_Types.USB_Serial) &&
                currentComm.getDeviceProtocol() == DEVICE_PROTOCOL_Types.P2);

            if (currentComm != null)
                isSecure = currentComm.isSecure;

            IDT_Device.disableCallbackMonitoring = false;
            if (currentComm != null)
                currentComm.pauseListen(false);

            string currentIP = IDT_Device._ip;
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();

            // Other device types return here with no callback, before any update flag is set.
            if (deviceType != IDT_DEVICE_Types.IDTECH_VENDI) { return; }
            RETURN_CODE retCode;

            DEVICE_INTERFACE_Types connectType = IDT_Device.getConnectionType();
            DEVICE_PROTOCOL_Types protocolType = IDT_Device.getProtocolType();

            // info carries firmwareFile bytes 2 and 3 in failure callbacks; the block loop later
            // overwrites it with progress counts.
            byte[] info = new byte[2];
            info[0] = firmwareFile[2];
            info[1] = firmwareFile[3];
            byte[] header = null;

            string firmwareVersion = "";
            // The timeout is set through the class, not through currentComm, and this method never
            // restores it.
            IDTechComm.commandTimeoutValue = 3000000; //timeout for firmware command to complete
            RETURN_CODE returnCode = device_getFirmwareVersion(ref firmwareVersion, "");
            if (returnCode != RETURN_CODE.SUCCESS)
            {
                // some times get device version will return a stream cipher error because it is just out of sync, need to getversion once again
                returnCode = device_getFirmwareVersion(ref firmwareVersion, "");
            }

            // infirmwareUpdate is set and any pending wait for extra data is cancelled before the
            // first update command is sent.
            if (currentComm != null)
            {
                currentComm.infirmwareUpdate = true;
                currentComm.c_cancelWaitForAdditionalData();
            }


            if (!firmwareVersion.Contains("RALRINOR"))
            {
                // there is no RALRINOR embedded so update without the extra commands
                if (currentComm != null)
                    currentComm.firmwareUpdate = true;

                // The bare update command has a null payload and a 10-second timeout; on success
                // the reader is reconnected before the 0x01 command.
                retCode = device_sendVivoCommandP2_ext(VP3300_device.Device_VP3300M.firmwareUpdateCommand[0], VP3300_device.Device_VP3300M.firmwareUpdateCommand[1], null, ref header, 10000, false);

                if (currentComm != null) { currentComm.firmwareUpdate = false; }

                if (retCode == RETURN_CODE.SUCCESS)
                {
                    if (connectType == DEVICE_INTERFACE_Types.TCP)
                    {
                        int iTimeOut = 0;
                        // Pings every 10 ms for up to 5000 ms while the reader still answers, so
                        // the socket is closed only once it drops or the wait runs out.
                        while ((iTimeOut < 5000) && IDT_Device.simplePing(currentComm.IP))
                        {
                            Common.pause(10);
                            iTimeOut = iTimeOut + 10;
                        }
                        IDT_Device.ip_closeSocket(currentIP, IDT_DEVICE_Types.IDTECH_VENDI, DEVICE_PROTOCOL_Types.P2);
                        IDT_Device.SharedController.ip_connectToSocket(currentIP, isSecure, 1000, IDT_DEVICE_Types.IDTECH_VENDI, DEVICE_PROTOCOL_Types.P2);
                        IDT_Device.setDeviceType(deviceType, connectType, protocolType, currentIP);
                        // currentComm is replaced here, so all later flag changes and serial calls
                        // use the new connection object.
                        currentComm = Profile.getComm(deviceType, connectType, currentIP);
                    }
                    else
                    {
                        // Over non-TCP links, every device is closed and rediscovered, the device
                        // type is restored, and the code waits 5 s before continuing.
                        Profile.closeAllDevices();
                        Common.pause(100);
                        Profile.discoverDevice();
                        IDT_Device.setDeviceType(deviceType, connectType, protocolType, currentIP);
                        Common.pause(5000);
                    }
                }
                else
                {
                    if (currentComm != null) { currentComm.firmwareUpdate = false; }
                    if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, info, retCode, currentIP);
                    IDT_Device.disableCallbackMonitoring = false;
                    return;
                }

            }

            // firmwareUpdate stays set for the rest of the update and is cleared only on a return
            // path.
            if (currentComm != null) { currentComm.firmwareUpdate = true; }

            // Each buffer holds a 4-byte command header followed by up to 512 payload bytes.
            byte[] data = new byte[512 + 4];
            byte[] block = new byte[512 + 4];
            // Only header bytes 0 and 1 count here, little-endian; for example 0x00, 0x06 gives
            // 1536, which sets the number of loop passes.
            int len = firmwareFile[0] + firmwareFile[1] * 256;
            int index = 4;

            // erase flash
            data[0] = 0x01;
            data[1] = 0x00;
            data[2] = 0x00;
            data[3] = 0x00;
            // After this copy, index is 516, the start of the 0x02 payload.
            Array.Copy(firmwareFile, index, data, 4, 512);
            index += 512;
            retCode = device_sendVivoCommandP2_ext(VP3300_device.Device_VP3300M.firmwareUpdateCommand[0], VP3300_device.Device_VP3300M.firmwareUpdateCommand[1], data, ref header, TRANSACTION_TIMEOUT_NEOII, false);
            if (retCode != RETURN_CODE.SUCCESS)
            {
                IDT_Device.sendFirmwareUpdateCallback(deviceType, info, retCode, currentIP);
                if (currentComm != null) { currentComm.firmwareUpdate = false; }
                if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                IDT_Device.disableCallbackMonitoring = false;
                return;
            }
            // The 0x02 command reuses data, with bytes 1 to 3 still zero. Only the first 132 bytes
            // are sent, so leftover 0x01 payload beyond that point never goes out.
            data[0] = 0x02;
            Array.Copy(firmwareFile, index, data, 4, 128);
            index += 128;
            Common.pause(1);
            retCode = device_sendVivoCommandP2_ext(VP3300_device.Device_VP3300M.firmwareUpdateCommand[0], VP3300_device.Device_VP3300M.firmwareUpdateCommand[1], data.Take(128 + 4).ToArray(), ref header, TRANSACTION_TIMEOUT_NEOII, false);
            if (retCode != RETURN_CODE.SUCCESS)
            {
                IDT_Device.sendFirmwareUpdateCallback(deviceType, info, retCode, currentIP);
                if (currentComm != null) { currentComm.firmwareUpdate = false; }
                if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                IDT_Device.disableCallbackMonitoring = false;
                return;
            }

            // 4 * 60000 is 240,000 ms, the timeout for each block and for the closing command.
            int additionalResponseTimeout = 4 * 60000;

            if (currentComm != null) { currentComm.infirmwareUpdate = true; }

            // Unlike len, this reads all four header bytes as a 32-bit little-endian value; 00 06
            // 00 00 gives 1536.
            int length = firmwareFile[3] * 16777216 + firmwareFile[2] * 65536 + firmwareFile[1] * 256 + firmwareFile[0];
            // There are ceil(len / 768) passes, each sending 512 file bytes; len 1536 gives passes
            // at i = 0 and i = 768.
            for (int i = 0; i < len; i += 768)
            {
                // info is reset so that a failure in this pass reports header bytes 2 and 3 rather
                // than the last progress value.
                info[0] = firmwareFile[2];
                info[1] = firmwareFile[3];

                if (currentComm != null)
                    currentComm.firmwareUpdate = true;


                // length is written big-endian into the block header; 1536 = 0x00000600 becomes 00
                // 00 06 00.
                block[0] = (byte)((length >> 24) & 0xFF);
                block[1] = (byte)((length >> 16) & 0xFF);
                block[2] = (byte)((length >> 8) & 0xFF);
                block[3] = (byte)(length & 0xFF);


                Array.Copy(firmwareFile, index, block, 4, 512);
                if (serialConnection)
                {
                    // The frame is built with Common.grsiP2Command and written straight to the
                    // serial link.
                    byte[] cmd = Common.grsiP2Command(VP3300_device.Device_VP3300M.firmwareUpdateCommand[0], VP3300_device.Device_VP3300M.firmwareUpdateCommand[1], block);
                    if (!(currentComm.serial_Write(cmd, 0)))
                    {
                        IDT_Device.sendFirmwareUpdateCallback(deviceType, info, RETURN_CODE.RETURN_CODE_DO_FAIL, currentIP);
                        if (currentComm != null) { currentComm.firmwareUpdate = false; }
                        if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                        IDT_Device.disableCallbackMonitoring = false;
                        return;
                    }
                    byte[] response = null;
                    // A read returning 0 within 5000 ms fails the update. A missing or short
                    // reply, or a nonzero byte 1, leads to one resend of the same frame, and a
                    // second bad reply fails with RETURN_CODE_DO_FAIL.
                    if (currentComm.serial_Read(ref response, 5000) == 0)
                    {
                        IDT_Device.sendFirmwareUpdateCallback(deviceType, info, RETURN_CODE.RETURN_CODE_DO_FAIL, currentIP);
                        if (currentComm != null) { currentComm.firmwareUpdate = false; }
                        if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                        IDT_Device.disableCallbackMonitoring = false;
                        return;
                    }
                    else if (response == null || response.Length < 2 || response[1] != 0x00)
                    {
                        if (!(currentComm.serial_Write(cmd, 0)))
                        {
                            IDT_Device.sendFirmwareUpdateCallback(deviceType, info, RETURN_CODE.RETURN_CODE_DO_FAIL, currentIP);
                            if (currentComm != null) { currentComm.firmwareUpdate = false; }
                            if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                            IDT_Device.disableCallbackMonitoring = false;
                            return;
                        }

                        response = null;
                        if (currentComm.serial_Read(ref response, 5000) == 0)
                        {
                            IDT_Device.sendFirmwareUpdateCallback(deviceType, info, RETURN_CODE.RETURN_CODE_DO_FAIL, currentIP);
                            if (currentComm != null) { currentComm.firmwareUpdate = false; }
                            if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                            IDT_Device.disableCallbackMonitoring = false;
                            return;
                        }
                        else if (response == null || response.Length < 2 || response[1] != 0x00)
                        {
                            IDT_Device.sendFirmwareUpdateCallback(deviceType, info, RETURN_CODE.RETURN_CODE_DO_FAIL, currentIP);
                            if (currentComm != null) { currentComm.firmwareUpdate = false; }
                            if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                            IDT_Device.disableCallbackMonitoring = false;
                            return;
                        }
                    }

                }
                else
                {
                    // In this branch infirmwareUpdate is cleared after each send and is not set
                    // again inside the loop.
                    retCode = device_sendVivoCommandP2_ext(VP3300_device.Device_VP3300M.firmwareUpdateCommand[0], VP3300_device.Device_VP3300M.firmwareUpdateCommand[1], block, ref header, additionalResponseTimeout, false);

                    if (currentComm != null) { currentComm.infirmwareUpdate = false; }

                    if (retCode != RETURN_CODE.SUCCESS)
                    {
                        // A failed block is retried once after 500 ms, using the same block bytes
                        // and timeout.
                        Common.pause(500);
                        retCode = device_sendVivoCommandP2_ext(VP3300_device.Device_VP3300M.firmwareUpdateCommand[0], VP3300_device.Device_VP3300M.firmwareUpdateCommand[1], block, ref header, additionalResponseTimeout, false);
                        if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                        if (retCode != RETURN_CODE.SUCCESS)
                        {
                            IDT_Device.sendFirmwareUpdateCallback(deviceType, info, retCode, currentIP);
                            if (currentComm != null) { currentComm.firmwareUpdate = false; }
                            if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                            IDT_Device.disableCallbackMonitoring = false;
                            return;
                        }
                    }
                    Common.pause(10);
                }
                if (additionalResponseTimeout == 3000000) // code for extended timeout - 3 million ms or 50 minutes
                    additionalResponseTimeout = 4 * 60000;
                // index advances by 512 per pass while length grows by 768, so the header value
                // and the file offset move at different rates.
                index += 512;

                length += 768;

                // Progress is the count i + 768, big-endian; the first pass reports 768 as {0x03,
                // 0x00}. Progress callbacks pass an empty IP.
                info[0] = (byte)(((i + 768) >> 8) & 0xFF);
                info[1] = (byte)((i + 768) & 0xFF);
                IDT_Device.sendFirmwareUpdateCallback(deviceType, info, RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE, "");
            }
            // The closing command uses type 0x00, a zeroed header and the 12 bytes at the current
            // index, and is sent as 16 bytes.
            data[0] = 0x00;
            data[1] = 0x00;
            data[2] = 0x00;
            data[3] = 0x00;
            Array.Copy(firmwareFile, index, data, 4, 12);
            IDT_Device.sendFirmwareUpdateCallback(deviceType, info, RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE, "");
            Common.pause(500);
            if (currentComm != null) { currentComm.infirmwareUpdate = true; }
            retCode = device_sendVivoCommandP2_ext(VP3300_device.Device_VP3300M.firmwareUpdateCommand[0], VP3300_device.Device_VP3300M.firmwareUpdateCommand[1], data.Take(12 + 4).ToArray(), ref header, additionalResponseTimeout, false);
            if (currentComm != null) { currentComm.infirmwareUpdate = false; }
            if (retCode != RETURN_CODE.SUCCESS)
            {
                IDT_Device.sendFirmwareUpdateCallback(deviceType, info, retCode, currentIP);
                if (currentComm != null) { currentComm.firmwareUpdate = false; }
                if (currentComm != null) { currentComm.infirmwareUpdate = false; }
                IDT_Device.disableCallbackMonitoring = false;
                return;
            }



            // This checks the connection type as it stands now, not connectType; HID readers get 5
            // s to restart before every device is closed and rediscovered.
            if (IDT_Device._connectionType == DEVICE_INTERFACE_Types.USB_HID)
            {
                Common.pause(5000);

                Profile.closeAllDevices();
                Profile.discoverDevice();
                Common.pause(1000);

                IDT_Device.setDeviceType(deviceType, connectType, protocolType, "");
            }

            if (IDT_Device._connectionType == DEVICE_INTERFACE_Types.TCP)
            {
                // reconnect to device
                int iTimeOut = 0;
                // Pings every 500 ms for up to 10 s while the reader still answers, then reopens
                // the socket with a 1000 ms connect timeout.
                while ((iTimeOut < 10000) && IDT_Device.simplePing(currentComm.IP))
                {
                    Common.pause(500);
                    iTimeOut = iTimeOut + 500;
                }
                IDT_Device.ip_closeSocket(currentIP, deviceType, DEVICE_PROTOCOL_Types.P2);
                IDT_Device.SharedController.ip_connectToSocket(currentIP, isSecure, 1000, deviceType, DEVICE_PROTOCOL_Types.P2);
                IDT_Device.setDeviceType(deviceType, connectType, protocolType, currentIP);
                currentComm = Profile.getComm(deviceType, connectType, currentIP);
            }

            // The success callback carries the last progress value in info and an empty IP.
            IDT_Device.sendFirmwareUpdateCallback(deviceType, info, RETURN_CODE.SUCCESS, "");

            if (currentComm != null) { currentComm.firmwareUpdate = false; }
            if (currentComm != null) { currentComm.infirmwareUpdate = false; }
            IDT_Device.disableCallbackMonitoring = false;


            return;
        }

    }
}
