/*
 * Runs device firmware updates through the IDTech SDK for several reader families.
 * updateFirmwareNGA works in stages. It sends an opening command, then queries the upgrade status
 * and checks that reply against header bytes of firmwareFile. It then sends two start records,
 * streams the image in fixed-size blocks and sends a finishing record. On USB it also reopens the
 * device afterwards. Its exit paths report through sendFirmwareUpdateCallback and put back the
 * shared command timeout and listener state it changed at the start. updateFirmwareVP8800 writes
 * raw 64-byte packets to the USB stream and reports progress in groups of four packets.
 * device_updateDeviceFirmware resolves a connection for an address and hands the work to the
 * instance registered for that address.
 */
using System;
using RALRINORWeb;
using RALRINORUtility;
using IDTechSDK;

namespace VP3300_device
{
    partial class IDTech_device
    {
        /// <summary>
        /// Static and without parameters, so it reads its image from firmwareFile. Bytes 1-2 are
        /// reported as the file type, byte 3 gives the block size in 256-byte units, byte 4 is a
        /// flag byte, bytes 5-6 give the block count, and the start records plus a 32-bit starting
        /// value begin at byte 8.
        /// </summary>
        private static void updateFirmwareNGA()
        {
            // The current connection may be null; every later use of comm in the opening stages is
            // guarded for that case. The listener is paused here and resumed on the way out.
            IDTechSDK.IDTechComm comm = IDTechSDK.IDTechComm.currentComm();
            if (comm != null) { comm.pauseListen(true); }
            string ip = IDTechSDK.IDT_Device._ip;
            // One reply buffer is reused by every sendCommand below. Byte 4 is read as the status,
            // and bytes 5-7 as detail or parameters.
            byte[] responseBuffer = new byte[4096];
            byte[] combinedFile = new byte[1400000];
            // Device type, interface and protocol are captured before any reopen, so that the USB
            // paths can restore exactly these settings.
            IDTechSDK.IDT_DEVICE_Types deviceType = IDTechSDK.IDT_Device.getDeviceType();
            IDTechSDK.DEVICE_INTERFACE_Types connectionType  = IDTechSDK.IDT_Device.getConnectionType();
            IDTechSDK.DEVICE_PROTOCOL_Types protocolType = IDTechSDK.IDT_Device.getProtocolType();
            if (comm != null) { comm.firmwareUpdate = true; }
            // The command timeout is a global setting. It is raised to 120000 ms for the whole
            // update, and the exit paths write savedCommandTimeout back.
            int savedCommandTimeout = IDTechSDK.IDTechComm.commandTimeoutValue;
            IDTechComm.commandTimeoutValue = 120000;

            // This array starts as firmware file bytes 1 and 2 and goes with each callback. During
            // the block loop it is reused to carry the progress count.
            byte[] fileType = new byte[] { firmwareFile[1], firmwareFile[2] };
            if (combinedFile.Length < 4) { return; }
            IDTechSDK.RETURN_CODE ret = IDTechSDK.IDTechComm.sendCommand(combinedFile, ref responseBuffer);
            // Both plain success and the RESULT_RUNNING code let the update continue. Any other
            // code is reported as-is and ends the update.
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS && ret != RETURN_CODE.RETURN_CODE_DO_OPOS_ERROR_RESULT_RUNNING)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, ip);

