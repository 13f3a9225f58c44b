using System;
using System.Collections.Generic;
using System.Linq;
using IDTechSDK;
using System.Xml;
using PKIWeb.PKIService;

namespace PKIWeb
{
    /// <summary>
    /// SecureMSG and SecureMFG APIs are for DynaPro Mini ReaderLibNGA
    /// </summary>
    public class API
    {
        private static string SA_SaltLength = "2";
        private static string CE_PaddingMethod = "2";
        private static string FC_ServerSessionKey = "1";
        private static string RF_ReturnMethod = "0";
        private static string RG_HashAlgorithm = "1";
        private static string SuccessCode = "89";

        /// <summary>
        /// To Obtain a signed device certificate from SignCertSingle API Call
        /// The user can generate certificate from the PKI Web Service using one execution
        /// Steps: Get DeviceCSR, SerialNumber  -> webservice -> DeviceCert
        /// POST request to verify device CSR and generate a signed device certificate. 
        /// </summary>
        /// <param name="isTest">True: Use Test Cloud (PKITest) or False: Use production cloud (PKIMFG)</param>
        /// <param name="response">response from Web Service<param>
        public static RETURN_CODE pki_SignCertSingle(bool isTest, byte[] deviceCSR, string serialnum,
            ref byte[] deviceCert, ref string[] certlist,  ref string[] certvalue,
            ref string response)
        {
            // Starts as success, but every path below either overwrites it or returns directly.
            // Once the reply has passed the error check it is reset to RETURN_CODE_FAIL, so only a
            // matching certificate can bring success back.
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
                // An empty CSR is rejected before any network call, and response is left as the
                // caller passed it. A null deviceCSR throws at this Length access and is reported
                // by the catch block as RETURN_CODE_EXCPTION.
                if (deviceCSR.Length == 0)
                {
                    rt = RETURN_CODE.RETURN_CODE_INVALID_INPUT;
                }
                else
                {
                    string AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    // The CSR is sent to the service as the string that
                    // Common.getHexStringFromBytes produces, not as raw bytes.
                    string csrstring = Common.getHexStringFromBytes(deviceCSR);
                    string soapResult = "";

                    // isTest selects the proxy: PKIWeb.PKIService when true and PKIServiceMFG
                    // otherwise. Both branches fill the same header fields, so only the endpoint
                    // differs between them.
                    if (isTest)
                    {
                        CertService ws = new CertService();
                        PKIWeb.PKIService.SecuredWebServiceHeader s = new SecuredWebServiceHeader();
                        s.Username = AuthenticatedToken;
                        s.Password = "";
                        s.DeviceSerialNumber = serialnum;
                        // The same serial number fills both the device and the certificate serial
                        // fields. It is used again below to pick this device's certificate out of
                        // the reply.
                        s.CertSerialNumber = serialnum;
                        s.ProductName = "DynaProMini1A";
                        ws.SecuredWebServiceHeaderValue = s;

                        // The proxy result is turned into text with ToString, so that both the
                        // error check and the XML parser work on a string.
                        soapResult = ws.SigningSingleCert(csrstring).ToString();
                    }
                    else
                    {
                        PKIServiceMFG.CertService ws = new PKIServiceMFG.CertService();
                        PKIServiceMFG.SecuredWebServiceHeader s = new PKIServiceMFG.SecuredWebServiceHeader();
                        s.Username = AuthenticatedToken;
                        s.Password = "";
                        s.DeviceSerialNumber = serialnum;
                        s.CertSerialNumber = serialnum;
                        s.ProductName = "DynaProMini1A";
                        ws.SecuredWebServiceHeaderValue = s;

                        soapResult = ws.SigningSingleCert(csrstring).ToString();
                    }

                    // The caller's certlist is replaced here. ParseXMLString later resizes it to
                    // the number of ChildCert elements found, so 16 does not limit how many
                    // certificates can come back.
                    certlist = new string[16];
                    XMLParser xmlParser = new XMLParser();

                    // Any reply text that holds an <ErrorCode> element is treated as a service
                    // error. The raw reply is handed back in response, and no parsing is
                    // attempted.
                    if (soapResult.Contains("<ErrorCode>"))
                    {
                        response = soapResult;
                        return RETURN_CODE.RETURN_CODE_FAIL;
                    }
                    else
                    {
                        Array.Resize(ref certlist, 16);

                        // Defaulting to failure means that a reply with no ChildCert element, or
                        // with none whose name contains serialnum, returns RETURN_CODE_FAIL and
                        // leaves deviceCert unchanged.
                        rt = RETURN_CODE.RETURN_CODE_FAIL;
                        // XMLParser.ParseXMLString takes every ChildCert element. For each one it
                        // stores the text of its second child in certlist and the text of its
                        // third child in certvalue, and it returns false when no ChildCert exists.
                        // An element with too few children throws, and that exception ends in the
                        // catch below.
                        if (xmlParser.ParseXMLString(soapResult, "ChildCert", ref certlist, ref certvalue))
                        {
                            for (int i = 0; i < certlist.Length; i = i + 1)
                            {
                                // The first name that contains serialnum as a substring wins. For
                                // example, with serial "1234" an entry named "DEV1234A" matches.
                                // certlist and certvalue share indexes, so certvalue[i] is the
                                // value that belongs to the matched name, and it is converted back
                                // to bytes for deviceCert.
                                if (certlist[i].Contains(serialnum))
                                {
                                    deviceCert = Common.getByteArray(certvalue[i].ToString());
                                    rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                    break;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Any exception from the try block ends here, such as a network or SOAP fault,
                // invalid XML or a null input. In that case response carries only the message,
                // prefixed with "Exception: ".
                response = "Exception: " + e.Message.ToString();
                rt = RETURN_CODE.RETURN_CODE_EXCPTION;
            }
            // On success response is not written. The certificate comes back through deviceCert,
            // so response is only meaningful after a failure or an exception.
            return rt;
        }

        /// <summary>
        /// To Obtain a signed device certificate from DeviceCSR using WebService
        /// POST request to verify device CSR and generate a signed device certificate. 
        /// </summary>
        /// <param name="isTest">True: Use Test Cloud (PKITest) or False: Use production cloud (PKIMFG)</param>
        /// <param name="response">response from Web Service<param>
        public static RETURN_CODE pki_SignCert(bool isTest, byte[] deviceCSR, string serialnum,
            ref byte[] deviceCert, ref string[] certlist, ref string[] certvalue,
            ref string response)
        {
            // Follows the same steps as pki_SignCertSingle, but calls the service's Signing
            // operation and starts with a 64-slot certlist.
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
                // An empty CSR returns RETURN_CODE_INVALID_INPUT without a network call. A null
                // CSR throws here and becomes RETURN_CODE_EXCPTION.
                if (deviceCSR.Length == 0)
                {
                    rt = RETURN_CODE.RETURN_CODE_INVALID_INPUT;
                }
                else
                {
                    string AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    string csrstring = Common.getHexStringFromBytes(deviceCSR);
                    string soapResult = "";

                    if (isTest) {
                        CertService ws = new CertService();
                        PKIWeb.PKIService.SecuredWebServiceHeader s = new SecuredWebServiceHeader();
                        s.Username = AuthenticatedToken;
                        s.Password = "";
                        s.DeviceSerialNumber = serialnum;
                        s.CertSerialNumber = serialnum;
                        s.ProductName = "DynaProMini1A";
                        ws.SecuredWebServiceHeaderValue = s;

                        // Signing is called in both the test branch and the production branch,
                        // with the hex CSR string as its only argument.
                        soapResult = ws.Signing(csrstring).ToString();
                    }                        
                    else
                    {
                        PKIServiceMFG.CertService ws = new PKIServiceMFG.CertService();
                        PKIServiceMFG.SecuredWebServiceHeader s = new PKIServiceMFG.SecuredWebServiceHeader();
                        s.Username = AuthenticatedToken;
                        s.Password = "";
                        s.DeviceSerialNumber = serialnum;
                        s.CertSerialNumber = serialnum;
                        s.ProductName = "DynaProMini1A";
                        ws.SecuredWebServiceHeaderValue = s;

                        soapResult = ws.Signing(csrstring).ToString();
                    }

                    // The caller's certlist is replaced. The parser resizes it to the number of
                    // ChildCert elements found, so 64 is not a cap on the result.
                    certlist = new string[64];
                    XMLParser xmlParser = new XMLParser();

                    // A reply containing <ErrorCode> is returned raw in response with
                    // RETURN_CODE_FAIL, and parsing is skipped.
                    if (soapResult.Contains("<ErrorCode>"))
                    {
                        response = soapResult;
                        return RETURN_CODE.RETURN_CODE_FAIL;
                    }
                    else
                    {
                        Array.Resize(ref certlist, 64);

                        // Failure stays the result unless some returned certificate name contains
                        // serialnum.
                        rt = RETURN_CODE.RETURN_CODE_FAIL;
                        if (xmlParser.ParseXMLString(soapResult, "ChildCert", ref certlist, ref certvalue))
                        {
                            for (int i = 0; i < certlist.Length; i = i + 1)
                            {
                                // Takes the first name that contains serialnum. certvalue is
                                // index-aligned with certlist, so the matching value converts into
                                // deviceCert.
                                if (certlist[i].Contains(serialnum))
                                {
                                    deviceCert = Common.getByteArray(certvalue[i].ToString());
                                    rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception in the try block becomes RETURN_CODE_EXCPTION, with only its
                // message returned in response.
                response = "Exception: " + e.Message.ToString();
                rt = RETURN_CODE.RETURN_CODE_EXCPTION;
            }
            // As in pki_SignCertSingle, response is written only on an error reply or an
            // exception.
            return rt;
        }

        /// <summary>
        /// To Obtain a signed MFG SAS command from Server using WebService. 
        /// For devices supporting the MFG signed HID command format 
        /// [NOUNC(4Bytes)] [SERIALNUM(4Bytes)] [CMD_ID(1Byte)] [SUBCMD_ID(1Byte)] “A3D055” [RANDOM(64bytes)] 
        /// </summary>
        /// <param name="isTest">True: Use Test Cloud (PKITest) or False: Use production cloud (PKIMFG)</param>
        /// <param name="nouncebyte">nounce bype array [4 byte]</param>
        /// <param name="commandbyte">command byte array [1 bytes]</param>
        /// <param name="subcommandbyte">Subcommand byte array [1 byte]</param>
        /// <param name="serialnum">Device Serialnumber [8 byte]</param>
        /// <param name="response">WebService response containing error code and signed certificate,
        /// WebService fault or case exception, response display error message</param>
        public static RETURN_CODE pki_SignMFGCommand(bool isTest, 
            byte[] nouncebyte, byte[] commandbyte, byte[] subcommandbyte, string serialnum, byte[] commandData, 
            ref string response)
        {
            // Stays success unless the reply contains <ErrorCode> or an exception occurs. The
            // command check below returns early with its own code.
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
                string nounce = "";
                // Reference value for the command check. commandbyte is accepted only when its
                // string form equals the string form of this two-byte array.
                byte[] MFGINTE = new byte[2] { 0x88, 0xB2 };
                string cmd = Common.getHexStringFromBytes(commandbyte);

                // The check runs before any network call. On a mismatch the method returns
                // RETURN_CODE_INVALID_INPUT and puts the offending command text in response.
                if (Common.getHexStringFromBytes(commandbyte) != Common.getHexStringFromBytes(MFGINTE))
                {
                    response = "Invalid MFG SAS Request command, command = "+cmd;
                    return RETURN_CODE.RETURN_CODE_INVALID_INPUT;
                }

                // MFGCMD is the command string followed by the upper-cased subcommand string. It
                // is combined with the nonce below to form EchoMsg.
                string MFGCMD = cmd + Common.getHexStringFromBytes(subcommandbyte).ToUpper();

                nounce = Common.getHexStringFromBytes(nouncebyte).ToUpper();

                // The serial number is sent in two forms: as given, in DeviceSerialNumber, and as
                // StringHelper.ASCIItoHex output inside the payload.
                string snhex = StringHelper.ASCIItoHex(serialnum);
                // The payload order is nonce, serial, command, subcommand. With parts N, S, C and
                // U the payload is N+S+C+U, and any command data is appended after U.
                string inputhex = nounce + snhex + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte); 
                // commandData is optional. When it is null or empty the payload stays as built
                // above; otherwise its upper-cased string is appended after the subcommand.
                if (commandData != null)
                {
                    if ((commandData.Length != 0))
                    {
                        string dataContent = Common.getHexStringFromBytes(commandData).ToUpper();
                        inputhex = nounce + snhex + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + dataContent;
                    }
                }

                string soapResult = "";

                if (isTest)
                {
                    PKIWeb.PKIService.CertService ws = new PKIWeb.PKIService.CertService();
                    PKIWeb.PKIService.SecuredWebServiceHeader s = new PKIWeb.PKIService.SecuredWebServiceHeader();
                    s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.Password = "";
                    s.DeviceSerialNumber = serialnum;
                    s.AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    // EchoMsg is MFGCMD followed by the nonce, that is, command, subcommand and
                    // nonce in that order.
                    s.EchoMsg = MFGCMD + nounce;
                    // The whole payload is upper-cased before it is sent. The nonce and the
                    // optional data were already upper-cased, but the serial, command and
                    // subcommand parts were not.
                    s.DataContent = inputhex.ToUpper();
                    ws.SecuredWebServiceHeaderValue = s;

                    // MFGCommandSigning takes no arguments; everything the service receives
                    // travels in the header set just above.
                    soapResult = ws.MFGCommandSigning().ToString();
                }
                else
                {
                    PKIServiceMFG.CertService ws = new PKIServiceMFG.CertService();
                    PKIServiceMFG.SecuredWebServiceHeader s = new PKIServiceMFG.SecuredWebServiceHeader();
                    s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.Password = "";
                    s.DeviceSerialNumber = serialnum;
                    s.AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.EchoMsg = MFGCMD + nounce;
                    s.DataContent = inputhex.ToUpper();
                    ws.SecuredWebServiceHeaderValue = s;

                    soapResult = ws.MFGCommandSigning().ToString();
                }

                // Unlike the certificate methods, the raw reply is always returned in response, on
                // success as well as on failure. The caller takes the signed command from that
                // text.
                response = soapResult;
                // An error tag anywhere in the reply marks the call as failed. Otherwise the
                // initial success code stands.
                if (soapResult.Contains("<ErrorCode>"))
                {
                    rt = RETURN_CODE.RETURN_CODE_FAIL;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the helpers, the proxy or a null input all end here, with the
                // message prefixed by "Exception: ".
                response = "Exception: " + e.Message.ToString();
                rt = RETURN_CODE.RETURN_CODE_EXCPTION;
            }
            return rt;
        }


        /// <summary>
        /// To Obtain a signed MFG SAS command from Server using WebService. 
        /// For DynaPro Mini: BT and CTLS NGA signed HID command format 
        /// [NOUNC(4Bytes)] [SERIALNUM(4Bytes)] [CMD_ID(1Byte)] [SUBCMD_ID(1Byte)] “A3D055” [RANDOM(64bytes)] 
        /// </summary>
        /// <param name="isTest">True: Use Test Cloud  or False: Use production cloud </param>
        /// <param name="serialnum">Device Serialnumber [4 byte]</param>
        /// <param name="commandData">MFG command data to be sent to the device [dynamic size]</param>
        /// <param name="response">WebService response containing error code and signed certificate,
        /// WebService fault or case exception, response display error message</param>
        public static RETURN_CODE pki_SignMFGCommand_NGA(bool isTest, string serialnum, byte[] commandData, ref string response)
        {
            // Unlike pki_SignMFGCommand, this method does not check the command and does not test
            // commandData for null or empty.
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
                string snhex = StringHelper.ASCIItoHex(serialnum);

                // The whole commandData becomes the payload. No nonce, serial, command or
                // subcommand parts are added around it, unlike pki_SignMFGCommand.
                string inputhex = Common.getHexStringFromBytes(commandData);
                string soapResult = "";

                if (isTest)
                {
                    PKIWeb.PKIService.CertService ws = new PKIWeb.PKIService.CertService();
                    PKIWeb.PKIService.SecuredWebServiceHeader s = new PKIWeb.PKIService.SecuredWebServiceHeader();
                    s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.Password = "";
                    s.DeviceSerialNumber = serialnum;
                    s.AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    // EchoMsg carries the serial number exactly as given.
                    s.EchoMsg = serialnum;
                    s.DataContent = inputhex.ToUpper();
                    ws.SecuredWebServiceHeaderValue = s;

                    // The same MFGCommandSigning operation as pki_SignMFGCommand is used, with the
                    // header as its only input.
                    soapResult = ws.MFGCommandSigning().ToString();
                }
                else
                {
                    PKIServiceMFG.CertService ws = new PKIServiceMFG.CertService();
                    PKIServiceMFG.SecuredWebServiceHeader s = new PKIServiceMFG.SecuredWebServiceHeader();
                    s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.Password = "";
                    s.DeviceSerialNumber = serialnum;
                    s.AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.EchoMsg = serialnum;
                    s.DataContent = inputhex.ToUpper();
                    ws.SecuredWebServiceHeaderValue = s;

                    soapResult = ws.MFGCommandSigning().ToString();
                }

                // The raw reply is always returned in response, and the return code only tells
                // whether it contains <ErrorCode>.
                response = soapResult;
                if (soapResult.Contains("<ErrorCode>"))
                {
                    rt = RETURN_CODE.RETURN_CODE_FAIL;
                }
            }
            catch (Exception e)
            {
                response = "Exception: " + e.Message.ToString();
                rt = RETURN_CODE.RETURN_CODE_EXCPTION;
            }
            return rt;
        }
    
    
    
    
        /// <summary>
        /// To Obtain a signed SecureMSG command from Server using WebService. 
        /// For devices supporting the MFG signed HID command format 
        /// [NOUNC(4Bytes)] [SERIALNUM(4Bytes)] [CMD_ID(1Byte)] [SUBCMD_ID(1Byte)] “A3D055” [RANDOM(64bytes)] 
        /// </summary>
        /// <param name="isTest">True: Use Test Cloud (PKITest) or False: Use production cloud (PKIMFG)</param>
        /// <param name="nouncebyte">nounce bype array [4 byte]</param>
        /// <param name="commandbyte">command byte array [1 bytes]</param>
        /// <param name="subcommandbyte">Subcommand byte array [1 byte]</param>
        /// <param name="serialnum">Device Serialnumber [8 byte]</param>
        /// <param name="response">WebService response containing error code and signed certificate,
        /// WebService fault or case exception, response display error message</param>
        public static RETURN_CODE pki_SignSecureMSG(bool isTest, 
            byte[] nouncebyte, byte[] commandbyte, byte[] subcommandbyte, string serialnum, byte[] commandData, 
            ref string response)
        {
            // Stays success unless the command check fails, the reply contains <ErrorCode>, or an
            // exception occurs.
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {

                string nounce = "";
                // The same two-byte command check as pki_SignMFGCommand; any other commandbyte
                // returns RETURN_CODE_INVALID_INPUT before any network call.
                byte[] MFGINTE = new byte[2] { 0x88, 0xB2 };
                string cmd = Common.getHexStringFromBytes(commandbyte);
                if (Common.getHexStringFromBytes(commandbyte) != Common.getHexStringFromBytes(MFGINTE))
                {
                    response = "Invalid MFG SAS Request command, command = "+cmd;
                    return RETURN_CODE.RETURN_CODE_INVALID_INPUT;
                }

                // The nonce string is upper-cased. It is used both at the head of the payload and
                // alone as EchoMsg.
                nounce = Common.getHexStringFromBytes(nouncebyte).ToUpper();

                string snhex = StringHelper.ASCIItoHex(serialnum);
                // cmd is reused here. It now holds the payload in the same nonce, serial, command,
                // subcommand order as pki_SignMFGCommand.
                cmd = nounce + snhex + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte); 
                // Non-empty commandData is appended in upper case after the subcommand. A null or
                // empty value leaves the payload without data.
                if (commandData != null)
                {
                    if ((commandData.Length != 0))
                    {
                        string dataContent = Common.getHexStringFromBytes(commandData).ToUpper();
                        cmd = nounce + snhex + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + dataContent;
                    }
                }

                string soapResult = "";

                if (isTest)
                {
                    PKIWeb.PKIService.CertService ws = new PKIWeb.PKIService.CertService();
                    PKIWeb.PKIService.SecuredWebServiceHeader s = new PKIWeb.PKIService.SecuredWebServiceHeader();
                    s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.Password = "";
                    s.DeviceSerialNumber = serialnum;
                    s.AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    // EchoMsg is only the nonce here, whereas pki_SignMFGCommand puts the command
                    // and subcommand in front of it.
                    s.EchoMsg = nounce;
                    s.DataContent = cmd.ToUpper();
                    ws.SecuredWebServiceHeaderValue = s;

                    // MSGSigning is called instead of MFGCommandSigning, which is the main
                    // difference from pki_SignMFGCommand.
                    soapResult = ws.MSGSigning().ToString();
                }
                else
                {
                    PKIServiceMFG.CertService ws = new PKIServiceMFG.CertService();
                    PKIServiceMFG.SecuredWebServiceHeader s = new PKIServiceMFG.SecuredWebServiceHeader();
                    s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.Password = "";
                    s.DeviceSerialNumber = serialnum;
                    s.AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.EchoMsg = nounce;
                    s.DataContent = cmd.ToUpper();
                    ws.SecuredWebServiceHeaderValue = s;

                    soapResult = ws.MSGSigning().ToString();
                }

                // The raw reply is always handed back, so callers read the signed result from
                // response.
                response = soapResult;
                if (soapResult.Contains("<ErrorCode>"))
                {
                    rt = RETURN_CODE.RETURN_CODE_FAIL;
                }
            }
            catch (Exception e)
            {
                response = "Exception: " + e.Message.ToString();
                rt = RETURN_CODE.RETURN_CODE_EXCPTION;
            }
            return rt;
        }

        
        
        /// <summary>
        /// To Obtain a signed SecureMSG command from Server using WebService. 
        /// For devices supporting the BT and CTLS encrypted HID command format 
        /// FFEF0000A3B055 [DataContent] 
        /// </summary>
        /// <param name="isTest">True: Use Test Cloud (PKITest) or False: Use production cloud (PKIMFG)</param>
        /// <param name="commandData">SecureMSG command data to be sent to the device</param>
        /// <param name="response">WebService response containing error code and signed certificate,
        /// WebService fault or case exception, response display error message</param>
        public static RETURN_CODE pki_SecureMSG(bool isTest, byte[] commandData, 
            ref string response)
        {
            // Stays success unless the input is empty, the reply has an error tag, or an exception
            // occurs.
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
                // Empty data returns RETURN_CODE_INVALID_INPUT without a network call, and
                // response is left unchanged. Null data throws here and becomes
                // RETURN_CODE_EXCPTION.
                if (commandData.Length == 0)
                {
                    rt = RETURN_CODE.RETURN_CODE_INVALID_INPUT;
                }
                else
                {
                    string inputhex = Common.getHexStringFromBytes(commandData);
                    string AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    string soapResult = "";
                    if (isTest)
                    {
                        PKIWeb.PKIService.CertService ws = new PKIWeb.PKIService.CertService();
                        PKIWeb.PKIService.SecuredWebServiceHeader s = new PKIWeb.PKIService.SecuredWebServiceHeader();
                        s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                        s.Password = "";
                        // This method takes no serial number, so a fixed sixteen-character serial
                        // string is sent instead.
                        s.DeviceSerialNumber = "0000000000000000";
                        s.AuthenticatedToken = AuthenticatedToken;
                        s.EchoMsg = AuthenticatedToken;
                        s.DataContent = inputhex.ToUpper();
                        ws.SecuredWebServiceHeaderValue = s;

                        // MSGSigning receives the header only, with the upper-cased data string as
                        // DataContent.
                        soapResult = ws.MSGSigning().ToString();
                    }
                    else
                    {
                        PKIServiceMFG.CertService ws = new PKIServiceMFG.CertService();
                        PKIServiceMFG.SecuredWebServiceHeader s = new PKIServiceMFG.SecuredWebServiceHeader();
                        s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                        s.Password = "";
                        s.DeviceSerialNumber = "0000000000000000";
                        s.AuthenticatedToken = AuthenticatedToken;
                        s.EchoMsg = AuthenticatedToken;
                        s.DataContent = inputhex.ToUpper();
                        ws.SecuredWebServiceHeaderValue = s;

                        soapResult = ws.MSGSigning().ToString();
                    }
                    // The raw reply is returned on success and on failure alike.
                    response = soapResult;
                    if (soapResult.Contains("<ErrorCode>"))
                    {
                        rt = RETURN_CODE.RETURN_CODE_FAIL;
                    }
                }
            }
            catch (Exception e)
            {
                response = "Exception: " + e.Message.ToString();
                rt = RETURN_CODE.RETURN_CODE_EXCPTION;
            }
            return rt;
        }

        /// <summary>
        /// To Obtain a signed SecureMFG command from Server using WebService. 
        /// For devices supporting the BT and CTLS encrypted HID command format 
        /// FFEF0000A3D055 [DataContent] 
        /// </summary>
        /// <param name="isTest">True: Use Test Cloud (PKITest) or False: Use production cloud (PKIMFG)</param>
        /// <param name="commandData">SecureMSG command data to be sent to the device</param>
        /// <param name="serialnum">Device Serialnumber</param>
        /// <param name="response">WebService response containing error code and signed certificate,
        /// WebService fault or case exception, response display error message</param>
        public static RETURN_CODE pki_SecureMFG(bool isTest, byte[] commandData, string serialnum,
            ref string response)
        {
            // Stays success unless the input is empty, the reply has an error tag, or an exception
            // occurs.
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
                // Empty data returns RETURN_CODE_INVALID_INPUT without a network call. Null data
                // throws here and is reported by the catch block.
                if (commandData.Length == 0)
                {
                    rt = RETURN_CODE.RETURN_CODE_INVALID_INPUT;
                }
                else
                {
                    string inputhex = Common.getHexStringFromBytes(commandData);
                    string AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    string soapResult = "";

                    if (isTest)
                    {
                        PKIWeb.PKIService.CertService ws = new PKIWeb.PKIService.CertService();
                        PKIWeb.PKIService.SecuredWebServiceHeader s = new PKIWeb.PKIService.SecuredWebServiceHeader();
                        s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                        s.Password = "";
                        // The header sends the same fixed sixteen-character serial string as
                        // pki_SecureMSG.
                        s.DeviceSerialNumber = "0000000000000000";
                        s.AuthenticatedToken = AuthenticatedToken;
                        s.EchoMsg = AuthenticatedToken;
                        s.DataContent = inputhex.ToUpper();
                        ws.SecuredWebServiceHeaderValue = s;

                        // The only difference from pki_SecureMSG is that MFGCommandSigning is
                        // called instead of MSGSigning.
                        soapResult = ws.MFGCommandSigning().ToString();
                    }
                    else
                    {
                        PKIServiceMFG.CertService ws = new PKIServiceMFG.CertService();
                        PKIServiceMFG.SecuredWebServiceHeader s = new PKIServiceMFG.SecuredWebServiceHeader();
                        s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                        s.Password = "";
                        s.DeviceSerialNumber = "0000000000000000";
                        s.AuthenticatedToken = AuthenticatedToken;
                        s.EchoMsg = AuthenticatedToken;
                        s.DataContent = inputhex.ToUpper();
                        ws.SecuredWebServiceHeaderValue = s;

                        soapResult = ws.MFGCommandSigning().ToString();
                    }
                    // The raw reply is returned in response whether or not it contains
                    // <ErrorCode>.
                    response = soapResult;
                    if (soapResult.Contains("<ErrorCode>"))
                    {
                        rt = RETURN_CODE.RETURN_CODE_FAIL;
                    }
                }
            }
            catch (Exception e)
            {
                response = "Exception: " + e.Message.ToString();
                rt = RETURN_CODE.RETURN_CODE_EXCPTION;
            }
            return rt;
        }

        /// <summary>
        /// To Obtain a signed SecureMSG command from Server using WebService. 
        /// For DynaPro Mini: BT and CTLS NGA signed HID command format 
        /// FFEF0000A3B055 [DataContent]
        /// </summary>
        /// <param name="isTest">True: Use Test Cloud (PKITest) or False: Use production cloud (PKIMFG)</param>
        /// <param name="commandData">SecureMSG command data to be sent to the device</param>
        /// <param name="serialnum">Device Serialnumber</param>
        /// <param name="response">WebService response containing error code and signed certificate,
        /// WebService fault or case exception, response display error message</param>
        public static RETURN_CODE pki_SignSecureMSG_NGA(bool isTest, string serialnum, byte[] commandData, ref string response)
        {
            // Stays success unless the reply contains <ErrorCode> or an exception occurs. There is
            // no input check.
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
                // The whole commandData is sent as the payload, upper-cased, with nothing
                // prepended.
                string inputhex = Common.getHexStringFromBytes(commandData).ToUpper();
                // The ASCIItoHex form of the serial is sent as EchoMsg, while DeviceSerialNumber
                // gets the serial as given.
                string snhex = StringHelper.ASCIItoHex(serialnum);
                string soapResult = "";

                if (isTest)
                {
                    PKIWeb.PKIService.CertService ws = new PKIWeb.PKIService.CertService();
                    PKIWeb.PKIService.SecuredWebServiceHeader s = new PKIWeb.PKIService.SecuredWebServiceHeader();
                    s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.Password = "";
                    s.DeviceSerialNumber = serialnum;
                    s.AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.EchoMsg = snhex;
                    s.DataContent = inputhex.ToUpper();
                    ws.SecuredWebServiceHeaderValue = s;

                    // MSGSigning receives the header only. This mirrors pki_SignMFGCommand_NGA but
                    // uses a different operation and a different EchoMsg.
                    soapResult = ws.MSGSigning().ToString();
                }
                else
                {
                    PKIServiceMFG.CertService ws = new PKIServiceMFG.CertService();
                    PKIServiceMFG.SecuredWebServiceHeader s = new PKIServiceMFG.SecuredWebServiceHeader();
                    s.Username = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.Password = "";
                    s.DeviceSerialNumber = serialnum;
                    s.AuthenticatedToken = Environment.UserDomainName + @"\" + Environment.UserName;
                    s.EchoMsg = snhex;
                    s.DataContent = inputhex.ToUpper();
                    ws.SecuredWebServiceHeaderValue = s;

                    soapResult = ws.MSGSigning().ToString();
                }

                // The raw reply is always returned, and the error check decides only the return
                // code.
                response = soapResult;
                if (soapResult.Contains("<ErrorCode>"))
                {
                    rt = RETURN_CODE.RETURN_CODE_FAIL;
                }
            }
            catch (Exception e)
            {
                response = "Exception: " + e.Message.ToString();
                rt = RETURN_CODE.RETURN_CODE_EXCPTION;
            }
            return rt;
        }
    }


    /// <summary>
    /// This class is written for webservice call
    /// </summary>
    public class XML
    {
        /// <summary>
        /// This method is ued in ReaderLibNGA
        /// </summary>
        /// <param name="XMLstring"></param>
        /// <param name="serialnum"></param>
        /// <param name="tagname"></param>
        /// <param name="certlist"></param>
        /// <param name="valuelist"></param>
        /// <returns></returns>
        public bool ParseXMLStringToByte(string XMLstring, string serialnum, string tagname, ref string[] certlist, ref string[] valuelist)
        {
            // XmlResolver is set to null, so a DTD or entity references in the reply are not
            // fetched while loading.
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            int i = 0;
            xDoc.LoadXml(XMLstring);
            // GetElementsByTagName matches elements named tagname at any depth, in document order.
            XmlNodeList nodelist = xDoc.GetElementsByTagName(tagname);
            int ilist = nodelist.Count;

            // Both output arrays are sized to the match count, so any slot the loop below does not
            // fill stays null.
            Array.Resize(ref certlist, ilist);
            Array.Resize(ref valuelist, ilist);
            i = 0;
            // Only every fourth match is read: indexes 0, 4, 8 and so on, while the index is at
            // most Count - 5. With 9 matches it reads 0 and 4; with fewer than 5 it reads none.
            for (; i <= (nodelist.Count - 5);)
            {
                // The result is discarded, but each element that is read must have at least six
                // child nodes. Otherwise Item(5) is null and the call throws
                // NullReferenceException, which this method does not catch.
                nodelist[i].ChildNodes.Item(5).InnerText.Trim();
                // The second and third child texts are trimmed, upper-cased and stored at the same
                // index in certlist and valuelist.
                certlist[i] = nodelist[i].ChildNodes.Item(1).InnerText.Trim().ToUpper();
                valuelist[i] = nodelist[i].ChildNodes.Item(2).InnerText.Trim().ToUpper();
                i = i + 4;
            }
            // The result depends only on the array length, so any match at all gives true, even
            // when the loop read nothing.
            if (certlist.Length != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This method is ued in ReaderLibNGA
        /// </summary>
        /// <param name="XMLstring"></param>
        /// <param name="tagname"></param>
        /// <param name="fieldlist"></param>
        /// <param name="valuelist"></param>
        /// <returns></returns>
        public bool ParseXMLString(string XMLstring, string tagname, ref string[] fieldlist, ref string[] valuelist)
        {
            // XmlResolver is null, so external entities are not resolved. LoadXml throws on
            // malformed text, and this method does not catch it.
            XmlDocument docx = new XmlDocument();
            docx.XmlResolver = null;

            docx.LoadXml(XMLstring);
            
            // SelectNodes treats tagname as an XPath expression relative to the document node, so
            // a plain name matches only the root element, not nested elements.
            XmlNodeList nodelist = docx.SelectNodes(tagname);
            if (nodelist.Count == 0)
                return false;

            List<string> fieldlist0 = new List<string>();
            List<string> valuelist0 = new List<string>();

            foreach (XmlNode root in nodelist)
            {
                // Takes children 0, 4, 8 and so on, while the index is below Count - 3. With 8
                // children it takes 0 and 4; with 3 or fewer it takes none.
                for (int i = 0; i < root.ChildNodes.Count - 3; i = i + 4)
                {
                    XmlNode node = root.ChildNodes[i];
                    // The child's element name is stored as the field, and its full inner text,
                    // untrimmed, as the value.
                    fieldlist0.Add(node.Name.ToString());
                    valuelist0.Add(node.InnerText.ToString());
                }
            }
            Array.Resize(ref fieldlist, fieldlist0.Count());
            Array.Resize(ref valuelist, valuelist0.Count());
            // ToArray gives the caller arrays sized exactly to the entries collected across all
            // matched roots.
            fieldlist = fieldlist0.ToArray();
            valuelist = valuelist0.ToArray();
            // Returns false when no child was taken, even if a root matched.
            if (fieldlist.Length != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This method is ued in DynaPro Mini ReaderLibNGA
        /// </summary>
        /// <param name="XMLstring"></param>
        /// <param name="tagname"></param>
        /// <param name="fieldlist"></param>
        /// <param name="valuelist"></param>
        /// <returns></returns>
        public bool ParseXMLStringeRROR(string XMLstring, string tagname, ref string[] fieldlist, ref string[] valuelist)
        {
            // XmlResolver is null, so external entities are not fetched while the reply is loaded.
            XmlDocument docx = new XmlDocument();
            docx.XmlResolver = null;

            int cnt = 0;
            docx.LoadXml(XMLstring);

            // As in ParseXMLString, a plain tagname selects only a matching root element.
            XmlNodeList nodelist = docx.SelectNodes(tagname);
            if (nodelist.Count == 0)
                return false;

            List<string> fieldlist0 = new List<string>();
            List<string> valuelist0 = new List<string>();

            foreach (XmlNode root in nodelist)
            {
                // Each matched root resizes both arrays to its own child count, and Array.Resize
                // keeps the entries already written.
                int rootcount = root.ChildNodes.Count;

                // With 8 children the arrays get 8 slots but only 2 are written, so trailing slots
                // stay null or keep earlier contents.
                Array.Resize(ref fieldlist, rootcount);
                Array.Resize(ref valuelist, rootcount);

                for (int i = 0; i < root.ChildNodes.Count - 3; i = i + 4)
                {
                    XmlNode node = root.ChildNodes[i];
                    // Names and trimmed texts are packed from index 0 using cnt, not stored at the
                    // child index.
                    fieldlist[cnt] = node.Name;
                    valuelist[cnt] = node.InnerText.Trim();
                    cnt = cnt + 1;
                }
            }

            // Returns true whenever the last matched root had any child nodes, even if the loop
            // wrote nothing.
            if (fieldlist.Length != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This method is ued in ReaderLibNGA
        /// </summary>
        /// <param name="XMLstring"></param>
        /// <param name="tagname"></param>
        /// <param name="certlist"></param>
        /// <param name="valuelist"></param>
        /// <returns></returns>
        public bool ParseXMLCerts(string XMLstring, string tagname, ref string[] certlist, ref string[] valuelist)
        {
            // XmlResolver is null, so external references in the reply are not resolved.
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            int i = 0;
            xDoc.LoadXml(XMLstring);
            XmlNodeList nodelist = xDoc.GetElementsByTagName(tagname);
            int ilist = nodelist.Count;

            Array.Resize(ref certlist, ilist);
            Array.Resize(ref valuelist, ilist);
            // Reads matches 0, 3, 6 and so on, while the index is at most Count - 6. With 9
            // matches it reads 0 and 3; with fewer than 6 it reads none.
            for (i = 0; i <= nodelist.Count - 6;)
            {
                // Each element that is read needs at least three child nodes, or Item(2) is null
                // and the access throws.
                nodelist[i].ChildNodes.Item(2).InnerText.Trim();
                // Texts are trimmed but, unlike ParseXMLStringToByte, not upper-cased.
                certlist[i] = nodelist[i].ChildNodes.Item(1).InnerText.Trim();
                valuelist[i] = nodelist[i].ChildNodes.Item(2).InnerText.Trim();
                i = i + 3;
            }
            if (certlist.Length != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// This class is written for DynaPro Mini
    /// </summary>
    public class XMLParser
    {
        /// <summary>
        /// This method is ued in DynaPro Mini ReaderLibNGA
        /// </summary>
        /// <param name="XMLstring"></param>
        /// <param name="serialnum"></param>
        /// <param name="tagname"></param>
        /// <param name="certlist"></param>
        /// <param name="valuelist"></param>
        /// <returns></returns>
        public bool ParseXMLStringToByte(string XMLstring, string serialnum, string tagname, ref string[] certlist, ref string[] valuelist)
        {
            // XmlResolver is null, so external entities are not loaded.
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            int i = 0;
            xDoc.LoadXml(XMLstring);
            XmlNodeList nodelist = xDoc.GetElementsByTagName(tagname);
            int ilist = nodelist.Count;

            Array.Resize(ref certlist, ilist);
            Array.Resize(ref valuelist, ilist);
            i = 0;
            // The same stepping as XML.ParseXMLStringToByte: matches 0, 4, 8 and so on, while the
            // index is at most Count - 5.
            while (i <= (nodelist.Count - 5))
            {
                // Requires at least six child nodes on each element that is read; Item(5) is null
                // otherwise and the call throws.
                nodelist[i].ChildNodes.Item(5).InnerText.Trim();
                // The second and third child texts are trimmed and upper-cased into index-aligned
                // entries.
                certlist[i] = nodelist[i].ChildNodes.Item(1).InnerText.Trim().ToUpper();
                valuelist[i] = nodelist[i].ChildNodes.Item(2).InnerText.Trim().ToUpper();
                i = i + 4;
            }
            // Any match gives true, because the arrays were already sized to the match count.
            if (certlist.Length != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This method is ued in ReaderLibNGA
        /// </summary>
        /// <param name="XMLstring"></param>
        /// <param name="tagname"></param>
        /// <param name="fieldlist"></param>
        /// <param name="valuelist"></param>
        /// <returns></returns>
        public bool ParseXMLString(string XMLstring, string tagname, ref string[] fieldlist, ref string[] valuelist)
        {
            // The API certificate methods use this parser for ChildCert elements.
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            int i = 0;
            xDoc.LoadXml(XMLstring);
            // Every element named tagname at any depth is read, one per index, unlike the stepped
            // loops in the XML class.
            XmlNodeList nodelist = xDoc.GetElementsByTagName(tagname);
            int ilist = nodelist.Count;

            // The outputs are resized to the match count, replacing the caller's sizes; this is
            // why the 16 or 64 slots set by the API methods do not cap the result.
            Array.Resize(ref fieldlist, ilist);
            Array.Resize(ref valuelist, ilist);
            for (i = 0; i < nodelist.Count; )
            {
                // Each matched element needs at least three child nodes. On a shorter element,
                // Item(1) or Item(2) is null and the access throws, which the API methods report
                // as an exception code.
                nodelist[i].ChildNodes.Item(1).InnerText.Trim();
                // XmlDocument does not preserve whitespace by default, so indentation is not
                // counted as a child node. Item(1) and Item(2) are therefore the second and third
                // child nodes of real content.
                fieldlist[i] = nodelist[i].ChildNodes.Item(1).InnerText.Trim();
                valuelist[i] = nodelist[i].ChildNodes.Item(2).InnerText.Trim();
                i = i + 1;
            }
            // Returns false only when no element named tagname exists.
            if (fieldlist.Length != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This method is ued in DynaPro Mini ReaderLibNGA
        /// </summary>
        /// <param name="XMLstring"></param>
        /// <param name="tagname"></param>
        /// <param name="fieldlist"></param>
        /// <param name="valuelist"></param>
        /// <returns></returns>
        public bool ParseXMLElement(string XMLstring, string tagname, ref string[] fieldlist, ref string[] valuelist)
        {
            // XmlResolver is null, so the reply's external references are not fetched.
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.LoadXml(XMLstring);
            int len = xDoc.GetElementsByTagName(tagname).Count;
            
            // fieldlist is never touched; only valuelist is resized to the match count and filled.
            Array.Resize(ref valuelist, len);
            XmlNodeList nodelist = xDoc.GetElementsByTagName(tagname);
            for (int i = 0; i < nodelist.Count; i += 1 )
            {
                // InnerXml keeps child markup, so a nested element comes back as text that
                // includes its tags, not just its text content.
                valuelist[i] = nodelist[i].InnerXml;
                    // Each value is also written to the console as it is read.
                    Console.WriteLine(nodelist[i].InnerXml);
            }
            // Returns true when at least one element named tagname was found.
            if (valuelist.Length != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
