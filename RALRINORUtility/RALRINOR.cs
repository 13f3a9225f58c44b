/*
 * Builds command strings for a card reader and decodes its replies. The command methods pass
 * straight through to a CommandHelper held per instance, some of them choosing a request code from
 * the constants below. The parsers check a header byte and a command code at fixed positions. They
 * then pull out fields whose lengths are stored as two little-endian values combined by
 * calcLenData, and return each field through a ref array resized to that length. The byte-array
 * parsers read replies directly, the string parsers first split a hex string with StringToArray,
 * and every parser catches exceptions and returns false.
 */
using System;
using System.Linq;

namespace RALRINORUtility
{
    public class RALRINOR
    {
        /// <summary>
        /// Request codes are kept as "0x" plus two hex digits. Parsers rebuild the same form from a
        /// reply byte using lowercase x2 formatting and compare the strings.
        /// </summary>
        private const string GET_CSR = "0xF4";
        private const string GET_CERTS = "0x32";
        private const string GET_NONCE = "0x27";
        private const string GET_UID = "0x21";
        private const string SET_KEYS = "0x36";
        private const string KEYREQUEST = "0x35";

        /// <summary>
        /// Expected value of byte 0 in a device reply. Parsers compare the decimal text of the byte
        /// with the decimal text of this constant, so 0x76 matches as "118".
        /// </summary>
        private const ulong HOST_TO_CHIPCARDREADER = 0x76;

        /// <summary>
        /// One CommandHelper and one StringHelper exist per RALRINOR. stringUtil is used only by
        /// the two string-based parsers.
        /// </summary>
        CommandHelper commandUtil = new CommandHelper();
        StringHelper stringUtil = new StringHelper();


        public RALRINOR()
        {

        }

        /// <summary>
        /// Combines two decimal strings into a little-endian 16-bit length: the low part plus the
        /// high part shifted left by 8. For example, "4" and "1" give 4 + 256 = 260. Non-numeric
        /// text throws FormatException, which the calling parsers catch.
        /// </summary>
        private int calcLenData(string offset1, string offset2)
        {
            int o = int.Parse(offset1);
            int t = int.Parse(offset2);
            int len = o + (t << 8);
            return len;
        }

        #region CMD Handler

        /// <summary>
        /// Each method in this region forwards its arguments to the matching CommandHelper method
        /// and returns that bool; the command text comes back through _commandString.
        /// </summary>
        public bool createCommandString(string[] _cmdData, string _task, string _function, ref string _commandString)
        {
            bool isCmdCreated = commandUtil.createCMDString_2017_12_22(_cmdData, _task, _function, ref _commandString);
            return isCmdCreated;
        }
        public bool createSignCommandString(string[] _cmdData, string _task, string _function, ref string _commandString)
        {
            bool isCmdCreated = commandUtil.createCMDStringForSigning_2017_12_22(_cmdData, _task, _function, ref _commandString);
            return isCmdCreated;
        }
        public bool createSignCommandStringWithSignData(string[] _cmdData, string _task, string _function, ref string _commandString, string _signdata)
        {
            bool isCmdCreated = commandUtil.createCMDStringWithSignData_2017_12_22(_cmdData, _task, _function, ref _commandString, _signdata);
            return isCmdCreated;
        }
        /// <summary>
        /// Uses the generic getCMDString with the GET_CERTS code; cmdStringGetUID does the same
        /// with GET_UID.
        /// </summary>
        public bool cmdStringGetCertificates(ref string _commandString)
        {
            bool isCmdCreated = commandUtil.getCMDString(ref _commandString, GET_CERTS);
            return isCmdCreated;
        }

        public bool cmdStringGetNonce(string nonce_rkms, ref string _commandString)
        {
            bool isCmdCreated = commandUtil.getCMDGetNonce(nonce_rkms, ref _commandString);
            return isCmdCreated;
        }
        public bool cmdStringGetCSR(string _signCSR, ref string _commandString)
        {
            bool isCmdCreated = commandUtil.getCMDGetCSR(_signCSR, ref _commandString);
            return isCmdCreated;
        }
        public bool cmdCreateLegacyCommand(string command_DATA, ref string _commandString)
        {
            bool isCmdCreated = commandUtil.createLegacyCommand(command_DATA,ref _commandString);
            return isCmdCreated;
        }
        public bool cmdStringKeyRequest(string nonce_rkms, ref string _commandString)
        {
            bool iscreatedCmd = commandUtil.getCMDGetKeyRequest(nonce_rkms, ref _commandString);
            return iscreatedCmd;
        }

