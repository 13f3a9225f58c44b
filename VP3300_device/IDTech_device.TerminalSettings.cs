/*
 * Sends terminal-setting and query commands to a card reader and turns its replies into strings,
 * byte arrays, transaction data or mode flags. Most public methods build a request with
 * Common.grsiP2Command, send it through IDTechComm, and then run the same reply checks: an 8-byte
 * reply starting with zero counts as OK, a header offset is chosen by looking for the A1
 * function-class marker, the status byte is checked, and a big-endian length-prefixed payload is
 * copied out. Some setters then update shared flags on the comm object from Profile.getComm
 * (burstMode, autoPoll, enablePassthrough), in some cases between pauseListen and resumeListen.
 * fitsInBuffer guards the copies whose lengths come from the reply.
 */
using System;
using System.Text;
using IDTechSDK;
using RALRINORWeb;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace VP3300_device
{
    partial class IDTech_device
    {
        /// <summary>
        /// Normalises the address, finds the connection, and hands off to the per-address instance
        /// from classDict(ip), which does the exchange. It returns DEVICE_NOT_INITIALIZED when
        /// Profile.getComm finds no connection for the current device and connection type.
        /// </summary>
        public static RETURN_CODE device_getRT1050FirmwareVersion(ref string version, string ip)
        {
            // Only an empty string falls back to the stored IDT_Device._ip. A null ip skips the
            // substitution and reaches getComm and classDict as null.
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
            {
                return RETURN_CODE.DEVICE_NOT_INITIALIZED;
            }
            return classDict(ip).device_getRT1050FirmwareVersion(ref version, ip, comm);
        }

        /// <summary>
        /// Instance overload that does the exchange on a connection chosen by the caller. It uses
        /// comm.executeCommand with polling off and IDT_Device._responseTimeout, then decodes the
        /// reply payload as ASCII text into version.
        /// </summary>
        RETURN_CODE device_getRT1050FirmwareVersion(ref string version, string ip, IDTechComm comm)
        {
            bool m_writeTimePollMode = false;

            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];

            // The built frame replaces the preallocated array. A frame shorter than the minimum
            // length returns FAIL before anything is sent.
            dest_grsiP2 = Common.grsiP2Command(0x01, 0xFC);

            if (dest_grsiP2.Length < Common.grsiP23300_Min_Len)
            {
                return RETURN_CODE.FAIL;
            }

            // Any transport result other than SUCCESS is returned unchanged, before the reply is
            // looked at.
            RETURN_CODE rt = comm.executeCommand(dest_grsiP2, ref response, m_writeTimePollMode, IDT_Device._responseTimeout);
            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            if (response == null)
                return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;

            // Replies shorter than 7 bytes are rejected as LENGTH_TOO_SHORT before any header byte
            // is indexed.
            if (response.Length < 7)
                return RETURN_CODE.LENGTH_TOO_SHORT;

            // The default header offset is TRANS_OFFSET. If the reply is longer than
            // klen_uniqueIDs and byte 0 or byte 2 equals GRSI_V3_FUNC_CLASS_A1, the offset becomes
            // GRS_V3_PREFIX_LEN. Every later status, length and data index adds this offset.
            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            // A status byte other than Success is mapped by getIDGError. It passes the byte at
            // lenOffset without the offset, and the byte at strOffset with it.
            if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
            {
                return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
            }

            // The payload length is two bytes, big-endian: the high byte at lenOffset and the low
            // byte at strOffset. For example, 0x01 0x02 gives 1*256 + 2 = 258 bytes.
            byte[] responseData = new byte[(response[Common.lenOffset + offset] * 256) + response[Common.strOffset + offset]];
            try
            {
                // If the stated length runs past the end of the reply, Array.Copy throws and the
                // catch returns RESPONSE_NOT_CORRECT_LENGTH. version is assigned only after a
                // complete copy.
                System.Array.Copy(response, Common.dataOffset + offset, responseData, 0, responseData.Length);
                version = Encoding.ASCII.GetString(responseData);
            }
            catch
            {
                return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
            }

            return rt;
        }

        /// <summary>
        /// Sends a one-byte payload that is 0x01 when enabling and 0x00 otherwise, the array's
        /// default. The transport result is returned unless the reply's status byte reports an
        /// error.
        /// </summary>
        public static RETURN_CODE device_enablePassThrough(bool enablePassThrough)
        {
            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            byte[] passThroughData = new byte[1];
            if (enablePassThrough)
                passThroughData[0] = 0x01;

            dest_grsiP2 = Common.grsiP2Command(0x02, 0x17, passThroughData);
            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }

            // The result of sendCommand is not checked here. It becomes the method's return value
            // unless the status check below returns an error first.
            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response != null)
            {
                // The status byte is read only when the reply is longer than idgOffset. Shorter
                // replies skip the check, and rt is returned.
                if (response.Length > Common.idgOffset)
                {
                    if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
                    {
                        return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
                    }
                }
            }

            // The connection lookup runs, but its result is not kept.
            Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), string.Empty);

            return rt;
        }

        /// <summary>
        /// Runs an exchange and the usual status check. On success it records the requested state
        /// in the connection's enablePassthrough flag.
        /// </summary>
        public static RETURN_CODE device_enableL100PassThrough(bool enablePassThrough)
        {
            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            // The connection is fetched before the exchange, so the flag is written to the object
            // that existed when the call began.
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), string.Empty);

            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response != null)
            {
                if (response.Length > Common.idgOffset)
                {
                    if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
                    {
                        return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
                    }
                }
            }

            // The flag is written only when a connection exists and no status error was returned
            // above.
            if (comm != null)
            {
                comm.enablePassthrough = enablePassThrough;
            }

            return rt;
        }

        /// <summary>
        /// Builds a 5120-byte record. It holds a marker pattern in bytes 0 to 31, the slot index at
        /// byte 32, an enabled flag at byte 33, a 32-byte hash of merchantID from byte 34, a URL
        /// length at byte 98 and the URL text from byte 99. index must be 0 to 4 and merchantID
        /// non-empty, or the method returns BAD_INPUT.
        /// </summary>
        public static RETURN_CODE device_setMerchantRecord(int index, bool enabled, string merchantID, string merchantURL)
        {
            if (index < 0 || index > 4)
            {
                return RETURN_CODE.BAD_INPUT;
            }

            if (merchantID == null || merchantID.Length == 0)
            {
                return RETURN_CODE.BAD_INPUT;
            }

            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            byte[] requestData = new byte[5120];
            // Sets 0x88 at bytes 0, 4, 8, … 28, eight positions in all. The other bytes of the
            // first 32 stay zero.
            for (int i = 0; i < 32; i += 4)
            {
                requestData[i] = 0x88;
            }
            requestData[32] = (byte)index;
            // 0xFF marks the record enabled. When enabled is false, byte 33 keeps its default of
            // zero.
            if (enabled)
            {
                requestData[33] = (byte)0xFF;
            }
            // Copies exactly 32 bytes of the converted getHashSha256 result into bytes 34 to 65.
            // Array.Copy throws if the converted array is shorter. Bytes 66 to 97 stay zero.
            System.Array.Copy(Common.getByteArray(getHashSha256(merchantID)), 0, requestData, 34, 32);

            if (merchantURL != null)
            {
                if (merchantURL.Length > 0)
                {
                    // A null, empty, or 5095-character-or-longer URL is left out, so the length
                    // byte at 98 and all following bytes stay zero.
                    if (merchantURL.Length < 5095)
                    {
                        requestData[34 + 64] = (byte)merchantURL.Length;
                        byte[] url = Encoding.ASCII.GetBytes(merchantURL);
                        if (url != null)
                        {
                            System.Array.Copy(url, 0, requestData, 34 + 64 + 1, url.Length);
                        }
                    }
                }
            }
            // The whole 5120-byte buffer goes into the command, so the trailing zero bytes are
            // sent whatever the URL length.
            dest_grsiP2 = Common.grsiP2Command(0x02, 0x1D, requestData);
            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response != null)
            {
                if (response.Length > Common.idgOffset)
                {
                    if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
                    {
                        return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// Reads back the slot chosen by index, which must be 0 to 4. It returns only the
        /// length-prefixed bytes at payload position 98, the same position where
        /// device_setMerchantRecord writes the URL length.
        /// </summary>
        public static RETURN_CODE device_getMerchantRecord(int index, ref byte[] record)
        {
            if (index<0 || index>4)
            {
                return RETURN_CODE.BAD_INPUT;
            }

            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            byte[] requestData = new byte[] { (byte)index };
            dest_grsiP2 = Common.grsiP2Command(0x02, 0x1E, requestData);
            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
            {
                return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
            }
            // The reply must reach past the length byte at payload position 98. Otherwise reading
            // that byte would fall outside the array.
            if (response.Length <= Common.dataOffset + offset + 34 + 64)
            {
                return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
            }
            int recordLength = (int)response[Common.dataOffset + offset + 34 + 64];
            // For example, a length byte of 20 needs 20 more bytes starting at payload position
            // 99. A shorter reply returns RESPONSE_NOT_CORRECT_LENGTH, and record is left
            // unchanged.
            if (!fitsInBuffer(response, Common.dataOffset + offset + 34 + 64 + 1, recordLength))
            {
                return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
            }
            record = new byte[recordLength];
            System.Array.Copy(response, Common.dataOffset + offset + 34 + 64 + 1, record, 0, record.Length);
            return rt;
        }

        /// <summary>
        /// Requests the last transaction and fills results. The payload takes one of two shapes:
        /// track lengths and track data followed by an optional TLV block, or an attribute byte
        /// followed by TLV. On success it returns SUCCESS and sets results.Event.
        /// </summary>
        public static RETURN_CODE device_getTransactionResults(ref IDTTransactionData results)
        {
            byte[] response = new byte[2500];
            byte[] cmd = new byte[2500];

            //send device_getTransactionResults first time
            cmd = Common.grsiP2Command(0x06, 0x30);
            if (cmd.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, false, string.Empty);

            int offset = Common.TRANS_OFFSET;

            // Unlike the other methods, this offset test looks at bytes 6 and 8 for the A1 marker.
            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[6] == Common.GRSI_V3_FUNC_CLASS_A1 || response[8] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            // When the first exchange succeeded and byte 8+offset is 0x02, the command is sent a
            // second time and its reply replaces the first. The second call's return code is not
            // kept, and the offset is not worked out again.
            if (rt == RETURN_CODE.SUCCESS && response[8 + offset] == 0x02)
            {
                cmd = Common.grsiP2Command(0x06, 0x30);
                IDTechComm.sendCommand(cmd, ref response, false, string.Empty);
            }

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            // Data_Not_Available is accepted along with Success. Any other status is mapped by
            // getIDGError.
            if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success && response[Common.idgOffset + offset] != (byte)StatusCodes.Data_Not_Available)
            {
                return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
            }

            // A status byte of zero with a low length byte of zero means nothing is stored, and
            // the method returns EMPTY_RESULTS.
            if (response[Common.idgOffset + offset] == 0 && response[Common.strOffset + offset] == 0)
            {
                return RETURN_CODE.EMPTY_RESULTS;
            }

            // && binds tighter than ||. This branch runs when the status byte is zero, or when the
            // high length byte is over 15 and the low length byte is 1.
            if (response[Common.idgOffset + offset] == 0 || response[Common.lenOffset + offset] > 15 && response[Common.strOffset + offset] == 1)
            {
                int dataLength = (response[Common.lenOffset + offset] * 256) + response[Common.strOffset + offset];
                if (!fitsInBuffer(response, Common.dataOffset + offset, dataLength))
                {
                    return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
                }
                byte[] responseData = new byte[dataLength];
                System.Array.Copy(response, Common.dataOffset + offset, responseData, 0, responseData.Length);

                // The payload reads as [track1 length][track1][track2 length][track2][TLV
                // flag][TLV…]. Before each length byte is read, index is checked against the end
                // of the payload.
                int index = 0;
                if (index >= responseData.Length)
                {
                    return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
                }
                results.msr_track1Length = (int)(responseData[index++]);
                if (results.msr_track1Length > 0)
                {
                    if (!fitsInBuffer(responseData, index, results.msr_track1Length))
                    {
                        return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
                    }
                    // Array.Copy widens each byte to one char, so the track text is built byte for
                    // byte with no encoding step.
                    char[] track1 = new char[results.msr_track1Length];
                    System.Array.Copy(responseData, index, track1, 0, track1.Length);
                    index += results.msr_track1Length;
                    results.msr_track1 = new String(track1);
                }

                if (index >= responseData.Length)
                {
                    return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
                }
                results.msr_track2Length = (int)(responseData[index++]);
                if (results.msr_track2Length > 0)
                {
                    if (!fitsInBuffer(responseData, index, results.msr_track2Length))
                    {
                        return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
                    }
                    char[] track2 = new char[results.msr_track2Length];
                    System.Array.Copy(responseData, index, track2, 0, track2.Length);
                    index += results.msr_track2Length;
                    results.msr_track2 = new String(track2);
                }

                if (index >= responseData.Length)
                {
                    return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
                }
                // A nonzero flag byte means a TLV block follows. The block runs from the current
                // index to one byte before the end. Example: a 10-byte payload 03 A B C 00 01 t1
                // t2 t3 X gives track1 "ABC", no track2, and TLV t1 t2 t3, with X left out.
                if ((int)(responseData[index++]) > 0)
                {
                    if (!fitsInBuffer(responseData, index, responseData.Length - index - 1))
                    {
                        return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
                    }
                    byte[] internalTLV = new byte[responseData.Length - index - 1];
                    System.Array.Copy(responseData, index, internalTLV, 0, internalTLV.Length);
                    // With allowEncrypt set, each even-indexed byte (0, 2, 4, …) is XORed with
                    // 0xFF before parsing. For example, 0x9F becomes 0x60. Odd-indexed bytes stay
                    // as they are.
                    if (IDT_Device.allowEncrypt)
                    {
                        for (int i = 0; i < internalTLV.Length; i += 2)
                        {
                            internalTLV[i] = (byte)(internalTLV[i] ^ 0xFF);
                        }
                    }
                    Common.processTLVStream(internalTLV, ref results, true);
                }
            }
            else
            {
                // This branch uses the stated length minus one. For example, 0x00 0x20 gives 31
                // bytes, copied from dataOffset+offset. The byte at that start position is also
                // passed to setTransactionAttributes.
                int dataLength = response[Common.lenOffset + offset] * 256 + response[Common.strOffset + offset] - 1;
                if (!fitsInBuffer(response, Common.dataOffset + offset, dataLength))
                {
                    return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
                }
                byte[] responseData = new byte[dataLength];
                System.Array.Copy(response, Common.dataOffset + offset, responseData, 0, responseData.Length);
                IDTTransactionData.setTransactionAttributes(response[Common.dataOffset + offset], ref results, (byte)0x01);
                if (IDT_Device.allowEncrypt)
                {
                    for (int i = 0; i < responseData.Length; i += 2)
                    {
                        responseData[i] = (byte)(responseData[i] ^ 0xFF);
                    }
                }

                Common.processTLVStream(responseData, ref results);
            }

            // Both parsing branches finish here. results.Event is set to the unspecified type
            // before SUCCESS is returned.
            results.Event = IDTechSDK.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_TYPE_UNSPECIFIED_TRANSACTION_DATA;
            return RETURN_CODE.SUCCESS;
        }

        /// <summary>
        /// Sends four zero bytes followed by mode. After a successful status check, it brings
        /// comm.burstMode into line with the mode that was sent.
        /// </summary>
        public static RETURN_CODE device_setBurstMode(byte mode)
        {
            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            byte[] requestData = new byte[] { 0x00, 0x00, 0x00, 0x00, mode };
            dest_grsiP2 = Common.grsiP2Command(0x02, 0x0C, requestData);
            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response != null)
            {
                if (response.Length > Common.idgOffset)
                {
                    if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
                    {
                        return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
                    }
                }
            }

            // With burst mode on, auto-poll on and mode 0x00, burst mode is switched off between
            // pauseListen and resumeListen, so the listener is stopped while the flag changes. The
            // reverse case, switching on with mode 0x01, is handled the same way below.
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), string.Empty);
            if (comm != null)
            {
                if (comm.burstMode)
                {
                    if (comm.autoPoll && mode == 0x00)
                    {
                        Profile.pauseListen(comm);
                        comm.burstMode = false;
                        Profile.resumeListen(comm);
                        return rt;
                    }
                }
                if (comm.burstMode == false && comm.autoPoll && mode == 0x01)
                {
                    Profile.pauseListen(comm);
                    comm.burstMode = true;
                    Profile.resumeListen(comm);
                    return rt;
                }

                // In every other case the flag is set directly, without pausing. 0x01 means on,
                // and any other value, for example 0x02, means off.
                if (mode == (byte)0x01)
                {
                    comm.burstMode = true;
                }
                else
                {
                    comm.burstMode = false;
                }
            }

            return rt;
        }

        /// <summary>
        /// A null cert returns PARAMETER_NULL and an empty one returns PARAMETER_INVALID. After
        /// that, the transport result and the reply's status byte decide the return code.
        /// </summary>
        public static RETURN_CODE device_setTransArmorEncryption(byte[] cert)
        {
            if (cert == null)
            {
                return RETURN_CODE.PARAMETER_NULL;
            }
            if (cert.Length == 0)
            {
                return RETURN_CODE.PARAMETER_INVALID;
            }

            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);
            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response != null)
            {
                if (response.Length > Common.idgOffset)
                {
                    if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
                    {
                        return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// TID must be exactly 19 characters. Null returns PARAMETER_NULL, and any other length
        /// returns PARAMETER_INVALID.
        /// </summary>
        public static RETURN_CODE device_setTransArmorID(string TID)
        {
            if (TID == null)
            {
                return RETURN_CODE.PARAMETER_NULL;
            }
            if (TID.Length != 19)
            {
                return RETURN_CODE.PARAMETER_INVALID;
            }

            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);
            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response != null)
            {
                if (response.Length > Common.idgOffset)
                {
                    if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
                    {
                        return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// Decodes the reply payload as ASCII into TID. On any early return, TID keeps the value
        /// the caller passed in.
        /// </summary>
        public static RETURN_CODE device_getTransArmorID(ref string TID)
        {
            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);
            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
            {
                return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
            }

            // Same big-endian length as the other readers. For example, 0x00 0x13 gives 19 bytes,
            // which fitsInBuffer checks before the copy.
            int dataLength = response[Common.lenOffset + offset] * 256 + response[Common.strOffset + offset];
            if (!fitsInBuffer(response, Common.dataOffset + offset, dataLength))
            {
                return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
            }
            byte[] responseData = new byte[dataLength];
            System.Array.Copy(response, Common.dataOffset + offset, responseData, 0, responseData.Length);
            TID = Encoding.ASCII.GetString(responseData);

            return rt;

        }

        /// <summary>
        /// tlv must be non-null, non-empty, and must parse into at least one tag; otherwise the
        /// method returns INVALID_TLV_STRING. The parsed dictionary is used only to check this. The
        /// caller's original bytes are what goes into the command.
        /// </summary>
        public static RETURN_CODE device_setTerminalData(byte[] tlv)
        {
            if (tlv == null)
            {
                return RETURN_CODE.PARAMETER_NULL;
            }

            if (tlv.Length == 0)
            {
                return RETURN_CODE.PARAMETER_INVALID;
            }
            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[1000];
            Dictionary<string, string> tags = Common.processTLVUnencrypted(tlv);
            if (tags == null)
                return RETURN_CODE.INVALID_TLV_STRING;
            if (tags.Count == 0)
                return RETURN_CODE.INVALID_TLV_STRING;

            dest_grsiP2 = Common.grsiP2Command(0x02, 0xF3, tlv);

            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);
            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response != null)
            {
                if (response.Length > Common.idgOffset)
                {
                    if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
                    {
                        return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// Asks for the terminal data and returns the reply payload as raw TLV bytes, without
        /// parsing it. On any error, tlv is left unchanged.
        /// </summary>
        public static RETURN_CODE device_retrieveTerminalData(ref byte[] tlv)
        {
            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            dest_grsiP2 = Common.grsiP2Command(0x03, 0x86);

            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);
            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
            {
                return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
            }

            int dataLength = response[Common.strOffset + offset] + response[Common.lenOffset + offset] * 256;
            if (!fitsInBuffer(response, Common.dataOffset + offset, dataLength))
            {
                return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
            }
            tlv = new byte[dataLength];
            System.Array.Copy(response, Common.dataOffset + offset, tlv, 0, tlv.Length);

            return rt;

        }

        /// <summary>
        /// Sets the poll mode. It reads the current mode first so it can tell when the change
        /// crosses between modes 0–1 and modes 2 and up. Such a crossing adds a wait after the
        /// command.
        /// </summary>
        public static RETURN_CODE device_setPollMode(byte mode)
        {
            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            bool needToPauseForPollMode = false;
            byte currentPollMode = 0x00; 
            // The return code is ignored. If the read fails, currentPollMode stays 0x00, because
            // device_getPollMode leaves its argument unchanged on every failure path.
            device_getPollMode(ref currentPollMode);
            // Examples: going from 0x00 to 0x02 sets the wait flag, and so does going from 0x02 to
            // 0x01. Going from 0x01 to 0x00 does not.
            if (mode < 0x02 && currentPollMode > 0x01)
            {
                needToPauseForPollMode = true;
            }
            if (mode > 0x01 && currentPollMode < 0x02)
            {
                needToPauseForPollMode = true;
            }
            byte[] requestData = new byte[] { mode };
            dest_grsiP2 = Common.grsiP2Command(0x02, 0x45, requestData);
            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK
            
            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response != null)
            {
                if (response.Length > Common.idgOffset)
                {
                    if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
                    {
                        return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
                    }
                }
            }

            // Brings comm.autoPoll into line with the new mode: 0x00 means on, and anything else
            // means off. When burst mode is on, a switch off by mode 0x02 or on by mode 0x00
            // happens between pauseListen and resumeListen. Those two cases return straight away
            // and skip the wait below.
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), string.Empty);
            if (comm != null)
            {
                if (comm.burstMode)
                {
                    if (comm.autoPoll && mode == 0x02)
                    {
                        Profile.pauseListen(comm);
                        comm.autoPoll = false;
                        Profile.resumeListen(comm);
                        return rt;
                    }
                }
                if (comm.burstMode && comm.autoPoll == false && mode == 0x00)
                {
                    Profile.pauseListen(comm);
                    comm.autoPoll = true;
                    Profile.resumeListen(comm);
                    return rt;
                }

                if (mode == (byte)0x00)
                {
                    comm.autoPoll = true;
                }
                else
                {
                    comm.autoPoll = false;
                }
            }
            // A crossing runs three consecutive Common.pause(700) calls before returning. This is
            // reached only when no early return happened above.
            if (needToPauseForPollMode)
            {
                for (int pollModeDelay = 0; pollModeDelay < 3; pollModeDelay++)
                {
                    Common.pause(700);
                }
            }
            return rt;
        }

        /// <summary>
        /// Reads the terminal's TLV payload and takes the single byte stored under
        /// TLVTags.KDynamicPollingMode. For example, the hex value "01" becomes 0x01. mode is
        /// assigned only at the end, after every check has passed.
        /// </summary>
        public static RETURN_CODE device_getPollMode(ref byte mode)
        {
            byte[] response = new byte[2500];
            byte[] dest_grsiP2 = new byte[2500];
            dest_grsiP2 = Common.grsiP2Command(0x03, 0x85);

            if (dest_grsiP2.Length < Common.grsiP2Min_Len)
            {
                return RETURN_CODE.FAIL;
            }
            RETURN_CODE rt = IDTechComm.sendCommand(dest_grsiP2, ref response, false, string.Empty);
            if (rt != RETURN_CODE.SUCCESS)
            {
                return rt;
            }

            //ignore NACK that 88A1030008 responses before
            if (response.Length == 8 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_OK;  //we will be on NAK

            int offset = Common.TRANS_OFFSET;

            if (response.Length > Common.klen_uniqueIDs)
            {
                if (response[0] == Common.GRSI_V3_FUNC_CLASS_A1 || response[2] == Common.GRSI_V3_FUNC_CLASS_A1)
                    offset = Common.GRS_V3_PREFIX_LEN;
            }

            if (response[Common.idgOffset + offset] != (byte)StatusCodes.Success)
            {
                return Common.getIDGError(response[Common.lenOffset], response[Common.strOffset + offset]);
            }

            int dataLength = response[Common.strOffset + offset] + response[Common.lenOffset + offset] * 256;
            if (!fitsInBuffer(response, Common.dataOffset + offset, dataLength))
            {
                return RETURN_CODE.RESPONSE_NOT_CORRECT_LENGTH;
            }
            byte[] responseData = new byte[dataLength];
            System.Array.Copy(response, Common.dataOffset + offset, responseData, 0, responseData.Length);
            Dictionary<string, string> tags = Common.processTLVUnencrypted(responseData);
            if (!tags.ContainsKey(TLVTags.KDynamicPollingMode))
            {
                return RETURN_CODE.INVALID_TLV_STRING;
            }
            string modeHex = tags[TLVTags.KDynamicPollingMode];
            // The value must be exactly two hex characters, one byte. Any other length returns
            // INVALID_TLV_STRING.
            if (modeHex.Length != 2)
            {
                return RETURN_CODE.INVALID_TLV_STRING;
            }
            byte[] modeBytes = Common.getByteArray(modeHex);
            mode = modeBytes[0];
            return rt;
        }

        /// <summary>
        /// True when start and length are non-negative and the range start to start+length lies
        /// inside the buffer. Writing the test as length &lt;= Length - start keeps int overflow
        /// out of the sum. Examples with a 10-byte buffer: start 10 with length 0 gives true, and
        /// start 8 with length 3 gives false.
        /// </summary>
        private static bool fitsInBuffer(byte[] buffer, int start, int length)
        {
            return buffer != null && start >= 0 && length >= 0 && start <= buffer.Length && length <= buffer.Length - start;
        }

    }
}
