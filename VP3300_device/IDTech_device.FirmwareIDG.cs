/*
 * Sends short commands to the reader (beep, version read, UID setup) and drives a firmware update
 * that parses a text firmware image into packets and streams them to the reader. The three command
 * methods share one reply rule: a zero first byte is success, and otherwise a short reply may
 * carry an error code that is turned into a RETURN_CODE. updateFirmwareIDG first parses and checks
 * every line. It then puts the reader into its load mode, erases it, sends two lead packets, the
 * counted data packets and a closing packet, and leaves load mode. Each stage reports through
 * IDT_Device.sendFirmwareUpdateCallback, and every return clears comm.firmwareUpdate. packetLength
 * and hasPacketData guard that parsing against short or unreadable lines.
 */
using IDTechSDK;
using System;
using System.Text;

namespace VP3300_device
{
    partial class IDTech_device
    {
        /// <summary>
        /// Waits long enough for the beep: the timeout is time * 100 + 500, so time 10 gives 1500.
        /// A reply starting with 0x00 is success; any other reply is decoded into an error code
        /// below.
        /// </summary>
        public static RETURN_CODE device_sendBeep(int time)
        {
            byte[] response = new byte[64];
            byte[] cmd = new byte[6];
            if (cmd.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE ret = IDTechComm.sendCommand(cmd, ref response, false, (int)(time * 100) + 500, "");
            if (ret != RETURN_CODE.RETURN_CODE_OK)
                return ret;
            if (response[0] != 0x00)
            {
                // A six- or seven-byte reply with 0xe2 at index 4 carries a one- or two-byte code,
                // high byte first: a seven-byte reply with 0x01, 0x23 at indices 5 and 6 returns
                // code 0x0123 (291).
                if ((response.Length == 6 || response.Length == 7) && response[4] == 0xe2)
                    return (RETURN_CODE)(response.Length == 7 ? (response[5] << 8) + response[6] : response[5]);

                // A five-byte reply starting 0x91 has its second byte added to decimal 9000: a
                // second byte of 3 gives code 9003.
                if (response.Length == 5 && response[0] == 0x91)
                    return (RETURN_CODE)(9000 + response[1]);

                // Any other nonzero reply has no code to extract.
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }
            return ret;
        }

        /// <summary>
        /// The version text is the reply minus its first three bytes, decoded as ASCII.
        /// </summary>
        public static RETURN_CODE device_getVersion(byte version, ref string response)
        {
            byte[] responseBuffer = new byte[64];
            byte[] cmd = new byte[2];
            if (cmd.Length < 2)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE ret = IDTechComm.sendCommand(cmd, ref responseBuffer, false, "");
            if (ret != RETURN_CODE.RETURN_CODE_OK)
                return ret;
            // Replies shorter than four bytes count as errors even with a zero status, so the copy
            // below always has at least one byte to take. Error codes are decoded as in
            // device_sendBeep.
            if (responseBuffer[0] != 0x00 || responseBuffer.Length < 4)
            {
                if ((responseBuffer.Length == 6 || responseBuffer.Length == 7) && responseBuffer[4] == 0xe2)
                    return (RETURN_CODE)(responseBuffer.Length == 7 ? (responseBuffer[5] << 8) + responseBuffer[6] : responseBuffer[5]);

                if (responseBuffer.Length == 5 && responseBuffer[0] == 0x91)
                    return (RETURN_CODE)(9000 + responseBuffer[1]);

                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            // x runs from 2 to Length - 2 and reads x + 1, so bytes 3 to Length - 1 land at 0 to
            // Length - 4; an 8-byte reply yields 5 characters.
            byte[] versionBytes = new byte[responseBuffer.Length - 3];
            for (int x = 2; x < responseBuffer.Length - 1; x++)
                versionBytes[x - 2] = responseBuffer[x + 1];

            // Encoding.ASCII turns any byte above 0x7F into '?'.
            response = Encoding.ASCII.GetString(versionBytes);
            return ret;
        }

        /// <summary>
        /// The UID and key type are checked before anything is sent; the command goes out with a
        /// 50000 timeout.
        /// </summary>
        public static RETURN_CODE device_setUID(string UID, int keyType, ref SpectrumInfo info, int sessionTimeout)
        {
            // The UID must be exactly 16 characters; it is spliced as text into the command string
            // before that string is converted to bytes.
            if (UID.Length != 16)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Only key types 0, 1 and 2 pass, so the cast to byte below cannot truncate.
            if (keyType < 0 || keyType > 2)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            byte[] response = new byte[64];
            byte[] cmd = new byte[7];
            byte[] data = new byte[3];
            data[0] = (byte)keyType;
            // The session timeout goes low byte first: 300 (0x012C) becomes 0x2C then 0x01. Bits
            // above the lowest 16 are dropped.
            data[1] = (byte)(sessionTimeout & (0xff));
            data[2] = (byte)((sessionTimeout >> 8) & (0xff));
            cmd = Common.getByteArray("5512" + UID + Common.getHexStringFromBytes(data));

            // Anything that converts to fewer than seven bytes is refused without sending.
            if (cmd.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            return IDTechComm.sendCommand(cmd, ref response, false, 50000, "");
        }

        /// <summary>
        /// Programs the firmware image held in firmwareFile into the reader. Data lines must all be
        /// of one recognized kind. Three special lines must each appear, and a later copy of one
        /// replaces an earlier copy. A failed parse check or reader step clears comm.firmwareUpdate
        /// and reports the failing code through the callback before returning.
        /// </summary>
        private static void updateFirmwareIDG()
        {
            // comm may be null, and every use below checks for that.
            IDTechComm comm = IDTechComm.currentComm("");

            // The address is read once and passed unchanged with every callback.
            string ip = IDT_Device._ip;
            int packetOffset = 0;

            //Split the string into lines
            string[] lines = Encoding.UTF8.GetString(firmwareFile).Split(
                new[] { "\r\n", "\r", "\n" },
                StringSplitOptions.None
                );

            //Count the data lines
            foreach (string l in lines)
                if (l.StartsWith(":10"))
                    packetOffset++;

            //Check the encoding second to understand how to decode the line
            bool positionSwap = false;
            // swapOffset is 1 only in the alternate ":20000000" layout. It is subtracted from the
            // byte offsets passed to packetLength and hasPacketData.
            int swapOffset = 0;
            // The alternate layout is looked for only when no ":10" line exists, so a file with
            // any ":10" line is parsed in the normal layout.
            if (packetOffset == 0)
            {
                foreach (string l in lines)
                    if (l.StartsWith(":20000000"))
                        packetOffset++;

                if (packetOffset > 0)
                {
                    // positionSwap makes the copy loops take every other byte starting at index
                    // 17, instead of copying a plain prefix.
                    positionSwap = true;
                    swapOffset = 1;
                }
            }

            //Break off after we know the type of encoding is
            if (packetOffset == 0)
            {
                // With no data lines of either kind there is nothing to send, so the update fails
                // before the reader is touched.
                if (comm != null)
                    comm.firmwareUpdate = false;
                IDT_Device.sendFirmwareUpdateCallback(IDT_Device._deviceType, null, RETURN_CODE.RETURN_CODE_DO_FAIL, ip);
                return;
            }

            //Setup some variables to start loading the file firmware into memory
            byte[][] packetArray = new byte[packetOffset][];
            // The three special lines are kept apart from the data packets and sent at fixed
            // points: 40000 and 32768 before the data, 50016 after it.
            byte[] packet32768 = null;
            byte[] packet40000 = null;
            byte[] packet50016 =  null;

            // packetOffset changes from a line counter to the write index for the second pass.
            packetOffset = 0;
            bool wellFormed = true;

            //Write the packets into the packetArray
            for (int x = 0; x < lines.Length; x++)
                if (lines[x].StartsWith(":10") || lines[x].StartsWith(":20000000"))
                {
                    // Substring(9) drops the first nine characters: exactly the ":20000000"
                    // prefix, or the colon and the next eight characters of a ":10" line. The rest
                    // is converted to bytes.
                    byte[] packetBytes = Common.getByteArray(lines[x].Substring(9));
                    // In the normal layout the first two bytes, high byte first, give the payload
                    // length, and the packet kept is that length plus 16. Bytes 0x00, 0x20 give
                    // 32, so 48 bytes must be present, and those 48 are copied.
                    int packetLen = packetLength(packetBytes, 0 - swapOffset);
                    // The whole parse fails on an unreadable length, on a line too short for its
                    // packet, or on a data line beyond the counted number. That last case occurs
                    // in the normal layout when ":20000000" lines are mixed with ":10" lines.
                    if (packetLen < 0 || packetOffset >= packetArray.Length || !hasPacketData(packetBytes, positionSwap, 0, packetLen + 16))
                    {
                        wellFormed = false;
                        break;
                    }
                    packetArray[packetOffset] = new byte[packetLen + 16];

                    if (positionSwap)
                    {
                        // Reads packetBytes[17], [19], [21] and so on, so packet byte i comes from
                        // index 17 + 2i. hasPacketData has already checked that the last index
                        // read, 2n + 15 for an n-byte packet, exists.
                        int written = 0, read = 17;
                        while (written < packetArray[packetOffset].Length)
                        {
                            if (read % 2 != 0)
                                packetArray[packetOffset][written++] = packetBytes[read];
                            read += 1;
                        }
                    }
                    else
                        Array.Copy(packetBytes, packetArray[packetOffset], packetArray[packetOffset].Length);

                    packetOffset++;
                }
                else if (lines[x].StartsWith(":08" + "8000"))
                {
                    // The same length rule and layout handling apply as for data packets.
                    byte[] lineBytes = Common.getByteArray(lines[x].Substring(9));
                    int len = packetLength(lineBytes, 0 - swapOffset);
                    if (len < 0 || !hasPacketData(lineBytes, positionSwap, 0, len + 8 * 2))
                    {
                        wellFormed = false;
                        break;
                    }
                    packet32768 = new byte[len + 8 * 2];
                    if (positionSwap)
                    {
                        int written = 0, read = 17;
                        while (written < packet32768.Length)
                        {
                            if (read % 2 != 0)
                                packet32768[written++] = lineBytes[read];
                            read += 1;
                        }
                    }
                    else
                        Array.Copy(lineBytes, packet32768, packet32768.Length);
                }
                else if (lines[x].StartsWith(":08" + "9C40"))
                {
                    // This packet is always taken as a plain copy, never in the every-other-byte
                    // layout.
                    byte[] lineBytes = Common.getByteArray(lines[x].Substring(9));
                    int len = packetLength(lineBytes, 0 - swapOffset);
                    if (len < 0 || !hasPacketData(lineBytes, false, 0 - swapOffset, len + 8 * 2))
                    {
                        wellFormed = false;
                        break;
                    }
                    packet40000 = new byte[len + 8 * 2];
                    Array.Copy(lineBytes, 0 - swapOffset, packet40000, 0, packet40000.Length);
                }
                else if (lines[x].StartsWith(":18" + "C350") || lines[x].StartsWith(":080C35"))
                {
                    // The length still comes from bytes 0 and 1, but the packet is the len + 16
                    // bytes starting at index 4, so the line must hold len + 20 bytes.
                    byte[] lineBytes = Common.getByteArray(lines[x].Substring(9));
                    int len = packetLength(lineBytes, 0 - swapOffset);
                    if (len < 0 || !hasPacketData(lineBytes, false, 4 - swapOffset, len + 4 + 12))
                    {
                        wellFormed = false;
                        break;
                    }
                    packet50016 = new byte[len + 4 + 12];
                    Array.Copy(lineBytes, 4 - swapOffset, packet50016, 0, packet50016.Length);
                }

            // The update starts only if every counted data line became a packet and all three
            // special lines were found.
            if (!wellFormed || packetOffset != packetArray.Length || packet32768 == null || packet40000 == null || packet50016 == null)
            {
                if (comm != null)
                    comm.firmwareUpdate = false;
                IDT_Device.sendFirmwareUpdateCallback(IDT_Device._deviceType, null, RETURN_CODE.RETURN_CODE_DO_FAIL, ip);
                return;
            }

            int packetCount = packetArray.Length;

            // data is the progress record sent with each callback; data[0] is never set and stays
            // zero. Bytes 1 and 2 first hold the last packet index, high byte first: 300 packets
            // give 299 = 0x012B, so 0x01 and 0x2B.
            byte[] data = new byte[5];
            //0x22  6   Update Start               3   0x0102 = appl, 0x03 = flash
            data[1] = (byte)((packetCount - 1) >> 8 & (0xff));
            data[2] = (byte)((packetCount - 1) & (0xff));

            RETURN_CODE tempReturn = RETURN_CODE.RETURN_CODE_DO_FAIL;
            IDT_DEVICE_Types deviceTypeSave = IDT_Device._deviceType;
            DEVICE_INTERFACE_Types connectionTypeSave = IDT_Device._connectionType;
            byte[] parsedResponse = null;
            // Images of 250 data packets or fewer are rejected before the reader is touched;
            // tempReturn still holds DO_FAIL here.
            if (packetArray.Length <= 250)
            {
                if (comm != null)
                    comm.firmwareUpdate = false;
                IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, tempReturn, ip);
                return;
            }

            // The flag stays set until one of the exits below clears it.
            if (comm != null)
                comm.firmwareUpdate = true;
            // The first callback with OK marks the start; at this point data holds only the total.
            IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, RETURN_CODE.RETURN_CODE_OK, ip);

            // These settings, read after the start, are used to re-select the reader after each
            // reconnect below.
            IDT_DEVICE_Types tempDeviceType = IDT_Device.getDeviceType();
            DEVICE_INTERFACE_Types tempInterfaceType = IDT_Device.getConnectionType();
            DEVICE_PROTOCOL_Types tempProtocolType = IDT_Device.getProtocolType();

            //0x22  2   Command and Control Mode   2   01 = command mode
            tempReturn = device_sendVivoCommandP2(0x22, 0x02, null, ref parsedResponse);
            Common.pause(1000);
            // If the first 0x22 command fails, the mode switch and reconnect are skipped and the
            // update goes straight on to erase.
            if (tempReturn == RETURN_CODE.RETURN_CODE_OK)
            {
                // RETRY and DO_CANCEL are accepted alongside OK here; only other codes abort.
                tempReturn = device_sendVivoCommandP2_ext(0x22, 0x01, null, ref parsedResponse, 1500, true);
                if (tempReturn != RETURN_CODE.RETURN_CODE_OK && tempReturn != RETURN_CODE.RETURN_CODE_RETRY && tempReturn != RETURN_CODE.RETURN_CODE_DO_CANCEL)
                {
                    if (comm != null)
                        comm.firmwareUpdate = false;
                    IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, tempReturn, ip);
                    return;
                }
                // The connection is closed, the reader found again, and the saved type, interface
                // and protocol applied before any further command.
                Profile.closeAllDevices();
                Common.pause(2000);
                Profile.discoverDevice();
                IDT_Device.setDeviceType(tempDeviceType, tempInterfaceType, tempProtocolType, "");
                Common.pause(300);
            }
            Common.pause(500);

            //0x22  4   Erase flash/EEPROM         4   Send earase all
            tempReturn = device_sendVivoCommandP2(0x22, 0x04, null, ref parsedResponse);
            // An erase failure aborts before any packet is sent, without a reconnect.
            if (tempReturn != RETURN_CODE.RETURN_CODE_OK)
            {
                if (comm != null)
                    comm.firmwareUpdate = false;
                IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, tempReturn, ip);
                return;
            }
            Common.pause(300);

