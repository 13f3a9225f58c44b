using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using PrinoLor;
using PrinoLor.PKIRKIService;
using PrinoLor.RALRINORService;

namespace PrinoLor
{
    /// <summary>
    /// Static wrappers around the RALRINOR web service. Each call reports its outcome as a
    /// RETURN_CODE and hands its results back through ref parameters, so callers must test the code
    /// before trusting any output.
    /// </summary>
    public class API
    {
        private const string CE_PaddingMethod = "2";    //CE symmetrical encryption padding method
        private const string SA_SaltLength = "2";		//salt length 				
        private const string FC_ServerSessionKey = "1";   //FC cryptographic algorithm - MAC
        private const string RF_ReturnMethod = "0";	    //Return code method - XML element
        private const string RG_HashAlgorithm = "1";    //Hash algorithm - SHA-1
        private const string SuccessCode = "89";
        #region Web Service Return Codes

        /// <summary>
        /// Members without an explicit value are numbered from 0 in declaration order. Inserting a
        /// member shifts every later value. Only RET_ERR_UNKNOWN is pinned.
        /// </summary>
        public enum RETURN_CODE
        {
            RET_OK,							//== Return Success
            RET_ERR_SERIALNUM_NOTFOUND,		//== Serial Number not found							
            RET_ERR_PASSWORD_INCORRECT,	    //== Authenticated Token(Password) not correct
            RET_ERR_DEVICEGROUP_NOTFOUND,   //== DeviceGroup not found
            RET_ERR_DATA_INV,               //== Data Invalid
            RET_ERR_NETWORK,				//== Network Connection failure
            RET_ERR_WEBSERVICE_CALL,		//== Web Service calling failed
            RET_ERR_INVALID_VALUE,			//== Some of the txndata is invalid value
            RET_ERR_NONCE_VERIFY,			//== Nonce Verification Failed
            RET_ERR_PARAMTER_EMPTY,			//== Some of the recv parameter is empty
            RET_ERR_INV_PARAMTER,			//== Some of the recv parameter is invalid
            RET_ERR_XMLPARSER,              //== Parsing XML Error
            RET_ERR_XML_ELEMENTEMPTY,       //== Parsing XML Empty Element
            RET_ERR_XML_FORMATINVALID,      //== XML Format Error
            RET_ERR_PKI_LIC_EXPIRY,         //== PKI License Expiry
            RET_ERR_MISSING_PARA,           //== Missing parameters
            RET_ERR_PKI_LIC_TYPE_NOT_MATCH, //== PKI License Type does not match
            RET_ERR_PKI_LIC_USAGE_FULL,     //== PKI License Usage Full
            RET_ERR_PKI_LIC_DEVICE_FULL,    //== PKI License Device Full
            RET_ERR_DEVICE_EXISTED,         //== Device Existed
            RET_ERR_PKI_LIC_TXNS_TIME_ERROR,    //== PKI License Transaction Time Error
            RET_ERR_PKI_LIC_TXNS_INV_DAY,    //== PKI License Transaction Dates Error
            RET_ERR_PKI_LIC_INV_DAY,    //== PKI License Dates Error
            RET_ERR_PKI_LIC_DEVICE_TYPE,    //== PKI License Device Type Error
            RET_ERR_POSTING,                //== Error when calling method
            /// <summary>
            /// 0xCD is 205 and stays fixed however many members are added above it.
            /// </summary>
            RET_ERR_UNKNOWN = 0xCD,         //== Unknown error, 0xCD
        };
        #endregion        