        public bool cmdStringKeyRequestWithFunctionID(string nonce_rkms, string functionID,ref string _commandString)
        {
            bool iscreatedCmd = commandUtil.getCMDGetKeyRequestWithFunctionID(nonce_rkms,functionID,ref _commandString);
            return iscreatedCmd;
        }
        public bool cmdStringGetUID(ref string _commandString)
        {
            bool isCmdCreated = commandUtil.getCMDString(ref _commandString, GET_UID);
            return isCmdCreated;
        }
        public bool cmdStringSendCertificates(string _certCSK, string _certCEK, ref string _commandString)
        {
            bool isCmdCreated = commandUtil.getCMDSendCertificates(_certCSK, _certCEK, ref _commandString);
            return isCmdCreated;
        }


        public bool cmdStringSetKey(string _KeysRemaining, string _SKT, string _ASN, string _SIGNHost, string _RD, string _successCode, ref string _commandString)
        {
            bool isCmdCreated = commandUtil.getCMDSetKeys(_KeysRemaining, _SKT, _ASN, _SIGNHost, _RD, _successCode, ref _commandString);
            return isCmdCreated;
        }

        public bool cmdStringSetKeyWithFunctionID(string _functionID,string _KeysRemaining, string _SKT, string _ASN, string _SIGNHost, string _RD, string _successCode, ref string _commandString)
        {
            bool isCmdCreated = commandUtil.getCMDSetKeysWithFunctionID(_functionID,_KeysRemaining, _SKT, _ASN, _SIGNHost, _RD, _successCode, ref _commandString);
            return isCmdCreated;
        }

        /// <summary>
        /// The IDG variants also pass responselog through by reference.
        /// </summary>
        public bool cmdStringSetKeyIDG(string _KeysRemaining, string _SKT, string _ASN, string _SIGNHost, string _RD, string _successCode, ref string _commandString,ref string responselog)
        {
            bool isCmdCreated = commandUtil.getCMDSetKeysIDG(_KeysRemaining, _SKT, _ASN, _SIGNHost, _RD, _successCode, ref _commandString, ref responselog );
            return isCmdCreated;
        }
        public bool cmdStringKeyVerification(string _NONCE_RKMS, ref string _commandString)
        {
            bool isCmdCreated = commandUtil.getCMDGetKeyVerification(_NONCE_RKMS, ref _commandString);
            return isCmdCreated;
        }
        public bool cmdStringKeyVerificationFunctionID(string _NONCE_RKMS,string functionID, ref string _commandString)
        {
            bool isCmdCreated = commandUtil.getCMDGetKeyVerificationWithFunctionID(_NONCE_RKMS,functionID, ref _commandString);
            return isCmdCreated;
        }
        public bool cmdStringKeyVerificationIDG(string _NONCE_RKMS, ref string _commandString, ref string responselog)
        {
            bool isCmdCreated = commandUtil.getCMDGetKeyVerificationIDG(_NONCE_RKMS,ref _commandString,ref responselog);
            return isCmdCreated;
        }

        #endregion


        #region CMD Response Parser

