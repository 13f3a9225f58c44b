using System;
using System.Net;
using System.IO;
using System.Text;
using System.Linq;

namespace RALRINORWeb
{

    /// <summary>
    /// Runs remote key injection. Each flow alternates between the connected reader, reached
    /// through the IDTechSDK shared controller or IDTechComm, and a key host reached by HTTP POST.
    /// Each host reply's payload becomes the next device command, so the steps must run in the
    /// order written. Progress and errors are appended to strOutputLog. All flows share the SDK's
    /// static controller and IDTechComm flags.
    /// </summary>
    public class API
    {
        private const string CE_PaddingMethod = "2";
        private const string SA_SaltLength = "2";
        private const string FC_ServerSessionKey = "1";
        private const string RF_ReturnMethod = "0";
        private const string RG_HashAlgorithm = "1";
        /// <summary>
        /// Checks in this class compare against CmdString.SuccessCode; this constant is not the one
        /// they read.
        /// </summary>
        private const string SuccessCode = "89";
        private const string strMessageDeviceRALRINORIdentified = "Device identified for RALRINOR.";
        private const string strMessageDeviceCertReceived = "Device certificate was received.";
        private const string strMessageHostCertReceived = "Host certificates were received.";
        private const string strMessageHostCertValidated = "Host certificates were validated.";
        private const string strMessageHostCertValidatedErr = "Error validating Host certificates.";
        private const string strMessageDeviceKeyRequest = "Key request from device was successful.";
        private const string strMessageDeviceKeyRequestErr = "Device failed on Key Request command.";
        private const string strMessageHostKeyRequest = "Received key from the host.";
        private const string strMessageHostKeyRequestErr = "Error receiving key from the host.";
        private const string strMessageDeviceLoadKey = "Device successfully loaded the key.";
        private const string strMessageDeviceLoadKeyErr = "Device failed to load the key.";
        private const string strMessageDeviceVerifyKey = "Device key verification command was successful.";
        private const string strMessageDeviceVerifyKeyErr = "Device failed on key verification command.";
        private const string strMessageHostVerifyKeyErr = "Host failed to verify device key loaded. Device sent wrong message.";