        #region RALRINOR Processing Methods
		/**
		ralrinor_PEDI
			Function:            	
				Initial registration for a PED device for RALRINOR processing.
					
			Input:             
				
				bool IsTest 
					       .............    true - URL route to Test web service; false - URL route to Production web service.
				byte[] certCSK		  	.. 	certCSK
				string _DG				..	DeviceGroup	
				string serialnum		..	PED Serial number
				string username			..	User ID for RALRINOR Service
				string userpwd			..  Password for RALRINOR Service
								
			Output:
				string strRKMSCSK		..	RKMS wrapped CSK
				string strRKMSCEK		..	RKMS wrapped CEK
				string strRKMSnonce		..  RKMS random nonce
				string responselog		..  Parsing Error Log string to return
			
			Return Code:
				RET_OK			..	no error occurred during processing
				RET_ERR...		..  refer to specific error code description
		**/
        public static RETURN_CODE ralrinor_PEDI(bool IsTest, byte[] certCSK, String _DG, string serialnum, string username, string userpwd,
                                           ref string strRKMSCSK, ref string strRKMSCEK, ref string strRKMSnonce, ref string responselog)
        {
            RETURN_CODE ret = RETURN_CODE.RET_OK;
            try
            {
                // An empty array is rejected before any network call. A null array throws instead
                // and lands in the catch below as RET_ERR_XMLPARSER.
                if (certCSK.Length == 0)
                {
                    return ret = RETURN_CODE.RET_ERR_MISSING_PARA;
                }
                // Upper-cased hex, two characters per byte; for example {0x0A, 0xFF} becomes
                // "0AFF". The same string travels in both SC and EC.
                string sc = Common.getHexStringFromBytes(certCSK).ToUpper();
                string strXML = "";
                // The test and production proxies differ in shape. The test proxy exposes one
                // method per command, while production sets CMD and always calls DoRALRINOR.
                if (IsTest) //if test, use test RALRINOR web service
                {
                    PKIRKIService.RALRINOR swsReq = new PKIRKIService.RALRINOR();
                    PKIRKIService.SecuredWebServiceHeader swsreqHeader = new PKIRKIService.SecuredWebServiceHeader();
                    swsreqHeader.Username = username;
                    swsreqHeader.Password = userpwd;
                    swsreqHeader.SerialNumber = serialnum;
                    swsreqHeader.ProductName = "SP400 WEB";     
                    swsreqHeader.AuthenticatedToken = userpwd;
                    swsreqHeader.SC = sc;
                    swsreqHeader.EC = sc;
                    swsreqHeader.DG = _DG;
                    swsReq.SecuredWebServiceHeaderValue = swsreqHeader;
                    strXML = swsReq.PEDI();
                }
                else // if not, assume production RALRINOR web service
                {
                    PKIRKIServiceProduction.RALRINOR swsReq = new PKIRKIServiceProduction.RALRINOR();
                    PKIRKIServiceProduction.SecuredWebServiceHeader swsreqHeader = new PKIRKIServiceProduction.SecuredWebServiceHeader();
                    swsreqHeader.Username = username;
                    swsreqHeader.Password = userpwd;
                    swsreqHeader.SerialNumber = serialnum;
                    swsreqHeader.ProductName = "SP400 WEB";
                    swsreqHeader.AuthenticatedToken = userpwd;
                    swsreqHeader.SC = sc;
                    swsreqHeader.EC = sc;
                    swsreqHeader.DG = _DG;
                    // On the production proxy this field alone selects the operation, so it must
                    // match the command this method implements.
                    swsreqHeader.CMD = "PEDI";
                    swsReq.SecuredWebServiceHeaderValue = swsreqHeader;
                    strXML = swsReq.DoRALRINOR();
                }

                XMLParser xp = new XMLParser();
                string[] result = null;
                string[] response = null;
                string chkvalue = "";
                // Cleared only after the service call returns. An exception before this point
                // leaves the log to the catch block.
                responselog = "";

                // A true result is treated as a service-level error. Each Response value is
                // upper-cased and appended with a trailing "|", and no key output is written. The
                // loop indexes response by result's length, so both arrays must be the same size.
                bool ret_value = xp.ParseXMLString(strXML, "Response", ref result, ref response); //RALRINOR General Error Handling (Request, Authcode, invalid parameter)
                if (ret_value)
                {
                    for (int si = 0; si < result.Length; si++)
                    {
                        chkvalue = response[si].ToString();
                        responselog += chkvalue.ToUpper() + "|";
                    }
                    return ret = RETURN_CODE.RET_ERR_DATA_INV; //Response Error
                }
                else
                {
                    // clear result output
                    Array.Resize(ref result, 1);
                    // Array.Resize on a null reference allocates a one-element array, so the DATA
                    // parse below always receives non-null arrays.
                    Array.Resize(ref response, 1);

                    ret_value = xp.ParseXMLStringToByte(strXML, serialnum, "DATA", ref result, ref response);	//RALRINOR General Error Handling invalid XML header checksum
                    if (ret_value == false)
                    {
                        responselog = "XML Header checksum failed";
                        return ret = RETURN_CODE.RET_ERR_XML_FORMATINVALID;
                    }

                    // Keys are matched by substring, so any key containing "RKMSCSK" is taken. If
                    // several keys match, the last one wins. Stored values are upper-cased.
                    for (int si = 0; si < result.Length; si++)
                    {
                        if (result[si].Contains("RKMSCSK"))
                        {
                            strRKMSCSK = response[si].ToString().ToUpper();
                        }
                        if (result[si].Contains("RKMSCEK"))
                        {
                            strRKMSCEK = response[si].ToString().ToUpper();
                        }
                        if (result[si].Contains("RKMSNONCE"))
                        {
                            strRKMSnonce = response[si].ToString().ToUpper();
                        }
                    }
                }
            }
            catch (Exception pe)
            {
                // Every exception is reported as a parsing error here, network failures included.
                // This differs from PEDK and PEDV, which report RET_ERR_UNKNOWN.
                responselog = "Parsing Error: " + pe.Message.ToString();
                ret = RETURN_CODE.RET_ERR_XMLPARSER;
            }
            return ret;
        }