                if (comm != null) { comm.firmwareUpdate = false; }
                IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                if (comm != null) { comm.resumeListen(); }
                return;
            }
            else if (ret != RETURN_CODE.RETURN_CODE_DO_OPOS_ERROR_RESULT_RUNNING)
            {
                // Status 1 is reported to the callback as code 1. On USB the device is then
                // reopened: it is closed, switched to the NAMA/VP3000 profile for 2 s, set back to
                // the captured type, and after 1 s the connection is fetched again because comm
                // may now be a different object.
                if (responseBuffer[4] == 1)//firmware task already in progress
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)1, ip);
                    if (IDTechSDK.IDT_Device._connectionType == (int)DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                    {
                        IDTechSDK.Profile.closeDevice(deviceType, connectionType);
                        IDTechSDK.IDT_Device.setDeviceType(IDTechSDK.IDT_DEVICE_Types.DEVICE_NAMA, IDTechSDK.DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, IDTechSDK.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VP3000);
                        IDTechSDK.Common.pause(2000);
                        IDTechSDK.IDT_Device.setDeviceType(deviceType, connectionType, protocolType);
                        IDTechSDK.Common.pause(1000);
                        comm = IDTechSDK.IDTechComm.currentComm();
                        // If no connection comes back after the reopen, code 1234 is reported and
                        // the update stops, with only the timeout restored.
                        if (comm == null)
                        {
                            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)1234, ip);

                            IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                            return;
                        }
                        comm.pauseListen(true);

                   }
                   else
                      IDTechSDK.Common.pause(6000);//delay for Nucleus Upgrade
                }
                else if (responseBuffer[4] == 2 && responseBuffer[5] != 19 && responseBuffer[5] != 18)//firmware image integrity not checked
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[4] * 256) + responseBuffer[5]), ip);

                    if (comm != null) { comm.firmwareUpdate = false; }

                    IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;

                    if (comm != null) { comm.resumeListen(); }
                    return;
                }
            }

            // Upgrade status query. A status of 1 is handled below; any other status falls through
            // to the header checks.
            byte[] getUpgradeStatus = Common.getByteArray("550000BE");
            ret = IDTechSDK.IDTechComm.sendCommand(getUpgradeStatus, ref responseBuffer);
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, ip);
                if (comm != null) { comm.firmwareUpdate = false; }
                IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                comm.resumeListen();
                return;
            }
            else if (responseBuffer[4] == 1)
            {
                // Detail 3 with 255 gets one retry after 10 s. If the second reply has status 0,
                // its bytes 5-6 are reported as a code, for example 1 and 4 give 260. Any other
                // second reply falls through to the checks below.
                if (responseBuffer[5] == 3 && responseBuffer[6] == 255)
                {
                    IDTechSDK.Common.pause(10000);
                    ret = IDTechSDK.IDTechComm.sendCommand(getUpgradeStatus, ref responseBuffer);
                    if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, ip);
                        if (comm != null) { comm.firmwareUpdate = false; }
                        IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                        comm.resumeListen();
                        return;
                    }
                    else if (responseBuffer[4] == 0)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), ip);
                        if (comm != null) { comm.firmwareUpdate = false; }
                        IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                        comm.resumeListen();
                        return;
                    }
                }
                else
                {
                    // Any other detail on status 1 is reported as the code bytes 5*256+6, and the
                    // update stops.
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), ip);
                    if (comm != null) { comm.firmwareUpdate = false; }
                    IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                    comm.resumeListen();
                    return;
                }
            }

            // Byte 6 of the status reply must equal firmwareFile[3], the same byte that sets the
            // block size below. A mismatch is reported as code 110.
            if (responseBuffer[6] != firmwareFile[3])
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)110, ip);
                if (comm != null) { comm.firmwareUpdate = false; }
                IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                comm.resumeListen();
                return;
            }
            else if ((((responseBuffer[7] & 0x80) == 0x80) && (firmwareFile[4] != 0xFF)))
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)111, ip);
                if (comm != null) { comm.firmwareUpdate = false; }
                IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                comm.resumeListen();
                return;
            }

            // The firmwareUpdate flag is cleared while the start records are sent. It is set again
            // for each data block.
            if (comm != null) { comm.firmwareUpdate = false; }

            // The start record is 12 bytes: 55 00 00, a record kind in byte 3 (1, 2 or 3), zeros
            // in bytes 4-8, and three file bytes in bytes 9-11.
            byte[] startDownload = new byte[12];
            // A data command is a 5-byte header plus one block, with five trailing bytes left at
            // zero. For example, firmwareFile[3] = 4 gives 1024 data bytes in a 1034-byte array.
            byte[] writeData = new byte[firmwareFile[3] * 256 + 10];

            // The block count is little-endian in file bytes 5 and 6. For example, 0x10 and 0x02
            // give 16 + 512 = 528 blocks, which is the number of loop passes.
            int fileTotalSize = firmwareFile[5] + (firmwareFile[6] * 256);

            // The first start record takes file bytes 8-10 and the second takes 11-13, so block
            // data begins at byte 14.
            int offset = 8;
            startDownload[0] = 0x55;
            startDownload[1] = 0x00;
            startDownload[2] = 0x00;
            startDownload[3] = 0x01;
            startDownload[4] = 0x00;
            System.Array.Copy(firmwareFile, offset, startDownload, 9, 3);
            offset += 3;

            // The reply handling here follows the same pattern as the status query. Failure codes
            // end the update; status 1 with detail 3/255 gets one retry after 10 s.
            ret = IDTechSDK.IDTechComm.sendCommand(startDownload, ref responseBuffer);
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, ip);
                if (comm != null) { comm.firmwareUpdate = false; }
                IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                comm.resumeListen();
                return;
            }
            else if (responseBuffer[4] == 1)
            {
                if (responseBuffer[5] == 3 && responseBuffer[6] == 255)
                {
                    //firmware task in progress
                    IDTechSDK.Common.pause(10000);
                    ret = IDTechSDK.IDTechComm.sendCommand(startDownload, ref responseBuffer);
                    if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, ip);
                        if (comm != null) { comm.firmwareUpdate = false; }
                        IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                        comm.resumeListen();
                        return;
                    }
                    if (responseBuffer[4] == 0)
                    {
                        // Unlike the neighbouring exits, this callback passes an empty address
                        // instead of ip.
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), "");
                        if (comm != null) { comm.firmwareUpdate = false; }
                        IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                        comm.resumeListen();
                        return;
                    }
                }
                else
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), ip);
                    if (comm != null) { comm.firmwareUpdate = false; }
                    IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                    comm.resumeListen();
                    return;
                }
            }

            // The second start record reuses the same array with kind 2 and the next three file
            // bytes.
            startDownload[3] = 0x02;
            System.Array.Copy(firmwareFile, offset, startDownload, 9, 3);
            offset += 3;

            ret = IDTechSDK.IDTechComm.sendCommand(startDownload, ref responseBuffer);
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, ip);
                if (comm != null) { comm.firmwareUpdate = false; }
                IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                comm.resumeListen();
                return;
            }
            else if (responseBuffer[4] == 1)
            {
                if (responseBuffer[5] == 3 && responseBuffer[6] == 255)
                {
                    //firmware task in progress
                    IDTechSDK.Common.pause(10000);
                    ret = IDTechSDK.IDTechComm.sendCommand(startDownload, ref responseBuffer);
                    if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, ip);
                        if (comm != null) { comm.firmwareUpdate = false; }
                        IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                        comm.resumeListen();
                        return;
                    }
                    if (responseBuffer[4] == 0)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), ip);
                        if (comm != null) { comm.firmwareUpdate = false; }
                        IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                        comm.resumeListen();
                        return;
                    }
                }
                else
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), ip);
                    if (comm != null) { comm.firmwareUpdate = false; }
                    IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                    comm.resumeListen();
                    return;
                }
            }

            // The block size in bytes is the block-size byte times 256.
            int defaultDataSize = firmwareFile[3] * 256;

            // This value is read little-endian from file bytes 8-11. It is written into header
            // bytes 1-4 of every block and grows by one block size after each block. For example,
            // a start of 0x00010000 with 1024-byte blocks puts 0x00010400 in the second header.
            int crcCalc = firmwareFile[8] + firmwareFile[9] * 256 + firmwareFile[10] * 65536 + firmwareFile[11] * 16777216;

            for (int x = 0; x < fileTotalSize; x++)
            {
                    // The file type bytes are restored before each send because the end of the
                    // previous pass overwrote them with the progress count. Failure callbacks
                    // therefore still report the file type.
                    fileType[0] = firmwareFile[1];
                    fileType[1] = firmwareFile[2];

                    // The flag is raised for each block and cleared again on every exit from the
                    // loop.
                    if (comm != null) { comm.firmwareUpdate = true; }

                    writeData[0] = 0x55;
                    writeData[1] = (byte)((crcCalc) & 0xFF);
                    writeData[2] = (byte)((crcCalc >> 8) & 0xFF);
                    writeData[3] = (byte)((crcCalc >> 16) & 0xFF);
                    writeData[4] = (byte)((crcCalc >> 24) & 0xFF);
                    System.Array.Copy(firmwareFile, offset, writeData, 5, defaultDataSize);

                    ret = IDTechSDK.IDTechComm.sendCommand(writeData, ref responseBuffer);

                    // When this specific code comes back, the USB bus is reset and the same block
                    // is sent once more.
                    if (ret == IDTechSDK.RETURN_CODE.RETURN_CODE_IPEK_link_key_not_set)
                    {
                        IDTechSDK.IDTechComm.forceResetUSBBus();
                        ret = IDTechSDK.IDTechComm.sendCommand(writeData, ref responseBuffer);
                    }

                    // Any other failure also gets a bus reset and one resend. The reply status is
                    // then examined whatever that resend returned, and a failure still left
                    // afterwards is caught at the next check.
                    if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        //another security update or possible a packet got dropped due to a connection/timing issue
                        IDTechSDK.IDTechComm.forceResetUSBBus();
                        ret = IDTechSDK.IDTechComm.sendCommand(writeData, ref responseBuffer);

                        if (responseBuffer[4] == 1)
                        {
                            if (responseBuffer[5] == 3 && responseBuffer[6] == 255)
                            {
                                //firmware task in progress
                                IDTechSDK.Common.pause(10000);
                                ret = IDTechSDK.IDTechComm.sendCommand(writeData, ref responseBuffer);
                                if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                {
                                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, ip);
                                    if (comm != null) { comm.firmwareUpdate = false; }
                                    IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                                    comm.resumeListen();
                                    return;
                                }
                                if (responseBuffer[4] == 0)
                                {
                                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), ip);
                                    if (comm != null) { comm.firmwareUpdate = false; }
                                    IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                                    comm.resumeListen();
                                    return;
                                }
                            }
                            else
                            {
                                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), ip);
                                if (comm != null) { comm.firmwareUpdate = false; }
                                IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                                comm.resumeListen();
                                return;
                            }
                        }
                    }
                    // Once the retries are used up, a failing return code is reported and ends the
                    // update. Status 1 replies get the same 10 s retry rule as the start records.
                    if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, ip);
                        if (comm != null) { comm.firmwareUpdate = false; }
                        IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                        comm.resumeListen();
                        return;
                    }
                    else if (responseBuffer[4] == 1)
                    {
                        if (responseBuffer[5] == 3 && responseBuffer[6] == 255)
                        {
                            //firmware task in progress
                            IDTechSDK.Common.pause(10000);
                            ret = IDTechSDK.IDTechComm.sendCommand(writeData, ref responseBuffer);
                            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, ip);
                                if (comm != null) { comm.firmwareUpdate = false; }
                                IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                                comm.resumeListen();
                                return;
                            }
                            if (responseBuffer[4] == 0)
                            {
                                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), ip);
                                if (comm != null) { comm.firmwareUpdate = false; }
                                IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                                comm.resumeListen();
                                return;
                            }
                        }
                        else
                        {
                            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), ip);
                            if (comm != null) { comm.firmwareUpdate = false; }
                            IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                            comm.resumeListen();
                            return;
                        }
                    }
                    // The block was accepted. Both the file position and the header value move on
                    // by one block.
                    offset += defaultDataSize;
                    crcCalc += defaultDataSize;
                    // Progress goes out as the number of blocks sent, big-endian in fileType, with
                    // code 0 and an empty address. For example, after the 300th block the bytes
                    // are 0x01, 0x2C.
                    fileType[0] = (byte)(((x + 1) >> 8) & 0xFF);
                    fileType[1] = (byte)((x + 1) & 0xFF);
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)0, "");
            }

            // The finishing record is kind 3 and carries the three file bytes that follow the last
            // block. Bytes 4-8 keep their earlier zeros.
            startDownload[0] = 0x55;
            startDownload[1] = 0x00;
            startDownload[2] = 0x00;
            startDownload[3] = 0x03;
            System.Array.Copy(firmwareFile, offset, startDownload, 9, 3);
            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)0, "");
            // A 500 ms pause comes before the finishing record, which gets the same bus-reset
            // retry as a data block.
            IDTechSDK.Common.pause(500);
            ret = IDTechSDK.IDTechComm.sendCommand(startDownload, ref responseBuffer);

            if (ret == IDTechSDK.RETURN_CODE.RETURN_CODE_IPEK_link_key_not_set)
            {
                IDTechSDK.IDTechComm.forceResetUSBBus();
                ret = IDTechSDK.IDTechComm.sendCommand(startDownload, ref responseBuffer);
            }

            // Failures on the finishing record are reported with an empty address, unlike most
            // earlier stages.
            if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, "");
                if (comm != null) { comm.firmwareUpdate = false; }
                IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                comm.resumeListen();
                return;
            }
            else if (responseBuffer[4] == 1)
            {
                if (responseBuffer[5] == 3 && responseBuffer[6] == 255)
                {
                    //firmware task in progress
                    IDTechSDK.Common.pause(10000);
                    ret = IDTechSDK.IDTechComm.sendCommand(startDownload, ref responseBuffer);
                    if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, ret, "");
                        if (comm != null) { comm.firmwareUpdate = false; }
                        IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                        comm.resumeListen();
                        return;
                    }
                    if (responseBuffer[4] == 0)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), "");
                        if (comm != null) { comm.firmwareUpdate = false; }
                        IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                        comm.resumeListen();
                        return;
                    }
                }
                else
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)((responseBuffer[5] * 256) + responseBuffer[6]), "");
                    if (comm != null) { comm.firmwareUpdate = false; }
                    IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
                    comm.resumeListen();
                    return;
                }
            }

            // After a USB update the device list is rebuilt. The code waits 2 s, closes all
            // devices, discovers them again, waits 1 s and restores the type captured at the
            // start.
            if (IDTechSDK.IDT_Device._connectionType == (int)DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                IDTechSDK.Common.pause(2000);

                IDTechSDK.Profile.closeAllDevices();

                IDTechSDK.Profile.discoverDevice();

                IDTechSDK.Common.pause(1000);
                IDTechSDK.IDT_Device.setDeviceType(deviceType, connectionType, protocolType);
            }

            // The last callback reports code 0 with the last progress bytes. Flag, timeout and
            // listener are then put back.
            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(deviceType, fileType, (IDTechSDK.RETURN_CODE)0, "");



            if (comm != null) { comm.firmwareUpdate = false; }
            IDTechSDK.IDTechComm.commandTimeoutValue = savedCommandTimeout;
            if (comm != null) { comm.resumeListen(); }
        }

        /// <summary>
        /// Hands the whole update to updateFirmwareNEOII1050 using the fwComm connection.
        /// </summary>
        private void updateFirmware1050()
        {
            updateFirmwareNEOII1050(fwComm); 
        }

        /// <summary>
        /// Sends firmwareFile to a VP8800 as raw 64-byte USB writes, bypassing sendCommand. It
        /// reports progress through the callback and reads only one reply, which is not examined.
        /// </summary>
        private void updateFirmwareVP8800()
        {
            string ip = IDTechSDK.IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_DEVICE_Types.DEVICE_VP8800, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            byte[] responseBuffer = null;
            byte[] respbuffer  = new byte[4096];
            // Each failure before any data is written is reported as code 1234 with no data bytes.
            if (comm == null)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_Device._deviceType, null, (IDTechSDK.RETURN_CODE)1234, ip);
                return;
            }
            else if (comm.isAlternate != 0)
            {
                // When the connection is on the alternate interface, it is switched back first. If
                // the switch fails, the update ends.
                if (comm.changeInterface(false) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_DEVICE_Types.DEVICE_VP8800, null, (IDTechSDK.RETURN_CODE)1234, ip);
                    return;
                }
            }

            // The same checks are repeated after a possible interface change. A USB device and an
            // open file stream are required before any write.
            if (comm == null || (comm != null && comm.isAlternate != 0))
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_DEVICE_Types.DEVICE_VP8800, null, (IDTechSDK.RETURN_CODE)1234, ip);
                return;
            }
            else if (comm.usbDevice == null)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_DEVICE_Types.DEVICE_VP8800, null, (IDTechSDK.RETURN_CODE)1234, ip);
                return;
            }
            else if (comm.usbDevice._fileStream == null)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_DEVICE_Types.DEVICE_VP8800, null, (IDTechSDK.RETURN_CODE)1234, ip);
                return;
            }
            // The first packet is 550080C0 padded with zeros to 64 bytes.
            byte[] startCmd = new byte[64];
            byte[] echoCmd = Common.getByteArray("550080C0");
            System.Array.Clear(startCmd, 0, 64);
            System.Array.Copy(echoCmd, startCmd, echoCmd.Length);
            comm.usbDevice._fileStream.Write(startCmd, 0, 64);
            comm.usbDevice._fileStream.Flush();

            int CMD_LEN = 64;
            int CONST_PUR = 4;

            // The image is cut into 64-byte packets. For example, 1000 bytes give 15 full packets
            // and a 40-byte tail. For 1024 bytes the remainder is 0, so it becomes 64 and the
            // count drops to 15, which makes the last full chunk go out as the tail.
            int numOfPack = firmwareFile.Length / CMD_LEN;
            int ramainder = firmwareFile.Length % CMD_LEN;

            if (ramainder == 0)
            {
                ramainder = CMD_LEN;
                numOfPack = numOfPack - 1;
            }

            int j;
            // Two callbacks one second apart carry respbuffer bytes 0 or 1 followed by 2.
            for (j = 0; j < 2; j++)
            {
                IDTechSDK.Common.pause(1000);
                respbuffer[0] = (byte)j;
                respbuffer[1] = 0x02;
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_DEVICE_Types.DEVICE_VP8800, respbuffer, (IDTechSDK.RETURN_CODE)0, ip);
               
            }
            int i = 0;
            int fileptr = 0;

            // The first file chunk goes out with its first byte replaced by 0xFF. Later chunks use
            // 0xFD in that position.
            System.Array.Copy(firmwareFile, fileptr, startCmd, 0, 64);
            startCmd[0] = 0xFF;
            fileptr = fileptr + 64;

            comm.usbDevice._fileStream.Write(startCmd, 0, 64);
            comm.usbDevice._fileStream.Flush();
            
            // Progress bytes 0-1 hold packets sent and bytes 2-3 hold (numOfPack-1)/4. For
            // example, numOfPack 15 gives 3.
            respbuffer[0] = (byte)((i >> 8) & 0xFF);
            respbuffer[1] = (byte)(i & 0xFF);
            respbuffer[2] = (byte)(((numOfPack - 1)/CONST_PUR >> 8) & 0xFF);
            respbuffer[3] = (byte)(((numOfPack - 1)/CONST_PUR) & 0xFF);

            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_DEVICE_Types.DEVICE_VP8800, respbuffer, (IDTechSDK.RETURN_CODE)0, ip);
            i = i + 64;

            startCmd[0] = 0xFD;
            int k = 0;

                // Here i counts bytes sent, including the first packet. With numOfPack 15 the loop
                // sends 14 more packets, from i = 64 up to 960. Every fourth packet, k triggers a
                // progress report with i/64 as the packet count.
                while (i < (numOfPack * CMD_LEN))
                {
                    System.Array.Copy(firmwareFile, fileptr, startCmd, 0, 64);
                    fileptr = fileptr + 64;
                    startCmd[0] = 0xFD;
                    comm.usbDevice._fileStream.Write(startCmd, 0, 64);
                    comm.usbDevice._fileStream.Flush();
                    i = i + 64;
                    k = k + 1; 

                    if (k == CONST_PUR)
                    {
                        respbuffer[0] = (byte)((i / CMD_LEN >> 8) & 0xFF);
                        respbuffer[1] = (byte)((i / CMD_LEN) & 0xFF);
                        respbuffer[2] = (byte)(((numOfPack - 1) / CONST_PUR >> 8) & 0xFF);
                        respbuffer[3] = (byte)(((numOfPack - 1) / CONST_PUR) & 0xFF);
                        k = 0;
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_DEVICE_Types.DEVICE_VP8800, respbuffer, (IDTechSDK.RETURN_CODE)0, ip);
                    }
                }

            // The tail packet is cleared first, so bytes after the remainder go out as zeros. It
            // carries the 0xFD marker like the others.
            System.Array.Clear(startCmd, 0, 64);
            System.Array.Copy(firmwareFile, fileptr, startCmd, 0, ramainder);
            fileptr = fileptr + ramainder;
            startCmd[0] = 0xFD;

            comm.usbDevice._fileStream.Write(startCmd, 0, 64);
            comm.usbDevice._fileStream.Flush();
            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_DEVICE_Types.DEVICE_VP8800, respbuffer, (IDTechSDK.RETURN_CODE)0, ip);

            // One 64-byte report is read back into resBuff. Its content is not checked.
            byte[] resBuff = null; 
            comm.usbDevice.ReadUSB(ref resBuff, 64);

            // Two vendor commands, 00 0B and then 00 FC, finish the sequence. Their results and
            // replies are not checked.
            device_sendVivoCommandP2(0x00, 0x0B, null, ref responseBuffer);

            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDTechSDK.IDT_DEVICE_Types.DEVICE_VP8800, respbuffer, (IDTechSDK.RETURN_CODE)0, ip);



            device_sendVivoCommandP2(0x00, 0xFC, null, ref responseBuffer);


        }


        /// <summary>
        /// Hands the whole update to updateFirmwareIDG.
        /// </summary>
        private void updateFirmware()
        {
            updateFirmwareIDG(); 
        }

        /// <summary>
        /// Public entry point. An empty address is replaced with the current device address, while
        /// null is passed on unchanged. If no connection exists for the current type, interface and
        /// address, code 1234 is returned; otherwise the instance registered for the address does
        /// the work.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ip)
        {
            if (ip != null)
            {
                if (ip.Length == 0) { ip = IDTechSDK.IDT_Device._ip; }
            }

            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null) { return (RETURN_CODE)1234; }
            return (classDict(ip) as IDTech_device)._device_updateDeviceFirmware(firmwareData, ip, comm);
        }

    }
}
