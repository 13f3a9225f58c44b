/*
 * Sends secure manufacturing commands to a card-reader device through the IDTechSDK and, where a
 * command must be signed, first gets the signature from a remote certificate signing service. Most
 * command wrappers follow one path. They fix a command byte and a sub-command byte and hand off to
 * SMFG_SendCommandNonce, which reads a device nonce and builds a hex string from the nonce, the
 * serial number, the command bytes and the file content. pki_SecureMFG turns that string into a
 * hex signature, and the packed parameters go to the device through device_sendVivoCommandP2_ext.
 * The timestamp variants replace the nonce with a UTC validity window. Other paths build frames
 * with RALRINOR helpers, send them raw through IDTechComm.sendCommand, and decode a two-byte
 * length or an error code from fixed byte positions of the reply. The class has no fields: methods
 * read the current protocol or device type from IDT_Device on each call instead of keeping state.
 */
using System;
using PKIWeb;
using RALRINORUtility;
using SelnoLor.PKIService;
using System.Xml;
using System.Web;
using IDTechSDK;

namespace SelnoLor
{
    /// <summary>
    /// All members are static and share no fields. Each call reaches the device either through
    /// IDT_Device's shared controller or through IDTechComm.sendCommand with a frame built here.
    /// </summary>
    public class SMFG
    {
        #region GetDeviceCert
        /// <summary>
        /// Get Device Cert from device
        /// </summary>
        public static RETURN_CODE GetDeviceCert(ref byte[] certCSK)
        {
            // When the protocol is not VIVOPAY, this method frames the request and parses the
            // reply itself. Under VIVOPAY, certCSK is passed straight to the SDK call and receives
            // whatever that call writes.
            RETURN_CODE rtnCode = RETURN_CODE.RETURN_CODE_GOOD;           
            byte[] commandData = new byte[0];
            byte[] tran = null;
            int timeout = 20;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                #region Pax
                rtnCode = RETURN_CODE.RETURN_CODE_DO_FAIL;

                byte[] response = new byte[1200];
                byte[] certCEK = new byte[600];
                byte[] certCSK2 = new byte[600];
                RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
                string _hexdataXml2 = "";
                string[] parameters = new string[] { };
                // The command byte defaults to 0x72, and the IDT_DEVICE_VP5300 device type uses
                // 0xAA instead. The sub-command is 0x20 either way.
                string hexCmdG1 = "72";
                if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP5300)
                {
                    hexCmdG1 = "AA";
                }
                // createCommandString combines the empty parameter list with the command and
                // sub-command pair into a hex string in _hexdataXml2. Its bool result is not
                // examined.
                bool success = ralrinor.createCommandString(parameters, hexCmdG1, "20", ref _hexdataXml2);

