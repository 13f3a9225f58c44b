/*
 * Sets a reader's UID, and turns a firmware text of S2/S3 data lines plus S7, S8 and S9 lines into
 * byte records that are streamed to the reader in a fixed command order. device_setUID checks its
 * inputs, builds one command string, sends it and parses the reply into a SpectrumInfo.
 * updateFirmwareIDG reads IDTech_device.firmwareFile, IDT_Device._ip and IDT_Device._deviceType,
 * and reports start, progress, errors and completion through
 * IDT_Device.sendFirmwareUpdateCallback. It sets the current comm's firmwareUpdate flag to true
 * while sending and resets it to false on every exit after that. recordCopyFits and
 * firmwareFileError are the shared guard and error path used while parsing.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.Net.Sockets;
using RALRINORWeb;

using IDTechSDK;
namespace L100_device
{
    partial class IDTech_device
    {
        /// <summary>
        /// Returns ERROR_PARAMETER for a UID that is not 18 characters long. Returns ERROR_KEY_TYPE
        /// for a keyType outside 4..7; keyType is only range-checked here. On success it fills info
        /// from the reply and stores the UID in IDT_Device.L100_UID. A 3-byte reply that starts
        /// with 0x24 is turned into a RETURN_CODE.
        /// </summary>
        public static RETURN_CODE device_setUID(String UID, int keyType, ref SpectrumInfo info, int sessionTimeout)
        {
            if (UID.Length != 18 )
            {
                return RETURN_CODE.RETURN_CODE_ERROR_PARAMETER;
            }
            if (keyType < 4 || keyType > 7)
            {
                return RETURN_CODE.RETURN_CODE_ERROR_KEY_TYPE;
            }
            // Passed by ref, so sendCommand can replace it. The length checks below treat
            // data.Length as the length of the reply.
            Byte[] data = new Byte[512];
            Byte[] commandBytes = new Byte[9];
            // The timeout goes out low byte first after a zero byte. For example, 300 (0x012C)
            // becomes 00 2C 01, or "002C01" as hex.
            Byte[] dataBytes = new Byte[] { 0x00, (Byte)(sessionTimeout & 0x00ff), (Byte)((sessionTimeout >> 8) & 0x00ff) };
            // The command string is "5512", then the 18-character UID, then 6 hex characters: 28
            // characters in all.
            commandBytes = Common.getByteArray("5512" + UID + Common.getHexStringFromBytes(dataBytes));
            if (commandBytes.Length < 13)
            {
                return RETURN_CODE.RETURN_CODE_ERROR_PARAMETER;
            }
            RETURN_CODE returnCode = IDTechComm.sendCommand(commandBytes, ref data);
            if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return returnCode;
            }
            // Success needs a first byte of 0x00 and at least 12 bytes. Otherwise a 3-byte reply
            // 24 hi lo gives an error code read high byte first; 24 01 05, for example, gives
            // (0x01 << 8) + 0x05 = 261.
            if (data[0] != 0x00 || data.Length < 12)
            {
                 if (data.Length == 1 || data.Length == 3)
                 {
                     if (data[0] == 0x24 && data.Length == 3)
                     {
                         return (RETURN_CODE)((data[1] << 8) + data[2]);
                     }
                 }
				return RETURN_CODE.RETURN_CODE_ERROR_RESPONSE;
            }
            // Only a good reply reaches this point, so L100_UID changes only when the device
            // accepted the command.
            IDT_Device.processSpectrumGUID(data, ref info);
            IDT_Device.L100_UID=UID;
            return returnCode;
        }
        /// <summary>
        /// Bounds guard run before each Array.Copy in the parser. It is false for a null array, a
        /// negative index or length, or a range that runs past the end of either array.
        /// </summary>
        private static bool recordCopyFits(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
        {
            return source != null && destination != null && sourceIndex >= 0 && destinationIndex >= 0 && length >= 0
                && sourceIndex + length <= source.Length && destinationIndex + length <= destination.Length;
        }
        /// <summary>
        /// Common failure path while parsing: clears the update flag if there is a comm, then
        /// reports ERROR_PARAMETER with no progress buffer.
        /// </summary>
        private static void firmwareFileError(IDTechComm idtechComm, string ip)
        {
            if (idtechComm != null)
            {
                idtechComm.firmwareUpdate = false;
            }
            IDT_Device.sendFirmwareUpdateCallback(IDT_Device._deviceType, null, RETURN_CODE.RETURN_CODE_ERROR_PARAMETER, ip);
        }
        /// <summary>
        /// Parses all lines first, then sends. The send order is: command 80/1 with a possible 91/0
        /// restart, 38/2, the S8 record, the S7 record, every data record, the S9 record, and 38/3.
        /// Any failed step reports its code and returns.
        /// </summary>
        private static void updateFirmwareIDG()
        {
            IDTechComm idtechComm = IDTechComm.currentComm();
            string ip = IDT_Device._ip;
            int count = 0;
            // The split accepts CRLF, CR or LF endings. Empty lines are kept, but they match no
            // prefix and are ignored.
            string firmwareText = System.Text.Encoding.UTF8.GetString(IDTech_device.firmwareFile);
            string[] lines = firmwareText.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            // S3 lines are counted first. S2 lines are counted only when the file has no S3 lines.
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].StartsWith("S3"))
                {
                    count++;
                }
            }
            // With more than 400 S2 lines, parsing switches to a stripping copy. s2Offset is then
            // subtracted from the start index used when copying S8 and S9 lines.
            bool largeS2Image = false;
            int s2Offset = 0;
            if (count == 0)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].StartsWith("S2"))
                    {
                        count++;
                    }
                }
                if (count > 400)
                {
                    largeS2Image = true;
                    s2Offset = 6;
                }
            }
            // A file with no S2 or S3 lines is reported as a parameter error before anything is
            // sent.
            if (count == 0)
            {
                if (idtechComm != null)
                {
                    idtechComm.firmwareUpdate = false;
                }
                IDT_Device.sendFirmwareUpdateCallback(IDT_Device._deviceType, null, RETURN_CODE.RETURN_CODE_ERROR_PARAMETER, ip);
                return;
            }
            byte[][] records = new byte[count][];
            byte[] s7Record = null;
            byte[] s8Record = null;
            byte[] s9Record = null;
            byte[] sendBuffer = null;
            // count is reused from here on as the write index into records.
            count = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                // S2 and S3 lines share this path. If S3 lines exist, the array is sized by the S3
                // count only, so any S2 line as well overflows it and the count guard below
                // reports an error.
                if (lines[i].StartsWith("S3") || lines[i].StartsWith("S2"))
                {
                    // Skips the two-character tag and converts the rest of the line to bytes.
                    byte[] recordBytes = Common.getByteArray(lines[i].Substring(2));
                    if (count >= records.Length || recordBytes == null || recordBytes.Length < 2)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    // The first two decoded bytes are a big-endian length. The stored record is
                    // that length plus 5 bytes, counted from the start of the decoded line, so it
                    // includes the two length bytes. For example, 00 10 gives 16, a 21-byte
                    // record.
                    int recordLength = recordBytes[0] * 256 + recordBytes[1];
                    records[count] = new byte[recordLength + 2 + 3];
                    if (largeS2Image)
                    {
                        int written = 0;
                        int read = 0;
                        // Copies every byte whose read index is not a multiple of 36, so indices
                        // 0, 36, 72 and so on are dropped. For a 40-byte record it takes indices
                        // 1..35 and 37..41. If the input runs out first, the line is rejected.
                        while (written < records[count].Length && read < recordBytes.Length)
                        {
                            if (read % 36 != 0)
                            {
                                records[count][written++] = recordBytes[read];
                            }
                            read++;
                        }
                        if (written < records[count].Length)
                        {
                            firmwareFileError(idtechComm, ip);
                            return;
                        }
                    }
                    else
                    {
                        // A plain copy of the first records[count].Length decoded bytes. It fails
                        // when the decoded line is shorter than the length its header states.
                        if (!recordCopyFits(recordBytes, 0, records[count], 0, records[count].Length))
                        {
                            firmwareFileError(idtechComm, ip);
                            return;
                        }
                        Array.Copy(recordBytes, records[count], records[count].Length);
                    }
                    count++;
                }
                else if (lines[i].StartsWith("S703") || lines[i].StartsWith("S7"))
                {
                    // Substring(4) below needs at least four characters.
                    if (lines[i].Length < 4)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    byte[] s7Bytes = Common.getByteArray(lines[i].Substring(4));
                    if (s7Bytes == null || s7Bytes.Length < 2)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    // The S7 record is the stated length plus 8 bytes, filled from the start of
                    // the decoded bytes in the same way as data records.
                    s7Record = new byte[s7Bytes[0] * 256 + s7Bytes[1] + 8];
                    if (largeS2Image)
                    {
                        int written = 0;
                        int read = 0;
                        while (written < s7Record.Length && read < s7Bytes.Length)
                        {
                            if (read % 36 != 0)
                            {
                                s7Record[written++] = s7Bytes[read];
                            }
                            read++;
                        }
                        if (written < s7Record.Length)
                        {
                            firmwareFileError(idtechComm, ip);
                            return;
                        }
                    }
                    else
                    {
                        if (!recordCopyFits(s7Bytes, 0, s7Record, 0, s7Record.Length))
                        {
                            firmwareFileError(idtechComm, ip);
                            return;
                        }
                        Array.Copy(s7Bytes, s7Record, s7Record.Length);
                    }
                }
                else if (lines[i].StartsWith("S8404") || lines[i].StartsWith("S8"))
                {
                    // S8 lines skip five characters before decoding.
                    if (lines[i].Length < 5)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    byte[] s8Bytes = Common.getByteArray(lines[i].Substring(5));
                    if (s8Bytes == null || s8Bytes.Length < 2)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    // The record is the stated length plus 8 bytes. The first 6 bytes stay zero,
                    // and the rest come from the decoded bytes starting at 3 - s2Offset. For
                    // example, length 0x0010 gives 24 bytes, with bytes 6..23 taken from
                    // s8Bytes[3..20] when s2Offset is 0.
                    s8Record = new byte[s8Bytes[0] * 256 + s8Bytes[1] + 8];
                    if (!recordCopyFits(s8Bytes, 3 - s2Offset, s8Record, 6, s8Record.Length - 6))
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    Array.Copy(s8Bytes, 3 - s2Offset, s8Record, 6, s8Record.Length - 6);
                }
                else if (lines[i].StartsWith("S8230") || lines[i].StartsWith("S9"))
                {
                    // S9 lines skip four characters and then use the same layout as S8: a 6-byte
                    // zero prefix, with the copy starting at 3 - s2Offset.
                    if (lines[i].Length < 4)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    byte[] s9Bytes = Common.getByteArray(lines[i].Substring(4));
                    if (s9Bytes == null || s9Bytes.Length < 2)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    s9Record = new byte[s9Bytes[0] * 256 + s9Bytes[1] + 8];
                    if (!recordCopyFits(s9Bytes, 3 - s2Offset, s9Record, 6, s9Record.Length - 6))
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    Array.Copy(s9Bytes, 3 - s2Offset, s9Record, 6, s9Record.Length - 6);
                }
            }
            // Progress buffer passed to every callback. Bytes 0-1 and 4-5 hold the last record
            // index and bytes 2-3 the current one, all high byte first. For 300 records, 299
            // becomes 01 2B.
            int recordCount = records.Length;
            sendBuffer = new byte[6];
            sendBuffer[0] = (byte)(recordCount - 1 >> 8 & 255);
            sendBuffer[1] = (byte)(recordCount - 1 & 255);
            // Stays DO_RETRY and is reported at the end only when the file held a single record.
            RETURN_CODE returnCode = RETURN_CODE.RETURN_CODE_DO_RETRY;
            IDT_DEVICE_Types deviceType = IDT_Device._deviceType;
            DEVICE_INTERFACE_Types connectionType = IDT_Device._connectionType;
            byte[] response = null;
            // The update runs only when there are at least two records; a single record goes
            // straight to the final report.
            if (records.Length > 1)
            {
                if (idtechComm != null)
                {
                    idtechComm.firmwareUpdate = true;
                }
                IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, RETURN_CODE.RETURN_CODE_DO_STATUS, ip);
                // Type, connection and protocol are saved before any restart so they can be
                // restored after closeAllDevices and discoverDevice.
                IDT_DEVICE_Types deviceType2 = IDT_Device.getDeviceType();
                DEVICE_INTERFACE_Types connectionType2 = IDT_Device.getConnectionType();
                DEVICE_PROTOCOL_Types deviceProtocol = IDT_Device.getProtocolType();
                // Command 80/1 is followed by a 5 s pause. The 91/0 step and the rediscovery run
                // only when 80/1 succeeds; if it fails, the flow continues with 38/2.
                returnCode = device_sendVivoCommandP2(80, 1, null, ref response);
                Common.pause(5000);
                if (returnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    returnCode = device_sendVivoCommandP2_ext(91, 0, null, ref response, 30000, false);
                    // Here ERROR_RESPONSE counts as acceptable, as well as success, and the flow
                    // goes on to rediscovery.
                    if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS && returnCode != RETURN_CODE.RETURN_CODE_ERROR_RESPONSE && returnCode != RETURN_CODE.RETURN_CODE_ERROR_RESPONSE)
                    {
                        if (idtechComm != null)
                        {
                            idtechComm.firmwareUpdate = false;
                        }
                        IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, returnCode, ip);
                        return;
                    }
                    // Closes and rediscovers the devices, then restores the saved type, connection
                    // and protocol so that later commands reach the reader.
                    Profile.closeAllDevices();
                    Common.pause(5000);
                    Profile.discoverDevice();
                    IDT_Device.setDeviceType(deviceType2, connectionType2, deviceProtocol);
                    Common.pause(2000);
                }
                Common.pause(1000);
                // 38/2 must succeed before any firmware record is sent.
                returnCode = device_sendVivoCommandP2(38, 2, null, ref response);
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (idtechComm != null)
                    {
                        idtechComm.firmwareUpdate = false;
                    }
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, returnCode, ip);
                    return;
                }
                Common.pause(5000);
                // The S8 record goes first with a 15 s timeout, then the S7 record with the
                // default timeout. Each is followed by a 1.1 s pause.
                returnCode = device_sendDataCommand_ext(Common.getHexStringFromBytes(s8Record), true, ref response, 15000, false);
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (idtechComm != null)
                    {
                        idtechComm.firmwareUpdate = false;
                    }
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, returnCode, ip);
                    return;
                }
                Common.pause(1100);
                returnCode = device_sendDataCommand(Common.getHexStringFromBytes(s7Record), true, ref response);
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (idtechComm != null)
                    {
                        idtechComm.firmwareUpdate = false;
                    }
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, returnCode, ip);
                    return;
                }
                Common.pause(1100);
                // Each record gets up to four sends. A first-send ERROR_RESPONSE triggers an
                // immediate resend after the resend delay. If the record still has not succeeded,
                // it is sent a third time, and a third-send ERROR_RESPONSE triggers a fourth. Any
                // other failure on the first send skips straight to the third.
                for (int i = 0; i < records.Length; i++)
                {
                    // The current and last indices are updated before sending, so an error
                    // callback shows which record failed.
                    sendBuffer[2] = (byte)((i >> 8) & 255);
                    sendBuffer[3] = (byte)(i & 255);
                    sendBuffer[4] = (byte)((records.Length - 1 >> 8) & 255);
                    sendBuffer[5] = (byte)(records.Length - 1 & 255);
                    
                    returnCode = device_sendDataCommand_ext(Common.getHexStringFromBytes(records[i]), true, ref response, CommonCore._FIRMWARE_RESEND_TIMEOUT, false);
                    if (returnCode == RETURN_CODE.RETURN_CODE_ERROR_RESPONSE)
                    {
                        // resend packet
                        Common.pause(CommonCore._FIRMWARE_RESEND_DELAY);
                        returnCode = device_sendDataCommand_ext(Common.getHexStringFromBytes(records[i]), true, ref response, CommonCore._FIRMWARE_RESEND_TIMEOUT, false);
                    }
                    
                    if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        Common.pause(CommonCore._FIRMWARE_RESEND_DELAY);
                        returnCode = device_sendDataCommand_ext(Common.getHexStringFromBytes(records[i]), true, ref response, CommonCore._FIRMWARE_RESEND_TIMEOUT, false);

                        if (returnCode == RETURN_CODE.RETURN_CODE_ERROR_RESPONSE)
                        {
                            // resend packet
                            Common.pause(CommonCore._FIRMWARE_RESEND_DELAY);
                            returnCode = device_sendDataCommand_ext(Common.getHexStringFromBytes(records[i]), true, ref response, CommonCore._FIRMWARE_RESEND_TIMEOUT, false);
                        }
                        // A record that still fails ends the update. The failure is reported, then
                        // the devices are rediscovered and the types saved before the restart are
                        // restored.
                        if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            if (idtechComm != null)
                            {
                                idtechComm.firmwareUpdate = false;
                            }
                            IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, returnCode, ip);
                            Profile.closeAllDevices();
                            Common.pause(5000);
                            Profile.discoverDevice();
                            Common.pause(2000);
                            IDT_Device.setDeviceType(deviceType2, connectionType2, deviceProtocol);
                            return;
                        }
                    }
                    // A status callback goes out after each record that succeeds.
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, RETURN_CODE.RETURN_CODE_DO_STATUS, ip);
                    Common.pause(0);
                }
                IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, RETURN_CODE.RETURN_CODE_DO_STATUS, ip);
                // The S9 record is sent after all data records, with a 15 s timeout. A failure is
                // handled the same way as a failed record.
                returnCode = device_sendDataCommand_ext(Common.getHexStringFromBytes(s9Record), true, ref response, 15000, false);
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (idtechComm != null)
                    {
                        idtechComm.firmwareUpdate = false;
                    }
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, returnCode, ip);
                    Profile.closeAllDevices();
                    Common.pause(5000);
                    Profile.discoverDevice();
                    Common.pause(2000);
                    IDT_Device.setDeviceType(deviceType2, connectionType2, deviceProtocol);
                    return;
                }
                Common.pause(5000);
                // The result of 38/3 is ignored. The protocol is then set to IDT with the type and
                // connection captured before the update began.
                device_sendVivoCommandP2(38, 3, null, ref response);
                Common.pause(5000);
                IDT_Device.setDeviceType(deviceType, connectionType, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDT);
                if (idtechComm != null)
                {
                    idtechComm.firmwareUpdate = false;
                }
                IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, RETURN_CODE.RETURN_CODE_DO_STATUS, ip);
                return;
            }
            // Only a one-record file reaches this point. It reports DO_RETRY, with a buffer whose
            // first two bytes are 00 00.
            if (idtechComm != null)
            {
                idtechComm.firmwareUpdate = false;
            }
            IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, returnCode, ip);
        }
    }
}
