/*
 * Sends manufacturing and security-provisioning commands to a connected card device: resets, clock
 * setting, security activation that returns certificates, certificate loading and validation, lock
 * activation, secure-task start and end, and serial-number setting. Each public method first reads
 * the protocol type from IDT_Device. It then either sends a command-byte pair plus payload through
 * SharedController.device_sendVivoCommandP2_ext, or builds a raw frame and sends it through
 * IDTechComm.sendCommand or device_sendDataCommand_ext before checking the reply bytes. No
 * instance state is kept, but several senders set the static IDTechComm.calcNextITP and
 * calcNextNGA flags just before sending and leave them set. Results come back as RETURN_CODE
 * values, with INVALID_INPUT where a method has no branch for the current protocol.
 */
using System;
using System.Linq;
using RALRINORUtility;
using System.Threading;
using IDTechSDK;


namespace SelnoLor
{
    /// <summary>
    /// Holds only static methods; the empty constructor exists so the class can still be
    /// instantiated, though no member needs an instance.
    /// </summary>
    public class UMFG
    {

        public UMFG()
        {

        }

        /// <summary>
        /// Acts only on the INGENICO_ISC protocol. Every other protocol returns INVALID_INPUT
        /// without contacting the device, and the reply bytes are dropped, so the status code is
        /// the only result.
        /// </summary>
        public static RETURN_CODE SMFG_MasterReset(byte[] data)
        {
            byte[] respBuffer = null;
            int retry = 2;
            RETURN_CODE rt;

            if (DEVICE_PROTOCOL_Types.INGENICO_ISC == IDT_Device.getProtocolType())
            {
                // Common.getByteArray parses the two-character hex text and [0] takes its single
                // byte, giving the command and sub-command bytes sent ahead of the caller's data.
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("00")[0], (Common.getByteArray("02"))[0], data, ref respBuffer, retry, false);
            }
            else
            {
                rt = RETURN_CODE.INVALID_INPUT;
            }

            return rt;
        }


        /// <summary>
        /// Chooses the reset path by protocol. ENHANCED_NGA goes to UMFG_DeviceResetNGA, which
        /// builds its own time-based command and ignores _devicenonce. INGENICO_ISC sends the nonce
        /// as the payload. Any other protocol keeps the preset INVALID_INPUT.
        /// </summary>
        public static RETURN_CODE DeviceReset(byte[] _devicenonce)
        {
            byte[] respBuffer = null;
            int retry = 3;
            RETURN_CODE rt;
            string strCSR = "";
            string strResponse = "";
            DEVICE_PROTOCOL_Types prottype = IDT_Device.getProtocolType();
            rt = RETURN_CODE.INVALID_INPUT;
            if (DEVICE_PROTOCOL_Types.ENHANCED_NGA == prottype)
            {
                // The two strings filled by UMFG_DeviceResetNGA stay in locals and are not passed
                // back, so callers get only the status.
                rt = UMFG_DeviceResetNGA(ref strCSR, ref strResponse);
            }
            else if (DEVICE_PROTOCOL_Types.INGENICO_ISC == prottype)
            {
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(
           Common.getByteArray("13")[0], (Common.getByteArray("02"))[0],
                                    _devicenonce,
                ref respBuffer, retry, false);
            }

            return rt;

        }

        /// <summary>
        /// Has the same body as DeviceReset, so the two names behave identically only while both
        /// are edited together.
        /// </summary>
        public static RETURN_CODE UMFG_DeviceReset(byte[] _devicenonce)
        {
            byte[] respBuffer = null;
            int retry = 3;
            RETURN_CODE rt;
            string strCSR = "";
            string strResponse = "";
            DEVICE_PROTOCOL_Types prottype = IDT_Device.getProtocolType();
            rt = RETURN_CODE.INVALID_INPUT;
            if (DEVICE_PROTOCOL_Types.ENHANCED_NGA == prottype)
            {
                rt = UMFG_DeviceResetNGA(ref strCSR, ref strResponse);
            }
            else if (DEVICE_PROTOCOL_Types.INGENICO_ISC == prottype)
            {
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(
           Common.getByteArray("13")[0], (Common.getByteArray("02"))[0],
                                    _devicenonce,
                ref respBuffer, retry, false);
            }

            return rt;

        }

        /// <summary>
        /// Works only under ENHANCED_NGA; other protocols return INVALID_INPUT and leave rtcdate as
        /// passed in.
        /// </summary>
        public static RETURN_CODE SetRTC(ref string rtcdate)
        {
            byte[] respBuffer = null;
            byte[] rtcdatebytes = null;
            int retry = 1000;
            RETURN_CODE rt;

            if (DEVICE_PROTOCOL_Types.ENHANCED_NGA != IDT_Device.getProtocolType())
            {
                rt = RETURN_CODE.INVALID_INPUT;
            }
            else
            {
                // The caller's rtcdate value is never read. Utility.getUTCDate returns the text
                // written back to rtcdate and fills rtcdatebytes, which becomes the command
                // payload. rtcdate is replaced even if the send then fails.
                rtcdate = Utility.getUTCDate(ref rtcdatebytes);
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("13")[0], (Common.getByteArray("37"))[0],
                rtcdatebytes, ref respBuffer, retry, false);
            }