        // Get Custom KSID and BDK for specified user ID.
        public static bool GetCustomKeys(bool IsTest, bool isMFG, string username, ref string responseText)
        {
            // Only WebException is caught below; any other exception thrown while building or
            // sending the request reaches the caller.
            try
            {
                // The body is CmdString.VM with the user name appended directly, with no separator
                // or encoding.
                string requestString = CmdString.VM + username;

                // With useV2 at 0, the portal is chosen as follows: the test portal when IsTest;
                // otherwise the manufacturing portal when isMFG; otherwise the production portal.
                // The v2 URLs are chosen only when useV2 is positive.
                int useV2 = 0;
                string portalURL = CmdString.GetCustomKeys_Portal;
                if (!IsTest)
                {
                    portalURL = CmdString.GetCustomKeys_Portal_Prod;
                    if (isMFG)
                    {
                        portalURL = CmdString.GetCustomKeys_Portal_Mfg;
                        if (useV2 > 0)
                        {
                            portalURL = CmdString.GetCustomKeys_Portal_Mfg_v2;
                        }                        
                    }
                    else
                    {
                        if (useV2 > 0)
                        {
                            portalURL = CmdString.GetCustomKeys_Portal_Prod_v2;
                        }
                    }
                }
                else if (useV2 > 0)
                {
                    portalURL = CmdString.GetCustomKeys_Portal_Test_v2;
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(portalURL);
                request.ContentType = CmdString.CONTENT_TYPE;
                request.Method = CmdString.POST_METHOD;
                // ContentLength must equal the UTF-8 byte count of the text written below, not its
                // character count. A user name with non-ASCII characters makes the two differ.
                byte[] bytes = Encoding.UTF8.GetBytes(requestString);
                request.ContentLength = bytes.Length;
                StreamWriter requestStream = new StreamWriter(request.GetRequestStream());
                requestStream.Write(requestString);
                requestStream.Flush();

                // The reply is upper-cased before CmdString.SUCCESS is stripped, so that marker
                // matches only in upper case. Replace removes every occurrence, not only a leading
                // one. An empty body still returns true with an empty responseText.
                using (StreamReader sr = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {
                    string responseString = sr.ReadToEnd();
                    responseString = responseString.ToUpper();
                    responseText = responseString.Replace(CmdString.SUCCESS, "");

                    return true;
                }
            }
            catch (WebException ex)
            {
                responseText = ex.Message.ToString();
                // For an HTTP error status, the server's body replaces the exception message even
                // when that body is empty. Other failures keep ex.Message.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        responseText = sr.ReadToEnd();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Posts postData to the key host and returns the cleaned reply in responseText. isMfg
        /// changes neither the URL nor the body. Returns false on any WebException; responseText
        /// then holds the server's error body when one was sent, else the exception message.
        /// </summary>
        private static bool ProcessRALRINOR(bool IsTest, bool isMfg, string postData, ref string responseText)
        {
            string msgBaseURL = CmdString.KeyHost;
            if (IsTest)
            {
                msgBaseURL = CmdString.KeyHostTest;
            }


            // Test requests carry postData twice: in the query string after CmdString.MSCR, and
            // again as the POST body.
            string requestURL = msgBaseURL + CmdString.ProcessJson + "?" + CmdString.MSCR + postData;
            // Production always posts to CmdString.JsonRALRINOR. msgBaseURL and the query built
            // above are dropped, so the data travels only in the body.
            if (!IsTest)
            {
                 requestURL = CmdString.JsonRALRINOR;
            }

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestURL);               
                request.ContentType = CmdString.CONTENT_TYPE;
                request.Method = CmdString.POST_METHOD;
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
                request.ContentLength = bytes.Length;
                StreamWriter requestWriter = new StreamWriter(request.GetRequestStream());
                requestWriter.Write(postData);
                requestWriter.Flush();

                using (StreamReader sr = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {
                    string responseString = sr.ReadToEnd();
                    responseString = responseString.ToUpper();
                    responseText = responseString.Replace(CmdString.SUCCESS, "");

                    return true;
                }
            }
            catch (WebException ex)
            {
                responseText = ex.Message.ToString();
                string errResult = "";

                // An unresolved host name is reported with the URL in front, so the log shows
                // which host could not be found. This exits before any error body is read.
                if (responseText == CmdString.ERR_REMOTE_NAME_NOT_RESOLVED)
                {
                    responseText = requestURL + "\n" + ex.Message.ToString();
                    return false;
                }

                //get the error response from msg server
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        errResult = sr.ReadToEnd();
                    }
                }

                // An error body replaces the exception message only when it is non-empty.
                if (!string.IsNullOrEmpty(errResult))
                {
                    responseText = errResult;
                }
            }

            return false;
        }

        /// <summary>
        /// Status-report endpoint. spControllerID fills the SCP parameter and CS is left empty in
        /// the URL; the payload is sent only as the body.
        /// </summary>
        private static bool ProcessRALRINOR_LegacyAPI(bool isTest, string postData, ref string responseText)
        {
            string spControllerID = "123"; //reference name for portal visibility
            spControllerID = "123"; //reference name for portal visibility
            string RKM_URL = CmdString.KeyHost + "api/StatusReport?SCP=" + spControllerID + "&CS=";
            try
            {
                if (isTest)
                {
                    RKM_URL = CmdString.KeyHostTest + "api/StatusReport?SCP=" + spControllerID + "&CS=";
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(RKM_URL);
                request.ContentType = CmdString.CONTENT_TYPE;
                request.Method = CmdString.POST_METHOD;
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
                request.ContentLength = bytes.Length;
                StreamWriter requestWriter = new StreamWriter(request.GetRequestStream());
                requestWriter.Write(postData);
                requestWriter.Flush();

                using (StreamReader sr = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {
                    string responseString = sr.ReadToEnd();
                    responseString = responseString.ToUpper();
                    responseText = responseString.Replace(CmdString.SUCCESS, "");

                    return true;
                }
            }
            catch (WebException ex)
            {
                responseText = ex.Message.ToString();
                string errResult = "";

                // Unlike ProcessRALRINOR, the unresolved-host message is returned without the URL.
                if (responseText == CmdString.ERR_REMOTE_NAME_NOT_RESOLVED)
                {
                    return false;
                }

                //get the error response from msg server
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        errResult = sr.ReadToEnd();
                    }
                }

                if (!string.IsNullOrEmpty(errResult))
                {
                    responseText = errResult;
                }
            }

            return false;
        }

        /// <summary>
        /// Test and production both start from CmdString.KeyHost and differ only in path: test uses
        /// "StatusReport?SCP=", production "sym/api/StatusReport?SCP=". CmdString.KeyHostTest is
        /// used only when isTestv5 is set.
        /// </summary>
        private static bool ProcessSymmetricRALRINOR(bool isTest, string postData, ref string responseText)
        {
            try
            {
                bool isTestv5 = false;
                string spControllerID = "123";

                string msgBaseURL = CmdString.KeyHost;
                string RKM_URL = msgBaseURL + "StatusReport?SCP=";
                if (!isTest)
                {
                    RKM_URL = CmdString.KeyHost + "sym/api/StatusReport?SCP=";
                }
                if (isTestv5)
                {
                    msgBaseURL = CmdString.KeyHostTest;
                    RKM_URL = msgBaseURL + "StatusReport?SCP=";
                }
                // For production the URL is KeyHost + "sym/api/StatusReport?SCP=" + "123" +
                // CmdString.MSCR. Callers also start postData with CmdString.MSCR, so that prefix
                // appears in both the URL and the body.
                RKM_URL = RKM_URL + spControllerID + CmdString.MSCR;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(RKM_URL);
                request.ContentType = CmdString.CONTENT_TYPE;
                request.Method = CmdString.POST_METHOD;
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
                request.ContentLength = bytes.Length;
                StreamWriter requestWriter = new StreamWriter(request.GetRequestStream());
                requestWriter.Write(postData);
                requestWriter.Flush();

                using (StreamReader sr = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {
                    string responseString = sr.ReadToEnd();
                    responseString = responseString.ToUpper();
                    responseText = responseString.Replace(CmdString.SUCCESS, "");

                    return true;
                }
            }
            catch (WebException ex)
            {
                responseText = ex.Message.ToString();
                //get the error response from msg server
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        responseText = sr.ReadToEnd();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Posts to the sandbox URL when IsTest, else to the production certificate URL. Reply and
        /// error handling match GetCustomKeys.
        /// </summary>
        private static bool PostRKICALE(bool IsTest, string postData, ref string responseText)
        {
            try
            {
                string RKM_URL = CmdString.CALE_Sandbox_Test;
                if (!IsTest)
                {
                    RKM_URL = CmdString.CALE_Cert_Prod;
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(RKM_URL);
                request.ContentType = CmdString.CONTENT_TYPE;
                request.Method = CmdString.POST_METHOD;
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
                request.ContentLength = bytes.Length;
                StreamWriter requestWriter = new StreamWriter(request.GetRequestStream());
                requestWriter.Write(postData);
                requestWriter.Flush();

                using (StreamReader sr = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {
                    string responseString = sr.ReadToEnd();
                    responseString = responseString.ToUpper();
                    responseText = responseString.Replace(CmdString.SUCCESS, "");

                    return true;
                }
            }
            catch (WebException ex)
            {
                responseText = ex.Message.ToString();
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        responseText = sr.ReadToEnd();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Certificate injection through the CALE endpoints, in order: post serial and CSK; send
        /// the returned data to the reader; have the reader answer a key request and post it; load
        /// the returned key; verify it on the reader and post the result. A failed step appends to
        /// strOutputLog and returns false. There is no try block, so a reply short enough to make
        /// Substring throw reaches the caller as ArgumentOutOfRangeException.
        /// </summary>
        public static bool ProcessRKICALE(bool isTest, string serialnum, byte[] certCSK, ref string rkmsBB, ref string strOutputLog)
        {
            RALRINORUtility.RALRINOR pRALRINOR = new RALRINORUtility.RALRINOR();
            IDTechSDK.RETURN_CODE ret;
            string funcID = CmdString.CALEFuncID;
            string keyreq = "";
            byte[] recdata = null;
            byte[] rec = new byte[1024];
            string request = "";
            byte[] cert = null;
            string strTmp = "";
            string VIVOMsg = "";
            // Both ref strings are reset, so a false return leaves rkmsBB empty and strOutputLog
            // holding only this run's messages.
            rkmsBB = "";
            strOutputLog = "";
            int keyreqStart = 28;

            //CALE req device RALRINOR info
            string csk = IDTechSDK.Common.getHexStringFromBytes(certCSK).ToUpper();
            // The serial number and CSK hex are concatenated with no separator, so the server has
            // to split them by length.
            request = CmdString.CALERKMJson + "?" + CmdString.SER_NUM + serialnum + csk;

            if (!PostRKICALE(isTest, request, ref VIVOMsg))
            {
                strOutputLog += VIVOMsg + ";";
                strOutputLog += "\r\n\r\nCALE avl fail";
                return false;
            }

            // The first two characters are the status code. A reply shorter than two characters
            // throws here.
            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += VIVOMsg.Substring(2, VIVOMsg.Length - 2) + ";";
                strOutputLog += "\r\n\r\nIDT server returned error!";
                return false;
            }

            // After the status, characters 0-27 are skipped; the next 4 are a function ID and the
            // rest is hex for the reader. Example: a 40-character reply leaves 12 characters,
            // split into a 4-character function ID and 8 hex digits that become 4 bytes.
            keyreqStart = 28;
            VIVOMsg = VIVOMsg.Substring(keyreqStart, VIVOMsg.Length - keyreqStart);
            funcID = VIVOMsg.Substring(0, 4);
            keyreq = VIVOMsg.Substring(4, VIVOMsg.Length - 4);
            cert = IDTechSDK.Common.getByteArray(keyreq);

            int waitsec = 3;   // 3 secs
            ret = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                     IDTechSDK.Common.getByteArray(CmdString.VivoSending)[0],
                                                                                     cert, ref recdata, waitsec);
            if (ret != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Format example: a return code of 300 logs as "0x012C".
                strOutputLog += "\r\n\r\nAccessory device rejected the DEVICE CSK certificate request msg;Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n";
                return false;
            }
            strOutputLog += "\r\n\r\nAccessory device has accepted the DEVICE CSK certificate request.\r\n\r\n";

            //request host key
            keyreq = "";
            // The key request is built from request, which still holds the first query string
            // posted above, not from anything the reader returned.
            ret = SelnoLor.RALRINOR.Create_KeyRequestCommandString("IDTECH_VIVOPAY", request, ref keyreq);
            if (ret != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n";
                return false;
            }
            // send the key request to the device and check the result
            cert = IDTechSDK.Common.getByteArray(keyreq);

            ret = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                     IDTechSDK.Common.getByteArray(CmdString.VivoDefaultKeyRequest)[0],
                                                                                     cert, ref rec, waitsec);
            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec);
            if (ret != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            { strOutputLog += "\r\n\r\nAccessory device rejected the KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n"; return false; }
            strOutputLog += "\r\n\r\nAccessory device has accepted the KEYREQ.\r\n\r\n";

            // keyreq now holds the reader's key request as hex, posted the same way as the
            // certificate.
            request = CmdString.CALERKMJson + "?" + CmdString.SER_NUM + serialnum + keyreq;
            if (!PostRKICALE(isTest, request, ref VIVOMsg))
            {
                strOutputLog += VIVOMsg;
                return false;
            }
            if (VIVOMsg.Substring(0, 2) == CmdString.SuccessCode)
            {
                // The same fixed 28-character offset applies to this reply.
                VIVOMsg = VIVOMsg.Substring(keyreqStart, VIVOMsg.Length - keyreqStart);
                funcID = VIVOMsg.Substring(0, 4);
                keyreq = VIVOMsg.Substring(4, VIVOMsg.Length - 4);
                cert = IDTechSDK.Common.getByteArray(keyreq);
            }
            else
            {
                strOutputLog += "\r\n\r\nIDT server returned error!\r\n" + VIVOMsg.Substring(2, VIVOMsg.Length - 2) + "\r\n";
                return false;
            }

            ret = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                     IDTechSDK.Common.getByteArray(CmdString.VivoLoadKey)[0],
                                                                                     cert, ref recdata, waitsec);
            if (ret == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n<<----------- Key has been loaded ------------->>\r\n";
                keyreq = IDTechSDK.Common.getHexStringFromBytes(recdata).ToUpper();
            }
            else
            { strOutputLog += "\r\n\r\nAccessory device rejected the LOAD KEY msg. Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n"; return false; }

            //request host verify key
            keyreq = "";
            // request was replaced by the key-request post, so the verification command is built
            // from that string.
            ret = SelnoLor.RALRINOR.Create_KeyVerificationCommandString("IDTECH_VIVOPAY", request, ref keyreq);
            if (ret != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the KEY VERI msg. Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n";
                return false;
            }

            // Check with device for key verification
            cert = IDTechSDK.Common.getByteArray(keyreq);
            ret = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                     IDTechSDK.Common.getByteArray(CmdString.VivoVeriKey)[0],
                                                                                     cert, ref rec, waitsec);
            if (ret != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            { strOutputLog += "\r\n\r\nAccessory device rejected the Key Verification msg. Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n"; return false; }
            strOutputLog += "\r\n\r\nDevice has verified the encrypted certificates. \r\n\r\n";
            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();

            // Response device verification result to host
            VIVOMsg = CmdString.CALERKMJson + "?" + CmdString.SER_NUM + serialnum + keyreq;
            if (!PostRKICALE(isTest, VIVOMsg, ref strTmp))
            {
                strOutputLog += strTmp;
                return false;
            }
            if (strTmp.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += strTmp + "\r\n";
                strOutputLog += "\r\n\r\nIDT Server failed to verify key.";
                return false;
            }

            // rkmsBB is the four characters starting at offset 10 of the payload. Example: a
            // payload "0123456789ABCDEF" gives "ABCD". A payload shorter than 14 characters throws
            // here.
            strTmp = strTmp.Substring(keyreqStart, strTmp.Length - keyreqStart);
            rkmsBB = strTmp.Substring(10, 4);

            // This final reader command has null data, and its return code is not checked. The
            // method reports success once the server has accepted the verification.
            ret = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                     IDTechSDK.Common.getByteArray("53")[0],
                                                                                     null, ref recdata, waitsec);

            return true;
        }

        /// <summary>
        /// Same flow as ProcessRKICALE, except the first post also carries the CEK after
        /// CmdString.COMMA.
        /// </summary>
        public static bool ProcessRKICALE2(bool isTest, string serialnum, byte[] certCSK, byte[] certCEK, ref string rkmsBB, ref string strOutputLog)
        {
            RALRINORUtility.RALRINOR pRALRINOR = new RALRINORUtility.RALRINOR();
            IDTechSDK.RETURN_CODE ret;
            string funcID = CmdString.CALEFuncID;
            string keyreq = "";
            byte[] recdata = null;
            byte[] rec = new byte[1024];
            string request = "";
            byte[] cert = null;
            string strTmp = "";
            string VIVOMsg = "";
            rkmsBB = "";
            strOutputLog = "";
            int keyreqStart = 28;

            //CALE req device RALRINOR info
            string csk = IDTechSDK.Common.getHexStringFromBytes(certCSK).ToUpper();

            // An empty CEK array gives an empty cek, so the first request ends with
            // CmdString.COMMA and nothing after it. A null array throws at certCEK.Length.
            string cek = "";
            if (certCEK.Length > 0)
            {
                cek = IDTechSDK.Common.getHexStringFromBytes(certCEK).ToUpper();
            }

            request = CmdString.CALERKMJson + "?" + CmdString.SER_NUM + serialnum + csk + CmdString.COMMA + cek;

            if (!PostRKICALE(isTest, request, ref VIVOMsg))
            {
                strOutputLog += VIVOMsg + ";";
                strOutputLog += "\r\n\r\nCALE avl fail";
                return false;
            }

            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += VIVOMsg.Substring(2, VIVOMsg.Length - 2) + ";";
                strOutputLog += "\r\n\r\nIDT server returned error!";
                return false;
            }

            keyreqStart = 28;
            VIVOMsg = VIVOMsg.Substring(keyreqStart, VIVOMsg.Length - keyreqStart);
            funcID = VIVOMsg.Substring(0, 4);
            keyreq = VIVOMsg.Substring(4, VIVOMsg.Length - 4);
            cert = IDTechSDK.Common.getByteArray(keyreq);

            int waitsec = 3;
            ret = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                     IDTechSDK.Common.getByteArray(CmdString.VivoSending)[0],
                                                                                     cert, ref recdata, waitsec);
            if (ret != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the DEVICE CSK certificate request msg;Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n";
                return false;
            }
            strOutputLog += "\r\n\r\nAccessory device has accepted the DEVICE CSK certificate request.\r\n\r\n";

            //request host key
            keyreq = "";
            ret = SelnoLor.RALRINOR.Create_KeyRequestCommandString("IDTECH_VIVOPAY", request, ref keyreq);
            if (ret != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n";
                return false;
            }
            // send the key request to the device and check the result
            cert = IDTechSDK.Common.getByteArray(keyreq);

            ret = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                     IDTechSDK.Common.getByteArray(CmdString.VivoDefaultKeyRequest)[0],
                                                                                     cert, ref rec, waitsec);
            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec);
            if (ret != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            { strOutputLog += "\r\n\r\nAccessory device rejected the KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n"; return false; }
            strOutputLog += "\r\n\r\nAccessory device has accepted the KEYREQ.\r\n\r\n";

            request = CmdString.CALERKMJson + "?" + CmdString.SER_NUM + serialnum + keyreq;
            if (!PostRKICALE(isTest, request, ref VIVOMsg))
            {
                strOutputLog += VIVOMsg;
                return false;
            }
            if (VIVOMsg.Substring(0, 2) == CmdString.SuccessCode)
            {
                VIVOMsg = VIVOMsg.Substring(keyreqStart, VIVOMsg.Length - keyreqStart);
                funcID = VIVOMsg.Substring(0, 4);
                keyreq = VIVOMsg.Substring(4, VIVOMsg.Length - 4);
                cert = IDTechSDK.Common.getByteArray(keyreq);
            }
            else
            {
                strOutputLog += "\r\n\r\nIDT server returned error!\r\n" + VIVOMsg.Substring(2, VIVOMsg.Length - 2) + "\r\n";
                return false;
            }

            ret = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                     IDTechSDK.Common.getByteArray(CmdString.VivoLoadKey)[0],
                                                                                     cert, ref recdata, waitsec);
            if (ret == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n<<----------- Key has been loaded ------------->>\r\n";
                keyreq = IDTechSDK.Common.getHexStringFromBytes(recdata).ToUpper();
            }
            else
            { strOutputLog += "\r\n\r\nAccessory device rejected the LOAD KEY msg. Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n"; return false; }