		/**
		ralrinor_PEDK
			Function:            	
				Perform RSA signature verification (device authorization) and send the wrapped KN, KA and KB to the PED device.
				
			Input:    
				bool IsTest 
					       .............    true - URL route to Test web service; false - URL route to Production web service.
				string _DG				..  DeviceGroup	
				string KN				..  client generated session key KN in HEX ASCII string
				byte[] RSAsign			..  recover RSA signature data from API mkcert_CheckRSASig
				string deviceNonce		..  PED generated nonce	
				string serialnum		..  PED Serial number
				string username			..  User ID for RALRINOR Service
				string userpwd			..  Password for RALRINOR Service
				
			Output:
				string strXML		    ..  RKMS return XML wrapped key object	
				string rkmsAP			..  RKMS generated AP
				string rkmsKN			..
                string rkmsKA           ..  RKMS wrapped KA
                string rkmsKB           ..  RKMS wrapped KB
                string rkmsCE           ..  RKMS CEvalue
                string rmksNonce        ..  RKMS nonce
				string responselog	    ..  Parsing Error Log to return
			
			Return Code:
				RET_OK			..	no error occurred during processing
				RET_ERR...		..  refer to specific error code description
		**/
        public static RETURN_CODE ralrinor_PEDK(bool IsTest, String _DG, String KN, byte[] RSAsign, string deviceNonce, string serialnum, string username, string userpwd,
                                           ref string strXML, ref string rkmsAP, ref string rkmsKN, ref string rkmsKA, ref string rkmsKB, ref string rkmsCE, ref string rmksNonce, ref string responselog)
        {
            RETURN_CODE ret = RETURN_CODE.RET_OK;
            try
            {
                // A null signature throws instead, giving RET_ERR_UNKNOWN with responselog
                // untouched.
                if (RSAsign.Length == 0)
                {
                    ret = RETURN_CODE.RET_ERR_MISSING_PARA;
                    responselog = "Missing Parameter";
                    return ret;
                }
                XMLParser xp = new XMLParser();
                string[] result = null;
                string[] response = null;
                // Lower-case hex, unlike the upper-cased certificate string in PEDI. It is sent in
                // the KA header field.
                string Ksign = Common.getHexStringFromBytes(RSAsign);
                strXML = "";

                if (IsTest) //if test, use test RALRINOR web service
                {
                    PKIRKIService.RALRINOR swsReq = new PKIRKIService.RALRINOR();
                    PKIRKIService.SecuredWebServiceHeader swsreqHeader = new PKIRKIService.SecuredWebServiceHeader();
                    swsreqHeader.Username = username;
                    swsreqHeader.Password = userpwd;
                    swsreqHeader.SerialNumber = serialnum;
                    swsreqHeader.ProductName = "SP400 WEB";     
                    swsreqHeader.AuthenticatedToken = userpwd;
                    swsreqHeader.DeviceGroup = _DG;
                    swsreqHeader.DeviceGroup = _DG;
                    swsreqHeader.KN = KN;
                    swsreqHeader.KA = Ksign;
                    swsreqHeader.RD = deviceNonce;
                    swsreqHeader.AP = "";
                    swsReq.SecuredWebServiceHeaderValue = swsreqHeader;
                    strXML = swsReq.PEDK();
                }
                else // if not, assume production RALRINOR web service
                {
                    PKIRKIServiceProduction.RALRINOR swsReq = new PKIRKIServiceProduction.RALRINOR();
                    PKIRKIServiceProduction.SecuredWebServiceHeader swsreqHeader = new PKIRKIServiceProduction.SecuredWebServiceHeader();
                    swsreqHeader.Username = username;
                    swsreqHeader.Password = userpwd;
                    swsreqHeader.SerialNumber = serialnum;
                    swsreqHeader.ProductName = "SP400 WEB";     
                    swsreqHeader.AuthenticatedToken = userpwd;
                    swsreqHeader.DeviceGroup = _DG;
                    swsreqHeader.CMD = "PEDK";
                    swsreqHeader.KN = KN;
                    swsreqHeader.KA = Ksign;
                    swsreqHeader.RD = deviceNonce;
                    swsreqHeader.AP = "";
                    swsReq.SecuredWebServiceHeaderValue = swsreqHeader;
                    strXML = swsReq.DoRALRINOR();
                }
                // Until an error path overwrites it, the log holds the raw service XML.
                responselog = strXML;
                string chkvalue = "";
                bool ret_value = xp.ParseXMLString(strXML, "Response", ref result, ref response); //RALRINOR General Error Handling (Request, Authcode, invalid parameter)
                // Unlike PEDI and PEDV, an error response does not return here. Parsing continues,
                // so key outputs may still be filled even when the result is RET_ERR_DATA_INV.
                if (ret_value)
                {
                    responselog = "";
                    for (int si = 0; si < result.Length; si++)
                    {
                        chkvalue = response[si].ToString();
                        responselog += chkvalue.ToUpper() + "|";
                    }
                    ret = RETURN_CODE.RET_ERR_DATA_INV; //Response Error
                }
                // clear result output
                Array.Resize(ref result, 1);
                Array.Resize(ref response, 1);
                ret_value = xp.ParseXMLStringToByte(strXML, serialnum, "DATA", ref result, ref response);	//RALRINOR General Error Handling invalid XML header checksum
                // A checksum failure is recorded only when no earlier error exists, so a Response
                // error and its log take precedence.
                if (ret_value == false && ret == RETURN_CODE.RET_OK)
                {
                    responselog = "XML Header checksum failed";
                    ret = RETURN_CODE.RET_ERR_XML_FORMATINVALID;
                }
                // Key outputs are written only when the DATA parse succeeded; otherwise the
                // caller's values stay as they were.
                if (ret_value)
                {
                    chkvalue = "";
                    for (int si = 0; si < result.Length; si++)
                    {
                        // The KN, KA, KB, AP and NONCE checks use substring matching, so a key
                        // such as "RKMSKA" also fills rkmsKA.
                        if (result[si].Contains("KN"))
                        {
                            rkmsKN = response[si].ToString();
                        }
                        if (result[si].Contains("KA"))
                        {
                            rkmsKA = response[si].ToString();
                        }
                        if (result[si].Contains("KB"))
                        {
                            rkmsKB = response[si].ToString();
                        }
                        if (result[si].Contains("AP"))
                        {
                            rkmsAP = response[si].ToString();
                        }
                        // This is an exact match because "NONCE" contains "CE". Substring matching
                        // would let the nonce overwrite rkmsCE.
                        if (result[si] == "CE")
                        {
                            rkmsCE = response[si].ToString();
                        }
                        if (result[si].Contains("NONCE"))
                        {
                            rmksNonce = response[si].ToString();
                        }
                    }
                }

            }
            catch (Exception)
            {
                // responselog keeps whatever was last assigned, which may be the raw XML.
                ret = RETURN_CODE.RET_ERR_UNKNOWN;
            }
            return ret;
        }

