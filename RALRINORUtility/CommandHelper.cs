/*
 * Builds device command strings out of hex-byte text. Each input field is split into byte entries,
 * stamped with its own entry count, concatenated with other fields and handed as comma-joined text
 * to one of the private package methods. Those methods add a three-code header: the caller's first
 * code, a fixed "01" and a second code. Depending on the variant, they also add an inner length, a
 * 64-byte signature allowance or signature, an outer length, an XOR LRC, an additive checksum and
 * a closing 0x03. Results come back through ref parameters with a bool status. The only shared
 * state is the StringHelper instance, so calls need no particular order.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
namespace RALRINORUtility
{
    public class CommandHelper
    {
        /// <summary>
        /// One StringHelper serves every method here for splitting, cleaning and formatting hex
        /// text. It is never reassigned, so all methods share it.
        /// </summary>
        private StringHelper stringUtil = new StringHelper();

        #region Private Fields
        #region Constants

        private const string GET_CERTS = "0x32";
        private const string GET_NONCE = "0x27";
        private const string GET_UID = "0x21";
        private const string SET_KEYS = "0x36";
        private const string SIGN_KEYREQUEST = "0x35";
        private const System.UInt64 HOST_TO_CHIPCARDREADER = 0x76;

        #endregion Constants

        #endregion Private Fields

        #region Constructors
        public CommandHelper()
        {
           
        }
        #endregion Constructors
        #region Public Methods

        /*
            *This function uses to calculate length of command to sent device
            *Added for legacy ralrinor command creation that does not have signature
        */
        private bool getLenCommand(string[] command_DATA, ref string _lenCommand_H, ref string _lenCommand_L)
        {
            List<string> lstinput = new List<string>(command_DATA);

            // Splits the element count into high and low bytes as two-digit uppercase hex with no
            // 0x prefix. For example, 300 elements is 0x012C, giving H "01" and L "2C". Counts
            // above 65535 lose their upper bits to the mask. It always returns true, and callers
            // read only the ref outputs.
            int length = lstinput.Count;
            int lenH = (length & 65280) >> 8;
            int lenL = length & 255;
            _lenCommand_H = lenH.ToString("X2");
            _lenCommand_L = lenL.ToString("X2");
            return true;
        }

        /*
            *This function uses to calculate length of command to sent device
            *Added for legacy ralrinor command creation with signature,as signature will have extra 64 bytes to the data
        */
        private bool getLenCommandWithSignature(string[] command_DATA, ref string _lenCommand_H, ref string _lenCommand_L)
        {
            List<string> lstinput = new List<string>(command_DATA);

            int length = lstinput.Count;
            // Need to count 64 bytes for signature to handle signauture length 
            int lenH = ((length + 64) & 65280) >> 8;
            int lenL = (length + 64) & 255;
            _lenCommand_H = lenH.ToString("X2");
            _lenCommand_L = lenL.ToString("X2");
            return true;
        }

        /*
            *This function uses to calculate length of command to sent device
            *Added for IDG command creation
        */
        private bool setStringDataCommandIDG(string hexString, ref string[] arrayResponse)
        {
            string[] arrayInput = null;
            bool chkSts = stringUtil.StringToArray(hexString, ref arrayInput);

            List<string> lstinput = new List<string>(arrayInput);

            // The count is taken before any insertion, so it includes every entry of the input,
            // header entries included, but not the two length bytes added next.
            int length = lstinput.Count;

            int lenH = (length & 65280) >> 8;
            int lenL = length & 255;

            string lHex = lenH.ToString("X2");
            string LLHex = lenL.ToString("X2");

            // Inserting at 4 first and at 3 second leaves the high byte at index 3 and the low
            // byte at index 5, with the original fourth entry between them. So [a0,a1,a2,a3,a4]
            // becomes [a0,a1,a2,0x00,a3,0x05,a4]. With fewer than four entries, List.Insert(4,
            // ...) throws ArgumentOutOfRangeException.
            lstinput.Insert(4, string.Format("0x{0}", LLHex));//Change 2-->4 for CMD change in New IDG.added
            lstinput.Insert(3, string.Format("0x{0}", lHex));//Change 1-->3 for CMD change in New IDG.added

            arrayResponse = lstinput.ToArray();

            return true;
        }

        public bool create_IDGCommandString(string[] arrayString, ref string _commandString, ref string responselog)
        {
            try
            {
                // Each input is stamped by getCalcStringDataIDG and appended with no separator, so
                // the result is one continuous string. Any exception, such as an input too short
                // for the insertions, is caught. Its message goes into responselog, false is
                // returned and _commandString keeps its old value because it is only assigned
                // after the loop.
                StringBuilder sb = new StringBuilder();

                foreach (string inputCommand in arrayString)
                {
                    string cmd = "";
                    bool calcStatus = getCalcStringDataIDG(inputCommand, ref cmd);

                    if (calcStatus)
                    {
                        sb.Append(cmd);
                    }
                }
                _commandString = sb.ToString();
                return true;
            }
            catch (Exception ex)
            {
                responselog = "Exception :" + ex.Message.ToString();
            }
            return false;
        }

        /*
        *This function uses to get  length of command to sent device
        *Added for IDG command creation
        */
        private bool getCalcStringDataIDG(string hexString, ref string calcData)
        {
            string[] arrayInput = null;
            bool chkSts = stringUtil.StringToArray(hexString, ref arrayInput);

            List<string> lstinput = new List<string>(arrayInput);

            // Uses the same stamping as setStringDataCommandIDG: high byte at index 3, low byte at
            // index 5, count taken before insertion. The difference is that the entries are joined
            // into one string with no separator instead of being returned as an array.
            int length = lstinput.Count;

            int lenH = (length & 65280) >> 8;
            int lenL = length & 255;

            string lHex = lenH.ToString("X2");
            string LLHex = lenL.ToString("X2");

            // As in setStringDataCommandIDG, the input must have at least four entries for
            // Insert(4, ...) to succeed.
            lstinput.Insert(4, string.Format("0x{0}", LLHex));//Change 2-->4 for CMD change in New IDG.added
            lstinput.Insert(3, string.Format("0x{0}", lHex));//Change 1-->3 for CMD change in New IDG.added

            string[] hexarray = lstinput.ToArray();

            calcData = string.Join("", hexarray);


            return true;
        }
        /*
             *This function uses to calculate length of command to sent device
         */
        private bool setStringDataCommand(string hexString, ref string[] arrayResponse)
        {
            string[] arrayInput = null;
            bool chkSts = stringUtil.StringToArray(hexString, ref arrayInput);

            List<string> lstinput = new List<string>(arrayInput);

            // The count excludes the two length bytes that are about to be inserted.
            int length = lstinput.Count;

            int lenH = (length & 65280) >> 8;
            int lenL = length & 255;

            string lHex = lenH.ToString("X2");
            string LLHex = lenL.ToString("X2");

            // Unlike the IDG variant, the low byte comes first. Inserting the high byte at 4 and
            // then the low byte at 3 gives [a0,a1,a2,L,a3,H,a4,...], so five entries become
            // [a0,a1,a2,0x05,a3,0x00,a4]. Fewer than four entries make Insert(4, ...) throw.
            lstinput.Insert(4, string.Format("0x{0}", lHex));
            lstinput.Insert(3, string.Format("0x{0}", LLHex));

            arrayResponse = lstinput.ToArray();

            return true;
        }

        public bool getDataCommand(string[] arrayInput, ref string[] arrayResponse)
        {
            // Applies the same low-then-high stamping as setStringDataCommand, for callers that
            // already hold the entries as an array. The array is copied into a new list, so the
            // caller's array is not modified.
            List<string> lstinput = new List<string>(arrayInput);

            int length = lstinput.Count;

            int lenH = (length & 65280) >> 8;
            int lenL = length & 255;

            string lHex = lenH.ToString("X2");
            string LLHex = lenL.ToString("X2");

            lstinput.Insert(4, string.Format("0x{0}", lHex));
            lstinput.Insert(3, string.Format("0x{0}", LLHex));

            arrayResponse = lstinput.ToArray();
            return true;
        }

        public bool getCMDString(ref string _commandString, string _functionID)
        {
            bool bRtn = false;

            // These IDs match the third header code that each helper passes to its package method.
            // Any other ID returns false and leaves _commandString as it was.
            switch (_functionID)
            {
                case "31":
                    //for uid
                    cmdGetUID(ref _commandString);
                    bRtn = true;
                    break;
                case "32":
                    bRtn = cmdGetCertificates(ref _commandString);
                    break;
                case "35":
                    bRtn = cmdKeyRequest(ref _commandString);
                    break;
            }
            return bRtn;
        }

        public bool getCMDGetCSR(string nonce_rkms, ref string _commandString)
        {
            // The 200-slot size has no effect, because setStringDataCommand assigns a new array
            // through the ref parameter.
            string[] dataarray = new string[200];
            bool bsuccess = setStringDataCommand(nonce_rkms, ref dataarray);
            string commandData = string.Join(",", dataarray);
            // packageCommandOneParam emits only the three header codes followed by the stamped
            // data. It adds no outer length, checksum or closing byte.
            _commandString = packageCommandOneParam(commandData, "27", "21");
            return true;
        }

        /*
         * This function createLegacyCommand creates command string for Legacyreaders like RP08
         * Covert command to string.
         *  
       */
        public bool createLegacyCommand(string command_DATA, ref string _commandString)
        {
            string[] inputArray = null;
            string responseData = "";
            string lenCommand_L = "00";
            string lenCommand_H = "00";
            bool bsuccess = false;
            // Null or empty input returns false before _commandString is touched.
            if (string.IsNullOrEmpty(command_DATA))
            {
                return false;
            }
            //if command separated by "," (comma)
            if (command_DATA.Contains(","))
            {
                responseData = stringUtil.CleanStringArray(command_DATA);
                inputArray = responseData.Split(new Char[] { ',' });
            }
            else
            {
                //If inputCommand is string of bytes sets converted to array and comma added for each byte.
                bsuccess = stringUtil.StringToArray(command_DATA, ref inputArray);
                List<string> lstinput = new List<string>(inputArray);
                responseData = stringUtil.ParseHexWithComma(command_DATA);
            }

            // The length counts data entries only, and the frame is low byte, high byte, then
            // data. So three data entries start the frame with "03" followed by "00".
            bsuccess = getLenCommand(inputArray, ref lenCommand_H, ref lenCommand_L);

            //-Len1-L
            //-Len1-H
            //-Data
            string command_inputchar = lenCommand_L + "," + lenCommand_H;

            command_inputchar = command_inputchar + "," + responseData;
            string[] packageCommand_Data = command_inputchar.Split(new Char[] { ',' });

            long lrc = calculateLRC(packageCommand_Data.ToArray());
            long cs = calculateCS(packageCommand_Data.ToArray());
            List<string> data2 = packageCommand_Data.ToList();
              StringBuilder sb2 = new StringBuilder();
              foreach (string s in data2)
              {
                  sb2.Append(s);
              }

              // Fields are concatenated without separators and uppercased, which also turns any 0x
              // prefix into 0X.
              _commandString = sb2.ToString().ToUpper();

            return true;
        }

        public bool getCMDGetKeyRequest(string nonce_rkms, ref string _commandString) // sendancommand
        {
            // Stamps the nonce with its entry count and frames it with packageCommandOneParam. The
            // result carries the header and data but no outer length or checksum.
            string[] dataarray = new string[50];
            bool bsuccess = setStringDataCommand(nonce_rkms, ref dataarray);
            string commandData = string.Join(",", dataarray);
            _commandString = packageCommandOneParam(commandData, "27", "35");
            
            return true;
        }
        public bool getCMDGetKeyRequestWithFunctionID(string nonce_rkms, string functionID, ref string _commandString) // sendancommand
        {
            // Same as getCMDGetKeyRequest, except the caller's functionID becomes the first header
            // code in place of "27".
            string[] dataarray = new string[50];
            bool bsuccess = setStringDataCommand(nonce_rkms, ref dataarray);
            string commandData = string.Join(",", dataarray);
            _commandString = packageCommandOneParam(commandData, functionID, "35");
            
            return true;
        }

        public bool getCMD_UMFG_FWVersion1(ref string _commandString) // sendancommand
        {
            // Returns a fixed comma-separated byte list with no packaging or checksum applied, and
            // always reports success.
            _commandString = "0x7A,0x00,0x00,0x03,0x00,0x20,0x00,0x23";
            _commandString.Replace("\0x", "");
            return true;
        }

        #endregion Public Methods

        #region Private Methods

        private void cmdGetUID(ref string _commandString)
        {
            // The fixed data is already comma-separated, so packageCommand splits it as it stands.
            // This is the only caller of packageCommand, the one full-frame builder whose result
            // is not uppercased.
            string commandData = "0x7A,0x00,0x00,0x00,0x00,0x21,0x00,0x21";
            _commandString = packageCommand(commandData, "27", "31");
        }

        public bool getCMDGetNonce(string hexString, ref string _commandString)
        {
            // Uses packageCommandNonce, the full frame: outer length, header, inner length,
            // stamped data, LRC, checksum and the closing 0x03.
            string[] arrayresponse = new string[50];
            bool bsuccess = setStringDataCommand(hexString, ref arrayresponse);
            string commandData = string.Join(",", arrayresponse);
            _commandString = packageCommandNonce(commandData, "27", "30");
            return true;
        }

        //cmdGetCertificates - Get the Certificate from Card Reader or Device
        public bool cmdGetCertificates(ref string _commandString)
        {
            // With empty data, packageCommandNO_Param emits the three header codes followed by
            // "00","00" as the length, and nothing else.
            _commandString = packageCommandNO_Param("", "27", "32");
            return true;
        }

        public bool getCMDSetKeysIDG(string _KeysRemaining, string _SKT, string _ASN, string _SIGNHost, string _RD, string _successCode, ref string _commandString, ref string responselog)
        {
            // _KeysRemaining, _RD, _ASN and _SIGNHost must all be non-empty, or false is returned
            // with _commandString untouched. _successCode is not checked, and _SKT falls back to
            // "000000" when empty.
            if (!string.IsNullOrEmpty(_KeysRemaining) &&
                !string.IsNullOrEmpty(_RD) &&
                !string.IsNullOrEmpty(_ASN) &&
                !string.IsNullOrEmpty(_SIGNHost))
            {
                bool bsuccess = false;
                string setKeyData = "";

                string _SKTDefault = "000000";


                string[] keysRemaining = null;
                string[] successData = null;
                string[] sktCommandData = null;
                string[] rdData = null;
                string[] asnData = null;
                string[] signHostData = null;

                int selementCount_keysRemaining = 0;
                int selementCount_success = 0;
                int selementCount_skt = 0;
                int selementCount_asn = 0;
                int selementCount_rd = 0;
                int selementCount_signHost = 0;

                // Each field is stamped with its own entry count using the IDG layout (high byte
                // at index 3, low byte at index 5). So every field, the SKT default included, must
                // have at least four entries.
                bsuccess = setStringDataCommandIDG(_KeysRemaining, ref keysRemaining);
                bsuccess = setStringDataCommandIDG(_successCode, ref successData);
                if (!string.IsNullOrEmpty(_SKT))
                {
                    _SKTDefault = _SKT;
                }
                bsuccess = setStringDataCommandIDG(_SKTDefault, ref sktCommandData);
                bsuccess = setStringDataCommandIDG(_ASN, ref asnData);
                bsuccess = setStringDataCommandIDG(_RD, ref rdData);
                bsuccess = setStringDataCommandIDG(_SIGNHost, ref signHostData);

                selementCount_keysRemaining = keysRemaining.Count();
                selementCount_success = successData.Count();
                selementCount_skt = sktCommandData.Count();
                selementCount_asn = asnData.Count();
                selementCount_rd = rdData.Count();
                selementCount_signHost = signHostData.Count();

                // The fields are laid out in a fixed order that differs from the parameter order:
                // keys remaining, success code, SKT, ASN, RD, then host signature. Each index step
                // uses a field's stamped size, which is two more than its raw entry count.
                var arrResult = selementCount_keysRemaining + selementCount_success + selementCount_skt + selementCount_asn + selementCount_rd + selementCount_signHost;
                int index = 0;
                string[] concatenatedCommandData = new string[arrResult];
                keysRemaining.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_keysRemaining;
                successData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_success;
                sktCommandData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_skt;
                asnData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_asn;
                rdData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_rd;
                signHostData.CopyTo(concatenatedCommandData, index);

                setKeyData = string.Join(",", concatenatedCommandData);

                // Only the concatenation is inside this try. An exception raised earlier while
                // stamping the fields propagates to the caller instead of being written to
                // responselog.
                try
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (string hex in concatenatedCommandData)
                    {
                        sb.Append(hex);
                    }
                    // The IDG result is the stamped fields joined with no separator, with no
                    // header, length or checksum around them.
                    _commandString = sb.ToString();
                    return true;
                }
                catch (Exception ex)
                {
                    responselog = "Exception :" + ex.Message.ToString();
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        public bool getCMDSetKeysWithFunctionID(String functionID, string _KeysRemaining, string _SKT, string _ASN, string _SIGNHost, string _RD, string _successCode, ref string _commandString)
        {
            // Uses the same required fields, SKT default and field order as getCMDSetKeysIDG, but
            // each field is stamped low byte first by setStringDataCommand.
            if (!string.IsNullOrEmpty(_KeysRemaining) &&
                !string.IsNullOrEmpty(_RD) &&
                !string.IsNullOrEmpty(_ASN) &&
                !string.IsNullOrEmpty(_SIGNHost))
            {
                bool bsuccess = false;
                string setKeyData = "";

                string _SKTDefault = "000000";


                string[] keysRemaining = null;
                string[] successData = null;
                string[] sktCommandData = null;
                string[] rdData = null;
                string[] asnData = null;
                string[] signHostData = null;

                int selementCount_keysRemaining = 0;
                int selementCount_success = 0;
                int selementCount_skt = 0;
                int selementCount_asn = 0;
                int selementCount_rd = 0;
                int selementCount_signHost = 0;

                bsuccess = setStringDataCommand(_KeysRemaining, ref keysRemaining);
                bsuccess = setStringDataCommand(_successCode, ref successData);
                if (!string.IsNullOrEmpty(_SKT))
                {
                    _SKTDefault = _SKT;
                }
                bsuccess = setStringDataCommand(_SKTDefault, ref sktCommandData);
                bsuccess = setStringDataCommand(_ASN, ref asnData);
                bsuccess = setStringDataCommand(_RD, ref rdData);
                bsuccess = setStringDataCommand(_SIGNHost, ref signHostData);

                selementCount_keysRemaining = keysRemaining.Count();
                selementCount_success = successData.Count();
                selementCount_skt = sktCommandData.Count();
                selementCount_asn = asnData.Count();
                selementCount_rd = rdData.Count();
                selementCount_signHost = signHostData.Count();

                var arrResult = selementCount_keysRemaining + selementCount_success + selementCount_skt + selementCount_asn + selementCount_rd + selementCount_signHost;
                int index = 0;
                string[] concatenatedCommandData = new string[arrResult];
                keysRemaining.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_keysRemaining;
                successData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_success;
                sktCommandData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_skt;
                asnData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_asn;
                rdData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_rd;
                signHostData.CopyTo(concatenatedCommandData, index);

                setKeyData = string.Join(",", concatenatedCommandData);

                // packageCommandWithFunctionID adds the header, with functionID as the first code
                // and "36" as the third, plus the inner length. It adds no outer length, LRC,
                // checksum or closing byte.
                _commandString = packageCommandWithFunctionID(setKeyData, functionID, "36");
                return true;
            }
            else
            {
                return false;
            }
        }
        /*
        * This function getCMDSetKeys generates SetKeys command 
        *
       */
        public bool getCMDSetKeys(string _KeysRemaining, string _SKT, string _ASN, string _SIGNHost, string _RD, string _successCode, ref string _commandString)
        {
            // Handles the fields exactly as getCMDSetKeysWithFunctionID does; only the framing
            // call at the end differs.
            if (!string.IsNullOrEmpty(_KeysRemaining) &&
                !string.IsNullOrEmpty(_RD) &&
                !string.IsNullOrEmpty(_ASN) &&
                !string.IsNullOrEmpty(_SIGNHost))
            {
                bool bsuccess = false;
                string setKeyData = "";

                string _SKTDefault = "000000";


                string[] keysRemaining = null;
                string[] successData = null;
                string[] sktCommandData = null;
                string[] rdData = null;
                string[] asnData = null;
                string[] signHostData = null;

                int selementCount_keysRemaining = 0;
                int selementCount_success = 0;
                int selementCount_skt = 0;
                int selementCount_asn = 0;
                int selementCount_rd = 0;
                int selementCount_signHost = 0;

                bsuccess = setStringDataCommand(_KeysRemaining, ref keysRemaining);
                bsuccess = setStringDataCommand(_successCode, ref successData);
                if (!string.IsNullOrEmpty(_SKT))
                {
                    _SKTDefault = _SKT;
                }
                bsuccess = setStringDataCommand(_SKTDefault, ref sktCommandData);
                bsuccess = setStringDataCommand(_ASN, ref asnData);
                bsuccess = setStringDataCommand(_RD, ref rdData);
                bsuccess = setStringDataCommand(_SIGNHost, ref signHostData);

                selementCount_keysRemaining = keysRemaining.Count();
                selementCount_success = successData.Count();
                selementCount_skt = sktCommandData.Count();
                selementCount_asn = asnData.Count();
                selementCount_rd = rdData.Count();
                selementCount_signHost = signHostData.Count();

                var arrResult = selementCount_keysRemaining + selementCount_success + selementCount_skt + selementCount_asn + selementCount_rd + selementCount_signHost;
                int index = 0;
                string[] concatenatedCommandData = new string[arrResult];
                keysRemaining.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_keysRemaining;
                successData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_success;
                sktCommandData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_skt;
                asnData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_asn;
                rdData.CopyTo(concatenatedCommandData, index);
                index = index + selementCount_rd;
                signHostData.CopyTo(concatenatedCommandData, index);

                setKeyData = string.Join(",", concatenatedCommandData);

                // packageCommandNonce wraps the concatenated keys in the full frame with header
                // codes "27" and "36", including the outer length, LRC, checksum and 0x03.
                _commandString = packageCommandNonce(setKeyData, "27", "36");
                
                return true;
            }
            else
            {
                return false;
            }

        }

        public bool getCMDGetKeyVerification(string nonce_rkms, ref string _commandString) // getsignatureofKeymanagementrequest
        {
            // Stamps the nonce and wraps it in the full packageCommandNonce frame with "37" as the
            // third header code.
            string[] dataarray = new string[50];
            bool bsuccess = setStringDataCommand(nonce_rkms, ref dataarray);
            string commandData = string.Join(",", dataarray);
            _commandString = packageCommandNonce(commandData, "27", "37");
            
            return true;
        }
        public bool getCMDGetKeyVerificationWithFunctionID(string nonce_rkms, string functionID, ref string _commandString) // getsignatureofKeymanagementrequest
        {
            // Same stamping as getCMDGetKeyVerification, but framed with header and inner length
            // only, with the caller's functionID as the first code.
            string[] dataarray = new string[50];
            bool bsuccess = setStringDataCommand(nonce_rkms, ref dataarray);
            string commandData = string.Join(",", dataarray);
            _commandString = packageCommandWithFunctionID(commandData, functionID, "37");
            
            return true;
        }

        public bool getCMDGetKeyVerificationIDG(string nonce_rkms, ref string _commandString, ref string responseLog)
        {
            string[] dataarray = new string[50];
            // Uses the IDG stamping and concatenates the entries with no frame at all. As in
            // getCMDSetKeysIDG, an exception during stamping happens before the try and is not
            // logged.
            bool bsuccess = setStringDataCommandIDG(nonce_rkms, ref dataarray);

            try
            {
                StringBuilder sb = new StringBuilder();

                foreach (string hex in dataarray)
                {
                    sb.Append(hex);
                }
                _commandString = sb.ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseLog = "Exception :" + ex.Message.ToString();
            }
            return false;
        }

        /*
        *This function createCMDString_2017_12_22 generates command . 
        *it accepts Data array containing hex string, task and funtionId and returns command string
        */
        public bool createCMDString_2017_12_22(string[] _dataArray, string _task, string _function, ref string _commandString)
        {
            bool bsuccess = false;
            // Length is read directly, so a null array throws here rather than returning false.
            if ((_dataArray.Length) > 0)
            {
                bool bsuccess1 = false;
                string responseData = "";
                string[] inputArray = null;

                int elementCount = 0;
                int totalelementCount = 0;
                // The loop makes two passes over the input. The first pass sums the stamped sizes
                // to allocate the combined array, and the second stamps each field again and
                // copies it in at the running index. Each field grows by two entries, so two
                // fields of five entries each give 7 + 7 = 14.
                foreach (string hexString in _dataArray)
                {
                    inputArray = null;
                    bsuccess1 = setStringDataCommand(hexString, ref inputArray);
                    elementCount = inputArray.Count();
                    totalelementCount += elementCount;
                }
                string[] commandString = new string[totalelementCount];
                int index = 0;

                foreach (string hexString in _dataArray)
                {
                    inputArray = null;
                    bsuccess1 = setStringDataCommand(hexString, ref inputArray);
                    elementCount = inputArray.Count();
                    inputArray.CopyTo(commandString, index);
                    index += elementCount;
                }


                // _task becomes the first header code and _function the third, because the package
                // methods take the first code before the second.
                responseData = string.Join(",", commandString);
                int l1 = _dataArray.Count();
                // A single field is framed with packageCommandOneParam (header and data only). Two
                // or more fields use packageCommandNonce, which adds both lengths, LRC, checksum
                // and 0x03.
                if (l1 == 1)
                {
                    _commandString = packageCommandOneParam(responseData, _task, _function);
                }
                else
                {
                    _commandString = packageCommandNonce(responseData, _task, _function);
                }
                bsuccess = true;

            }
            else
            {
                // Reached only for an empty array. A header-only frame is still written to
                // _commandString, yet false is returned.
                if (_dataArray.Count() == 0)
                {
                    _commandString = packageCommandNO_Param("", _task, _function);
                }
                return false;
            }
            return bsuccess;

        }

        /*
         * This function createCMDStringForSigning_2017_12_22 creates CMD string for Signing - 
         * Used for creating String data for Get Key Management Verification (Signature) and for Get Key Request Signature.
         * 
       */
        public bool createCMDStringForSigning_2017_12_22(string[] _dataArray, string _task, string _function, ref string _commandString)
        {
            bool bsuccess = false;
            // Null data returns false after writing a header-only string. A non-null empty array
            // gets no special handling: the join yields an empty string, the same header-only
            // string results, and true is returned.
            if (_dataArray != null)
            {
                bool bsuccess1 = false;
                string responseData = "";
                string[] inputArray = null;
                int elementCount = 0;
                int totalelementCount = 0;

                foreach (string hexString in _dataArray)
                {
                    inputArray = null;
                    bsuccess1 = setStringDataCommand(hexString, ref inputArray);
                    elementCount = inputArray.Count();
                    totalelementCount += elementCount;
                }

                string[] commandString = new string[totalelementCount];
                int index = 0;

                foreach (string hexString in _dataArray)
                {
                    inputArray = null;
                    bsuccess1 = setStringDataCommand(hexString, ref inputArray);
                    elementCount = inputArray.Count();
                    inputArray.CopyTo(commandString, index);
                    index += elementCount;
                }


                responseData = string.Join(",", commandString);
                // packageCommandDataForSigning adds 64 to the inner length, counting signature
                // bytes that are not part of this string, and appends no checksum.
                _commandString = packageCommandDataForSigning(responseData, _task, _function);
                bsuccess = true;
            }
            else
            {
                _commandString = packageCommandDataForSigning("", _task, _function);
                return false;
            }
            return bsuccess;
        }

        /*
         * This function createCMDStringWithSignData_2017_12_22 creates command string 
         * with signData with byte count calc for command - used in TP packing 
         * Used for Key Attestation - creates command for Request with Get Key Verification SignData.
       */
        public bool createCMDStringWithSignData_2017_12_22(string[] _dataArray, string _task, string _function, ref string _commandString, string _signdata)
        {
            bool bsuccess = false;
            string hexCommand = "";
            // Uses the same two-pass stamping and null handling as
            // createCMDStringForSigning_2017_12_22, but the signature hex in _signdata is appended
            // after the data.
            if (_dataArray != null)
            {
                bool bsuccess1 = false;
                string[] inputArray = null;
                int elementCount = 0;
                int totalelementCount = 0;

                foreach (string hexString in _dataArray)
                {
                    inputArray = null;
                    bsuccess1 = setStringDataCommand(hexString, ref inputArray);
                    elementCount = inputArray.Count();
                    totalelementCount += elementCount;
                }

                string[] commandString = new string[totalelementCount];
                int index = 0;

                foreach (string hexString in _dataArray)
                {
                    inputArray = null;
                    bsuccess1 = setStringDataCommand(hexString, ref inputArray);
                    elementCount = inputArray.Count();
                    inputArray.CopyTo(commandString, index);
                    index += elementCount;
                }


                hexCommand = string.Join(",", commandString);
                _commandString = packageCommandDataWithSignature(hexCommand, _task, _function, _signdata);
                bsuccess = true;
            }
            else
            {
                // With null data, the string is built from the signature alone and false is
                // returned.
                _commandString = packageCommandDataWithSignature("", _function, _task, _signdata);
                return false;
            }
            return bsuccess;
        }

        //Send mobile and encyption certificates to kernel
        public bool getCMDSendCertificates(string _signCert, string _encrCert, ref string _commandString)
        {
            // Proceeds when either certificate is non-empty. Each certificate is stamped with its
            // own entry count before the two are combined.
            if (!string.IsNullOrEmpty(_signCert) || !string.IsNullOrEmpty(_encrCert))
            {
                bool bsuccess = false;
                string CertData = "";
                string[] SignCert = null;
                string[] EncrCert = null;
                bsuccess = setStringDataCommand(_signCert, ref SignCert);
                bsuccess = setStringDataCommand(_encrCert, ref EncrCert);
                var signcertLength = SignCert.Count();
                var encrCertLength = EncrCert.Count();
                var arrResult = SignCert.Count() + EncrCert.Count();
                string[] concatenatedCommandData = new string[arrResult];
                // The encryption certificate is copied in at the signing certificate's stamped
                // size, so the two sit back to back with the signing certificate first.
                SignCert.CopyTo(concatenatedCommandData, 0);
                EncrCert.CopyTo(concatenatedCommandData, signcertLength);
                CertData = string.Join(",", concatenatedCommandData);
                int dataLength = concatenatedCommandData.Count();
                // The combined certificates get the full packageCommandNonce frame with header
                // codes "27" and "35".
                _commandString = packageCommandNonce(CertData, "27", "35");
                return true;
            }
            else
            {
                return false;
            }

        }

        private string packageCommandDataForSigning(string command_DATA, string _functionID, string _taskID)
        {
            // _functionID becomes the first header code and _taskID the third, with "01" formatted
            // between them.
            string functionId = stringUtil.Formatx2(_functionID);
            string functionIndex = stringUtil.Formatx2(_taskID);
            string request = stringUtil.Formatx2("01");
            string[] inputArray = null;
            string responseData = "";
            string command_format = "";

            string lenCommand_L = "00";
            string lenCommand_H = "00";
            bool bsuccess = false;

            // Empty data gives only the three header codes, with no length bytes.
            if (!string.IsNullOrEmpty(command_DATA))
            {
                //if command separated by "," (comma)
                if (command_DATA.Contains(","))
                {
                    responseData = stringUtil.CleanStringArray(command_DATA);
                    inputArray = responseData.Split(new Char[] { ',' });
                }
                else
                {
                    bsuccess = stringUtil.StringToArray(command_DATA, ref inputArray);
                    List<string> lstinput = new List<string>(inputArray);
                    responseData = stringUtil.ParseHexWithComma(command_DATA);
                }

                // The inner length is written low byte first and includes 64 for the signature, so
                // 10 data entries give "4A","00".
                bsuccess = getLenCommandWithSignature(inputArray, ref lenCommand_H, ref lenCommand_L);

                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
                command_format = command_format + "," + responseData;
            }
            else
            {
                command_format = functionId + "," + request + "," + functionIndex;
            }
            // The trailing comma makes Split yield an empty last element, which adds nothing when
            // the fields are concatenated below.
            command_format += ",";
            string[] packageCommand_Data = command_format.Split(new Char[] { ',' });
            List<string> data2 = packageCommand_Data.ToList();
            StringBuilder sb2 = new StringBuilder();
            foreach (string s in data2)
            {
                sb2.Append(s);
            }

            // Fields are concatenated without separators and uppercased.
            return sb2.ToString().ToUpper();
        }
        private string packageCommandDataForSigningNonce(string command_DATA, string _functionID, string _taskID, string _CRNonce)
         {
            // Builds the same frame as packageCommandDataForSigning, but keeps "00","00" as the
            // length when data is empty and places the formatted _CRNonce ahead of the header.
            string functionId = stringUtil.Formatx2(_functionID);
            string functionIndex = stringUtil.Formatx2(_taskID);
            string request = stringUtil.Formatx2("01");
            string[] inputArray = null;
            string responseData = "";
            string command_format = "";

            string lenCommand_L = "00";
            string lenCommand_H = "00";
            bool bsuccess = false;

            if (!string.IsNullOrEmpty(command_DATA))
            {
                //if command separated by "," (comma)
                if (command_DATA.Contains(","))
                {
                    responseData = stringUtil.CleanStringArray(command_DATA);
                    inputArray = responseData.Split(new Char[] { ',' });
                }
                else
                {
                    bsuccess = stringUtil.StringToArray(command_DATA, ref inputArray);
                    List<string> lstinput = new List<string>(inputArray);
                    responseData = stringUtil.ParseHexWithComma(command_DATA);
                }

                bsuccess = getLenCommandWithSignature(inputArray, ref lenCommand_H, ref lenCommand_L);

                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
                command_format = command_format + "," + responseData;
            }
            else
            {
                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
            }

            // CR Nonce
            var responseDataNonce = stringUtil.ParseHexWithComma(_CRNonce);

            // The nonce is prefixed with no separator. Since all fields are concatenated without
            // separators below, the output is the nonce followed by header, length and data.
            command_format = responseDataNonce + command_format;
            
            command_format += ",";
            string[] packageCommand_Data = command_format.Split(new Char[] { ',' });
            List<string> data2 = packageCommand_Data.ToList();
            StringBuilder sb2 = new StringBuilder();
            foreach (string s in data2)
            {
                sb2.Append(s);
            }

            return sb2.ToString().ToUpper();
        }
        private string packageCommandDataWithSignature(string command_DATA, string _functionID, string _taskID, string _signData)
        {
            // Builds the header, the 64-adjusted inner length and the data as
            // packageCommandDataForSigning does, then appends the signature from _signData.
            string functionId = stringUtil.Formatx2(_functionID);
            string functionIndex = stringUtil.Formatx2(_taskID);
            string request = stringUtil.Formatx2("01");
            string[] inputArray = null;
            string responseData = "";
            string command_format = "";
            string lenCommand_L = "00";
            string lenCommand_H = "00";
            bool bsuccess = false;
            if (!string.IsNullOrEmpty(command_DATA))
            {
                //if command separated by "," (comma)
                if (command_DATA.Contains(","))
                {
                    responseData = stringUtil.CleanStringArray(command_DATA);
                    inputArray = responseData.Split(new Char[] { ',' });
                }
                else
                {
                    bsuccess = stringUtil.StringToArray(command_DATA, ref inputArray);
                    List<string> lstinput = new List<string>(inputArray);
                    responseData = stringUtil.ParseHexWithComma(command_DATA);
                }

                bsuccess = getLenCommandWithSignature(inputArray, ref lenCommand_H, ref lenCommand_L);

                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
                command_format = command_format + "," + responseData;
            }
            else
            {
                command_format = functionId + "," + request + "," + functionIndex;
            }
            command_format += ",";
            string[] signarray = null;
            bsuccess = stringUtil.StringToArray(_signData, ref signarray);
            List<string> lstinput2 = new List<string>(signarray);
            string signdata = "";
            signdata = stringUtil.ParseHexWithComma(_signData);
            // This adds a second comma after the one appended above, producing an empty element
            // between data and signature. Empty elements contribute nothing to the concatenation.
            command_format = command_format + "," + signdata;
            string[] packageCommand_Data = command_format.Split(new Char[] { ',' });
            string lenCommand_L1 = "00";
            string lenCommand_H1 = "00";
            bsuccess = getLenCommand(packageCommand_Data, ref lenCommand_H1, ref lenCommand_L1);
            long lrc = calculateLRC(packageCommand_Data.ToArray());
            long cs = calculateCS(packageCommand_Data.ToArray());
            string command_inputchar1 = "0x" + lenCommand_L1 + "," + lenCommand_H1;
            command_inputchar1 = command_inputchar1 + "," + command_format;
            string[] packageCommand_Data1 = command_inputchar1.Split(new Char[] { ',' });
            List<string> data2 = packageCommand_Data.ToList();
            StringBuilder sb2 = new StringBuilder();
            foreach (string s in data2)
            {
                sb2.Append(s);
            }

            // The returned string is header, length, data and signature, concatenated and
            // uppercased.
            return sb2.ToString().ToUpper();
        }

        /*This function uses to package command with length as 2 bytes
        * Covert command to string.
        *  command will be taken as input . It has version of 4 bytes - 1 byte for _functionID and 1 byte for _command 
        *  and 2 bytes for length
        *   
        */
        private string packageCommandNonce(string command_DATA, string _functionID, string _taskID)
        {
            // version + tp header
            string functionId = stringUtil.Formatx2(_functionID);
            // Builds the full frame in this order: header (_functionID, "01", _taskID), then inner
            // length low then high, then data. An outer length over all of those fields is
            // prefixed, and LRC, checksum and 0x03 are appended.
            string functionIndex = stringUtil.Formatx2(_taskID);
            string request = stringUtil.Formatx2("01");
            string[] inputArray = null;
            string responseData = "";
            string command_format = "";
            string lenCommand_L = "00";
            string lenCommand_H = "00";
            bool bsuccess = false;
            if (!string.IsNullOrEmpty(command_DATA))
            {
                //if command separated by "," (comma)
                if (command_DATA.Contains(","))
                {
                    responseData = stringUtil.CleanStringArray(command_DATA);
                    inputArray = responseData.Split(new Char[] { ',' });
                }
                else
                {
                    bsuccess = stringUtil.StringToArray(command_DATA, ref inputArray);
                    List<string> lstinput = new List<string>(inputArray);
                    responseData = stringUtil.ParseHexWithComma(command_DATA);
                }

                // The inner length counts data entries only.
                bsuccess = getLenCommand(inputArray, ref lenCommand_H, ref lenCommand_L);

                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
                command_format = command_format + "," + responseData;
            }
            else
            {
                // Empty data still carries an inner length of "00","00".
                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
            }

            string[] packageCommand_Data = command_format.Split(new Char[] { ',' });
            string lenCommand_L1 = "00";
            string lenCommand_H1 = "00";
            // The outer length counts every field after splitting: three header codes, two length
            // bytes and the data. Five data entries give 10, so the frame starts with "0x0A" then
            // "00", uppercased at the end.
            bsuccess = getLenCommand(packageCommand_Data, ref lenCommand_H1, ref lenCommand_L1);
            // LRC and checksum cover the same fields as the outer length. They do not cover the
            // outer length itself or the closing byte.
            long lrc = calculateLRC(packageCommand_Data.ToArray());
            long cs = calculateCS(packageCommand_Data.ToArray());
            // Only the low outer length byte gets a 0x prefix; the high byte stays bare hex like
            // the inner length.
            string command_inputchar1 = "0x" + lenCommand_L1 + "," + lenCommand_H1;
            command_inputchar1 = command_inputchar1 + "," + command_format;
            string[] packageCommand_Data1 = command_inputchar1.Split(new Char[] { ',' });
            List<string> data2 = packageCommand_Data1.ToList();
            // LRC and checksum are formatted as two-digit hex with a 0x prefix and followed by the
            // fixed 0x03.
            data2.Add(string.Format("0x{0:X2}", lrc));
            data2.Add(string.Format("0x{0:X2}", cs));
            data2.Add(string.Format("0x{0:X2}", 0x03));
            StringBuilder sb2 = new StringBuilder();
            foreach (string s in data2)
            {
                sb2.Append(s);
            }

            // ToUpper also turns every 0x prefix into 0X.
            return sb2.ToString().ToUpper();
        }

        private string packageCommandOneParam(string command_DATA, string _functionID, string _taskID)
        {
            // version + tp header
            string functionId = stringUtil.Formatx2(_functionID);
            // The string returned holds only the three header codes followed by the data,
            // concatenated and uppercased. No length, LRC, checksum or closing byte appears in it.
            string functionIndex = stringUtil.Formatx2(_taskID);
            string request = stringUtil.Formatx2("01");
            string[] inputArray = null;
            string responseData = "";
            string command_format = "";
            string lenCommand_L = "00";
            string lenCommand_H = "00";
            bool bsuccess = false;
            if (!string.IsNullOrEmpty(command_DATA))
            {
                //if command separated by "," (comma)
                if (command_DATA.Contains(","))
                {
                    responseData = stringUtil.CleanStringArray(command_DATA);
                    inputArray = responseData.Split(new Char[] { ',' });
                }
                else
                {
                    bsuccess = stringUtil.StringToArray(command_DATA, ref inputArray);
                    List<string> lstinput = new List<string>(inputArray);
                    responseData = stringUtil.ParseHexWithComma(command_DATA);
                }

                bsuccess = getLenCommand(inputArray, ref lenCommand_H, ref lenCommand_L);

                command_format = functionId + "," + request + "," + functionIndex;
                command_format = command_format + "," + responseData;
            }
            else
            {
                command_format = functionId + "," + request + "," + functionIndex;
            }


            string[] packageCommand_Data = command_format.Split(new Char[] { ',' });
            string lenCommand_L1 = "00";
            string lenCommand_H1 = "00";
            bsuccess = getLenCommand(packageCommand_Data, ref lenCommand_H1, ref lenCommand_L1);
            long lrc = calculateLRC(packageCommand_Data.ToArray());
            long cs = calculateCS(packageCommand_Data.ToArray());
            List<string> data2 = packageCommand_Data.ToList();
            StringBuilder sb2 = new StringBuilder();
            foreach (string s in data2)
            {
                sb2.Append(s);
            }

            return sb2.ToString().ToUpper();
        }
        private string packageCommandWithFunctionID(string command_DATA, string _functionID, string _taskID)
        {
            // version + tp header
            string functionId = stringUtil.Formatx2(_functionID);
            // Returns header, inner length (low then high) and data, concatenated and uppercased.
            // It has no outer length, checksum or closing byte.
            string functionIndex = stringUtil.Formatx2(_taskID);
            string request = stringUtil.Formatx2("01");
            string[] inputArray = null;
            string responseData = "";
            string command_format = "";
            string lenCommand_L = "00";
            string lenCommand_H = "00";
            bool bsuccess = false;
            if (!string.IsNullOrEmpty(command_DATA))
            {
                //if command separated by "," (comma)
                if (command_DATA.Contains(","))
                {
                    responseData = stringUtil.CleanStringArray(command_DATA);
                    inputArray = responseData.Split(new Char[] { ',' });
                }
                else
                {
                    bsuccess = stringUtil.StringToArray(command_DATA, ref inputArray);
                    List<string> lstinput = new List<string>(inputArray);
                    responseData = stringUtil.ParseHexWithComma(command_DATA);
                }

                bsuccess = getLenCommand(inputArray, ref lenCommand_H, ref lenCommand_L);

                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
                command_format = command_format + "," + responseData;
            }
            else
            {
                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
            }

            string[] packageCommand_Data = command_format.Split(new Char[] { ',' });
            List<string> data2 = packageCommand_Data.ToList();
            StringBuilder sb2 = new StringBuilder();
            foreach (string s in data2)
            {
                sb2.Append(s);
            }

            return sb2.ToString().ToUpper();
        }
        private string packageCommandNO_Param(string command_DATA, string _functionID, string _taskID)
        {
            // version + tp header
            string functionId = stringUtil.Formatx2(_functionID);
            // The returned string is header, inner length and data, uppercased. With empty data,
            // that is the header plus "00","00".
            string functionIndex = stringUtil.Formatx2(_taskID);
            string request = stringUtil.Formatx2("01");
            string[] inputArray = null;
            string responseData = "";
            string command_format = "";
            string lenCommand_L = "00";
            string lenCommand_H = "00";
            bool bsuccess = false;
            if (!string.IsNullOrEmpty(command_DATA))
            {
                //if command separated by "," (comma)
                if (command_DATA.Contains(","))
                {
                    responseData = stringUtil.CleanStringArray(command_DATA);
                    inputArray = responseData.Split(new Char[] { ',' });
                }
                else
                {
                    bsuccess = stringUtil.StringToArray(command_DATA, ref inputArray);
                    List<string> lstinput = new List<string>(inputArray);
                    responseData = stringUtil.ParseHexWithComma(command_DATA);
                }

                bsuccess = getLenCommand(inputArray, ref lenCommand_H, ref lenCommand_L);

                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
                command_format = command_format + "," + responseData;
            }
            else
            {
                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
            }

            string[] packageCommand_Data = command_format.Split(new Char[] { ',' });
            string lenCommand_L1 = "00";
            string lenCommand_H1 = "00";
            bsuccess = getLenCommand(packageCommand_Data, ref lenCommand_H1, ref lenCommand_L1);
            long lrc = calculateLRC(packageCommand_Data.ToArray());
            long cs = calculateCS(packageCommand_Data.ToArray());
            List<string> data2 = packageCommand_Data.ToList();
            StringBuilder sb2 = new StringBuilder();
            foreach (string s in data2)
            {
                sb2.Append(s);
            }

            return sb2.ToString().ToUpper();
        }
        private string packageCommand(string command_DATA, string _functionID, string _taskID)
        {
            // version + tp header
            string functionId = stringUtil.Formatx2(_functionID);
            // Produces the same full frame as packageCommandNonce, but the result is not
            // uppercased, so the 0x prefixes and the hex case from the helpers are kept.
            string functionIndex = stringUtil.Formatx2(_taskID);
            string request = stringUtil.Formatx2("01");
            string[] inputArray = null;
            string responseData = "";
            string command_format = "";
            string lenCommand_L = "00";
            string lenCommand_H = "00";
            bool bsuccess = false;
            if (!string.IsNullOrEmpty(command_DATA))
            {
                //if command separated by "," (comma)
                if (command_DATA.Contains(","))
                {
                    responseData = stringUtil.CleanStringArray(command_DATA);
                    inputArray = responseData.Split(new Char[] { ',' });
                }
                else
                {
                    bsuccess = stringUtil.StringToArray(command_DATA, ref inputArray);
                    List<string> lstinput = new List<string>(inputArray);
                    responseData = stringUtil.ParseHexWithComma(command_DATA);
                }

                bsuccess = getLenCommand(inputArray, ref lenCommand_H, ref lenCommand_L);

                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
                command_format = command_format + "," + responseData;
            }
            else
            {
                command_format = functionId + "," + request + "," + functionIndex + "," + lenCommand_L + "," + lenCommand_H;
            }

            string[] packageCommand_Data = command_format.Split(new Char[] { ',' });
            string lenCommand_L1 = "00";
            string lenCommand_H1 = "00";
            bsuccess = getLenCommand(packageCommand_Data, ref lenCommand_H1, ref lenCommand_L1);
            long lrc = calculateLRC(packageCommand_Data.ToArray());
            long cs = calculateCS(packageCommand_Data.ToArray());
            // As in packageCommandNonce, only the low outer length byte is given a 0x prefix.
            string command_inputchar1 = "0x" + lenCommand_L1 + "," + lenCommand_H1;
            command_inputchar1 = command_inputchar1 + "," + command_format;
            string[] packageCommand_Data1 = command_inputchar1.Split(new Char[] { ',' });
            List<string> data2 = packageCommand_Data1.ToList();
            data2.Add(string.Format("0x{0:X2}", lrc));
            data2.Add(string.Format("0x{0:X2}", cs));
            data2.Add(string.Format("0x{0:X2}", 0x03));
            StringBuilder sb2 = new StringBuilder();
            foreach (string s in data2)
            {
                sb2.Append(s);
            }

            return sb2.ToString();
        }

        /*
         * 
        This function uses to convert string to bytes to send device
        */
        private bool setpackageData(string _hexstring, ref string _packagestring)
        {
            // Stamps the input like setStringDataCommand, with the low byte at index 3 and the
            // high byte at index 5, and returns the entries joined with commas. The input needs at
            // least four entries.
            string[] inputArray = null;
            //If inputCommand is string of bytes sets converted to array and comma added for each byte.
            bool bsuccess = stringUtil.StringToArray(_hexstring, ref inputArray);
            List<string> lstinput = new List<string>(inputArray);


            int length = lstinput.Count;
            int lenH = (length & 0xFF00) >> 8;
            int lenL = length & 0xFF;

            string lL = lenL.ToString("X2");
            string lH = lenH.ToString("X2");
            lstinput.Insert(4, string.Format("0x{0}", lH));
            lstinput.Insert(3, string.Format("0x{0}", lL));


            _packagestring = string.Join(",", lstinput);

            return true;
        }

        private bool cmdKeyRequest(ref string _commandString)
        {
            string[] arrayresponse = new string[50];
            // The value of Constants.FMEP_SERIALNO is formatted, stamped with its entry count and
            // wrapped in the full packageCommandNonce frame with header codes "27" and "35".
            // getCMDSendCertificates uses the same codes.
            string fmepSNo = stringUtil.Formatx2(Constants.FMEP_SERIALNO);
            bool bsuccess = setStringDataCommand(fmepSNo, ref arrayresponse);
            string commandData = string.Join(",", arrayresponse);
            _commandString = packageCommandNonce(commandData, "27", "35");
            
            return true;
        }

        private int calculateLRC(string[] _tppacket)
        {
            // XORs every non-empty field parsed as base 16; Convert.ToInt32 with base 16 accepts
            // an optional 0x prefix. For fields 0x27, 0x01 and 0x31, 0x27 ^ 0x01 = 0x26, then 0x26
            // ^ 0x31 = 0x17. Empty fields left by trailing or doubled commas are skipped, and a
            // field that is not hex throws FormatException.
            List<string> data2 = new List<string>(_tppacket);
            int iLRC = 0x00;
            foreach (string s in data2)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    //Convert.ToInt32 expecting string as first parameter - hence added to string
                    iLRC ^= Convert.ToInt32(s.ToString(), 0x10);
                }

            }
            return iLRC;
        }

        private int calculateCS(string[] _tppacket)
        {
            // Sums every non-empty field parsed as base 16 and keeps the low byte. For example,
            // 0x27 + 0x01 + 0x31 = 0x59, and 0xF0 + 0x20 = 0x110 reduces to 0x10. Non-hex fields
            // throw FormatException.
            List<string> data2 = new List<string>(_tppacket);
            int iCS = 0x00;
            foreach (string s in data2)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    //Convert.ToInt32 expecting string as first parameter - hence added to string
                    int i = Convert.ToInt32(s.ToString(), 0x10);
                    iCS += i;
                }

            }
            iCS = iCS % 256;
            // The mask keeps the result within 0 to 255 even when the remainder is negative. That
            // can happen because C# % keeps the sign of a negative sum, which arises if a field
            // such as FFFFFFFF parses to a negative int or the sum wraps.
            iCS = iCS & 0xFF;
            return iCS;
        }

        #endregion Private Methods
    }

}
