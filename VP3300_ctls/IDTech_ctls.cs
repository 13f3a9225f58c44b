using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Reflection;
using IDTechSDK;

namespace VP3300_ctls
{
    /// <summary>
    /// These are static wrappers: each builds a frame with Common.grsiP2Command, sends it through
    /// IDTechComm.sendCommand and maps the reply to a RETURN_CODE.
    /// </summary>
    class IDTech_ctls
    {
        public IDTech_ctls() { }

        /// <summary>
        /// Returns the libIDTechVP3300 DLL Version
        /// </summary>
        /// <returns>DLL Version</returns>
        public static String DLL_Version()
        {
            // The result is the product name and file version of the executing assembly's file,
            // joined by one space.
            string productName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string fullVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return (productName + " " + fullVersion);
        }

        /// <summary>
        /// Remove the selected application from the non-volatile list of AIDs to be set on each transaction. 
        /// This command should be used to remove an unnecessary profile from the Transaction Controller.
        /// The command should only be executed after a tag value has been sent to cancel a transaction.
        /// </summary>
        /// <param name="AID">Hex String | LLL (1-16)</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_removeApplicationData(byte[] AID)
        {
            // A null or empty AID returns BAD_PARAM before anything is sent.
            if (AID == null) return RETURN_CODE.RETURN_CODE_BAD_PARAM;
            if (AID.Length == 0) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_Configuration;
            int proc = (int)Commander.Remove_Application_Data;

            int length = AID.Length;
            // The payload is the Commander.AID tag, the AID length as two hex digits, and the AID
            // bytes; a 7-byte AID gives length "07". Lengths above 255 would need more than two
            // digits.
            cmd = Common.grsiP2Command((byte)group, (byte)proc, Common.getByteArray(Commander.AID + length.ToString("X2") + Common.getHexStringFromBytes(AID)));
            // A frame shorter than 7 bytes is rejected before anything is sent.
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            // A transport failure is returned unchanged, and a reply of one zero byte counts as
            // DO_FAILURE.
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                // A reply starting with 0xFF, or with 0x7F as its second byte, carries four extra
                // leading bytes. offset moves the status byte from index 2 to index 6 and shifts
                // every later field the same way.
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                // A nonzero status byte is turned into an IDG error code.
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <summary>
        /// Send information about online processing result to the Transaction Controller.
        /// The command should only be used when EnableOnlineAuthResult configuration is enabled.
        /// </summary>
        /// <param name="isOK">Is Online Processing OK?</param>
        /// <param name="TLV">TLV Encoded String</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_displayOnlineAuthResult(Boolean isOK, byte[] TLV)
        {
            byte[] response = new byte[2];
            byte[] cmd = new byte[1];

            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 2 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <summary>
        /// Remove selected CAPK (Client Application Public Key) from CT's (Clear Text) storage area.
        /// </summary>
        /// <param name="capk"> LLL (1-5)</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_removeCAPK(byte[] capk)
        {
            if (capk == null) return RETURN_CODE.RETURN_CODE_BAD_PARAM;
            // The CAPK identifier must be exactly 5 bytes and is sent unchanged as the payload.
            if (capk.Length != 5) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_Configuration;
            int proc = (int)Commander.Remove_CAPK;

            cmd = Common.grsiP2Command((byte)group, (byte)proc, capk);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <summary>
        /// Remove all CAPK (Client Application Public Key) from CT's storage area.
        /// </summary>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_removeAllCAPK()
        {
            byte[] capk = { 0xFF };
            byte[] response = capk;
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_Configuration;
            int proc = (int)Commander.Remove_CAPK;

            // No payload is sent, unlike ctls_removeCAPK, which sends the 5-byte identifier.
            cmd = Common.grsiP2Command((byte)group, (byte)proc);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <summary>
        /// Get all configuration groups from the Transaction Controller.
        /// </summary>
        /// <param name="response">Get all configuration groups from the Transaction Controller.
        /// Each group is represented as an TLV encoded array.
        /// With the EMV Contactless Kernel all of the possible groups will be 
        /// returned even if they are not populated.
        /// Groups 5-9 are not used in the EMV Contactless Implementation.
        /// Group Range [0-9]</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_getAllConfigurationGroups(ref byte[][] response)
        {
            // The empty buffer is replaced through ref by whatever sendCommand receives.
            byte[] data = new byte[0];
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_General_Control;
            int proc = (int)Commander.Get_Configuration_Group;

            cmd = Common.grsiP2Command((byte)group, (byte)proc);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, false, 20);

            int offset = 0;
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (data.Length == 1 && data[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                if (data.Length > 2 && (data[0] == 0xFF || data[1] == 0x7F))
                    offset = 4;
                if (data != null && data.Length > 3 && data[2 + offset] != 0)
                {
                    return Common.getIDGError(data[4], data[3 + offset]);
                }
            }

            // In the first reply, data starts at 5 + offset, not at 7 + offset as in the other
            // commands here.
            byte[] tempData = new byte[data.Length - (5 + offset)];
            System.Array.Copy(data, 5 + offset, tempData, 0, (data.Length - (5 + offset)));

            // Up to 11 further frames are read after the first reply. The chain stops at the first
            // empty read, and later groups stay empty.
            data = new byte[60];
            IDTechComm.readAdditionalData(ref data, 20);

            byte[] group0 = new byte[0];
            byte[] group1 = new byte[0];
            byte[] group2 = new byte[0];
            byte[] group3 = new byte[0];
            byte[] group4 = new byte[0];
            byte[] group5 = new byte[0];
            byte[] group6 = new byte[0];
            byte[] group7 = new byte[0];
            byte[] group8 = new byte[0];
            byte[] group9 = new byte[0];
            byte[] group10 = new byte[0];

            if (data.Length != 0)
            {

                // Each further frame loses 8 + offset leading bytes and 3 trailing bytes, using
                // the offset taken from the first reply. A 60-byte frame with offset 0 gives 49
                // bytes starting at index 8.
                group0 = new byte[data.Length - (11 + offset)];
                System.Array.Copy(data, 8 + offset, group0, 0, group0.Length);

                data = new byte[60];

                IDTechComm.readAdditionalData(ref data, 20);
                if (data.Length != 0)
                {
                    group1 = new byte[data.Length - (11 + offset)];
                    System.Array.Copy(data, 8 + offset, group1, 0, group1.Length);

                    data = new byte[60];
                    IDTechComm.readAdditionalData(ref data, 20);
                    if (data.Length != 0)
                    {
                        group2 = new byte[data.Length - (11 + offset)];
                        System.Array.Copy(data, 8 + offset, group2, 0, group2.Length);

                        data = new byte[60];
                        IDTechComm.readAdditionalData(ref data, 20);
                        if (data.Length != 0)
                        {
                            group3 = new byte[data.Length - (11 + offset)];
                            System.Array.Copy(data, 8 + offset, group3, 0, group3.Length);

                            data = new byte[60];
                            IDTechComm.readAdditionalData(ref data, 20);
                            if (data.Length != 0)
                            {
                                group4 = new byte[data.Length - (11 + offset)];
                                System.Array.Copy(data, 8 + offset, group4, 0, group4.Length);

                                data = new byte[60];
                                IDTechComm.readAdditionalData(ref data, 20);
                                if (data.Length != 0)
                                {
                                    group5 = new byte[data.Length - (11 + offset)];
                                    System.Array.Copy(data, 8 + offset, group5, 0, group5.Length);

                                    data = new byte[60];
                                    IDTechComm.readAdditionalData(ref data, 20);
                                    if (data.Length != 0)
                                    {
                                        group6 = new byte[data.Length - (11 + offset)];
                                        System.Array.Copy(data, 8 + offset, group6, 0, group6.Length);

                                        data = new byte[60];
                                        IDTechComm.readAdditionalData(ref data, 20);
                                        if (data.Length != 0)
                                        {
                                            group7 = new byte[data.Length - (11 + offset)];
                                            System.Array.Copy(data, 8 + offset, group7, 0, group7.Length);

                                            data = new byte[60];
                                            IDTechComm.readAdditionalData(ref data, 20);
                                            if (data.Length != 0)
                                            {
                                                group8 = new byte[data.Length - (11 + offset)];
                                                System.Array.Copy(data, 8 + offset, group8, 0, group8.Length);

                                                data = new byte[60];
                                                IDTechComm.readAdditionalData(ref data, 20);
                                                if (data.Length != 0)
                                                {
                                                    group9 = new byte[data.Length - (11 + offset)];
                                                    System.Array.Copy(data, 8 + offset, group9, 0, group9.Length);

                                                    data = new byte[60];
                                                    IDTechComm.readAdditionalData(ref data, 20);
                                                    if (data.Length != 0)
                                                    {
                                                        group10 = new byte[data.Length - (11 + offset)];
                                                        System.Array.Copy(data, 8 + offset, group10, 0, group10.Length);
                                                    }
                                                }   
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The pieces are joined in the order they were read, with the first reply's data in
            // front.
            byte[] keys = new byte[tempData.Length + group0.Length + group1.Length + group2.Length + group3.Length + group4.Length
                + group5.Length + group6.Length + group7.Length + group8.Length + group9.Length + group10.Length];

            int count = 0;

            System.Array.Copy(tempData, 0, keys, count, tempData.Length);

            count += tempData.Length;

            System.Array.Copy(group0, 0, keys, count, group0.Length);

            count += group0.Length;

            System.Array.Copy(group1, 0, keys, count, group1.Length);

            count += group1.Length;

            System.Array.Copy(group2, 0, keys, count, group2.Length);

            count += group2.Length;

            System.Array.Copy(group3, 0, keys, count, group3.Length);

            count += group3.Length;

            System.Array.Copy(group4, 0, keys, count, group4.Length);

            count += group4.Length;

            System.Array.Copy(group5, 0, keys, count, group5.Length);

            count += group5.Length;

            System.Array.Copy(group6, 0, keys, count, group6.Length);

            count += group6.Length;

            System.Array.Copy(group7, 0, keys, count, group7.Length);

            count += group7.Length;

            System.Array.Copy(group8, 0, keys, count, group8.Length);

            count += group8.Length;

            System.Array.Copy(group9, 0, keys, count, group9.Length);

            count += group9.Length;

            System.Array.Copy(group10, 0, keys, count, group10.Length);

            // The joined bytes are split into one dictionary per FFE4 group.
            Dictionary<string, Dictionary<string, string>>[] tlv = Common.processTLVByFFE4(keys);

            if (tlv.Count() > 0)
            {
                // response is sized to the group count. Groups without a Commander.Tag entry leave
                // null slots at the end. With no groups, response keeps whatever the caller
                // passed.
                response = new byte[tlv.Count()][];

                int respCount = 0;

                foreach (Dictionary<string, Dictionary<string, string>> entry in tlv)
                {
                    Dictionary<string, string> tags = new Dictionary<string, string>();
                    if (entry.TryGetValue(Commander.Tag, out tags))
                        response[respCount++] = Common.encodeTags(tags);
                }

            }

            return rc;
        }
        /// <param name="date">Valid ASCII String but can be in hexd Format [6], YYMMDD</param>
        /// <param name="time">Valid ASCII String but can be in hexd Format [6], HHMMSS</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_updateBalance(byte statusCode, byte[] authCode, byte[] date, byte[] time)
        {
            if (authCode != null)
            {
                if (authCode.Length != 3) return RETURN_CODE.RETURN_CODE_BAD_PARAM;
            }
            if (date != null)
            {
                if (date.Length != 3) return RETURN_CODE.RETURN_CODE_BAD_PARAM;
            }
            if (time != null)
            {
                if (time.Length != 3) return RETURN_CODE.RETURN_CODE_BAD_PARAM;
            }

            byte[] sc = new byte[1];

            sc[0] = statusCode;

            string hex = Common.getHexStringFromBytes(sc);

            if (authCode != null)
                hex += "ED7F1C03" + Common.getHexStringFromBytes(authCode);

            if (date != null)
                hex += "ED7F1D039A" + Common.getHexStringFromBytes(date);

            if (time != null)
                hex += "ED7F1E039F" + Common.getHexStringFromBytes(time);

            byte[] tags = Common.getByteArray(hex);

            byte[] response = new byte[1];

            if (response.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(response, ref tags, false, 20);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (tags.Length == 1 && tags[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (tags.Length > 2 && (tags[0] == 0xFF || tags[1] == 0x7F))
                    offset = 4;
                if (tags != null && tags.Length > 3 && tags[2 + offset] != 0)
                {
                    return Common.getIDGError(tags[4], tags[3 + offset]);
                }
            }

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <param name="AID">ASCII String | LLL (5-16) where LL equals length</param>
        /// <param name="tlv">ASCII String</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        private static RETURN_CODE ctls_retrieveApplicationDataVP8800(byte[] AID, ref byte[] tlv)
        {
            if (AID == null || AID.Length == 0) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            byte[] cmd = Common.getByteArray((int)Commander.CTLS_Configuration + (int)Commander.Get_Application_Data + (int)Commander.Data_Parameters + Common.getHexStringFromBytes(AID) + "02");
            cmd[2] = (byte)(AID.Length);
            byte[] data = new byte[0];
            if (data.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(data, ref cmd, false, 20);

            int offset = 0;
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (cmd.Length == 1 && cmd[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                if (cmd.Length > 2 && (cmd[0] == 0xFF || cmd[1] == 0x7F))
                    offset = 4;
                if (cmd != null && cmd.Length > 3 && cmd[2 + offset] != 0)
                {
                    return Common.getIDGError(cmd[4], cmd[3 + offset]);
                }
            }

            tlv = new byte[cmd.Length - (7 + offset)];
            System.Array.Copy(cmd, 7 + offset, tlv, 0, cmd.Length - (7 + offset));

            return rc;
        }
        /// <param name="AID">ASCII String | LLL (5-16) where LL equals length</param>
        /// <param name="tlv">Currently Active Application Profile</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            byte[] response = new byte[0];
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_Configuration;
            int proc = (int)Commander.Get_Application_Data;

            cmd = Common.grsiP2Command((byte)group, (byte)proc);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false, 20);

            int offset = 0;
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            // The application data follows the 7 + offset header bytes.
            byte[] temp = new byte[response.Length - (7 + offset)];
            System.Array.Copy(response, 7 + offset, temp, 0, temp.Length);

            // All application profiles are fetched; AID only selects which one is returned.
            Dictionary<string, Dictionary<string, string>>[] tlvs = Common.processTLVByFFE4(temp);

            if (tlvs.Count() > 0)
            {
                foreach (Dictionary<string, Dictionary<string, string>> entry in tlvs)
                {
                    Dictionary<string, string> tags = new Dictionary<string, string>();
                    if (entry.TryGetValue(Commander.Tag, out tags))
                    {
                        string counter = null;
                        // An entry with a Status tag is skipped when its value is 1, and a null
                        // value counts as 0. Entries without a Status tag are always compared.
                        if(tags.TryGetValue(Commander.Status, out counter))
                        {
                            if (counter == null)
                                counter = "0";
                            if (Convert.ToInt32(counter, 16) != 1)
                            {
                                string aid = null;
                                if (tags.TryGetValue(Commander.AID, out aid))
                                    if (aid.ToUpper().Equals(Common.getHexStringFromBytes(AID).ToUpper()))
                                    {
                                        tlv = Common.encodeTags(tags);
                                        return rc;
                                    }
                            }
                        }
                        else
                        {
                            string aid = null;
                            if (tags.TryGetValue(Commander.AID, out aid))
                                if (aid.ToUpper().Equals(Common.getHexStringFromBytes(AID).ToUpper()))
                                {
                                    tlv = Common.encodeTags(tags);
                                    return rc;
                                }
                        }
                    }
                }
            }
            // When no entry matches, tlv is left as the caller passed it and the send result is
            // still returned.
            return rc;
        }
        /// <param name="response">ASCII String | LLL (5-16) where LL equals length</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_retrieveAIDList(ref byte[][] response)
        {
            byte[] data = new byte[0];
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_Configuration;
            int proc = (int)Commander.Get_Application_Data;

            cmd = Common.grsiP2Command((byte)group, (byte)proc);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref data, false, 20);

            int offset = 0;
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (data.Length == 1 && data[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                if (data.Length > 2 && (data[0] == 0xFF || data[1] == 0x7F))
                    offset = 4;
                if (data != null && data.Length > 3 && data[2 + offset] != 0)
                {
                    return Common.getIDGError(data[4], data[3 + offset]);
                }
            }

            byte[] temp = new byte[data.Length - (7 + offset)];
            System.Array.Copy(data, 7 + offset, temp, 0, temp.Length);

            Dictionary<string, Dictionary<string, string>>[] tlv = Common.processTLVByFFE4(temp);

            if (tlv.Count() > 0)
            {
                // The array is sized for every group and trimmed below to the entries actually
                // listed.
                response = new byte[tlv.Count()][];

                int respCount = 0;

                foreach (Dictionary<string, Dictionary<string, string>> entry in tlv)
                {
                    Dictionary<string, string> tags = new Dictionary<string, string>();

                    if (entry.TryGetValue(Commander.Tag, out tags))
                    {
                        string counter = null;
                        string clos = "00";
                        // CLOS is read first. When the tag is absent it ends up null, becomes "00"
                        // below, and the entry is left out.
                        bool result = tags.TryGetValue(Commander.CLOS, out clos);
                        if (tags.TryGetValue(Commander.Status, out counter))
                        {
                            if (counter == null)
                                counter = "0";
                            int num = Convert.ToInt32(counter, 16);
                            if (clos == null)
                                clos = "00";
                            int clospref = Convert.ToInt32(clos, 16);
                            // An entry with a Status tag is listed only when the status is 1 and
                            // CLOS is nonzero.
                            if (num == 1 && clospref != 0)
                            {
                                string aid = null;
                                if (tags.TryGetValue(Commander.AID, out aid))
                                {
                                    result = tags.TryGetValue(Commander.Length, out counter);
                                    // Each listed entry is the CLOS byte, the Length tag value and
                                    // the AID bytes. Byte 2 is then overwritten with the AID byte
                                    // count, so 14 hex digits give 7.
                                    byte[] addAid = Common.getByteArray(clos + counter + aid);

                                    addAid[2] = (byte)(aid.Length / 2);
                                    response[respCount++] = addAid;
                                }
                            }
                        }
                        else
                        {
                            string aid = null;
                            if (clos == null)
                                clos = "00";
                            int clospref = Convert.ToInt32(clos, 16);
                            // An entry without a Status tag is listed whenever it has an AID and a
                            // nonzero CLOS.
                            if (tags.TryGetValue(Commander.AID, out aid) && clospref != 0)
                            {
                                result = tags.TryGetValue(Commander.Length, out counter);
                                byte[] addAid = Common.getByteArray(clos + counter + aid);

                                addAid[2] = (byte)(aid.Length / 2);
                                response[respCount++] = addAid;
                            }
                        }
                    }
                }

                // The result is copied into an array of exactly respCount entries, so no null
                // slots reach the caller.
                byte[][] temp1 = new byte[respCount][];
                for (int i = 0; i < respCount; i = i + 1)
                {
                    temp1[i] = response[i];
                }
                response = new byte[respCount][];
                for (int i = 0; i < respCount; i = i + 1)
                {
                    response[i] = temp1[i];
                }
            }

            return rc;
        }
        /// <param name="tlv">ASCII String</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_setApplicationData(byte[] tlv)
        {
            if (tlv == null) return RETURN_CODE.RETURN_CODE_BAD_PARAM;
            if (tlv.Length == 0) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_Configuration;
            int proc = (int)Commander.Set_Configuration;

            // tlv must be non-null and non-empty; it passes through hex and back before being
            // framed.
            cmd = Common.grsiP2Command((byte)group, (byte)proc, Common.getByteArray(Common.getHexStringFromBytes(tlv)));
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false, 20);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <param name="tlv">ASCII String</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_setConfigurationGroup(byte[] tlv)
        {
            if (tlv == null) return RETURN_CODE.RETURN_CODE_BAD_PARAM;
            if (tlv.Length == 0) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_General_Control;
            int proc = (int)Commander.Set_Configuration_Group;

            // The same framing as ctls_setApplicationData is used, but under the general-control
            // group.
            cmd = Common.grsiP2Command((byte)group, (byte)proc, Common.getByteArray(Common.getHexStringFromBytes(tlv)));
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false, 20);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <summary>
        /// Set the Transaction Controller Configuration values to those of the DollarsOne profile. See the CTLS default configuration
        /// document for more details about the default Transaction Controller configuration. Take note: A reader reset is needed
        /// directly after this command for the changes to take effect.
        /// </summary>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_setDefaultConfiguration()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_General_Control;
            int proc = (int)Commander.Set_Configuration_Default;

            cmd = Common.grsiP2Command((byte)group, (byte)proc);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false, 20);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <summary>
        /// Set global TLV Encoded data that may be requested by the Kernel during an EMV transaction. No filtering is done on the
        /// sent tags before the Kernel checks the tag dictionary.
        /// </summary>
        /// <param name="tlv">ASCII String</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_setTerminalData(byte[] tlv)
        {
            if (tlv == null) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            if (tlv.Length == 0) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            // The TLV is parsed only to check it: a null parse returns BAD_COMMAND, and zero tags
            // return BAD_PARAM. The original bytes are what gets sent.
            Dictionary<string, string> tagDictionary = Common.processTLVUnencrypted(tlv, true);
            if (tagDictionary == null) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;
            else if (tagDictionary.Count == 0) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            int group = (int)Commander.CTLS_General_Control;
            int proc = (int)Commander.Set_Terminal_Data;

            cmd = Common.grsiP2Command((byte)group, (byte)proc, tlv);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <param name="key">Payment brand supplied client application public key </param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_setCAPK(byte[] key)
        {
            if (key == null) return RETURN_CODE.RETURN_CODE_BAD_PARAM; 
            // The key must be at least 9 bytes long so that indexes 5 and 6 exist for the exchange
            // below.
            if (key.Length < 9) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            // Bytes 5 and 6 of the caller's array are exchanged in place, so after the call the
            // caller's key holds them swapped. ctls_retrieveCAPK exchanges the same pair on the
            // way back.
            byte tempByte = key[5];
            key[5] = key[6];
            key[6] = tempByte;

            int group = (int)Commander.CTLS_Configuration;
            int proc = (int)Commander.Set_CAPK;

            cmd = Common.grsiP2Command((byte)group, (byte)proc, key);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <summary>
        /// Retrieve selected CAPK from CT's storage area.
        /// </summary>
        /// <param name="capk">Concatenation of RID 5 bytes (Length between 5-5)</param>
        /// <param name="key">Encoded as (RID || KeyIndex || HashIndicator || ArithmeticIndicator || ModLen || Modulus || ExpLen || Exponent) Where || denotes concatenation </param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            if (capk == null) return RETURN_CODE.RETURN_CODE_BAD_PARAM; 
            if (capk.Length != 5) return RETURN_CODE.RETURN_CODE_BAD_PARAM; 

            byte[] response = new byte[0];
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_Configuration;
            int proc = (int)Commander.Get_CAPK;

            cmd = Common.grsiP2Command((byte)group, (byte)proc, capk);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            int offset = 0;
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            // The key is everything after the 7 + offset header bytes; it needs at least 7 bytes
            // for the exchange below.
            key = new byte[response.Length - (7 + offset)];
            System.Array.Copy(response, 7 + offset, key, 0, response.Length - (7 + offset));

            // This undoes the exchange made in ctls_setCAPK, so a key read back has the same byte
            // order that was passed in.
            byte tempByte = key[5];
            key[5] = key[6];
            key[6] = tempByte;

            return rc;
        }
        /// <summary>
        /// Retrieves a list of keys whose RIDs match the RID passed in
        /// </summary>
        /// <param name="RID">Register Identifier</param>
        /// <param name="indexes">Array of available indexes</param>
        private static RETURN_CODE ctls_retrieveCAPKRIDIndexes(byte[] RID, ref byte[] indexes)
        {
            byte[] response = new byte[0];

            if (RID == null) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            if (RID.Length != 5) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_Configuration;
            int proc = (int)Commander.Get_CAPK_List_RID;

            cmd = Common.grsiP2Command((byte)group, (byte)proc, RID);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            int offset = 0;
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            // The index buffer length is the big-endian data length in bytes 5 and 6, minus 2. For
            // example, 0x00 0x0E gives 12 bytes.
            indexes = new byte[(response[5 + offset] * 256) + response[6 + offset] - 2];
            if (response.Length > 9)
            {
                // One index byte is taken every 6 bytes, starting 7 + offset into the reply; the
                // other five slots of each group stay zero.
                for (int i = 0; i < indexes.Length; i = i + 6)
                {
                    indexes[i] = response[i + 5 + offset + 2];
                }
            }
            else
            {
                // A reply of 9 bytes or fewer yields a single zero index.
                indexes = new byte[1];
            }

            return rc;
        }
        /// <summary>
        /// Retrieve a list of RIDs supported by the Transaction Controller.
        /// </summary>
        /// <param name="keys">CAPK RID List</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        private static RETURN_CODE ctls_retrieveCAPKRIDList(ref byte[] keys)
        {
            byte[] response = { 0xFF };
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_Configuration;
            int proc = (int)Commander.Get_CAPK_List_RID;

            cmd = Common.grsiP2Command((byte)group, (byte)proc);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            int offset = 0;
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            keys = new byte[response.Length - (7 + offset)];
            System.Array.Copy(response, 7 + offset, keys, 0, keys.Length);

            return rc;
        }
        /// <param name="keys">List of Key Information EEE-2 Encoded Structure</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys)
        {
            byte[] CAPKRIDs = new byte[0];
            byte[] indexes = new byte[0];

            // Any failure, whether on the RID list or on one RID's indexes, returns at once and
            // leaves keys unchanged.
            RETURN_CODE rc = ctls_retrieveCAPKRIDList(ref CAPKRIDs);
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;

            int CAPKRIDCount = CAPKRIDs.Count() / 5;

            // The working buffer holds 512 bytes, room for 85 six-byte RID and index entries.
            byte[] tlv = new byte[512];
            int CAPKCount = 0;
            // The RID list is walked in 5-byte steps, one RID per step.
            for (int i = 0; i < CAPKRIDs.Length; i = i + 5)
            {
                byte[] RID = new byte[5];

                RID[0] = CAPKRIDs[i];
                RID[1] = CAPKRIDs[i + 1];
                RID[2] = CAPKRIDs[i + 2];
                RID[3] = CAPKRIDs[i + 3];
                RID[4] = CAPKRIDs[i + 4];

                // A pause of 500 comes before each per-RID index query.
                IDTechSDK.Common.pause(500);

                rc = ctls_retrieveCAPKRIDIndexes(RID, ref indexes);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;

                // Each index slot adds 6 bytes to the result: the 5 RID bytes, then the index. Two
                // slots for one RID add 12 bytes.
                for (int j = 0; j < indexes.Length; j = j + 6)
                {
                    tlv[CAPKCount++] = RID[0];
                    tlv[CAPKCount++] = RID[1];
                    tlv[CAPKCount++] = RID[2];
                    tlv[CAPKCount++] = RID[3];
                    tlv[CAPKCount++] = RID[4];
                    tlv[CAPKCount++] = indexes[j];
                }
            }

            // The result is trimmed to the bytes actually written, and success is returned even
            // when no RID had keys.
            keys = new byte[CAPKCount];

            for (int i = 0; i < keys.Length; i = i + 1)
            {
                keys[i] = tlv[i];
            }

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_removeConfigurationGroup(int group)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            int command = (int)Commander.CTLS_General_Control;
            int proc = (int)Commander.Remove_Configuration_Group;

            // The group is sent as one byte via two hex digits, so values must stay within 0 to
            // 255; 5 is sent as 0x05.
            cmd = Common.grsiP2Command((byte)command, (byte)proc, Common.getByteArray(group.ToString("X2")));
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_resetConfigurationGroup(int group)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }

        // Felica
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE fls_authentication(byte[] key)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (key == null || key.Length != 8) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            return rc;
        }
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE fls_readWithMac(byte[] blockList, ref byte[] blocks)
        {
            byte[] response = new byte[blockList.Length + 5];
            byte[] cmd = new byte[1];
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }
            return rc;
        }
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE fls_writeWithMac(byte blockNum, byte[] blockData, byte[] response)
        {
            byte[] cmd = new byte[1];
            byte[] data = new byte[1];

            if (data.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(data, ref cmd, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (cmd.Length == 1 && cmd[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (cmd.Length > 2 && (cmd[0] == 0xFF || cmd[1] == 0x7F))
                    offset = 4;
                if (cmd != null && cmd.Length > 3 && cmd[2 + offset] != 0)
                {
                    return Common.getIDGError(cmd[4], cmd[3 + offset]);
                }
            }

            return rc;
        }
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE fls_read(byte[] blockList)
        {
            byte[] cmd = new byte[1];
            byte[] data = new byte[1];

            if (data.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(data, ref cmd, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (cmd.Length == 1 && cmd[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (cmd.Length > 2 && (cmd[0] == 0xFF || cmd[1] == 0x7F))
                    offset = 4;
                if (cmd != null && cmd.Length > 3 && cmd[2 + offset] != 0)
                {
                    return Common.getIDGError(cmd[4], cmd[3 + offset]);
                }
            }

            return rc;
        }
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE fls_write(byte[] blockList, byte[] blockData)
        {
            byte[] cmd = new byte[1];
            byte[] data = new byte[1];

            if (data.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(data, ref cmd, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (cmd.Length == 1 && cmd[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                int offset = 0;
                if (cmd.Length > 2 && (cmd[0] == 0xFF || cmd[1] == 0x7F))
                    offset = 4;
                if (cmd != null && cmd.Length > 3 && cmd[2 + offset] != 0)
                {
                    return Common.getIDGError(cmd[4], cmd[3 + offset]);
                }
            }

            return rc;
        }
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv)
        {
            byte[] response = new byte[0];
            byte[] cmd = new byte[1];
            int command = (int)Commander.CTLS_General_Control;
            int proc = (int)Commander.Get_Configuration_Group;

            // The group number is framed as one byte, as in ctls_removeConfigurationGroup.
            cmd = Common.grsiP2Command((byte)command, (byte)proc, Common.getByteArray(group.ToString("X2")));
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            int offset = 0;
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response != null && response.Length > 3 && response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            // The data length is big-endian in bytes 5 and 6, and the data follows at 7 + offset.
            // For example, 0x01 0x02 copies 258 bytes.
            tlv = new byte[(response[5 + offset] * 256) + response[6 + offset]];
            System.Array.Copy(response, 7 + offset, tlv, 0, tlv.Length);

            return rc;
        }
        /// <param name="tlv">ASCII String</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv)
        {
            byte[] response = new byte[0];
            byte[] cmd = new byte[1];
            int group = (int)Commander.CTLS_General_Control;
            int proc = (int)Commander.Get_Terminal_Data;

            cmd = Common.grsiP2Command((byte)group, (byte)proc);
            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            int offset = 0;
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response.Length == 1 && response[0] == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            else
            {
                if (response.Length > 2 && (response[0] == 0xFF || response[1] == 0x7F))
                    offset = 4;
                if (response[2 + offset] != 0)
                {
                    return Common.getIDGError(response[4], response[3 + offset]);
                }
            }

            // The length and the data position follow the same layout as in
            // ctls_getConfigurationGroup.
            tlv = new byte[(response[5 + offset] * 256) + response[6 + offset]];
            System.Array.Copy(response, 7 + offset, tlv, 0, tlv.Length);


            return rc;
        }

        /// <summary>
        /// Send the new status of the Contactless Application  to the Transaction Controller.
        /// </summary>
        /// <param name="enable">True/False</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_enableL2Application(bool enable)
        {
            byte[] cmd = new byte[7];
            byte[] response = new byte[1];

            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            RETURN_CODE rc = IDTechComm.sendCommand(cmd, ref response, false);

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc;
            else if (response[0] != 0)
            {
                if ((response.Length == 3 || response.Length == 5)
                   && response[1] == 0xFF)
                    return (RETURN_CODE)((response[2] << 8) + response[3]);
                else if (response.Length == 7 && response[3] == 0xFF)
                     return (RETURN_CODE)(0xF000 + response[6]);
                return RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            return rc;
        }

        /// <param name="timeout">integer | 1-250</param>
        /// <param name="tags">TLV encoded String</param>
        /// <param name="forceOnline">True/False</param>
        /// <param name="isFastEMV">True/False</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            // The timeout must lie between 1 and 250, as in ctls_startTransaction.
            if (timeout < 1 || timeout > 250) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            // The FastEMV flag is set on the communication layer before the transaction command is
            // built.
            IDTechComm.setFastEMV(isFastEMV);
            IDTechComm comm = IDTechComm.currentComm();

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            bool waitForResponse = true;

            // The listen timeout is in milliseconds and one second shorter than the device
            // timeout, so a timeout of 30 gives 29000.
            IDTechComm.setListenTimeout((timeout - 1) * 1000, "");

            IDT_Device._forceOnline = forceOnline; // For VP3300 to perform automated tasks such as surcharge consent
            IDT_Device._timeout = timeout;

            byte bufferAmt = (byte)(timeout);
            string cmdTimeout = bufferAmt.ToString("X2");
            string dataLen = Common.getDataLength(timeout + 3);

            // A null tag list is treated as an empty one.
            if(tags == null) tags = new byte[0];
            Dictionary<string, string> inputTags = Common.processTLVUnencrypted(tags);

            IDTechComm currComm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());

            // When the profile's comm reports burst or auto-poll mode, that mode is switched off,
            // with the bypass check cleared first, before the transaction command is sent.
            if (currComm != null)
            {
                if (currComm.burstMode)
                {
                    bool temp = IDTechSDK.IDT_Device.setbypassCheck(false, "");
                    IDTechSDK.RETURN_CODE rc = IDT_Device.sharedController.device_setBurstMode(0x00);
                }
                if (currComm.autoPoll)
                {
                    bool temp = IDTechSDK.IDT_Device.setbypassCheck(false, "");
                    IDT_Device.sharedController.device_setPollMode(0x00);
                }
            }

            IDTechComm.possibleResponse();
            // The payload is the timeout as one byte followed by the re-encoded tags.
            cmd = Common.grsiP2Command((byte)Commander.CTLS_Cardholder_Interaction, (byte)Commander.Activate_Transaction,
                Common.getByteArray(timeout.ToString("X2") + Common.getHexStringFromBytes(Common.encodeTags(inputTags))));
            RETURN_CODE rc1 = RETURN_CODE.RETURN_CODE_DO_FAILURE;

            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            rc1 = IDTechComm.sendCommand(cmd, ref response, waitForResponse, 40);

            // When an error frame comes back, the additional-data wait is cancelled before the IDG
            // error is returned.
            if (rc1 != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (response.Length > 2 && response[2] != 0 && response[3] == 0xFF)
                {
                    IDTechComm.cancelWaitForAdditionalData();
                    return Common.getIDGError(response[4], response[5]);
                }
                else if (response.Length > 4 && response[4] != 0)
                {
                    if (response[6] == 0xFF || response[7] == 0x7F)
                    {
                        IDTechComm.cancelWaitForAdditionalData();
                        return Common.getIDGError(response[4], response[8]);
                    }
                }
            }

            if (rc1 != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rc1;

            // emvEvent is set only after the command succeeded.
            if (comm != null)
            {
                comm.emvEvent = true;
            }

            return rc1;
        }
        /// <param name="timeout">integer | 1-250</param>
        /// <param name="tags">TLV encoded String</param>
        /// <param name="forceOnline">True/False</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_activateTransactionKIII(int timeout, byte[] tags, bool forceOnline)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            bool waitForResponse = true;

            timeout = 20;

            RETURN_CODE rc1 = RETURN_CODE.RETURN_CODE_DO_FAILURE;

            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            IDTechComm.forceResetUSBBusKIII();
            rc1 = IDTechComm.sendCommandKIII(cmd, ref response, waitForResponse, 40);

            if (rc1 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                rc1 = RETURN_CODE.RETURN_CODE_NO_RESPONSE_FROM_DEVICE;
            else
            {
                if (response.Length > 2 && response[2] != 0 && response[3] == 0xFF)
                {
                    IDTechComm.cancelWaitForAdditionalDataKIII();
                    return Common.getIDGError(response[4], response[5]);
                }
                else if (response.Length > 4 && response[4] != 0)
                {
                    if (response[6] == 0xFF || response[7] == 0x7F)
                    {
                        IDTechComm.cancelWaitForAdditionalDataKIII();
                        return Common.getIDGError(response[4], response[8]);
                    }
                }
            }

            return rc1;
        }

        /// <summary>
        /// Begin a contactless transaction with the supplied transaction data.Please Note: Not all tags are EMV defined and can
        /// cause undesirable effects, use only after consulting EMV Contactless documentation for requirements
        /// </summary>
        /// <param name="amount">number - transaction level amount, decimal may be used</param>
        /// <param name="amtOther">number - transaction level second amount, decimal may be used</param>
        /// <param name="exponent"> byte - the exponent of the amounts in the transaction for example euros to cents requires an exponent of 2 and dollars to cents an exponent of 2.</param>
        /// <param name="type">integer - level II transaction type</param>
        /// <param name="timeout">integer</param>
        /// <param name="tags"> list - list of input tags { "name": "value" } allows for cash registers and vending machines to supply input data to the transaction</param>
        /// <param name="forceOnline">True/False - sets an indicator that the terminal should force go online during the transaction</param>
        /// <param name="isFastEMV">True/False is FastEMV Mode enabled</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            // Both amounts must lie between 0 and 6666666666 inclusive, and the timeout between 1
            // and 250; anything else returns BAD_PARAM before any device state is touched.
            if (amount < 0.00 || amount > 6666666666.0) return RETURN_CODE.RETURN_CODE_BAD_PARAM;
            if (amtOther < 0.00 || amtOther > 6666666666.0) return RETURN_CODE.RETURN_CODE_BAD_PARAM;
            if (timeout < 1 || timeout > 250) return RETURN_CODE.RETURN_CODE_BAD_PARAM;

            IDTechComm.setFastEMV(isFastEMV);
            IDTechComm comm = IDTechComm.currentComm();

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            bool waitForResponse = true;

            // The listen timeout is in milliseconds and one second shorter than the device
            // timeout, so a timeout of 30 gives 29000.
            IDTechComm.setListenTimeout((timeout - 1) * 1000, "");

            IDT_Device._forceOnline = forceOnline; // For VP3300 to perform automated tasks such as surcharge consent
            IDT_Device._timeout = timeout;

            byte bufferAmt = (byte)(timeout);
            string cmdTimeout = bufferAmt.ToString("X2");
            string dataLen = Common.getDataLength(timeout + 3);

            if (tags == null) tags = new byte[0];
            Dictionary<string, string> inputTags = Common.processTLVUnencrypted(tags);

            string value;
            // An Amount tag supplied in tags takes precedence; the amount parameter is formatted
            // and added only when that tag is absent, though its range is still checked above.
            if (!inputTags.TryGetValue(Commander.Amount, out value))
            {
                // The amount becomes 12 decimal digits, zero-padded on the left, with the last
                // exponent digits as the minor unit. Here dollars holds the digits after the point
                // and temp the digits before it. For example, 12.5 with exponent 2 gives
                // "000000001250".
                string[] parts = amount.ToString(CultureInfo.InvariantCulture).Split('.'); // Splits the dollars and cents into two strings
                char[] dollars = new char[0];
                if (parts.Length == 2)
                {
                    dollars = parts[1].ToCharArray();
                }
                char[] cents = new char[exponent];
                char[] temp = parts[0].ToCharArray();

                for (int i = 0; i < exponent; i = i + 1)
                {
                    cents[i] = '0';
                }

                int len = cents.Length;

                // Fraction digits beyond the exponent are dropped, not rounded, so 12.345 with
                // exponent 2 gives "000000001234". Shorter fractions are padded with zeros on the
                // right, so 12.5 gives cents "50".
                if (dollars.Length < len) len = dollars.Length; // In case the amount is larger than the defined exponent.

                for (int i = 0; i < len; i = i + 1)
                {
                    cents[i] = dollars[i];
                }

                char[] total = new char[12];

                for (int i = 0; i < total.Length; i = i + 1)
                {
                    total[i] = '0';
                }
                
                int count = 0;

                // Integer digits start at index 12 minus the integer length minus the exponent, so
                // integer digits plus exponent must not exceed 12. For example, 6666666666 with
                // exponent 2 fills all 12 places.
                for (int i = 12 - temp.Length - cents.Length; count < temp.Length; i = i + 1)
                {
                    total[i] = temp[count++];
                }

                count = 0;

                // The minor-unit digits always take the last exponent places of the 12, after the
                // integer digits.
                for (int i = 12 - cents.Length; count < cents.Length; i = i + 1)
                {
                    total[i] = cents[count++];
                }

                inputTags.Add(Commander.Amount, new string(total));
            }

            // Amount_Other is built the same way as Amount, and likewise only when the caller's
            // tags do not already hold it.
            if (!inputTags.TryGetValue(Commander.Amount_Other, out value))
            {
                string[] parts = amtOther.ToString(CultureInfo.InvariantCulture).Split('.'); // Splits the dollars and cents into two strings
                char[] dollars = new char[0];
                if (parts.Length == 2)
                {
                    dollars = parts[1].ToCharArray();
                }
                char[] cents = new char[exponent];
                char[] temp = parts[0].ToCharArray();

                for (int i = 0; i < exponent; i = i + 1)
                {
                    cents[i] = '0';
                }

                int len = cents.Length;

                if(dollars.Length < len) len = dollars.Length; // In case the amount is larger than the defined exponent.

                for (int i = 0; i < len; i = i + 1)
                {
                    cents[i] = dollars[i];
                }

                char[] total = new char[12];

                for (int i = 0; i < total.Length; i = i + 1)
                {
                    total[i] = '0';
                }

                int count = 0;

                for (int i = 12 - temp.Length - cents.Length; count < temp.Length; i = i + 1)
                {
                    total[i] = temp[count++];
                }

                count = 0;

                for (int i = 12 - cents.Length; count < cents.Length; i = i + 1)
                {
                    total[i] = cents[count++];
                }

                inputTags.Add(Commander.Amount_Other, new string(total));
            }


            // The transaction type is added as two hex digits only when tags lack it, so 0 becomes
            // "00" and 32 becomes "20".
            if (!inputTags.TryGetValue(Commander.Transaction_Type, out value))
                inputTags.Add(Commander.Transaction_Type, type.ToString("X2"));

            IDTechComm currComm = IDTechSDK.Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());

            IDTechComm.possibleResponse();
            // The payload is the timeout as one byte followed by the re-encoded tags; a timeout of
            // 30 is sent as 0x1E.
            cmd = Common.grsiP2Command((byte)Commander.CTLS_Cardholder_Interaction, (byte)Commander.Activate_Transaction,
                Common.getByteArray(timeout.ToString("X2") + Common.getHexStringFromBytes(Common.encodeTags(inputTags))));
            RETURN_CODE rc1 = RETURN_CODE.RETURN_CODE_DO_FAILURE;

            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            // emvEvent is set, and the no-response and additional-data waits are armed, before the
            // command is sent, in this order.
            if (comm != null)
            {
                comm.emvEvent = true;
            }


            IDTechComm.noResponse();
            IDTechComm.waitForAdditionalData(true);

            rc1 = IDTechComm.sendCommand(cmd, ref response, waitForResponse, 40);

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <param name="amount">number - transaction level amount, decimal may be used</param>
        /// <param name="amtOther">number - transaction level second amount, decimal may be used</param>
        /// <param name="exponent"> byte - the exponent of the amounts in the transaction for example euros to cents requires an exponent of 2 and dollars to cents an exponent of 2.</param>
        /// <param name="type">integer - level II transaction type</param>
        /// <param name="timeout">integer</param>
        /// <param name="tags"> list - list of input tags { "name": "value" } allows for cash registers and vending machines to supply input data to the transaction</param>
        /// <param name="forceOnline">True/False - sets an indicator that the terminal should force go online during the transaction</param>
        /// <returns>Returns the current status of the API. If the function succeeds the return value will be
        /// RETURN_CODE.RETURN_CODE_DO_SUCCESS or RETURN_CODE.RETURN_CODE_DO_SUCCESS_LIVE.  To get
        /// extended error information, call GetErrorCode.  If the function fails, the return value will
        /// match one of the other possible return codes and can be used to determine the issue. IDTech Product
        /// support may request this value while troubleshooting.
        /// </returns>
        public static RETURN_CODE ctls_startTransactionKIII(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            bool waitForResponse = true;

            timeout = 20; //minimum

            RETURN_CODE rc1 = RETURN_CODE.RETURN_CODE_DO_FAILURE;

            if (cmd.Length < 7) return RETURN_CODE.RETURN_CODE_BAD_COMMAND;

            IDTechComm.forceResetUSBBusKIII();
            rc1 = IDTechComm.sendCommandKIII(cmd, ref response, waitForResponse, 40);

            if (rc1 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                rc1 = RETURN_CODE.RETURN_CODE_NO_RESPONSE_FROM_DEVICE;
            else
            {
                if (response.Length > 2 && response[2] != 0 && response[3] == 0xFF)
                {
                    IDTechComm.cancelWaitForAdditionalDataKIII();
                    return Common.getIDGError(response[4], response[5]);
                }
                else if (response.Length > 4 && response[4] != 0)
                {
                    if (response[6] == 0xFF || response[7] == 0x7F)
                    {
                        IDTechComm.cancelWaitForAdditionalDataKIII();
                        return Common.getIDGError(response[4], response[8]);
                    }
                }
            }

            return rc1;
        }
    }
}