            //request host verify key
            keyreq = "";
            ret = SelnoLor.RALRINOR.Create_KeyVerificationCommandString("IDTECH_VIVOPAY", request, ref keyreq);
            if (ret != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the KEY VERI msg. Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n";
                return false;
            }

            // Check with device for key verification
            cert = IDTechSDK.Common.getByteArray(keyreq);
            ret = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                     IDTechSDK.Common.getByteArray(CmdString.VivoVeriKey)[0],
                                                                                     cert, ref rec, waitsec);
            if (ret != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            { strOutputLog += "\r\n\r\nAccessory device rejected the Key Verification msg. Error:" + string.Format("0x{0:X04}", (ushort)ret) + "\r\n"; return false; }
            strOutputLog += "\r\n\r\nDevice has verified the encrypted certificates. \r\n\r\n";
            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();

            // Response device verification result to host
            VIVOMsg = CmdString.CALERKMJson + "?" + CmdString.SER_NUM + serialnum + keyreq;
            if (!PostRKICALE(isTest, VIVOMsg, ref strTmp))
            {
                strOutputLog += strTmp;
                return false;
            }
            if (strTmp.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += strTmp + "\r\n";
                strOutputLog += "\r\n\r\nIDT Server: verification failed.";
                return false;
            }

            strTmp = strTmp.Substring(keyreqStart, strTmp.Length - keyreqStart);
            rkmsBB = strTmp.Substring(10, 4);

            ret = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                     IDTechSDK.Common.getByteArray("53")[0],
                                                                                     null, ref recdata, waitsec);

