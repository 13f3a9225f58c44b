namespace PKIWeb {
    using IDTechSDK;
    using PKIService;
    using System;
    using System.Linq;
    public class SMFG {
        public SMFG() {
        }

        public static RETURN_CODE DeviceClientCerts(string serialnum, ref string[] certlist, ref string[] certvalue, ref string response) {
            RETURN_CODE returnValue = RETURN_CODE.ERROR;
            try {
                string _responseText = "";
                string strUserName = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
                CertService PKIService = new CertService();
                PKIService.SecuredWebServiceHeaderValue = new SecuredWebServiceHeader {
                    Username = strUserName,
                    Password = "",
                    DeviceSerialNumber = serialnum,
                    CertSerialNumber = serialnum,
                    ProductName = "RALRINORService"
                };
                // Both arrays are emptied before the call, so on a failure from here on the caller
                // no longer sees their earlier contents.
                certlist = new string[0];
                certvalue = new string[0];
                _responseText = PKIService.DeviceClientCerts();

                XMLParser xDoc = new XMLParser();
                if (_responseText.Contains("<ERROR>")) {
                    response = _responseText;
                    returnValue = RETURN_CODE.FAIL;
                    return returnValue;
                }

                Array.Resize(ref certvalue, 0);
                Array.Resize(ref certvalue, 0);
                bool bParsed = xDoc.ParseXMLString(_responseText, "CERT", ref certlist, ref certvalue);
                if (bParsed) returnValue = RETURN_CODE.SUCCESS;

            }
            catch (System.Exception ex) {
                response = "Authentication Error : " + ex.Message.ToString();
                returnValue = RETURN_CODE.ERROR_UNKNOWN;
            }

            return returnValue;
        }

    }
}