                // The reply comes back through the response ref with a timeout of 20. The checks
                // below read its length and bytes 1, 3, 5 and 6.
                rtnCode = IDTechSDK.IDTechComm.sendCommand(Common.getByteArray(_hexdataXml2), ref response, true, 20, "");
                // A reply shorter than 20 bytes, or one with a non-zero byte 1, counts as a
                // rejection. Because || short-circuits, byte 1 is read only once the reply is at
                // least 20 bytes long.
                if (response.Length < 20 || response[1] != 0)
                {
                    // Only replies of exactly 10, 16 or 20 bytes are read for an error code. The
                    // code takes byte 1 as the high byte and byte 3 as the low byte, so bytes 0x01
                    // and 0x0A give 0x010A (266). When byte 3 is zero, the SDK's own return code
                    // is kept.
                    if (response.Length == 10 || response.Length == 16 || response.Length == 20)
                    {
                        if (response[3] != 0)
                            rtnCode = (RETURN_CODE)((int)response[1] << 8) + response[3];
                    }
                    // A rejected reply can still arrive with GOOD from the SDK. Forcing DO_FAIL
                    // means this early return cannot report success without a certificate.
                    if (rtnCode == RETURN_CODE.RETURN_CODE_GOOD)
                        rtnCode = RETURN_CODE.RETURN_CODE_DO_FAIL;
                    return rtnCode;
                }
                // The certificate length is little-endian in bytes 5 and 6: bytes 0x58 and 0x02
                // give 0x58 + 2*256 = 600. The data is copied from offset 9, so a 600-byte
                // certificate needs a reply of at least 609 bytes or Array.Copy throws.
                certCSK = new byte[response[5] + (response[6] * 256)];
                Array.Copy(response, 9, certCSK, 0, certCSK.Length);
                #endregion
            }
            else
            {
                // On the VIVOPAY path the request is command 0x72, sub-command 0x20, no payload
                // (tran is null) and timeout 20. The final true flag is passed through unchanged.
                rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("72")[0], Common.getByteArray("20")[0], tran, ref certCSK, timeout, true);
            }
            return rtnCode;
        }
        #endregion GetDeviceCert

        #region GetDeviceCert2
        /// <summary>
        /// Get Device Cert from device
        /// </summary>
        public static RETURN_CODE GetDeviceCert2(ref byte[] certCSK, ref byte[] certCEK)
        {
            byte[] tran = null;
            int timeout = 20;
            RETURN_CODE rtnCode = RETURN_CODE.RETURN_CODE_GOOD;
            byte[] response = new byte[4000];
            DEVICE_PROTOCOL_Types devicetype = IDT_Device.getProtocolType();
            IDT_DEVICE_Types mydevice = IDT_Device.getDeviceType();
            // condition selects the parsing path. 1 means the VIVOPAY protocol, 2 means the
            // standard transparent protocol on IDT_DEVICE_PX7, and 0 covers every other
            // combination.
            int condition = 0;
            if (devicetype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                condition = 1;
            }
            else if (devicetype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_STANDARD_TRANSPARENT && mydevice == IDT_DEVICE_Types.IDT_DEVICE_PX7)
            {
                condition = 2;
            }
            switch (condition)
            {
                    case 0:
                    // Case 0 sends 0x72/0x20 through device_sendVivoCommandP2_ext and pulls both
                    // certificates out of the single reply written into response.
                    rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("72")[0], Common.getByteArray("20")[0], tran, ref response, timeout, true);
                    string datahex = (Common.getHexStringFromBytes(response)).ToUpper();
                    int responseLength = response.Length;
                    // certCSK starts as a copy of the whole reply. When neither layout below
                    // applies (no marker and a reply of 10 bytes or fewer), the caller receives
                    // that raw reply and certCEK is left as it was.
                    certCSK = new byte[responseLength];
                    Array.Copy(response, 0, certCSK, 0, response.Length);
                    // A reply whose hex form contains the fixed marker string is parsed like
                    // GetDeviceCert: length from bytes 5 and 6, data from offset 9. certCEK is not
                    // written on this path.
                    if (datahex.Contains("7230821166"))
                    {
                        certCSK = new byte[response[5] + (response[6] * 256)];
                        Array.Copy(response, 9, certCSK, 0, certCSK.Length);
                    }
                    else if (responseLength > 10)
                    {
                        string s = Common.getHexStringFromBytes(response);
                        int responseLen = response.Length;
                        // Otherwise the CSK length is read little-endian from bytes 5 and 6 and
                        // its data is copied from offset 9. Any bytes after it are read as the CEK
                        // block.
                        certCSK = new byte[response[5] + (response[6] * 256)];
                        int icertCSK = certCSK.Length;
                        Array.Copy(response, 9, certCSK, 0, certCSK.Length);
                        string certCsk = Common.getHexStringFromBytes(certCSK);
                        // first is the index just past the CSK data. A 600-byte CSK gives first =
                        // 609.
                        int first = icertCSK + 9;
                        // A CEK is extracted only when the reply continues past the CSK. If it
                        // ends exactly there, certCEK stays as the caller passed it.
                        if (responseLen > first)
                        {
                            String first01 = response[first].ToString();
                            String first02 = response[first + 1].ToString();
                            // The CEK length uses byte first+3 as the low byte and byte first as
                            // the high byte, and the data starts five bytes after first. With
                            // first = 609 the length comes from bytes 612 and 609 and copying
                            // starts at 614.
                            certCEK = new byte[response[first + 3] + (response[first] * 256)];
                            Array.Copy(response, first + 5, certCEK, 0, certCEK.Length);
                            String str_certCEK = Common.getHexStringFromBytes(certCEK);
                        }
                    }
                    break;
                case 1:
                    {
                        // Case 1, reached under VIVOPAY, builds the frame and sends it raw through
                        // IDTechComm.sendCommand instead of the SDK's VIVOPAY helper. rtnCode is
                        // replaced by that send.
                        rtnCode = RETURN_CODE.RETURN_CODE_DO_FAIL;
                        byte[] certCEK2 = new byte[0];
                        byte[] certCSK2 = new byte[0];
                        RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
                        string _hexdataXml2 = "";
                        string[] parameters = new string[] { };
                        // This uses the same command choice as GetDeviceCert: 0xAA for
                        // IDT_DEVICE_VP5300 and 0x72 otherwise, with sub-command 0x20. Both
                        // branches keep a timeout of 20.
                        if (mydevice == IDT_DEVICE_Types.IDT_DEVICE_VP5300)
                        {
                            bool success = ralrinor.createCommandString(parameters, "AA", "20", ref _hexdataXml2);
                            timeout = 20;
                        }
                        else
                        {
                            bool success = ralrinor.createCommandString(parameters, "72", "20", ref _hexdataXml2);
                        }
                        rtnCode = IDTechSDK.IDTechComm.sendCommand(Common.getByteArray(_hexdataXml2), ref response, true, timeout, "");
                        // The failure test here uses a 10-byte minimum. The error code is composed
                        // from bytes 1 and 3 exactly as in GetDeviceCert, and a GOOD result is
                        // still turned into DO_FAIL before returning.
                        if (response[1] != 0 || response.Length < 10)
                        {
                            if (response.Length == 10 || response.Length == 16 || response.Length == 20)
                            {
                                if (response[3] != 0)
                                    rtnCode = (RETURN_CODE)((int)response[1] << 8) + response[3];
                            }
                            if (rtnCode == RETURN_CODE.RETURN_CODE_GOOD)
                                rtnCode = RETURN_CODE.RETURN_CODE_DO_FAIL;
                            return rtnCode;
                        }
                        // Both device branches parse the same layout. The CEK length is
                        // little-endian at bytes 5 and 6, with data from offset 11. The CSK length
                        // then sits at bytes 8+L and 9+L, with data from 11+L. For L = 600, the
                        // CSK length comes from bytes 608 and 609 and its data starts at 611.
                        if (mydevice == IDT_DEVICE_Types.IDT_DEVICE_VP5300)
                        {
                            certCEK = new byte[response[5] + (response[6] * 256)];
                            certCSK = new byte[response[8 + certCEK.Length] + (response[9 + certCEK.Length] * 256)];
                            Array.Copy(response, 11, certCEK, 0, certCEK.Length);
                            Array.Copy(response, 11 + certCEK.Length, certCSK, 0, certCSK.Length);
                        }
                        else
                        {
                            certCEK = new byte[response[5] + (response[6] * 256)];
                            certCSK = new byte[response[8 + certCEK.Length] + (response[9 + certCEK.Length] * 256)];
                            Array.Copy(response, 11, certCEK, 0, certCEK.Length);
                            Array.Copy(response, 11 + certCEK.Length, certCSK, 0, certCSK.Length);
                        }

                    }
                    break;
                // Case 2 sends nothing: the method returns the initial GOOD with certCSK and
                // certCEK unchanged.
                case 2:
                    break;
                    
            }
            return rtnCode;
        }
        #endregion GetDeviceCert2

        #region GetDeviceCertReturnResponse
        /// <summary>
        /// Get Device Cert from device
        /// </summary>
        public static RETURN_CODE GetDeviceCertReturnResponse(ref byte[] certCSK, ref byte[] deviceResponse)
        {
            // This works like GetDeviceCert, with two differences. The raw reply is handed back
            // through deviceResponse on the non-VIVOPAY path, and the command byte is always 0x72,
            // with no IDT_DEVICE_VP5300 switch.
            RETURN_CODE rtnCode = RETURN_CODE.RETURN_CODE_GOOD;
            byte[] commandData = new byte[0];
            byte[] tran = null;
            int timeout = 20;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                #region Pax
                rtnCode = RETURN_CODE.RETURN_CODE_DO_FAIL;
                
                byte[] certCEK = new byte[600];
                byte[] certCSK2 = new byte[600];
                RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
                string _hexdataXml2 = "";
                string[] parameters = new string[] { };
                bool success = ralrinor.createCommandString(parameters, "72", "20", ref _hexdataXml2);

                // The caller's deviceResponse is the receive buffer. After this call it holds the
                // device reply whether the reply is accepted or rejected below.
                rtnCode = IDTechSDK.IDTechComm.sendCommand(Common.getByteArray(_hexdataXml2), ref deviceResponse, true, 20, "");
                // The rejection rules match GetDeviceCert: under 20 bytes or a non-zero byte 1
                // fails, an error code comes from bytes 1 and 3 only for 10-, 16- or 20-byte
                // replies, and GOOD becomes DO_FAIL.
                if (deviceResponse.Length < 20 || deviceResponse[1] != 0)
                {
                    if (deviceResponse.Length == 10 || deviceResponse.Length == 16 || deviceResponse.Length == 20)
                    {
                        if (deviceResponse[3] != 0)
                            rtnCode = (RETURN_CODE)((int)deviceResponse[1] << 8) + deviceResponse[3];
                    }
                    if (rtnCode == RETURN_CODE.RETURN_CODE_GOOD)
                        rtnCode = RETURN_CODE.RETURN_CODE_DO_FAIL;
                    return rtnCode;
                }
                // The CSK is taken from the same reply the caller now holds: little-endian length
                // in bytes 5 and 6, data from offset 9.
                certCSK = new byte[deviceResponse[5] + (deviceResponse[6] * 256)];
                Array.Copy(deviceResponse, 9, certCSK, 0, certCSK.Length);
                #endregion
            }
            else
            {
                // Under VIVOPAY only certCSK is written, and deviceResponse keeps whatever the
                // caller passed in.
                rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("72")[0], Common.getByteArray("20")[0], tran, ref certCSK, timeout, true);
            }
            return rtnCode;
        }
        #endregion GetDeviceCertReturnResponse

        #region SecureMFG

        #region SMFG_SetCRL
        /// <summary>
        /// Send Set CRL CMD
        /// </summary>
        public static RETURN_CODE SMFG_SetCRL(string[] ArrayString, ref string strResponse)
        {

            // dataTosign here is only a local packing buffer and is not signed. The CRL data is
            // sent unsigned as the command payload.
            string dataTosign = "";
            byte[] response = null;
            byte[] tran = null;
            int timeout = 30;
            RETURN_CODE rtnCode = RETURN_CODE.RETURN_CODE_GOOD;

            // Non-VIVOPAY protocols return SetCRLNotSupported without writing strResponse.
            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                rtnCode = RETURN_CODE.SetCRLNotSupported;
            }
            else
            {

                // ArrayString[0] carries the file content and must be non-empty. The whole array,
                // not just the first element, is packed by create_IDGCommandString.
                if (String.IsNullOrEmpty(ArrayString[0]))
                {
                    strResponse = "fileContent Must be set";
                    return RETURN_CODE.EMV_PARAMETERS_ERROR;
                }

                // If packing fails, strResponse keeps whatever message the helper wrote and the
                // method returns EMV_PARAMETERS_ERROR.
                if (!new RALRINORUtility.CommandHelper().create_IDGCommandString(ArrayString, ref dataTosign, ref strResponse))
                {
                    return RETURN_CODE.EMV_PARAMETERS_ERROR;
                }
                tran = Common.getByteArray(dataTosign);

                // The payload is sent as command 0x57, sub-command 0x7F with a timeout of 30. Only
                // the return code is used, and the reply buffer is not read.
                rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("57")[0], Common.getByteArray("7F")[0], tran, ref response, timeout, true);

                if (rtnCode == RETURN_CODE.RETURN_CODE_GOOD)
                {
                    strResponse = "SetCRL Successful";
                }
                else
                {
                    // The failure text adds the SDK's readable error string for the code, so the
                    // caller gets both the outcome and the reason in strResponse.
                    strResponse = "SetCRL Failed. Result Code: " + IDTechSDK.errorCode.getErrorString(rtnCode) + "\r\n";
                }
            }

            return rtnCode;
        }
        #endregion

        #region SMFG_RemoveCRL
        /// <summary>
        /// The flow is identical to SMFG_SetCRL, with sub-command 0xEF in place of 0x7F and its own
        /// not-supported code and messages.
        /// </summary>
        public static RETURN_CODE SMFG_RemoveCRL(string[] ArrayString, ref string strResponse)
        {

            string dataTosign = "";
            byte[] response = null;
            byte[] tran = null;
            int timeout = 30;
            RETURN_CODE rtnCode = RETURN_CODE.RETURN_CODE_GOOD;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                rtnCode = RETURN_CODE.RemoveCRLNotSupported;
            }
            else
            {

                if (String.IsNullOrEmpty(ArrayString[0]))
                {
                    strResponse = "fileContent Must be set";
                    return RETURN_CODE.EMV_PARAMETERS_ERROR;
                }

                if (!new RALRINORUtility.CommandHelper().create_IDGCommandString(ArrayString, ref dataTosign, ref strResponse))
                {
                    return RETURN_CODE.EMV_PARAMETERS_ERROR;
                }
                tran = Common.getByteArray(dataTosign);

                // This sends command 0x57, sub-command 0xEF with a timeout of 30. As with SetCRL,
                // only the return code decides the message.
                rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("57")[0], Common.getByteArray("EF")[0], tran, ref response, timeout, true);

                if (rtnCode == RETURN_CODE.RETURN_CODE_GOOD)
                {
                    strResponse = "RemoveCRL Successful";
                }
                else
                {
                    strResponse = "RemoveCRL Failed. Result Code: " + IDTechSDK.errorCode.getErrorString(rtnCode) + "\r\n";
                }
            }

            return rtnCode;
        }
        #endregion
        #region Nonce Command
        /**
         * Get device nonce
         */
        public static RETURN_CODE GetDeviceNonce(string _serialnum, ref byte[] devicenonce)
        {
            byte[] tran = new byte[0];
            byte[] response = new byte[0];
            int timeout = 20;

            RETURN_CODE rtnCode;
            // Non-VIVOPAY: the request is the NOT_PERMITTED status constant followed by the serial
            // number. The combined string goes through ASCIItoHex and then to bytes, and
            // device_getNonce writes the nonce into devicenonce.
            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                byte[] byteValue = new byte[2];

                #region Non-Vivopay

                string stringValue = Common.hexStringToString(_serialnum);
                byteValue = Common.getByteArray(StringHelper.ASCIItoHex(Constants.InputReq.MSG_STATUS.NOT_PERMITTED + _serialnum));

                rtnCode = IDT_Device.sharedController.device_getNonce(byteValue, ref devicenonce);
                #endregion

            }
            else
            {
                // VIVOPAY: command 0x72, sub-command 0x23, empty payload, timeout 20. The last
                // argument is false here, while GetDeviceNonceSpectrumPro passes true.
                rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("72")[0], Common.getByteArray("23")[0], tran, ref devicenonce, timeout, false);
            }
            return rtnCode;
        }
        #endregion Nonce Command

        #region SpectrumPro

        #region SpectrumPro_GetDeviceNonce
        /// <summary>
        /// This matches GetDeviceNonce except that the VIVOPAY call passes true as its last
        /// argument. The 60-byte byteValue allocation is replaced before use.
        /// </summary>
        public static RETURN_CODE GetDeviceNonceSpectrumPro(string _serialnum, ref byte[] devicenonce)
        {
            byte[] tran = new byte[0];
            byte[] response = new byte[0];
            int timeout = 20;

            RETURN_CODE rtnCode;
            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                byte[] byteValue = new byte[60];

                #region Non-Vivopay

                string stringValue = Common.hexStringToString(_serialnum);
                byteValue = Common.getByteArray(StringHelper.ASCIItoHex(Constants.InputReq.MSG_STATUS.NOT_PERMITTED + _serialnum));

                rtnCode = IDT_Device.sharedController.device_getNonce(byteValue, ref devicenonce);
                #endregion

            }
            else
            {
                rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("72")[0], Common.getByteArray("23")[0], tran, ref devicenonce, timeout, true);
            }
            return rtnCode;
        }
        #endregion SpectrumPro_GetDeviceNonce

        #endregion SpectrumPro

        #region IDG

        #region SMFG_GetDeviceNonceIDG
        /// <summary>
        /// This always takes the VIVOPAY path whatever the current protocol: command 0x72,
        /// sub-command 0x23, empty payload, timeout 20. _serialnum is not used.
        /// </summary>
        public static RETURN_CODE SMFG_GetDeviceNonceIDG(string _serialnum, ref byte[] devicenonce)
        {
            byte[] tran = new byte[0];
            byte[] response = new byte[0];
            int timeout = 20;

            RETURN_CODE rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("72")[0], Common.getByteArray("23")[0], tran, ref devicenonce, timeout, true);
            return rtnCode;
        }

        #endregion SMFG_GetDeviceNonce

        #region SMFG_GetDeviceNonceNGA
        /// <summary>
        /// This always uses device_getNonce, whatever the protocol, with the same serial-based
        /// request as GetDeviceNonce's non-VIVOPAY branch.
        /// </summary>
        public static RETURN_CODE SMFG_GetDeviceNonceNGA(string _serialnum, ref byte[] devicenonce)
        {
            byte[] tran = new byte[0];
            byte[] response = new byte[0];

            byte[] byteValue = new byte[60];

            string stringValue = Common.hexStringToString(_serialnum);
            byteValue = Common.getByteArray(StringHelper.ASCIItoHex(Constants.InputReq.MSG_STATUS.NOT_PERMITTED + _serialnum));

            RETURN_CODE  rtnCode = IDT_Device.sharedController.device_getNonce(byteValue, ref devicenonce);
            return rtnCode;

        }
        #endregion SMFG_GetDeviceNonceNGA

        #region SMFG_SendCommandNonce

        /**
         * SendCommandNoce
         * Reserve for future commands that required First Identifer
         */
        public static RETURN_CODE SMFG_SendCommandUsingNonce(byte[] commandbyte, byte[] subcommandbyte, byte[] noncebyte, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            // This works like SMFG_SendCommandNonce, except the caller supplies the nonce in
            // noncebyte, so no round trip is made to read one.
            byte[] response = null;
            byte[] tran = null;
            int timeout = 20000;

            #region Check if supported
            // Non-VIVOPAY protocols return before signing, and the ref strings are left unchanged.
            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                return RETURN_CODE.SendCommandUsingNonceFailed;
            }
            #endregion

            #region Construct DataSigning 
            String noncebyteStr = Common.getHexStringFromBytes(noncebyte).ToUpper();
            String serialNumStr = StringHelper.ASCIItoHex(serialnum);
            String commandStr = Common.getHexStringFromBytes(commandbyte);
            String subCommandStr = Common.getHexStringFromBytes(subcommandbyte);
            // The signed string is the uppercased nonce hex, then the serial hex, then the command
            // hex, the sub-command hex and fileContent. C# string concatenation treats a null
            // fileContent as empty, so in that case the string ends at the sub-command.
            dataTosign = noncebyteStr + serialNumStr + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + fileContent;
       
            #endregion

            #region Call Sign API
            // pki_SecureMFG puts the signature in signdata as a hex string. Only an empty signdata
            // stops the method here, and the signing return code is then replaced by the device
            // call's result.
            RETURN_CODE rtnCode = pki_SecureMFG(Common.getByteArray(dataTosign), serialnum, ref signdata, ref strResponse);
            if (String.IsNullOrEmpty(signdata))
            {
                strResponse = "Failed to get SignMFGCmd";
                return RETURN_CODE.RESPONSE_INVALID_SIGNATURE;
            }
            #endregion

            #region Construct Tran

            string[] parameters = null;

            // The device payload is the signature alone when there is no file content, or the file
            // content followed by the signature. The nonce and serial are part of what was signed
            // but are not sent.
            if (String.IsNullOrEmpty(fileContent))
            {
                parameters = new string[]
              {
                    signdata

              };
            }
            else
            {
                parameters = new string[]
               {
                    fileContent,
                    signdata

               };
            }

            string hexdataXml = "";
            // create_IDGCommandString packs the parameter list into one hex string. If that fails,
            // strResponse carries its message and nothing is sent.
            if (!new RALRINORUtility.CommandHelper().create_IDGCommandString(parameters, ref hexdataXml, ref strResponse))
            {
                return RETURN_CODE.EMV_PARAMETERS_ERROR;
            }
            #endregion

            #region   Call IDG UpdateCert  API
            tran = Common.getByteArray(hexdataXml);
            // Only the first byte of each command array reaches the device, while every byte of
            // both arrays went into the signed string. The timeout passed is 20000, and the last
            // flag is false.
            rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(commandStr)[0], Common.getByteArray(subCommandStr)[0], tran, ref response, timeout, false);
            #endregion

            return rtnCode;
        }
        /**
         * SendCommandNoce
         * Use this for most of the current Command implementation
         */
        public static RETURN_CODE SMFG_SendCommandNonce(byte[] commandbyte, byte[] subcommandbyte, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            byte[] response = null;
            byte[] tran = null;
            int timeout = 20000;


            #region Get Non idx from UI
            RETURN_CODE rtnCode;
            byte[] devicenonce = null;
            // A fresh nonce is read from the device first. Any non-GOOD result is returned
            // unchanged, with nothing signed and the ref strings untouched.
            rtnCode = SMFG.GetDeviceNonce(serialnum, ref devicenonce);
            if (rtnCode != RETURN_CODE.RETURN_CODE_GOOD)
            {
                return rtnCode;
            }
            #endregion

            #region Check if supported
            // The protocol check runs after the nonce read, so a non-VIVOPAY caller gets
            // SendCommandNonceFailed only once GetDeviceNonce has succeeded.
            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                return RETURN_CODE.SendCommandNonceFailed;
            }
            #endregion

            #region Construct DataSigning 

            // Uppercasing the nonce hex keeps the signed string's letter case consistent no matter
            // how the nonce bytes render.
            String noncebyteStr = Common.getHexStringFromBytes(devicenonce).ToUpper();
            String serialNumStr = StringHelper.ASCIItoHex(serialnum);
            String commandStr = Common.getHexStringFromBytes(commandbyte);
            String subCommandStr = Common.getHexStringFromBytes(subcommandbyte);
            // Both branches give the same layout: nonce, serial hex, command, sub-command, then
            // fileContent when present. The signing service and the device therefore see matching
            // data only if fileContent is already a hex string.
            if (String.IsNullOrEmpty(fileContent))
            {
                dataTosign = noncebyteStr + serialNumStr + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte);
            }
            else
            {
                dataTosign = noncebyteStr + serialNumStr + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + fileContent;
            }

            #endregion

            #region Call Sign API
            // dataTosign is converted back to bytes for signing. The ref dataTosign keeps the hex
            // form for the caller to display.
            rtnCode = pki_SecureMFG(Common.getByteArray(dataTosign), serialnum, ref signdata, ref strResponse);
            if (String.IsNullOrEmpty(signdata))
            {
                strResponse = "Failed to get SignMFGCmd";
                return RETURN_CODE.RESPONSE_INVALID_SIGNATURE;
            }
            #endregion

            #region Construct Tran
            string[] parameters = null;

            // The device receives the file content followed by the signature, or the signature
            // alone. It must rebuild the signed string from its own nonce and serial.
            if (String.IsNullOrEmpty(fileContent))
            {
                parameters = new string[]
              {
                    signdata

              };
            }
            else
            {
                parameters = new string[]
               {
                    fileContent,
                    signdata

               };
            }

            string hexdataXml = "";
            if (!new RALRINORUtility.CommandHelper().create_IDGCommandString(parameters, ref hexdataXml, ref strResponse))
            {
                return RETURN_CODE.EMV_PARAMETERS_ERROR;
            }
            #endregion

            #region   Call IDG UpdateCert  API
            tran = Common.getByteArray(hexdataXml);

            // This is sent with timeout 20000 and a false last flag. The returned code is the
            // device call's result, and response is not read.
            rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(commandStr)[0], Common.getByteArray(subCommandStr)[0], tran, ref response, timeout, false);
            #endregion

            return rtnCode;
        }
        #endregion SMFG_SendCommandNonce

        #region SendCommandTimestamp
        /**
        * SendCommandTimestamp
        * Use this for most of the current Command implementation
        */
        public static RETURN_CODE SMFG_SendCommandTimestamp(byte[] commandbyte, byte[] subcommandbyte, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            // The timeout is 20 here, compared with 20000 in the nonce senders. It is passed to
            // the device call unchanged.
            byte[] response = null;
            byte[] tran = null;
            int timeout = 20;


            #region Check if supported
            // Unsupported protocols return before any timestamp or signature is produced.
            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                return RETURN_CODE.SendCommandTimestampFailed;
            }
            #endregion

            #region Get from and to timestamps
            // The validity window runs from the current UTC time to seven days later. Each end is
            // formatted by Utility.getStringTimeStamp, and the two are joined with the from value
            // first.
            string fromTimeStamp = Utility.getStringTimeStamp(DateTime.UtcNow);
            string toTimeStamp = Utility.getStringTimeStamp(System.DateTime.UtcNow.AddDays(7));
            string _myTimeStamp = fromTimeStamp + toTimeStamp;

            string commandStr = Common.getHexStringFromBytes(commandbyte);
            string subCommandStr = Common.getHexStringFromBytes(subcommandbyte);
            // The signed string is the command hex, the sub-command hex, the window and
            // fileContent. It holds no nonce and no serial, although the serial still reaches the
            // signing service through the request header.
            dataTosign = Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + _myTimeStamp + fileContent;

            #endregion

            #region Call Sign API
            RETURN_CODE rtnCode = pki_SecureMFG(Common.getByteArray(dataTosign), serialnum, ref signdata, ref strResponse);
            if (String.IsNullOrEmpty(signdata))
            {
                strResponse = "Failed to get SignMFGCmd";
                return RETURN_CODE.RESPONSE_INVALID_SIGNATURE;
            }
            #endregion

            #region Construct Tran
            string[] parameters = null;

            // The payload always starts with the window, followed by the optional file content and
            // then the signature. The device checks the signature against the same window it
            // receives.
            if (String.IsNullOrEmpty(fileContent))
            {
                parameters = new string[]
              {
                    _myTimeStamp,
                    signdata

              };
            }
            else
            {
                parameters = new string[]
               {
                    _myTimeStamp,
                    fileContent,
                    signdata

               };
            }

            string hexdataXml = "";
            if (!new RALRINORUtility.CommandHelper().create_IDGCommandString(parameters, ref hexdataXml, ref strResponse))
            {
                return RETURN_CODE.EMV_PARAMETERS_ERROR;
            }
            #endregion

            #region   Call IDG UpdateCert  API
            tran = Common.getByteArray(hexdataXml);

            // Unlike the nonce senders, the last flag passed here is true.
            rtnCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(commandStr)[0], Common.getByteArray(subCommandStr)[0], tran, ref response, timeout, true);
            #endregion
            return rtnCode;
        }
        #endregion SendDeviceCommandTimestamp
        #endregion
        #endregion

        #region IDG Commands
        #region (0x44-0x01) - MASTER RESET

        /// <summary>
        /// Under VIVOPAY this runs the nonce flow with command 0x44, sub-command 0x01. Any other
        /// protocol returns MasterResetFailed without touching the ref strings.
        /// </summary>
        public static RETURN_CODE MasterReset(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            DEVICE_PROTOCOL_Types devicetype = IDT_Device.getProtocolType();
            RETURN_CODE rtnCode = RETURN_CODE.MasterResetFailed;
            if (devicetype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                #region ID_G
                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x44;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x01;
                rtnCode = SMFG_SendCommandNonce(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);

                #endregion

            }
            return rtnCode;
        }
        #endregion
        #region MasterResetNGA - (0x44-0x01) - MASTER RESET
        /// <summary>
        /// NGA variant. It builds the master-reset frame with RALRINOR helpers, gets it signed
        /// through PKIWeb.API with isTest passed through, and sends the signed frame raw. A
        /// non-VIVOPAY protocol returns DO_FAIL.
        /// </summary>
        public static RETURN_CODE MasterResetNGA(bool isTest, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            DEVICE_PROTOCOL_Types devicetype = IDT_Device.getProtocolType();
            IDT_DEVICE_Types mydevice = IDT_Device.getDeviceType();
            // The subsystem id goes into both the frame that is signed and the frame that is sent.
            // It is the VP3300_ACA constant unless the device type is IDT_DEVICE_VP5300.
            String _subSystemId = Constants.InputReq.SYSTEM_ID.VP3300_ACA;
            if (mydevice == IDT_DEVICE_Types.IDT_DEVICE_VP5300)
            {
                _subSystemId = Constants.InputReq.SYSTEM_ID.VP5300;
            }
            RETURN_CODE rtnCode = RETURN_CODE.RETURN_CODE_DO_FAIL;
            if (devicetype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                #region ID_G
              
                RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
                string hex01 = Constants.InputReq.COMMAND.CMD_MASTERRESET;
                byte[] devicenonce = new byte[0];
               
                // The nonce comes from the NGA path, device_getNonce, regardless of protocol. On
                // failure, that code is returned with strResponse, dataTosign and signdata
                // unchanged.
                rtnCode = SMFG_GetDeviceNonceNGA(serialnum, ref devicenonce);
                if (rtnCode != RETURN_CODE.RETURN_CODE_GOOD)
                {

                }
                else
                {
                    String noncebyteStr = Common.getHexStringFromBytes(devicenonce).ToUpper();

                    strResponse = "";

                    string[] parameters = new string[]
                    {
                    hex01
                    };

                    string hexDataXml2 = "";
                    // createSignCommandString wraps CMD_MASTERRESET in a sign-command frame for
                    // the chosen subsystem. The signed string is the nonce hex, then the serial
                    // hex, then that frame, all uppercased.
                    bool success2 = ralrinor.createSignCommandString(parameters, _subSystemId, Constants.InputReq.COMMAND.CMD_SIGN_MASTERRESET, ref hexDataXml2);

                    String serialNumStr = RALRINORUtility.StringHelper.ASCIItoHex(serialnum);
                    dataTosign = noncebyteStr + serialNumStr + hexDataXml2;
                    dataTosign = dataTosign.ToUpper();
                    byte[] tran = Common.getByteArray(dataTosign);
                    // strResponse builds up a readable log: the data to sign, then the signing
                    // result, then the frame that was sent.
                    strResponse += ("GetDataTosign: \r");
                    strResponse += (">> " + dataTosign + "\r\n");

                    String signResult = "";
                    // The signature stays in the local signResult and is not copied into the
                    // signdata ref.
                    rtnCode = PKIWeb.API.pki_SignMFGCommand_NGA(isTest, serialnum, tran, ref signResult);
                    strResponse += ("\rRunPKICommand: Success\r");
                    strResponse += (signResult + "\r\n");
                    if (rtnCode != RETURN_CODE.RETURN_CODE_GOOD)
                    {
                        strResponse += ("\rRunPKICommand: FAIL\r");
                    }
                    else
                    {
                        #region Send signed MasterReset command

                        string hexData = "";
                        // The same parameter list and command id are rebuilt with the signature
                        // attached. This signed frame, without the nonce or serial prefix, is what
                        // the device receives.
                        bool success = ralrinor.createSignCommandStringWithSignData(parameters, _subSystemId, Constants.InputReq.COMMAND.CMD_SIGN_MASTERRESET, ref hexData, signResult);

                        byte[] response = new byte[2048];
                        byte[] tran2 = new byte[1024];

                        byte[] tran3 = Common.getByteArray(hexData);

                        // tTimeout stays 20 for every device type; the IDT_DEVICE_VP5300 branch
                        // sets the same value.
                        int tTimeout = 20;
                        strResponse += ("\rSendCommand: \r");
                        strResponse += (hexData + "\r\n");
                        if (devicetype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
                        {
                            if (mydevice == IDT_DEVICE_Types.IDT_DEVICE_VP5300)
                            {
                                tTimeout = 20;
                            }
                        }

                            rtnCode = IDTechSDK.IDTechComm.sendCommand(tran3, ref response, true, tTimeout, "");

                        // From here strResponse is replaced by the reply hex, which drops the log
                        // built above. On failure the error text is appended after the hex.
                        strResponse = Common.getHexStringFromBytes(response);
                        // The rejection rules match GetDeviceCert: under 20 bytes or a non-zero
                        // byte 1 fails, and a 10-, 16- or 20-byte reply with a non-zero byte 3
                        // supplies the error code.
                        if (response.Length < 20 || response[1] != 0)
                        {
                            if (response.Length == 10 || response.Length == 16 || response.Length == 20)
                            {
                                if (response[3] != 0)
                                    rtnCode = (RETURN_CODE)((int)response[1] << 8) + response[3];
                            }
                            strResponse += "MasterReset: " + "\r\n";
                            strResponse += string.Format("Error Code: {0} ({0:X4})", (UInt16)(rtnCode)) + "\r\n";
                            strResponse += "\r\n";
                            strResponse += "Informative Error String: " + IDTechSDK.errorCode.getErrorString(rtnCode) + "\r\n";
                            return rtnCode;
                        }
                        if (response[1] != 0 || response.Length < 10)
                        {
                            if (response.Length == 10 || response.Length == 16 || response.Length == 20)
                            {
                                if (response[3] != 0)
                                    rtnCode = (RETURN_CODE)((int)response[1] << 8) + response[3];
                            }
                            strResponse = "MasterReset: " + "\r\n";
                            strResponse += string.Format("Error Code: {0} ({0:X4})", (UInt16)(rtnCode)) + "\r\n";
                            strResponse += "\r\n";
                            strResponse += "Informative Error String: " + IDTechSDK.errorCode.getErrorString(rtnCode) + "\r\n";
                            return RETURN_CODE.RESPONSE_LENGTH_INVALID;
                        }
                        // Once the reply passes the checks, GOOD is returned even if sendCommand
                        // itself returned something else.
                        return RETURN_CODE.RETURN_CODE_GOOD;

                        #endregion
                    }
                }

                #endregion
            }
            return rtnCode;
        }


        #endregion

        #region (0x51-0x01) - UpdateCertAndSRED
        /// <summary>
        /// This runs the nonce flow with command 0x51, sub-command 0x01. Non-VIVOPAY protocols get
        /// UpdateCertAndSREDFailed.
        /// </summary>
        public static RETURN_CODE SetUTCNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rtnCode;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                rtnCode = RETURN_CODE.UpdateCertAndSREDFailed;
            }
            else
            {

                #region ID_G
                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x51;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x01;
                rtnCode = SMFG_SendCommandNonce(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);

                #endregion
            }
            return rtnCode;
        }
        #endregion

        #region (0x44-0x02) - LOAD CERTIFICATE
        /// <summary>
        /// Under VIVOPAY this runs the nonce flow with command 0x44, sub-command 0x02, with
        /// fileContent signed and sent. Otherwise it returns LoadCertificateFailed.
        /// </summary>
        public static RETURN_CODE LoadCertificateNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rtnCode = RETURN_CODE.LoadCertificateFailed;

            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x44;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x02;
                rtnCode = SMFG_SendCommandNonce(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return rtnCode;
        }

        #endregion

        #region (0x45-0x03) - DELETE CERT NonceType
        /// <summary>
        /// This runs the nonce flow with command 0x45, sub-command 0x03. Non-VIVOPAY protocols get
        /// DeleteCertFailed.
        /// </summary>
        public static RETURN_CODE DeleteCertNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {

            RETURN_CODE rtnCode;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                rtnCode = RETURN_CODE.DeleteCertFailed;
            }
            else
            {
                #region ID_G
                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x45;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x03;
                rtnCode = SMFG_SendCommandNonce(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);

                #endregion
            }
            return rtnCode;
        }
        #endregion

        #region (0x51-0x05) - SetCRLNonce

        /// <summary>
        /// This runs the nonce flow with command 0x51, sub-command 0x05. Non-VIVOPAY protocols get
        /// SetCRLFailed.
        /// </summary>
        public static RETURN_CODE SetCRLNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rtnCode;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                rtnCode = RETURN_CODE.SetCRLFailed;
            }
            else
            {
                #region ID_G
                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x51;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x05;
                rtnCode = SMFG_SendCommandNonce(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);

                #endregion
            }
            return rtnCode;
        }
        #endregion

        #region (0x44-0x03) - Delete All Certificates

        /// <summary>
        /// This has two different paths. Non-VIVOPAY builds, signs and sends a RALRINOR
        /// sign-command frame itself. VIVOPAY uses the generic nonce flow with command 0x45,
        /// sub-command 0x05.
        /// </summary>
        public static RETURN_CODE DeleteKeys(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rtnCode;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();

                byte[] devicenonce = null;

                // The nonce is read first. A failure returns that code before anything is signed
                // or sent.
                rtnCode = GetDeviceNonce(serialnum, ref devicenonce);
                if (rtnCode != RETURN_CODE.RETURN_CODE_GOOD)
                {
                    return rtnCode;
                }

                String noncebyteStr = Common.getHexStringFromBytes(devicenonce).ToUpper();

                string[] parameters = null;

                // A null parameter list is passed and the frame is written into the dataTosign
                // ref. It is then prefixed with the nonce hex and serial hex and uppercased, so
                // the caller sees the exact string that was signed.
                bool success2 = ralrinor.createSignCommandString(parameters, Constants.InputReq.SYSTEM_ID.VP3300, Constants.InputReq.COMMAND.CMD_SIGN_DELETEKEYS, ref dataTosign);

                String serialNumStr = RALRINORUtility.StringHelper.ASCIItoHex(serialnum);
                dataTosign = noncebyteStr + serialNumStr + dataTosign;
                dataTosign = dataTosign.ToUpper();
                byte[] tran = Common.getByteArray(dataTosign);

                String signResult = "";

                // Here the signing return code itself must be GOOD, which pki_SecureMFG reports
                // only when the service reply contains the PKCS7 marker.
                rtnCode = pki_SecureMFG(tran, serialnum, ref signResult, ref strResponse);
                if (rtnCode != RETURN_CODE.RETURN_CODE_GOOD)
                {

                    return rtnCode;
                }
                else
                {
                    #region Send signed DeleteKeys command

                    string _hexdataXml = "";
                    // The signed frame, built from the same null parameters and command id, is
                    // what reaches the device. The nonce and serial prefix are not sent.
                    bool success = ralrinor.createSignCommandStringWithSignData(parameters, Constants.InputReq.SYSTEM_ID.VP3300, Constants.InputReq.COMMAND.CMD_SIGN_DELETEKEYS, ref _hexdataXml, signResult);

                    byte[] response = new byte[1400];

                    byte[] tran2 = Common.getByteArray(_hexdataXml);

                    // The receive buffer is 1400 bytes and the timeout is 20. strResponse becomes
                    // the reply hex first and is replaced by a formatted error if the reply is
                    // rejected.
                    rtnCode = IDTechSDK.IDTechComm.sendCommand(tran2, ref response, true, 20, "");
                    strResponse = Common.getHexStringFromBytes(response);
                    if (response.Length < 20 || response[1] != 0)
                    {
                        if (response.Length == 10 || response.Length == 16 || response.Length == 20)
                        {
                            if (response[3] != 0)
                                rtnCode = (RETURN_CODE)((int)response[1] << 8) + response[3];
                        }
                        strResponse = "DeleteKeys: " + "\r\n";
                        strResponse += string.Format("Error Code: {0} ({0:X4})", (UInt16)(rtnCode)) + "\r\n";
                        strResponse += "\r\n";
                        strResponse += "Informative Error String: " + IDTechSDK.errorCode.getErrorString(rtnCode) + "\r\n";
                        // When the reply passes the checks, the method falls through and returns
                        // sendCommand's code with strResponse holding the reply hex. signdata is
                        // not set on this path.
                        return rtnCode;

                    }

                    #endregion
                }
            }
            else
            {
                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x45;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x05;
                // On the VIVOPAY path the sub-command is 0x05, while DeleteCertNonce uses 0x03 for
                // the same command byte 0x45.
                rtnCode = SMFG_SendCommandNonce(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);

            }
            return rtnCode;

        }
        #endregion

        #region (0x51-0x03) - Set Parameter
        /// <summary>
        /// This runs the nonce flow with command 0x51, sub-command 0x03. Non-VIVOPAY protocols get
        /// SetParameterFailed.
        /// </summary>
        public static RETURN_CODE SetParameterNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rtnCode;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                rtnCode = RETURN_CODE.SetParameterFailed;
            }
            else
            {
                #region ID_G

                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x51;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x03;
                rtnCode = SMFG_SendCommandNonce(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
                #endregion
            }
            return rtnCode;

        }
        #endregion
        #region (0x51-0x07) - SET / APPEND WHITELIST NonceType
        /// <summary>
        /// This runs the nonce flow with command 0x51, sub-command 0x07. Non-VIVOPAY protocols get
        /// SetWhiteListFailed.
        /// </summary>
        public static RETURN_CODE SetWhiteListNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rtnCode;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                rtnCode = RETURN_CODE.SetWhiteListFailed;
            }
            else
            {
                #region ID_G
                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x51;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x07;
                rtnCode = SMFG_SendCommandNonce(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);

                #endregion
            }
            return rtnCode;
        }
        #endregion

        #region (0x44-0x05) - Clear DUKPT Whitelist
        /// <summary>
        /// This runs the nonce flow with command 0x44, sub-command 0x05. Non-VIVOPAY protocols get
        /// ClearWhitelistFailed.
        /// </summary>
        public static RETURN_CODE ClearWhitelistNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rtnCode;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                rtnCode = RETURN_CODE.ClearWhitelistFailed;
            }
            else
            {
                #region ID_G
                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x44;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x05;
                rtnCode = SMFG_SendCommandNonce(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);

                #endregion
            }
            return rtnCode;
        }
        #endregion


        #region (0x51-0x07) - SET / Append WHITELIST TimeStamp type

        /// <summary>
        /// This sends the same command 0x51, sub-command 0x07 as SetWhiteListNonce, but authorised
        /// by a seven-day UTC window instead of a device nonce.
        /// </summary>
        public static RETURN_CODE SetWhiteListTimeStamp(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {

            RETURN_CODE rtnCode;

            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                rtnCode = RETURN_CODE.SetWhiteListFailed;
            }
            else
            {
                #region ID_G
                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x51;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x07;
                rtnCode = SMFG_SendCommandTimestamp(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);

                #endregion
            }
            return rtnCode;
        }
        #endregion

        #region (0x44-0x02) - Synchronize with Timestamp - LOAD CERTIFICATE

        public static RETURN_CODE LoadCertificateTimestamp(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {

            RETURN_CODE rtnCode = RETURN_CODE.LoadCertificateFailed;
            DEVICE_PROTOCOL_Types devicetype = IDT_Device.getProtocolType();
            if (devicetype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();

                // This window runs from now to 365 days ahead in UTC, formatted by
                // getStringDate_NGA, which is a different formatter from the timestamp sender's.
                String fromTimeStamp = Utility.getStringDate_NGA(System.DateTime.UtcNow);

                string toTimeStamp = Utility.getStringDate_NGA(System.DateTime.UtcNow.AddDays(365));

                string _date = fromTimeStamp + toTimeStamp;
                // The window comes first and the file content second. A null fileContent stays a
                // null element in the list.
                string[] parameters = new string[]
                {
                   _date,
                     fileContent
                };

                // The frame written into dataTosign is signed exactly as built, with no nonce or
                // serial prefix. The VP3300 system id and CMD_SIGN_VP3300 are used regardless of
                // device type.
                bool success2 = ralrinor.createSignCommandString(parameters, Constants.InputReq.SYSTEM_ID.VP3300, Constants.InputReq.COMMAND.CMD_SIGN_VP3300, ref dataTosign);

                // A signing code other than GOOD stops the method before anything is sent. The
                // caller still gets dataTosign and whatever strResponse the signer wrote.
                rtnCode = pki_SecureMFG(Common.getByteArray(dataTosign), serialnum, ref signdata, ref strResponse);
                if (rtnCode != RETURN_CODE.RETURN_CODE_GOOD)
                {
                    return rtnCode;
                }
                string _hexdataXml = "";
                // The final frame repeats the same parameters with signdata attached. The device
                // receives the window, the certificate content and the signature in one frame.
                bool success = ralrinor.createSignCommandStringWithSignData(parameters, Constants.InputReq.SYSTEM_ID.VP3300, Constants.InputReq.COMMAND.CMD_SIGN_VP3300, ref _hexdataXml, signdata);
                byte[] response = new byte[1400];
                byte[] tran2 = Common.getByteArray(_hexdataXml);
                int _timeout = 20;
                // The reply is read with the shared rules: under 20 bytes or a non-zero byte 1 is
                // a rejection.
                rtnCode = IDTechSDK.IDTechComm.sendCommand(tran2, ref response, true, _timeout, "");
                strResponse = Common.getHexStringFromBytes(response);
                if (response.Length < 20 || response[1] != 0)
                {
                    if (response.Length == 10 || response.Length == 16 || response.Length == 20)
                    {
                        if (response[3] != 0)
                            rtnCode = (RETURN_CODE)((int)response[1] << 8) + response[3];
                    }
                    // On rejection strResponse is the label, the reply hex and the formatted error
                    // text. On success the method returns sendCommand's code with strResponse
                    // holding the bare reply hex.
                    strResponse = "LoadCertificate: " + strResponse;
                    strResponse += "LoadCertificate_returnVal: \r\n";
                    strResponse += string.Format("Error Code: {0} ({0:X4})", (UInt16)(rtnCode)) + "\r\n";
                    strResponse += "\r\n";
                    strResponse += "Informative Error String: " + IDTechSDK.errorCode.getErrorString(rtnCode) + "\r\n";
                    return rtnCode;
                }
            }
            else if (devicetype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                byte[] commandbyte = new byte[1];
                commandbyte[0] = 0x44;

                byte[] subcommandbyte = new byte[1];
                subcommandbyte[0] = 0x02;
                rtnCode = SMFG_SendCommandTimestamp(commandbyte, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return rtnCode;
        }
        #endregion


        #region (0x52-0x01) - START SECURE TASK
        /// <summary>
        /// Only the IDT_DEVICE_VP3300 device type sends anything. Other device types return DO_FAIL
        /// with strResponse unchanged.
        /// </summary>
        public static RETURN_CODE StartSecureTask(ref string strResponse)
        {
            IDT_DEVICE_Types mydevice = IDT_Device.getDeviceType();
            byte[] response = null;
            string myHex = Constants.InputReq.COMMAND.START_SECUREMFG;

            RETURN_CODE rtnCode = RETURN_CODE.RETURN_CODE_DO_FAIL;

            if (mydevice == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
            {
                rtnCode = RETURN_CODE.StartSecureTaskFailed;
                // The reply bytes are discarded. Success depends only on RunDeviceSendCommand's
                // return code, and strResponse is written only when that fails.
                if (RunDeviceSendCommand(myHex, ref response, ref strResponse))
                {
                    rtnCode = RETURN_CODE.RETURN_CODE_GOOD;
                }
            }

            return rtnCode;
        }
        #endregion

        #region (0x58-0x01) - GET CA CERT

        /// <summary>
        /// The caller chooses the timeout and receives the raw reply through data. Non-VIVOPAY
        /// protocols return DO_FAIL with data and strResponse untouched.
        /// </summary>
        public static RETURN_CODE GetCACert(int timeout, ref byte[] data, ref string strResponse)
        {
            RETURN_CODE rtnCode = RETURN_CODE.RETURN_CODE_DO_FAIL;
            DEVICE_PROTOCOL_Types devicetype = IDT_Device.getProtocolType();
            if (devicetype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
                string[] parameters = new string[]
               {
                       Constants.InputReq.COMMAND.GET_CA_CERTIFICATE_MAIN
               };

                // The frame sent is a fixed hex constant. The parameters array and the RALRINOR
                // instance above play no part in it.
                string _hexdataXml = Constants.InputReq.COMMAND.CMD_GET_CACERTIFICATE;

                rtnCode = IDTechSDK.IDTechComm.sendCommand(Common.getByteArray(_hexdataXml), ref data, true, timeout, "");
                strResponse = "GetCACert: " + _hexdataXml + "\r\n";            
                // The reply is logged by decoding it as UTF-8, so any bytes that are not valid
                // UTF-8 show up as replacement characters in strResponse.
                strResponse += "Response: " + System.Text.Encoding.UTF8.GetString(data);
                // The shared rejection rules apply here. On success the method returns
                // sendCommand's code with data holding the certificate reply.
                if (data.Length < 20 || data[1] != 0)
                {
                    if (data.Length == 10 || data.Length == 16 || data.Length == 20)
                    {
                        if (data[3] != 0)
                            rtnCode = (RETURN_CODE)((int)data[1] << 8) + data[3];
                    }
                    // On rejection the log is rebuilt from scratch, and the decoded reply text is
                    // dropped in favour of the error details.
                    strResponse = "GetCACert " + _hexdataXml + "\r\n";
                    strResponse += "GetCACert_returnVal: \r\n";
                    strResponse += string.Format("Error Code: {0} ({0:X4})", (UInt16)(rtnCode)) + "\r\n";
                    strResponse += "\r\n";
                    strResponse += "Informative Error String: " + IDTechSDK.errorCode.getErrorString(rtnCode) + "\r\n";
                    return rtnCode;
                }
            }
            else
            {

            }
            return rtnCode;
        }
        #endregion

        #region (0x58-0x04) - GET SubCA CERT

        /// <summary>
        /// This follows the same flow as GetCACert, using the sub-CA command constant and its own
        /// labels in strResponse.
        /// </summary>
        public static RETURN_CODE GetSubCACert(int timeout, ref byte[] data, ref string strResponse)
        {
            RETURN_CODE rtnCode = RETURN_CODE.RETURN_CODE_DO_FAIL;
            DEVICE_PROTOCOL_Types devicetype = IDT_Device.getProtocolType();
            if (devicetype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VIVOPAY)
            {
                RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
                string[] parameters = new string[]
               {
                       Constants.InputReq.COMMAND.GET_CA_CERTIFICATE_SUB
               };
                string _hexdataXml = Constants.InputReq.COMMAND.CMD_GET_CACERTIFICATE_SUB;

                rtnCode = IDTechSDK.IDTechComm.sendCommand(Common.getByteArray(_hexdataXml), ref data, true, timeout, "");
                strResponse = "GetSubCACert: " + _hexdataXml + "\r\n";
                strResponse += "Response: " + System.Text.Encoding.UTF8.GetString(data);
                // The rejection rules match GetCACert. The error code is taken from bytes 1 and 3
                // only for 10-, 16- or 20-byte replies.
                if (data.Length < 20 || data[1] != 0)
                {
                    if (data.Length == 10 || data.Length == 16 || data.Length == 20)
                    {
                        if (data[3] != 0)
                            rtnCode = (RETURN_CODE)((int)data[1] << 8) + data[3];
                    }
                    strResponse = "GetSubCACert " + _hexdataXml + "\r\n";
                    strResponse += "GetSubCACert_returnVal: \r\n";
                    strResponse += string.Format("Error Code: {0} ({0:X4})", (UInt16)(rtnCode)) + "\r\n";
                    strResponse += "\r\n";
                    strResponse += "Informative Error String: " + IDTechSDK.errorCode.getErrorString(rtnCode) + "\r\n";
                    return rtnCode;
                }
            }
            else
            {

            }
            return rtnCode;

        }
        #endregion

        #endregion

        #region MISC
        #region RunDeviceSendCommand
        /**
     * _RunDeviceSendCommand 
     * */
        public static bool RunDeviceSendCommand(string hexString, ref byte[] response, ref string strResponse)
        {
            // The hex command string goes to device_sendDataCommand_ext with a timeout of 10, and
            // the reply lands in response.
            RETURN_CODE rtnCode = IDT_Device.SharedController.device_sendDataCommand_ext(hexString, true, ref response, 10, false);
            if (rtnCode != RETURN_CODE.RETURN_CODE_GOOD)
            {
                // On failure strResponse is replaced, not appended to. A code of 266 renders as
                // "Error Code: 266 (010A)", because {0:X4} prints the 16-bit value as four hex
                // digits. On success strResponse is left untouched.
                strResponse = ("\r\nSend Command: FAIL\r");
                strResponse += (string.Format("Error Code: {0} ({0:X4})", (UInt16)(rtnCode)) + "\r\n");
                strResponse += "\r\n";
                strResponse += "Informative Error String: " + IDTechSDK.errorCode.getErrorString(rtnCode) + "\r\n";
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion
        #region pki_SecureMFG
        public static RETURN_CODE pki_SecureMFG(byte[] commandData, string serialnum, ref string _signdata, ref string response)
        {
            RETURN_CODE pkiResponse = RETURN_CODE.RETURN_CODE_DO_FAIL;
            try
            {
                // Empty command data returns CERT_CSK_NOT_EXIST without contacting the service,
                // and _signdata stays unchanged. A null array throws inside the try and ends up as
                // SERVER_FAILED.
                if (commandData.Length == 0)
                {
                    pkiResponse = RETURN_CODE.CERT_CSK_NOT_EXIST;
                }
                else
                {
                    string _hexCommandData = Common.getHexStringFromBytes(commandData);
                    string adminUN = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                    SelnoLor.PKIService.CertService svc = new SelnoLor.PKIService.CertService();

                    SelnoLor.PKIService.SecuredWebServiceHeader myheader = new SelnoLor.PKIService.SecuredWebServiceHeader();
                    myheader.Username = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                    myheader.Password = "";
                    myheader.DeviceSerialNumber = serialnum;
                    myheader.AuthenticatedToken = adminUN;
                    myheader.EchoMsg = adminUN;
                    // The data to sign travels uppercased in the header together with the device
                    // serial number. MFGCommandSigning takes no arguments, so everything the
                    // service needs is set on SecuredWebServiceHeaderValue first.
                    myheader.DataContent = _hexCommandData.ToUpper();
                    svc.SecuredWebServiceHeaderValue = myheader;

                    XmlNode xmlNode = svc.MFGCommandSigning();
                    String mySigning = xmlNode.InnerText;

                    // A PKCS7-armoured reply has both markers stripped and its base64 body
                    // decoded, then re-encoded as hex. Convert.FromBase64String ignores the line
                    // breaks inside the armour. GOOD is reported only on this path.
                    if (mySigning.Contains("-----BEGIN PKCS7-----"))
                    {
                        pkiResponse = RETURN_CODE.RETURN_CODE_GOOD;
                        mySigning = Common.getHexStringFromBytes(Convert.FromBase64String(mySigning.Replace("-----BEGIN PKCS7-----", "").Replace("-----END PKCS7-----", "")));
                    }
                    // Without the marker, the service text is copied into _signdata verbatim and
                    // the code stays DO_FAIL.
                    _signdata = mySigning;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a network or SOAP failure or a base64 body that cannot be
                // decoded, gives SERVER_FAILED with the message in response. _signdata keeps its
                // earlier value because it is assigned last.
                response = "MFG:pki_SecureMFG - ServerSide Crashed: " + ex.Message.ToString();
                pkiResponse = RETURN_CODE.SERVER_FAILED;
            }
            return pkiResponse;
        }
        #endregion
        #endregion

    }
}
