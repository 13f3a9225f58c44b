/*
 * Wraps individual card-reader commands. Each method sends a buffer through the SDK and copies
 * fields from fixed offsets of the reply into ref parameters. Some methods accept a reply only
 * when byte 3 is ACK, or decode an escape-coded error. Others read a status byte that may sit two
 * positions later. Firmware updates resolve a connection from the device type, connection type and
 * address, run on the instance classDict returns, and hand the image to a background task through
 * instance fields. The two key-injection flows use the serial number and device replies to drive a
 * key server, either through a utility API with results reported by callback, or through a fixed
 * series of HTTP GETs whose JSON replies carry the next device message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IDTechSDK;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Messaging;
using System.ComponentModel.Design;
using System.Runtime.Hosting;
using System.Security.Principal;
using System.Diagnostics.Eventing.Reader;
using System.Security.Cryptography;
using System.Linq.Expressions;
using static IDTechSDK.IDTechComm;
using RALRINORUtility;
using RALRINORWeb;

namespace VP3300_device
{
    internal partial class IDTech_device
    {
        #region DeviceSpecificMethods

        #region Firmware

        /// <summary>
        /// Starts a VP3300 firmware update with the given firmware data.
        /// The update runs in the background; the method returns as soon as it has been started.
        /// </summary>
        /// <param name="firmwareData"> firmware data</param>
        /// <param name="ip">the IP address of the device</param>
        /// <returns>RETURN_CODE</returns>
        private IDTechSDK.RETURN_CODE _device_updateDeviceFirmware(byte[] firmwareData, string ip, IDTechSDK.IDTechComm comm)
        {
            // A missing image or one under 2048 bytes is rejected before any state changes, so a
            // short buffer never reaches the background task.
            if (firmwareData == null || firmwareData.Length < 2048)
            {
                return IDTechSDK.RETURN_CODE.INVALID_FIRMWARE_LENGTH;
            }
            // The image is copied, so later changes the caller makes to firmwareData do not affect
            // the transfer. The background task takes no arguments, so the copy and the connection
            // are handed over through the firmwareFile and fwComm instance fields.
            firmwareFile = new byte[firmwareData.Length];
            Array.Copy(firmwareData, firmwareFile, firmwareFile.Length);
            fwComm = comm;
            // Runs updateFirmware on the thread pool with no cancellation. A second start replaces
            // the shared firmwareFile and fwComm values for whatever reads them next.
            Task.Factory.StartNew(() => { updateFirmware(); }, System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            // SUCCESS here only means the task was queued; this method does not report the outcome
            // of the transfer.
            return IDTechSDK.RETURN_CODE.SUCCESS;
        }


        /// <summary>
        /// Checks the length of the firmware data for the given firmware type.
        /// The update itself is not started.
        /// </summary>
        /// <param name="type">firmware type, B means encrypted</param>
        /// <param name="firmwareData"> firmware data</param>
        /// <param name="ip">the IP address of the device</param>
        /// <returns>RETURN_CODE</returns>
        private IDTechSDK.RETURN_CODE _device_updateFirmwareType2(IDTechSDK.FIRMWARE_TYPE type, byte[] firmwareData, string ip, IDTechSDK.IDTechComm comm)
        {
            // Applies the same 2048-byte minimum as the other firmware entry point.
            if (firmwareData == null || firmwareData.Length < 2048)
            {
                return IDTechSDK.RETURN_CODE.INVALID_FIRMWARE_LENGTH;
            }

            // Passing the length check is the whole success condition; no device traffic happens
            // here.
            return IDTechSDK.RETURN_CODE.SUCCESS;
        }

        /// <summary>
        /// Update a device firmware through the connection of the given device.
        /// </summary>
        /// <param name="firmwareData">the firmware data</param>
        /// <param name="ip">the IP address of the device</param>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_updateFirmware(byte[] firmwareData, string firmwareName, int encryptionType, byte[] keyBlob, string ip)
        {
            // A null ip stays null and is passed on unchanged; only an empty string is replaced by
            // the SDK's current device address.
            if (ip != null)
            {
                if (ip.Length == 0)
                    ip = IDTechSDK.IDT_Device._ip;
            }
            // The connection is looked up from the current device type and connection type plus
            // the address. Without one, the update fails before any command is sent.
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return IDTechSDK.RETURN_CODE.FAILED;

            // The update runs on the instance classDict returns for this address, and that
            // instance owns the firmwareFile and fwComm fields set later.
            return classDict(ip)._device_updateFirmware(firmwareData, firmwareName, encryptionType, keyBlob, ip, comm);
        }


        /// <summary>
        /// Update a device firmware.
        /// Sends the firmware command and, once acknowledged, starts the update in the background.
        /// </summary>
        /// <param name="firmwareData">the firmware data</param>
        /// <param name="ip">the IP address of the device</param>
        /// <returns>RETURN_CODE</returns>
        private IDTechSDK.RETURN_CODE _device_updateFirmware(byte[] firmwareData, string firmwareName, int encryptionType, byte[] keyBlob, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] response = new byte[256];
            byte[] firmwareCommand = new byte[256];
            if (firmwareCommand.Length < 32)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }

            // Uses the resolved connection rather than the static SDK channel, with the firmware
            // command timeout.
            IDTechSDK.RETURN_CODE returnCode = comm.executeCommand(firmwareCommand, ref response, LOGGING_ENABLED, CMD_FW_commandTimeout);
            if (returnCode != IDTechSDK.RETURN_CODE.SUCCESS)
            {
                return returnCode;
            }
            // A reply is accepted only when byte 3 is ACK and the reply is at least 8 bytes long.
            // Otherwise, a 5- or 7-byte reply starting with ESCAPE carries its own error code in
            // bytes 1 and 2.
            if (response[3] != ACK || response.Length < 8)
            {
                if (response.Length == 5 || response.Length == 7)
                {
                    if (response[0] == ESCAPE)
                    {
                        // Error bytes are read big-endian: 0x01 then 0x02 gives 0x0102, which is
                        // cast directly to RETURN_CODE.
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }
                // Any other rejected reply is reported as INVALID_ACK.
                return IDTechSDK.RETURN_CODE.INVALID_ACK;
            }

            // The image is stored and the task started only after the device acknowledged the
            // command, so a rejected command leaves firmwareFile and fwComm untouched.
            firmwareFile = new byte[firmwareData.Length];
            Array.Copy(firmwareData, firmwareFile, firmwareFile.Length);
            fwComm = comm;
            Task.Factory.StartNew(() => { updateFirmware(); }, System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            // returnCode is SUCCESS at this point; as with the other entry point, the method does
            // not wait for the transfer.
            return returnCode;
        }


        /// <summary>
        /// Retrieves the KSN.  Then processes the data that is returned based on the type.
        /// </summary>
        /// <param name="type">Result using which type of Device</param>
        /// <param name="KSN">KSN of the device</param>
        public static IDTechSDK.RETURN_CODE device_getSpectrumProKSN(int type, ref byte[] KSN)
        {
            byte[] response = new byte[256];
            byte[] command = new byte[256];
            if (command.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }

            // Goes through the static SDK channel with its default timeout, not a per-address
            // connection.
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref response, LOGGING_ENABLED, "");
            if (returnCode != IDTechSDK.RETURN_CODE.SUCCESS)
            {
                return returnCode;
            }
            // Uses the same ACK and escape-code handling as the firmware command.
            if (response[3] != ACK || response.Length < 8)
            {
                if (response.Length == 5 || response.Length == 7)
                {
                    if (response[0] == ESCAPE)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }
                return IDTechSDK.RETURN_CODE.INVALID_ACK;
            }

            // Byte 5 of the reply gives the KSN length and the KSN itself starts at byte 6. A zero
            // length yields an empty array and skips the rearrangement.
            KSN = new byte[response[5]];
            if (KSN.Length > 0)
            {
                Array.Copy(response, 6, KSN, 0, KSN.Length);
                // For type 1 the first four bytes are rewritten, which needs a KSN of at least
                // four bytes; bytes from index 4 on are kept.
                if (type == 1)
                {
                    // The 22-bit value is read from the original bytes 0 to 2 before any of them
                    // are overwritten, because the following assignments reuse its parts.
                    Int32 deviceSN = (Int32)(KSN[0] | KSN[1] << 8 | (KSN[2] & 0x3f) << 16);

                    // Example with leading bytes 12 34 C5: deviceSN is 0x053412. The bytes become
                    // C0 (the top two bits of the old byte 2), 35 (34 OR the low six bits 05), 34
                    // and 12.
                    KSN[0] = (byte)(0xC0 & KSN[2]);
                    KSN[1] = (byte)(KSN[1] | ((deviceSN >> 16) & 0x3F));
                    KSN[2] = (byte)((deviceSN >> 8) & 0xFF);
                    KSN[3] = (byte)(deviceSN & 0xFF);
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Queries the status of the MAC authorization of the specified slot.
        /// Get MAC KSN
        /// </summary>
        /// <param name="type">Result using which type of Device</param>
        /// <param name="slot">MAC slot</param>
        /// <param name="KSN">value of actived MAC</param>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_getMAC_KSN(int type, int slot, ref byte[] KSN)
        {
            bool isExtendedCommand = true;
            byte[] response = new byte[256];
            byte[] command = new byte[256];

            if (command.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref response, isExtendedCommand, "");

            return (returnCode);
        }

        /// <summary>
        /// Get Dynamic Registration Status
        /// </summary>
        /// <param name="codeDRS">register status</param>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_getDRS(ref byte[] codeDRS)
        {
            bool isExtendedCommand = true;
            byte[] response = new byte[256];
            byte[] command = new byte[256];

            if (command.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref response, isExtendedCommand, "");

            return returnCode;
        }


        /// <summary>
        /// Retrieves the list of AIDs from the device.
        /// </summary>
        /// <param name="response">the AIDs, one entry per AID</param>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_retrieveAIDList(ref byte[][] response)
        {
            byte[] resp = new byte[256];
            byte[] cmd = new byte[256];

            if (cmd.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }
            // Sent through the static SDK channel with the MAC command timeout.
            IDTechSDK.RETURN_CODE ret = IDTechSDK.IDTechComm.sendCommand(cmd, ref resp, LOGGING_ENABLED, CMD_MAC_commandTimeout, "");
            if (ret != IDTechSDK.RETURN_CODE.SUCCESS)
            {
                return ret;
            }
            // An 8-byte reply whose byte 4 is zero is treated as the device not supporting this
            // TLV data format.
            if (resp.Length == 8 && resp[4] == 0x00)
                return IDTechSDK.RETURN_CODE.ICC_EMV_TLV_DATA_FORMAT_NOTSUPPORTED;

            // Replies whose byte 8 is 0xED or 0x7F carry two extra bytes. In that case the status
            // moves from byte 8 to byte 10 and the data from byte 10 to byte 12.
            int offset = 0;
            if (resp.Length > 9)
            {
                if (resp[8] == 0xED || resp[8] == 0x7F)
                {
                    offset = 2;
                }
            }
            // A nonzero status byte is turned into an error code together with byte 6 of the
            // reply.
            if (resp != null && resp.Length > 10 && resp[8 + offset] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(resp[6], resp[8 + offset]);
            }

            // Everything after the status area is the TLV payload given to the FFE4 parser, which
            // yields one dictionary per entry.
            byte[] resData = new byte[resp.Length - (10 + offset)];
            Array.Copy(resp, 10 + offset, resData, 0, resData.Length);

            Dictionary<string, Dictionary<string, string>>[] dicttlv = IDTechSDK.Common.processTLVByFFE4(resData);

            // When the parser finds no entries, response is left as the caller passed it.
            if (dicttlv.Count() > 0)
            {
                // Sized for every parsed entry, but only entries with an AID group holding a
                // Response value are stored, so index can end below the count.
                response = new byte[dicttlv.Count()][];
                int index = 0;
                foreach (Dictionary<string, Dictionary<string, string>> dict in dicttlv)
                {
                    Dictionary<string, string> dicDate = new Dictionary<string, string>();
                    if (dict.TryGetValue(IDTechSDK.Common.AIDstring, out dicDate))
                    {
                        string hexbyte = null;
                        string hexResponse = null;
                        if (dicDate.TryGetValue("Response", out hexResponse))
                        {
                            dicDate.TryGetValue("Name", out hexbyte);
                            // Each stored item is built from hex text: 9F0601, the Name value,
                            // 9F7C, then the Response value. A missing Name adds nothing to the
                            // string, since concatenating null gives an empty piece.
                            byte[] data = IDTechSDK.Common.getByteArray("9F0601" + hexbyte + "9F7C" + hexResponse);
                            // The byte at index 4 is then overwritten with the byte count of
                            // Response; for example, "A0B1C2" gives 3.
                            data[4] = (byte)(hexResponse.Length / 2);
                            response[index++] = data;
                        }
                    }
                }
                // Trims the array to the filled entries through a temporary copy, so no null slots
                // reach the caller. When nothing matched, the result is an empty array.
                byte[][] buf = new byte[index][];
                for (int i = 0; i < index; i++)
                {
                    buf[i] = response[i];
                }
                response = new byte[index][];
                for (int i = 0; i < index; i++)
                {
                    response[i] = buf[i];
                }
            }

            return ret;

        }


        /// <summary>
        /// Self Check.
        /// </summary>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_selfCheck()
        {
            byte[] response = new byte[256];
            byte[] command = new byte[256];

            if (command.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }
            // Uses the EMV command timeout; only the transport result is returned and the reply
            // content is not inspected.
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref response, LOGGING_ENABLED, CMD_EMV_commandTimeout, "");
            return returnCode;

        }



        /// <summary>
        /// PCI Backdoor Key Verification
        /// </summary>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_verifyBackdoorKey()
        {
            byte[] response = new byte[256];
            byte[] command = new byte[256];

            if (command.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }

            // Success means only that the exchange completed; the reply is not checked for ACK.
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref response, LOGGING_ENABLED, "");

            return returnCode;
        }



        /// <summary>
        /// Generate Nonce for Protect
        /// </summary>
        /// <param name="hostnonce">nonce of the host</param>
        /// <param name="devicenonce">nonce returned by the device</param>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_getNonce(byte[] hostnonce, ref byte[] devicenonce)
        {
            byte[] response = new byte[256];
            byte[] grsiCommand = new byte[256];

            if (grsiCommand.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(grsiCommand, ref response, LOGGING_ENABLED, "");
            if (returnCode != IDTechSDK.RETURN_CODE.SUCCESS)
            {
                return returnCode;
            }
            // Uses the same ACK and escape-code handling as the other single-command queries.
            if (response[3] != ACK || response.Length < 8)
            {
                if (response.Length == 5 || response.Length == 7)
                {
                    if (response[0] == ESCAPE)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }
                return IDTechSDK.RETURN_CODE.INVALID_ACK;
            }

            // The device nonce is the 16 bytes starting at byte 7 of an acknowledged reply.
            devicenonce = new byte[16];
            Array.Copy(response, 7, devicenonce, 0, 16);
            return returnCode;
        }
        #endregion

        /// <summary>
        /// Sends a request to the designated url and returns the response.
        /// </summary>
        /// <param name="url">Request url which containing the data to be submitted.</param>
        /// <returns>requst content</returns>
        private static string postURL(string url)
        {
            // DownloadString performs an HTTP GET, so all submitted data travels in the URL. A
            // WebException from a failed request propagates to the caller.
            WebClient webClient = new WebClient();
            return webClient.DownloadString(url);

        }

        /// <summary>
        /// RALRINOR for Symmetric Key
        /// </summary>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_SymmetricRALRINOR()
        {
            // Reports the symmetric flow as unsupported without contacting the device.
            return RETURN_CODE.FUNCTION_NOT_SUPPORTED_BY_DEVICE;
        }

        /// <summary>
        /// Use device to start the "RALRINOR with PKI" task.
        /// Reads the serial number and the device certificate, lets the key server process them
        /// and reports the progress and the result through RALRINOR callbacks.
        /// </summary>
        public static void device_startRALRINOR_PKI_Task()
        {
            // Every outcome, including exceptions, is reported through sendRALRINORCallback
            // instead of a return value.
            try
            {
                string serial = "";
                string user = WindowsIdentity.GetCurrent().Name;
                string firmware = "";

                string ip = IDT_Device._ip;
                // The connection for the current address may be null, so each use below is
                // guarded.
                IDTechComm comm = IDTechComm.currentComm(ip);

                // The first callback marks the start of the task, with an empty payload because
                // firmware is still empty.
                IDTechSDK.IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(firmware), RETURN_CODE.RESPONSE_AVAILABLE, ip);
                if (comm != null)
                {
                    // ralrinorUpdate is set only for the duration of each serial-number read and
                    // is cleared right after it.
                    comm.ralrinorUpdate = true;
                }
                RETURN_CODE ret = IDT_Device.SharedController.config_getSerialNumber(ref serial, "");
                if (comm != null)
                {
                    comm.ralrinorUpdate = false;
                }
                // A failed read, or a null or empty serial, gets exactly one retry. If the retry
                // also fails, a FAILED callback ends the task.
                if (ret != RETURN_CODE.SUCCESS || serial == null || serial.Length == 0)
                {
                    if (comm != null)
                    {
                        comm.ralrinorUpdate = true;
                    }
                    RETURN_CODE ret2 = IDT_Device.SharedController.config_getSerialNumber(ref serial, "");
                    if (comm != null)
                    {
                        comm.ralrinorUpdate = false;
                    }
                    if (ret2 != RETURN_CODE.SUCCESS || serial == null || serial.Length == 0)
                    {
                        IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, null, RETURN_CODE.FAILED, ip);
                        {
                            return;
                        }
                    }
                }

                new RALRINORUtility.XML();
                byte[] devCert = null;
                byte[] devCertLen = null;
                // A certificate is required: a failed read or an empty certificate ends with
                // FAILED. A SUCCESS with a null certificate throws on Length and reaches the catch
                // block, which also reports FAILED.
                if (GetDeviceCert2(ref devCert, ref devCertLen) == RETURN_CODE.SUCCESS)
                {
                    if (devCert.Length == 0)
                    {
                        IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, null, RETURN_CODE.FAILED, ip);
                        {
                            return;
                        }
                    }
                }
                else
                {
                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, null, RETURN_CODE.FAILED, ip);
                    {
                        return;
                    }
                }

                string webRequestBase64 = "";
                string webResponseBase64 = "";
                int iLoop = 0;  //start number. 
                // The loop body runs at most once: each path either returns or sets iLoop past the
                // limit and breaks.
                while (iLoop < 5)
                {
                    bool rkiProcessed = API.ProcessRKIPKI(IDT_Device.getProtocolType(), serial, devCert, ref webResponseBase64, ref webRequestBase64);
                    // The server reply string doubles as an error signal. "-3" means the server
                    // could not be reached and "-1" means a rejected parameter, and each is
                    // reported with its own code.
                    if (webResponseBase64 == "-3")
                    {
                        IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(firmware), RETURN_CODE.URL_CANT_REACH_TO_SERVER, ip);
                        return;
                    }
                    if (webResponseBase64 == "-1")
                    {
                        IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(firmware), RETURN_CODE.RALRINOR_PARAMETER_INCORRECT, ip);
                        return;
                    }
                    iLoop = 99;

                    // Otherwise the request string is passed back with SUCCESS or FAILED,
                    // according to the API's boolean result.
                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(webRequestBase64), rkiProcessed ? RETURN_CODE.SUCCESS : RETURN_CODE.FAILED, ip);
                    break;
                }
            }
            catch (Exception ex)
            {
                // The exception text, encoded as ASCII, becomes the payload of the FAILED
                // callback.
                IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, Encoding.ASCII.GetBytes(ex.ToString()), RETURN_CODE.FAILED, IDT_Device._ip);
                return;
            }
        }


        /// <summary>
        /// Starts remote key injection by relaying the device responses to the key server
        /// and sending the server's messages to the device.
        /// </summary>
        public static RETURN_CODE device_startRALRINOR()
        {
            string serial = null;
            byte[] defaultKSNlen = null;
            // The serial number is read up to twice; a second failure ends the flow with
            // SERIALNO_NOTSET.
            RETURN_CODE result = IDT_Device.sharedController.config_getSerialNumber(ref serial, "");
            if (result != RETURN_CODE.SUCCESS)     //if fails, try again. 
            {
                result = IDT_Device.sharedController.config_getSerialNumber(ref serial, "");
                if (result != RETURN_CODE.SUCCESS)
                {
                    return  RETURN_CODE.SERIALNO_NOTSET;
                }
            }

            // The server receives the hex of the SDK's last raw response, read right after the
            // serial command, not the parsed serial string.
            String strSN = IDTechSDK.Common.getHexStringFromBytes(IDTechSDK.IDTechComm._lastResponse);

            // The firmware query writes its output into serial, replacing the serial text. Its raw
            // reply, captured right after, becomes the second part of the first URL.
            result = device_getFirmwareVersion(ref serial, "");
            if (result != RETURN_CODE.SUCCESS)
            {
                return RETURN_CODE.LAST_RESPONSE_NEEDED;
            }
             
            String firmware = IDTechSDK.Common.getHexStringFromBytes(IDTechSDK.IDTechComm._lastResponse);

            //send last rsp to server
            string url = CmdString.KeyServer + "api/sendlastrsp/" + strSN + "/" + firmware;
            // The first server reply is JSON whose cmd field holds the first command for the
            // device.
            string jsonResponse = postURL(url);

            // Every server reply is checked the same way. A ret value starting with ERR, in any
            // case, ends the flow with the reason field read as hex; for example, "F1" becomes
            // 241. A non-hex reason throws FormatException.
            if (getJsonValue(jsonResponse, "ret").ToUpper().StartsWith("ERR "))
            {
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(jsonResponse, "reason"), 16);
            }
            else
            {
                // inRALRINOR is raised only around each device exchange and lowered right after
                // it, before the result is checked.
                IDTechComm.inRALRINOR = true;
                string data = getJsonValue(jsonResponse, "cmd");
                // A leading 0x is stripped so the command is passed on as plain hex.
                if (data.StartsWith("0x"))
                    data = data.Substring(2);


                result = device_sendDataCommand(data, LOGGING_ENABLED, ref defaultKSNlen);

                IDTechComm.inRALRINOR = false;
                if (result != RETURN_CODE.SUCCESS)
                {
                    return result;
                }

                // The device's raw reply goes to getrsp, and the dataMessage field of the answer
                // carries the next device command.
                String rspDataString = IDTechSDK.Common.getHexStringFromBytes(IDTechSDK.IDTechComm._lastResponse);
                // send response to server and get response
                jsonResponse = postURL(CmdString.KeyServer + "api/getrsp/" + rspDataString);

                if (getJsonValue(jsonResponse, "ret").ToUpper().StartsWith("ERR "))
                {
                    return (RETURN_CODE)Convert.ToInt32(getJsonValue(jsonResponse, "reason"), 16);
                }
                else
                {
                    IDTechComm.inRALRINOR = true;
                    data = getJsonValue(jsonResponse, "dataMessage");
                    if (data.StartsWith("0x"))
                        data = data.Substring(2);

                    result = device_sendDataCommand(data, LOGGING_ENABLED, ref defaultKSNlen);

                    IDTechComm.inRALRINOR = false;

                    if (result != RETURN_CODE.SUCCESS)
                    {
                        return result;
                    }

                    // The third round posts the latest reply together with the serial. The
                    // answer's dataMessage is then sent through the extended call with 1500 as its
                    // timeout argument and false as its last flag.
                    String rspDataString1 = IDTechSDK.Common.getHexStringFromBytes(IDTechSDK.IDTechComm._lastResponse);
                    // send response to server and get response
                    jsonResponse = postURL(CmdString.KeyServer + "api/sendlastrsp/" + strSN + "/" + rspDataString1);

                    if (getJsonValue(jsonResponse, "ret").ToUpper().StartsWith("ERR "))
                    {
                        return (RETURN_CODE)Convert.ToInt32(getJsonValue(jsonResponse, "reason"), 16);
                    }
                    else
                    {
                        IDTechComm.inRALRINOR = true;
                        data = getJsonValue(jsonResponse, "dataMessage");
                        if (data.StartsWith("0x"))
                            data = data.Substring(2);

                        result = device_sendDataCommand_ext(data, LOGGING_ENABLED, ref defaultKSNlen, 1500, false);
                        IDTechComm.inRALRINOR = false;

                        if (result != RETURN_CODE.SUCCESS)
                        {
                            return result;
                        }
                        // The final device reply is posted to RepeatUntilClosed. Unless that
                        // answer reports ERR, the flow ends with SUCCESS and sends no further
                        // device command.
                        String rspDataString2 = IDTechSDK.Common.getHexStringFromBytes(IDTechSDK.IDTechComm._lastResponse);
                        // send response to server and get response
                        jsonResponse = postURL(CmdString.KeyServer + "api/RepeatUntilClosed/" + strSN + "/" + rspDataString2);

                        if (getJsonValue(jsonResponse, "ret").ToUpper().StartsWith("ERR "))
                        {
                            return (RETURN_CODE)Convert.ToInt32(getJsonValue(jsonResponse, "reason"), 16);
                        }
                        return RETURN_CODE.SUCCESS;
                    }
                }
            }
        }

        /// <summary>
        /// This function polls the SCR slot of a card reader.
        /// </summary>
        /// <param name="status">the returned status of the reader</param>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_pollCardReader(ref byte[] status)
        {
            byte[] response = new byte[256];
            byte[] grsiCommand = new byte[256];

            if (grsiCommand.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(grsiCommand, ref response, LOGGING_ENABLED, "");
            if (returnCode != IDTechSDK.RETURN_CODE.SUCCESS)
            {
                return returnCode;
            }
            // Uses the same ACK and escape-code handling as the other single-command queries.
            if (response[3] != ACK || response.Length < 8)
            {
                if (response.Length == 5 || response.Length == 7)
                {
                    if (response[0] == ESCAPE)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }
                return IDTechSDK.RETURN_CODE.INVALID_ACK;
            }

            status = new byte[2];
            // The two status bytes are bytes 6 and 7 of an acknowledged reply.
            Array.Copy(response, 6, status, 0, 2);
            return returnCode;
        }

        /// <summary>
        /// Query the voltage of the device's battery
        /// </summary>
        /// <param name="voltage">voltage of the device's battery</param>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_getBatteryVoltage(ref string voltage)
        {
            byte[] response = new byte[256];
            byte[] command = new byte[256];

            if (command.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref response, LOGGING_ENABLED, "");
            if (returnCode != IDTechSDK.RETURN_CODE.SUCCESS)
            {
                return returnCode;
            }

            if (response[3] != ACK || response.Length < 8)
            {
                if (response.Length == 5 || response.Length == 7)
                {
                    if (response[0] == ESCAPE)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }
                return IDTechSDK.RETURN_CODE.INVALID_ACK;
            }

            // The payload is the reply length minus 7, copied from byte 5; for example, a 14-byte
            // reply gives bytes 5 through 11.
            byte[] result = new byte[response.Length - 7];

            for (int i = 0; i < response.Length - (4 + 3); i++)
            {
                result[i] = response[i + 5];
            }

            // Only a payload of exactly 7 bytes is decoded as UTF-8 text; any other length yields
            // an empty string rather than an error.
            if (result.Length == 7)
            {
                voltage = System.Text.Encoding.UTF8.GetString(result);
            }
            else
            {
                voltage = "";
            }

            return returnCode;
        }



        /// <summary>
        /// Gets the device's current date/time.
        /// </summary>
        /// <param name="dateTime">dateTime is an out parameter that will hold a byte array representation of the device's date/time</param>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_getDateTime(ref byte[] dateTime)
        {
            byte[] response = new byte[256];
            byte[] grsiCommand = new byte[256];
            // Sub-command 0x05 of the DUKPT control command supplies the first three bytes of the
            // result.
            grsiCommand = IDTechSDK.Common.grsiP2Command(IDTechSDK.Common.ICC_CMD_DUKPT_CONTROL, 0x05);
            if (grsiCommand.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(grsiCommand, ref response, LOGGING_ENABLED, "");
            if (returnCode != IDTechSDK.RETURN_CODE.SUCCESS)
            {
                return returnCode;
            }
            int offset = 0;
            // Replies whose byte 8 is 0xED or 0x7F shift the status byte by two, as in the AID
            // list.
            if (response.Length > 9)
            {
                if (response[8] == 0xED || response[8] == 0x7F)
                {
                    offset = 2;
                }
            }
            // The error code is built from byte 8 and the status byte, while the AID list uses
            // byte 6.
            if (response[10 + offset] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[8], response[10 + offset]);
            }

            // The result has seven bytes: bytes 0 to 2 from sub-command 0x05, bytes 3 to 5 from
            // sub-command 0x07, and byte 6 fixed at zero. Both copies start at reply byte 11
            // without the offset shift.
            dateTime = new byte[7];
            if (response != null && response.Length > 11)
            {
                Array.Copy(response, 11, dateTime, 0, 3);
            }
            grsiCommand = IDTechSDK.Common.grsiP2Command(IDTechSDK.Common.ICC_CMD_DUKPT_CONTROL, 0x07);
            // The caller receives this second request's return code. Its reply is copied only when
            // longer than 11 bytes; otherwise bytes 3 to 5 stay zero.
            returnCode = IDTechSDK.IDTechComm.sendCommand(grsiCommand, ref response, LOGGING_ENABLED, "");
            if (response != null && response.Length > 11)
            {
                Array.Copy(response, 11, dateTime, 3, 3);
            }
            dateTime[6] = 0x00;
            return returnCode;
        }



        /// <summary>
        /// Sets the device's date/time.
        /// </summary>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_setDateTime()
        {
            byte[] response = new byte[256];
            byte[] grsiCommand = new byte[256];

            //Build a Date Time string from the current PC Date Time  (6 Bytes) 
            DateTime pcDateTime = DateTime.Now;

            // Fields are packed seconds first: 14:05:09 gives "090514", followed by day, month and
            // two-digit year.
            string dtTime = pcDateTime.ToString("ssmmHHddMMyy");

            // Sub-command 0x02 carries the formatted time as its data.
            grsiCommand = IDTechSDK.Common.grsiP2Command(IDTechSDK.Common.ICC_CMD_DUKPT_CONTROL, 0x02, IDTechSDK.Common.getByteArray(dtTime));

            if (grsiCommand.Length < 20)
            {
                return IDTechSDK.RETURN_CODE.INVALID_COMMAND_LENGTH;
            }

            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(grsiCommand, ref response, LOGGING_ENABLED, "");
            if (returnCode != IDTechSDK.RETURN_CODE.SUCCESS)
            {
                return returnCode;
            }

            // The clock is read again so that sub-command 0x06 carries a fresh time, not the one
            // sent first.
            pcDateTime = DateTime.Now;

            dtTime = pcDateTime.ToString("ssmmHHddMMyy");

            grsiCommand = IDTechSDK.Common.grsiP2Command(IDTechSDK.Common.ICC_CMD_DUKPT_CONTROL, 0x06, IDTechSDK.Common.getByteArray(dtTime));
            returnCode = IDTechSDK.IDTechComm.sendCommand(grsiCommand, ref response, LOGGING_ENABLED, "");
            // A 5-byte reply to the second command whose byte 4 is zero is reported as an
            // unsupported function.
            if (response.Length == 5 && response[4] == 0x00)
                return IDTechSDK.RETURN_CODE.UNSUPPORTED_FUNCTION;
            

            int offset = 0;
            // Applies the same two-byte shift rule as the date read before checking the status.
            if (response.Length > 9)
            {
                if (response[8] == 0xED || response[8] == 0x7F)
                {
                    offset = 2;
                }
            }
            if (response[10 + offset] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(response[8], response[10 + offset]);
            }
            return returnCode;
        }




        /// <summary>
        /// Polls the ICC reader status every 100 ms on the calling thread for as long as _ledStatus
        /// equals LED_IDLE_READY. When the status byte reads 0, it shows the card-removed LED and
        /// sends a cleanup notification.
        /// </summary>
        public static void device_listenForCardRemoval()
        {
            byte statusByte = Common.ICC_STATUS_SCR_ABSENT;
            // A zero LED status ends the watch before any device traffic.
            if (IDT_Device._ledStatus == 0)  // off
            {
                return;
            }
            Common.pause(100);    
            // Right after connection, the READY state is replaced by OFFBUSY along with a matching
            // LED command.
            if (IDT_Device._ledStatus == Common.LED_STATUS_READY)   // eliminate some commands after connection. 
            {
                device_controlLED_ICC(Common.ICC_CMD_LEDCONTROL_IDLE, Common.LED_IDLE_OFFBUSY);
                IDT_Device._ledStatus = Common.LED_IDLE_OFFBUSY;
            }
            // The loop ends only when _ledStatus changes, either below on removal or through other
            // code that sets this static field.
            while (IDT_Device._ledStatus == Common.LED_IDLE_READY)
            {
                IDT_Device.sharedController.icc_getICCReaderStatus(ref statusByte);
                if (statusByte == 0)
                {
                    device_controlLED_ICC(Common.ICC_CMD_LEDCONTROL_CARDREMOVED, Common.LED_CARDREMOVED);
                    // Setting OFF ends the loop after this pass, once the cleanup callback and the
                    // 4-second pause have run.
                    IDT_Device._ledStatus = Common.LED_STATUS_OFF;

                    IDTechSDK.IDTTransactionData transData = new IDTechSDK.IDTTransactionData();
                    transData.Notification = IDTechSDK.EVENT_NOTIFICATION_Types.PROCESSCARD_CLEANUP;
                    IDT_Device.sendCallback(DeviceState.Connected, null, transData, null, RETURN_CODE.SUCCESS, "");

                    Common.pause(4000);
                }
                Common.pause(100);
            }
        }





        /// <summary> 
        /// Pings or connects to device.
        /// </summary>
        /// <param name="ip">This will be left blank for BT devices</param>
        /// <returns>RETURN_CODE</returns>
        public static IDTechSDK.RETURN_CODE device_pingDevice(string ip = "")
        {
            // A null ip stays null; only an empty string is replaced by the current device
            // address.
            if (ip != null)
            {
                if (ip.Length == 0)
                    ip = IDT_Device._ip;
            }
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return IDTechSDK.RETURN_CODE.FAILED;

            // The ping runs on the instance classDict returns for this address, using the resolved
            // connection.
            return classDict(ip).device_pingDevice(ip, comm);
        }

        #endregion
    }
}
