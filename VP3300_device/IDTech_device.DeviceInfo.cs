/*
 * Static helpers on the partial IDTech_device class that send reader commands through
 * IDTechSDK.IDTechComm and turn the raw reply bytes into a RETURN_CODE plus output data. Most
 * methods follow one path. They build a command, usually with Common.grsiP2Command and two command
 * bytes, and reject any command shorter than five bytes. They then call sendCommand and read the
 * reply's leading bytes to choose between success, an error from Common.getIDGError, or a generic
 * response failure. Output goes back through ref parameters, which are written only after the
 * reply passes these checks. Two methods differ: device_activateTransaction hands off to the
 * shared controller's EMV or contactless activation, and device_enableSecureHeadForMSII switches
 * the SDK's comm profiles over to SecureMag.
 */
using System;
using System.Text;
using IDTechSDK;

namespace VP3300_device
{
    internal partial class IDTech_device
    {
        /// <summary>
        /// Sends a hex-string command and sorts the reply. A timeout above zero picks the
        /// sendCommand overload with an explicit timeout; otherwise the default overload is used.
        /// The reply is read in one of two ways, chosen by IDTechComm.inRALRINOR, and response is
        /// set only when the reply counts as success.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse)
        {
            byte[] Data = new byte[300];
            byte[] dataCmd = new byte[300];

            bool bLrc = true;
            // calcLRC decides whether sendCommand adds an LRC to the outgoing frame.
            bLrc = calcLRC;

            // Null or empty input is rejected before getByteArray parses it.
            if (String.IsNullOrEmpty(cmd))
                return RETURN_CODE.RETURN_CODE_EA_INVALID_CMD;

            dataCmd = IDTechSDK.Common.getByteArray(cmd);
            // Five bytes is the shortest command accepted; for example, "0102" parses to two bytes
            // and is rejected here.
            if (dataCmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            // This must happen before sendCommand so the comm layer does not wait for a reply.
            if (noResponse)
                IDTechSDK.IDTechComm.noResponse();

            RETURN_CODE ret = RETURN_CODE.RETURN_CODE_RETURN_SUCCESS;

            if (timeout > 0)
                ret = IDTechSDK.IDTechComm.sendCommand(dataCmd, ref Data, bLrc, timeout);
            else
                ret = IDTechSDK.IDTechComm.sendCommand(dataCmd, ref Data, bLrc);

            // In no-response mode the method returns here, before ret is examined, so the send
            // result is not passed to the caller.
            if (noResponse)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            if (ret != RETURN_CODE.RETURN_CODE_RETURN_SUCCESS)
                return ret;

            // In this mode a reply starting with 0x70 is success and is handed back whole; the
            // other headers are mapped to error codes.
            if (IDTechComm.inRALRINOR)
            {
                if (Data.Length == 2 && Data[0] == 0x66)
                    return (RETURN_CODE)((Data[1] << 8) + Data[1]);

                if (Data[0] != 0x70)
                {
                    // A 5- or 6-byte reply starting with 0x7F carries its code in bytes 3 and 4;
                    // for example, 7F xx xx 01 02 gives 0x0102.
                    if (Data.Length == 5 || Data.Length == 6)
                        if (Data[0] == 0x7F)
                            return (RETURN_CODE)((Data[3] << 8) + Data[4]);

                    // A two-byte 0x72 reply maps into the 0x72xxxx range; for example, 72 05 gives
                    // 0x720005.
                    if (Data.Length == 2 && Data[0] == 0x72)
                        return (RETURN_CODE)(0x720000 + Data[1]);

                    return RETURN_CODE.RETURN_CODE_EA_RESPONSE_FAILURE;
                }
                else
                {
                    response = Data;
                    return ret;
                }
            }
            else
            {
                // A single zero byte is how the comm layer reports that no reply arrived.
                if (Data.Length == 1 && Data[0] == 0x00)
                    return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;
                else if (Data[0] == 0x77)
                {
                    // For a 0x77 reply, the status byte sits at Data[1 + adjust] and the error
                    // detail at Data[2 + adjust]. With adjust 3, status is index 4 and detail
                    // index 5. With adjust 5, used when byte 2 or 3 is zero, they move to indexes
                    // 6 and 7.
                    int adjust = 3;
                    if (Data.Length > 3)
                        if (Data[2] == 0x00 || Data[3] == 0x00)
                            adjust = 5;

                    if (Data != null && Data.Length > 3 && Data[1 + adjust] != 0)
                    {
                        return IDTechSDK.Common.getIDGError(Data[0], Data[2 + adjust]);
                    }
                    else
                        ret = RETURN_CODE.RETURN_CODE_RETURN_SUCCESS;
                }
                else if (Data[0] != 0x70 && Data[0] != 0x72)
                {
                    // Any header other than 0x70, 0x72 or 0x77 is an error. The 0x7F form is
                    // decoded as above, and a two-byte 0x66 reply maps into 0x66xxxx; for example,
                    // 66 03 gives 0x660003.
                    if (Data.Length == 5 || Data.Length == 6)
                        if (Data[0] == 0x7F)
                            return (RETURN_CODE)((Data[3] << 8) + Data[4]);

                    if (Data.Length == 2 && Data[0] == 0x66)
                        return (RETURN_CODE)(0x660000 + Data[1]);

                    return RETURN_CODE.RETURN_CODE_EA_RESPONSE_FAILURE;
                }

                // Replies with header 0x70 or 0x72, or a 0x77 reply with zero status, are returned
                // unchanged.
                response = Data;

                return ret;
            }
        }

        /// <summary>
        /// Sends with LRC on and a fixed timeout of 20000 passed to sendCommand, then reads the
        /// reply with the same header rules as the inRALRINOR branch of device_sendDataCommand_ext:
        /// 0x70 is success, 0x7F and two-byte 0x72 replies become codes, and anything else is a
        /// response failure.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_sendMacDataCommand(byte taskID, byte[] functionID, byte[] data, bool macData, ref byte[] response)
        {
            byte[] Data = new byte[300];
            byte[] dataCmd = new byte[300];
            byte[] macCmd = new byte[functionID.Length + 3];

            //Build Command for MAC
            macCmd[0] = taskID;
            macCmd[1] = 0x6B;
            Array.Copy(functionID, 0, macCmd, 2, functionID.Length);


            bool bLrc = true;

            if (dataCmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE ret = IDTechComm.sendCommand(dataCmd, ref Data, bLrc, 20000);

            if (ret != RETURN_CODE.RETURN_CODE_RETURN_SUCCESS)
                return ret;

            // Only a reply starting with 0x70 is copied to response.
            if (Data[0] != 0x70)
            {
                if (Data.Length == 5 || Data.Length == 6)
                    if (Data[0] == 0x7F)
                        return (RETURN_CODE)((Data[3] << 8) + Data[4]);

                if (Data.Length == 2 && Data[0] == 0x72)
                    return (RETURN_CODE)(0x720000 + Data[1]);


                return RETURN_CODE.RETURN_CODE_EA_RESPONSE_FAILURE;
            }

            response = Data;

            return ret;
        }

        /// <summary>
        /// Starts a transaction. The timeout must lie from 10 to 255 inclusive; for example, 5 or
        /// 300 returns EA_INVALID_CMD before anything is sent. The fast-EMV flag is set on
        /// IDTechComm before the route is chosen, so both delegate paths see it.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_activateTransaction(int timeout, byte[] tags, byte[] options, bool isFastEMV = false)
        {
            if (timeout < 10 || timeout > 255)
                return RETURN_CODE.RETURN_CODE_EA_INVALID_CMD;

            byte[] Data = new byte[300];
            byte[] dataCmd = new byte[1024];
            bool bLrc = true;
            // cancel stays true throughout this method. The delegates therefore receive false, and
            // cancelWaitForAdditionalData runs after a successful direct send.
            bool cancel = true;

            IDTechComm.setFastEMV(isFastEMV);

            byte card = 0x00;

            // When the ICC status can be read, bit 0 of the status byte chooses the path. For
            // example, status 0x01 goes to emv_activateTransaction and 0x00 to
            // ctls_activateTransaction.
            if (IDT_Device.sharedController.icc_getICCReaderStatus(ref card) == RETURN_CODE.RETURN_CODE_RETURN_SUCCESS)
            {
                if ((card & 0x01) == 0x01)
                {
                    return IDT_Device.sharedController.emv_activateTransaction(timeout, tags, !cancel, isFastEMV);
                }
                else
                {
                    return IDT_Device.sharedController.ctls_activateTransaction(timeout, tags, !cancel, isFastEMV);
                }
            }
            else
            {
                // This fallback runs only when the ICC status query fails, and it sends directly
                // with a timeout of 20000.
                RETURN_CODE ret = RETURN_CODE.RETURN_CODE_RETURN_SUCCESS;

                if (dataCmd.Length < 5)
                    return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;


                ret = IDTechComm.sendCommand(dataCmd, ref Data, bLrc, 20000);

                // A missing reply is treated as success here rather than as an error.
                if (ret == RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE)
                    ret = RETURN_CODE.RETURN_CODE_RETURN_SUCCESS;

                // Because of the else-if, the error test runs only when byte 2 and byte 3 are both
                // nonzero, so adjust is still 0. In that case a reply longer than five bytes with
                // nonzero Data[0] and Data[1] other than 0x14 cancels the wait and becomes an IDG
                // error. For example, Data[1] = 0x14 is let through.
                int adjust = 0;
                if (Data.Length > 5 && (Data[2] == 0x00 || Data[3] == 0x00))
                    adjust = 2;
                else if (Data.Length > 5 + adjust && Data[0 + adjust] != 0 && Data[1 + adjust] != 0x14)
                {
                    IDTechComm.cancelWaitForAdditionalData();
                    return IDTechSDK.Common.getIDGError(Data[0], Data[1 + adjust]);
                }


                if (cancel)
                    IDTechComm.cancelWaitForAdditionalData();

                if (ret != RETURN_CODE.RETURN_CODE_RETURN_SUCCESS)
                    return ret;

                // currentComm can be null, so the flag is set only when a comm object exists.
                IDTechComm comm = IDTechComm.currentComm();
                if (comm != null)
                    if (!cancel)
                        comm.emvEvent = true;

                return ret;
            }
        }

        /// <summary>
        /// Sends command pair 0x01/0x05 with LRC and copies type.Length bytes from reply offset 3
        /// into the caller's array. The caller must size type beforehand; for example, a 4-byte
        /// array receives response[3..6].
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getProductType(ref byte[] type)
        {
            byte[] response;
            byte[] cmd;

            response = new byte[256];
            cmd = new byte[256];
            cmd = IDTechSDK.Common.grsiP2Command(0x01, 0x05);

            if (cmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            // r is returned at the end, but only after the reply passes the status check below.
            RETURN_CODE r = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            // When byte 0 or byte 1 is zero, the status and detail bytes move two places on. For
            // example, reply 05 00 ... gives adjust 2, so status is read at index 4 and the error
            // detail at index 3.
            int adjust = 0;
            if (response.Length > 1)
                if (response[0] == 0x00 || response[1] == 0x00)
                    adjust = 2;

            if (response[2 + adjust] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[0], response[1 + adjust]);
            }

            Array.Copy(response, 3, type, 0, type.Length);

            return r;
        }

        /// <summary>
        /// Same request and parse as device_getProductType, but with command pair 0x01/0x03; type
        /// must be pre-sized by the caller.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getProcessorType(ref byte[] type)
        {
            byte[] response = new byte[256];
            byte[] cmd = new byte[256];
            cmd = IDTechSDK.Common.grsiP2Command(0x01, 0x03);

            if (cmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE r = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            int adjust = 0;
            if (response.Length > 1)
                if (response[0] == 0x00 || response[1] == 0x00)
                    adjust = 2;

            if (response[2 + adjust] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[0], response[1 + adjust]);
            }

            Array.Copy(response, 3, type, 0, type.Length);

            return r;
        }

        /// <summary>
        /// Sends pair 0x01/0x05, reads a payload whose length comes from bytes 0 and 1, and turns
        /// each payload byte into the character with that code. The round trip through lowercase
        /// hex changes nothing; for example, byte 0x41 becomes "41" and then 'A'.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getHardwareInfor(ref string ascii)
        {
            byte[] response = new byte[256];
            byte[] cmd = new byte[256];
            cmd = IDTechSDK.Common.grsiP2Command(0x01, 0x05);

            if (cmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE r = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            int adjust = 0;
            if (response.Length > 1)
                if (response[0] == 0x00 || response[1] == 0x00)
                    adjust = 2;

            if (response[2 + adjust] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[0], response[1 + adjust]);
            }

            // lenght of the data
            byte[] getData = new byte[response[0] + response[1] * 256];

            Array.Copy(response, 3, getData, 0, getData.Length);

            StringBuilder hex = new StringBuilder(getData.Length * 2);

            foreach (byte b in getData)
                hex.AppendFormat("{0:x2}", b);

            String Data = hex.ToString();

            ascii = String.Empty;
            // Each step consumes two hex digits, so the string has one character per payload byte.
            for (int i = 0; i < Data.Length;)
            {
                //get two hex
                Char asciiHex = Convert.ToChar(Convert.ToUInt32(Data.Substring(i, 2), 16));
                ascii = ascii + asciiHex;

                i = i + 2;
            }

            return r;
        }

        /// <summary>
        /// Sends pair 0x11/0x10 and returns the length-prefixed payload as lowercase hex without
        /// separators; for example, bytes 0A FF become "0aff".
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getUIDofMCU(ref string uid)
        {
            byte[] response = new byte[256];
            byte[] cmd = new byte[256];
            cmd = IDTechSDK.Common.grsiP2Command(0x11, 0x10);

            if (cmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE r = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            // A single zero byte means no reply arrived.
            if (response.Length == 1)
                if (response[0] == 0x00)
                    return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;


            int adjust = 0;
            if (response.Length > 1)
                if (response[0] == 0x00 || response[1] == 0x00)
                    adjust = 2;

            if (response[2 + adjust] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[0], response[1 + adjust]);
            }

            // lenght of the data
            byte[] getData = new byte[response[0] + response[1] * 256];

            Array.Copy(response, 3, getData, 0, getData.Length);

            StringBuilder hex = new StringBuilder(getData.Length * 2);

            foreach (byte b in getData)
                hex.AppendFormat("{0:x2}", b);

            uid = hex.ToString();

            return r;
        }

        /// <summary>
        /// Sends pair 0x01/0x02 and decodes the payload byte by byte into characters, as
        /// device_getHardwareInfor does.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getModuleVer(ref string moduleVer)
        {
            byte[] response = new byte[256];
            byte[] cmd = new byte[256];
            cmd = IDTechSDK.Common.grsiP2Command(0x01, 0x02);

            if (cmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE r = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            int adjust = 0;
            if (response.Length > 1)
                if (response[0] == 0x00 || response[1] == 0x00)
                    adjust = 2;

            if (response[2 + adjust] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[0], response[1 + adjust]);
            }

            // lenght of the data
            byte[] getData = new byte[response[0] + response[1] * 256];

            Array.Copy(response, 3, getData, 0, getData.Length);

            StringBuilder hex = new StringBuilder(getData.Length * 2);

            foreach (byte b in getData)
                hex.AppendFormat("{0:x2}", b);

            String Data = hex.ToString();

            moduleVer = String.Empty;
            for (int i = 0; i < Data.Length;)
            {
                //get two hex
                Char asciiHex = Convert.ToChar(Convert.ToUInt32(Data.Substring(i, 2), 16));
                moduleVer = moduleVer + asciiHex;

                i = i + 2;
            }

            return r;
        }

        /// <summary>
        /// Sends pair 0x01/0x04 and returns the payload as a lowercase hex string, as
        /// device_getUIDofMCU does.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getUsbBootLoader(ref string bootLoader)
        {
            byte[] response = new byte[256];
            byte[] cmd = new byte[256];
            cmd = IDTechSDK.Common.grsiP2Command(0x01, 0x04);

            if (cmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE r = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            int adjust = 0;
            if (response.Length > 1)
                if (response[0] == 0x00 || response[1] == 0x00)
                    adjust = 2;

            if (response[2 + adjust] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[0], response[1 + adjust]);
            }

            // lenght of the data
            byte[] getData = new byte[response[0] + response[1] * 256];

            Array.Copy(response, 3, getData, 0, getData.Length);

            StringBuilder hex = new StringBuilder(getData.Length * 2);

            foreach (byte b in getData)
                hex.AppendFormat("{0:x2}", b);

            bootLoader = hex.ToString();

            return r;
        }

        /// <summary>
        /// Sends pair 0x10/0x1F with no data and reads the timeout from bytes 0 and 1, low byte
        /// first. For example, 2C 01 gives 0x012C = 300.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getRemoteKeyInjectionTO(ref int timeout)
        {
            byte[] response = new byte[256];
            byte[] cmd = new byte[256];
            cmd = IDTechSDK.Common.grsiP2Command(0x10, 0x1F);

            if (cmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE r = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            int adjust = 0;
            if (response.Length > 1)
                if (response[0] == 0x00 || response[1] == 0x00)
                    adjust = 2;

            if (response[2 + adjust] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[0], response[1 + adjust]);
            }

            timeout = response[0] + response[1] * 256;

            return r;
        }

        /// <summary>
        /// Sends pair 0x10/0x1E. On success tlv is replaced by a new array sized from the
        /// little-endian length in bytes 0 and 1 and filled from offset 3, so the caller's original
        /// array is not reused.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getCashTranRiskPara(ref byte[] tlv)
        {
            byte[] response = new byte[256];
            byte[] cmd = new byte[256];
            cmd = IDTechSDK.Common.grsiP2Command(0x10, 0x1E);

            if (cmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE r = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            int adjust = 0;
            if (response.Length > 1)
                if (response[0] == 0x00 || response[1] == 0x00)
                    adjust = 2;

            if (response[2 + adjust] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[0], response[1 + adjust]);
            }

            // lenght of the data
            tlv = new byte[response[0] + response[1] * 256];

            Array.Copy(response, 3, tlv, 0, tlv.Length);

            return r;
        }

        /// <summary>
        /// Index must be 1, 2 or 3; anything else returns EA_BAD_INDEX before sending. The index
        /// goes as a single data byte with pair 0x10/0x1F, and the reply is parsed into a new tlv
        /// array as in device_getCashTranRiskPara.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getDrlReaderRiskPara(byte index, ref byte[] tlv)
        {
            byte[] response = new byte[256];
            byte[] cmd = new byte[256];
            //Check index

            if (index < 0x01 || index > 0x03)
                return RETURN_CODE.RETURN_CODE_EA_BAD_INDEX;

            int byte1 = 0x10;
            int byte2 = 0x1F;
            byte[] data = new byte[1];
            data[0] = index;

            cmd = IDTechSDK.Common.grsiP2Command((byte)byte1, (byte)byte2, data);

            if (cmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE r = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            int adjust = 0;
            if (response.Length > 1)
                if (response[0] == 0x00 || response[1] == 0x00)
                    adjust = 2;

            if (response[2 + adjust] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[0], response[1 + adjust]);
            }

            // lenght of the data
            tlv = new byte[response[0] + response[1] * 256];

            Array.Copy(response, 3, tlv, 0, tlv.Length);

            return r;
        }

        /// <summary>
        /// Sends with LRC and parses the reply with the same single-zero-byte, adjust and status
        /// rules as the grsiP2 getters. On success tlv is replaced by a new array sized from bytes
        /// 0 and 1.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getMsrSecurePar(bool b0, bool b1, bool b2, bool b3, ref byte[] tlv)
        {
            IDTechSDK.IDTechComm.currentComm();

            byte[] Data = new byte[300];

            byte[] cmd = new byte[500];
            byte reqKeyVer = 0x00;

            if (b0)
                reqKeyVer = 0x80;

            if (b1)
                reqKeyVer = (byte)(reqKeyVer | 0x08);

            if (b2)
                reqKeyVer = (byte)(reqKeyVer | 0x04);

            if (b3)
                reqKeyVer = (byte)(reqKeyVer | 0x02);


            if (cmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE ret = IDTechSDK.IDTechComm.sendCommand(cmd, ref Data, true);

            if (Data.Length == 1 && Data[0] == 0x00)
                return RETURN_CODE.RETURN_OK_NO_CMD_RESPONSE;

            int adjust = 0;
            if (Data.Length > 1)
                if (Data[0] == 0x00 || Data[1] == 0x00)
                    adjust = 2;

            if (Data[2 + adjust] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(Data[0], Data[1 + adjust]);
            }

            tlv = new byte[Data[0] + Data[1] * 256];
            Array.Copy(Data, 3, tlv, 0, tlv.Length);

            return ret;
        }

        /// <summary>
        /// Works only when the current device type is VP3300_MSII; otherwise it returns
        /// FAIL_PROCESS. The MSII comm is looked up on USB HID first, then plain USB. If that comm
        /// reports isSMKB, the device is sent 650F0001, closed, paused for, and re-registered as a
        /// SecureMag device with encrypted EMV protocol. Either way, the useSecureMag flag is set
        /// on the MSII comm and on any SecureMag comm found afterwards.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_enableSecureHeadForMSII()
        {
            if (IDT_Device.getDeviceType() != IDT_DEVICE_Types.IDT_DEVICE_VP3300_MSII)
                return RETURN_CODE.RETURN_CODE_FAIL_PROCESS;

            // The connection type is captured before setDeviceType changes the device, so the
            // SecureMag profile reuses the same interface.
            IDTechSDK.DEVICE_INTERFACE_Types conn = IDTechSDK.IDT_Device.getConnectionType();

            IDTechSDK.IDTechComm comm = Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_VP3300_MSII, DEVICE_INTERFACE_Types.COMM_INTERFACE_USB_HID);

            if (comm == null)
                comm = Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_VP3300_MSII, DEVICE_INTERFACE_Types.COMM_INTERFACE_USB);

            if (comm == null)
                return RETURN_CODE.RETURN_CODE_FAIL_PROCESS;

            if (comm.isSMKB)
            {
                comm.usb_com_Write(IDTechSDK.Common.getByteArray("650F0001"));
                IDTechSDK.Profile.closeDevice(comm.getDeviceType(), comm.getDeviceConnection());
                // The pause separates closing the device from reinitialising the SecureMag
                // profile.
                IDTechSDK.Common.pause(2000);

                IDTechSDK.Profile.initSecureMag();
                IDTechSDK.IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG, conn, DEVICE_PROTOCOL_Types.PROTOCOL_EMV_ENCRYPTED);
            }

            comm.useSecureMag = true;

            // This lookup uses the SecureMag type, so it can return null when no SecureMag profile
            // is registered; the check below handles that.
            comm = IDTechSDK.Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG, conn);

