/*
 * Sends secure-message commands to a card reader through the IDTech SDK's shared controller, and
 * only when the device protocol type is SECURE_CREDENTIAL. There are two paths. The direct senders
 * turn caller fields into an IDG command string with CommandHelper and send it under class byte
 * 31H with a fixed instruction byte. The signed senders first build an uppercase hex string from a
 * device nonce or a UTC validity window, the command bytes and the file content. They sign it
 * through pki_SecureMSG's web-service call, then send the content and signature under
 * caller-chosen command and subcommand bytes. The thin wrappers at the end only pick those byte
 * pairs and delegate to SMSG_SendCommandNonce.
 */
using System;
using IDTechSDK;
using RALRINORUtility;
using SelnoLor.PKIService;

namespace SelnoLor
{
    /// <summary>
    /// Holds only static methods and no fields, so every call reads the device state from
    /// IDT_Device and shares nothing else between calls.
    /// </summary>
    public class SMSG
    {
        /// <summary>
        /// <returns> 成功すると IDTECH_RETURNCODE_OK、エラーの場合は SharedController.responsecode または RETURNCODE_UNKNOWN </returns>
        /// </summary>
        public static RETURN_CODE SMSG_ActivatedRemoval(string[] ArrayString, ref string strResponse)
        {
            byte[] bytRes = null; // Response is responseData+statusWord
            byte[] commandData = { };   // 送信データ
            int timeoutMs = 15000;    // 15 秒間試しましょう
            RETURN_CODE result = RETURN_CODE.RETURNCODE_UNKNOWN;

            // Each sender checks the protocol first and returns RETURNCODE_DISCONNECT_ERROR
            // without touching the device if any other protocol is active.
            if (IDT_Device.getProtocolType() != IDTechSDK.ProtocolTypes.SECURE_CREDENTIAL)
            {
                return RETURN_CODE.RETURNCODE_DISCONNECT_ERROR;
            }
            // Edit string array
            if (string.IsNullOrEmpty(ArrayString[1]))
            {
                strResponse = StringConstant.STR_NOT_INITIALIZED;
                return RETURN_CODE.RETURNCODE_FAIL;
            }

            
            string strCommandData = "";
            CommandHelper commandHelper = new CommandHelper();
            // The ! binds to the call result before the comparison with true, so this branch runs
            // exactly when create_IDGCommandString returns false; strResponse then holds whatever
            // the helper wrote.
            if (!commandHelper.create_IDGCommandString(ArrayString, ref strCommandData, ref strResponse) == true)
            {
                return RETURN_CODE.RETURNCODE_ERROR;
            }
           

            // The hex string from CommandHelper is converted to raw bytes here, and the class and
            // instruction bytes are passed separately rather than inside commandData.
            commandData = Common.getByteArray(strCommandData);
            //不正開封 コマンド 1CH 34H コマンド CLA //31H 
            // 写真 サブスクリプション//55H
            result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("31")[0], Common.getByteArray("55")[0],
                commandData, ref bytRes, timeoutMs,false);


            // The reply bytes written into bytRes are not passed back, so the caller learns only
            // the SDK return code.
            return result;
        }

        /// <summary>
        /// <returns> 成功すると IDTECH_RETURNCODE_OK、エラーの場合は SharedController.responsecode または RETURNCODE_UNKNOWN </returns>
        /// </summary>
        public static RETURN_CODE SMSG_SetMSRWhitelist(string[] ArrayString, ref string strResponse)
        {
            byte[] bytRes = null; // Response is responseData+statusWord
            byte[] commandData = { };   // 送信データ
            int timeoutMs = 15000;    // 15 秒間試しましょう
            RETURN_CODE result = RETURN_CODE.RETURNCODE_UNKNOWN;

            if (IDT_Device.getProtocolType() != IDTechSDK.ProtocolTypes.SECURE_CREDENTIAL)
            {
                return RETURN_CODE.RETURNCODE_DISCONNECT_ERROR;
            }
            // 文字列配列を編集する
            if (string.IsNullOrEmpty(ArrayString[1]))
            {
                strResponse = StringConstant.STR_NOT_INITIALIZED;
                return RETURN_CODE.RETURNCODE_FAIL;
            }


            string strCommandData = "";
            CommandHelper commandHelper = new CommandHelper();
            // Same field-to-command conversion as SMSG_ActivatedRemoval; only the instruction byte
            // sent below differs.
            if (!commandHelper.create_IDGCommandString(ArrayString, ref strCommandData, ref strResponse) == true)
            {
                return RETURN_CODE.RETURNCODE_ERROR;
            }


            commandData = Common.getByteArray(strCommandData);
            //不正開封 コマンド 1CH 34H コマンド CLA //31H 
            // CLA 52H MSR ホワイトリスト
            result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("31")[0], Common.getByteArray("52")[0],
                commandData, ref bytRes, timeoutMs,false);