		/**
		ralrinor_PEDV
			Function:            	
				Perform RSA signature generation (verify for same PED for which the KeyPair was genned), and send the RSASign to the PEDServer for final checking.
				
			Input:    
				string _DG				..  DeviceGroup	
				byte[] arrayASN			..  RSAPubKey referenced from API mkcert_ReadConfig_ASN_Data
				byte[] arraySIGN3		..  recover RSA signature data from API mkcert_CheckRSASig
				byte[] pedknonce		..  Last 4 bytes of the nonce returned from PEDK command
				string serialnum		..  PED Serial number
				string username			..  User ID for RALRINOR Service
				string userpwd			..  Password for RALRINOR Service
				
			Output:
				string rkmsBB			..  RKMS BB (after BB step)
				string strXML		    ..  RKMS return XML wrapped key object	
				string responselog		..  Parsing Error Log to return
			
			Return Code:
				RET_OK			..	no error occurred during processing
				RET_ERR...		..  refer to specific error code description
		**/
        public static RETURN_CODE ralrinor_PEDV(bool IsTest, String _DG, byte[] arrayASN, byte[] arraySIGN3, byte[] pedknonce, string serialnum, string username, string userpwd,
                                           ref string rkmsBB, ref string strXML, ref string responselog)
        {
            RETURN_CODE ret = RETURN_CODE.RET_OK;
            try
            {
                // Only arrayASN is checked. An empty or null signature or nonce becomes "" through
                // getHexStringFromBytes and is still sent.
                if (arrayASN.Length == 0)
                {
                    return ret = RETURN_CODE.RET_ERR_MISSING_PARA;
                }
                // All three values are lower-case hex and are not upper-cased.
                string strASN = Common.getHexStringFromBytes(arrayASN);
                string HexSign = Common.getHexStringFromBytes(arraySIGN3);
                string noncehex = Common.getHexStringFromBytes(pedknonce);
                strXML = "";
                if (IsTest) //if test, use test RALRINOR web service
                {
                    // The test route here uses the RALRINORService proxy, which takes the values
                    // as method arguments rather than header fields.
                    PrinoLor.RALRINORService.RALRINOR swsReq = new PrinoLor.RALRINORService.RALRINOR();
                    PrinoLor.RALRINORService.SecuredWebServiceHeader swsreqHeader = new PrinoLor.RALRINORService.SecuredWebServiceHeader();
                    swsreqHeader.Username = username;
                    swsreqHeader.Password = userpwd;
                    swsreqHeader.SerialNumber = serialnum;
                    swsreqHeader.ProductName = "SP400 WEB";     
                    swsreqHeader.AuthenticatedToken = userpwd;
                    swsreqHeader.DeviceGroup = _DG;
                    swsReq.SecuredWebServiceHeaderValue = swsreqHeader;
                    strXML = swsReq.PEDV(strASN, HexSign, noncehex, "", "", "PEDVER").ToString();
                }
                else // if not, assume production RALRINOR web service
                {
                    PKIRKIServiceProduction.RALRINOR swsReq = new PKIRKIServiceProduction.RALRINOR();
                    PKIRKIServiceProduction.SecuredWebServiceHeader swsreqHeader = new PKIRKIServiceProduction.SecuredWebServiceHeader();
                    swsreqHeader.Username = username;
                    swsreqHeader.Password = userpwd;
                    swsreqHeader.SerialNumber = serialnum;
                    swsreqHeader.ProductName = "SP400 WEB";     
                    swsreqHeader.AuthenticatedToken = userpwd;
                    swsreqHeader.DeviceGroup = _DG;
                    // Production carries the ASN data in KV, the signature in KA and the nonce in
                    // RD.
                    swsreqHeader.CMD = "PEDV";
                    swsreqHeader.KV = strASN;
                    swsreqHeader.KA = HexSign;
                    swsreqHeader.RD = noncehex;
                    swsreqHeader.AP = "";
                    swsReq.SecuredWebServiceHeaderValue = swsreqHeader;
                    strXML = swsReq.DoRALRINOR();
                }

                XMLParser xp = new XMLParser();
                string[] result = null;
                string[] response = null;
                responselog = "";
                string chkvalue = "";
                bool ret_value = xp.ParseXMLString(strXML, "Response", ref result, ref response);	//RALRINOR General Error Handling {Request, AuthCode,Invalid Parameter}	
                if (ret_value)
                {
                    for (int si = 0; si < result.Length; si++)
                    {
                        chkvalue = response[si].ToString();
                        responselog += chkvalue.ToUpper() + "|";
                    }
                    return ret = RETURN_CODE.RET_ERR_DATA_INV;
                }
                // Clear Result output
                Array.Resize(ref result, 1);
                Array.Resize(ref response, 1);
                // No error code is raised on a false result here. rkmsBB is simply left unset, and
                // the empty-data check below decides the outcome.
                ret_value = xp.ParseXMLStringToByte(strXML, serialnum, "DATA", ref result, ref response);	//RALRINOR General Error Handling invalid XML header checksum

                if (ret_value)
                {
                    for (int si = 0; si < result.Length; si++)
                    {
                        // Substring match, so any key containing "BB" sets rkmsBB; the last match
                        // wins.
                        if (result[si].Contains("BB"))
                        {
                            rkmsBB = response[si].ToString();
                        }
                    }
                }

                //Empty data check
                if (result.Count() == 0)
                {
                    responselog = "Response data is empty";
                    ret = RETURN_CODE.RET_ERR_XML_ELEMENTEMPTY;
                    ret_value = xp.ParseXMLString(strXML, "Response", ref result, ref response);	//RALRINOR General Error Handling {Request, AuthCode,Invalid Parameter}	
                    if (ret_value)
                    {
                        for (int si = 0; si < result.Length; si++)
                        {
                            chkvalue = response[si].ToString();
                            responselog += chkvalue.ToUpper() + "|";
                        }
                        responselog = "Response : ";
                        responselog += "[EMPTY DATA]";
                        responselog += "Response : ";
                        responselog += "|";
                    }
                }
            }
            catch (Exception)
            {
                ret = RETURN_CODE.RET_ERR_UNKNOWN;
            }
            return ret;
        }

