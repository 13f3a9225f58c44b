/*
 * Static device helpers that read certificates, run key-setting and key-verification commands,
 * open and close a secure task, and run a three-round exchange between the device and a web
 * service. Each routine chooses its path by comparing the protocol or device type with numbers
 * from ResourceConstants. It then builds command bytes from ResourceStrings hex or RALRINOR
 * builders, sends them through the vivo, data-command or IDTechComm senders, and slices
 * little-endian length-prefixed fields out of the reply. Results come back as RETURN_CODE plus ref
 * log strings. The web exchange reports only through sendRALRINORCallback.
 */
using A;
using IDTechSDK;
using RALRINORUtility;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace VP3300_device {
    internal partial class IDTech_device {

        /// <summary>
        /// Chooses a setting from the protocol and device type. Setting 0 sends a vivo command, and
        /// setting 1 sends a RALRINOR-built command. Setting 2, or any value with no case, leaves
        /// retCode at DO_FAILURE.
        /// </summary>
        public static RETURN_CODE GetDeviceCert2(ref byte[] certCSK, ref byte[] certCEK) {
            byte[] data = null;
            int delay_ms = ResourceConstants.GetInt32(14061);
            RETURN_CODE retCode = RETURN_CODE.RETURN_CODE_DO_FAILURE;
            // This is only the initial buffer. The senders receive it by ref and may replace it
            // with the reply.
            byte[] buffer = new byte[ResourceConstants.GetInt32(14069)];
            DEVICE_PROTOCOL_Types protocolType = IDT_Device.getProtocolType();
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();

            int setting = ResourceConstants.GetInt32(14073);

            if ((int)protocolType == ResourceConstants.GetInt32(14077)) {
                setting = ResourceConstants.GetInt32(14081);
            } 
            else if((int)protocolType == ResourceConstants.GetInt32(14085) && ((int)deviceType == ResourceConstants.GetInt32(14089) ? 1 : 0) == ResourceConstants.GetInt32(14093)) {
                setting = ResourceConstants.GetInt32(14097);
            }

            switch (setting) {

                case 0:
                    // The first byte of each hex string from the table becomes the command and
                    // subcommand bytes. A null data argument sends no payload.
                    retCode = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(ResourceStrings.Get(1771))[0], Common.getByteArray(ResourceStrings.Get(1776))[0], data, ref buffer, delay_ms, false);

                    string infoCSK = Common.getHexStringFromBytes(buffer).ToUpper();
                    int size = buffer.Length;
                    certCSK = new byte[size];
                    // By default certCSK holds a copy of the whole reply. It is replaced below
                    // when the marker is found or the reply exceeds the size threshold.
                    Array.Copy(buffer, ResourceConstants.GetInt32(14113), certCSK, ResourceConstants.GetInt32(14117), buffer.Length);

                    if (infoCSK.Contains(ResourceStrings.Get(1781)))
                    {
                        // The field length is little-endian: low byte at index 29, high byte at
                        // 30. For example, 0x10 and 0x01 give 16 + 256 = 272 bytes.
                        certCSK = new byte[buffer[29] + (buffer[30]) * 256];
                        Array.Copy(buffer, ResourceConstants.GetInt32(14133), certCSK, ResourceConstants.GetInt32(14137), certCSK.Length);
                    }

                    else if (size > ResourceConstants.GetInt32(14141)) {
                       
                        string strRetBuffer = Common.getHexStringFromBytes(buffer);
                        int len = buffer.Length;
                        certCSK = new byte[buffer[29] + ((buffer[30]) * 256)];
                        int nextStart = certCSK.Length;
                        Array.Copy(buffer, ResourceConstants.GetInt32(14157), certCSK, ResourceConstants.GetInt32(14161), certCSK.Length);
                        string csknew = Common.getHexStringFromBytes(certCSK);

                        // The second header starts at the CSK length plus 5, used as an absolute
                        // index into the reply. Its length takes the high byte from start and the
                        // low byte from start+3, and the data follows at start+4. For example, a
                        // 272-byte CSK gives start 277. With 0x01 at 277 and 0x00 at 280, 256
                        // bytes are copied from index 281.
                        int start = nextStart + 5;
                        if (len > start) {
                            string certcekbyte0 = buffer[start].ToString();
                            string certcekbyte1 = buffer[start + 1].ToString();

                            certCEK = new byte[buffer[start + 3] + ((buffer[start]) * 256)];
                            Array.Copy(buffer, start + 4, certCEK, ResourceConstants.GetInt32(14185), certCEK.Length);
                            string value = Common.getHexStringFromBytes(certCEK);
                        }
                    }
                    break;

                case 1:
                    retCode = (RETURN_CODE)ResourceConstants.GetInt32(14189);

                    byte[] response = new byte[ResourceConstants.GetInt32(14193)];
                    byte[] certCSK1 = new byte[ResourceConstants.GetInt32(14197)];

                    RALRINOR ralrinor = new RALRINOR();
                    string commandStr = "";

                    string[] noTags = new string[ResourceConstants.GetInt32(14201)];

                    // The device type chooses which command name from the string table is built.
                    // One branch also replaces the send delay.
                    if ((int)deviceType == ResourceConstants.GetInt32(14205))
                    {
                        bool result = ralrinor.createCommandString(noTags, ResourceStrings.Get(1753), ResourceStrings.Get(1762), ref commandStr);
                        delay_ms = ResourceConstants.GetInt32(14209);
                    }
                    else {                        
                        bool result1 = ralrinor.createCommandString(noTags, ResourceStrings.Get(1814), ResourceStrings.Get(1762), ref commandStr);
                    }

                    // The reply replaces buffer, so later indexes refer to the device's answer and
                    // not to the preallocated array.
                    retCode = IDTechComm.sendCommand(Common.getByteArray(commandStr), ref buffer, false, delay_ms, "");

                    //Return value check for failures of CSK/CEK
                    if (buffer.Length < 21 || buffer[19] != 0) {
                        if (buffer.Length == 23 || buffer.Length == 24 || buffer.Length == 21) {
                            if (buffer[3] == 0) {
                                retCode = (RETURN_CODE)((buffer[5] << 8) + buffer[7]);
                                return retCode;
                            }
                        }
                    }

                    // In this layout the CEK comes first, with its length at 29/30. The CSK length
                    // follows, shifted by the CEK length. For example, a 256-byte CEK puts the CSK
                    // length at 285/286, and the CSK copy starts 256 bytes past the CEK copy.
                    if ((int)deviceType == ResourceConstants.GetInt32(14261)) {
                        certCEK = new byte[buffer[29] + ((buffer[30] * 256))];
                        certCSK = new byte[buffer[29 + certCEK.Length] + ((buffer[30 + certCEK.Length] * 256))];

                        Array.Copy(buffer, ResourceConstants.GetInt32(14289), certCEK, ResourceConstants.GetInt32(14293), certCEK.Length);

                        Array.Copy(buffer, ResourceConstants.GetInt32(14297) + certCEK.Length, certCSK, ResourceConstants.GetInt32(14301), certCSK.Length);
                    }
                    else {
                        // Other device types use the same CEK-then-CSK layout, with the length and
                        // data positions taken from constants.
                        certCEK = new byte[buffer[ResourceConstants.GetInt32(14305)] + ((buffer[ResourceConstants.GetInt32(14309)] * 256))];

                        certCSK = new byte[buffer[ResourceConstants.GetInt32(14317) + certCEK.Length] + ((buffer[ResourceConstants.GetInt32(14321) + certCEK.Length] * 256))];

                        Array.Copy(buffer, ResourceConstants.GetInt32(14329), certCEK, ResourceConstants.GetInt32(14333), certCEK.Length);
                        Array.Copy(buffer, ResourceConstants.GetInt32(14337) + certCEK.Length, certCSK, ResourceConstants.GetInt32(14341), certCSK.Length);
                    }
                    break;

                case 2:
                    break;
            }

            return retCode;
        }

        /// <summary>
        /// Builds a set-key command from six RALRINOR inputs and sends it by one of two paths,
        /// chosen by protocol. commandstring receives the built command hex, and responselog ends
        /// with a success or error text.
        /// </summary>
        public static RETURN_CODE RALRINOR_SetKeysPKI(string rkmsKN, string rkmsAP, string rkmsKB, string rkmsKA, string rmksNonce, string rkmsSC, ref string commandstring, ref string responselog) {
            byte[] buffer = new byte[ResourceConstants.GetInt32(14345)];

            byte[] responseBuffer = new byte[ResourceConstants.GetInt32(14349)];

            int preferred_timeout = ResourceConstants.GetInt32(14353);
            RALRINOR ralrinor = new RALRINOR();

            RETURN_CODE retCode = RETURN_CODE.RETURN_CODE_DO_FAILURE;
            DEVICE_PROTOCOL_Types devicetype = IDT_Device.getProtocolType();
            responselog = "";

            // On this protocol the built hex becomes the payload of a vivo command. If the builder
            // returns false, nothing is sent and DO_FAILURE returns with whatever log the builder
            // wrote.
            if ((int)devicetype == ResourceConstants.GetInt32(14361)) {
                if (ralrinor.cmdStringSetKeyIDG(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref commandstring, ref responselog)) {
                    responseBuffer = Common.getByteArray(commandstring);

                    retCode = device_sendVivoCommandP2_ext(Common.getByteArray(ResourceStrings.Get(1771))[0], Common.getByteArray(ResourceStrings.Get(1823))[0], responseBuffer, ref buffer, preferred_timeout, false);

                    if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                        responselog = ResourceStrings.Get(1828);
                    }
                    else {
                        responselog = ResourceStrings.Get(1897);
                        // The error log adds the code as four hex digits via (ushort), so code
                        // 0x0A prints as 000A, followed by its error text.
                        responselog = responselog + "RALRINORError:" + string.Format("{0:X4}", (ushort)retCode) + ResourceStrings.Get(1982) + errorCode.getErrorString(retCode) + ResourceStrings.Get(292);
                    }
                }
            }
            else {
                // A builder failure ends this path at once with a fixed log message.
                if (ralrinor.cmdStringSetKey(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref commandstring) == false) {
                    responselog = ResourceStrings.Get(1987);
                    return RETURN_CODE.RETURN_CODE_DO_FAILURE;
                }

                // An empty command sends nothing and leaves retCode at DO_FAILURE.
                if (string.IsNullOrEmpty(commandstring) == false) {
                    bool bRet = RunCommand(commandstring, ref buffer, ResourceStrings.Get(2032), ref responselog);

                    if (bRet == true) {
                        // Success needs both RunCommand and parseSetKeys to succeed. Either
                        // outcome of parsing overwrites the log that RunCommand wrote.
                        if (ralrinor.parseSetKeys(buffer) == true) {
                            responselog = ResourceStrings.Get(1828);
                            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        }
                        else {
                            responselog = ResourceStrings.Get(2049);
                        }
                    }
                }
            }
            return retCode;
        }

        /// <summary>
        /// Returns three hex strings by ref: pedkKV, pedkKA and pedknonce. responselog carries the
        /// status and outputlog the details. outputlog is only assigned on some paths, so otherwise
        /// it keeps the caller's value.
        /// </summary>
        public static RETURN_CODE RALRINOR_KeyVerification(string rmksNonce, ref string pedkKV, ref string pedkKA, ref string pedknonce, ref string responselog, ref string outputlog) {
            byte[] buffer = new byte[ResourceConstants.GetInt32(14413)];
            byte[] vchResponse = new byte[ResourceConstants.GetInt32(14417)];
            byte[] responseBuffer = new byte[ResourceConstants.GetInt32(14421)];
            int preferred_timeout = ResourceConstants.GetInt32(14425);
            string strHex;

            byte[] pkKV = null;
            byte[] kA = null;
            byte[] fraudctrlnonce = null;
            string vchCommand = "";
            responselog = "";

            RALRINOR ralrinor = new RALRINOR();
            RETURN_CODE retCode = RETURN_CODE.RETURN_CODE_DO_FAILURE;
            DEVICE_PROTOCOL_Types eProtoType = IDT_Device.getProtocolType();
            responselog = "";

            if ((int)eProtoType == ResourceConstants.GetInt32(14433)) {
                bool Result = ralrinor.cmdStringKeyVerificationIDG(rmksNonce, ref vchCommand, ref responselog);
                if (Result == false) {
                    return RETURN_CODE.RETURN_CODE_DO_FAILURE;
                }

                responseBuffer = Common.getByteArray(vchCommand);

                retCode = device_sendVivoCommandP2_ext(Common.getByteArray(ResourceStrings.Get(1771))[0], Common.getByteArray(ResourceStrings.Get(2114))[0], responseBuffer, ref buffer, preferred_timeout, false);

                // The reply hex is logged before retCode is checked, so a failed send still
                // records what came back.
                strHex = Common.getHexStringFromBytes(buffer).ToUpper();
                responselog = ResourceStrings.Get(2119);

                responselog += strHex + ResourceStrings.Get(292);

                if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                    if (buffer.Length == 0) {
                        responselog = ResourceStrings.Get(2196);
                        return RETURN_CODE.RETURN_CODE_DO_FAILURE;
                    }

                    try {
                        int index = ResourceConstants.GetInt32(14457);

                        // The reply holds three little-endian length-prefixed fields in the order
                        // KV, nonce, KA. Each later length and data position is a constant plus
                        // the total length of the earlier fields. For example, a 16-byte KV and an
                        // 8-byte nonce put the KA length 24 bytes past its constant base.
                        pkKV = new byte[buffer[ResourceConstants.GetInt32(14461)] + ((buffer[ResourceConstants.GetInt32(14465)]) * 256)];

                        int len = pkKV.Length;

                        index = len;

                        fraudctrlnonce = new byte[buffer[ResourceConstants.GetInt32(14473) + index] + ((buffer[ResourceConstants.GetInt32(14477) + index]) * 256)];
                        int noncelen = fraudctrlnonce.Length;

                        index = len + noncelen;

                        kA = new byte[buffer[ResourceConstants.GetInt32(14485) + index] + ((buffer[ResourceConstants.GetInt32(14489) + index]) * 256)];

                        // An empty KV fails after the sizing step but before any copy.
                        if (System.Linq.Enumerable.Count(pkKV) == 0) {
                            responselog += ResourceStrings.Get(2289);
                            return RETURN_CODE.RETURN_CODE_DO_FAILURE;
                        }

                        Array.Copy(buffer, ResourceConstants.GetInt32(14501), pkKV, ResourceConstants.GetInt32(14505), pkKV.Length);

                        Array.Copy(buffer, ResourceConstants.GetInt32(14509) + pkKV.Length, fraudctrlnonce, ResourceConstants.GetInt32(14513), fraudctrlnonce.Length);

                        Array.Copy(buffer, ResourceConstants.GetInt32(14517) + pkKV.Length + fraudctrlnonce.Length, kA, ResourceConstants.GetInt32(14521), kA.Length);

                        pedkKV = Common.getHexStringFromBytes(pkKV);
                        outputlog = ResourceStrings.Get(2376) + pedkKV.ToUpper() + ResourceStrings.Get(292);

                        pedkKA = Common.getHexStringFromBytes(kA);
                        outputlog += ResourceStrings.Get(2395) + pedkKA.ToUpper() + ResourceStrings.Get(292);
                        pedknonce = Common.getHexStringFromBytes(fraudctrlnonce);
                        outputlog += ResourceStrings.Get(2416) + pedknonce.ToUpper() + ResourceStrings.Get(292);

                        responselog = ResourceStrings.Get(2453);

                    }
                    catch (Exception) {
                        responselog = ResourceStrings.Get(2514);
                        responselog = responselog + ResourceStrings.Get(2601);
                        return RETURN_CODE.RETURN_CODE_DO_FAILURE;
                    }
                }
                else {
                    // A failed send returns the sender's code with an error log.
                    responselog = ResourceStrings.Get(2514);
                }
            }
            else {
                // On the other protocol, retCode becomes DO_SUCCESS as soon as RunCommand
                // succeeds. A later parse failure is reported only through responselog.
                bool Result = ralrinor.cmdStringKeyVerification(rmksNonce, ref vchCommand);

                if (Result == false) {
                    responselog = ResourceStrings.Get(2767);
                    return RETURN_CODE.RETURN_CODE_DO_FAILURE;
                }

                // An empty command sends nothing and returns DO_FAILURE, leaving outputlog
                // unchanged.
                if (string.IsNullOrEmpty(vchCommand) == false) {
                    outputlog = ResourceStrings.Get(2850) + vchCommand.ToUpper() + ResourceStrings.Get(292);

                    outputlog = outputlog + ResourceStrings.Get(2901);
                    bool bRet = RunCommand(vchCommand, ref buffer, ResourceStrings.Get(2958), ref responselog);

                    if (bRet == true) {
                        retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

                        strHex = Common.getHexStringFromBytes(buffer);
                        outputlog = outputlog + strHex + ResourceStrings.Get(292);

                        if (ralrinor.parseKeyVerification(buffer, ref pkKV, ref fraudctrlnonce, ref kA) == true) {
                            pedkKV = Common.getHexStringFromBytes(pkKV);
                            outputlog = outputlog + ResourceStrings.Get(2376) + pedkKV.ToUpper() + ResourceStrings.Get(292);

                            pedkKA = Common.getHexStringFromBytes(kA);
                            outputlog = outputlog + ResourceStrings.Get(2395) + pedkKA.ToUpper() + ResourceStrings.Get(292);

                            pedknonce = Common.getHexStringFromBytes(fraudctrlnonce);
                            // This nonce label comes from a different string-table entry than the
                            // one used on the vivo path.
                            outputlog = outputlog + ResourceStrings.Get(2991) + pedknonce.ToUpper() + ResourceStrings.Get(292);

                            responselog = ResourceStrings.Get(3014);
                        }
                        else {
                            strHex = Common.getHexStringFromBytes(buffer);
                            responselog = ResourceStrings.Get(3089);
                            responselog = responselog + strHex + ResourceStrings.Get(292);
                        }
                    }
                }
            }
            return retCode;
        }

        /// <summary>
        /// Sends a fixed hex command from the string table through the data-command sender and
        /// returns its code. strResponse is never written, and the reply is dropped.
        /// </summary>
        public static RETURN_CODE StartSecureTask(ref string strResponse) {
            byte[] buffer = null;
            RETURN_CODE retCode = device_sendDataCommand_ext(ResourceStrings.Get(3170), true, ref buffer, ResourceConstants.GetInt32(14541), true);

            return retCode;
        }

        /// <summary>
        /// Sends a different fixed hex command in the same way as StartSecureTask. strResponse is
        /// left unchanged.
        /// </summary>
        public static RETURN_CODE EndSecureTask(ref string strResponse) {
            byte[] buffer = new byte[ResourceConstants.GetInt32(14549)];
            byte[] vchResponse = new byte[ResourceConstants.GetInt32(14553)];
            byte[] responseBuffer = new byte[ResourceConstants.GetInt32(14557)];

            DEVICE_PROTOCOL_Types eProtoType = IDT_Device.getProtocolType();
            RETURN_CODE retCode = device_sendDataCommand_ext(ResourceStrings.Get(3239), true, ref buffer, ResourceConstants.GetInt32(14565), true);

            return retCode;
        }

        /// <summary>
        /// Sends a hex command with a constant timeout. It returns true only when the send succeeds
        /// and the reply is non-empty. On success, responselog records commandName, a status and
        /// the reply hex. On a failed send, responselog is untouched.
        /// </summary>
        static bool RunCommand(string hexString, ref byte[] response, string commandName, ref string responselog) {
            int preferred_timeout = ResourceConstants.GetInt32(14577);
            RETURN_CODE retCode = device_sendDataCommand_ext(hexString, true, ref response, preferred_timeout, true);

            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS) {
                responselog = commandName + ResourceStrings.Get(3308);

                if (response.Length == 0) {
                    responselog = responselog + ResourceStrings.Get(3315);
                    return false;
                }

                responselog = responselog + commandName + ResourceStrings.Get(3354);
                responselog = responselog + Common.getHexStringFromBytes(response) + ResourceStrings.Get(292);

                return true;
            }
            return false;
        }

        /// <summary>
        /// POSTs postData to IDT_Device.RALRINOR_URL, using a content type and method from the
        /// string table. The reply is upper-cased and one string is removed from it. Only
        /// WebException is caught: it puts the message in responseText and returns false. Other
        /// exceptions reach the caller.
        /// </summary>
        static bool ProcessSymmetricRALRINOR(string postData, ref string responseText) {
            string uriString = IDT_Device.RALRINOR_URL;

            try {
                var webreq = (HttpWebRequest)WebRequest.Create(uriString);
                webreq.ContentType = ResourceStrings.Get(3379);

                webreq.Method = ResourceStrings.Get(3444);
                byte[] sentData = Encoding.UTF8.GetBytes(postData);

                // ContentLength counts the UTF-8 bytes, which matches what StreamWriter writes by
                // default.
                webreq.ContentLength = sentData.Length;

                StreamWriter stOut = new StreamWriter(webreq.GetRequestStream());
                stOut.Write(postData);
                // Flush pushes the buffered text into the request stream before GetResponse.
                // Without it the body might not be sent.
                stOut.Flush();

                using (var sr = new StreamReader(((HttpWebResponse)webreq.GetResponse()).GetResponseStream())) {

                    var content = sr.ReadToEnd().ToUpper();
                    responseText = content.Replace(ResourceStrings.Get(3453), "");

                    return true;
                }

            }
            catch (WebException e) {
                responseText = e.Message.ToString();
            }
            return false;
        }


        /// <summary>
        /// Runs three rounds in order. Each round asks the device for data, posts a table prefix
        /// plus the serial plus the reply hex to the web service, and checks the answer. Any failed
        /// step sends a failure callback and returns, and only the end of all three rounds sends a
        /// success callback. A failure callback is also sent first, before any work.
        /// </summary>
        internal static void device_startRALRINOR_Symmetric()
        {
            try {

                string _serial = "";
                string _rkmsKN = "";
                string urlString = IDT_Device._ip;

                IDTechComm master = IDTechComm.currentComm(urlString);
                IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(_rkmsKN), RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);

                //Set Master RALRINOR update to current device
                if (master != null) {
                    // The flag is set on the current comm object only around the serial read and
                    // cleared right after it.
                    master.ralrinorUpdate = true;
                }

                RETURN_CODE rt = IDT_Device.SharedController.config_getSerialNumber(ref _serial, "");

                //Release Master RALRINOR update from current device
                if (master != null) {
                    master.ralrinorUpdate = false;
                }

                // A failed read or an empty serial ends the exchange here.
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS || _serial == null || _serial.Length == 0) {
                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, null, RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);
                    return;
                }

                // Serials longer than 16 characters are truncated, so a 20-character serial sends
                // only its first 16.
                if (_serial.Length > 16) {
                    _serial = _serial.Substring(0, 16);
                }

                string _hexNonceData = "";
                byte[] _nonceData = new byte[ResourceConstants.GetInt32(14633)];
                byte[] response = new byte[ResourceConstants.GetInt32(14629)];

                // The same request and reply arrays serve all three rounds. Each reply must
                // succeed and be at least 32 bytes.
                rt = IDTechComm.sendCommand(_nonceData, ref response, false, ResourceConstants.GetInt32(14641), "");

                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS || response == null || response.Length == 0 || response.Length < 32) {
                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, null, RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);
                    return;
                }

                _hexNonceData = Common.getHexStringFromBytes(response).ToUpper();
                string _strData = "";

                // If the hex starts with the table prefix, its first two hex characters, one byte,
                // are stripped before posting.
                if (_hexNonceData.StartsWith(ResourceStrings.Get(1191))) {
                    _hexNonceData = _hexNonceData.Substring(2);
                }

                bool bProc = ProcessSymmetricRALRINOR(ResourceStrings.Get(3456) + _serial + _hexNonceData, ref _strData);

                if (bProc == false) {
                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(_rkmsKN), RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);

                    return;
                }

                // The answer must have at least 6 characters, and its characters 4–5 must equal a
                // table string. For example, "ABCDEF" gives "EF".
                if (_strData == null || _strData.Length < 6 || _strData.Substring(4, 2) != ResourceStrings.Get(3473)) {
                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(_rkmsKN), RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);

                    return;
                }

                rt = IDTechComm.sendCommand(_nonceData, ref response, false, ResourceConstants.GetInt32(14681), "");

                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS || response == null || response.Length == 0 || response.Length < 32) {
                    // The error text is a table prefix, then rt as four hex digits, then the
                    // code's error string.
                    _rkmsKN = ResourceStrings.Get(3492) + string.Format("{0:X4}", (ushort)rt) + ResourceStrings.Get(1982) + errorCode.getErrorString(rt) + ResourceStrings.Get(292);

                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(_rkmsKN), RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);
                    return;
                }

                _hexNonceData = Common.getHexStringFromBytes(response).ToUpper();
                _strData = "";

                if (_hexNonceData.StartsWith(ResourceStrings.Get(1191))) {
                    _hexNonceData = _hexNonceData.Substring(2);
                }

                bProc = ProcessSymmetricRALRINOR(ResourceStrings.Get(3583) + _serial + _hexNonceData, ref _strData);

                if (bProc == false) {
                    // Here rt still holds the successful send's code, so the message reports that
                    // code and not the web failure.
                    _rkmsKN = ResourceStrings.Get(3492) + string.Format("{0:X4}", (ushort)rt) + ResourceStrings.Get(1982) + errorCode.getErrorString(rt) + ResourceStrings.Get(292);

                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(_rkmsKN), RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);
                    return;
                }

                if (_strData == null || _strData.Length < 6 || _strData.Substring(4, 2) != ResourceStrings.Get(3600)) {
                    _rkmsKN = ResourceStrings.Get(3492) + string.Format("{0:X4}", (ushort)rt) + ResourceStrings.Get(1982) + errorCode.getErrorString(rt) + ResourceStrings.Get(292);
                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(_rkmsKN), RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);
                    return;
                }

                rt = IDTechComm.sendCommand(_nonceData, ref response, false, ResourceConstants.GetInt32(14793), "");

                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS || response == null || response.Length == 0 || response.Length < 32) {
                    _rkmsKN = ResourceStrings.Get(3492) + string.Format("{0:X4}", (ushort)rt) + ResourceStrings.Get(1982) + errorCode.getErrorString(rt) + ResourceStrings.Get(292);

                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(_rkmsKN), RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);
                    return;
                }

                _hexNonceData = Common.getHexStringFromBytes(response).ToUpper();
                _strData = "";

                if (_hexNonceData.StartsWith(ResourceStrings.Get(1191))) {
                    _hexNonceData = _hexNonceData.Substring(2);
                }

                bProc = ProcessSymmetricRALRINOR(ResourceStrings.Get(3619) + _serial + _hexNonceData, ref _strData);

                if (bProc == false) {
                    _rkmsKN = ResourceStrings.Get(3636) + string.Format("{0:X4}", (ushort)rt) + ResourceStrings.Get(1982) + errorCode.getErrorString(rt) + ResourceStrings.Get(292);

                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(_rkmsKN), RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);
                    return;
                }

                // The last round requires the whole answer to equal a table string, not just
                // characters 4–5.
                if (_strData.Equals(ResourceStrings.Get(3737)) == false) {
                    _rkmsKN = ResourceStrings.Get(3636) + string.Format("{0:X4}", (ushort)rt) + ResourceStrings.Get(1982) + errorCode.getErrorString(rt) + ResourceStrings.Get(292);
                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(_rkmsKN), RETURN_CODE.RETURN_CODE_DO_FAILURE, urlString);
                    return;
                }

                IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(_rkmsKN), RETURN_CODE.RETURN_CODE_DO_SUCCESS, urlString);
            }
            catch {
                IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, null, RETURN_CODE.RETURN_CODE_DO_FAILURE, IDT_Device._ip);
            }
        }
    }
}