            return true;
        }

        /// <summary>
        /// bpub, the test-certificate flag, is passed as isTest, so the certificate alone chooses
        /// the test or production key host. isMfg is always false here. Only the ITP and NGA
        /// protocols are handled; any other leaves retVal at failure, so the method returns false.
        /// </summary>
        public static bool ProcessRKIPKI(IDTechSDK.DEVICE_PROTOCOL_Types prottype,
                                            string serialnum,
                                            byte[] certCSK,
                                            ref string rkmsBB,
                                            ref string strOutputLog)
        {

            bool ret = false;
            bool bpub = SelnoLor.RALRINOR.isTestCert(certCSK);
            string csk = IDTechSDK.Common.getHexStringFromBytes(certCSK).ToUpper();

            IDTechSDK.RETURN_CODE retVal = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;

            if (prottype == IDTechSDK.DEVICE_PROTOCOL_Types.PROT_ITP)
            {
                retVal = ProcessRALRINOR_IDG(bpub, false, serialnum, csk, ref rkmsBB, ref strOutputLog);
            }
            else if (prottype == IDTechSDK.DEVICE_PROTOCOL_Types.PROT_NGA)
            {
                retVal = ProcessRALRINOR_NGA(bpub, false, serialnum, csk, ref rkmsBB, ref strOutputLog);
            }
            else
            {
                // This is an assignment, not an append, so anything already in strOutputLog is
                // replaced.
                strOutputLog = "Could not detect device protocol type.";
                rkmsBB = "Not Attempted";
            }

            if (retVal == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                ret = true;
            }

            return ret;
        }
        public static bool ProcessRKIPKI2(IDTechSDK.DEVICE_PROTOCOL_Types prottype,
                                            string serialnum,
                                            byte[] certCSK, byte[] certCEK,
                                            ref string rkmsBB,
                                            ref string strOutputLog)
        {

            bool ret = false;
            bool bMfg = false;
            bool bpub = SelnoLor.RALRINOR.isTestCert(certCSK);
            string csk = IDTechSDK.Common.getHexStringFromBytes(certCSK).ToUpper();
            string cek = "";
            // A CEK counts only when it has at least two bytes. A one-byte or empty array leaves
            // cek empty, and ITP readers then take the CSK-only path.
            if (certCEK.Length > 1)
            {
                cek = IDTechSDK.Common.getHexStringFromBytes(certCEK).ToUpper();
            }

            IDTechSDK.RETURN_CODE retVal = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;

            if (prottype == IDTechSDK.DEVICE_PROTOCOL_Types.PROT_ITP)
            {
                if (string.IsNullOrEmpty(cek))
                {
                    retVal = ProcessRALRINOR_IDG(bpub, bMfg, serialnum, csk, ref rkmsBB, ref strOutputLog);
                }
                else
                {
                    retVal = ProcessRALRINOR_IDG2(bpub, bMfg, serialnum, csk, cek, ref rkmsBB, ref strOutputLog);
                }
            }
            else if (prottype == IDTechSDK.DEVICE_PROTOCOL_Types.PROT_NGA)
            {
                // NGA readers ignore the CEK on this path.
                retVal = ProcessRALRINOR_NGA(bpub, bMfg, serialnum, csk, ref rkmsBB, ref strOutputLog);
            }
            else
            {
                strOutputLog = "Could not detect device protocol type.";
                rkmsBB = "Not Attempted";
            }

            if (retVal == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                ret = true;
            }

            return ret;
        }
        /// <summary>
        /// Logs the key host chosen from the certificate type, then runs the same flow as
        /// ProcessRKIPKI. isMfg passed down is false, so replies are read at the fixed 28-character
        /// offset.
        /// </summary>
        public static bool ProcessRKIMFG(IDTechSDK.DEVICE_PROTOCOL_Types prottype,
                                    string serialnum,
                                    byte[] certCSK,
                                    ref string rkmsBB,
                                    ref string strOutputLog)
        {

            bool ret = false;
            bool bpub = SelnoLor.RALRINOR.isTestCert(certCSK);

            if (!bpub)
            {
                strOutputLog += "https://keyhost.example/StatusReport?SCP=123&CS= (isMFG=true)\r\n";
            }
            else
            {
                strOutputLog += "https://test.keyhost.example/StatusReport?SCP=123&CS= (isMFG=true)\r\n";
            }

            string csk = IDTechSDK.Common.getHexStringFromBytes(certCSK).ToUpper();

            IDTechSDK.RETURN_CODE retVal = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;

            if (prottype == IDTechSDK.DEVICE_PROTOCOL_Types.PROT_ITP)
            {
                retVal = ProcessRALRINOR_IDG(bpub, false, serialnum, csk, ref rkmsBB, ref strOutputLog);
            }
            else if (prottype == IDTechSDK.DEVICE_PROTOCOL_Types.PROT_NGA)
            {
                retVal = ProcessRALRINOR_NGA(bpub, false, serialnum, csk, ref rkmsBB, ref strOutputLog);
            }
            else
            {
                // This assignment replaces the host line logged above.
                strOutputLog = "Could not detect device protocol type.";
                rkmsBB = "Not Attempted";
            }

            if (retVal == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                ret = true;
            }

            return ret;
        }
        public static bool ProcessRKIMFG2(IDTechSDK.DEVICE_PROTOCOL_Types prottype,
                                    string serialnum,
                                    byte[] certCSK, byte[] certCEK,
                                    ref string rkmsBB,
                                    ref string strOutputLog)
        {

            bool ret = false;
            bool bpub = SelnoLor.RALRINOR.isTestCert(certCSK);

            if (!bpub)
            {
                strOutputLog += "https://keyhost.example/StatusReport?SCP=123&CS= (isMFG=true)\r\n";
            }
            else
            {
                strOutputLog += "https://test.keyhost.example/StatusReport?SCP=123&CS= (isMFG=true)\r\n";
            }

            string csk = IDTechSDK.Common.getHexStringFromBytes(certCSK).ToUpper();
            string cek = "";
            if (certCEK.Length > 1)
            {
                cek = IDTechSDK.Common.getHexStringFromBytes(certCEK).ToUpper();
            }

            IDTechSDK.RETURN_CODE retVal = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;

            if (prottype == IDTechSDK.DEVICE_PROTOCOL_Types.PROT_ITP)
            {
                if (string.IsNullOrEmpty(cek))
                {
                    retVal = ProcessRALRINOR_IDG(bpub, false, serialnum, csk, ref rkmsBB, ref strOutputLog);
                }
                else
                {
                    retVal = ProcessRALRINOR_IDG2(bpub, false, serialnum, csk, cek, ref rkmsBB, ref strOutputLog);
                }
            }
            else if (prottype == IDTechSDK.DEVICE_PROTOCOL_Types.PROT_NGA)
            {
                // cek is empty here unless certCEK had at least two bytes. The CSK then stands in,
                // so the DEVCE2 field is never empty.
                if (cek.Length < 2)
                {
                    cek = csk;
                }

                retVal = ProcessRALRINOR_NGA2(bpub, false, serialnum, csk, cek, ref rkmsBB, ref strOutputLog);
            }
            else
            {
                strOutputLog = "Could not detect device protocol type.";
                rkmsBB = "Not Attempted";
            }

            if (retVal == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Symmetric injection for NGA readers in three round trips (identify, key request, key
        /// verification). Each posts the serial number plus the reader's latest reply as hex.
        /// Returns true only after the third server reply starts with the success code.
        /// </summary>
        public static bool ProcessRKISYM_NGA(bool isTest, string serialnum, string KSID, ref string strOutputLog)
        {
            bool ret = false;//return success or fail
            string request = "";
            strOutputLog = "";
            string VIVOMsg = "";
            string csk = "";
            byte[] cert = new byte[32];
            byte[] rec = new byte[256];

            // The first command is the byte string from hex "55"; its reply is the device data
            // posted next.
            IDTechSDK.RETURN_CODE retVal = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray("55"), ref rec, false);

            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                request = "Device failed on Key Request command. Error code is " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                strOutputLog += request + "\r\n";
                return false;
            }

            csk = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();

            request = "";

            // KSID is appended only to this first request; a null or empty KSID leaves it out.
            request = CmdString.MSCR + serialnum + csk;
            if (!string.IsNullOrEmpty(KSID))
            {
                request = CmdString.MSCR + serialnum + csk + KSID;
            }

            ret = ProcessSymmetricRALRINOR(isTest, request, ref VIVOMsg);
            // An empty reply also fails, so the Substring below never sees an empty string; a
            // one-character reply would still throw there.
            if (!ret || string.IsNullOrEmpty(VIVOMsg))
            {
                strOutputLog += VIVOMsg + ";\r\n";
                return false;
            }
            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += VIVOMsg + ";";
                return false;
            }
            else
            {
                strOutputLog += "Device identified for RALRINOR.\r\n";
            }

            // The two-character status is stripped and the rest appended to the command prefix, so
            // the server payload must be valid hex for getByteArray.
            retVal = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray(CmdString.KEYReuqestCommand + VIVOMsg.Substring(2, VIVOMsg.Length - 2)), ref rec, false);

            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                request = "Device has accepted the KSN: message. Error code is " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                strOutputLog += request + "\r\n";
                return false;
            }

            csk = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            strOutputLog += "Device has accepted the KSN message.\r\n";

            VIVOMsg = "";
            request = CmdString.MSCR + serialnum + csk;
            ret = ProcessSymmetricRALRINOR(isTest, request, ref VIVOMsg);
            if (!ret || string.IsNullOrEmpty(VIVOMsg))
            {
                strOutputLog += VIVOMsg + ";\r\n";
                return false;
            }
            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += "IDT Server rejected the Device Certificate as incorrect format.\r\n";
                return false;
            }
            else
            {
                strOutputLog += "Key Request was successful.\r\n";
            }

            retVal = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray(CmdString.KeyVerification + VIVOMsg.Substring(2, VIVOMsg.Length - 2)), ref rec, false);

            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                request = "Device failed on Key Verification command. Error code is " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                strOutputLog += request + "\r\n";
                return false;
            }

            csk = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            strOutputLog += "Device has decrypted the received certificates.\r\n";

            VIVOMsg = "";
            request = CmdString.MSCR + serialnum + csk;
            ret = ProcessSymmetricRALRINOR(isTest, request, ref VIVOMsg);
            if (!ret || string.IsNullOrEmpty(VIVOMsg))
            {
                strOutputLog += VIVOMsg + ";\r\n";
                return false;
            }
            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += VIVOMsg.Substring(2, VIVOMsg.Length - 2) + ";\r\n";
                return false;
            }
            else
            {
                strOutputLog += "Device key verification was successful.\r\n\r\n";
            }

            strOutputLog += "<------ KEY INJECTION SUCCESS ----->>>\r\n\r\n";
            // ret holds the result of the last post, which is true on this path.
            return ret;
        }

        /// <summary>
        /// Same three round trips as ProcessRKISYM_NGA. Only the opening command ("0B01") and the
        /// key-request prefix (CmdString.VivoDefaultKeyRequest) differ.
        /// </summary>
        public static bool ProcessRKISYM(bool isTest, string serialnum, string KSID, ref string strOutputLog)
        {
            bool ret = false;//return success or fail
            string request = "";
            strOutputLog = "";
            string VIVOMsg = "";
            string csk = "";
            byte[] cert = new byte[32];
            byte[] rec = new byte[256];

            IDTechSDK.RETURN_CODE retVal = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray("0B01"), ref rec, false);

            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                request = "Device failed on Key Request command. Error code is " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                strOutputLog += request + "\r\n";
                return false;
            }

            csk = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();

            request = "";

            request = CmdString.MSCR + serialnum + csk;
            if (!string.IsNullOrEmpty(KSID))
            {
                request = CmdString.MSCR + serialnum + csk + KSID;
            }

            ret = ProcessSymmetricRALRINOR(isTest, request, ref VIVOMsg);
            if (!ret || string.IsNullOrEmpty(VIVOMsg))
            {
                strOutputLog += VIVOMsg + ";\r\n";
                return false;
            }
            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += VIVOMsg + ";";
                return false;
            }
            else
            {
                strOutputLog += "Device identified for RALRINOR.\r\n";
            }

            retVal = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray(CmdString.VivoDefaultKeyRequest + VIVOMsg.Substring(2, VIVOMsg.Length - 2)), ref rec, false);

            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                request = "Device has accepted the KSN: message. Error code is " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                strOutputLog += request + "\r\n";
                return false;
            }

            csk = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            strOutputLog += "Device has accepted the KSN message.\r\n";

            VIVOMsg = "";
            request = CmdString.MSCR + serialnum + csk;
            ret = ProcessSymmetricRALRINOR(isTest, request, ref VIVOMsg);
            if (!ret || string.IsNullOrEmpty(VIVOMsg))
            {
                strOutputLog += VIVOMsg + ";\r\n";
                return false;
            }
            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += "IDT Server rejected the Device Certificate as incorrect format.\r\n";
                return false;
            }
            else
            {
                strOutputLog += "Key Request was successful.\r\n";
            }

            retVal = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray(CmdString.KeyVerification + VIVOMsg.Substring(2, VIVOMsg.Length - 2)), ref rec, false);

            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                request = "Device failed on Key Verification command. Error code is " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                strOutputLog += request + "\r\n";
                return false;
            }

            csk = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            strOutputLog += "Device has decrypted the received certificates.\r\n";

            VIVOMsg = "";
            request = CmdString.MSCR + serialnum + csk;
            ret = ProcessSymmetricRALRINOR(isTest, request, ref VIVOMsg);
            if (!ret || string.IsNullOrEmpty(VIVOMsg))
            {
                strOutputLog += VIVOMsg + ";\r\n";
                return false;
            }
            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += VIVOMsg.Substring(2, VIVOMsg.Length - 2) + ";\r\n";
                return false;
            }
            else
            {
                strOutputLog += "Device key verification was successful.\r\n\r\n";
            }

            strOutputLog += "<------ KEY INJECTION SUCCESS ----->>>\r\n\r\n";
            return ret;
        }

        /// <summary>
        /// Injection over the status-report endpoint, in order: reader certificate, server key
        /// request, reader response, server key, reader result. Every string sent is logged. Any
        /// exception is caught and logged, and ret is returned as it stood when the exception was
        /// thrown.
        /// </summary>
        public static bool ProcessRALRINOR_Legacy(bool isTest, string serialnum, ref string strOutputLog)
        {
            bool ret = false;//return success or fail
            try
            {
                IDTechSDK.IDT_DEVICE_Types dvcType = IDTechSDK.IDT_Device.getDeviceType();
                IDTechSDK.DEVICE_PROTOCOL_Types prottype = IDTechSDK.IDT_Device.getProtocolType();
                string VIVOMsg = "";

                strOutputLog = "";
                strOutputLog += "Please wait ~ 30 secs and DO NOT unplug audio jack.\r\nAs status changes, you will hear relay sound \r\n";

                string csk = "";
                string request = "";
                byte[] dataout = new byte[256];
                byte[] cert = new byte[32];
                byte[] recdata = new byte[256];
                bool calc_capk_sha1 = false;
                // The IDTechComm flags are static; they are cleared first so settings left by an
                // earlier call do not apply to this one.
                IDTechSDK.IDTechComm.calcNextITP = false;
                IDTechSDK.IDTechComm.calcNextNGA = false;
                // Packet size for the first command: 16 bytes for NGA readers and for AugusR on
                // ITP, 512 for other ITP readers. Every later command uses 512.
                int maxSendPacketSize = 16;
                IDTechSDK.IDT_DEVICE_Types devicetype = IDTechSDK.IDT_Device.getDeviceType();

                // NGA readers send with calc_capk_sha1 set, but only a VP3300 also sets
                // calcNextNGA.
                if (prottype == IDTechSDK.DEVICE_PROTOCOL_Types.PROT_NGA)
                {
                    calc_capk_sha1 = true;
                    if (devicetype == IDTechSDK.IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                    {
                        IDTechSDK.IDTechComm.calcNextITP = false;
                        IDTechSDK.IDTechComm.calcNextNGA = calc_capk_sha1;
                    }
                }
                else
                {
                    if (devicetype != IDTechSDK.IDT_DEVICE_Types.IDT_DEVICE_AugusR)
                    {
                        calc_capk_sha1 = false;
                        maxSendPacketSize = 512;
                        IDTechSDK.IDTechComm.calcNextITP = false;
                        IDTechSDK.IDTechComm.calcNextNGA = calc_capk_sha1;
                    }
                }

                RALRINORUtility.RALRINOR pRALRINOR = new RALRINORUtility.RALRINOR();
                IDTechSDK.RETURN_CODE retVal;
                string commandID = CmdString.VivoCmdFact;
                // The first reply goes into a fresh 20-byte array passed by ref.
                recdata = new byte[20];

                //send first command-GUID key request-device sends cert
                retVal = IDTechSDK.IDT_Device.SharedController.device_sendDataCommand_ext(commandID, calc_capk_sha1, ref recdata, maxSendPacketSize, false);
                if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog = strOutputLog + "\r\nCommand: 55 01, Error: " + string.Format("0x{0:X04}", (ushort)retVal) + "; message: " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                    return ret;
                }

                csk = IDTechSDK.Common.getHexStringFromBytes(recdata).ToUpper();
                // An empty reply gives an empty hex string, which is treated as a reader without
                // support for this process.
                if (csk.Length < 2)
                {
                    strOutputLog = strOutputLog + "\r\nDevice does not support RALRINOR!\r\n";
                    return ret;
                }

                request = "";
                VIVOMsg = "";
                // The body is CmdString.VM, the serial number and the reader hex, with no
                // separators.
                request = CmdString.VM + serialnum + csk;
                strOutputLog = strOutputLog + "\r\nSent: ";
                strOutputLog = strOutputLog + request + ";\r\n";
                ret = ProcessRALRINOR_LegacyAPI(isTest, request, ref VIVOMsg);
                if (!ret)
                {
                    strOutputLog = strOutputLog + VIVOMsg;
                    return ret;
                }
                if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
                {
                    strOutputLog = strOutputLog + VIVOMsg + ";";
                    strOutputLog = strOutputLog + "\r\nIDT Server rejected the Device Certificate as incorrect format.";
                    return false;
                }
                strOutputLog = strOutputLog + "\r\nDevice identified for RALRINOR. ";
                strOutputLog = strOutputLog + "\r\nSent: KEYREQ ";
                strOutputLog = strOutputLog + VIVOMsg + ";\r\n";

                // The remaining server text is upper-cased and sent after
                // CmdString.SecurityCommandID as the next reader command.
                VIVOMsg = VIVOMsg.Substring(2, VIVOMsg.Length - 2).ToUpper();

                maxSendPacketSize = 512;
                commandID = CmdString.SecurityCommandID;
                retVal = IDTechSDK.IDT_Device.SharedController.device_sendDataCommand_ext(commandID + VIVOMsg, calc_capk_sha1, ref recdata, maxSendPacketSize, false);
                if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog = strOutputLog + "\r\nDevice rejected the KEYREQ. Error: " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                    return false;
                }

                csk = IDTechSDK.Common.getHexStringFromBytes(recdata).ToUpper();
                strOutputLog = strOutputLog + "\r\nDevice accepted the KEYREQ.";

                VIVOMsg = "";
                request = CmdString.VM + serialnum + csk;
                strOutputLog = strOutputLog + "\r\nSent: ";
                strOutputLog = strOutputLog + request + ";\r\n";
                ret = ProcessRALRINOR_LegacyAPI(isTest, request, ref VIVOMsg);
                if (!ret)
                {
                    strOutputLog = strOutputLog + VIVOMsg;
                    return ret;
                }
                if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
                {
                    strOutputLog = strOutputLog + "\r\nIDT Server failed to validate.";
                    return false;
                }
                strOutputLog = strOutputLog + "\r\nReceived valid response from server." + "\r\nWait for SUCCESS~30s!";

                string resData = VIVOMsg.Substring(2, VIVOMsg.Length - 2).ToUpper();
                strOutputLog = strOutputLog + "\r\n\r\nSent: 5425 ";
                strOutputLog = strOutputLog + resData + ";\r\n";

                //load key
                maxSendPacketSize = 512;
                commandID = CmdString.SecurityResponse;
                retVal = IDTechSDK.IDT_Device.SharedController.device_sendDataCommand_ext(commandID + resData, calc_capk_sha1, ref recdata, maxSendPacketSize, false);
                if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog = strOutputLog + "Device failed on Key Verification command. Error code is " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                    return false;
                }

                csk = IDTechSDK.Common.getHexStringFromBytes(recdata).ToUpper();
                strOutputLog = strOutputLog + "\r\n\r\n>>> Key has been loaded ... ";

                VIVOMsg = "";
                request = CmdString.VM + serialnum + csk;
                ret = ProcessRALRINOR_LegacyAPI(isTest, request, ref VIVOMsg);
                // The last reply only needs to start with the success code; its payload is not
                // read.
                if (!ret || !VIVOMsg.StartsWith(CmdString.SuccessCode))
                {
                    strOutputLog = strOutputLog + VIVOMsg;
                    return false;
                }
                strOutputLog += "Device key verification was successful.\r\n\r\n";
                strOutputLog += "<------ KEY INJECTION SUCCESS ----->>>\r\n\r\n";
                return true;
            }
            catch (Exception ex)
            {
                strOutputLog = strOutputLog + "\r\n" + ex.Message.ToString();
            }

            return ret;
        }

        /// <summary>
        /// Runs only the first exchange of ProcessRALRINOR_Legacy: read the reader certificate and
        /// post it. Returns true once the server accepts it; no command is sent to the reader
        /// afterwards.
        /// </summary>
        public static bool ProcessRALRINORLegacySecureMag(bool isTest, string serialnum, ref string strOutputLog)
        {
            bool ret = false;//return success or fail
            try
            {
                IDTechSDK.IDT_DEVICE_Types dvcType = IDTechSDK.IDT_Device.getDeviceType();
                IDTechSDK.DEVICE_PROTOCOL_Types prottype = IDTechSDK.IDT_Device.getProtocolType();
                string VIVOMsg = "";

                strOutputLog = "";
                strOutputLog += "Please wait ~ 30 secs and DO NOT unplug audio jack.\r\nAs status changes, you will hear relay sound \r\n";

                string csk = "";
                string request = "";
                byte[] dataout = new byte[256];
                byte[] cert = new byte[32];
                byte[] recdata = new byte[256];
                bool calc_capk_sha1 = false;
                IDTechSDK.IDTechComm.calcNextITP = false;
                IDTechSDK.IDTechComm.calcNextNGA = false;
                int maxSendPacketSize = 16;
                IDTechSDK.IDT_DEVICE_Types devicetype = IDTechSDK.IDT_Device.getDeviceType();

                IDTechSDK.RETURN_CODE retVal;
                string commandID = CmdString.VivoCmdFact;
                // The first command uses 16-byte packets and no CAPK hash, whatever the protocol.
                recdata = new byte[20];
                //send first command-GUID key request-device sends cert
                IDTechSDK.IDTechComm.calcNextITP = false;
                IDTechSDK.IDTechComm.calcNextNGA = false;
                retVal = IDTechSDK.IDT_Device.SharedController.device_sendDataCommand_ext(commandID, calc_capk_sha1, ref recdata, maxSendPacketSize, false);
                if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog = strOutputLog + "\r\nCommand: 55 00, Error: " + string.Format("0x{0:X04}", (ushort)retVal) + "; message: " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                    return ret;
                }

                csk = IDTechSDK.Common.getHexStringFromBytes(recdata).ToUpper();
                if (csk.Length < 2)
                {
                    strOutputLog = strOutputLog + "\r\nDevice does not support RALRINOR!\r\n";
                    return ret;
                }

                request = "";
                VIVOMsg = "";
                request = CmdString.VM + serialnum + csk;
                strOutputLog = strOutputLog + "\r\nSent: ";
                strOutputLog = strOutputLog + request + ";\r\n";
                ret = ProcessRALRINOR_LegacyAPI(isTest, request, ref VIVOMsg);
                if (!ret)
                {
                    strOutputLog = strOutputLog + VIVOMsg;
                    return ret;
                }
                if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
                {
                    strOutputLog = strOutputLog + VIVOMsg + ";";
                    strOutputLog = strOutputLog + "\r\nIDT Server rejected the Device Certificate as incorrect format.";
                    return false;
                }

                strOutputLog = strOutputLog + "\r\nDevice identified for RALRINOR. ";
                strOutputLog = strOutputLog + "\r\nSent: KEYREQ ";
                strOutputLog = strOutputLog + VIVOMsg + ";\r\n";

                VIVOMsg = VIVOMsg.Substring(2, VIVOMsg.Length - 2).ToUpper();
                return true;
            }
            catch (Exception ex)
            {
                strOutputLog = strOutputLog + "\r\n" + ex.Message.ToString();
            }

            return ret;
        }

        /// <summary>
        /// Same three round trips as ProcessRKISYM, but over the status-report endpoint. It opens
        /// with CmdString.VivoCmdFact and sends the third server payload after
        /// CmdString.VivoLoadKey.
        /// </summary>
        public static bool ProcessRALRINORLegacySecureMags(bool isTest, string serialnum, string KSID, ref string strOutputLog)
        {
            bool ret = false;//return success or fail
            string request = "";
            strOutputLog = "";
            string VIVOMsg = "";
            string csk = "";
            byte[] cert = new byte[32];
            byte[] rec = new byte[256];

            IDTechSDK.RETURN_CODE retVal = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact), ref rec, false);

            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                request = "Device failed on Key Request command. Error code is " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                strOutputLog += request + "\r\n";
                return false;
            }

            csk = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();

            request = "";

            request = CmdString.MSCR + serialnum + csk;
            if (!string.IsNullOrEmpty(KSID))
            {
                request = CmdString.MSCR + serialnum + csk + KSID;
            }

            ret = ProcessRALRINOR_LegacyAPI(isTest, request, ref VIVOMsg);
            if (!ret || string.IsNullOrEmpty(VIVOMsg))
            {
                strOutputLog += VIVOMsg + ";\r\n";
                return false;
            }
            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += VIVOMsg + ";";
                return false;
            }
            else
            {
                strOutputLog += "Device identified for RALRINOR.\r\n";
            }

            retVal = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray(CmdString.VivoDefaultKeyRequest + VIVOMsg.Substring(2, VIVOMsg.Length - 2)), ref rec, false);

            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                request = "Device has accepted the KSN: message. Error code is " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                strOutputLog += request + "\r\n";
                return false;
            }

            csk = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            strOutputLog += "Device has accepted the KSN message.\r\n";

            VIVOMsg = "";
            request = CmdString.MSCR + serialnum + csk;
            ret = ProcessRALRINOR_LegacyAPI(isTest, request, ref VIVOMsg);
            if (!ret || string.IsNullOrEmpty(VIVOMsg))
            {
                strOutputLog += VIVOMsg  + ";\r\n";
                return false;
            }
            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += "IDT Server rejected the Device Certificate as incorrect format.\r\n";
                return false;
            }
            else
            {
                strOutputLog += "Key Request was successful.\r\n";
            }

            retVal = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray(CmdString.VivoLoadKey + VIVOMsg.Substring(2, VIVOMsg.Length - 2)), ref rec, false);

            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                request = "Device failed on Key Verification command. Error code is " + string.Format("0x{0:X04}", (ushort)retVal) + "; " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
                strOutputLog += request + "\r\n";
                return false;
            }

            csk = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            strOutputLog += "Device has decrypted the received certificates.\r\n";

            VIVOMsg = "";
            request = CmdString.MSCR + serialnum + csk;
            ret = ProcessRALRINOR_LegacyAPI(isTest, request, ref VIVOMsg);
            if (!ret || string.IsNullOrEmpty(VIVOMsg))
            {
                strOutputLog += VIVOMsg  + ";\r\n";
                return false;
            }
            if (VIVOMsg.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += VIVOMsg.Substring(2, VIVOMsg.Length - 2) + ";\r\n";
                return false;
            }
            else
            {
                strOutputLog += "Device key verification was successful.\r\n\r\n";
            }

            strOutputLog += "<------ KEY INJECTION SUCCESS ----->>>\r\n\r\n";
            return ret;
        }

        /// <summary>
        /// Certificate injection for ITP readers, in order: post serial and CSK; send the returned
        /// data to the reader; post the reader's key request; load the returned key; verify it and
        /// post the result. Returns DO_SUCCESS only when the final reply carries the success code.
        /// rkmsBB then holds four characters from that reply; otherwise it keeps "01".
        /// </summary>
        private static IDTechSDK.RETURN_CODE ProcessRALRINOR_IDG(bool isTest, bool isMfg, string serialnum, string stringCSK, ref string rkmsBB, ref string strOutputLog)
        {
            RALRINORUtility.RALRINOR pRALRINOR = new RALRINORUtility.RALRINOR();
            IDTechSDK.RETURN_CODE retVal;
            string funcID = CmdString.FCIDG;
            string keyreq = "";
            byte[] recdata = null;
            byte[] rec = new byte[512];
            string request = "";
            byte[] cert = null;
            string RKMresponse = "";
            rkmsBB = "01";

            int keyreqStart = 28;
            // The serial number and CSK hex are joined without a separator.
            request = CmdString.CertRALRINORJson + "?" + CmdString.SER_NUM + serialnum + stringCSK;

            string ksn = "";
            if (!ProcessRALRINOR(isTest, isMfg, request, ref RKMresponse))
            {
                strOutputLog += RKMresponse + ";";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            if (RKMresponse.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += RKMresponse.Substring(2, RKMresponse.Length - 2) + ";";
                strOutputLog += "\r\n\r\nIDT Server rejected the Device Certificate as incorrect format.";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            keyreqStart = 28;
            // Manufacturing replies carry an extra block. The four characters at offset 28 are a
            // decimal offset; the KSN is the 18 characters starting 32 past it, and key data
            // starts 49 past it (32 + 13 + 4). Example: "0100" puts the KSN at indexes 132-149 and
            // starts key data at index 149. Non-digit text there makes int.Parse throw.
            if (isMfg)
            {
                keyreqStart = int.Parse(RKMresponse.Substring(keyreqStart, 4));
                //skip PUBLICKEY tag
                ksn = RKMresponse.Substring(keyreqStart + 32, 18);
                keyreqStart = keyreqStart + 32 + 13 + 4;
            }

            strOutputLog += "\r\nIDT Host: " + request + "\r\n";

            RKMresponse = RKMresponse.Substring(keyreqStart, RKMresponse.Length - keyreqStart);
            funcID = RKMresponse.Substring(0, 4);
            keyreq = RKMresponse.Substring(4, RKMresponse.Length - 4);
            cert = IDTechSDK.Common.getByteArray(keyreq);

            int waitsec = 3 * 1000; // device_sendVivoCommandP2_ext waits in ms
            retVal = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                        IDTechSDK.Common.getByteArray(CmdString.VivoSending)[0],
                                                                                        cert, ref recdata, waitsec);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the DEVICE CSK certificate request msg;Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            strOutputLog += "\r\n\r\nAccessory device has accepted the DEVICE CSK certificate request.\r\n\r\n";
            if (isMfg)
            {
                strOutputLog += "\r\n Manufacturing KSN(RKMS-B) for this device: " + ksn + " \r\n\r\n";
            }

            //request host key
            keyreq = "";
            // request still holds the certificate query posted first; the key-request command is
            // built from it.
            retVal = SelnoLor.RALRINOR.Create_KeyRequestCommandString("IDTECH_VIVOPAY", request, ref keyreq);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            // send the key request to the device and check the result
            cert = IDTechSDK.Common.getByteArray(keyreq);
            retVal = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                        IDTechSDK.Common.getByteArray(CmdString.VivoDefaultKeyRequest)[0],
                                                                                        cert, ref rec, waitsec);
            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            strOutputLog += "\r\n\r\nAccessory device has accepted the KEYREQ.\r\n\r\n";

            // From here on, request holds the key-request post, and the verification command below
            // is built from this string.
            request = CmdString.CertRALRINORJson + "?" + CmdString.SER_NUM + serialnum + keyreq;
            if (!ProcessRALRINOR(isTest, isMfg, request, ref RKMresponse))
            {
                strOutputLog += RKMresponse;
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            if (RKMresponse.Substring(0, 2) == CmdString.SuccessCode)
            {
                // keyreqStart keeps the value chosen for the first reply, so in manufacturing mode
                // the computed offset applies to this reply as well.
                RKMresponse = RKMresponse.Substring(keyreqStart, RKMresponse.Length - keyreqStart);
                funcID = RKMresponse.Substring(0, 4);
                keyreq = RKMresponse.Substring(4, RKMresponse.Length - 4);
                cert = IDTechSDK.Common.getByteArray(keyreq);
            }
            else
            {
                strOutputLog += "\r\n\r\nIDT server returned error!\r\n" + RKMresponse.Substring(2, RKMresponse.Length - 2) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            // Load Key
            retVal = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                        IDTechSDK.Common.getByteArray(CmdString.VivoLoadKey)[0],
                                                                                        cert, ref recdata, waitsec);
            if (retVal == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n<<----------- Key has been loaded ------------->>\r\n";
                keyreq = IDTechSDK.Common.getHexStringFromBytes(recdata).ToUpper();
            }
            else
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the LOAD KEY msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            //request host verify key
            keyreq = "";
            retVal = SelnoLor.RALRINOR.Create_KeyVerificationCommandString("IDTECH_VIVOPAY", request, ref keyreq);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the KEY VERI msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            // Check with device for key verification
            cert = IDTechSDK.Common.getByteArray(keyreq);
            retVal = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                        IDTechSDK.Common.getByteArray(CmdString.VivoVeriKey)[0],
                                                                                        cert, ref rec, waitsec);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the Key Verification msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            strOutputLog += "\r\n\r\nDevice has verified the encrypted certificates. \r\n\r\n";
            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();

            // Response device verification result to host
            request = CmdString.CertRALRINORJson + "?" + CmdString.SER_NUM + serialnum + keyreq;

            if (!ProcessRALRINOR(isTest, isMfg, request, ref RKMresponse))
            {
                strOutputLog += RKMresponse;
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            if (RKMresponse.Substring(0, 2) == CmdString.SuccessCode)
            {
                strOutputLog += "\r\n\r\nRALRINOR Success.";
                RKMresponse = RKMresponse.Substring(keyreqStart, RKMresponse.Length - keyreqStart);
                // rkmsBB is four characters at offset 10 of the payload; a payload shorter than 14
                // characters throws.
                rkmsBB = RKMresponse.Substring(10, 4);
            }
            else if (RKMresponse.Substring(0, 2) == "1A")
            {
                //Test was success, just don't save data to MS
                strOutputLog += "\r\n\r\nTEST Success. Data *not* stored.";

                SelnoLor.UMFG.EndSecureTask(ref RKMresponse);
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            else
            {
                strOutputLog += "\r\n\r\nIDT server returned error!\r\n" + RKMresponse.Substring(2, RKMresponse.Length - 2) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Same flow as ProcessRALRINOR_IDG, with the CEK sent after CmdString.COMMA in the first
        /// post.
        /// </summary>
        private static IDTechSDK.RETURN_CODE ProcessRALRINOR_IDG2(bool isTest, bool isMfg, string serialnum, string stringCSK, string stringCEK, ref string rkmsBB, ref string strOutputLog)
        {
            RALRINORUtility.RALRINOR pRALRINOR = new RALRINORUtility.RALRINOR();
            IDTechSDK.RETURN_CODE retVal;
            string funcID = CmdString.FCIDG;
            string keyreq = "";
            byte[] recdata = null;
            byte[] rec = new byte[512];
            string request = "";
            byte[] cert = null;
            string RKMresponse = "";
            rkmsBB = "01";

            int keyreqStart = 28;
            request = CmdString.CertRALRINORJson + "?" + CmdString.SER_NUM + serialnum + stringCSK + CmdString.COMMA + stringCEK;

            string ksn = "";
            if (!ProcessRALRINOR(isTest, isMfg, request, ref RKMresponse))
            {
                strOutputLog += RKMresponse + ";";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            if (RKMresponse.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += RKMresponse.Substring(2, RKMresponse.Length - 2) + ";";
                strOutputLog += "\r\n\r\nIDT Server rejected the Device Certificate as incorrect format.";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            keyreqStart = 28;
            if (isMfg)
            {
                keyreqStart = int.Parse(RKMresponse.Substring(keyreqStart, 4));
                //skip PUBLICKEY tag
                ksn = RKMresponse.Substring(keyreqStart + 32, 18);
                keyreqStart = keyreqStart + 32 + 13 + 4;
            }
            strOutputLog += "\r\nIDT Host: " + request + "\r\n";

            RKMresponse = RKMresponse.Substring(keyreqStart, RKMresponse.Length - keyreqStart);
            funcID = RKMresponse.Substring(0, 4);
            keyreq = RKMresponse.Substring(4, RKMresponse.Length - 4);
            cert = IDTechSDK.Common.getByteArray(keyreq);

            int waitsec = 3;
            retVal = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                        IDTechSDK.Common.getByteArray(CmdString.VivoSending)[0],
                                                                                        cert, ref recdata, waitsec);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the DEVICE CSK certificate request msg;Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            strOutputLog += "\r\n\r\nAccessory device has accepted the DEVICE CSK certificate request.\r\n\r\n";
            if (isMfg)
            {
                strOutputLog += "\r\n Manufacturing KSN(RKMS-B) for this device: " + ksn + " \r\n\r\n";
            }

            //request host key
            keyreq = "";
            retVal = SelnoLor.RALRINOR.Create_KeyRequestCommandString("IDTECH_VIVOPAY", request, ref keyreq);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            // send the key request to the device and check the result
            cert = IDTechSDK.Common.getByteArray(keyreq);
            retVal = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                        IDTechSDK.Common.getByteArray(CmdString.VivoDefaultKeyRequest)[0],
                                                                                        cert, ref rec, waitsec);
            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            strOutputLog += "\r\n\r\nAccessory device has accepted the KEYREQ.\r\n\r\n";

            request = CmdString.CertRALRINORJson + "?" + CmdString.SER_NUM + serialnum + keyreq;
            if (!ProcessRALRINOR(isTest, isMfg, request, ref RKMresponse))
            {
                strOutputLog += RKMresponse;
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            if (RKMresponse.Substring(0, 2) == CmdString.SuccessCode)
            {
                RKMresponse = RKMresponse.Substring(keyreqStart, RKMresponse.Length - keyreqStart);
                funcID = RKMresponse.Substring(0, 4);
                keyreq = RKMresponse.Substring(4, RKMresponse.Length - 4);
                cert = IDTechSDK.Common.getByteArray(keyreq);
            }
            else
            {
                strOutputLog += "\r\n\r\nIDT server returned error!\r\n" + RKMresponse.Substring(2, RKMresponse.Length - 2) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            retVal = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                        IDTechSDK.Common.getByteArray(CmdString.VivoLoadKey)[0],
                                                                                        cert, ref recdata, waitsec);
            if (retVal == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n<<----------- Key has been loaded ------------->>\r\n";
                keyreq = IDTechSDK.Common.getHexStringFromBytes(recdata).ToUpper();
            }
            else
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the LOAD KEY msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            //request host verify key
            keyreq = "";
            retVal = SelnoLor.RALRINOR.Create_KeyVerificationCommandString("IDTECH_VIVOPAY", request, ref keyreq);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the KEY VERI msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            // Check with device for key verification
            cert = IDTechSDK.Common.getByteArray(keyreq);
            retVal = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray(CmdString.VivoCmdFact)[0],
                                                                                        IDTechSDK.Common.getByteArray(CmdString.VivoVeriKey)[0],
                                                                                        cert, ref rec, waitsec);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the Key Verification msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            strOutputLog += "\r\n\r\nDevice has verified the encrypted certificates. \r\n\r\n";
            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();

            // Response device verification result to host
            request = CmdString.CertRALRINORJson + "?" + CmdString.SER_NUM + serialnum + keyreq;

            if (!ProcessRALRINOR(isTest, isMfg, request, ref RKMresponse))
            {
                strOutputLog += RKMresponse;
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            if (RKMresponse.Substring(0, 2) == CmdString.SuccessCode)
            {
                strOutputLog += "\r\n\r\nRALRINOR Success.";
                RKMresponse = RKMresponse.Substring(keyreqStart, RKMresponse.Length - keyreqStart);
                rkmsBB = RKMresponse.Substring(10, 4);
            }
            else if (RKMresponse.Substring(0, 2) == "1A")
            {
                //Test was success, just don't save data to MS
                strOutputLog += "\r\n\r\nTEST Success. Data *not* stored.";

                SelnoLor.UMFG.EndSecureTask(ref RKMresponse);
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            else
            {
                strOutputLog += "\r\n\r\nIDT server returned error!\r\n" + RKMresponse.Substring(2, RKMresponse.Length - 2) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Certificate injection for NGA readers, in order: post serial and CSK; send the returned
        /// command to the reader; post its key request; send the returned key command; post the
        /// reader's reply; run key verification; post the result. rkmsBB keeps "01" on every
        /// failure path.
        /// </summary>
        private static IDTechSDK.RETURN_CODE ProcessRALRINOR_NGA(bool isTest, bool isMfg, string serialnum, string stringCSK, ref string rkmsBB, ref string strOutputLog)
        {
            RALRINORUtility.RALRINOR ralrinorWeb = new RALRINORUtility.RALRINOR();
            IDTechSDK.DEVICE_PROTOCOL_Types prottype = IDTechSDK.IDT_Device.getProtocolType();
            // SpectrumPro readers always use CmdString.SCHSM and manufacturing mode, whatever
            // isMfg was.
            string SCReqMsg = CmdString.SC;
            if (isMfg)
            {
                SCReqMsg = CmdString.SCmanu;
            }
            IDTechSDK.IDT_DEVICE_Types dvctype = IDTechSDK.IDT_Device.getDeviceType();
            if (dvctype == IDTechSDK.IDT_DEVICE_Types.IDT_DEVICE_SPECTRUMPRO)
            {
                SCReqMsg = CmdString.SCHSM;
                isMfg = true;
            }
            string RKMmessage = "";
            string responsedata = "";
            string responseState = "";
            string request = "";
            byte[] rec = new byte[256];
            byte[] recNGA = null;
            string RKMresponse = "";  //now the response to local device is from RKM
            rkmsBB = "01";
            IDTechSDK.RETURN_CODE retVal;

            // Fields are NAME=value pairs joined by CmdString.SEP, after the prefix chosen above.
            // Only this first message carries CmdString.CertRALRINORLatest.
            request = SCReqMsg + CmdString.DEVID + "=" + serialnum + CmdString.SEP + CmdString.DEVCER + "=" + stringCSK;
            string HttpRequest = CmdString.CertRALRINORLatest + request;

            string ksn = "";
            if (!ProcessRALRINOR(isTest, isMfg, HttpRequest, ref RKMmessage))
            {
                strOutputLog += RKMmessage + ";";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            if (RKMmessage.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += RKMmessage.Substring(2, RKMmessage.Length - 2) + ";";
                strOutputLog += "\r\n\r\nIDT Server rejected the Device Certificate as incorrect format.";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            strOutputLog += "\r\nIDT Host: " + HttpRequest + "\r\n";
            // After the 28-character header, the first 4 characters are a state value for the key
            // request and the rest is the reader command. In manufacturing mode the KSN is
            // everything from index 12 of that text.
            RKMmessage = RKMmessage.Substring(28, RKMmessage.Length - 28);
            responsedata = RKMmessage.Substring(4, (RKMmessage.Length - 4));
            responseState = RKMmessage.Substring(0, 4);
            if (isMfg)
            {
                ksn = RKMmessage.Substring(12, RKMmessage.Length - 12);
            }

            //Get key request command from RKM server to device
            byte[] bytes = IDTechSDK.Common.getByteArray(responsedata);
            int waittime = 3000; //3 seconds
            retVal = IDTechSDK.IDTechComm.sendCommand(bytes, ref rec, false, waittime, "");
            // A zero return is checked again against the reply bytes. Unless the reply starts with
            // 0x6F, it must be 11, 13 or 17 bytes with 0x69 at index 2, and then its last two
            // bytes form the error code, high byte first. Example: ending bytes 0x12 0x34 give
            // 0x1234. Any other shape is a failure.
            if (retVal == 0)
            {
                if (rec[0] != 0x6F || rec.Length < 2)
                {
                    if (rec.Length == 11 || rec.Length == 13 || rec.Length == 17)
                    {
                        if (rec[2] == 0x69)
                        {
                            retVal = (IDTechSDK.RETURN_CODE)((rec[rec.Length - 2] << 8) + rec[rec.Length - 1]);
                        }
                        else
                        {
                            retVal = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
                        }
                    }
                    else
                    {
                        retVal = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
                    }
                }
            }
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nAccessory device rejected the key request msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            // Request Key for RKM Server
            request = "";
            // The state value from the first reply and CmdString.FCNGA are turned into the
            // key-request command. False means no command could be built.
            bool isgood = ralrinorWeb.cmdStringKeyRequestWithFunctionID(responseState, CmdString.FCNGA, ref request);
            if (!isgood)
            {
                strOutputLog += "\r\n\r\nAccessory device Issue: " + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            bytes = IDTechSDK.Common.getByteArray(request);

            //inject key into device
            retVal = IDTechSDK.IDTechComm.sendCommand(bytes, ref rec, false, waittime, "");
            String reqstr = IDTechSDK.Common.getHexStringFromBytes(rec);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nDevice rejected the Key Request message. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + ";";
                // On failure the same byte layout is checked, and both the raw and the decoded
                // codes are logged.
                if (rec[0] != 0x6F || rec.Length < 2)
                {
                    if (rec.Length == 11 || rec.Length == 13 || rec.Length == 17)
                    {
                        if (rec[2] == 0x69)
                        {
                            retVal = (IDTechSDK.RETURN_CODE)((rec[rec.Length - 2] << 8) + rec[rec.Length - 1]);
                        }
                    }
                    strOutputLog += "\r\n\r\nDevice rejected the Key Request message. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + ";";
                }
            }

            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\n\r\nMessage: " + IDTechSDK.errorCode.getErrorString(retVal) + ".";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            String tempString = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            int responsesize = rec.Count((c) => c != '0');

            strOutputLog += "\r\nDevice Accepted the Key Request Command.\r\n";
            // This post and the next use CmdString.SC, not SCReqMsg; only the last post uses the
            // manufacturing or SCHSM prefix.
            RKMmessage = CmdString.SC + CmdString.DEVID + "=" + serialnum + CmdString.SEP + CmdString.DEVCER + "=" + tempString;

            bool retVall = ProcessRALRINOR(isTest, isMfg, RKMmessage, ref RKMresponse);
            if (!retVall)
            {
                strOutputLog += "\r\n" + RKMresponse + ";";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            if (RKMresponse.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += RKMresponse + ";";
                strOutputLog += "\r\nIDT Server Failed.";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            else
            {
                // The reply is upper-cased before splitting; its data part is sent after
                // CmdString.KEYReuqestCommand.
                RKMresponse = RKMresponse.Substring(28, RKMresponse.Length - 28).ToUpper();
                responseState = RKMresponse.Substring(0, 4);
                string data = RKMresponse.Substring(4, RKMresponse.Length - 4);

                // New command to send to the device
                strOutputLog += "\r\n\r\nSent: " + CmdString.KEYReuqestCommand;
                bytes = IDTechSDK.Common.getByteArray(CmdString.KEYReuqestCommand + data);
                byte[] rec2 = new byte[256];

                bool isSpectrum = false;
                if (dvctype == IDTechSDK.IDT_DEVICE_Types.IDT_DEVICE_SPECTRUMPRO)
                {
                    isSpectrum = true;
                }

                IDTechSDK.RETURN_CODE retVal2;
                // SpectrumPro readers go through their own shared controller with the command as a
                // hex string; other readers get raw bytes through IDTechComm.
                if (!isSpectrum)
                {
                    retVal2 = IDTechSDK.IDTechComm.sendCommand(bytes, ref rec2, false, waittime, "");
                }
                else
                {
                    retVal2 = IDTechSDK.IDT_SpectrumPro.SharedController.device_sendDataCommand_ext(CmdString.KEYReuqestCommand + data, false, ref rec2, waittime, false);
                }

                if (retVal2 == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    int sndRespLen = 0;
                    bool isSessionDone = false;
                    // Completion means the first reply byte is 2 and the second is 4. Example: 02
                    // 04 builds "2,04" and marks the session done; 02 05 builds "2,05" and does
                    // not.
                    if (rec2.Length != 0)
                    {
                        if (rec2[sndRespLen].ToString() == "2")
                        {
                            sndRespLen = 1;
                            string sndrep = rec2[sndRespLen].ToString();
                            int sndResps = int.Parse(sndrep);
                            string sndReps = sndResps.ToString("X2");
                            if ("2," + sndReps == "2,04")
                            {
                                isSessionDone = true;
                            }
                            else
                            {
                                isSessionDone = false;
                            }
                        }
                    }

                    // A reply that is not "done" only changes retVal2 and the log; the flow still
                    // posts the reply to the server below.
                    if (isSessionDone)
                    {
                        strOutputLog += "\r\n>>>" + CmdString.KEYReuqestCommand + " " + "COMPLETED succesfully.";
                        retVal2 = 0;
                    }
                    else
                    {
                        strOutputLog += "\r\nCaution: If visa protocol it can dump the firmware RAM.";
                        // retVal2 becomes the byte at index 0, or index 1 when the first byte was
                        // 2, cast to a return code. Example: a first byte of 5 gives code 5.
                        retVal2 = (IDTechSDK.RETURN_CODE)(rec2[sndRespLen]);
                    }

                }
                else
                {
                    strOutputLog += "\r\nDevice rejected 5565 function: " + IDTechSDK.errorCode.getErrorString(retVal2) + ";";
                }

                strOutputLog += "\r\nReceived: he Secured Key Request Data. As Key in Device.";
                string strKeyRequest2 = IDTechSDK.Common.getHexStringFromBytes(rec2);

                if (retVal2 == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    retVal2 = 0;
                }

                tempString = IDTechSDK.Common.getHexStringFromBytes(rec2).ToUpper();
                responsesize = rec2.Count((c) => c != '0');

                // The reader's reply goes to the server in the DEVHK field, whatever retVal2
                // holds.
                string DSmsg = CmdString.SC + CmdString.DEVID + "=" + serialnum + CmdString.SEP + CmdString.DEVHK + "=" + tempString;

                bool retVal3 = ProcessRALRINOR(isTest, isMfg, DSmsg, ref RKMresponse);
                if (!retVal3)
                {
                    strOutputLog += "\r\n" + RKMresponse + ";";
                    return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
                }

                // recNGA starts as null and is filled by reference.
                retVal = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray(CmdString.KeyVerification), ref recNGA, false, waittime, "");
                if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog += "\r\nDevice rejected key verification: " + IDTechSDK.errorCode.getErrorString(retVal) + ";";
                    return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
                }

                strOutputLog += "\r\nDevice has loaded RALRINOR Key.\r\n";

                tempString = IDTechSDK.Common.getHexStringFromBytes(recNGA).ToUpper();
                responsesize = recNGA.Count((c) => c != '0');

                DSmsg = SCReqMsg + CmdString.DEVID + "=" + serialnum + CmdString.SEP + CmdString.DEVRES + "=" + tempString;
                retVal3 = ProcessRALRINOR(isTest, isMfg, DSmsg, ref RKMresponse);

                // The status prefix is checked before retVal3. After a failed post, RKMresponse
                // holds the error text, which is tested the same way.
                if (RKMresponse.Substring(0, 2) != CmdString.SuccessCode)
                {
                    strOutputLog += "\r\nIDT Server Failed.";
                    return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
                }
                else
                {
                    strOutputLog += "\r\nIDT Server Success.";
                }

                if (!retVal3)
                {
                    strOutputLog += DSmsg + ";";
                    return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
                }
            }

            //save log
            RKMresponse = RKMresponse.Substring(28, RKMresponse.Length - 28).ToUpper();
            responseState = RKMresponse.Substring(0, 2);
            rkmsBB = RKMresponse.Substring(2, 4);
            return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Two-certificate injection for NGA readers, in order: post CSK and CEK; send the reply to
        /// the reader; post its key request (DEVKR); load the returned key; verify it and post the
        /// result (DEVVD). rkmsBB stays empty on failure.
        /// </summary>
        private static IDTechSDK.RETURN_CODE ProcessRALRINOR_NGA2(bool isTest, bool isMfg, string serialnum, string stringCSK, string stringCEK, ref string rkmsBB, ref string strOutputLog)
        {
            RALRINORUtility.RALRINOR pRALRINOR = new RALRINORUtility.RALRINOR();
            IDTechSDK.RETURN_CODE retVal;
            string funcID = CmdString.FCNGA;
            string keyreq = "";
            byte[] rec = new byte[256];
            string request = "";
            byte[] cert = null;
            string RKMresponse = "";
            rkmsBB = "";

            request = CmdString.SC + CmdString.DEVID + "=" + serialnum + CmdString.SEP + CmdString.DEVCER + "=" + stringCSK + CmdString.SEP + CmdString.DEVCE2 + "=" + stringCEK;
            if (!ProcessRALRINOR(isTest, isMfg, request, ref RKMresponse))
            {
                strOutputLog += RKMresponse + ";";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            if (RKMresponse.Substring(0, 2) != CmdString.SuccessCode)
            {
                strOutputLog += RKMresponse.Substring(2, RKMresponse.Length - 2) + ";";
                strOutputLog += "\r\n\r\nIDT Server rejected the Device Certificate as incorrect format.";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            strOutputLog += "\r\nIDT Host: " + request + "\r\n";

            // Payload layout here: 4 characters, then a 4-character function ID, then the command.
            // The whole payload, not only the part after the function ID, is sent to the reader
            // next.
            RKMresponse = RKMresponse.Substring(28, RKMresponse.Length - 28);
            funcID = RKMresponse.Substring(4, 4);
            keyreq = RKMresponse.Substring(8, RKMresponse.Length - 8);
            cert = IDTechSDK.Common.getByteArray(keyreq);

            byte[] bytes = IDTechSDK.Common.getByteArray(RKMresponse);

            int waittime = 5000;

            retVal = IDTechSDK.IDTechComm.sendCommand(bytes, ref rec, false, waittime, "");
            if (retVal == 0)
            {
                if (rec[0] != 0x6F || rec.Length < 2)
                {
                    if (rec.Length == 11 || rec.Length == 13 || rec.Length == 17)
                    {
                        // The status byte checked here is 0x67, where ProcessRALRINOR_NGA checks
                        // 0x69.
                        if (rec[2] == 0x67)
                        {
                            retVal = (IDTechSDK.RETURN_CODE)((rec[rec.Length - 2] << 8) + rec[rec.Length - 1]);
                        }
                        else
                        {
                            retVal = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
                        }
                    }
                    else
                    {
                        retVal = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
                    }
                }
            }
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\nAccessory device rejected the key request msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            keyreq = "";
            // The key-request command combines the server's function ID with the reader's reply as
            // hex.
            retVal = SelnoLor.RALRINOR.Create_KeyRequestCommandString(funcID, IDTechSDK.Common.getHexStringFromBytes(rec), ref keyreq);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\nAccessory device is unable to create KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            bytes = IDTechSDK.Common.getByteArray(keyreq);

            retVal = IDTechSDK.IDTechComm.sendCommand(bytes, ref rec, false, waittime, "");
            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\nAccessory device rejected the KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "; ";
                if (rec[0] != 0x6F || rec.Length < 2)
                {
                    if (rec.Length == 11 || rec.Length == 13 || rec.Length == 17)
                    {
                        if (rec[2] == 0x67)
                        {
                            retVal = (IDTechSDK.RETURN_CODE)((rec[rec.Length - 2] << 8) + rec[rec.Length - 1]);
                        }
                    }
                    strOutputLog += "\r\nAccessory device rejected the KEY REQ msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "; ";
                }
                strOutputLog += "\r\nMessage: " + IDTechSDK.errorCode.getErrorString(retVal) + ".\r\n";
            }
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\nAccessory device rejected the Key Request command. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            strOutputLog += "\r\nAccessory device has accepted the KEYREQ.\r\n";

            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            int responsesize = rec.Count((c) => c != '0');

            string strDevKR = CmdString.SC + CmdString.DEVID + "=" + serialnum + CmdString.SEP + CmdString.DEVKR + "=" + keyreq;
            if (!ProcessRALRINOR(isTest, isMfg, strDevKR, ref RKMresponse))
            {
                strOutputLog += RKMresponse;
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            if (RKMresponse.Substring(0, 2) == CmdString.SuccessCode)
            {
                strOutputLog += "\r\nIDT Server composes verification request successfully.";
                RKMresponse = RKMresponse.Substring(28, RKMresponse.Length - 28);
                funcID = RKMresponse.Substring(4, 4);
                keyreq = RKMresponse.Substring(8, RKMresponse.Length - 8);
                cert = IDTechSDK.Common.getByteArray(keyreq);
            }
            else
            {
                strOutputLog += "\r\nIDT server returned error!\r\n" + RKMresponse.Substring(2, RKMresponse.Length - 2) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            // This time only the part after the function ID is sent; the reader's reply then feeds
            // the verification command.
            bytes = IDTechSDK.Common.getByteArray(keyreq);
            retVal = IDTechSDK.IDTechComm.sendCommand(bytes, ref rec, false, waittime, "");
            if (retVal == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\nAccessory device has loaded the key.";
                keyreq = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            }
            else
            {
                strOutputLog += "\r\nAccessory device rejected the LOAD KEY msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            // verification req
            keyreq = "";
            // Verification uses the function ID taken from the second server reply.
            retVal = SelnoLor.RALRINOR.Create_KeyVerificationCommandString(funcID, IDTechSDK.Common.getHexStringFromBytes(rec), ref keyreq);
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\nAccessory device rejected the KEY VERI msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            bytes = IDTechSDK.Common.getByteArray(keyreq);
            retVal = IDTechSDK.IDTechComm.sendCommand(bytes, ref rec, false, waittime, "");
            if (retVal != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "\r\nAccessory device rejected the Key Verification msg. Error:" + string.Format("0x{0:X04}", (ushort)retVal) + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }
            strOutputLog += "\r\nAccessory device has verified the encrypted certificates. \r\n";
            keyreq = IDTechSDK.Common.getHexStringFromBytes(rec).ToUpper();
            responsesize = rec.Count((c) => c != '0');

            strDevKR = CmdString.SC + CmdString.DEVID + "=" + serialnum + CmdString.SEP + CmdString.DEVVD + "=" + keyreq;
            if (!ProcessRALRINOR(isTest, isMfg, strDevKR, ref RKMresponse))
            {
                strOutputLog += RKMresponse;
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            if (RKMresponse.Substring(0, 2) == CmdString.SuccessCode)
            {
                strOutputLog += "\r\nRALRINOR Success.";
                RKMresponse = RKMresponse.Substring(28, RKMresponse.Length - 28);
                // rkmsBB is the four characters after the first two of the payload; a payload
                // shorter than 6 characters throws.
                rkmsBB = RKMresponse.Substring(2, 4);
            }
            else
            {
                // The full reply, status included, is logged here.
                strOutputLog += "\r\nIDT server returned error!\r\n" + RKMresponse + "\r\n";
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_FAILURE;
            }

            return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;


        }

    }
}