		/**
		ralrinor_DeviceKeyGroup
			Function:            	
				Display device key group list
				
			Input:    
				
				string[] valueList		//name value list
				string serialnum		//PED Serial number
				string username			//User ID for RALRINOR Service
				string userpwd			//Password for RALRINOR Service
				
			Output:
				string responselog		//Parsing Error Log to return
			
			Return Code:
				RET_OK						//no error occurred during processing
				RET_ERR_XML_ELEMENTEMPTY	//no device group name found in the XML
				RET_ERR...					//refer to specific error code description
		**/
        public static RETURN_CODE ralrinor_DeviceKeyGroup(ref string[] valueList, string serialnum, string username, string userpwd, ref string responselog)
        {
            // This method always uses the test PKIRKIService proxy; it takes no IsTest switch.
            RETURN_CODE ret = RETURN_CODE.RET_OK;
            try
            {
                // A null serial number throws instead and is reported as RET_ERR_UNKNOWN.
                if (serialnum.Length == 0)
                {
                    return ret = RETURN_CODE.RET_ERR_MISSING_PARA;
                }

                PKIRKIService.RALRINOR swsReq = new PKIRKIService.RALRINOR();
                PKIRKIService.SecuredWebServiceHeader swsreqHeader = new PKIRKIService.SecuredWebServiceHeader();
                swsreqHeader.Username = username;
                swsreqHeader.Password = userpwd;
                swsreqHeader.SerialNumber = serialnum;
                swsreqHeader.ProductName = "SP400 WEB";     
                swsreqHeader.AuthenticatedToken = userpwd;
                swsReq.SecuredWebServiceHeaderValue = swsreqHeader;
                string strXML = swsReq.PKIRKIDeviceGroupList("").ToString();

                XMLParser xp = new XMLParser();
                string[] result = null;
                // The parser fills valueList with the device group names. The caller's array
                // reference may be replaced.
                bool ret_value = xp.ParseXMLElement(strXML, "Name", ref result, ref valueList);
                if (ret_value == false)
                {
                    responselog = "Parsing XML Device Group Name Error";
                    return ret = RETURN_CODE.RET_ERR_XML_ELEMENTEMPTY;
                }
            }
            catch (Exception)
            {
                ret = RETURN_CODE.RET_ERR_UNKNOWN;
            }
            return ret;
        }
        #endregion        

