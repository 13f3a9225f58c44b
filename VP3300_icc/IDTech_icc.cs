/*
 * Wraps contact-card (ICC) commands for an IDTech reader as static methods that each build one
 * command frame, send it, and check the reply. Every method follows the same order:
 * Common.grsiP2Command builds the frame from a class byte, an instruction byte and an optional
 * payload, and a frame shorter than 5 bytes is rejected before anything is sent. The frame then
 * goes to IDT_Device.sendIDGCommand, or for the two status queries to the shared comm object when
 * that object is listening for EMV. Any non-success transport code is returned at once, and the
 * reply bytes are then checked to produce either a RETURN_CODE or data in the ref parameters. No
 * state is kept between calls except the comm flags changed by icc_setReadingCharacteristics.
 */
using IDTechSDK;
using System;
using System.Linq;
using System.Text;

namespace VP3300_icc {
    /// <summary>
    /// Holds only static methods, so the empty constructor below has nothing to set up. All results
    /// come back as a RETURN_CODE, with any data returned through ref parameters.
    /// </summary>
    class IDTech_icc {
        public IDTech_icc() {
        }

        /// <summary>
        /// Returns "&lt;ProductName&gt; v&lt;FileVersion&gt;", read from the version resource of
        /// the assembly that contains this code rather than the assembly that calls it.
        /// </summary>
        public static string DLL_Version() {
            // Both fields come from the same file, so reading its version info twice yields a
            // consistent pair.
            string productName = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            string fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            return String.Format("{0} v{1}", productName, fileVersion);
        }

        //**********************************************************************************
        //     01h - CMD_PWR_ON_ICC
        //

        public static RETURN_CODE icc_powerOnICC(ref byte[] ATR, byte interfaces) {
            // Local Variable
            byte[] response_buffer = new byte[] { };
            // Every placeholder value here is overwritten before it is read, so the initial
            // contents do not matter.
            byte[] commandBuffer = { 0 };
            byte CLS = 0x03;
            byte INS = 0x00;

            // Get our SP11, P2 Message
            byte[] interfaceData = new byte[1];
            // The interface byte chosen by the caller is the only payload byte sent with this
            // command.
            interfaceData[0] = interfaces;
            // Class 0x03 with instruction 0x00. The length check that follows treats any frame
            // under 5 bytes as a failure to build the command.
            commandBuffer = Common.grsiP2Command(CLS, INS, interfaceData);
            // Returning here means nothing reaches the device when the frame could not be built.
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            // Transport failures and cancellations from sendIDGCommand pass straight through
            // unchanged, and the reply is never parsed.
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }


            // Check error from response_buffer
            if (response_buffer.Length == 2 && response_buffer[0] == 0) {
                // A 2-byte reply whose first byte is zero is taken to mean no card is present, and
                // is checked before any offset arithmetic runs.
                return RETURN_CODE.RETURN_CODE_NO_CARD;
            }

            // The status word normally starts at byte 7. When the reply is longer than 9 bytes and
            // byte 7 is 0x90 or byte 8 is 0x80, it starts at byte 9. Example: a 30-byte reply with
            // byte 7 = 0x90 gives posStatusWord = 9.
            int posStatusWord = 7;
            if (response_buffer.Length > 9) {
                if (response_buffer[7] == (byte)0x90 || response_buffer[8] == (byte)0x80) {
                    posStatusWord = 9;
                }
            }

            // The status word needs two bytes, so the reply must have at least posStatusWord + 2
            // bytes (9 or 11).
            if (response_buffer.Length < posStatusWord + 2) {
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;
            }

            // A non-zero first status byte is an error. Common.getIDGError combines byte 5 of the
            // reply with the second status byte to form the code returned.
            if (response_buffer[posStatusWord] != 0) {

                return Common.getIDGError(response_buffer[5], response_buffer[posStatusWord + 1]);
            }

            // Two more bytes hold the big-endian ATR length, so posStatusWord + 4 bytes must be
            // present before that length is read.
            if (response_buffer.Length < posStatusWord + 4) {
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;
            }

