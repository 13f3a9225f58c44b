using IDTechSDK;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Text;
namespace VP3300_emv
{
    /// <summary>
    /// Holds only static members, so the two static fields are shared by every caller in the
    /// process and by every transaction that runs through this class.
    /// </summary>
    class IDTech_emv
    {
        #region EMV Methods
        static int tempCounter = 0;
        /// <summary>
        /// Set to DateTime.Now once the transport has accepted a start, activate, authenticate or
        /// complete command, before its reply byte is checked, so a rejected reply still updates
        /// the stamp.
        /// </summary>
        static DateTime emvStart;
        /// <summary>
        /// Reads the version resource of the file that the executing assembly was loaded from, once
        /// for the product name and once for the file version, and joins them with four spaces,
        /// giving a result of the form "Name    Version: n".
        /// </summary>
        public static string DLL_Version()
        {
            string productName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            var FileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return String.Format("{0}    Version: {1}", productName, FileVersion);
        }
        public static RETURN_CODE emv_getTerminalID(ref string response)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv[5] != 0 || recv.Length < 6)
            {
                if (recv.Length == 5 || recv.Length == 6 || recv.Length == 7)
                    if (recv[2] == 0)
                        return (RETURN_CODE)((recv[3] << 8) + recv[4]);
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            }
            byte[] data = new byte[recv[6]];
            Array.Copy(recv, 7, data, 0, data.Length);
            response = Encoding.UTF8.GetString(data);
            return rc;
        }
        /// <summary>
        /// Asks the reader for the EMV kernel check value with command bytes DF 09 and no payload,
        /// and returns the payload as a hex string; response is assigned only when every status
        /// check passes, so on an error the caller's string is left as it was.
        /// </summary>
        public static RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            // grsiP2Command wraps the two command bytes and any payload in a full frame; a frame
            // shorter than seven bytes is treated as a bad parameter and nothing is sent.
            senddata = Common.grsiP2Command(0xDF, 0x09);
            if (senddata.Length < 7)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            // Transport errors are returned as they are, before any reply byte is read.
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            // A five-byte reply carries no status byte or payload, so it is reported as a generic
            // failure before the indexed reads below, which reach byte 7 and beyond.
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            // The offset is 1 when reply byte 2 is 0x00 or 0xFF, and 0 otherwise or when the reply
            // has four bytes or fewer. Every later index adds it, so the status byte sits at 8
            // with the offset and at 7 without it.
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            // A nonzero status byte ends the call with the error that Common.getIDGError maps from
            // reply byte 2 and that status byte, and nothing is copied out.
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            // Checks a second status position: when byte 3 is nonzero, bytes 4 and 5 are mapped to
            // the error instead.
            if (recv[3] != 0)
                return Common.getIDGError(recv[4], recv[5]);
            // The payload length is big-endian in the two bytes after the status byte. With offset
            // 1, bytes 9 = 0x00 and 10 = 0x14 give 20 bytes, copied from index 11.
            byte[] data = new byte[(((recv[8 + idEMVKernel]) * 256) + recv[9 + idEMVKernel])];
            Array.Copy(recv, 10 + idEMVKernel, data, 0, data.Length);
            // Each payload byte becomes two hex digits, so 20 bytes give a 40-character string.
            response = Common.getHexStringFromBytes(data);
            return rc;
        }
        /// <summary>
        /// Asks for the EMV configuration check value with command bytes DF 0A. The reply is
        /// decoded as in emv_getEMVKernelCheckValue, except that there is no second check of byte
        /// 3, so the payload is read as soon as the status byte is zero.
        /// </summary>
        public static RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x0A);
            if (senddata.Length < 7)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            // The same offset rule as the other readers: 1 when byte 2 is 0x00 or 0xFF. It moves
            // the status byte, the two length bytes and the payload start together.
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            // The length comes from the two bytes after the status byte, high byte first; for
            // example 0x01 and 0x00 give 256 bytes, copied starting three bytes after the status
            // byte.
            byte[] data = new byte[(((recv[8 + idEMVKernel]) * 256) + recv[9 + idEMVKernel])];
            Array.Copy(recv, 10 + idEMVKernel, data, 0, data.Length);
            // The payload is returned as hex text, matching the kernel check value reader, so both
            // can be compared as strings.
            response = Common.getHexStringFromBytes(data);
            return rc;
        }
        /// <summary>
        /// Asks for the EMV kernel version with command bytes DF 0B. The payload is located the
        /// same way as the check values but decoded as ASCII text rather than hex.
        /// </summary>
        public static RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x0B);
            if (senddata.Length < 7)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            byte[] data = new byte[(((recv[8 + idEMVKernel]) * 256) + recv[9 + idEMVKernel])];
            Array.Copy(recv, 10 + idEMVKernel, data, 0, data.Length);
            // Encoding.ASCII turns any byte above 0x7F into '?', so the result is the version only
            // when the reader sends 7-bit text.
            response = Encoding.ASCII.GetString(data);
            return rc;
        }
        /// <summary>
        /// Removes the application data for one AID through the contactless path, with command
        /// bytes DF 7E. A null AID is reported as bad data and an empty one as a bad parameter,
        /// both before any frame is built.
        /// </summary>
        static RETURN_CODE ctls_removeApplicationData(byte[] AID)
        {
            if (AID == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (AID.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            int tag1 = 0xDF;
            int tag2 = 0x7E;
            // The payload wraps the AID as a DF11 element: the prefix, then the AID length as two
            // hex digits, then the AID bytes, then a closing FF.
            string prefix = "DF11";
            int len = AID.Length;
            // The whole payload is built as hex text and then turned into bytes. For a 7-byte AID
            // the text is "DF1107", 14 hex digits of AID and "FF", which gives 11 bytes.
            senddata = Common.grsiP2Command((byte)tag1, (byte)tag2, Common.getByteArray(prefix + len.ToString("X2") + Common.getHexStringFromBytes(AID) + "FF"));
            if (senddata.Length < 6)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            // Only the status byte is checked here; a zero status returns the transport code,
            // which is success at this point.
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Removes the application data for one AID, sending the AID bytes unchanged as the DF 7F
        /// payload. A null AID is bad data and an empty one a bad parameter.
        /// </summary>
        public static RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            if (AID == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (AID.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x7F, AID);
            // A frame with a non-empty payload is at least eight bytes long, so a shorter frame
            // means grsiP2Command did not build one.
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            // Even when the status byte is zero, a nonzero byte 3 is reported as an error made
            // from bytes 4 and 5.
            if (recv[3] != 0)
                return Common.getIDGError(recv[4], recv[5]);
            return rc;
        }
        /// <summary>
        /// Checks the CAPK identifier, which must be exactly five bytes. A null identifier is
        /// reported as bad data before its length is checked.
        /// </summary>
        public static RETURN_CODE emv_removeCAPKIDG(byte[] capk)
        {
            if (capk == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (capk.Length != 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Removes one CAPK with command bytes DF 77, sending the identifier bytes unchanged. Any
        /// non-empty length is accepted here, where emv_removeCAPKIDG demands exactly five bytes.
        /// </summary>
        public static RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            if (capk == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (capk.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x77, capk);
            if (senddata.Length < 7)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            // A zero status byte returns success with no payload to read; the reply's other bytes
            // are not examined.
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Removes the CRL entries in crlList with command bytes DF 78, passing the list through
        /// unchanged. The list is not parsed here, so its layout is whatever the reader expects.
        /// </summary>
        public static RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            if (crlList == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (crlList.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x78, crlList);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Clears every CRL entry with command bytes DF 7D and no payload; success depends only on
        /// the transport result and a zero status byte.
        /// </summary>
        public static RETURN_CODE emv_removeAllCRL()
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x7D);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        public static RETURN_CODE emv_removeTransactionAmountLog()
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Clears the terminal data with command bytes DF 7B and no payload. The minimum frame
        /// length checked here is five, lower than the eight that the other no-payload removals
        /// check.
        /// </summary>
        public static RETURN_CODE emv_removeTerminalData()
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x7B);
            if (senddata.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        static RETURN_CODE emv_removeAllCAPKIDG()
        {
            byte[] recv = new byte[5] { 0x00, 0xDF, 0x00, 0x00, 0x00 };
            byte[] senddata = new byte[0];
            if (senddata.Length < 6)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Removes every CAPK with command bytes DF 79 and no payload, reading only the status byte
        /// of the reply.
        /// </summary>
        public static RETURN_CODE emv_removeAllCAPK()
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x79);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Removes the application data for every AID with command bytes DF 7C and no payload.
        /// </summary>
        public static RETURN_CODE emv_removeAllApplicationData()
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x7C);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        static RETURN_CODE emv_retrieveAIDListIDG(ref byte[][] response)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, 5000, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            byte[] temp = new byte[recv.Length - (8 + idEMVKernel)];
            Array.Copy(recv, 9 + idEMVKernel, temp, 0, temp.Length);
            Dictionary<string, Dictionary<string, string>>[] tlvList = Common.processTLVByFFE4(temp);
            if (tlvList.Count() > 0)
            {
                response = new byte[tlvList.Count()][];
                int idx = 0;
                foreach (Dictionary<string, Dictionary<string, string>> tlv in tlvList)
                {
                    Dictionary<string, string> tlvData = null;
                    if (tlv.TryGetValue("E4", out tlvData))
                    {
                        string val = null;
                        if (tlvData.TryGetValue("9F06", out val))
                        {
                            if (val == null) val = "";
                            if (Convert.ToInt32(val, 16) == 5)
                            {
                                string t = null;
                                if (tlvData.TryGetValue("DF11", out t))
                                {
                                    bool valid = tlvData.TryGetValue("DF12", out val);
                                    response[idx] = Common.getByteArray("0005" + val + "0406" + t);
                                    response[idx][6] = (byte)(t.Length / 2);
                                    idx++;
                                }
                            }
                        }
                    }
                }
                byte[][] pruned = new byte[idx][];
                for (int i = 0; i < idx; i++)
                    pruned[i] = response[i];
                response = new byte[idx][];
                for (int i = 0; i < idx; i++)
                    response[i] = pruned[i];
            }
            return rc;
        }
        /// <summary>
        /// Lists the AIDs on the reader with command bytes DF 7A. The reply holds a count followed
        /// by length-prefixed AIDs, and response gets one array per AID.
        /// </summary>
        public static RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x7A);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            // The AID count is the byte two places after the status byte, at index 9 when the
            // offset is 1. Zero gives an empty outer array, and the method still succeeds.
            response = new byte[recv[9 + idEMVKernel]][];
            // j walks the reply from the byte after the count. Each entry is a length byte and
            // then that many AID bytes. With offset 0 and bytes 10 to 16 = 05 A0 00 00 00 03 07,
            // the first AID is the five bytes A0 00 00 00 03 and j stops on the 07 that opens the
            // next entry.
            int j = 10 + idEMVKernel;
            for (int i = 0; i < response.Length; i++)
            {
                // The inner array is sized from the length byte before j moves past it, so the
                // copy loop below reads exactly that many bytes.
                response[i] = new byte[recv[j]];
                j++;
                for (int k = 0; k < response[i].Length; k++)
                    response[i][k] = recv[j++];
            }
            return rc;
        }
        /// <summary>
        /// Asks for the listed tags of the last transaction with command bytes DF 7A and parses the
        /// reply into a new IDTTransactionData. A null tag list is bad data and an empty one a bad
        /// parameter.
        /// </summary>
        public static RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv)
        {
            if (tags == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (tags.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x7A, tags);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            byte[] payload = null;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            // The payload is every byte from ten places after the offset to the end of the reply.
            // With offset 1 and a 30-byte reply, that is 19 bytes starting at index 11.
            payload = new byte[recv.Length - (10 + idEMVKernel)];
            Array.Copy(recv, 10 + idEMVKernel, payload, 0, payload.Length);
            // tlv is replaced with a fresh object only once the status checks have passed, so on
            // an error the caller's object is left untouched.
            tlv = new IDTTransactionData();
            if (payload == null) return rc;
            // When IDT_Device.allowEncrypt is set, the top bit of every even-indexed payload byte
            // (0, 2, 4, ...) is flipped before parsing. Flipping it twice restores the byte, so
            // this step must run exactly once.
            if (IDT_Device.allowEncrypt)
                for (int i = 0; i < payload.Length; i += 2) payload[i] ^= 0x80;
            // processTLVStream fills the caller's tlv object from the payload; the false argument
            // is passed through to it unchanged.
            Common.processTLVStream(payload, ref tlv, false);
            // Both buffers are zeroed after parsing, so the reply bytes stay available only
            // through the parsed tlv object.
            Array.Clear(recv, 0, recv.Length);
            Array.Clear(payload, 0, payload.Length);
            return rc;
        }
        /// <summary>
        /// Stores the application data for one AID, with the AID bytes in name and their tags in
        /// tlv, using command bytes DF 78. Either argument being null is bad data, and either being
        /// empty is a bad parameter.
        /// </summary>
        public static RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            if (name == null || tlv == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (name.Length == 0 || tlv.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            // The TLV is parsed here only to check it and to count its tags. The raw tlv bytes,
            // not the parsed dictionary, are what get sent.
            Dictionary<string, string> dictionary = Common.processTLVUnencrypted(tlv, false);
            // A null result means the tags could not be parsed, and a zero count means no tags
            // were found; both stop the call before anything is sent.
            if (dictionary == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (dictionary.Count == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            int tag1 = 0xDF;
            int tag2 = 0x78;
            // The payload is the name length, FF, the name, the tag count, FF, and then the raw
            // TLV. For a 7-byte AID with three tags the hex text is "07FF", 14 hex digits of AID,
            // "03FF" and the TLV hex. Both lengths are written as two hex digits.
            senddata = Common.grsiP2Command((byte)tag1, (byte)tag2, Common.getByteArray(name.Length.ToString("X2") + "FF" + Common.getHexStringFromBytes(name) + dictionary.Count.ToString("X2") + "FF" + Common.getHexStringFromBytes(tlv)));
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            // This call uses the sendCommand overload that takes an extra value, here 5000, which
            // none of the readers above pass.
            rc = IDTechComm.sendCommand(senddata, ref recv, false, 5000, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// The terminal ID must be a non-null string of exactly eight characters; null is reported
        /// as bad data and any other length as a bad parameter.
        /// </summary>
        public static RETURN_CODE emv_setTerminalID(string terminalID)
        {
            if (terminalID == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (terminalID.Length != 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 13)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv[5] != 0)
            {
                if (recv.Length == 5 || recv.Length == 6 || recv.Length == 7)
                    if (recv[2] == 0)
                        return (RETURN_CODE)((recv[3] << 8) + recv[4]);
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            }
            return rc;
        }
        /// <summary>
        /// Reads the terminal major configuration with command bytes DF 75, returning a single
        /// reply byte as an int from 0 to 255.
        /// </summary>
        public static RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x75);
            if (senddata.Length < 7)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            // The configuration value is the byte two places after the status byte, at index 10
            // when the offset is 1; configuration is left unchanged on any error.
            configuration = recv[9 + idEMVKernel];
            return rc;
        }
        /// <summary>
        /// Sets the terminal major configuration with command bytes DF 76 and a one-byte payload.
        /// </summary>
        public static RETURN_CODE emv_setTerminalMajorConfiguration(int configuration)
        {
            // The range check keeps the cast to byte from wrapping: 256 would become 0 and -1
            // would become 255.
            if (configuration < 0 || configuration > 255)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] data = new byte[1] { (byte)configuration };
            byte[] recv = data;
            byte[] senddata = new byte[0];
            // The one-byte array is the payload of the frame; the length check that follows
            // expects at least eight bytes once it is wrapped.
            senddata = Common.grsiP2Command(0xDF, 0x76, recv);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            // Unlike its neighbours, this check has no length guard before indexing, so it relies
            // on the five-byte check above and on the transport for a long enough reply.
            if (recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        static RETURN_CODE emv_removeAllCRLIDG()
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 6)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// The CRL entry must be seven or eight bytes long; null is reported as bad data before its
        /// length is checked.
        /// </summary>
        static RETURN_CODE emv_removeCRLIDG(byte[] crl)
        {
            if (crl == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (crl.Length != 7 && crl.Length != 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// The exception entry must be exactly six bytes; null is bad data.
        /// </summary>
        public static RETURN_CODE emv_setException(byte[] exception)
        {
            if (exception == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (exception.Length != 6)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 11)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Checks the entry the same way as emv_setException: exactly six bytes, with null reported
        /// as bad data.
        /// </summary>
        public static RETURN_CODE emv_removeException(byte[] exception)
        {
            if (exception == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (exception.Length != 6)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 11)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        public static RETURN_CODE emv_removeAllExceptions()
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// The CRL entry must be exactly eleven bytes; null is bad data.
        /// </summary>
        static RETURN_CODE emv_setCRLIDG(byte[] crl)
        {
            if (crl == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (crl.Length != 11)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 14)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        public static RETURN_CODE emv_retrieveExceptionList(ref byte[] list)
        {
            byte[] recv = new byte[6] { 0x00, 0xFA, 0x00, 0x00, 0x00, 0x00 };
            byte[] senddata = new byte[0];
            if (senddata.Length < 6)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            if (recv[3] != 0)
                return Common.getIDGError(recv[4], recv[5]);
            if (recv.Length > 6 + idEMVKernel)
            {
                list = new byte[recv.Length - (7 + idEMVKernel)];
                Array.Copy(recv, 8 + idEMVKernel, list, 0, list.Length);
            }
            return rc;
        }
        static RETURN_CODE emv_retrieveCRLListIDG(ref byte[] record)
        {
            byte[] recv = new byte[6] { 0x00, 0xFA, 0x00, 0x00, 0x00, 0x00 };
            byte[] senddata = new byte[0];
            if (senddata.Length < 6)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            if (recv.Length > 6 + idEMVKernel)
            {
                record = new byte[recv.Length - (7 + idEMVKernel)];
                Array.Copy(recv, 8 + idEMVKernel, record, 0, record.Length);
            }
            return rc;
        }
        public static RETURN_CODE emv_getTransactionLogRecord(ref byte[] record, ref int remaining)
        {
            byte[] recv = new byte[6] { 0x00, 0xFA, 0x4B, 0x00, 0x00, 0x00 };
            byte[] senddata = new byte[0];
            if (senddata.Length < 6)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            remaining = 0;
            if (recv.Length > 8 + idEMVKernel)
            {
                record = new byte[recv.Length - 9];
                Array.Copy(recv, 10 + idEMVKernel, record, 0, record.Length);
                remaining = recv[11 + idEMVKernel] + recv[10 + idEMVKernel] * 256 + recv[9 + idEMVKernel] * 256 * 256 + recv[8 + idEMVKernel] * 256 * 256 * 256;
            }
            return rc;
        }
        public static RETURN_CODE emv_getCRLStatus(ref byte[] status)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            status = new byte[recv.Length - (8 + idEMVKernel)];
            Array.Copy(recv, 9 + idEMVKernel, status, 0, status.Length);
            return rc;
        }
        public static RETURN_CODE emv_getTransactionLogStatus(ref byte[] status)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            status = new byte[recv.Length - (8 + idEMVKernel)];
            Array.Copy(recv, 9 + idEMVKernel, status, 0, status.Length);
            return rc;
        }
        public static RETURN_CODE emv_getExemptionLogStatus(ref byte[] status)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            status = new byte[recv.Length - (8 + idEMVKernel)];
            Array.Copy(recv, 9 + idEMVKernel, status, 0, status.Length);
            return rc;
        }
        public static RETURN_CODE emv_clearTransactionLog()
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv[5] != 0)
            {
                if (recv.Length == 5 || recv.Length == 6 || recv.Length == 7)
                    if (recv[2] == 0)
                        return (RETURN_CODE)((recv[3] << 8) + recv[4]);
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            }
            return rc;
        }
        /// <summary>
        /// Stores terminal-level EMV tags with command bytes DF 7B. The TLV is parsed first, and
        /// null or tagless input is refused before anything is sent.
        /// </summary>
        public static RETURN_CODE emv_setTerminalData(byte[] tlv)
        {
            if (tlv == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (tlv.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            Dictionary<string, string> dictionary = Common.processTLVUnencrypted(tlv, false);
            if (dictionary == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (dictionary.Count == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            // The payload is the tag count as two hex digits, FF, and then the raw TLV. Five tags
            // give the text "05FF" followed by the TLV hex.
            senddata = Common.grsiP2Command(0xDF, 0x7B, Common.getByteArray(dictionary.Count.ToString("X2") + "FF" + Common.getHexStringFromBytes(tlv)));
            if (senddata.Length < 7)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// The key record must be at least ten bytes; null is bad data.
        /// </summary>
        static RETURN_CODE emv_setCAPKIDG(byte[] key)
        {
            if (key == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (key.Length < 10)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 11 + key.Length)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Loads one CAPK record with command bytes DF 73. The key goes to hex text and back to
        /// bytes, so the payload has the same bytes as key.
        /// </summary>
        public static RETURN_CODE emv_setCAPK(byte[] key)
        {
            if (key == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (key.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x73, Common.getByteArray(Common.getHexStringFromBytes(key)));
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Loads a CRL block with command bytes DF 74, with a two-byte length in front of the list.
        /// </summary>
        public static RETURN_CODE emv_setCRL(byte[] list)
        {
            if (list == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (list.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            int size = list.Length;
            // The length goes out low byte first. A 300-byte list (0x012C) gives size1 = 0x2C and
            // size2 = 0x01, so the payload starts "2C01".
            int size1 = size & 0xFF;
            int size2 = size >> 8 & 0xFF;
            // Both length bytes are masked to 0..255, so a list of 65536 bytes or more has its
            // length wrap while all of its bytes are still sent.
            senddata = Common.grsiP2Command(0xDF, 0x74, Common.getByteArray(size1.ToString("X2") + size2.ToString("X2") + Common.getHexStringFromBytes(list)));
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            return rc;
        }
        /// <summary>
        /// Refuses both a null and an empty AID with the bad-parameter code, where the other
        /// application-data methods report null as bad data.
        /// </summary>
        static RETURN_CODE emv_retrieveApplicationDataVP8800(byte[] AID, ref byte[] tlv)
        {
            if (AID == null || AID.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = Common.getByteArray("DF7A" + Common.getHexStringFromBytes(AID) + "FFFF");
            recv[2] = (byte)AID.Length;
            byte[] senddata = new byte[0];
            if (senddata.Length < 10)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, 5000, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            tlv = new byte[recv.Length - (8 + idEMVKernel)];
            Array.Copy(recv, 9 + idEMVKernel, tlv, 0, tlv.Length);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
        }
        /// <summary>
        /// Reads the application data stored for one AID with command bytes DF 7A, sending the AID
        /// unchanged and returning the stored TLV bytes.
        /// </summary>
        public static RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            if (AID == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (AID.Length == 0)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x7A, AID);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            // The TLV length is the big-endian value in the two bytes after the status byte, minus
            // 5. With offset 1, bytes 10 = 0x00 and 11 = 0x40 give 64 - 5 = 59 bytes, copied from
            // index 12.
            tlv = new byte[(((recv[9 + idEMVKernel]) * 256) + recv[10 + idEMVKernel]) - 5];
            Array.Copy(recv, 11 + idEMVKernel, tlv, 0, tlv.Length);
            return rc;
        }
        /// <summary>
        /// The CAPK identifier must be exactly five bytes; null is bad data.
        /// </summary>
        static RETURN_CODE emv_retrieveCAPKIDG(byte[] capk, ref byte[] key)
        {
            if (capk == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (capk.Length != 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            key = new byte[recv.Length - (8 + idEMVKernel)];
            Array.Copy(recv, 9 + idEMVKernel, key, 0, key.Length);
            byte tmp = key[5];
            key[3] = key[6];
            key[6] = tmp;
            return rc;
        }
        /// <summary>
        /// Reads one CAPK record with command bytes DF 79, sending the five-byte identifier
        /// unchanged. Null is bad data and any other length a bad parameter.
        /// </summary>
        public static RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            if (capk == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (capk.Length != 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x79, capk);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            key = new byte[recv.Length - (8 + idEMVKernel)];
            Array.Copy(recv, 9 + idEMVKernel, key, 0, key.Length);
            return rc;
        }
        /// <summary>
        /// The RID must be exactly five bytes; null is bad data.
        /// </summary>
        static RETURN_CODE ctls_retrieveCAPKRIDIndexes(byte[] RID, ref byte[] indexes)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (RID == null)
                return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
            if (RID.Length != 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            if (senddata.Length < 11)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            if (recv[3] != 0)
                return Common.getIDGError(recv[4], recv[5]);
            indexes = new byte[(((recv[9 + idEMVKernel]) * 256) + recv[10 + idEMVKernel]) - 8];
            if (recv.Length > 11 + idEMVKernel)
            {
                for (int i = 11; i < indexes.Length; i += 1)
                    indexes[i] = recv[i + 11 + idEMVKernel + 2];
            }
            else
                indexes = new byte[3];
            return rc;
        }
        static RETURN_CODE ctls_retrieveCAPKRIDList(ref byte[] keys)
        {
            byte[] recv = new byte[8] { 0x00, 0xDF, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] senddata = new byte[0];
            if (senddata.Length < 9)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            keys = new byte[recv.Length - 9];
            Array.Copy(recv, 10 + idEMVKernel, keys, 0, keys.Length);
            return rc;
        }
        /// <summary>
        /// Builds a flat list of six-byte CAPK entries, each a five-byte RID followed by one index.
        /// It first fetches the RID list, then queries each RID's indexes in turn and stops at the
        /// first failure.
        /// </summary>
        static RETURN_CODE emv_retrieveCAPKListIDG(ref byte[] keys)
        {
            byte[] recv = new byte[0];
            byte[] idgListKeys = new byte[0];
            RETURN_CODE rc = ctls_retrieveCAPKRIDList(ref recv);
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            // The RID list is read as back-to-back five-byte RIDs, and the loop below steps
            // through it five bytes at a time.
            int numRids = recv.Count() / 5;
            byte[] tmp = new byte[1024];
            int tmpIdx = 0;
            for (int i = 0; i < recv.Length; i += 5)
            {
                byte[] rid = { recv[i], recv[i + 1], recv[i + 2], recv[i + 3], recv[i + 4] };
                byte[] indexes = null;
                // Waits between successive per-RID requests, through Common.pause, before each
                // index query.
                Common.pause(1);
                rc = ctls_retrieveCAPKRIDIndexes(rid, ref indexes);
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
                // The indexes come in three-byte steps, and only the first byte of each step is
                // kept, written after a copy of the RID. Two steps for one RID therefore add
                // twelve bytes.
                for (int k = 0; k < indexes.Length; k += 3)
                {
                    tmp[tmpIdx++] = rid[0];
                    tmp[tmpIdx++] = rid[1];
                    tmp[tmpIdx++] = rid[2];
                    tmp[tmpIdx++] = rid[3];
                    tmp[tmpIdx++] = rid[4];
                    tmp[tmpIdx++] = indexes[k];
                }
            }
            // Only the tmpIdx bytes actually written are copied out, so keys has no unused tail.
            keys = new byte[tmpIdx];
            for (int i = 0; i < keys.Length; i += 1)
                keys[i] = tmp[i];
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
        }
        /// <summary>
        /// Lists the CAPKs on the reader with command bytes DF 7A and no payload; keys is assigned
        /// only after the status checks pass.
        /// </summary>
        public static RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x7A);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            keys = new byte[recv.Length - (8 + idEMVKernel)];
            Array.Copy(recv, 9 + idEMVKernel, keys, 0, keys.Length);
            return rc;
        }
        /// <summary>
        /// Reads the CRL list with command bytes DF 7B and no payload.
        /// </summary>
        public static RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x7B);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            // The list length is the two bytes after the status byte, high byte first, minus 5.
            // With offset 0, bytes 9 = 0x00 and 10 = 0x10 give 16 - 5 = 11 bytes, copied from
            // index 11.
            list = new byte[((recv[9 + idEMVKernel]) * 256) + recv[10 + idEMVKernel] - 5];
            Array.Copy(recv, 11 + idEMVKernel, list, 0, list.Length);
            return rc;
        }
        /// <summary>
        /// Reads the terminal-level TLV data with command bytes DF 77 and no payload; tlv is
        /// assigned only after the status checks pass.
        /// </summary>
        public static RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            senddata = Common.grsiP2Command(0xDF, 0x77);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc;
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            if (recv.Length == 5)
                return RETURN_CODE.RETURN_CODE_FAIL_NE;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            if (recv != null && recv.Length > 3 && recv[7 + idEMVKernel] != 0)
                return Common.getIDGError(recv[2], recv[7 + idEMVKernel]);
            tlv = new byte[recv.Length - (8 + idEMVKernel)];
            Array.Copy(recv, 9 + idEMVKernel, tlv, 0, tlv.Length);
            return rc;
        }
        /// <summary>
        /// Checks the cardholder-verification result before continuing: result must be 0 or 1, and
        /// a PIN block, when one is given, must be exactly eight bytes.
        /// </summary>
        public static RETURN_CODE emv_continueTransactionForCV(int result, byte[] pinblock)
        {
            if (result < 0 || result > 1)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            // The first check applies only to result 0, and the check inside the block below
            // applies the same eight-byte rule whatever the result. A null or empty PIN block is
            // allowed and sends only the result byte.
            if (result == 0 && pinblock != null && pinblock.Length != 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            byte[] recv = new byte[0];
            byte[] data = new byte[1] { (byte)result };
            if (pinblock != null && pinblock.Length != 0)
            {
                if (pinblock.Length != 8) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
                // With a PIN block the data becomes nine bytes: the result byte followed by the
                // eight PIN bytes in order.
                data = new byte[9];
                data[0] = (byte)result;
                data[1] = pinblock[0];
                data[2] = pinblock[1];
                data[3] = pinblock[2];
                data[4] = pinblock[3];
                data[5] = pinblock[4];
                data[6] = pinblock[5];
                data[7] = pinblock[6];
                data[8] = pinblock[7];
            }
            if (recv.Length < 5)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            RETURN_CODE rc = RETURN_CODE.RETURN_CODE_NO_RESPONSE_NE;
            if (recv.Length < 6)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            rc = IDTechComm.sendCommand(recv, ref data, false, 5000, "");
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE)
            {
                if (data != null)
                {
                    VP3300_parse.IDTech_parse.processReceivedData(IDT_DEVICE_Types.UNIPAY_I, data);
                    Array.Clear(data, 0, data.Length);
                }
                if (data != null)
                    if (IDT_Device.clearArrays)
                        Array.Clear(data, 0, data.Length);
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            }
            if (rc == RETURN_CODE.RETURN_CODE_NO_RESPONSE_NE)
                rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            int idEMVKernel = (data.Length > 3) && (data[2] == 0x00 || data[2] == 0xFF) ? 1 : 0;
            if (data != null && data.Length > 3 && data[7 + idEMVKernel] != 0)
                return Common.getIDGError(data[2], data[7 + idEMVKernel]);
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE) return rc;
            IDTechComm idcomm = IDTechComm.currentComm("");
            if (idcomm != null)
                idcomm.emvEvent = false;
            return rc;
        }
        /// <summary>
        /// Starts an EMV transaction with command bytes DF 46. Both amounts must lie from 0 to
        /// 99999999.99 and the timeout from 0 to 60. The amounts become EMV tags 9F02 and 9F03 and
        /// the transaction type becomes tag 9C, unless the caller already supplies those tags.
        /// </summary>
        public static RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            if (amount < 0 || amount > 99999999.99)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            if (amtOther < 0 || amtOther > 99999999.99)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            // The fast-EMV choice is handed to IDTechComm before any validation, so it stays set
            // even when this call later fails.
            IDTechComm.setFastEMV(isFastEMV, "");
            IDTechComm idcomm = IDTechComm.currentComm("");
            // emvEvent is raised on the current comm before the timeout check, so every early exit
            // below has to lower it again.
            if (idcomm != null)
                idcomm.emvEvent = true;
            RETURN_CODE rc;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            // The listen timeout is the transaction timeout plus five seconds, in milliseconds: a
            // 30-second timeout gives 35000.
            IDTechComm.setListenTimeout(((timeout + 5) * 1000), "");
            // The force-online flag and the timeout are stored on IDT_Device, where
            // emv_authenticateTransaction reads them back, so this call has to come before
            // authentication.
            IDT_Device._forceOnline = forceOnline;
            IDT_Device._timeout = timeout;
            // The first payload byte is "00" when fallback is allowed and "FF" when it is not.
            String allowFallback = (IDT_Device._allowFallback ? "00" : "FF");
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
            if (comm != null)
                comm.processingEMV = true;
            String sTimeout = Common.getTimeout(timeout);
            String sFTimeout = Common.getTimeout(timeout);
            // A null tag list is treated as empty, so the dictionary below holds only the tags
            // this method adds.
            if (tags == null) tags = new byte[0];
            Dictionary<string, string> dictionary = Common.processTLVUnencrypted(tags, false);
            char[] delimiter = { '.' };
            string val;
            // Builds tag 9F02 as twelve decimal digits with exponent implied fraction digits. For
            // amount 12.5 and exponent 2, "12.5" splits into "12" and "5", the fraction becomes
            // "50", and the result is "000000001250". Extra fraction digits are cut off, not
            // rounded.
            if (!dictionary.TryGetValue("9F02", out val))
            {
                var amountParts = amount.ToString().Split(delimiter);
                char[] fractionPart = new char[] { };
                if (amountParts.Length == 2) fractionPart = amountParts[1].ToCharArray();
                var fractionDigits = new char[exponent];
                for (int i = 0; i < exponent; i += 1) fractionDigits[i] = '0';
                var wholePart = amountParts[0].ToCharArray();
                int fractionCount = fractionDigits.Length < fractionPart.Length ? fractionDigits.Length : fractionPart.Length;
                for (int i = 0; i < fractionCount; i += 1) fractionDigits[i] = fractionPart[i];
                var amountDigits = new char[12];
                for (int i = 0; i < amountDigits.Length; i += 1) amountDigits[i] = '0';
                // The whole part is right-aligned against the fraction digits, and every position
                // to its left stays '0'. The whole-part digits plus exponent must not exceed 12,
                // or the start index goes negative.
                for (int i = 0; i < wholePart.Length; i += 1) amountDigits[12 - (wholePart.Length + fractionDigits.Length) + i] = wholePart[i];
                for (int i = 0; i < fractionDigits.Length; i += 1) amountDigits[12 - (fractionDigits.Length) + i] = fractionDigits[i];
                dictionary.Add("9F02", new String(amountDigits));
            }
            // Builds tag 9F03 from amtOther the same way; for amtOther 0 and exponent 2 the value
            // is "000000000000".
            if (!dictionary.TryGetValue("9F03", out val))
            {
                var amountParts = amtOther.ToString().Split(delimiter);
                char[] fractionPart = new char[] { };
                if (amountParts.Length == 2) fractionPart = amountParts[1].ToCharArray();
                var fractionDigits = new char[exponent];
                for (int i = 0; i < exponent; i += 1) fractionDigits[i] = '0';
                var wholePart = amountParts[0].ToCharArray();
                int fractionCount = fractionDigits.Length < fractionPart.Length ? fractionDigits.Length : fractionPart.Length;
                for (int i = 0; i < fractionCount; i += 1) fractionDigits[i] = fractionPart[i];
                var amountDigits = new char[12];
                for (int i = 0; i < amountDigits.Length; i += 1) amountDigits[i] = '0';
                for (int i = 0; i < wholePart.Length; i += 1) amountDigits[12 - (wholePart.Length + fractionDigits.Length) + i] = wholePart[i];
                for (int i = 0; i < fractionDigits.Length; i += 1) amountDigits[12 - (fractionDigits.Length) + i] = fractionDigits[i];
                dictionary.Add("9F03", new String(amountDigits));
            }
            // Tag 9C is the transaction type as two hex digits, so type 0 gives "00" and type 32
            // gives "20".
            if (!dictionary.TryGetValue("9C", out val))
            {
                dictionary.Add("9C", type.ToString("X2"));
            }
            byte[] Tags = Common.encodeTags(dictionary);
            // An out-of-range timeout undoes the flags set above and resumes listening before
            // returning, so the comm is not left marked as processing.
            if (timeout < 0 || timeout > 60)
            {
                if (comm != null)
                    comm.processingEMV = false;
                Profile.resumeListen(idcomm);
                if (idcomm != null)
                    idcomm.emvEvent = false;
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            }
            // The payload is the fallback byte, two timeout values from Common.getTimeout and then
            // the re-encoded tags. Caller tags and added tags go out together, in the order that
            // encodeTags gives them.
            senddata = Common.grsiP2Command(0xDF, 0x46, Common.getByteArray(allowFallback + sTimeout + sFTimeout + Common.getHexStringFromBytes(Common.encodeTags(dictionary))));
            if (senddata.Length < 17)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            // The transport is told to wait for additional data before the send, so it keeps
            // reading after the first reply.
            IDTechComm.waitForAdditionalData(true, "");
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            // A transport failure clears processingEMV, resumes listening and lowers emvEvent,
            // then passes the transport code back.
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE)
            {
                if (comm != null)
                    comm.processingEMV = false;
                Profile.resumeListen(idcomm);
                if (idcomm != null)
                    idcomm.emvEvent = false;
                return rc;
            }
            emvStart = DateTime.Now;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            // The reply is accepted when its first byte, after the offset, is zero or its second
            // byte is 0x80. Otherwise the transaction is cancelled and the second byte is returned
            // as 0x2000 plus that byte, so 0x0A becomes 0x200A.
            if (recv[idEMVKernel] == 0 || recv[1 + idEMVKernel] == 0x80)
                rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            else
            {
                if (idcomm != null) idcomm.emvEvent = false;
                RETURN_CODE _rc = emv_cancelTransaction();
                return (RETURN_CODE)(recv[1 + idEMVKernel] + 0x2000);
            }
            // On success only emvEvent is lowered; processingEMV stays set for the rest of the
            // transaction.
            if (idcomm != null)
                idcomm.emvEvent = false;
            return rc;
        }
        /// <summary>
        /// Starts a transaction from caller tags alone with command bytes DF 5F. It uses the same
        /// flags, timeout rules, payload layout and reply check as emv_startTransaction, but adds
        /// no amount or type tags.
        /// </summary>
        public static RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
        {
            IDTechComm.setFastEMV(isFastEMV, "");
            IDTechComm idcomm = IDTechComm.currentComm("");
            if (idcomm != null)
                idcomm.emvEvent = true;
            RETURN_CODE rc;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            // The timeout plus five seconds becomes the listen timeout in milliseconds, as in
            // emv_startTransaction, and the timeout and force-online flag are stored for
            // emv_authenticateTransaction to read back.
            IDTechComm.setListenTimeout(((timeout + 5) * 1000), "");
            IDT_Device._forceOnline = forceOnline;
            IDT_Device._timeout = timeout;
            String allowFallback = (IDT_Device._allowFallback ? "00" : "FF");
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
            if (comm != null)
                comm.processingEMV = true;
            String sTimeout = Common.getTimeout(timeout);
            String sFTimeout = Common.getTimeout(timeout);
            if (tags == null) tags = new byte[0];
            Dictionary<string, string> dictionary = Common.processTLVUnencrypted(tags, false);
            char[] delimiter = { '.' };
            byte[] Tags = Common.encodeTags(dictionary);
            // As in emv_startTransaction, the flags are set before this check, so the exit path
            // clears processingEMV and emvEvent and resumes listening.
            if (timeout < 0 || timeout > 60)
            {
                if (comm != null)
                    comm.processingEMV = false;
                Profile.resumeListen(idcomm);
                if (idcomm != null)
                    idcomm.emvEvent = false;
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            }
            senddata = Common.grsiP2Command(0xDF, 0x5F, Common.getByteArray(allowFallback + sTimeout + sFTimeout + Common.getHexStringFromBytes(Common.encodeTags(dictionary))));
            if (senddata.Length < 17)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            IDTechComm.waitForAdditionalData(true, "");
            rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE)
            {
                if (comm != null)
                    comm.processingEMV = false;
                Profile.resumeListen(idcomm);
                if (idcomm != null)
                    idcomm.emvEvent = false;
                return rc;
            }
            emvStart = DateTime.Now;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            // Zero in the first reply byte or 0x80 in the second means accepted; any other reply
            // cancels the transaction and returns 0x2000 plus the second byte.
            if (recv[idEMVKernel] == 0 || recv[1 + idEMVKernel] == 0x80)
                rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            else
            {
                if (idcomm != null) idcomm.emvEvent = false;
                RETURN_CODE _rc = emv_cancelTransaction();
                return (RETURN_CODE)(recv[1 + idEMVKernel] + 0x2000);
            }
            if (idcomm != null)
                idcomm.emvEvent = false;
            return rc;
        }
        /// <summary>
        /// Answers a reader display prompt. It expects Profile.getComm to return a comm for the
        /// current device type and connection, since that comm is used directly.
        /// </summary>
        public static RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            IDTechComm comm = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "");
            // The queued mode sends no command frame; it writes the comm's own response packet,
            // reports it through the data-sent callback and resumes EMV listening.
            if (type == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_CPP_QUEUED)
            {
                comm.writeARResponsePacket();
                IDT_Device.sendDataSentCallback(comm.getDeviceType(), Common.getByteArray("SENT"), comm.IP);
                comm.resumeEMVListen();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            }
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            StringBuilder strBuilder = new StringBuilder();
            // The selection and the enum value of the mode each become two hex digits.
            String sSelection = selection.ToString("X2");
            String sMode = ((int)type).ToString("X2");
            // Direct mode sends only the mode byte with command bytes DF 14. Every other mode
            // sends the mode, FF and the selection byte with DF 15, so mode 0x02 with selection
            // 0x03 gives the payload 02 FF 03.
            if (type == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_DIRECT)
                strBuilder.Append("0083" + sMode);
            else
                strBuilder.Append("0084" + sMode + "FF" + sSelection);
            if (type == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_DIRECT)
                senddata = Common.grsiP2Command(0xDF, 0x14, Common.getByteArray(sMode));
            else
                senddata = Common.grsiP2Command(0xDF, 0x15, Common.getByteArray(sMode + "FF" + sSelection));
            if (senddata.Length < 6)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            // When the comm can inject the frame into the running EMV session, that is the whole
            // answer, and no pause or direct write happens.
            if (comm.injectEMVCommand(senddata))
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            // Otherwise listening is paused around a raw write, so the reply to the write is not
            // taken as an EMV event, and then resumed.
            bool pause = comm.pauseEMVListen();
            uint length = comm.usb_com_Write(senddata);
            IDT_Device.sendDataSentCallback(comm.getDeviceType(), senddata, comm.IP);
            comm.resumeEMVListen();
            // This path returns success without reading any reply, so it reports only that the
            // frame was written.
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
        }
        /// <summary>
        /// Answers a reader PIN prompt with command bytes DF 20. A PIN is required in every mode
        /// except entered-bypass; a null PIN is bad data and an empty one a bad parameter.
        /// </summary>
        public static RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            if (type != EMV_PIN_MODE.EMV_PIN_MODE_ENTERED_BYPASS)
            {
                if (PIN == null)
                    return RETURN_CODE.RETURN_CODE_BAD_DATA_ERROR_NE;
                if (PIN.Length == 0)
                    return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            }
            StringBuilder strBuilder = new StringBuilder();
            int len = 2;
            int pinmode = (int)type;
            if (type == EMV_PIN_MODE.EMV_PIN_MODE_ENTERED_BYPASS)
                strBuilder.Append("008E");
            else if (type == EMV_PIN_MODE.EMV_PIN_MODE_PLAINTEXT_CAPTURE || type == EMV_PIN_MODE.EMV_PIN_MODE_ENCRYPTED_CAPTURE || type == EMV_PIN_MODE.EMV_PIN_MODE_ENCRYPTED_COLLECTION_V3)
            {
                len = 22 + PIN.Length;
                strBuilder.Append(len.ToString("X2") + "FF");
                strBuilder.Append(pinmode.ToString("X2"));
                strBuilder.Append("FF");
                len = PIN.Length;
                strBuilder.Append(len.ToString("X2") + "FF" + Common.getHexStringFromBytes(PIN));
            }
            else
            {
                len = 23 + KSN.Length + 1 + PIN.Length;
                strBuilder.Append(len.ToString("X2") + "FF");
                strBuilder.Append(pinmode.ToString("X2"));
                len = KSN.Length;
                strBuilder.Append(len.ToString("X2") + "FF" + Common.getHexStringFromBytes(KSN));
                len = PIN.Length;
                strBuilder.Append(len.ToString("X2") + "FF" + Common.getHexStringFromBytes(PIN));
            }
            // This frame is overwritten before it is sent.
            senddata = Common.getByteArray("008E" + strBuilder.ToString());
            strBuilder = new StringBuilder();
            // The payload sent starts with the mode as two hex digits. In bypass mode that byte is
            // the whole payload.
            strBuilder.Append(pinmode.ToString("X2"));
            if (type != EMV_PIN_MODE.EMV_PIN_MODE_ENTERED_BYPASS)
            {
                // Without a KSN only FF is written where the KSN element would go. With a 10-byte
                // KSN the element is "0AFF" and 20 hex digits.
                if (KSN == null)
                    strBuilder.Append("FF");
                else if (KSN.Length == 0)
                    strBuilder.Append("FF");
                else
                {
                    len = KSN.Length;
                    strBuilder.Append(len.ToString("X2") + "FF" + Common.getHexStringFromBytes(KSN));
                }
                // The PIN element follows as a length byte, FF and the PIN bytes; an 8-byte PIN
                // adds "08FF" and 16 hex digits.
                len = PIN.Length;
                strBuilder.Append(len.ToString("X2") + "FF" + Common.getHexStringFromBytes(PIN));
            }
            senddata = Common.getByteArray(strBuilder.ToString());
            // The finished payload is wrapped as a DF 20 frame and must come back at least eight
            // bytes long.
            senddata = Common.grsiP2Command(0xDF, 0x20, senddata);
            if (senddata.Length < 8)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            IDTechComm comm = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "");
            if (comm != null)
            {
                // As with the display answer, an injected frame ends the call; otherwise the frame
                // is written directly between a pause and a resume of listening.
                if (comm.injectEMVCommand(senddata))
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            }
            bool pause = comm.pauseEMVListen();
            comm.usb_com_Write(senddata);
            IDT_Device.sendDataSentCallback(comm.getDeviceType(), senddata, comm.IP);
            comm.resumeEMVListen();
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
        }
        /// <summary>
        /// Answers a reader prompt for magnetic-stripe data with command bytes DF 21. MSR must not
        /// be null, because its length is read first.
        /// </summary>
        public static RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            StringBuilder strBuilder = new StringBuilder();
            int len = MSR.Length;
            // lenMSB holds the low byte and lenLSB the high byte, and they are appended in that
            // order, so the length goes out low byte first: 300 bytes give "2C01".
            byte lenLSB = (byte)((len >> 8) & 0xFF);
            byte lenMSB = (byte)(len & 0xFF);
            strBuilder.Append(lenMSB.ToString("X2"));
            strBuilder.Append(lenLSB.ToString("X2"));
            strBuilder.Append(Common.getHexStringFromBytes(MSR));
            // The payload is 00 8F, the two length bytes and the MSR bytes, and it is wrapped as a
            // DF 21 frame.
            byte[] cmd = Common.getByteArray("008F" + strBuilder.ToString());
            senddata = Common.grsiP2Command(0xDF, 0x21, cmd);
            if (senddata.Length < 7)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            IDTechComm comm = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "");
            if (comm != null)
            {
                if (comm.injectEMVCommand(senddata))
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            }
            // When the frame cannot be injected it is sent as a normal command, and its reply is
            // fed back into the comm's parser as though it were an unsolicited event.
            RETURN_CODE rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE)
                return rc;
            rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            byte[] cmd2 = Common.makeCommand(recv);
            // When the rebuilt reply has more than three bytes and byte 1 is 0x83, byte 2 is set
            // to 0x3E before parsing.
            if (cmd2.Length > 3 && cmd2[1] == 0x83)
                cmd2[2] = 0x3E;
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").parseData(cmd2);
            // The EMV callback parser is then given the two bytes 00 8F; its result does not
            // change the return code, which is success once the send has worked.
            bool success = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").parserEMVCallback(Common.getByteArray("008F"));
            return rc;
        }
        /// <summary>
        /// Sends the authentication step with command bytes DF 56. It reuses the timeout and
        /// force-online flag stored by emv_startTransaction or emv_activateTransaction, so one of
        /// them must have run first.
        /// </summary>
        public static RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            // With auto-authentication on and stored tags present, the caller's TLV is replaced by
            // a copy of the stored tags and the argument is ignored.
            if (IDT_Device._autoAuthenticate)
                if (IDT_Device._autoAuthenticateTags != null) { updatedTLV = new byte[IDT_Device._autoAuthenticateTags.Length]; Array.Copy(IDT_Device._autoAuthenticateTags, updatedTLV, updatedTLV.Length); }
            IDTechComm idcomm = IDTechComm.currentComm("");
            if (idcomm != null)
                idcomm.emvEvent = true;
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
            if (comm != null)
                comm.processingEMV = true;
            if (updatedTLV == null) updatedTLV = new byte[0];
            IDTechComm.waitForAdditionalData(true, "");
            // The first payload byte here comes from the stored force-online flag, "00" when it is
            // set and "FF" when it is not, and the stored timeout follows it.
            String allowFallback = (IDT_Device._forceOnline ? "00" : "FF");
            String sTimeout = Common.getTimeout(IDT_Device._timeout);
            Common.getByteArray(allowFallback + sTimeout + Common.getHexStringFromBytes(updatedTLV));
            senddata = Common.grsiP2Command(0xDF, 0x56, Common.getByteArray(allowFallback + sTimeout + Common.getHexStringFromBytes(updatedTLV)));
            // When a USB HID comm for this device type exists and reports isAlternate 1, FF FF is
            // appended to the TLV and the frame is rebuilt with the longer payload.
            if (Profile.getComm(IDT_DEVICE_Types.UNIPAY_VP3300, DEVICE_INTERFACE_Types.IDT_DEVICE_USB_HID, "") != null)
                if (Profile.getComm(IDT_DEVICE_Types.UNIPAY_VP3300, DEVICE_INTERFACE_Types.IDT_DEVICE_USB_HID, "").isAlternate == 1)
                {
                    updatedTLV = Common.getByteArray(Common.getHexStringFromBytes(updatedTLV) + "FFFF");
                    senddata = Common.grsiP2Command(0xDF, 0x56, Common.getByteArray(allowFallback + sTimeout + Common.getHexStringFromBytes(updatedTLV)));
                }
            if (senddata.Length < 17)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            // EMV listening is paused on the current comm before the send, so the synchronous
            // reply is read by sendCommand.
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").pauseEMVListen();
            IDTechComm.waitForAdditionalData(true, "");
            RETURN_CODE rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            // A transport failure clears processingEMV and resumes listening, but leaves emvEvent
            // as it was.
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE)
            {
                if (comm != null)
                    comm.processingEMV = false;
                Profile.resumeListen(idcomm);
                return rc;
            }
            emvStart = DateTime.Now;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            // The same reply rule as at transaction start: zero in the first byte or 0x80 in the
            // second means accepted, and anything else cancels and returns 0x2000 plus the second
            // byte.
            if (recv[idEMVKernel] == 0 || recv[1 + idEMVKernel] == 0x80)
                rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            else
            {
                RETURN_CODE _rc = emv_cancelTransaction();
                return (RETURN_CODE)(recv[1 + idEMVKernel] + 0x2000);
            }
            if (idcomm != null)
                idcomm.emvEvent = false;
            return rc;
        }
        /// <summary>
        /// Cancels through the shared device controller and returns its code; the start, activate,
        /// authenticate and complete methods call this when the reader rejects a command.
        /// </summary>
        public static RETURN_CODE emv_cancelTransaction()
        {
            return IDT_Device.sharedController.device_cancelTransaction();
        }
        /// <summary>
        /// Sends the host's decision to the reader with command bytes DF 42, as the
        /// communication-error flag followed by optional EMV tags. When commError is set, the
        /// authorisation code, issuer data and scripts are all left out.
        /// </summary>
        public static RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            byte[] recv = new byte[0];
            byte[] senddata = new byte[0];
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
            if (comm != null)
                comm.processingEMV = true;
            // The first payload byte is "FF" when the host could not be reached and "00" when it
            // could.
            string sCommError = commError ? "FF" : "00";
            string dTlvScripts = "";
            if (tlvScripts != null && tlvScripts.Length > 0) dTlvScripts = Common.getHexStringFromBytes(tlvScripts);
            string sTlv = "";
            string sAuthCode = "";
            string sIAD = "";
            string sTlvScripts = "";
            if (!commError)
            {
                // The authorisation code goes out as EMV tag 8A with a one-byte length and the
                // issuer authentication data as tag 91, so a code of bytes 01 02 becomes
                // "8A020102". Lengths above 255 would not fit in the two hex digits.
                if (authCode != null) sAuthCode = "8A" + authCode.Length.ToString("X2") + Common.getHexStringFromBytes(authCode);
                if (iad != null) sIAD = "91" + iad.Length.ToString("X2") + Common.getHexStringFromBytes(iad);
                // The scripts are passed as raw TLV bytes with no tag added here.
                if (tlvScripts != null) sTlvScripts = Common.getHexStringFromBytes(tlvScripts);
            }
            // The extra TLV is converted to upper-case hex so that the marker search below matches
            // whatever case the hex conversion produced.
            if (tlv != null) sTlv = Common.getHexStringFromBytes(tlv).ToUpper();
            // When the marker text appears in the hex string, IDT_Device._bypassCompletion is set
            // and every occurrence of the marker is removed before sending.
            if (sTlv.Contains("3232323232"))
            {
                IDT_Device._bypassCompletion = true;
                sTlv = sTlv.Replace("3232323232", "");
            }
            String variable = "1100" + sCommError + sAuthCode + sIAD + sTlvScripts + sTlv;
            Common.getByteArray("1100" + sCommError + sAuthCode + sIAD + sTlvScripts + sTlv);
            int tag1 = 0xDF;
            int tag2 = 0x42;
            // The payload is the error flag, then 8A, 91, the scripts and the extra TLV, in that
            // order.
            senddata = Common.grsiP2Command((byte)tag1, (byte)tag2, Common.getByteArray(sCommError + sAuthCode + sIAD + sTlvScripts + sTlv));
            if (senddata.Length < 17)
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER_ERROR_NE;
            // Listening is paused and the transport told to wait for additional data before the
            // send, as in emv_authenticateTransaction.
            bool pause = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "").pauseEMVListen();
            IDTechComm.waitForAdditionalData(true, "");
            RETURN_CODE rc = IDTechComm.sendCommand(senddata, ref recv, false, "");
            IDTechComm idcomm = IDTechComm.currentComm("");
            // On a transport failure processingEMV is cleared and listening resumed on the current
            // comm, and the transport code is returned.
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE)
            {
                if (comm != null)
                    comm.processingEMV = false;
                Profile.resumeListen(idcomm);
                return rc;
            }
            emvStart = DateTime.Now;
            int idEMVKernel = (recv.Length > 3) && (recv[2] == 0x00 || recv[2] == 0xFF) ? 1 : 0;
            // The reply is accepted on zero in the first byte or 0x80 in the second; otherwise the
            // transaction is cancelled and 0x2000 plus the second byte is returned, and emvEvent
            // is left as it was.
            if (recv[idEMVKernel] == 0 || recv[1 + idEMVKernel] == 0x80)
                rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS_NE;
            else
            {
                emv_cancelTransaction();
                return (RETURN_CODE)(recv[1 + idEMVKernel] + 0x2000);
            }
            if (idcomm != null)
                idcomm.emvEvent = false;
            return rc;
        }
        #endregion
    }
}