		/**
		ProcessRALRINOR
			Function:            	
				Process RALRINOR Web Service Request (Post data to HSM System & receive return)
		**/
        public static bool ProcessRALRINOR(bool IsTest, string postData, ref string responseText)
        {
            try
            {
                // Both branches read the same setting, so IsTest does not change the target URL.
                string rkiurl = PKIWeb.SiteGlobal.RALRINORServiceURL; //for both RALRINOR system using this
                if (IsTest == true)
                {
                    rkiurl = PKIWeb.SiteGlobal.RALRINORServiceURL; // Set to the RALRINOR Web Service URL
                }
                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(@rkiurl);
                webReq.ContentType = "application/x-www-form-urlencoded";
                webReq.Method = "POST";
                // ContentLength must count UTF-8 bytes, not characters. For example, "é" is one
                // character but two bytes. StreamWriter's default encoding is UTF-8 without a
                // byte-order mark, so the bytes written match this count.
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                webReq.ContentLength = byteArray.Length;
                StreamWriter requestWriter = new StreamWriter(webReq.GetRequestStream());
                requestWriter.Write(postData);
                // Flushing pushes the body onto the request stream before GetResponse is called.
                requestWriter.Flush();
                HttpWebResponse HttpRes = (HttpWebResponse)webReq.GetResponse();
                using (StreamReader sr = new StreamReader(HttpRes.GetResponseStream()))
                {
                    // Upper-casing runs first, so "MS400" is removed in any letter case. Every
                    // letter in the body, including hex digits and XML names, reaches the caller
                    // upper-cased.
                    string sReadData = sr.ReadToEnd().ToUpper();
                    responseText = sReadData.Replace("MS400", "");
                    return true;
                }
            }
            catch (WebException e)
            {
                // Start with the exception message. For an HTTP error status, the server's
                // response body replaces it. Both paths return false, and exceptions other than
                // WebException reach the caller.
                responseText = e.Message.ToString();
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    WebResponse resp = e.Response;
                    using (StreamReader streamReader = new StreamReader(resp.GetResponseStream()))
                    {
                        responseText = streamReader.ReadToEnd();
                    }
                }
            }
            return false;
        }
    }
}