        /// <summary>
        /// Expects byte 0 to be 0x76 and byte 2 to be 0x27. A length follows in bytes 4 (low) and 5
        /// (high), and the data starts at byte 6. For example, bytes 4 and 5 of 0x03 and 0x00 give
        /// length 3, so response[6..8] is copied. A reply shorter than its declared length throws
        /// IndexOutOfRangeException, which is caught and returns false.
        /// </summary>
        public bool parseGetNonce(byte[] response, ref byte[] arrayData)
        {
            try
            {
                int startFF = 0;
                if (response.Length > startFF + 4)
                {
                    string first = response[startFF].ToString();
                    if (first == HOST_TO_CHIPCARDREADER.ToString())
                    {
                        startFF = 2;
                        string checkfirstPart = "0x" + response[startFF].ToString("x2");

                        if (checkfirstPart == GET_NONCE)
                        {
                            startFF = 4;
                            int l1 = int.Parse(response[startFF].ToString());
                            int l2 = int.Parse(response[startFF + 1].ToString());
                            int actualDataLen = l1 + (l2 << 8);
                            // Array.Resize allocates a new array when arrayData is null and keeps
                            // existing values otherwise. The loop adds with +=, so a null or
                            // freshly created array gets a plain copy, while leftover values would
                            // be summed byte by byte with wraparound.
                            Array.Resize(ref arrayData, actualDataLen);
                            //parse data
                            for (int ctr = 0; ctr < actualDataLen; ctr++)
                            {

                                arrayData[ctr] += response[6 + ctr];
                            }
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                string messageErr = ex.Message.ToString();
            }
            return false;
        }
        /// <summary>
        /// Same layout as parseGetNonce, except the reply must be longer than 27 bytes and byte 2
        /// must be 0x32. The two length bytes pass through calcLenData as decimal text.
        /// </summary>
        public bool parseGetCertificates(byte[] response, ref byte[] arrayData)
        {
            try
            {
                int startFF = 0;
                if (response.Length > startFF + 27)
                {
                    string first = response[startFF].ToString();
                    if (first == HOST_TO_CHIPCARDREADER.ToString())
                    {
                        startFF = 2;
                        string n = response[startFF].ToString();
                        // The byte's decimal text is parsed back to an int only so it can be
                        // formatted as two lowercase hex digits for the string comparison.
                        int v = int.Parse(n);
                        string second = v.ToString("x2");

                        string checkfirstPart = "0x" + second;
                        if (checkfirstPart == GET_CERTS)
                        {
                            startFF = 4;
                            int actualDataLen = calcLenData(response[startFF].ToString(), response[startFF + 1].ToString());


                            Array.Resize(ref arrayData, actualDataLen);
                            //parse data
                            for (int ctr = 0; ctr < actualDataLen; ctr++)
                            {

                                arrayData[ctr] += response[6 + ctr];
                            }
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                string messageErr = ex.Message.ToString();
            }
            return false;
        }

        /// <summary>
        /// Works on tokens from StringToArray, compared after prefixing "0x", so each token is
        /// expected to be a bare two-digit hex value. Token 0 must be "35". If token 2 is "27",
        /// three length-prefixed fields fill arrayMax, arrayNonce and arrayRSA. With L1 as the
        /// first length, read from tokens 3 and 4, the first field is tokens 5 to 4+L1. The second
        /// length sits at tokens 7+L1 and 8+L1, with its data starting at 11+L1. The third field is
        /// located from offset = L1 + L2.
        /// </summary>
        public bool parseResponseKeyRequest(string hexstring, ref string[] arrayMax, ref string[] arrayNonce, ref string[] arrayRSA)
        {
            try
            {
                string[] arrayHex = null;
                stringUtil.StringToArray(hexstring, ref arrayHex);
                int startFF = 0;

                if (arrayHex.Length > startFF + 6)
                {
                    string first = arrayHex[startFF].ToString();
                    if ("0x" + first == KEYREQUEST)
                    {
                        startFF = 2;
                        string second = arrayHex[startFF].ToString();
                        string checkfirstPart = "0x" + second;
                        int offset_data = 3;
                        if (checkfirstPart == GET_NONCE)
                        {
                            // Each length token is parsed as hex, then rewritten as decimal text
                            // because calcLenData parses decimal. For example, tokens "04" and
                            // "01" give 260.
                            int actualDataLen = calcLenData(Convert.ToInt32(arrayHex[startFF + 1].ToString(), 16).ToString(), Convert.ToInt32(arrayHex[startFF + 2].ToString(), 16).ToString());
                            Array.Resize(ref arrayMax, actualDataLen);

                            //parse data
                            for (int ctr = 0; ctr < actualDataLen; ctr++)
                            {
                                // New elements created by Array.Resize are null, and null + token
                                // is just the token, so a fresh array gets a plain copy; existing
                                // elements would be concatenated instead.
                                arrayMax[ctr] += arrayHex[offset_data + startFF + ctr];
                            }

                            int calcLenData1 = calcLenData(Convert.ToInt32(arrayHex[startFF + 1 + 4 + actualDataLen].ToString(), 16).ToString(), Convert.ToInt32(arrayHex[startFF + 2 + 4 + actualDataLen].ToString(), 16).ToString());
                            Array.Resize(ref arrayNonce, calcLenData1);

                            //parse data
                            for (int ctr = 0; ctr < calcLenData1; ctr++)
                            {
                                arrayNonce[ctr] += arrayHex[startFF + 1 + 4 + actualDataLen + 4 + ctr];
                            }
                            int offset = actualDataLen + calcLenData1;
                            int calcLenData2 = calcLenData(Convert.ToInt32(arrayHex[startFF + 3 + 4 + offset].ToString(), 16).ToString(), Convert.ToInt32(arrayHex[startFF + 4 + 4 + offset].ToString(), 16).ToString());
                            Array.Resize(ref arrayRSA, calcLenData2);
                            //parse data
                            for (int ctr = 0; ctr < calcLenData2; ctr++)
                            {
                                arrayRSA[ctr] += arrayHex[startFF + 3 + 4 + offset + 4 + ctr];
                            }

                        }
                        // Returns true whenever token 0 matched, even if token 2 was not "27" and
                        // no array was filled, so true alone does not mean the fields were parsed.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string messageErr = ex.Message.ToString();
            }
            return false;
        }

        /// <summary>
        /// Follows the same layout as parseResponseKeyRequest, with two differences. The second
        /// field is assigned into arraySKT instead of appended. The third field is read into
        /// arrayRSA only when offset = L1 + L2 is below the token count minus 8; otherwise arrayRSA
        /// stays as passed in. It also returns true once token 0 is "35".
        /// </summary>
        public bool parseSignKeyRequestSKT(string hexstring, ref string[] arrayMax, ref string[] arraySKT, ref string[] arrayRSA)
        {
            try
            {
                string[] arrayHex = null;
                stringUtil.StringToArray(hexstring, ref arrayHex);
                int startFF = 0;
                if (arrayHex.Length > startFF + 6)
                {
                    string first = arrayHex[startFF].ToString();
                    string hexStringData = "";
                    if ("0x" + first == KEYREQUEST)
                    {
                        startFF = 2;
                        string second = arrayHex[startFF].ToString();

                        string checkfirstPart = "0x" + second;
                        const int offset_databytes = 3;
                        if (checkfirstPart == GET_NONCE)
                        {
                            int arraycount = arrayHex.Count();
                            int calcData = calcLenData(Convert.ToInt32(arrayHex[startFF + 1].ToString(), 16).ToString(), Convert.ToInt32(arrayHex[startFF + 2].ToString(), 16).ToString());
                            Array.Resize(ref arrayMax, calcData);
                            //parse data
                            for (int ctr = 0; ctr < calcData; ctr++)
                            {
                                arrayMax[ctr] += arrayHex[offset_databytes + startFF + ctr];
                            }
                            int calcvalue = calcLenData(Convert.ToInt32(arrayHex[startFF + 1 + 4 + calcData].ToString(), 16).ToString(), Convert.ToInt32(arrayHex[startFF + 2 + 4 + calcData].ToString(), 16).ToString());
                            Array.Resize(ref arraySKT, calcvalue);
                            //parse data
                            for (int ctr = 0; ctr < calcvalue; ctr++)
                            {
                                hexStringData = arrayHex[startFF + 1 + 4 + calcData + 4 + ctr].ToString();
                                arraySKT[ctr] = hexStringData;
                            }
                            int offset = calcData + calcvalue;
                            if (offset < arraycount - (startFF + 6))
                            {
                                int calcData2 = calcLenData(Convert.ToInt32(arrayHex[startFF + offset_databytes + 4 + offset].ToString(), 16).ToString(), Convert.ToInt32(arrayHex[startFF + 4 + 4 + offset].ToString(), 16).ToString());
                                Array.Resize(ref arrayRSA, calcData2);

                                //parse data
                                for (int ctr = 0; ctr < calcData2; ctr++)
                                {
                                    arrayRSA[ctr] += arrayHex[startFF + 3 + 4 + offset + 4 + ctr];
                                }

                            }
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string messageErr = ex.Message.ToString();
            }
            return false;
        }
        /// <summary>
        /// Returns true only for a reply of at least five bytes with byte 0 equal to 0x76 and byte
        /// 2 equal to 0x36; no payload is read.
        /// </summary>
        public bool parseSetKeys(byte[] response)
        { 
            try
            {
                int startFF = 0;
                if (response.Length > startFF + 4)
                {
                    string first = response[startFF].ToString();
                    if (first == HOST_TO_CHIPCARDREADER.ToString())
                    {
                        startFF = 2;
                        string second = response[startFF].ToString();
                        int v = int.Parse(second);
                        string checkfirstPart = "0x" + v.ToString("x2");

                        if (checkfirstPart == SET_KEYS)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                string messageErr = ex.Message.ToString();
            }
            return false;
        }

        /// <summary>
        /// Byte form of the three-field reply. When byte 0 is 0x76 and byte 2 is 0x27, the ASN
        /// length comes from bytes 3 and 4 and its data is copied from byte 8. Bytes are added with
        /// += into the resized arrays. The method returns true once the header byte matches, even
        /// if byte 2 differs.
        /// </summary>
        public bool parseKeyVerification(byte[] response, ref byte[] arrayASN, ref byte[] arrayCRnonce, ref byte[] arraySIGN3_CR)
        {
            try
            {
                int startFF = 0;
                if (response.Length > startFF + 4)
                {
                    string first = response[startFF].ToString();
                    if (first == HOST_TO_CHIPCARDREADER.ToString())
                    {
                        startFF = 2;
                        string second = response[startFF].ToString();
                        int v = int.Parse(second);
                        string first2 = "0x" + v.ToString("x2");
                        if (first2 == GET_NONCE)
                        {
                            int ASN_Actual_Len = calcLenData(response[startFF + 1].ToString(), response[startFF + 2].ToString());
                            Array.Resize(ref arrayASN, ASN_Actual_Len);

                            //parse data
                            for (int ctr = 0; ctr < ASN_Actual_Len; ctr++)
                            {
                                arrayASN[ctr] += response[4 + 2 + startFF + ctr];
                            }
                            // With L1 as the ASN length, the CR nonce length is read from bytes
                            // 7+L1 and 8+L1, and its data is copied from byte 11+L1.
                            int CR_Actual_Len = calcLenData(response[startFF + 1 + 4 + ASN_Actual_Len].ToString(), response[startFF + 2 + 4 + ASN_Actual_Len].ToString());
                            Array.Resize(ref arrayCRnonce, CR_Actual_Len);

                            //parse data
                            for (int ctr = 0; ctr < CR_Actual_Len; ctr++)
                            {
                                arrayCRnonce[ctr] += response[startFF + 1 + 4 + ASN_Actual_Len + 4 + ctr];
                            }

                            int offset = ASN_Actual_Len + CR_Actual_Len;
                            // With L2 as the CR length, the signature length is read from bytes
                            // 9+L1+L2 and 10+L1+L2, and its data from byte 13+L1+L2.
                            int SIGN_Actual_Len = calcLenData(response[startFF + 3 + 4 + offset].ToString(), response[startFF + 4 + 4 + offset].ToString());
                            Array.Resize(ref arraySIGN3_CR, SIGN_Actual_Len);

                            //parse data
                            for (int ctr = 0; ctr < SIGN_Actual_Len; ctr++)
                            {
                                arraySIGN3_CR[ctr] += response[startFF + 3 + 4 + offset + 4 + ctr];
                            }

                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string messageErr = ex.Message.ToString();
            }
            return false;
        }
        #endregion
    }

}