            return result;
        }

        /// <summary>
        /// Unlike the other direct senders, the bytes go to the device exactly as given, with no
        /// CommandHelper packaging and no check for null or empty data.
        /// </summary>
        public static RETURN_CODE SMSG_ClearMSRWhitelist(byte[] data)
        {
            byte[] bytRes = null; // Response is responseData+statusWord
            int timeoutMs = 15000;    // 15 秒間試しましょう
            RETURN_CODE result = RETURN_CODE.RETURNCODE_UNKNOWN;

            if (IDT_Device.getProtocolType() != IDTechSDK.ProtocolTypes.SECURE_CREDENTIAL)
            {
                return RETURN_CODE.RETURNCODE_DISCONNECT_ERROR;
            }
            //不正開封 コマンド 1CH 34H コマンド CLA //31H 
            // CLA 3CH MSR ホワイトリストクリア
            result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("31")[0], Common.getByteArray("3C")[0],
                data, ref bytRes, timeoutMs,false);

            return result;
        }
        /// <summary>
        /// <returns> 成功すると IDTECH_RETURNCODE_OK、エラーの場合は SharedController.responsecode または RETURNCODE_UNKNOWN </returns>
        /// </summary>
        public static RETURN_CODE SMSG_SetWhitelist(string[] ArrayString, ref string strResponse)
        {
            byte[] bytRes = null; // Response is responseData+statusWord
            byte[] commandData = { };   // 送信データ
            int timeoutMs = 15000;    // 15 秒間試しましょう
            RETURN_CODE result = RETURN_CODE.RETURNCODE_UNKNOWN;

            if (IDT_Device.getProtocolType() != IDTechSDK.ProtocolTypes.SECURE_CREDENTIAL)
            {
                return RETURN_CODE.RETURNCODE_DISCONNECT_ERROR;
            }
            // 文字列配列を編集する
            if (string.IsNullOrEmpty(ArrayString[1]))
            {
                strResponse = StringConstant.STR_NOT_INITIALIZED;
                return RETURN_CODE.RETURNCODE_FAIL;
            }


            string strCommandData = "";
            CommandHelper commandHelper = new CommandHelper();
            // Same packaging as the two senders above; only the instruction byte DD differs.
            if (!commandHelper.create_IDGCommandString(ArrayString, ref strCommandData, ref strResponse) == true)
            {
                return RETURN_CODE.RETURNCODE_ERROR;
            }


            commandData = Common.getByteArray(strCommandData);
            //不正開封 コマンド 1CH 34H コマンド CLA //31H 
            //CLA DDH UTC から
            result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("31")[0], Common.getByteArray("DD")[0],
                commandData, ref bytRes, timeoutMs,false);


            return result;
        }

        /// <summary>
        /// <returns> 成功すると IDTECH_RETURNCODE_OK、エラーの場合は SharedController.responsecode または RETURNCODE_UNKNOWN </returns>
        /// </summary>
        public static RETURN_CODE SMSG_SendCommandNonce(byte[] commandbyte, byte[] subcommandbyte, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            byte[] bytRes = null; // Response is responseData+statusWord
            byte[] commandData = { };   // 送信データ
            int timeoutMs = 15000;    // 15 秒間試しましょう
            string strCommandData = "";
            RETURN_CODE result = RETURN_CODE.RETURNCODE_UNKNOWN;

            if (IDT_Device.getProtocolType() != IDTechSDK.ProtocolTypes.SECURE_CREDENTIAL)
            {
                return RETURN_CODE.RETURNCODE_DISCONNECT_ERROR;
            }

            byte[] deviceNonce = null;
            // GetDeviceNonce is compared against RETURNCODE_SUCCESS, and any other code is
            // returned unchanged, so no signing request is made.
            result = SMFG.GetDeviceNonce(serialnum, ref deviceNonce);
            if (result != RETURN_CODE.RETURNCODE_SUCCESS)
            {
                return result;
            }


            string snonce = Common.getHexStringFromBytes(deviceNonce).ToUpper();
            string scommandbyte = Common.getHexStringFromBytes(commandbyte);
            string scommandSubcommandbyte = Common.getHexStringFromBytes(subcommandbyte);

            // The serial number is converted to hex here, so every part of the string to sign is
            // hex text.
            strCommandData = StringHelper.ASCIItoHex(serialnum);
            // Order is nonce, serial, command byte, subcommand byte, file content; e.g. command
            // {0x51}, subcommand {0x07} and file content "0a" end the string in "51070A" after the
            // ToUpper below.
            dataTosign = snonce + strCommandData + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + fileContent;
            // Uppercasing makes the signed text independent of the case the caller used for
            // fileContent hex.
            dataTosign =  dataTosign.ToUpper();
            result = pki_SecureMSG(Common.getByteArray(dataTosign), ref signdata);
            // pki_SecureMSG reports service errors as RETURNCODE_FAIL, so those and an empty
            // signature both stop the command here.
            if (result == RETURN_CODE.RETURNCODE_FAIL || string.IsNullOrEmpty(signdata))
            {
                strResponse = StringConstant.STR_NOT_INITIALIZED;
                return RETURN_CODE.RETURNCODE_FAIL;
            }
            string[] ArrayString;
            // With no file content only the signature is packaged; otherwise the content goes
            // first and the signature second.
            if (string.IsNullOrEmpty(fileContent))
            {
                ArrayString = new string[] { signdata };
            }
            else
            {
                ArrayString = new string[] { fileContent, signdata };
            }
           

            strCommandData = "";
            CommandHelper commandHelper = new CommandHelper();
            if (!commandHelper.create_IDGCommandString(ArrayString, ref strCommandData, ref strResponse) == true)
            {
                return RETURN_CODE.RETURNCODE_ERROR;
            }

            commandData = Common.getByteArray(strCommandData);
            // Command and subcommand go through a hex round trip, and only the first byte of each
            // array is sent, so longer arrays are silently truncated to one byte.
            result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(scommandbyte)[0], Common.getByteArray(scommandSubcommandbyte)[0],
                commandData, ref bytRes, timeoutMs,false);

            return result;
        }

        /// <summary>
        /// <returns> 成功すると IDTECH_RETURNCODE_OK、エラーの場合は SharedController.responsecode または RETURNCODE_UNKNOWN </returns>
        /// </summary>
        public static RETURN_CODE SMSG_SendCommandTimestamp(byte[] commandbyte, byte[] subcommandbyte, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            byte[] bytRes = null; // Response is responseData+statusWord
            byte[] commandData = { };   // 送信データ
            int timeoutMs = 15000;    // 15 秒間試しましょう
            RETURN_CODE result = RETURN_CODE.RETURNCODE_UNKNOWN;

            if (IDT_Device.getProtocolType() != IDTechSDK.ProtocolTypes.SECURE_CREDENTIAL)
            {
                return RETURN_CODE.RETURNCODE_DISCONNECT_ERROR;
            }

           

            // The validity window runs from now to 30 days later in UTC; the two DateTime.UtcNow
            // reads are separate, so the span can differ from exactly 30 days by the time between
            // them.
            string timestampstart = Utility.getStringTimeStamp(DateTime.UtcNow);
            string timestampend = Utility.getStringTimeStamp(DateTime.UtcNow.AddDays(30));

            // The start and end stamps are simply joined, and the same joined text is both signed
            // and sent.
            string timestamp = timestampstart + timestampend;

            string scommandbyte = Common.getHexStringFromBytes(commandbyte);
            string scommandSubcommandbyte = Common.getHexStringFromBytes(subcommandbyte);

            // Unlike the nonce path, the timestamp follows the command bytes and no serial number
            // is included.
            dataTosign = Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + timestamp + fileContent;
            dataTosign = dataTosign.ToUpper();
            result = pki_SecureMSG(Common.getByteArray(dataTosign), ref signdata);
            if (result == RETURN_CODE.RETURNCODE_FAIL || string.IsNullOrEmpty(signdata))
            {
                strResponse = StringConstant.STR_NOT_INITIALIZED;
                return RETURN_CODE.RETURNCODE_FAIL;
            }
            string[] ArrayString;
            // The file content is always included here, even when empty, between the timestamp and
            // the signature.
            ArrayString = new string[] { timestamp, fileContent ,signdata};
            
            string strCommandData = "";
            CommandHelper commandHelper = new CommandHelper();
            if (!commandHelper.create_IDGCommandString(ArrayString, ref strCommandData, ref strResponse) == true)
            {
                return RETURN_CODE.RETURNCODE_ERROR;
            }

            commandData = Common.getByteArray(strCommandData);
            result =IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(scommandbyte)[0], Common.getByteArray(scommandSubcommandbyte)[0],
                commandData, ref bytRes, timeoutMs,false);

            return result;
        }

      
        /// <summary>
        /// Sends hex data to the CertService web service for signing and returns the service's text
        /// through response.
        /// </summary>
        public static RETURN_CODE pki_SecureMSG(byte[] commandData, ref string response)
        {
            RETURN_CODE result = RETURN_CODE.RETURNCODE_ERROR;
            try
            {
                // Empty input returns RETURNCODE_ERROR without contacting the service and leaves
                // response unchanged.
                if (commandData.Length == 0)
                {


                    result = RETURN_CODE.RETURNCODE_ERROR;


                }
                else
                {

                    // The service receives the data as hex text, not raw bytes.
                    string etext = Common.getHexStringFromBytes(commandData);
                    // The Windows domain and user name serve as username, token and echo message
                    // in the request header.
                    string echotext = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                    CertService certService = new CertService();
                    SecuredWebServiceHeader header = new SecuredWebServiceHeader();
                    header.Username = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                    header.Password = "";
                    header.DeviceSerialNumber = "unknown";
                    header.AuthenticatedToken = echotext;
                    header.EchoMsg = echotext;
                    header.DataContent = etext.ToUpper();
                    certService.SecuredWebServiceHeaderValue = header;

                    // Whatever MSGSigning returns is handed back as text, so a service-side error
                    // message lands in response like a signature would.
                    string sResult = certService.MSGSigning().ToString();
                    response = sResult;

                    // Failure is detected only by the substring "Error"; any other reply leaves
                    // result at its initial RETURNCODE_ERROR, which is why callers test only for
                    // RETURNCODE_FAIL and an empty signature.
                    if (sResult.Contains("Error"))
                    {
                        result = RETURN_CODE.RETURNCODE_FAIL;
                    }
                  
                }
            }
            catch (Exception ex)
            {
                // Any exception from building the client or calling the service becomes
                // RETURNCODE_FAIL, with its message placed in response.
                response = "Please check the web service. Error: " + ex.Message.ToString(); ;
                result = RETURN_CODE.RETURNCODE_FAIL;
            }

            return result;
        }

        /// <summary>
        /// ActivateRemovalNonce
        /// </summary>
        public static RETURN_CODE ActivateRemovalNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE result = RETURN_CODE.RETURNCODE_UNKNOWN;
            if (IDT_Device.getProtocolType() != IDTechSDK.ProtocolTypes.SECURE_CREDENTIAL)
            {
                return RETURN_CODE.RETURNCODE_DISCONNECT_ERROR;
            }

            // Uses the 1CH 34H command pair named in the tamper comments above.
            byte[] command = { 0x1C };
            byte[] subcommand = { 0x34 };
            result = SMSG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            return result;
        }

        #region White List
        /// <summary>
        /// set MSR white list with Nonce
        /// </summary>
        public static RETURN_CODE SetWhiteListNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE result = RETURN_CODE.RETURNCODE_UNKNOWN;
            // Repeats the protocol check that SMSG_SendCommandNonce performs again, so the result
            // is the same either way.
            if (IDT_Device.getProtocolType() != IDTechSDK.ProtocolTypes.SECURE_CREDENTIAL)
            {
                return RETURN_CODE.RETURNCODE_DISCONNECT_ERROR;
            }

            // Shares command byte 51H with SetUTCNonce; only the subcommand byte tells the two
            // apart.
            byte[] command = { 0x51 };
            byte[] subcommand = { 0x07 };
            result = SMSG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            return result;
        }

        /// <summary>
        /// Clear MSR white list with nonce
        /// </summary>
        public static RETURN_CODE ClearWhiteListNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE result = RETURN_CODE.RETURNCODE_UNKNOWN;
            if (IDT_Device.getProtocolType() != IDTechSDK.ProtocolTypes.SECURE_CREDENTIAL)
            {
                return RETURN_CODE.RETURNCODE_DISCONNECT_ERROR;
            }
            // All inputs pass straight through, so fileContent carries any list-clearing data and
            // an empty one sends only the signature.
            byte[] command = { 0x44 };
            byte[] subcommand = { 0x05 };
            result = SMSG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            return result;
        }
        #endregion
        /// <summary>
        /// Same signing path as the whitelist wrappers, with subcommand 01H under command 51H.
        /// </summary>
        public static RETURN_CODE SetUTCNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE result = RETURN_CODE.RETURNCODE_UNKNOWN;
            if (IDT_Device.getProtocolType() != IDTechSDK.ProtocolTypes.SECURE_CREDENTIAL)
            {
                return RETURN_CODE.RETURNCODE_DISCONNECT_ERROR;
            }
            byte[] command = { 0x51 };
            byte[] subcommand = { 0x01 };
            result = SMSG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            return result;
        }
       
    }
}