            return rt;
        }



        /// <summary>
        /// Under ENHANCED_NGA it sends a 32-byte zero payload and splits the reply into certCSK.
        /// Every other protocol goes to UMFG_ActivateDeviceSecurityNGA, which writes certCSK
        /// itself.
        /// </summary>
        public static RETURN_CODE ActivateDeviceSecurity(ref byte[] certCSK)
        {
            byte[] respBuffer = null;
            byte[] cObjSignCSR = null;

            byte[] cNestedTLV = new byte[32];
            byte[] cAesKeycrypto = null;

            int retry = 3000;
            RETURN_CODE rt;

            if (DEVICE_PROTOCOL_Types.ENHANCED_NGA == IDT_Device.getProtocolType())
            {

                // send command for NGA protocol directly to device
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("13")[0], (Common.getByteArray("3C"))[0],
              cNestedTLV, ref respBuffer, retry, false);

                // With no reply, certCSK is left as the caller passed it and only the send status
                // is returned.
                if (respBuffer == null)
                {
                    return rt;
                }
                // The reply is turned into upper-case hex text so the "DF46" search below can
                // match it.
                string strResp = (Common.getHexStringFromBytes(respBuffer)).ToUpper();

                cObjSignCSR = respBuffer;



                // check response for error            
                if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // A match anywhere in the hex text selects the two-field layout. Otherwise the
                    // whole reply is taken as the certificate.
                    if (strResp.Contains("DF46"))
                    {
                        // Each field is preceded by a two-byte little-endian length. For example,
                        // bytes 1 and 2 of 0x10,0x00 give 16, so the first field spans bytes
                        // 3..18. The second field's length then sits at bytes 19 and 20, and its
                        // value starts at byte 21. Only the second field reaches the caller.
                        cAesKeycrypto = new byte[respBuffer[1] + (respBuffer[2] * 256)];
                        certCSK = new byte[respBuffer[3 + cAesKeycrypto.Length] + (respBuffer[4 + cAesKeycrypto.Length] * 256)];
                        // DF_46 value
                        Array.Copy(cObjSignCSR, 3, cAesKeycrypto, 0, cAesKeycrypto.Length);
                        // DF_44 value
                        Array.Copy(cObjSignCSR, 5 + cAesKeycrypto.Length, certCSK, 0, certCSK.Length);
                    }
                    else
                    {
                        certCSK = new byte[respBuffer.Length];
                        // certCSK ends up referring to the reply array itself rather than to a
                        // separate copy.
                        certCSK = respBuffer;
                    }

                }

            }
            else    // send as custom nested command ITP protocol
            {
                string strCommand = "";
                string strResponse = "";

                // The command and response text produced by the helper stay in locals and are not
                // returned.
                rt = UMFG_ActivateDeviceSecurityNGA(ref certCSK, ref strResponse, ref strCommand);

            }
            return rt;

        }

        /// <summary>
        /// Activate Device Security Api that return server and broker certificates. 
        /// </summary>
        /// <param name="certCSK">Server cert</param>
        /// <param name="certCEK">Broker cert</param>
        /// <returns>Request from device</returns>
        public static RETURN_CODE ActivateDeviceSecurity2(ref byte[] certCSK, ref byte[] certCEK)
        {
            // Like ActivateDeviceSecurity, but it also returns a second certificate in certCEK and
            // picks its fallback helper by device type. Either ref argument can come back
            // unchanged when the reply layout does not fill it.
            byte[] respBuffer = null;
            byte[] cObjSignCSR = null;

            byte[] cNestedTLV = new byte[32];
            int retry = 3;
            RETURN_CODE rt;
            IDT_DEVICE_Types devType;

            if (DEVICE_PROTOCOL_Types.ENHANCED_NGA == IDT_Device.getProtocolType())
            {
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("13")[0], (Common.getByteArray("3C"))[0],
              cNestedTLV, ref respBuffer, retry, false);

                if (respBuffer == null)
                {
                    return rt;
                }

                cObjSignCSR = respBuffer;

                UInt32 nLen = (UInt32)respBuffer.Length;
                string strRes = Common.getHexStringFromBytes(respBuffer).ToUpper();

                // check response for error            
                if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // In the "DF46" layout, the first length-prefixed field goes to certCEK and
                    // the second to certCSK, with offsets worked as in ActivateDeviceSecurity.
                    if (strRes.Contains("DF46"))
                    {
                        certCEK = new byte[respBuffer[1] + (respBuffer[2] * 256)];
                        certCSK = new byte[respBuffer[3 + certCEK.Length] + (respBuffer[4 + certCEK.Length] * 256)];
                        // DF_46 value
                        Array.Copy(cObjSignCSR, 3, certCEK, 0, certCEK.Length);
                        // DF_44 value
                        Array.Copy(cObjSignCSR, 5 + certCEK.Length, certCSK, 0, certCSK.Length);
                    }
                    else
                    {
                        int offset = 4;
                        // Replies longer than 32 bytes are read as two blocks, each with a
                        // four-byte header whose bytes 2 and 3 hold a little-endian length. For
                        // example, a first length of 0x20,0x01 (288) puts certCSK at bytes 4..291
                        // and makes offset 292. certCEK's length is then read from bytes 294 and
                        // 295, and its value from byte 296.
                        if (nLen > 32)
                        {
                            certCSK = new byte[respBuffer[2] + (respBuffer[3] * 256)];
                            int length = certCSK.Length;

                            Array.Copy(cObjSignCSR, 4, certCSK, 0, certCSK.Length);
                            string sssssasdf = Common.getHexStringFromBytes(certCSK);

                            offset = length + 4;

                            certCEK = new byte[respBuffer[offset + 2] + (respBuffer[offset + 3] * 256)];
                            Array.Copy(respBuffer, offset + 4, certCEK, 0, certCEK.Length);


                        }
                        else
                        {
                            // A reply of 32 bytes or fewer becomes certCSK as a whole, and certCEK
                            // is left untouched.
                            string key = Common.getHexStringFromBytes(respBuffer);
                            certCSK = new byte[respBuffer.Length];
                            certCSK = respBuffer;


                        }
                    }

                }

            }
            else    // send as custom nested command ITP protocol
            {
                string strCommand = "";
                string strResponse = "";
                // The IDTECH_AUGUSTA_10SKM helper fills only certCSK. For every other device type,
                // ActivateDeviceSecuritNGA_L100 tries to fill both.
                devType = IDT_Device.getDeviceType();

                if (IDT_DEVICE_Types.IDTECH_AUGUSTA_10SKM == devType)
                {
                    rt = UMFG_ActivateDeviceSecurityNGA(ref certCSK, ref strResponse, ref strCommand);
                }
                else
                {
                    rt = ActivateDeviceSecuritNGA_L100(ref certCEK, ref certCSK, ref strResponse);
                }
            }
            return rt;
        }


        /// <summary>
        /// Activate Device Security Api that return server and broker certificates. 
        /// </summary>
        /// <param name="certCSK">Server cert</param>
        /// <param name="certCEK">Broker cert</param>
        /// <param name="_timeout">Timeout for device response</param>
        /// <returns>Request from device</returns>
        public static RETURN_CODE ActivateDeviceSecurity2WithTimeout(ref byte[] certCSK, ref byte[] certCEK, int _timeout)
        {
            // Matches ActivateDeviceSecurity2, except that the caller's _timeout is passed to the
            // ENHANCED_NGA send call. The device type is read once up front for the fallback
            // choice.
            byte[] respBuffer = null;
            byte[] cObjSignCSR = null;

            byte[] cNestedTLV = new byte[32];
            RETURN_CODE rt;
            DEVICE_PROTOCOL_Types prototype = IDT_Device.getProtocolType();
            IDT_DEVICE_Types devType = IDT_Device.getDeviceType();
            if (DEVICE_PROTOCOL_Types.ENHANCED_NGA == prototype)
            {
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("13")[0], (Common.getByteArray("3C"))[0],
              cNestedTLV, ref respBuffer, _timeout, false);

                if (respBuffer == null)
                {
                    return rt;
                }

                cObjSignCSR = respBuffer;

                int arrlen = respBuffer.Length;

                // Read response        
                string strResp = (Common.getHexStringFromBytes(respBuffer)).ToUpper();

                // check response for error                
                if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (strResp.Contains("DF46"))
                    {
                        certCEK = new byte[respBuffer[1] + (respBuffer[2] * 256)];
                        certCSK = new byte[respBuffer[3 + certCEK.Length] + (respBuffer[4 + certCEK.Length] * 256)];
                        // DF_46 value
                        Array.Copy(cObjSignCSR, 3, certCEK, 0, certCEK.Length);
                        // DF_44 value
                        Array.Copy(cObjSignCSR, 5 + certCEK.Length, certCSK, 0, certCSK.Length);
                    }
                    else
                    {
                        int offset = 4;
                        // The same 32-byte threshold decides between the two-block layout and the
                        // single-buffer layout.
                        if (arrlen > 32)
                        {
                            certCSK = new byte[respBuffer[2] + (respBuffer[3] * 256)];
                            int length = certCSK.Length;

                            Array.Copy(cObjSignCSR, 4, certCSK, 0, certCSK.Length);
                            string sssssasdf = Common.getHexStringFromBytes(certCSK);


                            offset = length + 4;

                            certCEK = new byte[respBuffer[offset + 2] + (respBuffer[offset + 3] * 256)];
                            Array.Copy(respBuffer, offset + 4, certCEK, 0, certCEK.Length);
                        }
                        else
                        {
                            string key = Common.getHexStringFromBytes(respBuffer);
                            certCSK = new byte[respBuffer.Length];
                            certCSK = respBuffer;



                        }
                    }

                }

            }
            else    // send as custom nested command ITP protocol
            {
                string strCommand = "";
                string strResponse = "";

                if (IDT_DEVICE_Types.IDTECH_AUGUSTA_10SKM == devType)
                {
                    rt = UMFG_ActivateDeviceSecurityNGA(ref certCSK, ref strResponse, ref strCommand);
                }
                else
                {
                    rt = ActivateDeviceSecuritNGA_L100(ref certCEK, ref certCSK, ref strResponse);
                }

            }

            return rt;

        }

        /// <summary>
        /// ENHANCED_NGA goes to LoadCertificate_NGA, which builds its own frame and uses a fixed
        /// wait. Every other protocol, not only INGENICO_ISC, sends the certificate bytes as the
        /// payload of the 0x13/0xDD pair.
        /// </summary>
        public static RETURN_CODE LoadCertificate(byte[] cert)
        {
            byte[] respBuffer = null;
            byte[] certbytes = new byte[32];
            byte[] certData = new byte[32];


            int retry = 2;
            RETURN_CODE rt;

            if (DEVICE_PROTOCOL_Types.ENHANCED_NGA == IDT_Device.getProtocolType())
            {
                rt = LoadCertificate_NGA(cert);
            }
            else
            {
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("13")[0], (Common.getByteArray("DD"))[0],
                cert, ref respBuffer, retry, false);
            }

            return rt;
        }

        /// <summary>
        /// Load certificate With Timeout paraamter
        /// </summary>
        /// <param name="cert">Certificate</param>
        /// <param name="timeout">Timeout for device response at least 3000</param>
        public static RETURN_CODE LoadCertificateWithTimeout(byte[] cert, int timeout = 3000)
        {
            // Has the same branching as LoadCertificate, but the caller's timeout reaches both
            // paths. When omitted, the timeout defaults to 3000.
            byte[] respBuffer = null;
            byte[] certbytes = new byte[32];
            byte[] certData = new byte[32];

            RETURN_CODE rt;

            if (DEVICE_PROTOCOL_Types.ENHANCED_NGA == IDT_Device.getProtocolType())
            {
                rt = LoadCertificate_NGA_WithTimeout(cert, timeout);
            }
            else
            {
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("13")[0], (Common.getByteArray("DD"))[0],
                cert, ref respBuffer, timeout, false);
            }

            return rt;
        }




        /// <summary>
        /// Validate to server about certificate tree that has beed already loaded.
        /// </summary>
        /// <param name="_timeout">Server timeout</param>
        public static RETURN_CODE ValidateCertTree(ref string strResponse, int _timeout)
        {

            // Under ENHANCED_NGA it builds a command with an empty data list, and the reply lands
            // in reqBuffer. Under INGENICO_ISC it sends reqBuffer's 32 zero bytes as the payload.
            // Any other protocol returns INVALID_INPUT. strResponse is never written.
            byte[] respBuffer = null;
            byte[] reqBuffer = new byte[32];

            RETURN_CODE rt;

            DEVICE_PROTOCOL_Types prottype = IDT_Device.getProtocolType();

            rt = RETURN_CODE.INVALID_INPUT;

            if (DEVICE_PROTOCOL_Types.ENHANCED_NGA == prottype)
            {
                IDT_DEVICE_Types devicetype = IDT_Device.getDeviceType();
                string command = "E2";
                // IDTECH_AUGUSTA_10SKM devices get command code "AE"; every other device gets
                // "E2".
                if (IDT_DEVICE_Types.IDTECH_AUGUSTA_10SKM == devicetype)
                {
                    command = "AE";
                }

                RALRINORUtility.RALRINOR request = new RALRINORUtility.RALRINOR();
                string strRawCommand = "";
                string[] data = new string[0];
                // RALRINOR.createCommandString writes the raw hex command into strRawCommand,
                // which is then converted to bytes for sending.
                request.createCommandString(data, command, "C11003", ref strRawCommand);

                rt = IDTechComm.sendCommand(Common.getByteArray(strRawCommand), ref reqBuffer, false, _timeout, "");

                // check response for error                
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }
                else if (reqBuffer[2] != 0xA0 || reqBuffer.Length < 5)
                {
                    if (reqBuffer.Length == 7 || reqBuffer.Length == 8 || reqBuffer.Length == 9)
                    {
                        if (reqBuffer[5] == 0xdf && reqBuffer.Length > 9)
                        {
                            return (RETURN_CODE)((reqBuffer[8] << 8) + reqBuffer[9]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }


            }
            else if (DEVICE_PROTOCOL_Types.INGENICO_ISC == prottype)
            {
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("13")[0], (Common.getByteArray("3D"))[0],
            reqBuffer, ref respBuffer, _timeout, false);

            }

            return rt;

        }




        /// <summary>
        /// Acts only under INGENICO_ISC and sends two zero bytes with the 0x13/0x0E pair. Every
        /// other protocol returns INVALID_INPUT.
        /// </summary>
        public static RETURN_CODE ActivateLock()
        {
            byte[] reqBuffer = new byte[2];
            byte[] respBuffer = new byte[3];

            // The existing comment reads this value as seconds. It is set again inside the branch
            // before use.
            int timeout = 2;// 2 sec (2000 ms)          

            RETURN_CODE rt;

            if (DEVICE_PROTOCOL_Types.INGENICO_ISC == IDT_Device.getProtocolType())
            {
                timeout = 2;
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("13")[0], (Common.getByteArray("0E"))[0],
            reqBuffer, ref respBuffer, timeout, false);
            }
            else
            {
                rt = RETURN_CODE.INVALID_INPUT;
            }

            return rt;
        }

        /// <summary>
        /// Does not branch on protocol. Success depends only on SMFG.RunDeviceSendCommand returning
        /// true for SCMD.STARTSECURETASK.
        /// </summary>
        public static RETURN_CODE StartSecureTask(ref string strResponse)
        {
            byte[] respBuffer = new byte[32];

            DEVICE_PROTOCOL_Types prottype = IDT_Device.getProtocolType();
            string command = SCMD.STARTSECURETASK;


            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_FAIL;
            if (SMFG.RunDeviceSendCommand(command, ref respBuffer, ref strResponse))
            {

                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            }
            else
            {
                // Replaces whatever text RunDeviceSendCommand left in strResponse. Because rt is
                // still RETURN_CODE_DO_FAIL at this point, the message always reports that code
                // and its error string.
                strResponse = " Error in StartSecureTask - \n\t";
                strResponse += "RETURN_CODE: "
                              + String.Format("{0}", (UInt16)rt)
                              + "\n\tRETURN_CODE out: "
                              + IDTechSDK.errorCode.getErrorString(rt)
                              + "\n";
            }

            return rt;
        }
        /// <summary>
        /// Mirrors StartSecureTask with SCMD.ENDSECURETASK, but on failure it adds no text.
        /// strResponse keeps whatever RunDeviceSendCommand wrote.
        /// </summary>
        public static RETURN_CODE EndSecureTask(ref string strResponse)
        {
            byte[] respBuffer = new byte[32];

            DEVICE_PROTOCOL_Types prottype = IDT_Device.getProtocolType();
            string command = SCMD.ENDSECURETASK;


            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_FAIL;
            if (SMFG.RunDeviceSendCommand(command, ref respBuffer, ref strResponse))
            {

                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            }
            return rt;
        }


        /// <summary>
        /// The if and else-if branches cover every protocol between them. INGENICO_ISC uses the
        /// 0x13/0x83 pair, and all others send a raw frame.
        /// </summary>
        public static RETURN_CODE SetSerialNumber(string serialNum)
        {
            byte[] responseBytes = null;
            byte[] reqBuf = null;
            int retry = 2;
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_FAIL;
            DEVICE_PROTOCOL_Types prottype = IDT_Device.getProtocolType();
            if (DEVICE_PROTOCOL_Types.INGENICO_ISC != prottype)
            {

                byte[] _resp = new byte[32];
                byte[] respBuffer = new byte[32];
                // The frame is the fixed hex prefix "55004345" followed by the hex form of the
                // serial text. It is sent with a 2000 wait, and the reply is checked as in
                // ValidateCertTree.
                rt = IDTechComm.sendCommand(Common.getByteArray("55004345" + Common.stringToHexString(serialNum)), ref _resp, false, 2000, "");

                // check response for error                
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }
                else if (_resp[2] != 0xA0 || _resp.Length < 5)
                {
                    if (_resp.Length == 7 || _resp.Length == 8 || _resp.Length == 9)
                    {
                        if (_resp[5] == 0xdf && _resp.Length > 9)
                        {
                            return (RETURN_CODE)((_resp[8] << 8) + _resp[9]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }



            }
            else if (DEVICE_PROTOCOL_Types.INGENICO_ISC == prottype)
            {
                // The serial is converted to hex by StringHelper.ASCIItoHex and then to bytes,
                // which form the whole payload.
                reqBuf = Common.getByteArray(StringHelper.ASCIItoHex(serialNum));
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(
           Common.getByteArray("13")[0], (Common.getByteArray("83"))[0],
                                    reqBuf,
                ref responseBytes, retry, false);


            }
            return rt;
        }



        /// <summary>
        /// Wraps the certificate in a five-byte header and sends it with a fixed wait of 500. A
        /// null certificate returns INVALID_INPUT, and an empty one returns NO_DEVICE_CONNECTED.
        /// </summary>
        public static RETURN_CODE LoadCertificate_NGA(byte[] cert)
        {
            byte[] respBuffer = new byte[32];
            byte[] cmd = new byte[32];

            if (cert == null)
            {
                return RETURN_CODE.INVALID_INPUT;
            }

            if (cert.Length < 1)
            {
                return RETURN_CODE.NO_DEVICE_CONNECTED;
            }


            int certlen = cert.Length;

            cmd = new byte[5 + certlen];
            // The first header byte is 0xC0 for IDTECH_AUGUSTA_10SKM and 0xE0 for every other
            // device type.
            if (IDT_DEVICE_Types.IDTECH_AUGUSTA_10SKM == IDT_Device.getDeviceType())
            {
                cmd[0] = (byte)0xc0;
            }
            else
            {
                cmd[0] = (byte)0xe0;
            }
            cmd[1] = (byte)0x11;
            cmd[2] = (byte)0x00;
            // The length is stored little-endian in bytes 3 and 4, so only its low 16 bits are
            // encoded. For example, a 700-byte certificate (0x02BC) gives bytes 0xBC then 0x02 and
            // a 705-byte frame.
            cmd[3] = (byte)(certlen & 0xff);
            cmd[4] = (byte)((certlen >> 8) & 0xff);
            Array.Copy(cert, 0, cmd, 5, cert.Length);


            if (cmd.Length < 1)
            {
                return RETURN_CODE.INVALID_INPUT;
            }
            // The reply is checked below by the same 0xA0 rule as in ValidateCertTree.
            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref respBuffer, false, 500, "");
            // check response for error            
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            else if (respBuffer[2] != 0xA0 || respBuffer.Length < 5)
            {
                if (respBuffer.Length == 7 || respBuffer.Length == 8 || respBuffer.Length == 9)
                {
                    if (respBuffer[5] == 0xdf && respBuffer.Length > 9)
                    {
                        return (RETURN_CODE)((respBuffer[8] << 8) + respBuffer[9]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            return rt;

        }

        /// <summary>
        /// Send Load certificate to device, timeout for server response.
        /// </summary>
        /// <param name="cert">Certificate</param>
        /// <param name="timeout">Server timeout</param>
        /// <returns>Request from certificate</returns>
        public static RETURN_CODE LoadCertificate_NGA_WithTimeout(byte[] cert, int timeout)
        {
            // Builds the same frame as LoadCertificate_NGA, with the same null and empty-input
            // results. It then sends the frame as hex text through device_sendDataCommand_ext with
            // the caller's timeout.
            byte[] respBuffer = new byte[32];
            byte[] cmd = new byte[32];

            if (cert == null)
            {
                return RETURN_CODE.INVALID_INPUT;
            }

            if (cert.Length < 1)
            {
                return RETURN_CODE.NO_DEVICE_CONNECTED;
            }

            int certlen = cert.Length;

            cmd = new byte[5 + certlen];
            if (IDT_DEVICE_Types.IDTECH_AUGUSTA_10SKM == IDT_Device.getDeviceType())
            {
                cmd[0] = (byte)0xc0;
            }
            else
            {
                cmd[0] = (byte)0xe0;
            }

            cmd[1] = (byte)0x11;
            cmd[2] = (byte)0x00;
            cmd[3] = (byte)(certlen & 0xff);
            cmd[4] = (byte)((certlen >> 8) & 0xff);
            Array.Copy(cert, 0, cmd, 5, cert.Length);


            if (cmd.Length < 5)
            {
                return RETURN_CODE.INVALID_INPUT;
            }
            string cmdString = Common.getHexStringFromBytes(cmd);
            bool isLrc = false;
            bool isNGA = true;

            // The static framing flags are set to NGA mode, with no LRC, just before the send.
            // They stay set after this method returns.
            IDTechComm.calcNextITP = false;
            IDTechComm.calcNextNGA = isNGA;
            RETURN_CODE rt = IDTechSDK.IDT_Device.SharedController.device_sendDataCommand_ext(cmdString, isNGA, ref respBuffer, Convert.ToInt32(timeout), isLrc);
            // check response for error            
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            else if (respBuffer[2] != 0xA0 || respBuffer.Length < 5)
            {
                if (respBuffer.Length == 7 || respBuffer.Length == 8 || respBuffer.Length == 9)
                {
                    if (respBuffer[5] == 0xdf && respBuffer.Length > 9)
                    {
                        return (RETURN_CODE)((respBuffer[8] << 8) + respBuffer[9]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            return rt;
        }

        /// <summary>
        /// Sends a reset that carries a time of day. strCommand receives the hex command sent, and
        /// strResponse receives a short "Send" note holding the timeout, written before the send.
        /// </summary>
        public static RETURN_CODE UMFG_DeviceResetNGA(ref string strResponse, ref string strCommand)
        {
            byte[] respBuffer = new byte[32];

            byte[] reqBuffer = new byte[32];


            DateTime deviceUTCTime = DateTime.UtcNow;

            var rn = new Random();

            IDT_DEVICE_Types devicetype = IDT_Device.getDeviceType();
            // Random.Next excludes its upper bound, so the offset is 300..1199 seconds by default.
            // For IDTECH_SREDKEY2 it is 30..59 seconds, and that device also switches to command
            // "21" with a timeout of 3.
            int randomOffsetSeconds = rn.Next(300, 1200);
            string command = "57";
            int commandTimeout = 2;//2000ms

            if (IDT_DEVICE_Types.IDTECH_SREDKEY2 == devicetype)
            {
                command = "21";
                randomOffsetSeconds = rn.Next(30, 60);
                commandTimeout = 3;//3000ms
            }
            DateTime deviceTimeUtcWithRandomOffset = deviceUTCTime.AddSeconds(randomOffsetSeconds);
            // Substring(6, 6) keeps only HHmmss from the yyMMddHHmmss text. For example, 14:05:00
            // UTC plus a 600-second offset gives "141500", making the command "57400C141500".
            string deviceTimeString = deviceTimeUtcWithRandomOffset.ToString("yyMMddHHmmss");
            strCommand = command + "400C" + deviceTimeString.Substring(6, 6);
            reqBuffer = Common.getByteArray(strCommand);
            strResponse = "Send " + commandTimeout.ToString();

            bool isLrc = false;
            bool isNGA = true;

            RETURN_CODE rt;

            IDTechComm.calcNextITP = false;
            IDTechComm.calcNextNGA = isNGA;
            // IDTECH_SREDKEY2 sends the hex text through device_sendDataCommand_ext after the
            // flags above are set. Other devices send the byte form through
            // IDTechComm.sendCommand.
            if (IDT_DEVICE_Types.IDTECH_SREDKEY2 == devicetype)
            {
                rt = IDT_Device.SharedController.device_sendDataCommand_ext(strCommand, isNGA, ref respBuffer, Convert.ToInt32(commandTimeout), isLrc);
            }
            else
            {
                rt = IDTechComm.sendCommand(reqBuffer, ref respBuffer, false, commandTimeout, "");
            }

            // check response for error            
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            else if (respBuffer[2] != 0xA0 || respBuffer.Length < 5)
            {
                if (respBuffer.Length == 7 || respBuffer.Length == 8 || respBuffer.Length == 9)
                {
                    if (respBuffer[5] == 0xdf && respBuffer.Length > 9)
                    {
                        return (RETURN_CODE)((respBuffer[8] << 8) + respBuffer[9]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            }


            return rt;

        }



        /// <summary>
        /// Requests the signed data using command "AE", tag text "DF4106" and data "C00F", all
        /// built by RALRINOR.createCommandString. signCSR is filled only when the final code is
        /// RETURN_CODE_DO_SUCCESS.
        /// </summary>
        public static RETURN_CODE UMFG_ActivateDeviceSecurityNGA(ref byte[] signCSR, ref String strResponse, ref string strCommand)
        {
            byte[] nb_respBuffer = new byte[32];
            RETURN_CODE rt;
            try
            {
                RALRINORUtility.RALRINOR pub = new RALRINORUtility.RALRINOR();
                string strRnd = "C00F";
                string[] data = new string[1];
                data[0] = strRnd;
                bool bval = pub.createCommandString(data, "AE", "DF4106", ref strCommand);
                byte[] b = Common.getByteArray(strCommand);

                int retry = 30;

                bool isLrc = false;
                bool isNGA = true;

                IDTechComm.calcNextITP = false;
                IDTechComm.calcNextNGA = isNGA;
                // The numeric 30 is passed in the call's timeout position, matching how
                // ActivateDeviceSecurity2WithTimeout passes its timeout.
                rt = IDTechSDK.IDT_Device.SharedController.device_sendDataCommand_ext(strCommand, isNGA, ref nb_respBuffer, Convert.ToInt32(retry), isLrc);

                // After a failed send, a 7- to 9-byte reply with 0xDF at index 5 replaces rt with
                // a code built big-endian from bytes 8 and 9.
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // check response for error            
                    if (nb_respBuffer[2] != 0xA0 || nb_respBuffer.Length < 5)
                    {
                        if (nb_respBuffer.Length == 7 || nb_respBuffer.Length == 8 || nb_respBuffer.Length == 9)
                        {
                            if (nb_respBuffer[5] == 0xdf)
                            {
                                rt = (RETURN_CODE)((nb_respBuffer[8] << 8) + nb_respBuffer[9]);
                            }
                        }
                    }
                }


                if (RETURN_CODE.RETURN_CODE_DO_SUCCESS == rt)
                {
                    // The first six and last two reply bytes are dropped. For example, a 100-byte
                    // reply yields 92 bytes copied from index 6 through 97.
                    int length = nb_respBuffer.Count() - 8;
                    signCSR = new byte[length];
                    Array.Copy(nb_respBuffer, 6, signCSR, 0, length);
                    if (nb_respBuffer.Length == 0)
                    {
                        rt = RETURN_CODE.RETURN_CODE_DO_FAIL;
                    }
                    else
                    {
                        strResponse = "UMFG_ActivateDeviceSecurity ok \r\n";
                    }
                }


            }
            catch (Exception)
            {
                // Any exception, such as a reply too short for the indexing or copy above, becomes
                // RETURN_CODE_DO_FAIL, and signCSR keeps whatever was last assigned.
                rt = RETURN_CODE.RETURN_CODE_DO_FAIL;
            }

            return rt;

        }

        /// <summary>
        /// Sends a preliminary "80180000" command and then the "E2" request, and parses the reply
        /// into certCSK and, when enough bytes remain, certCEK. Parsing runs whatever rt holds, so
        /// the returned code and the certificates are set independently.
        /// </summary>
        public static RETURN_CODE ActivateDeviceSecuritNGA_L100(ref byte[] certCEK, ref byte[] certCSK, ref string strResponse)
        {
            byte[] respBuffer = new byte[32];
            byte[] reqBuffer = new byte[32];

            RETURN_CODE rt;
            try
            {
                string command = "";
                RALRINORUtility.RALRINOR pub = new RALRINORUtility.RALRINOR();
                int timeout = 30;


                // The status of this first send is overwritten by the next send, so only the
                // request below decides rt.
                rt = IDTechComm.sendCommand(Common.getByteArray("80180000"), ref respBuffer, false, 3, "");
                string strRnd = "C00F";
                string[] data = new string[1];
                data[0] = strRnd;
                bool bsuc = pub.createCommandString(data, "E2", "DF4106", ref command);
                rt = IDTechComm.sendCommand(Common.getByteArray(command), ref respBuffer, false, timeout, "");

                // strResponse briefly holds the reply's hex text. It is replaced by the error or
                // success message set later in this method.
                strResponse = Common.getHexStringFromBytes(respBuffer).ToUpper();

                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // check response for error            
                    if (respBuffer[2] != 0xA0 || respBuffer.Length < 5)
                    {
                        if (respBuffer.Length == 7 || respBuffer.Length == 8 || respBuffer.Length == 9)
                        {
                            if (respBuffer[5] == 0xdf)
                            {
                                rt = (RETURN_CODE)((respBuffer[8] << 8) + respBuffer[9]);
                            }
                        }
                    }


                }
                // check response for error            
                if (respBuffer.Length == 7 || respBuffer.Length == 8 || respBuffer.Length == 9)
                {
                    if (respBuffer[5] == 0xdf)
                    {
                        rt = (RETURN_CODE)((respBuffer[8] << 8) + respBuffer[9]);
                    }

                }
                int index = 8;
                int offset = 8;
                byte[] nb_OctetCSK = new byte[32];

                // certCSK's length comes little-endian from bytes 1 and 2, and its value is copied
                // from index 11 (3 plus offset 8). A reply shorter than length plus 9 returns
                // DO_FAIL with the err2 text.
                certCSK = new byte[respBuffer[0 + 1] + (respBuffer[0 + 2] * 256)];
                index = certCSK.Length;
                if (respBuffer.Length < 1 + certCSK.Length + offset)
                {
                    strResponse = "UMFG_ActivateDeviceSecurity err2 \r\n";
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                }

                Array.Copy(respBuffer, 3 + offset, certCSK, 0, certCSK.Length);

                string user = Common.getHexStringFromBytes(certCSK);

                offset += 4;
                { // broker certificate
                    if (respBuffer.Length > 1 + index + offset)
                    {
                        string dada = respBuffer[index + offset + 1].ToString();
                        string dadsdsa = respBuffer[index + offset + 2].ToString();
                        // This second length is read big-endian, unlike certCSK's: its high byte
                        // is at index+offset and its low byte one after. For example, with a
                        // 256-byte certCSK and offset 12, the length bytes are at 268 and 269 and
                        // the value starts at 272.
                        certCEK = new byte[respBuffer[index + offset + 1] + (respBuffer[index + offset] * 256)];
                        Array.Copy(respBuffer, index + offset + 4, certCEK, 0, certCEK.Length);

                        string ddd = Common.getHexStringFromBytes(certCEK);
                    }
                }
                // The ok text is written even when rt is not RETURN_CODE_DO_SUCCESS.
                strResponse = "UMFG_ActivateDeviceSecurity ok \r\n";

            }
            catch (Exception)
            {
                // Exceptions from short replies or out-of-range copies become RETURN_CODE_DO_FAIL.
                // Both certificate arguments then keep whatever was last assigned.
                rt = RETURN_CODE.RETURN_CODE_DO_FAIL;
            }
            return rt;
        }
    }
}