            if (comm != null)
                comm.useSecureMag = true;

            return RETURN_CODE.RETURN_CODE_RETURN_SUCCESS;
        }

        /// <summary>
        /// A successful reply must start with 0x84 and hold at least two bytes, and its last two
        /// bytes give the two values. For example, a reply ending 06 04 sets prePan to 6 and
        /// postPan to 4. A 0x7F reply of five or six bytes is decoded as in the other methods.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getPanLength(ref byte prePan, ref byte postPan)
        {
            byte[] Data = new byte[300];

            byte[] dataCmd = new byte[300];

            if (dataCmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE ret = RETURN_CODE.RETURN_CODE_RETURN_SUCCESS;

            ret = IDTechSDK.IDTechComm.sendCommand(dataCmd, ref Data, true);
            if (ret != RETURN_CODE.RETURN_CODE_RETURN_SUCCESS)
                return ret;


            if (Data[0] != 0x84 || Data.Length < 2)
            {
                if (Data.Length == 5 || Data.Length == 6)
                    if (Data[0] == 0x7F)
                        return (RETURN_CODE)((Data[3] << 8) + Data[4]);

                return RETURN_CODE.RETURN_CODE_EA_RESPONSE_FAILURE;
            }

            prePan = Data[Data.Length - 2];
            postPan = Data[Data.Length - 1];

            return ret;
        }

        /// <summary>
        /// Queries the given comm directly through executeCommand, with LRC and a timeout of 10000,
        /// rather than through the shared static sendCommand. The reply must start with 0x81 and be
        /// at least nine bytes long.
        /// </summary>
        public static IDTechSDK.RETURN_CODE icc_getICCReaderStatus(ref byte status, IDTechComm comm)
        {
            byte[] Data = new byte[500];

            byte[] dataCmd = new byte[300];

            if (dataCmd.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_COMMAND_LENGTH;

            RETURN_CODE ret = RETURN_CODE.RETURN_CODE_RETURN_SUCCESS;

            ret = comm.executeCommand(dataCmd, ref Data, true, 10000);
            if (ret != RETURN_CODE.RETURN_CODE_RETURN_SUCCESS)
                return ret;


            if (Data[0] != 0x81 || Data.Length < 9)
            {
                if (Data.Length == 5 || Data.Length == 6)
                    if (Data[0] == 0x7F)
                        return (RETURN_CODE)((Data[3] << 8) + Data[4]);

                return RETURN_CODE.RETURN_CODE_EA_RESPONSE_FAILURE;
            }

            // tmp starts at reply offset 2, so tmp[3] is Data[5]. The nine-byte minimum ensures
            // the loop copies that byte; for example, a reply 81 xx xx xx xx 03 ... yields status
            // 0x03.
            byte[] tmp = new byte[Data.Length - 3];
            for (int i = 0; i < Data.Length - 5; i++)
            {
                tmp[i] = Data[i + 2];
            }

            status = tmp[3];

            return ret;
        }
    }
}