            // send line 40000
            tempReturn = device_sendDataCommand_ext(Common.getHexStringFromBytes(packet40000), false, ref parsedResponse, 1500, true);
            if (tempReturn != RETURN_CODE.RETURN_CODE_OK)
            {
                if (comm != null)
                    comm.firmwareUpdate = false;
                IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, tempReturn, ip);
                return;
            }
            Common.pause(300);

            // send line 32768
            tempReturn = device_sendDataCommand(Common.getHexStringFromBytes(packet32768), false, ref parsedResponse);
            // The 32768 packet goes through device_sendDataCommand without the 1500 timeout that
            // the other packets pass.
            if (tempReturn != RETURN_CODE.RETURN_CODE_OK)
            {
                if (comm != null)
                    comm.firmwareUpdate = false;
                IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, tempReturn, ip);
                return;
            }
            Common.pause(300);

            // send actual lines with data
            //0x22  5   Load Data To Be Programmed 5   Encoded firmware
            for (int packetIndex = 0; packetIndex < packetArray.Length; packetIndex ++)
            {
                // Bytes 1 and 2 hold the current index and bytes 3 and 4 the last index, each high
                // byte first: packet 5 of 300 gives 00 05 01 2B.
                data[1] = (byte)(packetIndex >> 8 & (0xff));
                data[2] = (byte)(packetIndex & (0xff));
                data[3] = (byte)((packetCount - 1) >> 8 & (0xff));
                data[4] = (byte)((packetCount - 1) & (0xff));
                // Each packet may be sent up to four times. A RETRY reply gets one resend after
                // 500 ms, and if the result is still not OK, that pair of attempts is repeated
                // once after 300 ms.
                tempReturn = device_sendDataCommand_ext(Common.getHexStringFromBytes(packetArray[packetIndex]), false, ref parsedResponse, 1500, true);
                if (tempReturn == RETURN_CODE.RETURN_CODE_RETRY)
                {
                    //0x22  5   Load Data To Be Programmed 5   Encoded firmware
                    Common.pause(500);
                    tempReturn = device_sendDataCommand_ext(Common.getHexStringFromBytes(packetArray[packetIndex]), false, ref parsedResponse, 1500, true);
                }
                if (tempReturn != RETURN_CODE.RETURN_CODE_OK)
                {
                    Common.pause(300);
                    tempReturn = device_sendDataCommand_ext(Common.getHexStringFromBytes(packetArray[packetIndex]), false, ref parsedResponse, 1500, true);
                    if (tempReturn == RETURN_CODE.RETURN_CODE_RETRY)
                    {
                        //0x22  5   Load Data To Be Programmed 5   Encoded firmware
                        Common.pause(500);
                        tempReturn = device_sendDataCommand_ext(Common.getHexStringFromBytes(packetArray[packetIndex]), false, ref parsedResponse, 1500, true);
                    }
                    // Giving up on a data packet reports the code, then reconnects and re-applies
                    // the settings read at the start, including the protocol in use then rather
                    // than IDG.
                    if (tempReturn != RETURN_CODE.RETURN_CODE_OK)
                    {
                        if (comm != null)
                            comm.firmwareUpdate = false;
                        IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, tempReturn, ip);
                        Profile.closeAllDevices();
                        Common.pause(2000);
                        Profile.discoverDevice();
                        Common.pause(500);
                        IDT_Device.setDeviceType(tempDeviceType, tempInterfaceType, tempProtocolType, "");
                        return;
                    }
                }

                //send progress
                IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, RETURN_CODE.RETURN_CODE_DO_CONTINUE, ip);
            } // ends for loop
            //send final packet if did not fall out of for loop from error
            IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, RETURN_CODE.RETURN_CODE_DO_NEXT, ip);

            // send line 50016
            tempReturn = device_sendDataCommand_ext(Common.getHexStringFromBytes(packet50016), false, ref parsedResponse, 1500, true);

            // A failed closing packet is handled like a failed data packet, including the
            // reconnect.
            if (tempReturn != RETURN_CODE.RETURN_CODE_OK)
            {
                if (comm != null)
                    comm.firmwareUpdate = false;
                IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, tempReturn, ip);
                Profile.closeAllDevices();
                Common.pause(2000);
                Profile.discoverDevice();
                Common.pause(500);
                IDT_Device.setDeviceType(tempDeviceType, tempInterfaceType, tempProtocolType, "");
                return;
            }          
            Common.pause(500);

            //send exit flash command
            //0x22  6   Update Start               3   0x0000 = exit flash
            device_sendVivoCommandP2(0x22, 0x06, null, ref parsedResponse);
            // The result of the exit command is not checked; completion is reported regardless.
            Common.pause(1000);
  
            // Uses the device and connection types saved before the update, not the ones read
            // after the start callback.
            IDT_Device.setDeviceType(deviceTypeSave, connectionTypeSave, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, ""); //Force IDG protocol instead of Vivo

            if (comm != null)
                comm.firmwareUpdate = false;

            // DO_COMPLETED is sent only on this path, and data still holds the last packet's
            // progress bytes.
            IDT_Device.sendFirmwareUpdateCallback(deviceTypeSave, data, RETURN_CODE.RETURN_CODE_DO_COMPLETED, ip);

            return;
        }

        /// <summary>
        /// Reads a two-byte length, high byte first, at offset: bytes 0x01, 0x00 give 256. Returns
        /// -1 for null input, a negative offset, or fewer than offset + 2 bytes.
        /// </summary>
        private static int packetLength(byte[] lineBytes, int offset)
        {
            if (lineBytes == null || offset < 0 || offset > lineBytes.Length - 2)
                return -1;
            return lineBytes[offset] * 256 + lineBytes[offset + 1];
        }

        /// <summary>
        /// Checks that length bytes starting at offset exist. In the swapped layout the caller's
        /// offset is replaced by 17 and the span by 2 * length - 1, which covers indices 17, 19 and
        /// so on up to 2 * length + 15.
        /// </summary>
        private static bool hasPacketData(byte[] lineBytes, bool swapped, int offset, int length)
        {
            if (swapped)
            {
                offset = 17;
                length = 2 * length - 1;
            }
            // Comparing offset with Length - length means a large length cannot overflow an
            // addition.
            return lineBytes != null && offset >= 0 && length >= 0 && offset <= lineBytes.Length - length;
        }

        /// <summary>
        /// Sends one raw packet and returns the reply's first byte as the code; a null or empty
        /// reply gives RETURN_CODE_EXCEPTION. Serial audio jack and USB HID use the link directly,
        /// and any other interface goes through device_sendDataCommand_ext as hex text.
        /// </summary>
        private static RETURN_CODE sendFWPacketIDG(IDTechComm comm, byte[] cmd, ref byte[] response, int timeout, DEVICE_INTERFACE_Types type)
            {
            if (type == DEVICE_INTERFACE_Types.INTERFACE_SERIAL_AUDIO_JACK)
            {
                comm.serial_Write(cmd, 11);
                comm.serial_Read(ref response, timeout);
                if (response == null || response.Length == 0)
                    return RETURN_CODE.RETURN_CODE_EXCEPTION;
                return (RETURN_CODE)response[0];
            }
            else if (type == DEVICE_INTERFACE_Types.INTERFACE_USB_HID)
            {
                comm.usb_Write(cmd);
                comm.usb_GetResponseIDGParse(ref response, (UInt32)timeout);
                if (response == null || response.Length == 0)
                    return RETURN_CODE.RETURN_CODE_EXCEPTION;
                return (RETURN_CODE)response[0];
            }
            else
                return device_sendDataCommand_ext(Common.getHexStringFromBytes(cmd), false, ref response, timeout, true);
        }
    }
}
