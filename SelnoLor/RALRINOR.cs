/*
 * Runs a reader's remote key loading exchange through static helpers that either talk to the
 * currently connected device or only build and decode hex command strings. The sending methods
 * choose a wire format from IDT_Device.getProtocolType(). On the IDTECH_VIVOPAY path each step is
 * sent through device_sendVivoCommandP2_ext with command byte B9 and a per-step sub-command. Other
 * protocols send frames built here or by RALRINORUtility.RALRINOR, through IDTechComm.sendCommand
 * or RunCommand. The Create_* and Parse_* methods take the protocol as a string and recognise only
 * "IDTECH_VIVOPAY" and "IDTECH_SPECTRUMPRO_USB", so they work without a device. Three-field
 * replies share one layout of two-byte little-endian length prefixes. The class keeps no state
 * besides the password constant, and nothing in it enforces the order of the steps.
 */
using RALRINORUtility;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace SelnoLor {
    /// <summary>
    /// Remote key injection wrapper class
    /// </summary>
    public class RALRINOR
    {
        /// <summary>
        /// Parse_ASN1_Structure refuses to parse unless the caller's password equals this constant
        /// exactly.
        /// </summary>
        private const string ASN_pwd = "<ASN1_PASSWORD>";

        /// <summary>
        /// Check CSK certificate to see if it's a Test (TEST BogusCA) certificate
        /// </summary>
        /// <param name="certCSK"> CSK certificate bytes</param>
        /// <returns></returns>
        public static bool isTestCert(byte[] certCSK)
        {
            // The result is true only when the raw bytes of the certificate's "Product Type"
            // extension equal bogus_prodOID exactly. A match with idt_prodOID, any other value, or
            // no such extension all give false.
            bool bIsTestCert = false;
            // The X509Certificate2 constructor throws a CryptographicException when the bytes are
            // not a certificate, so bad input surfaces as an exception rather than as false.
            X509Certificate2 x509cert = new X509Certificate2(certCSK);

            string publicKey_Modulus = x509cert.GetPublicKeyString();
            //IDTEST
            byte[] idt_prodOID = new byte[] { 0x06, 0x04, 0x49, 0x44, 0x54, 0x45 };

            //{iso(1) identified-organization(3) X(???) certificateExtensions(2) x509v3Extensions(15) x509v3Attribute(1) X(???) certificatesProducts(1) X(???) testCSK(2)}. 
            byte[] bogus_prodOID = new byte[] {0x06,0x1d,0x2b,0x06,0x01,0x04,0x01,0x82,0x37,0x1c,0x02,0x0f,0x01,0x82,0x37,0x14,0x02,0x01,0x82,0x37,0x14,
                                0x02,0x02,0x06,0x1a,0x2b,0x06,0x01,0x04,0x01,0x82,0x37,0x1c,0x02,0x01,0x01,0x0c,0x0a,0x74,0x65,0x73,0x74,0x5f,0x75,0x70,0x64,0x61,0x74,0x65};

            // This freshly allocated buffer is what gets compared when no extension matches.
            // SequenceEqual checks both the length and every byte, so only an extension value of
            // exactly the right size can match either pattern.
            byte[] prodOID = new byte[6];
            //Enumerate certificate extensions and test against IDTEST and BogusCA OIDs
            foreach (X509Extension extension in x509cert.Extensions)
            {
                // Extensions are matched by the friendly name that the platform resolves from the
                // OID. If several extensions match, the last one wins because each match
                // overwrites prodOID with that extension's RawData.
                if (extension.Oid.FriendlyName == "Product Type")
                {
                    prodOID = extension.RawData;
                }
            }

            //Test against IDTEST certificate OIDs
            if (idt_prodOID.SequenceEqual(prodOID))
            {
                // This is set explicitly to the same value as the default, so only a match with
                // the second pattern changes the result.
                bIsTestCert = false;
            }
            //Test against Bogus CA certificate OIDs
            else if (bogus_prodOID.SequenceEqual(prodOID))
            {
                bIsTestCert = true;
            }

            return bIsTestCert;
        }

        /// <summary>
        /// Create and send the CSK(Certificate Subject Key) and CEK(Certificate Encryption/Exchange Key) certificates command
        /// </summary>
        /// <param name="rkmsCEK">CEK certificate raw bytes</param>
        /// <param name="rkmsCSK">CSK certificate raw bytes</param>
        /// <param name="response">response byte array</param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE RALRINOR_SendCertificates(byte[] rkmsCEK,byte[] rkmsCSK,ref byte[] response)
        {
            // Each protocol branch assigns this on every path that reaches the final return.
            IDTechSDK.RETURN_CODE retKR;
            byte[] unencryptedResult = new byte[0];
            byte[] cmdComplete = new byte[0];
            // A null certificate returns 0 at once, before any buffer is built or anything is
            // sent.
            if (rkmsCEK == null)   { return 0;   }
            // A certificate shorter than three bytes returns code 1. The same rule applies to the
            // CSK.
            if (rkmsCEK.Length < 3){ return (IDTechSDK.RETURN_CODE)1; }

            if (rkmsCSK == null) { return 0; }
            if (rkmsCSK.Length < 3) { return (IDTechSDK.RETURN_CODE)1; }

            int kLen = rkmsCEK.Length;
            int cLen = rkmsCSK.Length;
            // This is the default layout, and only the IDTECH_VIVOPAY branch below sends it. It
            // holds a two-byte big-endian CEK length, the CEK, a two-byte big-endian CSK length,
            // the CSK, and then four bytes left at zero. Example: kLen 300 (0x012C) gives
            // cmdComplete[0]=0x01 and cmdComplete[1]=0x2C.
            cmdComplete = new byte[kLen + cLen + 8];
            cmdComplete[0] = (byte)(((kLen) >> 8) & 0xff);
            cmdComplete[1] = (byte)(((kLen)) & 0xff);
            System.Array.Copy(rkmsCEK, 0, cmdComplete, 2, kLen);// Temp Certificate First
            cmdComplete[2 + kLen] = (byte)((cLen >> 8) & 0xff);
            cmdComplete[3 + kLen] = (byte)((cLen) & 0xff);
            System.Array.Copy(rkmsCSK, 0, cmdComplete, 4 + kLen, cLen); // Ephemeral Certificate second 
            // This reply buffer size is passed only to the IDTECH_VIVOPAY send.
            int buffersize = 512;

            // Every other protocol discards the default buffer and builds a frame whose length
            // fields are little-endian, the opposite byte order from the default layout.
            if (IDTechSDK.IDT_Device.getProtocolType() != IDTechSDK.DEVICE_PROTOCOL_Types.IDTECH_VIVOPAY)
            {
                // The frame holds function byte 0x0d at 0, zeros at 1 to 3 (byte 3 is never
                // written), the frame length minus 6 at 4-5, the CEK length at 6-7, the CEK from
                // 8, the CSK length at 8+kLen and the CSK from 10+kLen, followed by three zero
                // bytes. Example: kLen 300 and cLen 200 make 513 bytes, so bytes 4-5 hold 507 as
                // 0xFB, 0x01.
                cmdComplete = new byte[kLen + cLen + 13];
                cmdComplete[0] = 0x0d;
                cmdComplete[1] = 0x00;
                cmdComplete[2] = 0x00;
                cmdComplete[4] = (byte)((cmdComplete.Length - 6) & 0xff);
                cmdComplete[5] = (byte)(((cmdComplete.Length - 6) >> 8) & 0xff); //Last

                cmdComplete[6] = (byte)(((kLen))       & 0xff);
                cmdComplete[7] = (byte)(((kLen) >> 8)  & 0xff);
                System.Array.Copy(rkmsCEK, 0, cmdComplete, 8, kLen);// Temp Certificate First

                // The CSK length sits directly after the CEK, so its offset moves with kLen.
                cmdComplete[8 + kLen]  = (byte)((cLen)      & 0xff);
                cmdComplete[9 + kLen] = (byte)((cLen >> 8)  & 0xff);
                System.Array.Copy(rkmsCSK, 0, cmdComplete, 10 + kLen, cLen); // Ephemeral Certificate second

                if (cmdComplete.Length < 5)
                    return (IDTechSDK.RETURN_CODE)2001;

                // The reply lands in a local buffer. The caller's response array is filled only by
                // the IDTECH_VIVOPAY branch.
                retKR = IDTechSDK.IDTechComm.sendCommand(cmdComplete, ref unencryptedResult, true, 192, "");

                // A nonzero transport code from sendCommand is passed back unchanged, before the
                // reply is inspected.
                if (retKR != 0)
                    return retKR;

                // A reply counts as good only if it has at least 13 bytes and starts with 0x00. In
                // that case retKR, which is 0 here, is returned.
                if (unencryptedResult.Length < 13 || unencryptedResult[0] != 0x00)
                {
                    // A short reply of exactly 10, 5 or 1 bytes that starts with 0x00 carries a
                    // device status in byte 1, computed as (0 << 8) + byte1. Example: a 5-byte
                    // reply 00 0A ... returns code 10. A 1-byte reply fails the Length > 1 test,
                    // and every other bad reply returns 2001.
                    if (unencryptedResult.Length == 10
                        || unencryptedResult.Length == 5
                        || unencryptedResult.Length == 1
                       )
                    {
                        if (unencryptedResult[0] == 0x00 && unencryptedResult.Length > 1)
                            return (IDTechSDK.RETURN_CODE)((unencryptedResult[0] << 8) + unencryptedResult[1]);
                    }

                    return (IDTechSDK.RETURN_CODE)2001;
                }
            }
            else
            {
                // The device receives the big-endian payload with command B9 and sub-command 04.
                // The SDK fills response directly, and its code is returned with no length or
                // status check here.
                retKR = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray("B9")[0], IDTechSDK.Common.getByteArray("04")[0], cmdComplete, ref response, buffersize, false);
            }
            return retKR;
        }

        /// <summary>
        /// Create and send the KeyRequest command
        /// </summary>
        /// <param name="nonce_rkms">Hex string nonce</param>
        /// <param name="maxkey">out cert ephemeral </param>
        /// <param name="sign1">out signed certificate </param>
        /// <param name="nonce_device">out nonce </param>
        /// <param name="responselog">out response log</param>
        /// <returns>Return code</returns>
        public static IDTechSDK.RETURN_CODE RALRINOR_KeyRequest(string nonce_rkms, ref byte[] maxkey,ref byte[] sign1,ref byte[] nonce_device,ref string responselog)
        {
            string hexString = "";
            byte[] response= new byte[0];
            byte[] tempKek1 = new byte[0];
            byte[] outputencrypted = new byte[0];
            int buffersize = 512;
            // The utility instance is used only by the non-IDTECH_VIVOPAY branch to build the
            // request frame.
            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            IDTechSDK.DEVICE_PROTOCOL_Types deviceProtocol = IDTechSDK.IDT_Device.getProtocolType();
            responselog = "";
            IDTechSDK.RETURN_CODE retKR;
            // On IDTECH_VIVOPAY the nonce bytes are the whole payload, sent with B9/05 and a
            // 2048-byte reply buffer. Other protocols wrap the nonce through cmdStringKeyRequest.
            if (deviceProtocol == IDTechSDK.DEVICE_PROTOCOL_Types.IDTECH_VIVOPAY )
            {
                buffersize = 2048;
                tempKek1 = IDTechSDK.Common.getByteArray(nonce_rkms);
                retKR = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray("B9")[0], IDTechSDK.Common.getByteArray("05")[0], tempKek1, ref outputencrypted, buffersize, false);

                // responselog is replaced by the raw reply in upper-case hex, whether or not the
                // send succeeded.
                hexString = IDTechSDK.Common.getHexStringFromBytes(outputencrypted).ToUpper();
                responselog = "Response Received:";
                responselog += hexString + "\r\n";

                // On a failed send the three ref outputs keep their incoming values and the SDK
                // code is returned.
                if (retKR== IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // The length guard runs before any indexing, so a truncated reply returns 3001
                    // instead of throwing in the allocations or Array.Copy calls below.
                    if (!HasLengthPrefixedFields(outputencrypted))
                    {
                        return (IDTechSDK.RETURN_CODE)3001;
                    }
                    int i = 0;

                    // maxkey
                    maxkey= new byte[outputencrypted[i] + outputencrypted[i + 1] * 256];
                    int temp = maxkey.Length;
                    i = temp;
                    // nonce_device
                    nonce_device = new byte[outputencrypted[i + 2] + outputencrypted[i + 3] * 256];
                    int temp0 = nonce_device.Length;
                    i = temp + temp0;
                    // sign1
                    sign1 = new byte[outputencrypted[i + 4] + outputencrypted[i + 5] * 256];

                    // The data of each field starts 2, 4 and 6 bytes past the preceding field
                    // lengths, which steps over the one, two and three length prefixes counted
                    // above.
                    Array.Copy(outputencrypted, 2, maxkey, 0, maxkey.Length);
                    Array.Copy(outputencrypted, 4 + maxkey.Length, nonce_device, 0, nonce_device.Length);
                    Array.Copy(outputencrypted, 6 + maxkey.Length + nonce_device.Length, sign1, 0, sign1.Length);
                    if (outputencrypted.Length == 0)
                    {
                        return (IDTechSDK.RETURN_CODE)3001;
                    }
                }
            }
            else
            {
                // cmdStringKeyRequest writes the complete frame as hex into hexString. That string
                // is converted to bytes and sent.
                bool bb = ralrinor.cmdStringKeyRequest(nonce_rkms, ref hexString);
                tempKek1 = IDTechSDK.Common.getByteArray(hexString);
                retKR = IDTechSDK.IDTechComm.sendCommand(tempKek1, ref outputencrypted, true, 192, "");
                IDTechSDK.Common.getHexStringFromBytes(outputencrypted);

                // A failed send starts the log with KEY_REQUEST_FAIL. The next statement appends
                // the numeric code and the SDK's error text in both cases.
                if(retKR != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    responselog = "KEY_REQUEST_FAIL.\r\n";
                }

                responselog = responselog + "Result=" + (ushort)retKR + "\r\nError -> " + IDTechSDK.errorCode.getErrorString(retKR) + "\r\n";

                // The reply is checked as in RALRINOR_SendCertificates, with two differences. A
                // status taken from byte 1 replaces retKR instead of being returned at once, and
                // any bad reply rewrites the log as a failure. A short reply that matches none of
                // the special lengths leaves retKR as the send returned it.
                if (outputencrypted.Length < 13 || outputencrypted[0] != 0x00)
                {
                    if (outputencrypted.Length == 10
                        || outputencrypted.Length == 5
                        || outputencrypted.Length == 1
                       )
                    {
                        if (outputencrypted[0] == 0x00 && outputencrypted.Length > 1)
                            retKR = (IDTechSDK.RETURN_CODE)((outputencrypted[0] << 8) + outputencrypted[1]);
                    }

                    responselog = "KEY_REQUEST_FAIL.\r\n";
                    responselog = responselog + "Result=" + (ushort)retKR + "\r\nError -> " + IDTechSDK.errorCode.getErrorString(retKR) + "\r\n";
                }

                // Parsing runs whenever retKR is still success. That includes a short status reply
                // whose byte 1 is 0. For the 5-byte reply 00 00 01 00 00 the field walk ends past
                // the array, so 3001 is returned.
                if (retKR == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (!HasLengthPrefixedFields(outputencrypted))
                    {
                        return (IDTechSDK.RETURN_CODE)3001;
                    }
                    int i = 0;
                    // This uses the same field layout and running-offset indexing as the
                    // IDTECH_VIVOPAY branch above.
                    maxkey = new byte[outputencrypted[i] + outputencrypted[i + 1] * 256];
                    int temp = maxkey.Length;
                    i = temp;

                    nonce_device = new byte[outputencrypted[i + 2] + outputencrypted[i + 3] * 256];
                    int temp0 = nonce_device.Length;
                    i = temp + temp0;

                    sign1 = new byte[outputencrypted[i + 4] + outputencrypted[i + 5] * 256];

                    Array.Copy(outputencrypted, 2, maxkey, 0, maxkey.Length);
                    Array.Copy(outputencrypted, 4 + maxkey.Length, nonce_device, 0, nonce_device.Length);
                    Array.Copy(outputencrypted, 6 + maxkey.Length + nonce_device.Length, sign1, 0, sign1.Length);
                    if (outputencrypted.Length == 0)
                    {
                        // The field check above has already returned for an empty reply.
                        retKR = (IDTechSDK.RETURN_CODE)3001;
                    }
                }
                else
                {
                    // Any earlier log text is overwritten, so the caller sees only the final code
                    // and its description.
                    responselog = "KEY_REQUEST_FAIL.\r\n";
                    responselog = responselog + "Result=" + (ushort)retKR + "\r\nError -> " + IDTechSDK.errorCode.getErrorString(retKR) + "\r\n";
                }
            }
            return retKR;
        }

        /// <summary>
        /// Construct the KeyRequest command
        /// </summary>
        /// <param name="nonce_rkms"></param>
        /// <param name="strCommand"></param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE RALRINOR_KeyRequestTEST(string nonce_rkms, ref byte[] maxkey, ref byte[] sign1, ref byte[] nonce_device,ref string strCommand, ref string responselog)
        {
            // This runs the same exchange as RALRINOR_KeyRequest. The only difference is that the
            // non-IDTECH_VIVOPAY branch also returns the device's raw reply as upper-case hex in
            // strCommand. The IDTECH_VIVOPAY branch leaves strCommand untouched.
            string hexString = "";
            byte[] response = new byte[0];
            byte[] tempKek1 = new byte[0];
            byte[] outputencrypted = new byte[0];
            int buffersize = 512;
            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            IDTechSDK.DEVICE_PROTOCOL_Types deviceProtocol = IDTechSDK.IDT_Device.getProtocolType();
            responselog = "";
            IDTechSDK.RETURN_CODE retKR;
            if (deviceProtocol == IDTechSDK.DEVICE_PROTOCOL_Types.IDTECH_VIVOPAY)
            {
                // As in RALRINOR_KeyRequest, the nonce is sent as the whole B9/05 payload with a
                // 2048-byte reply buffer.
                buffersize = 2048;
                tempKek1 = IDTechSDK.Common.getByteArray(nonce_rkms);
                retKR = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray("B9")[0], IDTechSDK.Common.getByteArray("05")[0], tempKek1, ref outputencrypted, buffersize, false);

                hexString = IDTechSDK.Common.getHexStringFromBytes(outputencrypted).ToUpper();
                responselog = "Response Received:";
                responselog += hexString + "\r\n";

                if (retKR == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // The field check guards the indexing below, exactly as in
                    // RALRINOR_KeyRequest.
                    if (!HasLengthPrefixedFields(outputencrypted))
                    {
                        return (IDTechSDK.RETURN_CODE)3001;
                    }
                    int i = 0;

                    // maxkey
                    maxkey = new byte[outputencrypted[i] + outputencrypted[i + 1] * 256];
                    int temp = maxkey.Length;
                    i = temp;
                    // nonce_device
                    nonce_device = new byte[outputencrypted[i + 2] + outputencrypted[i + 3] * 256];
                    int temp0 = nonce_device.Length;
                    i = temp + temp0;
                    // sign1
                    sign1 = new byte[outputencrypted[i + 4] + outputencrypted[i + 5] * 256];

                    Array.Copy(outputencrypted, 2, maxkey, 0, maxkey.Length);
                    Array.Copy(outputencrypted, 4 + maxkey.Length, nonce_device, 0, nonce_device.Length);
                    Array.Copy(outputencrypted, 6 + maxkey.Length + nonce_device.Length, sign1, 0, sign1.Length);
                    if (outputencrypted.Length == 0)
                    {
                        return (IDTechSDK.RETURN_CODE)3001;
                    }
                }
            }
            else
            {
                // cmdStringKeyRequest builds the frame as hex, the same as in RALRINOR_KeyRequest.
                bool bb = ralrinor.cmdStringKeyRequest(nonce_rkms, ref hexString);
                tempKek1 = IDTechSDK.Common.getByteArray(hexString);
                retKR = IDTechSDK.IDTechComm.sendCommand(tempKek1, ref outputencrypted, true, 192, "");

                // strCommand receives the reply before any status check, so it is set even when
                // the send or the validation fails.
                string  testhexString = IDTechSDK.Common.getHexStringFromBytes(outputencrypted);
                strCommand  = testhexString.ToUpper();

                if (retKR != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    responselog = "KEY_REQUEST_FAIL.\r\n";
                }

                responselog = responselog + "Result=" + (ushort)retKR + "\r\nError -> " + IDTechSDK.errorCode.getErrorString(retKR) + "\r\n";

                // A status byte from a 10-, 5- or 1-byte reply replaces retKR. Any malformed reply
                // forces the failure log.
                if (outputencrypted.Length < 13 || outputencrypted[0] != 0x00)
                {
                    if (outputencrypted.Length == 10
                        || outputencrypted.Length == 5
                        || outputencrypted.Length == 1
                       )
                    {
                        if (outputencrypted[0] == 0x00 && outputencrypted.Length > 1)
                            retKR = (IDTechSDK.RETURN_CODE)((outputencrypted[0] << 8) + outputencrypted[1]);
                    }

                    responselog = "KEY_REQUEST_FAIL.\r\n";
                    responselog = responselog + "Result=" + (ushort)retKR + "\r\nError -> " + IDTechSDK.errorCode.getErrorString(retKR) + "\r\n";
                }

                if (retKR == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // Parsing is guarded by the field check and returns 3001 when the three length
                    // prefixes do not fit the reply.
                    if (!HasLengthPrefixedFields(outputencrypted))
                    {
                        return (IDTechSDK.RETURN_CODE)3001;
                    }
                    int i = 0;
                    maxkey = new byte[outputencrypted[i] + outputencrypted[i + 1] * 256];
                    int temp = maxkey.Length;
                    i = temp;

                    nonce_device = new byte[outputencrypted[i + 2] + outputencrypted[i + 3] * 256];
                    int temp0 = nonce_device.Length;
                    i = temp + temp0;

                    sign1 = new byte[outputencrypted[i + 4] + outputencrypted[i + 5] * 256];

                    Array.Copy(outputencrypted, 2, maxkey, 0, maxkey.Length);
                    Array.Copy(outputencrypted, 4 + maxkey.Length, nonce_device, 0, nonce_device.Length);
                    Array.Copy(outputencrypted, 6 + maxkey.Length + nonce_device.Length, sign1, 0, sign1.Length);
                    if (outputencrypted.Length == 0)
                    {
                        retKR = (IDTechSDK.RETURN_CODE)3001;
                    }
                }
                else
                {
                    // This replaces any earlier text with the failure code and its SDK
                    // description.
                    responselog = "KEY_REQUEST_FAIL.\r\n";
                    responselog = responselog + "Result=" + (ushort)retKR + "\r\nError -> " + IDTechSDK.errorCode.getErrorString(retKR) + "\r\n";
                }
            }

            return retKR;
        }
        /// <summary>
        /// Sends the SetKeys command from the service to the reader/mobile
        /// </summary>
        /// <param name="rkmsKN"></param>
        /// <param name="rkmsAP"></param>
        /// <param name="rkmsKB"></param>
        /// <param name="rkmsKA"></param>
        /// <param name="rmksNonce"></param>
        /// <param name="rkmsSC"></param>
        /// <param name="commandstring"></param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE RALRINOR_SetKeys(string rkmsKN, string rkmsAP, string rkmsKB, string rkmsKA, string rmksNonce, string rkmsSC, ref string commandstring,ref string responselog)
        {
            // Send Command SET KEYS to Reader
            byte[] response= new byte[0];
            byte[] tempKek1;
            // This 128-byte reply buffer is used only by the IDTECH_VIVOPAY send.
            int buffersize = 128;
            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            // The value starts at 0. A path that sends nothing, or that fails after building on
            // the non-IDTECH_VIVOPAY side, still returns 0, so callers must read responselog to
            // see those outcomes.
            IDTechSDK.RETURN_CODE retValue = 0;
            IDTechSDK.DEVICE_PROTOCOL_Types deviceProtocol = IDTechSDK.IDT_Device.getProtocolType();
            responselog = "";
            if (deviceProtocol == IDTechSDK.DEVICE_PROTOCOL_Types.IDTECH_VIVOPAY)
            {
                // cmdStringSetKeyIDG builds the payload into commandstring and may write
                // responselog itself. When it returns false nothing is sent, and that log text
                // goes back to the caller.
                if (ralrinor.cmdStringSetKeyIDG(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref commandstring, ref responselog))
                {
                    tempKek1 = IDTechSDK.Common.getByteArray(commandstring);

                    // The payload is sent with B9/11. A nonzero SDK code is returned and described
                    // in the log, and the reply bytes are not examined on this path.
                    retValue = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray("B9")[0], IDTechSDK.Common.getByteArray("11")[0], tempKek1, ref response, buffersize, false);
                    if (retValue == 0)
                    {
                        responselog = "SET_KEY_SUCCESS.";

                    }
                    else
                    {
                        responselog = "SET_KEY_FAIL.\r\n";
                        responselog = responselog + "Result=" + (ushort)retValue + "\r\nError -> " + IDTechSDK.errorCode.getErrorString(retValue) + "\r\n";
                    }
                }
            }
            else
            {
                // Other protocols build the frame, send it through RunCommand and let parseSetKeys
                // judge the reply. SET_KEY_SUCCESS is written only when all three steps succeed.
                if (ralrinor.cmdStringSetKey(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref commandstring))
                {
                    if (!string.IsNullOrEmpty(commandstring))
                    {
                        // RunCommand returns false on a send error or an empty reply. In that case
                        // the log text it wrote is what the caller receives.
                        if (RunCommand(commandstring, ref response, "SET_KEY", ref responselog))
                        {
                            if (ralrinor.parseSetKeys(response))
                            {
                                // this is the normal path
                                responselog = "SET_KEY_SUCCESS.";
                                retValue = (IDTechSDK.RETURN_CODE)0;
                            }
                            else
                                responselog = "SET_KEY_FAIL.\r\n";
                        }
                    }
                }
                else
                {
                    // A builder failure is the only non-IDTECH_VIVOPAY case that returns a nonzero
                    // code.
                    responselog = "CMDSTRING_FAIL.";
                    return (IDTechSDK.RETURN_CODE)1;
                }
            }
            return retValue;
        }
        /// <summary>
        ///  Sends the KeyVerification command
        /// </summary>
        /// <param name="rmksNonce"></param>
        /// <param name="pedkKV"></param>
        /// <param name="pedkKA"></param>
        /// <param name="pedknonce"></param>
        /// <param name="responselog"></param>
        /// <param name="outputlog"></param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE RALRINOR_KeyVerification(string rmksNonce,ref string pedkKV, ref string pedkKA, ref string pedknonce, ref string responselog, ref string outputlog)
        {
            byte[] response = new byte[0];
            byte[] allData = new byte[0];
            byte[] encrypted = new byte[0];
            int buffersize = 512;

            string hexString;
            byte[] pedkKvKaNonce = null; ;
            byte[] pedkKACRC = null;
            byte[] PEDKKA = null;
            string strCommand = "";
            responselog = "";
            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            // The value defaults to 1. That is what is returned when the non-IDTECH_VIVOPAY
            // command string is empty or RunCommand fails.
            IDTechSDK.RETURN_CODE retValue = (IDTechSDK.RETURN_CODE)1;
            IDTechSDK.DEVICE_PROTOCOL_Types deviceProtocol = IDTechSDK.IDT_Device.getProtocolType();
            responselog = "";
            if (deviceProtocol == IDTechSDK.DEVICE_PROTOCOL_Types.IDTECH_VIVOPAY)
            {

                // A builder failure returns 1 before anything is sent.
                if (ralrinor.cmdStringKeyVerificationIDG(rmksNonce, ref strCommand, ref responselog) == false)
                    return (IDTechSDK.RETURN_CODE)1;
                encrypted = IDTechSDK.Common.getByteArray(strCommand);
                // The command is sent with B9/07 and a 512-byte reply buffer.
                retValue = IDTechSDK.IDT_Device.SharedController.device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray("B9")[0], IDTechSDK.Common.getByteArray("07")[0], encrypted, ref response, buffersize, false);

                hexString = IDTechSDK.Common.getHexStringFromBytes(response).ToUpper();
                responselog = "Response Received:";
                responselog += hexString + "\r\n";

                if (retValue == IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // An empty reply after a successful send returns 2.
                    if (response.Length == 0)
                    {
                        responselog = "KV failed with an incomplete response.";
                        return (IDTechSDK.RETURN_CODE)2;
                    }
                    else
                    {
                        // No HasLengthPrefixedFields guard is used here. A reply too short for the
                        // length prefixes or fields throws inside this try, either from indexing
                        // or from Array.Copy, and is reported as code 4.
                        try
                        {
                            int i = 0;
                            // The reply has the same layout of three little-endian length-prefixed
                            // fields as the key request reply, and is read with the same
                            // running-offset indexing.
                            pedkKvKaNonce = new byte[response[i] + response[i + 1] * 256];
                            int temp = pedkKvKaNonce.Length;
                            i = temp;
                            pedkKACRC = new byte[response[i + 2] + response[i + 3] * 256];
                            int temp0 = pedkKACRC.Length;
                            i = temp + temp0;
                            PEDKKA = new byte[response[i + 4] + response[i + 5] * 256];
                            // A zero-length first field returns 3, even though the other two
                            // lengths have already been read.
                            if (pedkKvKaNonce.Count() == 0)
                            {
                                responselog = responselog + "Blank PEDkKvKaNonce";
                                return (IDTechSDK.RETURN_CODE)3;
                            }
                            // The copies start 2, 4 and 6 bytes past the preceding field lengths,
                            // stepping over each length prefix.
                            System.Array.Copy(response, 2, pedkKvKaNonce, 0, pedkKvKaNonce.Length);
                            System.Array.Copy(response, 4 + pedkKvKaNonce.Length, pedkKACRC, 0, pedkKACRC.Length);
                            System.Array.Copy(response, 6 + pedkKvKaNonce.Length + pedkKACRC.Length, PEDKKA, 0, PEDKKA.Length);

                            // Fields map to outputs as follows: the first goes to pedkKV, the
                            // second to pedknonce and the third to pedkKA. Each output is a hex
                            // string, and outputlog lists them upper-cased.
                            pedkKV = IDTechSDK.Common.getHexStringFromBytes(pedkKvKaNonce);
                            outputlog = "RALRINOR_KeyVerification\r\npedkKV = " + pedkKV.ToUpper() + "\r\n";
                            pedkKA = IDTechSDK.Common.getHexStringFromBytes(PEDKKA);
                            outputlog = outputlog + "pedkKA = " + pedkKA.ToUpper() + "\r\n";
                            pedknonce = IDTechSDK.Common.getHexStringFromBytes(pedkKACRC);
                            outputlog = outputlog + "pedknonce = " + pedknonce.ToUpper() + "\r\n";

                            responselog = "KV success.";
                        }
                        catch (Exception)
                        {
                            responselog = "KV failed with ";
                            responselog = responselog + "unable to parse-incomplete response.";
                            return (IDTechSDK.RETURN_CODE)4;
                        }
                    }
                }
                else
                {
                    // A failed send leaves the outputs untouched and returns the SDK's code, with
                    // only this prefix in the log.
                    responselog = "KV failed with ";
                }

            }
            else
            {
                // A builder failure here returns 5, whereas the IDTECH_VIVOPAY side returns 1.
                if (!ralrinor.cmdStringKeyVerification(rmksNonce, ref strCommand))
                {
                    responselog = "COMMAND_BUILD_FAILURE.";
                    return (IDTechSDK.RETURN_CODE)5;
                }

                // An empty command string skips the send and leaves the default 1.
                if (!string.IsNullOrEmpty(strCommand))
                {
                    outputlog = "Sending " + strCommand.ToUpper() + "\r\n";
                    outputlog = outputlog + "Waiting ...\r\n";
                    if (RunCommand(strCommand, ref response, "KEY_VERIFICATION", ref responselog))
                    {
                        // Once the device has answered, a reply that cannot be parsed is reported
                        // as 6.
                        retValue = (IDTechSDK.RETURN_CODE)6;
                        hexString = IDTechSDK.Common.getHexStringFromBytes(response);
                        outputlog = outputlog + hexString + "\r\n";

                        // parseKeyVerification splits the reply into the same three arrays. They
                        // are mapped to the hex outputs exactly as in the IDTECH_VIVOPAY branch.
                        if (ralrinor.parseKeyVerification(response, ref pedkKvKaNonce, ref pedkKACRC, ref PEDKKA))
                        {
                            pedkKV = IDTechSDK.Common.getHexStringFromBytes(pedkKvKaNonce);
                            outputlog = outputlog + "RALRINOR_KeyVerification\r\npedkKV = " + pedkKV.ToUpper() + "\r\n";
                            pedkKA = IDTechSDK.Common.getHexStringFromBytes(PEDKKA);
                            outputlog = outputlog + "pedkKA = " + pedkKA.ToUpper() + "\r\n";
                            pedknonce = IDTechSDK.Common.getHexStringFromBytes(pedkKACRC);
                            outputlog = outputlog + "pedknonce = " + pedknonce.ToUpper() + "\r\n";
                            responselog = "KEY_VERIFY_SUCCESS.";
                            retValue = (IDTechSDK.RETURN_CODE)0;
                        }
                        else
                        {
                            // The failure log carries the raw reply so it can be inspected.
                            hexString = IDTechSDK.Common.getHexStringFromBytes(response);
                            responselog = "KEY_VERIFY_FAIL.\r\n";
                            responselog = responselog + hexString + "\r\n";
                        }
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Runs the specifed hexstring command and passes  back the  response 
        /// </summary>
        /// <param name="hexString">command to execute</param>
        /// <param name="response">out parameter:The response bytes</param>
        /// <param name="commandName">Name of the command being executed</param>
        /// <param name="responselog">log ouput string</param>
        /// <returns>true is successful and device returns a response else false</returns>
        private static bool RunCommand(string hexString, ref byte[] response, string commandName,ref string responselog)
        {
            // The command is sent through the IDT_SpectrumPro controller with a 512-byte reply
            // buffer. The result is true only when the send code is 0 and the reply is non-empty.
            // A send error leaves responselog untouched, and an empty reply logs a note but still
            // returns false.
            if (IDTechSDK.IDT_SpectrumPro.SharedController.device_sendDataCommand_ext(hexString, true, ref response, 512, true) == 0)
            {
                responselog = commandName + " SUCCESS.\r\n";

                if (response.Length == 0)
                {
                    responselog = responselog + "No response from device.\r\n";
                }
                else
                {
                    responselog = responselog + commandName + " Response Received:\r\n";
                    responselog = responselog + IDTechSDK.Common.getHexStringFromBytes(response) + "\r\n";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks that the data holds three consecutive fields, each prefixed by a two byte little endian length
        /// </summary>
        /// <param name="data">response bytes</param>
        /// <returns>true if all three fields lie within the data</returns>
        private static bool HasLengthPrefixedFields(byte[] data)
        {
            if (data == null)
                return false;
            // offset walks from one two-byte length prefix to the next. Example on the 12-byte
            // reply 03 00 AA BB CC 02 00 11 22 01 00 FF: offset goes 0, 5, 9, 12, which stays
            // within the array, so the result is true.
            int offset = 0;
            for (int field = 0; field < 3; field++)
            {
                // Both bytes of a prefix must exist before it is read, so an empty array returns
                // false on the first pass.
                if (offset + 2 > data.Length)
                    return false;
                // Each length is the low byte plus the high byte times 256, at most 65535. Three
                // steps therefore stay far below int overflow.
                offset += 2 + data[offset] + data[offset + 1] * 256;
                // The bound is checked after each step. Bytes left over after the third field are
                // allowed, so the data may be longer than its fields.
                if (offset > data.Length)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the SendCertificates command string based upon the passed in protocol type
        /// </summary>
        /// <param name="deviceProtocol">device protocol string</param>
        /// <param name="hfunctionID">functionID </param>
        /// <param name="strRKMSCEK">CEK certificate string</param>
        /// <param name="strRKMSCSK">CSK certificate string</param>
        /// <param name="strCommand">out  command string</param>
        /// <returns>
        /// 0: complete
        /// 1: Incorrect rkmsCEK
        /// 2: Incorrect rkmsCEK length
        /// 3: Incorrect rkmsCSK
        /// 4: Incorrect rkmsCSK length
        /// </returns>
        public static IDTechSDK.RETURN_CODE Create_SendCertificatesCommandStringWithFunctionID(string deviceProtocol, string hfunctionID, string strRKMSCEK, string strRKMSCSK, ref string strCommand)
        {
            // strCommand is reset first, so an early error return never leaves stale text in it.
            strCommand = "";

            // Only the first byte of the parsed function ID is used. It takes the place of the
            // fixed 0x0d that Create_SendCertificatesCommandString writes.
            byte functionID = IDTechSDK.Common.getByteArray(hfunctionID)[0];

            byte[] tempKEK1 = IDTechSDK.Common.getByteArray(strRKMSCEK);
            byte[] tempKEK2 = IDTechSDK.Common.getByteArray(strRKMSCSK);
            byte[] encrypted = new byte[0];
            byte[] cmdComplete = new byte[0];
            // The null and short checks give distinct codes 1 to 4 for the two certificates,
            // whereas RALRINOR_SendCertificates returns only 0 or 1.
            if (tempKEK1 == null)
                return (IDTechSDK.RETURN_CODE)1;
            if (tempKEK1.Length < 3)
                return (IDTechSDK.RETURN_CODE)2;

            if (tempKEK2 == null)
                return (IDTechSDK.RETURN_CODE)3;
            if (tempKEK2.Length < 3)
                return (IDTechSDK.RETURN_CODE)4;

            int kLen = tempKEK1.Length;
            int cLen = tempKEK2.Length;

            // Protocol names are compared exactly and with case. A name that matches neither
            // branch leaves cmdComplete zero-length, and 0 is still returned.
            if (deviceProtocol == "IDTECH_VIVOPAY")
            {
                // This is the same big-endian layout that RALRINOR_SendCertificates hands to an
                // IDTECH_VIVOPAY device, ending in four zero bytes.
                cmdComplete = new byte[kLen + cLen + 8];
                cmdComplete[0] = (byte)(kLen >> 8 & 0xff);
                cmdComplete[1] = (byte)(kLen & 0xff);
                System.Array.Copy(tempKEK1, 0, cmdComplete, 2, kLen);// Temp Certificate First
                cmdComplete[2 + kLen] = (byte)(cLen >> 8 & 0xff);
                cmdComplete[3 + kLen] = (byte)(cLen & 0xff);
                System.Array.Copy(tempKEK2, 0, cmdComplete, 4 + kLen, cLen); // Ephemeral Certificate second
            }
            if (deviceProtocol == "IDTECH_SPECTRUMPRO_USB") //Protocol Data Size 4 Bytes 0 -->Little Endian / 1 --->Big Endian-
            {
                // This is the same little-endian frame that RALRINOR_SendCertificates sends to
                // other protocols. Byte 3 is never written and stays 0, and bytes 4-5 hold the
                // total length minus 6.
                cmdComplete = new byte[kLen + cLen + 13];
                cmdComplete[0] = functionID; //Function ID
                cmdComplete[1] = 0x00;  //0x00 Current signature OID policy is not currently set to sha256WithRSAEncryption (1.2.840.113549.1.1.11) 
                cmdComplete[2] = 0x00; //data direction on, auto select protocol data seg.size field.
                cmdComplete[4] = (byte)((cmdComplete.Length - 6) & 0xff);
                cmdComplete[5] = (byte)(((cmdComplete.Length - 6) >> 8) & 0xff); //Last

                cmdComplete[6] = (byte)(((kLen)) & 0xff);
                cmdComplete[7] = (byte)(((kLen) >> 8) & 0xff);
                System.Array.Copy(tempKEK1, 0, cmdComplete, 8, kLen);// Temp Certificate First

                cmdComplete[8 + kLen]  = (byte)((cLen) & 0xff);
                cmdComplete[9 + kLen] = (byte)((cLen >> 8) & 0xff);
                System.Array.Copy(tempKEK2, 0, cmdComplete, 10 + kLen, cLen); // Ephemeral Certificate second 
            }
            // The whole frame, including the trailing zero bytes, is returned as upper-case hex.
            strCommand = IDTechSDK.Common.getHexStringFromBytes(cmdComplete).ToUpper();

            return 0;
        }

        /// <summary>
        /// Creates the SendCertificates command string based upon the passed in protocol type
        /// </summary>
        /// <param name="deviceProtocol">device protocol string</param>
        /// <param name="strRKMSCEK">CEK bytes string</param>
        /// <param name="strRKMSCSK">CSK bytes string</param>
        /// <param name="strCommand">out  command string</param>
        /// <returns>
        /// 0: complete
        /// 1: Incorrect rkmsCEK
        /// 2: Incorrect rkmsCEK length
        /// 3: Incorrect rkmsCSK
        /// 4: Incorrect rkmsCSK length
        /// </returns>
        public static IDTechSDK.RETURN_CODE Create_SendCertificatesCommandString(string deviceProtocol, string strRKMSCEK, string strRKMSCSK, ref string strCommand)
        {
            // strCommand is reset first so an early error return leaves no stale text.
            strCommand = "";

            byte[] tempKEK1 = IDTechSDK.Common.getByteArray(strRKMSCEK);
            byte[] tempKEK2 = IDTechSDK.Common.getByteArray(strRKMSCSK);
            byte[] encrypted = new byte[0];
            byte[] cmdComplete = new byte[0];
            // The codes 1 to 4 separate a null certificate from one shorter than three bytes, for
            // the CEK and the CSK in turn.
            if (tempKEK1 == null)
                return (IDTechSDK.RETURN_CODE)1;
            if (tempKEK1.Length < 3)
                return (IDTechSDK.RETURN_CODE)2;

            if (tempKEK2 == null)
                return (IDTechSDK.RETURN_CODE)3;
            if (tempKEK2.Length < 3)
                return (IDTechSDK.RETURN_CODE)4;

            int kLen = tempKEK1.Length;
            int cLen = tempKEK2.Length;

            // Any protocol name other than the two below leaves the frame zero-length, while 0 is
            // still returned.
            if (deviceProtocol == "IDTECH_VIVOPAY")
            {
                // This is the big-endian IDTECH_VIVOPAY layout: length, CEK, length, CSK, then
                // four zero bytes.
                cmdComplete = new byte[kLen + cLen + 8];
                cmdComplete[0] = (byte)(kLen >> 8 & 0xff);
                cmdComplete[1] = (byte)(kLen & 0xff);
                System.Array.Copy(tempKEK1, 0, cmdComplete, 2, kLen);// Temp Certificate First
                cmdComplete[2 + kLen] = (byte)(cLen >> 8 & 0xff);
                cmdComplete[3 + kLen] = (byte)(cLen & 0xff);
                System.Array.Copy(tempKEK2, 0, cmdComplete, 4 + kLen, cLen); // Ephemeral Certificate second
            }
            if (deviceProtocol == "IDTECH_SPECTRUMPRO_USB") //Protocol Data Size 4 Bytes 0 -->Little Endian / 1 --->Big Endian-
            {
                // This is the little-endian frame with the fixed function byte 0x0d, identical to
                // what RALRINOR_SendCertificates sends outside IDTECH_VIVOPAY.
                cmdComplete = new byte[kLen + cLen + 13];
                cmdComplete[0] = 0x0d; //Function ID
                cmdComplete[1] = 0x00;  //0x00 Current signature OID policy is not currently set to sha256WithRSAEncryption (1.2.840.113549.1.1.11) 
                cmdComplete[2] = 0x00; //data direction on, auto select protocol data seg.size field.
                cmdComplete[4] = (byte)((cmdComplete.Length - 6) & 0xff);
                cmdComplete[5] = (byte)(((cmdComplete.Length - 6) >> 8) & 0xff); //Last

                cmdComplete[6] = (byte)(((kLen)) & 0xff);
                cmdComplete[7] = (byte)(((kLen) >> 8) & 0xff);
                System.Array.Copy(tempKEK1, 0, cmdComplete, 8, kLen);// Temp Certificate First

                cmdComplete[8 + kLen]  = (byte)((cLen) & 0xff);
                cmdComplete[9 + kLen] = (byte)((cLen >> 8) & 0xff);
                System.Array.Copy(tempKEK2, 0, cmdComplete, 10 + kLen, cLen); // Ephemeral Certificate second 
            }
            strCommand = IDTechSDK.Common.getHexStringFromBytes(cmdComplete).ToUpper();

            return 0;
        }

        /// <summary>
        /// Creates the key request command string
        /// </summary>
        /// <param name="deviceProtocol">The device protocol string</param>
        /// <param name="rkmsNonce">A nonce value a hex string</param>
        /// <param name="strCommand">out command string</param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE Create_KeyRequestCommandString(string deviceProtocol,string rkmsNonce,ref string strCommand)
        {
            byte[] response = new byte[0];
            strCommand = "";
            //  Form Command to be Sent
            if (deviceProtocol == "IDTECH_VIVOPAY")
            {
                // For IDTECH_VIVOPAY the command data is the nonce string unchanged. This mirrors
                // RALRINOR_KeyRequest, where the nonce bytes are the whole B9/05 payload.
                strCommand = rkmsNonce;
                return (IDTechSDK.RETURN_CODE)0;
            }

            if (deviceProtocol == "IDTECH_SPECTRUMPRO_USB")
            {
                RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
                // IDTECH_SPECTRUMPRO_USB frames come from cmdStringKeyRequest, the same builder
                // RALRINOR_KeyRequest sends. A builder failure, or any other protocol name,
                // returns 1.
                if (ralrinor.cmdStringKeyRequest(rkmsNonce, ref strCommand))
                {
                    return (IDTechSDK.RETURN_CODE)0;
                }
            }
            return (IDTechSDK.RETURN_CODE)1;
        }

        /// <summary>
        /// Creates the key request command string with a specfied reader function id.(SPI and Spectrumpro only)
        /// </summary>
        /// <param name="rkmsNonce">A nonce value a hex string</param>
        /// <param name="functionID">Reader specific functionID for Remote Key Loading</param>
        /// <param name="strCommand">out command string</param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE Create_KeyRequestCommandStringFunctionID(string rkmsNonce, string functionID, ref string strCommand)
        {
            byte[] response = new byte[0];
            strCommand = "";
            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            // There is no protocol check here. The function ID is passed to the builder as a hex
            // string.
            if (ralrinor.cmdStringKeyRequestWithFunctionID(rkmsNonce, functionID, ref strCommand))
            {
                return (IDTechSDK.RETURN_CODE)0;
            }
            return (IDTechSDK.RETURN_CODE)1;
        }


        public static IDTechSDK.RETURN_CODE Create_SetKeysCommandString(string deviceProtocol, string rkmsKN, string rkmsAP, string rkmsKB, string rkmsKA, string rmksNonce, string rkmsSC, ref string strCommand, ref string responselog)
        {
            // An unknown protocol name returns 1 before anything else is touched.
            if (deviceProtocol != "IDTECH_VIVOPAY" && deviceProtocol != "IDTECH_SPECTRUMPRO_USB")
            {
                return (IDTechSDK.RETURN_CODE)1;
            }
            byte[] response = new byte[0];
            // The caller's rkmsSC is not used. It is replaced with the hex of a single zero byte
            // before either builder runs.
            byte[] SC = { 0 };

            rkmsSC = IDTechSDK.Common.getHexStringFromBytes(SC);

            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            IDTechSDK.RETURN_CODE retValue = (IDTechSDK.RETURN_CODE)1;
            responselog = "";
            if (deviceProtocol == "IDTECH_VIVOPAY")
            {
                // The IDTECH_VIVOPAY builder may fill responselog, and its text is kept whatever
                // the outcome.
                if (ralrinor.cmdStringSetKeyIDG(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref strCommand, ref responselog))
                {
                    return (IDTechSDK.RETURN_CODE)0;
                }
                return (IDTechSDK.RETURN_CODE)1;
            }
            else
            {
                if (deviceProtocol == "IDTECH_SPECTRUMPRO_USB")
                {
                    // The IDTECH_SPECTRUMPRO_USB builder has no log output, so a failure is logged
                    // here.
                    if (ralrinor.cmdStringSetKey(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref strCommand))
                    {
                        return (IDTechSDK.RETURN_CODE)0;
                    }
                    responselog = "CMDSTRING_FAIL.";
                    return (IDTechSDK.RETURN_CODE)1;
                }
            }

            return retValue;
        }
        /// <summary>
        /// Creates the SetKeys command string that includes a function ID
        /// </summary>
        /// <param name="deviceProtocol">device protocol</param>
        /// <param name="hfunctionID"> reader functionID</param>
        /// <param name="rkmsKN">Serial number of remote key management server serial number</param>
        /// <param name="rkmsAP">The payload object</param>
        /// <param name="rkmsKB">Ephemeral Key for authentication</param>
        /// <param name="rkmsKA">Key "KA" used for Authentication</param>
        /// <param name="rmksNonce">Nonce - sent from reader(SPI/SPP) </param>
        /// <param name="rkmsSC">Status Code</param>
        /// <param name="strCommand">out command string</param>
        /// <param name="responselog">out responselog</param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE Create_SetKeysCommandStringFunctionID(string deviceProtocol, string hfunctionID, string rkmsKN, string rkmsAP, string rkmsKB, string rkmsKA, string rmksNonce, string rkmsSC, ref string strCommand, ref string responselog)
        {
            // An unknown protocol name returns 1 before anything else is touched.
            if (deviceProtocol != "IDTECH_VIVOPAY" && deviceProtocol != "IDTECH_SPECTRUMPRO_USB")
            {
                return (IDTechSDK.RETURN_CODE)1;
            }
            byte[] response = new byte[0];
            byte[] SC = { 0 };

            // As in Create_SetKeysCommandString, the caller's status code is replaced with the hex
            // of a single zero byte.
            rkmsSC = IDTechSDK.Common.getHexStringFromBytes(SC);

            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            IDTechSDK.RETURN_CODE retValue = (IDTechSDK.RETURN_CODE)1;
            responselog = "";
            if (deviceProtocol == "IDTECH_VIVOPAY")
            {
                // The function ID is not used on the IDTECH_VIVOPAY path. Only the
                // IDTECH_SPECTRUMPRO_USB builder takes it.
                if (ralrinor.cmdStringSetKeyIDG(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref strCommand, ref responselog))
                {
                    return (IDTechSDK.RETURN_CODE)0;
                }
                return (IDTechSDK.RETURN_CODE)1;
            }
            else
            {
                if (deviceProtocol == "IDTECH_SPECTRUMPRO_USB")
                {
                    if (ralrinor.cmdStringSetKeyWithFunctionID(hfunctionID, rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref strCommand))
                    {
                        return (IDTechSDK.RETURN_CODE)0;
                    }
                    responselog = "CMDSTRING_FAIL.";
                    return (IDTechSDK.RETURN_CODE)1;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Creates the key verification command string
        /// </summary>
        /// <param name="deviceProtocol"></param>
        /// <param name="rmksNonce"></param>
        /// <param name="strCommand"></param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE Create_KeyVerificationCommandString(string deviceProtocol, string rmksNonce, ref string strCommand)
        {
            // An unknown protocol name returns 1.
            if (deviceProtocol != "IDTECH_VIVOPAY" && deviceProtocol != "IDTECH_SPECTRUMPRO_USB")
            {
                return (IDTechSDK.RETURN_CODE)1;
            }

            // The IDTECH_VIVOPAY builder's log is collected here and then dropped, because this
            // method has no log output.
            string responselog = "";

            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            if (deviceProtocol == "IDTECH_VIVOPAY")
            {
                if (ralrinor.cmdStringKeyVerificationIDG(rmksNonce, ref strCommand, ref responselog))
                {
                    return (IDTechSDK.RETURN_CODE)0;
                }
                return (IDTechSDK.RETURN_CODE)1;
            }

            // Because of the protocol check at the top, this is reached only for
            // IDTECH_SPECTRUMPRO_USB.
            if (ralrinor.cmdStringKeyVerification(rmksNonce, ref strCommand))
            {
                return (IDTechSDK.RETURN_CODE)0;
            }
            return (IDTechSDK.RETURN_CODE)1;
        }
        /// <summary>
        /// Creates the key verification command string with a specific functionID
        /// </summary>
        /// <param name="rmksNonce"></param>
        /// <param name="functionID"></param>
        /// <param name="strCommand"></param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE Create_KeyVerificationCommandStringFunctionID(string rmksNonce, string functionID, ref string strCommand)
        {
            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            // There is no protocol check here. The function ID is passed to the builder as a hex
            // string.
            if (ralrinor.cmdStringKeyVerificationFunctionID(rmksNonce, functionID, ref strCommand))
            {
                return (IDTechSDK.RETURN_CODE)0;
            }
            return (IDTechSDK.RETURN_CODE)1;
        }
        
        /// <summary>
        /// Parses the ASN1 token from the RALRINOR Service into its TLV components
        /// </summary>
        /// <param name="hPassword">password</param>
        /// <param name="hASN1">ASN1 token string</param>
        /// <param name="hTR31">returned TR-31 token string</param>
        /// <param name="hKeyType">out key type</param>
        /// <param name="hKSN">out KSN string</param>
        /// <param name="hKeySlot">out key slotstring</param>
        /// <param name="hKeyName">out key name</param>
        /// <param name="hCheckValue">out check value</param>
        /// <param name="responselog">out response log</param>
        /// <returns></returns>
        public static bool Parse_ASN1_Structure(string hPassword,string hASN1, ref string hTR31, ref string hKeyType, ref string hKSN,
                                         ref string hKeySlot, ref string hKeyName, ref string hCheckValue,ref  string responselog)
        {
            bool retValue = false;

            // An empty token, an empty password and a wrong password each return false with a log
            // message. The two password cases share the same message.
            if(string.IsNullOrEmpty(hASN1))
            {
                responselog = "No cipher to parse. Service return empty";
                return retValue;
            }

            if (string.IsNullOrEmpty(hPassword))
            {
                responselog = "No password. Set keys requires a password";
                return retValue;
            }

            // The != operator on strings is an ordinal, case-sensitive comparison with ASN_pwd.
            if (hPassword!=ASN_pwd)
            {
                responselog = "No password. Set keys requires a password";
                return retValue;
            }


            // Any exception raised while parsing is caught below and turned into false, with its
            // message in responselog. This includes a token too short for a declared length. Ref
            // outputs that were already assigned keep their new values.
            try
            {
                RALRINORUtility.RALRINOR rkm = new RALRINORUtility.RALRINOR();
                byte[] byte_ASN1 = IDTechSDK.Common.getByteArray(hASN1);
                // 1. get TR-31 TLV
                int index = 0;
                // Six fields are read in sequence. Each length is the single byte at index, the
                // byte after it is skipped, and the value starts at index+2. The next field begins
                // at index+length+2. Example: 03 00 A1 A2 A3 02 00 B1 B2 gives the TR-31 bytes
                // A1A2A3, then index 5 and the key type B1B2, then index 9.
                int tempLen0 = byte_ASN1[index];
                byte[] bTR31 = new byte[tempLen0];
                bTR31 = new byte[tempLen0];
                System.Array.Copy(byte_ASN1, index + 2, bTR31, 0, tempLen0);
                hTR31 = IDTechSDK.Common.getHexStringFromBytes(bTR31);
                index = index + bTR31.Length + 2;
                // 2. get key type TLV
                int tempLen1 = byte_ASN1[index];
                byte[] bKeyType = new byte[tempLen1];
                bKeyType = new byte[tempLen1];
                System.Array.Copy(byte_ASN1, index + 2, bKeyType, 0, bKeyType.Length);
                hKeyType = IDTechSDK.Common.getHexStringFromBytes(bKeyType);
                index = index + bKeyType.Length + 2;
                // 3. get KSN TLV
                int tempLen2 = byte_ASN1[index];
                byte[] bKSN = new byte[tempLen2];
                bKSN = new byte[tempLen2];

                System.Array.Copy(byte_ASN1, index + 2, bKSN, 0, bKSN.Length);
                hKSN = IDTechSDK.Common.getHexStringFromBytes(bKSN);
                index = index + bKSN.Length + 2;
                // 4. get key slot TLV
                int tempLen3 = byte_ASN1[index];
                byte[] bKeySlot = new byte[tempLen3];
                bKeySlot = new byte[tempLen3];
                System.Array.Copy(byte_ASN1, index + 2, bKeySlot, 0, bKeySlot.Length);
                hKeySlot = IDTechSDK.Common.getHexStringFromBytes(bKeySlot);
                index = index + bKeySlot.Length + 2;
                // 5. get key name TLV
                int tempLen4 = byte_ASN1[index];
                byte[] bKeyName = new byte[tempLen4];
                bKeyName = new byte[tempLen4];
                System.Array.Copy(byte_ASN1, index + 2, bKeyName, 0, bKeyName.Length);
                hKeyName = IDTechSDK.Common.getHexStringFromBytes(bKeyName);
                index = index + bKeyName.Length + 2;
                // 6. get check value TLV
                int tempLen5 = byte_ASN1[index];
                byte[] bCheckValue = new byte[tempLen5];
                bCheckValue = new byte[tempLen5];
                System.Array.Copy(byte_ASN1, index + 2, bCheckValue, 0, bCheckValue.Length);
                hCheckValue = IDTechSDK.Common.getHexStringFromBytes(bCheckValue);
                // This is reached only after all six fields have been read. On success responselog
                // is left as the caller passed it.
                retValue = true;
            }
            catch(Exception ex)
            {
                responselog = "Exception occurred parsing ASN1 Token = " + ex.Message.ToString();
            }
            return retValue;
        }

        /// <summary>
        /// Parse device Key Request response into constituent components
        /// </summary>
        /// <param name="deviceProtocol">device protocol</param>
        /// <param name="strCommandData">command data</param>
        /// <param name="KN">out KN protocol type</param>
        /// <param name="strRSA">out RSA string</param>
        /// <param name="deviceNonce">out deviceNonce string</param>
        /// <param name="responselog">out response log</param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE Parse_KeyRequest(string deviceProtocol, string strCommandData, ref string KN, ref string strRSA, ref string deviceNonce,ref string responselog)
        {
            byte[] outputencrypted = new byte[0];
            byte[] bKN = new byte[0];
            byte[] bRSA = new byte[0];
            byte[] bdeviceNonce = new byte[0];
            responselog = "";

            // An unknown protocol name returns 1 before any output is assigned.
            if (deviceProtocol != "IDTECH_VIVOPAY" && deviceProtocol != "IDTECH_SPECTRUMPRO_USB")
            {
                return (IDTechSDK.RETURN_CODE)1;
            }

            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            responselog = "";
            IDTechSDK.RETURN_CODE retValue;
            if (deviceProtocol == "IDTECH_VIVOPAY")
            {
                // For IDTECH_VIVOPAY the data must split into three length-prefixed fields.
                // Otherwise 3001 is returned and the three outputs are left unassigned.
                outputencrypted = IDTechSDK.Common.getByteArray(strCommandData);
                if (!HasLengthPrefixedFields(outputencrypted))
                {
                    return (IDTechSDK.RETURN_CODE)3001;
                }
                int i = 0;
            
                // KN
                bKN = new byte[outputencrypted[i + 0] + outputencrypted[i + 1] * 256];
                int temp0 = bKN.Length;
                i = temp0;
                // device nonce
                bdeviceNonce = new byte[outputencrypted[i + 2] + outputencrypted[i + 3] * 256];
                int temp1 = bdeviceNonce.Length;
                
                // rsa
                i = temp0 + temp1;
                bRSA = new byte[outputencrypted[i + 4] + outputencrypted[i + 5] * 256];
            
                // parse
                Array.Copy(outputencrypted, 2, bKN, 0, bKN.Length);
                Array.Copy(outputencrypted, 4 + bKN.Length, bdeviceNonce, 0, bdeviceNonce.Length);
                Array.Copy(outputencrypted, 6 + bKN.Length + bdeviceNonce.Length, bRSA, 0, bRSA.Length);
                if (outputencrypted.Length == 0)
                {
                    return (IDTechSDK.RETURN_CODE)3001;
                }
                retValue = 0;
            }
            else
            {
                retValue = 0;
                outputencrypted = IDTechSDK.Common.getByteArray(strCommandData);
                // Other protocols also need at least 13 bytes. Failing either check sets 2001 but
                // still falls through, so the outputs are written from the empty arrays.
                if (outputencrypted.Length < 13 || !HasLengthPrefixedFields(outputencrypted))
                {
                    retValue = (IDTechSDK.RETURN_CODE)2001;
                }
                else
                {
                    int i = 0;
                    // KN
                    bKN = new byte[outputencrypted[i + 0] + outputencrypted[i + 1] * 256];
                    int temp0 = bKN.Length;
                    i = temp0;
                    // device nonce
                    bdeviceNonce = new byte[outputencrypted[i + 2] + outputencrypted[i + 3] * 256];
                    int temp1 = bdeviceNonce.Length;
                    // rsa
                    i = temp0 + temp1;
                    bRSA = new byte[outputencrypted[i + 4] + outputencrypted[i + 5] * 256];
                
                    // parse
                    Array.Copy(outputencrypted, 2, bKN, 0, bKN.Length);
                    Array.Copy(outputencrypted, 4 + bKN.Length, bdeviceNonce, 0, bdeviceNonce.Length);
                    Array.Copy(outputencrypted, 6 + bKN.Length + bdeviceNonce.Length, bRSA, 0, bRSA.Length);
                }
            }
            // KN is not upper-cased, unlike deviceNonce and strRSA, so its letter case is whatever
            // getHexStringFromBytes produces.
            KN = IDTechSDK.Common.getHexStringFromBytes(bKN).ToString();
            deviceNonce = IDTechSDK.Common.getHexStringFromBytes(bdeviceNonce).ToUpper();
            strRSA = IDTechSDK.Common.getHexStringFromBytes(bRSA).ToUpper();

            return retValue;
        }
        /// <summary>
        /// Parse KeyVerification response into constituent components
        /// </summary>
        /// <param name="deviceProtocol">device protocol string</param>
        /// <param name="strCommandData">command data bytes</param>
        /// <param name="pedkKV">out kv string</param>
        /// <param name="pedkKA">out ka string</param>
        /// <param name="pedknonce">out pedknonce string</param>
        /// <param name="responselog">out responselog string</param>
        /// <returns></returns>
        public static IDTechSDK.RETURN_CODE Parse_KeyVerification(string deviceProtocol, string strCommandData, ref string pedkKV, ref string pedkKA, ref string pedknonce, ref string responselog)
        {
            // An unknown protocol name returns 1.
            if (deviceProtocol != "IDTECH_VIVOPAY" && deviceProtocol != "IDTECH_SPECTRUMPRO_USB")
            {
                return (IDTechSDK.RETURN_CODE)1;
            }

            string output;
            byte[] response = new byte[0];
            byte[] allData = new byte[0];
            byte[] outputencrypted = new byte[0];

            byte[] pedkKvKaNonce = null; ;
            byte[] pedkKACRC = null;
            byte[] PEDKKA = null;
            responselog = "";
            RALRINORUtility.RALRINOR ralrinor = new RALRINORUtility.RALRINOR();
            IDTechSDK.RETURN_CODE retValue = (IDTechSDK.RETURN_CODE)1;
            IDTechSDK.DEVICE_PROTOCOL_Types deviceProtocolType = IDTechSDK.IDT_Device.getProtocolType();
            responselog = "";
            if (deviceProtocol == "IDTECH_VIVOPAY")
            {
                // IDTECH_VIVOPAY data is split without a HasLengthPrefixedFields check. Malformed
                // input throws inside the try and returns 6.
                outputencrypted = IDTechSDK.Common.getByteArray(strCommandData);

                try
                {
                    int i = 0;
                    // The field order is the same as in RALRINOR_KeyVerification: the first field
                    // goes to pedkKV, the second to pedknonce and the third to pedkKA.
                    pedkKvKaNonce = new byte[outputencrypted[i] + outputencrypted[i + 1] * 256];
                    int temp = pedkKvKaNonce.Length;
                    i = temp;


                    pedkKACRC = new byte[outputencrypted[i + 2] + outputencrypted[i + 3] * 256];
                    int temp0 = pedkKACRC.Length;
                    i = temp + temp0;

                    PEDKKA = new byte[outputencrypted[i + 4] + outputencrypted[i + 5] * 256];
                    // A zero-length first field returns 1 here, whereas RALRINOR_KeyVerification
                    // returns 3 for the same case.
                    if (pedkKvKaNonce.Count() == 0)
                    {
                        responselog = responselog + "Blank PEDkKvKaNonce";
                        return (IDTechSDK.RETURN_CODE)1;
                    }

                    Array.Copy(outputencrypted, 2, pedkKvKaNonce, 0, pedkKvKaNonce.Length);
                    Array.Copy(outputencrypted, 4 + pedkKvKaNonce.Length, pedkKACRC, 0, pedkKACRC.Length);
                    Array.Copy(outputencrypted, 6 + pedkKvKaNonce.Length + pedkKACRC.Length, PEDKKA, 0, PEDKKA.Length);

                    pedkKV = IDTechSDK.Common.getHexStringFromBytes(pedkKvKaNonce);
                    output = "RALRINOR_KeyVerification\r\npedkKV = " + pedkKV.ToUpper() + "\r\n";
                    pedkKA = IDTechSDK.Common.getHexStringFromBytes(PEDKKA);
                    output = output + "pedkKA = " + pedkKA.ToUpper() + "\r\n";
                    pedknonce = IDTechSDK.Common.getHexStringFromBytes(pedkKACRC);
                    output = output + "pedknonce = " + pedknonce.ToUpper() + "\r\n";

                    responselog = "Parse_KeyRequest success.";
                    return 0;
                }
                catch (Exception)
                {
                    responselog = "KV failed with ";
                    responselog = responselog + "unable to parse-incomplete response.";
                    return (IDTechSDK.RETURN_CODE)6;
                }
            }
            else
            {
                // An empty data string skips parsing and returns the initial 1.
                if (!string.IsNullOrEmpty(strCommandData))
                {
                    retValue = (IDTechSDK.RETURN_CODE)6;
                    byte[] byte_strCommandData = IDTechSDK.Common.getByteArray(strCommandData);
                    // parseKeyVerification decides the outcome. True maps the arrays to the
                    // outputs as in the IDTECH_VIVOPAY branch and returns 0, while false returns 2
                    // with the outputs untouched.
                    if (ralrinor.parseKeyVerification(byte_strCommandData, ref pedkKvKaNonce, ref pedkKACRC, ref PEDKKA))
                    {
                        pedkKV = IDTechSDK.Common.getHexStringFromBytes(pedkKvKaNonce);
                        output = "RALRINOR_KeyVerification\r\npedkKV = " + pedkKV.ToUpper() + "\r\n";
                        pedkKA = IDTechSDK.Common.getHexStringFromBytes(PEDKKA);
                        output = output + "pedkKA = " + pedkKA.ToUpper() + "\r\n";
                        pedknonce = IDTechSDK.Common.getHexStringFromBytes(pedkKACRC);
                        output = output + "pedknonce = " + pedknonce.ToUpper() + "\r\n";
                        responselog = "KEY_VERIFY_SUCCESS.";
                        retValue = (IDTechSDK.RETURN_CODE)0;
                    }
                    else
                    {
                        string hexString = IDTechSDK.Common.getHexStringFromBytes(byte_strCommandData);
                        responselog = "KEY_VERIFY_FAIL.\r\n";
                        return (IDTechSDK.RETURN_CODE)2;
                    }
                }
                return retValue;
            }
        }
    }
}
