/*
 * Wraps device commands and related HTTP and XML work for a card terminal: most public methods
 * validate their arguments, hand a byte buffer to IDTechComm.sendCommand and turn the reply into a
 * RETURN_CODE. Replies come in two shapes. Short binary replies are accepted by their first byte,
 * or carry a big-endian error code in bytes 3 and 4. Replies that begin 0x6f and 0x04 echo the
 * command byte and report failure through a status byte passed to Common.getIDGError. The
 * key-injection methods move nonces, signatures and key data as length-prefixed byte arrays. The
 * private helpers fetch an access token, post JSON, fake an HTTP error text and parse request XML
 * into static fields that every call shares and overwrites.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using IDTechSDK;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ComponentModel;
using System.Timers;
using System.Net.Security;
using System.IO.Ports;
using System.Security.Cryptography.X509Certificates;

namespace NEO2_ws
{
    /// <summary>
    /// Every member is static, so the settings, the cached token and the parsed request values are
    /// shared by all callers in the process, and each call overwrites what an earlier call left
    /// behind.
    /// </summary>
    class IDTech_ws
    {

        // global settings, will be set by caller when dll is loaded
        private static string kioskLocation = "";
        private static string kioskNumber = "";
        private static string remoteKeyInjectionURL = "";
        private static int connectionTimeout = 30000;
        private static string remoteKeyInjectionDiscoveryURL = "";
        private static Boolean useToken = false;
        private static Boolean useCSS = false;

        /// <summary>
        /// Filled by parseXML2 from an ACCESSTOKEN element. Unlike the x fields, it is not cleared
        /// at the start of a parse, so it keeps its earlier value when a request has no such
        /// element.
        /// </summary>
        private static String token = "";
        private static String key = "";
        private static String application = "";
        private static String applicationProfile = "";

        // token created from CSS License request
        private static string lastAccessToken = "";
        /// <summary>
        /// Set once to the current clock reading when the type is initialized, so it starts out
        /// equal to that moment.
        /// </summary>
        private static System.DateTime TokenExpiration = System.DateTime.Now;

        private static string _lastdatapowertokenerror = "";

        /// <summary>
        /// Holds the access token that tokenURL obtained. Once it is non-empty, tokenURL returns it
        /// without any network call for the rest of the process.
        /// </summary>
        private static string rkiurl = "";
        /// <summary>
        /// Selects how postXMLData sends the Authorization header. When true, the value goes out as
        /// given and Accept is set to JSON. When false, the value is prefixed with "Bearer ".
        /// </summary>
        private static Boolean isRALRINORToken = false;

        /// <summary>
        /// These fields, down to xFile, receive the values parsed by parseXML2. They are reset to
        /// "" or false at the start of every parse, so after a call an element that was absent
        /// reads as empty rather than keeping an older value.
        /// </summary>
        private static string xSource = "";
        private static string xAmount = "";
        private static string xPAN = "";
        private static string xExp = "";
        private static string xTrack2 = "";
        private static string xKSN = "";
        private static string xTranCode = "";
        private static string xMethod = "";
        private static string xCardBrand = "";
        private static string xInvoice = "";
        private static string xMaskedPan = "";
        private static string xMaskedTrack = "";
        private static string xMerchantName = "";
        private static string xKioskLocation = "";
        private static string xKioskNumber = "";
        private static string xSimulate = "";
        private static Boolean xPANError = false;
        private static Boolean xAcctError = false;
        private static string xStage = "";
        private static string xE_Cert = "";
        private static string xS_Cert = "";
        private static string xNonceH = "";
        private static string xSign2 = "";
        private static string xSKT = "";
        private static string xEKS = "";
        private static string xTextResponse = "";
        private static string xNumKeys = "";
        private static string xUseToken = "";
        private static string xCmdStatus = "";
        private static string xFile = "";

        /// <summary>
        /// Reads the product name and file version from the version resource of the assembly file
        /// on disk, and joins them with a single space. String.Format turns a null part into an
        /// empty string.
        /// </summary>
        public static string DLL_Version()
        {
            string productName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            

            return string.Format("{0} {1}", productName, version);
        }

        /// <summary>
        /// Sends a fixed six-byte buffer and judges the reply by its first byte.
        /// </summary>
        public static RETURN_CODE ws_initializeDevice()
        {
            byte[] recv = new byte[0];
            byte[] send = new byte[6];

            if (send.Length < 4)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            // sendCommand fills recv through the ref parameter. Any code greater than DO_SUCCESS
            // counts as a failure and is returned unchanged, so recv is only inspected after a
            // successful exchange.
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            // The reply is accepted only if it has at least two bytes and starts with 0x3f.
            // Otherwise, when the third byte is 0x42 and at least five bytes exist, bytes 3 and 4
            // form a big-endian code. For example, 0x01 and 0x02 give 0x0102 = 258, which is cast
            // to RETURN_CODE.
            if ((recv.Length < 2) ||
                (recv[0] != 0x3f))
            {
                if ((recv.Length >= 5) && (recv[2] == 0x42))
                {
                    return (RETURN_CODE)((recv[3] << 8) + recv[4]);
                }

                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            return retValue;
        }

        /// <summary>
        /// Same exchange pattern as ws_initializeDevice, but with a three-byte buffer. A reply
        /// starting 0x7f is accepted, and a third byte of 0x80 marks a reply that carries an error
        /// code.
        /// </summary>
        public static RETURN_CODE ws_ValidateCertificateTree()
        {
            // send command to perform certificate
            byte[] recv = new byte[0];
            byte[] send = new byte[3];

            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            if ((recv.Length < 2) ||
                (recv[0] != 0x7f))
            {
                if ((recv.Length >= 5) && (recv[2] == 0x80))
                {
                    return (RETURN_CODE)((recv[3] << 8) + recv[4]);
                }

                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            return retValue;
        }

        /// <summary>
        /// A null or empty serial number is rejected before any I/O. A reply starting 0x05 is
        /// accepted, and a third byte of 0x06 marks a reply with a big-endian error code in bytes 3
        /// and 4.
        /// </summary>
        public static RETURN_CODE ws_setSerialNumber(String serialNumber)
        {
            // send command to write serial number.
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            if (serialNumber == null)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }

            if (serialNumber.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            if ((recv.Length < 2) ||
                (recv[0] != 0x05))
            {
                if ((recv.Length >= 5) && (recv[2] == 0x06))
                {
                    return (RETURN_CODE)((recv[3] << 8) + recv[4]);
                }

                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            return retValue;
        }

        /// <summary>
        /// Both the name and the DER text must be non-null and non-empty. The reply is not
        /// examined, so the result is whatever code sendCommand produced.
        /// </summary>
        public static RETURN_CODE ws_loadSSLCert(String name, String dataDER)
        {
            // send command to load an esigener cert
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            if ((name == null) || (dataDER == null))
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if ((name.Length == 0) || (dataDER.Length == 0))
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }

            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            
            return retValue;
        }

        /// <summary>
        /// The name must be non-null and non-empty. As with loading, the returned code comes
        /// straight from sendCommand, without looking at the reply bytes.
        /// </summary>
        public static RETURN_CODE ws_deleteSSLCert(String name)
        {
            // send command to delete an esigener cert
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            if (name == null)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (name.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }

            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            
            return retValue;
        }

        /// <summary>
        /// Same argument checks and result handling as ws_deleteSSLCert.
        /// </summary>
        public static RETURN_CODE ws_revokeSSLCert(String name)
        {
            // send command to revoke an esigener cert
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            if (name == null)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (name.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }

            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            
            return retValue;
        }

        /// <summary>
        /// The result is only the code produced by the buffer-length guard or by sendCommand.
        /// </summary>
        public static RETURN_CODE ws_getCertChainType(ref int type)
        {
            // send command to query the type of cert chain
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            return retValue;
        }

        /// <summary>
        /// All three strings must be non-null and non-empty before the buffer guard and the send
        /// are reached.
        /// </summary>
        public static RETURN_CODE ws_updateRootCertificate(String name, String dataDER, String signature)
        {
            // send command to update a root certificate.
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            if ((name == null) || (dataDER == null) || (signature == null))
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if ((name.Length == 0) || (dataDER.Length == 0) || (signature.Length == 0))
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }

            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }

            return retValue;
        }

        /// <summary>
        /// A null request object is rejected with INVALID_PARAMETER before anything is sent.
        /// </summary>
        public static RETURN_CODE ws_requestCSR(ref RequestCSR csr)
        {
            // send command to generate the CSK and CEK
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            if (csr == null)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }

            return retValue;
        }

        /// <summary>
        /// Expects a reply starting 0x89. A third byte of 0x8A marks a reply with a big-endian
        /// error code in bytes 3 and 4.
        /// </summary>
        public static RETURN_CODE ws_getCSR(ref byte[] encCSR, ref byte[] signCSR)
        {
            // send command to query the CSK and CEK
            byte[] recv = new byte[0];
            byte[] send = new byte[3];

            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            if ((recv.Length < 2) ||
                (recv[0] != 0x89))
            {
                if ((recv.Length >= 5) && (recv[2] == 0x8A))
                {
                    return (RETURN_CODE)((recv[3] << 8) + recv[4]);
                }

                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            // Each length is little-endian, low byte first. For example, recv[5]=0x10 and
            // recv[6]=0x01 give 16 + 256 = 272. The second length is then read from recv[279] and
            // recv[280]. encCSR is copied from offset 9 and signCSR from offset 11 + 272 = 283.
            encCSR = new byte[(recv[5] + recv[6] * 256)];
            signCSR = new byte[(recv[7 + encCSR.Length] + recv[8 + encCSR.Length] * 256)];
            Array.Copy(recv, 9, encCSR, 0, encCSR.Length);
            Array.Copy(recv, 11 + encCSR.Length, signCSR, 0, signCSR.Length);

            return retValue;
        }

        /// <summary>
        /// Builds a payload of two length-prefixed certificates and sends it as sub-command 0x97.
        /// The CEK must be at least 256 bytes and the CSK at least 172 bytes, and null for either
        /// is rejected.
        /// </summary>
        public static RETURN_CODE ws_sendCertificates(byte[] certCEK, byte[] certCSK)
        {
            // send command to inject CEK and CSK
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            if (certCEK == null)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (certCEK.Length < 256)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (certCSK == null)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (certCSK.Length < 172)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            int lenCEK = certCEK.Length;
            int lenCSK = certCSK.Length;
            send = new byte[(4 + lenCEK + lenCSK)];
            // The payload is the two-byte big-endian CEK length, the CEK, the two-byte big-endian
            // CSK length, then the CSK. For example, a 256-byte CEK gives 0x01 0x00, and a
            // 300-byte CSK gives 0x01 0x2C. The total is 4 plus both lengths.
            send[0] = (byte)((lenCEK >> 8) & 0xff);
            send[1] = (byte)((lenCEK) & 0xff);
            Array.Copy(certCEK, 0, send, 2, lenCEK);
            send[2 + lenCEK] = (byte)((lenCSK >> 8) & 0xff);
            send[3 + lenCEK] = (byte)((lenCSK) & 0xff);
            Array.Copy(certCSK, 0, send, 4 + lenCEK, lenCSK);

            // Common.grsiP2Command wraps the payload with command 0xAF and sub-command 0x97. The
            // result is what actually goes to the device.
            send = Common.grsiP2Command(0xAF, 0x97, send);
            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            // recv is indexed directly here, so the reply needs at least three bytes. It must
            // start 0x6f, echo the sub-command 0x97 in byte 1 and carry 0x04 in byte 2.
            if (((recv[0] != 0x6f) || ((recv[2] != 0x04)) || (recv[1] != 0x97)))
            {
                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            // index 3 skips that header. The status check runs only on replies longer than 19
            // bytes. If byte 17 is non-zero, bytes 19 and 20 are passed to Common.getIDGError to
            // produce the returned code.
            int index = 3;
            if ((recv != null) && (recv.Length > 16 + index))
            {
                if (recv[14 + index] > 0)
                {
                    return Common.getIDGError(recv[16 + index], recv[17 + index]);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Sends command 0xAF, sub-command 0x94 with no payload, and checks the reply with the same
        /// header and status rules as ws_sendCertificates.
        /// </summary>
        public static RETURN_CODE ws_getCertificate(ref byte[] certCSK)
        {
            // send command to get CSK
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            send = Common.grsiP2Command(0xAF, 0x94);
            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            if (((recv[0] != 0x6f) || ((recv[2] != 0x04)) || (recv[1] != 0x94)))
            {
                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            int index = 3;
            if ((recv != null) && (recv.Length > 16 + index))
            {
                if (recv[14 + index] > 0)
                {
                    return Common.getIDGError(recv[16 + index], recv[17 + index]);
                }
            }
            // The certificate is everything from offset 23 to the end. For example, a 100-byte
            // reply yields a 77-byte certCSK.
            certCSK = new byte[(recv.Length - (20 + index))];
            Array.Copy(recv, 20 + index, certCSK, 0, certCSK.Length);
            return retValue;
        }

        /// <summary>
        /// The certificate must be non-null and at least 32 bytes. A reply starting 0xaf is
        /// accepted, and a third byte of 0xB0 marks a reply with a big-endian error code.
        /// </summary>
        public static RETURN_CODE ws_sendCertificate(byte[] cert)
        {
            // send command to update CSK
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            if (cert == null)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (cert.Length < 32)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            if (send.Length < 1)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            if ((recv.Length < 2) ||
                (recv[0] != 0xaf))
            {
                if ((recv.Length >= 5) && (recv[2] == 0xB0))
                {
                    return (RETURN_CODE)((recv[3] << 8) + recv[4]);
                }

                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            return retValue;
        }

        /// <summary>
        /// No device or network I/O happens here. It sets the request's errorMessage and returns
        /// RETURN_CODE_NG_CSR_FILE on every call.
        /// </summary>
        public static RETURN_CODE ws_signCSR(ref SigningRequest sign)
        {
            RETURN_CODE retValue = RETURN_CODE.RETURN_CODE_NG_CSR_FILE;
            sign.errorMessage = "Not supported in IDTech http/https API";

            return retValue;
        }

        /// <summary>
        /// Sends nonceH as the payload of command 0xAF, sub-command 0xA1. It then splits the reply
        /// into a certificate, the device nonce, a signature and a key count, each length
        /// little-endian.
        /// </summary>
        public static RETURN_CODE ws_keyRequest(byte[] nonceH, ref int keys, ref byte[] sign1, ref byte[] nonceD)
        {
            byte[] recv = new byte[0];
            byte[] send = new byte[0];
            RETURN_CODE retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (nonceH == null)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }

            send = Common.grsiP2Command(0xAF, 0xA1, nonceH);
            if (send.Length < 1)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            if (((recv[0] != 0x6f) || ((recv[2] != 0x04)) || (recv[1] != 0xA1)))
            {
                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            int index = 3;
            if ((recv != null) && (recv.Length > 16 + index))
            {
                if (recv[14 + index] > 0)
                {
                    return Common.getIDGError(recv[16 + index], recv[17 + index]);
                }
            }
            // data is the reply from offset 23 onward, the same payload start that
            // ws_getCertificate uses.
            byte[] data = new byte[(recv.Length - (20 + index))];
            Array.Copy(recv, 20 + index, data, 0, data.Length);
            int offset = 0;
            // Trace: data[0]=0x20 and data[1]=0 give a 32-byte cert. nonceD's length then comes
            // from data[36] and data[37], and if that is 16, sign1's length comes from data[56]
            // and data[57]. The copies start at data[12] for cert, data[46] (14+32) for nonceD and
            // data[64] (16+32+16) for sign1.
            byte[] cert = new byte[(data[offset + 0] + data[offset + 1] * 256)];
            int len_cert = cert.Length;
            offset = len_cert;
            nonceD = new byte[(data[offset + 4] + data[offset + 5] * 256)];
            int len_nonceD = nonceD.Length;
            offset = len_cert + len_nonceD;
            sign1 = new byte[(data[offset + 8] + data[offset + 9] * 256)];
            Array.Copy(data, 12, cert, 0, cert.Length);
            Array.Copy(data, 14 + cert.Length, nonceD, 0, nonceD.Length);
            Array.Copy(data, 16 + cert.Length + nonceD.Length, sign1, 0, sign1.Length);
            // The key count is the single byte data[18], so it ranges from 0 to 255.
            keys = data[18];
            if (data.Length == 19)
            {
                retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            return retValue;
        }

        /// <summary>
        /// Packs the key-loading answer into one payload for command 0xAF, sub-command 0xA3. None
        /// of the four arrays is checked, so a null argument throws NullReferenceException when the
        /// size is computed.
        /// </summary>
        public static RETURN_CODE ws_keyLoading(int keyRemain, Boolean success, byte[] skt, byte[] ans1, byte[] nonceH, byte[] sign2)
        {
            byte[] recv = new byte[0];
            byte[] send = new byte[0];



            // 15 fixed bytes: seven header bytes plus four two-byte lengths. For example, with skt
            // 16, ans1 32, nonceH 16 and sign2 64 bytes, the buffer is 15 + 128 = 143 bytes.
            byte[] reqData = new byte[15 + skt.Length + ans1.Length + nonceH.Length + sign2.Length];
            reqData[0] = (byte)0x21;
            reqData[1] = (byte)0x00;
            // The cast keeps only the low 8 bits of keyRemain, so 300 becomes 44.
            reqData[2] = (byte)(keyRemain);
            reqData[3] = (byte)0x00;
            reqData[4] = (byte)0x00;
            reqData[5] = (byte)0x00;
            // Byte 6 carries the outcome flag, 1 for success and 0 otherwise.
            if (success)
                reqData[6] = (byte)1;
            else
                reqData[6] = (byte)0;
            // These lengths are little-endian, low byte first, unlike the big-endian prefixes in
            // ws_sendCertificates. A 300-byte skt gives 0x2C then 0x01.
            reqData[7] = (byte)(skt.Length & 0xFF);
            reqData[8] = (byte)((skt.Length >> 8) & 0xFF);
            Array.Copy(skt, 0, reqData, 9, skt.Length);
            // Each later field starts right after the previous one: its two length bytes, then its
            // data. This is why each offset adds the lengths of all earlier fields.
            reqData[9 + skt.Length + 0] = (byte)(ans1.Length & 0xFF);
            reqData[10 + skt.Length + 0] = (byte)((ans1.Length >> 8) & 0xFF);
            Array.Copy(ans1, 0, reqData, 11 + skt.Length, ans1.Length);
            reqData[11 + skt.Length + ans1.Length + 0] = (byte)(nonceH.Length & 0xFF);
            reqData[12 + skt.Length + ans1.Length + 0] = (byte)((nonceH.Length >> 8) & 0xFF);
            Array.Copy(nonceH, 0, reqData, 13 + skt.Length + ans1.Length, nonceH.Length);
            reqData[13 + skt.Length + ans1.Length + nonceH.Length + 0] = (byte)(sign2.Length & 0xFF);
            reqData[14 + skt.Length + ans1.Length + nonceH.Length + 0] = (byte)((sign2.Length >> 8) & 0xFF);
            Array.Copy(sign2, 0, reqData, 15 + skt.Length + ans1.Length + nonceH.Length, sign2.Length);
            send = Common.grsiP2Command(0xAF, 0xA3, reqData);

            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            // Same header rule as the other 0xAF commands, with 0xA3 expected in byte 1. The
            // status check that follows is the only result processing.
            if (((recv[0] != 0x6f) || ((recv[2] != 0x04)) || (recv[1] != 0xA3)))
            {
                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            int index = 3;
            if ((recv != null) && (recv.Length > 16 + index))
            {
                if (recv[14 + index] > 0)
                {
                    return Common.getIDGError(recv[16 + index], recv[17 + index]);
                }
            }
            
            return retValue;
        }

        /// <summary>
        /// nonceH only has to be non-null. The command is built from 0xAF and 0xA5 alone, with no
        /// payload.
        /// </summary>
        public static RETURN_CODE ws_verifyKeys(byte[] nonceH, ref byte[] KVS, ref byte[] nonceD, ref byte[] sign3)
        {
            byte[] recv = new byte[0];
            byte[] send = new byte[0];
            RETURN_CODE retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (nonceH == null)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            send = Common.grsiP2Command(0xAF, 0xA5);
            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            if (((recv[0] != 0x6f) || ((recv[2] != 0x04)) || (recv[1] != 0xA5)))
            {
                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            int index = 3;
            if ((recv != null) && (recv.Length > 16 + index))
            {
                if (recv[14 + index] > 0)
                {
                    return Common.getIDGError(recv[16 + index], recv[17 + index]);
                }
            }
            // index becomes 5, so the KVS length is read from recv[23] and recv[24]. Each later
            // field is preceded by two skipped bytes and a two-byte little-endian length. For
            // example, with a 4-byte KVS, sign3's length is at recv[31] and recv[32] and its data
            // starts at 33; with a 64-byte sign3, nonceD's length is at recv[101] and recv[102]
            // and its data starts at 103.
            index += 2;
            KVS = new byte[(recv[18 + index] + recv[19 + index] * 256)];
            Array.Copy(recv, 20 + index, KVS, 0, KVS.Length);
            sign3 = new byte[(recv[22 + index + KVS.Length] + recv[23 + index + KVS.Length] * 256)];
            Array.Copy(recv, 24 + index + KVS.Length, sign3, 0, sign3.Length);
            nonceD = new byte[(recv[26 + index + KVS.Length + sign3.Length] + recv[27 + index + KVS.Length + sign3.Length] * 256)];
            Array.Copy(recv, 28 + index + KVS.Length + sign3.Length, nonceD, 0, nonceD.Length);
            return retValue;
        }

        /// <summary>
        /// A reply starting 0x63 is accepted, and a third byte of 0x64 marks a reply with a
        /// big-endian error code in bytes 3 and 4.
        /// </summary>
        public static RETURN_CODE ws_initiateKeyLoading(Boolean isAsymmetric)
        {
            byte[] recv = new byte[0];
            byte[] send = new byte[0];

            if (send.Length < 3)
            {
                return RETURN_CODE.RETURN_CODE_NG_INVALID_PARAMETER;
            }
            RETURN_CODE retValue = IDTechComm.sendCommand(send, ref recv, false);
            if (retValue > RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retValue;
            }
            if ((recv.Length < 2) ||
                (recv[0] != 0x63))
            {
                if ((recv.Length >= 5) && (recv[2] == 0x64))
                {
                    return (RETURN_CODE)((recv[3] << 8) + recv[4]);
                }

                return RETURN_CODE.RETURN_CODE_NG_ERROR; // only error is allowed in the binary interface
            }
            return retValue;
        }

        /// <summary>
        /// Posts an empty body to myurl and takes access_token out of a JSON reply. The first token
        /// found is cached in rkiurl, and later calls return it without going to the network.
        /// </summary>
        private static string tokenURL( string myurl )
        {
            // already have it
            if ((rkiurl != null) && (rkiurl.Length > 0)) { return rkiurl; }
            
            // Force proper security to retrieve error messages from server - .Net adding security protocols
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)(SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(myurl);
            request.Accept = "application/vnd.ni-identity.v1+json";

            string responseText = "";

            // send POST
            request.Method = "POST";

            try
            {
                Stream reqStream = request.GetRequestStream();
                // Writing zero bytes sends the POST with no content.
                reqStream.Write(new Byte[] { }, 0, 0);
                reqStream.Close();
            }
            catch( WebException e)
            {
                // When the request stream cannot be opened, the caller receives the synthetic
                // error text from rStreamError. That text is not cached and is not a token.
                return rStreamError(e.Message);
            }
            try
            {
                // For error statuses, GetResponse throws a WebException, which the catch below
                // turns into "".
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if ((int)response.StatusCode == 200)
                {
                    Stream dataStream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(dataStream);
                    string myresult = reader.ReadToEnd();
                    responseText = myresult;

                    bool containsToken = responseText.Contains("access_token");
                    if (containsToken)
                    {
                        // JsonReaderWriterFactory maps each JSON property to an XML element of the
                        // same name. The XPath .//access_token therefore finds it at any depth;
                        // for example, {"access_token":"abc"} yields "abc".
                        XmlDictionaryReader jsonReader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(responseText), new XmlDictionaryReaderQuotas());
                        XElement ele = XElement.Load(jsonReader);
                        string access_token = ele.XPathSelectElement(".//access_token").Value;

                        rkiurl = access_token;
                        return access_token;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            catch(WebException)
            {
                return "";
            }
            // Reached when the server answers with a status other than 200 without an exception
            // being thrown.
            return "";
        }

        /// <summary>
        /// Scans every interface of the given type that is up and keeps overwriting output with
        /// each IPv4 address found. The result is the last such address, or "" when there is none;
        /// IPv6 addresses are skipped.
        /// </summary>
        public static string GetLocalIPv4(NetworkInterfaceType _type)
        {
            string output = "";
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == _type && item.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            output = ip.Address.ToString();
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Prefers a wireless address and asks for Ethernet only when the wireless lookup returns
        /// null or empty.
        /// </summary>
        public static string myIP()
        {
            string myip = "";

            myip = GetLocalIPv4(System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 );
            if ((myip == null) || (myip.Length == 0))
                myip = GetLocalIPv4(System.Net.NetworkInformation.NetworkInterfaceType.Ethernet);
            return myip;
        }

        /// <summary>
        /// Re-emits the XML with indentation. Only element names, text, declarations, processing
        /// instructions, comments and end tags are copied; attributes, CDATA and whitespace nodes
        /// are dropped.
        /// </summary>
        private static string cleanXML( string xmlString )
        {
            StringBuilder sb = new StringBuilder();

            using (XmlReader xrdr = XmlReader.Create(new StringReader(xmlString)))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                using (XmlWriter xwrt = XmlWriter.Create( sb, settings ) )
                {
                    while (xrdr.Read())
                    {
                        switch (xrdr.NodeType)
                        {
                            case XmlNodeType.Element:
                                xwrt.WriteStartElement(xrdr.Name);
                                break;

                            case XmlNodeType.Text:
                                xwrt.WriteString(xrdr.Value);
                                break;

                            // The declaration is written back as a processing instruction, using
                            // the name and value the reader reports for it.
                            case XmlNodeType.XmlDeclaration:
                            case XmlNodeType.ProcessingInstruction:
                                xwrt.WriteProcessingInstruction(xrdr.Name, xrdr.Value);
                                break;

                            case XmlNodeType.Comment:
                                xwrt.WriteComment(xrdr.Value);
                                break;

                            case XmlNodeType.EndElement:
                                xwrt.WriteFullEndElement();
                                break;
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds a string shaped like an HTTP 500 response: header lines, a blank line, a JSON
        /// body holding the message, then a trailing disconnect line. Network helpers return this
        /// text in place of a real reply when a request fails.
        /// </summary>
        private static string rStreamError(string message)
        {
            StringBuilder sb = new StringBuilder();

            StringBuilder sbrsp = sb.AppendFormat(
@"HTTP/1.1 500 Internal Server Error
Cache-Control: no-cache
Pragma: no-cache
Content-Type: application/json; charset=utf-8
Expires: -1
Server: Microsoft-IIS/7.5
X-AspNet-Version: 4.0.30319
X-Cnection: close
Date: 4/30/2020

");
            // The body is a JSON object whose message is a fixed prefix followed directly by the
            // given text, with no separator. For example, "timeout" becomes {"message":"The
            // underlying connection was closed:timeout"}. The text is inserted as given.
            StringBuilder sbbody = sb.Append(
@"{""message"":""");
            StringBuilder sberrmsg = sb.Append(
@"The underlying connection was closed:");
            sb.Append(
message);
            sb.Append( @"""}");

            StringBuilder sbdisconnect = sb.Append(
@"
.....Connection to host lost.
");            

            return sb.ToString();
        }

        /// <summary>
        /// Posts requestXml as a JSON body. It returns the response text only when the status is
        /// 200 and the body contains "successful". Other failures come back as rStreamError text,
        /// and a non-200 status without an exception gives null.
        /// </summary>
        private static string postXMLData(string destinationUrl, string requestXml, int timeout, string Authorization)
        {
            // Force proper security to retrieve error messages from server - .Net adding security protocols
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)(SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(destinationUrl);
            // Encoding.ASCII turns any character outside 7-bit ASCII into '?'. ContentLength below
            // is taken from this byte count.
            byte[] bytes = Encoding.ASCII.GetBytes(requestXml);

            // Authorization must not be null, because its Length is read in both branches. An
            // empty string sends no header at all.
            if (isRALRINORToken)
            {
                if (Authorization.Length > 0 )
                {
                    request.Headers.Add("Authorization", Authorization);
                }
                request.Accept = "application/json";
            }
            else
            {
                if (Authorization.Length > 0)
                {
                    request.Headers.Add("Authorization", "Bearer " + Authorization);
                }
            }

            string responseText = "";

            // Setup request to send Xml data to destination
            request.ContentType = "application/json";
            request.ContentLength = bytes.Length;
            request.Method = "POST";
            // Timeout is in milliseconds and applies to GetRequestStream and GetResponse.
            request.Timeout = timeout;

            try
            {
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
            }
            catch( WebException e )
            {
                return rStreamError(e.Message);
            }

            try
            {
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if ((int)response.StatusCode == 200)
                {
                    Stream responseStream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(responseStream);
                    string responseFromServer = reader.ReadToEnd();
                    responseText = responseFromServer;   // turn into a string
                    // The check is a case-sensitive substring test anywhere in the body. A 200
                    // reply without "successful" is still wrapped as an error.
                    bool containsSuccessful = responseText.Contains("successful");
                    if (containsSuccessful)
                        return responseText;

                    return rStreamError(responseText);
                }
            }
            catch (WebException e)
            {
                return rStreamError(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Clears every x field, then walks the XML once and copies the text of recognized elements
        /// into the matching static fields. Element names are matched without regard to case.
        /// </summary>
        private static void parseXML2(string xmlRequest )
        {
            xSource = "";
            xAmount = "";
            xPAN = "";
            xExp = "";
            xTrack2 = "";
            xKSN = "";
            xTranCode = "";
            xMethod = "";
            xCardBrand = "";
            xInvoice = "";
            xMaskedPan = "";
            xMaskedTrack = "";
            xPANError = false;
            xAcctError = false;
            xMerchantName = "";
            xKioskLocation = "";
            xKioskNumber = "";
            xSimulate = "";
            xStage = "";
            xE_Cert = "";
            xS_Cert = "";
            xNonceH = "";
            xSign2 = "";
            xSKT = "";
            xEKS = "";
            xTextResponse = "";
            xNumKeys = "";
            xUseToken = "";
            xCmdStatus = "";
            xFile = "";


            // fld holds the code of the last recognized start tag still waiting for its text. A
            // value of 0 means nothing is pending.
            int fld = 0;

            using (XmlReader reader = XmlReader.Create(new StringReader(xmlRequest)))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            // Names are compared after ToUpper, so <pan>, <Pan> and <PAN> all set
                            // 30. An unrecognized element leaves fld as it was.
                            if (reader.Name.ToUpper().Equals("SOURCE")) fld = 10;
                            if (reader.Name.ToUpper().Equals("AMOUNT")) fld = 20;
                            if (reader.Name.ToUpper().Equals("PAN")) fld = 30;
                            if (reader.Name.ToUpper().Equals("EXP")) fld = 40;
                            if (reader.Name.ToUpper().Equals("TRACK2")) fld = 50;
                            if (reader.Name.ToUpper().Equals("KSN")) fld = 60;
                            if (reader.Name.ToUpper().Equals("TRANCODE")) fld = 70;
                            if (reader.Name.ToUpper().Equals("METHOD")) fld = 80;
                            if (reader.Name.ToUpper().Equals("INVOICE")) fld = 100;
                            if (reader.Name.ToUpper().Equals("MASKEDPAN")) fld = 110;
                            if (reader.Name.ToUpper().Equals("MASKEDTRACK")) fld = 120;
                            if (reader.Name.ToUpper().Equals("MERCHANTNAME")) fld = 150;
                            if (reader.Name.ToUpper().Equals("KIOSKLOCATION")) fld = 160;
                            if (reader.Name.ToUpper().Equals("KIOSKNUMBER")) fld = 170;
                            if (reader.Name.ToUpper().Equals("SIMULATE")) fld = 180;
                            if (reader.Name.ToUpper().Equals("STAGE")) fld = 190;
                            if (reader.Name.ToUpper().Equals("E_CERT")) fld = 200;
                            if (reader.Name.ToUpper().Equals("S_CERT")) fld = 210;
                            if (reader.Name.ToUpper().Equals("NONCEH")) fld = 220;
                            if (reader.Name.ToUpper().Equals("SIGN2")) fld = 230;
                            if (reader.Name.ToUpper().Equals("SKT")) fld = 240;
                            if (reader.Name.ToUpper().Equals("EKS")) fld = 250;
                            if (reader.Name.ToUpper().Equals("TEXTRESPONSE")) fld = 260;
                            if (reader.Name.ToUpper().Equals("NUMKEYS")) fld = 270;
                            if (reader.Name.ToUpper().Equals("USETOKEN")) fld = 280;
                            if (reader.Name.ToUpper().Equals("CMDSTATUS")) fld = 290;
                            if (reader.Name.ToUpper().Equals("FILE")) fld = 300;
                            if (reader.Name.ToUpper().Equals("ACCESSTOKEN")) fld = 310;
                            break;

                        case XmlNodeType.Text:
                            // The first Text node after a recognized start tag is stored, and fld
                            // is reset. Because unrecognized tags don't clear fld,
                            // <PAN><X>123</X></PAN> stores "123" in xPAN. For repeated elements,
                            // the last one wins. Whitespace-only nodes arrive as Whitespace, not
                            // Text, so indentation never fills a pending field.
                            switch (fld)
                            {
                                case 10: fld = 0; xSource = reader.Value; break;
                                case 20: fld = 0; xAmount = reader.Value; break;
                                case 30: fld = 0; xPAN = reader.Value; break;
                                case 40: fld = 0; xExp = reader.Value; break;
                                case 50: fld = 0; xTrack2 = reader.Value; break;
                                case 60: fld = 0; xKSN = reader.Value; break;
                                case 70: fld = 0; xTranCode = reader.Value; break;
                                case 80: fld = 0; xMethod = reader.Value; break;
                                case 100: fld = 0; xInvoice = reader.Value; break;
                                case 110: fld = 0; xMaskedPan = reader.Value; break;
                                case 120: fld = 0; xMaskedTrack = reader.Value; break;
                                case 150: fld = 0; xMerchantName = reader.Value; break;
                                case 160: fld = 0; xKioskLocation = reader.Value; break;
                                case 170: fld = 0; xKioskNumber = reader.Value; break;
                                case 180: fld = 0; xSimulate = reader.Value; break;
                                case 190: fld = 0; xStage = reader.Value; break;
                                case 200: fld = 0; xE_Cert = reader.Value; break;
                                case 210: fld = 0; xS_Cert = reader.Value; break;
                                case 220: fld = 0; xNonceH = reader.Value; break;
                                case 230: fld = 0; xSign2 = reader.Value; break;
                                case 240: fld = 0; xSKT = reader.Value; break;
                                case 250: fld = 0; xEKS = reader.Value; break;
                                case 260: fld = 0; xTextResponse = reader.Value; break;
                                case 270: fld = 0; xNumKeys = reader.Value; break;
                                case 280: fld = 0; xUseToken = reader.Value; break;
                                case 290: fld = 0; xCmdStatus = reader.Value; break;
                                case 300: fld = 0; xFile = reader.Value; break;
                                // The access token goes into token, which this method does not
                                // reset at the start.
                                case 310: fld = 0; token = reader.Value; break;

                            }
                            break;

                        case XmlNodeType.XmlDeclaration:
                        case XmlNodeType.ProcessingInstruction:
                            break;

                        case XmlNodeType.Comment: // The node is a comment.
                            break;

                        // End tags leave fld untouched. An empty recognized element therefore
                        // stays pending, so <PAN/><Foo>abc</Foo> stores "abc" in xPAN.
                        case XmlNodeType.EndElement:
                            break;
                    }

                }
            }

        }


    }
}