            // The ATR length is high*256 + low. Example: with posStatusWord 7, bytes 9 and 10
            // equal to 0x00 and 0x0C give a 12-byte ATR.
            ATR = new byte[response_buffer[posStatusWord + 2] * 256 + response_buffer[posStatusWord + 3]];

            // The ATR bytes start right after the length field, at posStatusWord + 4 (index 11 or
            // 13). The caller's ATR array is replaced only on this success path.
            Array.Copy(response_buffer, 4 + posStatusWord, ATR, 0, ATR.Length);

            return rtCode;
        }

        //**********************************************************************************
        //     31h - IDC_EMV_SET_REQUEST_CONFIGURATION
        //
        public static RETURN_CODE icc_getReadingCharacteristics(ref string mode)              // 获取ICC读卡特征
        {
            // Local Variable
            byte[] response_buffer = new byte[] { };
            // Class 0x00 with instruction 0x31 is the same pair that icc_setReadingCharacteristics
            // sends. Only the payload differs.
            byte[] commandBuffer = { 0 };
            byte CLA = 0x00;
            byte SP11INS = 0x31;
            byte[] temINS = { 0x00 };
            byte ins2 = 0x02;

            // The payload is 25 bytes, all zero except index 3, which takes the first byte
            // returned by BitConverter.GetBytes(ins2). Copying temINS into index 0 writes a zero
            // that is already there.
            byte[] ins_temp = new byte[25];
            Array.Copy(temINS, 0, ins_temp, 0, 1);
            Array.Copy(BitConverter.GetBytes(ins2), 0, ins_temp, 3, 1);

            // The bytes are turned into hex and prefixed with "0100", then converted back to
            // bytes. Because ins_temp always has 25 bytes, the "0100" branch is always the one
            // taken.
            commandBuffer = Common.getByteArray(ins_temp.Length > 0 ? "0100" + Common.getHexString(ins_temp) : "0100");

            // The same commandBuffer variable is reused, so the payload built above is wrapped
            // into the final frame here.
            commandBuffer = Common.grsiP2Command(CLA, SP11INS, commandBuffer);
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }
            RETURN_CODE rc = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rc;
            }

            // The reply must echo 0x31 at byte 2 and hold at least 15 bytes. On a mismatch with
            // byte 5 equal to 0xF2, the code is (byte 7 << 8) + byte 9, so bytes 0x12 and 0x34
            // give RETURN_CODE value 0x1234.
            if (response_buffer[2] != SP11INS || response_buffer.Length < 15) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    // This device error is cast directly to RETURN_CODE, so its value must match
                    // an enum member for callers to recognise it.
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            } else {
                // Only a reply of exactly 16 bytes sets mode. A valid reply of any other length
                // returns success and leaves mode as the caller passed it.
                if (response_buffer.Length == 16) {
                    char[] k = new char[1];
                    // The single byte at index 13 becomes a one-character string, taken as a char
                    // code rather than as a number.
                    k[0] = (char)response_buffer[13];

                    mode = new string(k);

                }
            }

            return rc;
        }

        //**********************************************************************************
        //     31h - IDC_EMV_SET_REQUEST_CONFIGURATION
        //
        public static RETURN_CODE icc_setReadingCharacteristics(int mode)                     // 设置ICC读卡特征
        {
            // Only modes 0 and 1 are accepted. Any other value returns before anything is sent.
            if (mode != 0 && mode != 1) {
                return RETURN_CODE.RETURN_CODE_SET_READING_CHAR_INPUT_FAIL;
            }

            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLS = 0x00;
            byte INS = 0x31;

            // Each mode sends one of two fixed hex payloads, converted to bytes and then wrapped
            // with class 0x00 and instruction 0x31.
            commandBuffer = Common.getByteArray(mode == 0 ? "010002000000" : "010002000301");

            commandBuffer = Common.grsiP2Command(CLS, INS, commandBuffer);
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }
            RETURN_CODE rc = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rc;
            }

            // Success depends only on byte 2 echoing 0x31. Unlike the getter, no minimum length is
            // required here.
            if (response_buffer[2] != INS) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            } else {
                // Mode 0 turns both burstMode and autoPoll on, and mode 1 turns both off, so the
                // two flags always have the same value.
                bool burstMode = false;
                bool autoPoll = false;
                if (mode == 0) {
                    burstMode = true;
                    autoPoll = true;
                }
                // The comm object is looked up from the current device and connection type. Its
                // flags are changed only when the lookup returns an object.
                IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");

                if (comm != null) {
                    comm.burstMode = burstMode;
                    comm.autoPoll = autoPoll;
                }

                // Listening is paused and then resumed on the same comm object after the flags are
                // set, and both calls happen whether or not the object was found.
                Profile.pauseListen(comm);
                Profile.resumeListen(comm);

            }

            return rc;
        }

        /// <summary>
        /// Sends class 0x03 with instruction 0x01 and a single zero payload byte. The reply is
        /// parsed like icc_powerOnICC's, with the same no-card test, the status word at byte 7 or
        /// 9, and getIDGError on failure, but no data is returned.
        /// </summary>
        public static RETURN_CODE icc_powerOffICC() {
            // Local Variable
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLS = 0x03;
            byte INS = 0x01;

            // Get our SP11, P2 Message
            commandBuffer = Common.grsiP2Command(CLS, INS, Common.getByteArray("00"));
            // A frame shorter than 5 bytes means command building failed, and nothing is sent.
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }

            // Check error from response_buffer
            if (response_buffer.Length == 2 && response_buffer[0] == 0) {
                return RETURN_CODE.RETURN_CODE_NO_CARD;
            }

            // The status-word offset is chosen by the same rule as in icc_powerOnICC: byte 7,
            // moved to 9 when the reply is longer than 9 bytes and byte 7 is 0x90 or byte 8 is
            // 0x80.
            int posStatusWord = 7;
            if (response_buffer.Length > 9) {
                if (response_buffer[7] == (byte)0x90 || response_buffer[8] == (byte)0x80) {
                    posStatusWord = 9;
                }
            }

            if (response_buffer.Length < posStatusWord + 2) {
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;
            }

            // A zero status byte means success, and the transport's success code is then returned
            // as is.
            if (response_buffer[posStatusWord] != 0) {
                return Common.getIDGError(response_buffer[5], response_buffer[posStatusWord + 1]);
            }

            return rtCode;
        }


        /// <summary>
        /// Sends class 0x04 with instruction 0x02 and no payload, and checks that the reply is
        /// valid. The status and atr parameters are not assigned by this method.
        /// </summary>
        public static RETURN_CODE icc_getICCStatus(ref byte[] status, ref byte[] atr) {
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLA = 0x04;
            byte INS = 0x02;

            // The empty string is passed as the payload, so the frame carries only the class and
            // instruction.
            commandBuffer = Common.grsiP2Command(CLA, INS, "");
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // While the comm object is listening for EMV, the command goes through insertCommand
            // on that object, and otherwise through sendIDGCommand. The comm object is looked up
            // again for each of the two calls.
            if (Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").isListeningForEMV()) {
                rc = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").insertCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel);
            } else {
                rc = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            }

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rc;

            }

            // The reply needs byte 2 equal to 0x02 and at least 10 bytes. Otherwise the 0xF2
            // device-error rule or the checksum error applies.
            if (response_buffer[2] != INS || response_buffer.Length < 10) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            }

            return rc;
        }

        /// <summary>
        /// Queries the reader with class 0x04, instruction 0x03 and payload 0x01, then returns one
        /// status byte from the reply.
        /// </summary>
        public static RETURN_CODE icc_getICCReaderStatus(ref byte status) {
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLA = 0x04;
            byte INS = 0x03;

            byte[] command_param = { 0 };
            // The single payload byte 0x01 replaces the zero that command_param was created with.
            command_param[0] = (byte)0x01;

            commandBuffer = Common.grsiP2Command(CLA, INS, command_param);
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // Routed the same way as icc_getICCStatus: through insertCommand while EMV listening
            // is active, and through sendIDGCommand otherwise.
            if (Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").isListeningForEMV()) {
                rc = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").insertCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel);
            } else {
                rc = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            }

            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rc;
            }


            // A null reply, a 3-byte reply ending in zero, or any reply shorter than 6 bytes is
            // treated as invalid, since the status byte at index 6 needs at least 7 bytes in the
            // end.
            if (response_buffer ==null || ((response_buffer.Length == 3 && response_buffer[2] == 00) || response_buffer.Length < 6)) {
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;


            }


            // Here a non-zero byte 2 marks an error instead of an instruction echo. At least 10
            // bytes are required so that byte 9 can go to getIDGError together with byte 5.
            if (response_buffer[2] != 0) {
                if (response_buffer.Length < 10) {
                    return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;
                }
                return Common.getIDGError(response_buffer[5], response_buffer[9]);
            }
            // On success the status is the byte at index 6 of the reply.
            status = response_buffer[6];
            return rc;
        }


        /// <summary>
        /// Sends a plain APDU given as a hex string and returns the card's reply without the frame
        /// around it. A "00" byte is put in front of the APDU before the hex is converted.
        /// </summary>
        public static RETURN_CODE icc_exchangeAPDU(String c_APDU, ref byte[] reData) {
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLS = 0x04;
            byte INS = 0x01;

            // Class 0x04 with instruction 0x01. The hex string is turned into bytes, so c_APDU
            // must contain valid hex.
            commandBuffer = Common.grsiP2Command(CLS, INS, Common.getByteArray("00" + c_APDU));
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            rc = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");


            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rc;
            }

            // Same no-card test as the power commands: a 2-byte reply that starts with zero.
            if (response_buffer.Length == 2 && response_buffer[0] == 0) {
                return RETURN_CODE.RETURN_CODE_NO_CARD;
            }

            // The status-word offset is found as in icc_powerOnICC, at byte 7 or, under the same
            // test, at byte 9.
            int posStatusWord = 7;
            if (response_buffer.Length > 9) {
                if (response_buffer[7] == (byte)0x90 || response_buffer[8] == (byte)0x80) {
                    posStatusWord = 9;
                }
            }

            if (response_buffer.Length < posStatusWord + 2) {
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;
            }

            if (response_buffer[posStatusWord] != 0) {
                return Common.getIDGError(response_buffer[5], response_buffer[posStatusWord + 1]);
            }

            // The data runs from posStatusWord + 4 up to two bytes before the end. Example: a
            // 20-byte reply with posStatusWord 7 gives 20 - 13 = 7 bytes copied from index 11, and
            // the last 2 bytes are left out.
            reData = new byte[response_buffer.Length - (6 + posStatusWord)];
            Array.Copy(response_buffer, 4 + posStatusWord, reData, 0, reData.Length);

            return rc;
        }

        /// <summary>
        /// Encrypted counterpart of icc_exchangeAPDU, using instruction 0x21 instead of 0x01. On
        /// success the whole reply frame is returned with nothing removed.
        /// </summary>
        public static RETURN_CODE icc_exchangeEncryptedAPDU(String c_APDU, ref byte[] reData) {
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLS = 0x04;
            byte INS = 0x21;

            // The APDU is prefixed with "00" and converted from hex, the same way as in
            // icc_exchangeAPDU.
            commandBuffer = Common.grsiP2Command(CLS, INS, Common.getByteArray("00" + c_APDU));
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            rc = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");


            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rc;
            }

            // Only the byte 2 echo of 0x21 is checked. No status-word offset or length test is
            // applied to this reply.
            if (response_buffer[2] != INS) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            } else {
                // reData refers to the full response buffer, including header and trailing bytes,
                // so the caller must parse it.
                reData = response_buffer;
            }

            return rc;
        }

        /// <summary>
        /// This command retrieves the KSN of contact
        /// </summary>
        public static RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn) {
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLA = 0x04;
            byte SP11INS = 0x21;
            // The KSN request uses the same class and instruction as the encrypted APDU exchange,
            // and the fixed two-byte payload tells the two apart.
            byte[] sPAYLOAD = { 0x03, 0x01 };

            commandBuffer = Common.grsiP2Command(CLA, SP11INS, sPAYLOAD);
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }
            RETURN_CODE rc = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rc;
            }

            // The reply must echo 0x21 at byte 2 and have at least 15 bytes. Otherwise the 0xF2
            // device-error rule or the checksum error applies.
            if (response_buffer[2] != SP11INS || response_buffer.Length < 15) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            } else {

                int length = response_buffer.Length;

                // ksn is replaced with a zeroed 10-byte array before the length check, so a
                // DO_FAIL result still leaves the caller holding ten zero bytes.
                ksn = new byte[10];
                // The reply must be exactly 23 bytes, since 23 - 13 = 10 bytes of KSN. Any other
                // length fails even if it is long enough.
                if ((length - 13) != 10) {
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }
                // Copies reply bytes 11 through 20 into ksn[0] through ksn[9].
                for (int i = 11; i < 11 + ksn.Length; i++) {
                    ksn[i - 11] = response_buffer[i];
                }
            }

            return rc;
        }


        /// <summary>
        /// Sends class 0x01 with instruction 0x04 and no payload. On success it returns the full
        /// reply frame in reData.
        /// </summary>
        public static RETURN_CODE icc_getExpiryDateOption(ref byte[] reData) {
            // Local Variable
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLS = 0x01;
            byte INS = 0x04;

            // Get our SP11, P2 Message
            commandBuffer = Common.grsiP2Command(CLS, INS, "");
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }

            // At least 7 bytes and an echo of 0x04 at byte 2 are required.
            if (response_buffer[2] != INS || response_buffer.Length < 7) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            } else {
                // As in icc_exchangeEncryptedAPDU, the raw frame is handed back unparsed.
                reData = response_buffer;
            }

            return rtCode;
        }

        /// <summary>
        /// Only the values 0 and 1 are accepted. Anything else returns DO_FAIL before a frame is
        /// built.
        /// </summary>
        public static RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption)                  // 设置ICC的DUKPT密钥类型(0-TDES; 1-AES)
        {
            if (encryption != 0x00 && encryption != 0x01) {
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            // Local Variable
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            // The payload "0" + encryption.ToString() is "00" or "01", which converts to one byte.
            // This works only because the check above limits the value to a single digit.
            byte CLS = 0x05;
            byte INS = 0x05;

            // Get our SP11, P2 Message
            commandBuffer = Common.grsiP2Command(CLS, INS, Common.getByteArray("0" + encryption.ToString()));
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }

            // A reply echoing 0x05 at byte 2 counts as success. No reply length is checked.
            if (response_buffer[2] != INS) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            }

            return rtCode;
        }

        /// <summary>
        /// Reads the key type with class 0x05, instruction 0x06 and no payload. The value is the
        /// byte at index 10 of a reply of at least 12 bytes.
        /// </summary>
        public static RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type)                    // 获取ICC的DUKPT密钥类型
        {
            // Local Variable
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLA = 0x05;
            byte INS = 0x06;

            // Get our SP11, P2 Message
            commandBuffer = Common.grsiP2Command(CLA, INS, "");
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }

            // A reply shorter than 12 bytes, or without 0x06 at byte 2, leaves type unchanged and
            // returns an error.
            if (response_buffer[2] != INS || response_buffer.Length < 12) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            } else {
                // Only the byte at index 10 is taken. The rest of the reply is ignored.
                type = response_buffer[10];
            }

            return rtCode;
        }

        /// <summary>
        /// Same pattern as icc_getKeyTypeForICCDUKPT, with instruction 0x08: at least 12 bytes, and
        /// the result read from index 10.
        /// </summary>
        public static RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format)                // 获取ICC的DUKPT密钥格式
        {
            // Local Variable
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLA = 0x05;
            byte INS = 0x08;

            // Get our SP11, P2 Message
            commandBuffer = Common.grsiP2Command(CLA, INS, "");
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }

            if (response_buffer[2] != INS || response_buffer.Length < 12) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            } else {
                // format is assigned only on this success path.
                format = response_buffer[10];
            }

            return rtCode;
        }

        /// <summary>
        /// Counterpart of icc_setKeyTypeForICCDUKPT with instruction 0x09. It applies the same 0/1
        /// input rule and the same one-byte "00"/"01" payload.
        /// </summary>
        public static RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption)              // 设置ICC的DUKPT密钥格式
        {
            // The parameter is named encryption, but it is the key format value that goes out in
            // the payload.
            if (encryption != 0x00 && encryption != 0x01) {
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            // Local Variable
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLS = 0x05;
            byte INS = 0x09;

            // Get our SP11, P2 Message
            commandBuffer = Common.grsiP2Command(CLS, INS, Common.getByteArray("0" + encryption.ToString()));
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }

            if (response_buffer[2] != INS) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            }

            return rtCode;
        }

        /// <summary>
        /// Sends prePan and postPan as a two-byte payload with class 0x08 and instruction 0x01.
        /// Both values are passed through without a range check.
        /// </summary>
        public static RETURN_CODE icc_setClearPANID(byte prePan, byte postPan)                 // 设置和获取SCRA拥有的附加处理选项：显示PAN
        {
            // Local Variable
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLS = 0x08;
            byte INS = 0x01;

            // The DO_FAIL starting value is always overwritten by the send result before it is
            // returned.
            RETURN_CODE rtCode = RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Get our SP11, P2 Message
            byte[] pan = { 0x00, 0x00 };
            pan[0] = prePan;
            pan[1] = postPan;
            // The payload order is prePan first, then postPan.
            commandBuffer = Common.grsiP2Command(CLS, INS, pan);

            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;

            }
            if (response_buffer[2] != INS) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            }

            return rtCode;
        }

        /// <summary>
        /// Reads the two PAN values with class 0x08 and instruction 0x02, counting their positions
        /// from the end of the reply, which must be at least 10 bytes.
        /// </summary>
        public static RETURN_CODE icc_getClearPANID(ref byte prePan, ref byte postPan)          // 设置和获取SCRA拥有的附加处理选项：显示PAN
        {
            // Local Variable
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLS = 0x08;
            byte INS = 0x02;

            RETURN_CODE rtCode = RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Get our SP11, P2 Message
            commandBuffer = Common.grsiP2Command(CLS, INS, "");
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }
            if (response_buffer[2] != INS || response_buffer.Length < 10) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            } else {
                // prePan is third from the end and postPan is fifth from the end. Example: a
                // 12-byte reply gives prePan from index 9 and postPan from index 7.
                prePan = response_buffer[response_buffer.Length - 3];
                postPan = response_buffer[response_buffer.Length - 5];
            }

            return rtCode;
        }

        /// <summary>
        /// Sends one byte, 0x01 to turn the option on and 0x00 to turn it off, with class 0x05 and
        /// instruction 0x10. Success requires only an echo of 0x10 at byte 2.
        /// </summary>
        public static RETURN_CODE icc_setICCNotification(bool turnOn)                // 设置ICC的消息通知
        {
            // Local Variable
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLS = 0x05;
            byte INS = 0x10;

            // Get our SP11, P2 Message
            byte[] PARAM = { 0 };
            // The bool maps directly to the one payload byte.
            PARAM[0] = (byte)(turnOn ? 0x01 : 0x00);
            commandBuffer = Common.grsiP2Command(CLS, INS, PARAM);
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }

            if (response_buffer[2] != INS) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            }

            return rtCode;
        }

        /// <summary>
        /// Sends class 0xF1, instruction 0x01 with payload "1102" plus a function byte: 0x02 with
        /// notification, 0x00 without.
        /// </summary>
        public static RETURN_CODE icc_enable(bool withNotification)                           // 设置ICC的FunctionEnable
        {
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            // The byte is written as two uppercase hex digits, so true gives "110202" and false
            // gives "110200".
            byte functionId = (byte)(withNotification == true ? 0x02 : 0x00);
            // This constant false is passed to sendIDGCommand in the place where the other methods
            // pass SharedController.checkForCancel.
            bool keyTypeCode = false;

            // Get our SP11, P2 Message
            commandBuffer = Common.grsiP2Command((byte)0xF1, (byte)0x01, Common.getByteArray("1102" + functionId.ToString("X2"))); ;
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, keyTypeCode, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }

            // Success here means byte 2 echoes 0x01. Other replies go through the same 0xF2
            // device-error rule or the checksum error.
            if (response_buffer[2] != 0x01) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            }

            return rtCode;
        }

        /// <summary>
        /// Sends exactly the same bytes, "110200" under 0xF1/0x01, as icc_enable(false), and checks
        /// the reply the same way.
        /// </summary>
        public static RETURN_CODE icc_disable()                                               // 设置ICC的FunctionEnable为不可用
        {
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            // The function byte is fixed at zero, so this method takes no arguments.
            byte functionId = 0x00;
            bool keyTypeCode = false;

            // Get our SP11, P2 Message
            commandBuffer = Common.grsiP2Command((byte)0xF1, (byte)0x01, Common.getByteArray("1102" + functionId.ToString("X2"))); ;
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, keyTypeCode, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }

            if (response_buffer[2] != 0x01) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            }

            return rtCode;
        }

        /// <summary>
        /// Reads the function state with class 0x51, instruction 0x02 and no payload. The ref flags
        /// are set according to the status byte at index 10.
        /// </summary>
        public static RETURN_CODE icc_getFunctionStatus(ref bool enabled, ref bool withNotification)
        {
            // Local Variable
            byte[] response_buffer = new byte[] { };
            byte[] commandBuffer = { 0 };
            byte CLS = 0x51;
            byte INS = 0x02;

            // Get our SP11, P2 Message
            commandBuffer = Common.grsiP2Command(CLS, INS, "");
            if (commandBuffer.Length < 5) {
                return RETURN_CODE.RETURN_CODE_FAIL_GENERATE_COMMAND_ERROR;
            }

            // Send Command
            RETURN_CODE rtCode = IDT_Device.sendIDGCommand(commandBuffer, ref response_buffer, SharedController.checkForCancel, "");
            if (rtCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                return rtCode;
            }

            // The reply must echo 0x02 at byte 2 and have at least 7 bytes. Otherwise the 0xF2
            // device-error rule or the checksum error applies.
            if (response_buffer[2] != 0x02 || response_buffer.Length < 7) {
                if (response_buffer.Length > 9 && response_buffer[5] == 0xF2) {
                    return (RETURN_CODE)((response_buffer[7] << 8) + response_buffer[9]);
                }
                return RETURN_CODE.RETURN_CODE_DEVICE_RESPONSE_CHECKSUM_ERROR;

            } else {
                // The status byte at index 10 decides which fields are read. Values other than 0,
                // 1 and 2 leave both ref flags as the caller passed them.
                byte status = response_buffer[10];
                if (status == 0x00) {
                    enabled = response_buffer[11] > 0;
                }

                // For status 1, enabled comes from byte 11 and withNotification from byte 15. Any
                // non-zero byte counts as true.
                if (status == 0x01) {
                    enabled = response_buffer[11] > 0;
                    withNotification = response_buffer[15] > 0;
                }

                // Status 2 is handled the same way as status 1, reading both byte 11 and byte 15.
                if (status == 0x02) {
                    enabled = response_buffer[11] > 0;
                    withNotification = response_buffer[15] > 0;
                }
            }
            return rtCode;
        }
    }
}
