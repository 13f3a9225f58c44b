/*
 * Authenticates a user against a remote service and pulls session values out of its encrypted
 * reply. Login calls one of two service proxies chosen by isTest and passes the tokens in a
 * secured header, while PostLogin sends a request string as an HTTP POST through ProcessAuth. Both
 * then follow one path: reject a reply containing <ERROR>, decrypt it with CryptorEngine.Decrypt,
 * reject a decrypted error, parse the AUTHENTICATION element through XML into name and value
 * arrays, check the USER value against the clear token, and copy OPERATOR, SERVERSESSIONKEY and
 * SUPERVISOR into the ref parameters. ExtraErrorXML turns an error element into the message handed
 * back to the caller.
 */
namespace PKIWeb {
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    public class AuthAPI {
        public AuthAPI() {
        }
        /// <summary>
        /// Returns true only when the decrypted reply parses, its USER value (if present) equals
        /// _userTokenClear, and nothing throws; the ref outputs are written only on that path, and
        /// response carries the reason otherwise.
        /// </summary>
        public static bool Login(bool isTest, string _userToken, string _supervisorSecurity, string _operatorSecurity,  string _userTokenClear, ref string _serverSessionKey, ref string _supervisor, ref string _operator, ref string response) {
            string _responseText = "";
            string _responseServer = "";
            String[] strName = new String[4];
            String[] strValue = new String[4];
            AuthService.SecuredWebServiceHeader PKIServiceheader = null;
            AuthServiceMFG.SecuredWebServiceHeader PKIServiceheader1 = null;
            try
            {
                _responseText = "";
                string strUserName = System.Environment.UserDomainName + @"\" + System.Environment.UserName;

                _responseServer = "";                
                // isTest only selects which of the two proxy types is called; both get the same
                // header fields and return the reply as a string.
                if(isTest)
                {
                    AuthService.WebService PKIService = new AuthService.WebService();
                    PKIServiceheader = new AuthService.SecuredWebServiceHeader();
                    PKIServiceheader.UserToken = _userToken;
                    PKIServiceheader.ProductName = "PKIService";
                    PKIServiceheader.SupervisorSecurity = _supervisorSecurity;
                    PKIServiceheader.OperatorSecurity = _operatorSecurity;
                    PKIService.SecuredWebServiceHeaderValue = PKIServiceheader;
                    _responseServer = PKIService.AuthenticateUser();
                }
                else
                {
                    AuthServiceMFG.WebService PKIService = new AuthServiceMFG.WebService();
                    PKIServiceheader1 = new AuthServiceMFG.SecuredWebServiceHeader();
                    PKIServiceheader1.UserToken = _userToken;
                    PKIServiceheader1.ProductName = "PKIService";
                    PKIServiceheader1.SupervisorSecurity = _supervisorSecurity;
                    PKIServiceheader1.OperatorSecurity = _operatorSecurity;
                    PKIService.SecuredWebServiceHeaderValue = PKIServiceheader1;
                    _responseServer = PKIService.AuthenticateUser();
                }

                strName = new String[0];
                strValue = new String[4 + 0];
                // response is cleared here, so a reply that fails to parse returns false with an
                // empty message rather than whatever the caller passed in.
                response = "";

                // The raw reply is checked first because text containing '<' is not Base64, and
                // Decrypt would throw on it.
                if (_responseServer.Contains("<ERROR>"))
                {
                    ExtraErrorXML(_responseServer, ref response);

                    return false;
                }

                // The true flag makes Decrypt derive the 3DES key from the MD5 hash of the shared
                // key string, so the reply only decodes if it was encrypted the same way.
                _responseText = CryptorEngine.Decrypt(_responseServer, true);

                if (_responseText.Contains("<ERROR>"))
                {
                    ExtraErrorXML(_responseText, ref response);
                    return false;
                }

                XML xDoc = new XML();
                // The loops below read strValue at each index of strName, so the parser must
                // return the two arrays as parallel lists of equal length.
                bool bParsed = xDoc.ParseXMLString(_responseText, "AUTHENTICATION", ref strName, ref strValue);

                if (bParsed)
                {
                    //For request object
                    for (int i = 0; i < strName.Length; i += 1)
                    {
                        // Names are matched with Contains and the first hit wins, so a longer name
                        // that includes USER also counts as the user entry; if no name matches at
                        // all, this check is skipped and login still succeeds.
                        if (strName[i].Contains("USER"))
                        {
                            // A mismatch between the echoed token and the caller's clear token
                            // aborts before any session value is written.
                            if (strValue[i].ToString() != _userTokenClear)
                            {
                                bParsed = false;
                                response = "Authentication is not respect.";
                                return false;
                            }
                            break;
                        }
                    }

                    if (bParsed)
                    {
                        //Session Object
                        for (int i = 0; i < strName.Length; i += 1)
                        {
                            // Each of the three lookups keeps the first matching name; a value
                            // that is absent leaves that ref argument as the caller passed it.
                            if (strName[i].Contains("OPERATOR"))
                            {
                                _operator = strValue[i].ToString();
                                break;
                            }
                        }

                        for (int i = 0; i < strName.Length; i += 1)
                        {
                            if (strName[i].Contains("SERVERSESSIONKEY"))
                            {
                                _serverSessionKey = strValue[i].ToString();
                                break;
                            }
                        }


                        for (int i = 0; i < strName.Length; i += 1)
                        {
                            if (strName[i].Contains("SUPERVISOR"))
                            {
                                _supervisor = strValue[i].ToString();
                                break;
                            }
                        }

                        return true;
                    }

                }
            }
            catch (System.Exception _error)
            {
                // Exceptions from the proxy call, decryption or parsing become a false result with
                // the message in response instead of propagating.
                response = "Authentication Error : " + _error.Message.ToString();
            }
            return false;
        }

        /// <summary>
        /// Validates and extracts exactly like Login, but there is no try/catch here, so an
        /// exception from Decrypt or the parser, such as a FormatException on non-Base64 text,
        /// reaches the caller.
        /// </summary>
        public static bool PostLogin(bool isTest, string _userToken, string _supervisorSecurity,
        string _operatorSecurity, string _userTokenClear, ref string _serverSessionKey, ref string _supervisor
        , ref string _operator, ref string strOutputLog)
        {
            bool bParsed = false;
            string _responseServer = "";
            string postData = "<REQUEST><SUPERVISORSECURITY>" + _userToken + "</SUPERVISORSECURITY><OPERATORSECURITY>" + _operatorSecurity + "</SUPERVISORSECURITY><OPERATORSECURITY>" + _supervisorSecurity;
            bParsed = ProcessAuth(isTest, postData, ref _responseServer);
            // ProcessAuth returns false only when no HTTP response was received; its
            // URL-plus-error text is passed back unchanged.
            if (!bParsed)
            {
                strOutputLog = _responseServer;
                return false;
            }
            String[] strName = new String[0];
            String[] strValue = new String[0];
            string _responseText = "";


            if (_responseServer.Contains("<ERROR>"))
            {
                ExtraErrorXML(_responseServer, ref strOutputLog);

                return false;
            }

            _responseText = CryptorEngine.Decrypt(_responseServer, true);

            if (_responseText.Contains("<ERROR>"))
            {
                ExtraErrorXML(_responseText, ref strOutputLog);
                return false;
            }

            XML xDoc = new XML();
            bParsed = xDoc.ParseXMLString(_responseText, "AUTHENTICATION", ref strName, ref strValue);

            if (bParsed)
            {
                //For request object
                for (int i = 0; i < strName.Length; i += 1)
                {
                    if (strName[i].Contains("USER"))
                    {
                        if (strValue[i].ToString() != _userTokenClear)
                        {
                            bParsed = false;
                            strOutputLog = "Authentication is not respect.";
                            return false;
                        }
                        break;
                    }
                }

                if (bParsed)
                {
                    //Session Object
                    for (int i = 0; i < strName.Length; i += 1)
                    {
                        if (strName[i].Contains("OPERATOR"))
                        {
                            _operator = strValue[i].ToString();
                            break;
                        }
                    }

                    for (int i = 0; i < strName.Length; i += 1)
                    {
                        if (strName[i].Contains("SERVERSESSIONKEY"))
                        {
                            _serverSessionKey = strValue[i].ToString();
                            break;
                        }
                    }


                    for (int i = 0; i < strName.Length; i += 1)
                    {
                        if (strName[i].Contains("SUPERVISOR"))
                        {
                            _supervisor = strValue[i].ToString();
                            break;
                        }
                    }
                    return true;
                }

            }
            // Reached only when parsing failed, so this returns false and leaves strOutputLog
            // unchanged.
            return bParsed;
        }

        /// <summary>
        /// Posts postData to SiteGlobal.AuthServiceURL and returns the response body with CR/LF
        /// pairs removed; true means a body was read, even one sent with an HTTP error status.
        /// </summary>
        private static bool ProcessAuth(bool IsTest, String postData, ref string responseText)
        {
            string _responseServer = "";
            string strURL = SiteGlobal.AuthServiceURL;
            if (IsTest)
            {
                strURL = SiteGlobal.AuthServiceURL;
            }
            else
            {
                strURL = SiteGlobal.AuthServiceURL;
            }

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strURL);

                req.ContentType = "application/x-www-form-urlencoded";
                req.Method = "POST";
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
                // ContentLength is the UTF-8 byte count, which matches what StreamWriter writes
                // with its default UTF-8 encoding, so non-ASCII text does not break the declared
                // length.
                req.ContentLength = bytes.Length;
                StreamWriter os = new StreamWriter(req.GetRequestStream());
                os.Write(postData); //Push it out there
                os.Flush();
                // GetResponse throws WebException both for HTTP error statuses and for connection
                // failures; the catch below tells them apart.
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();

                using (System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream()))
                {
                    _responseServer = sr.ReadToEnd();
                    responseText = _responseServer.Replace("\r\n", "");
                }
            }
            catch (WebException Wex)
            {
                responseText = strURL + " : " + Wex.Message.ToString();
                // Failures with no response at all (name lookup, connect, timeout) return false
                // with the URL and message as the text.
                if (Wex.Status != System.Net.WebExceptionStatus.ProtocolError)
                {
                    return false;
                }
                if (Wex.Status == System.Net.WebExceptionStatus.ProtocolError)
                {
                    // For a protocol error the server's error body replaces the message and the
                    // method returns true, so the caller can still look for an <ERROR> element in
                    // it.
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(Wex.Response.GetResponseStream()))
                    {
                        _responseServer = sr.ReadToEnd();
                        responseText = _responseServer.Replace("\r\n", "");
                    }

                }
            }

            return true;

        }

        /// <summary>
        /// Takes the first DESCRIPTION entry under ERROR and appends a fixed contact sentence; when
        /// parsing fails or no DESCRIPTION exists, _response keeps its previous value. Callers
        /// ignore the returned flag.
        /// </summary>
        private static Boolean ExtraErrorXML(string strXML, ref string _response)
        {
            string[] strName = new String[0];
            string[] strValue = new String[0];
            String strMessage = "";

            XML xDoc = new XML();
            Boolean parsed = xDoc.ParseXMLString(strXML, "ERROR", ref strName, ref strValue);
            if (parsed)
            {
                for (int i = 0; i < strName.Length; i += 1)
                {
                    if (strName[i].Contains("DESCRIPTION"))
                    {
                        strMessage = strValue[i].ToString();
                        _response = strMessage + ". Please contact SelnoLor Support";
                        break;
                    }
                }
            }

            return parsed;
        }
    }
}
