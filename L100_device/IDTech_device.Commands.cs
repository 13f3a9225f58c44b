/*
 * Sends commands to the card reader and turns its replies into RETURN_CODE results and output
 * arguments. Most methods follow one pattern: allocate reply and command buffers, reject a command
 * that is too short, send it through IDTechComm, then check a status byte and the reply length
 * before copying fields out. When the reply is short and carries a marker byte, the error code is
 * built from two reply bytes. Static entry points that take an ip swap an empty ip for
 * IDT_Device._ip, get a channel from Profile.getComm, and pass it to the per-ip instance from
 * classDict. The firmware methods hand the image and channel to a background updateFirmware task
 * through the firmwareFile and fwComm fields, and two remote key-loading flows exchange data
 * between the device and a web service.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using IDTechSDK;
using A;
using System.Net;
using RALRINORUtility;

namespace L100_device
{
    internal partial class IDTech_device
    {
        /// <summary>
        /// Starts a firmware update without sending a command first. A null image, or one shorter
        /// than the minimum, returns an error code at once. Otherwise the method queues the update
        /// and returns straight away, so its return code only means the update task was started,
        /// not that it finished.
        /// </summary>
        private RETURN_CODE _device_updateDeviceFirmware(byte[] firmwareData, string ip, IDTechComm comm)
        {
            byte[] response = new byte[LF.B(6412)];
            byte[] cmd = new byte[LF.B(6416)];

            if (firmwareData == null || firmwareData.Length < LF.B(6420))
            {
                return (RETURN_CODE)LF.B(6424);
            }

            // The image is copied, so changes the caller makes to firmwareData after this method
            // returns do not reach the update task.
            firmwareFile = new byte[firmwareData.Length];
            Array.Copy(firmwareData, firmwareFile, firmwareFile.Length);

            // The lambda passes no arguments to updateFirmware, so the channel and image are
            // handed over only through the fwComm and firmwareFile fields. Both are set here,
            // before the task is created.
            fwComm = comm;
            // CancellationToken.None means nothing can cancel this task through a token.
            // TaskScheduler.Default runs it on the thread pool.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
        {
            updateFirmware();
        }, System.Threading.CancellationToken.None, (System.Threading.Tasks.TaskCreationOptions)LF.B(6428), System.Threading.Tasks.TaskScheduler.Default);

            return (RETURN_CODE)LF.B(6432);
        }

        /// <summary>
        /// Checks that firmwareData is non-null and at least the minimum length and picks one of
        /// two codes from that check. type, ip and comm play no part in which code comes back.
        /// </summary>
        private RETURN_CODE _device_updateFirmwareType2(FIRMWARE_TYPE type, byte[] firmwareData, string ip, IDTechComm comm)
        {
            byte[] response = new byte[LF.B(6436)];
            byte[] cmd = new byte[LF.B(6440)];

            if (firmwareData == null || firmwareData.Length < LF.B(6444))
            {
                return (RETURN_CODE)LF.B(6448);
            }

            return (RETURN_CODE)LF.B(6452);
        }

        /// <summary>
        /// An ip of null is passed on as null, and an empty ip is replaced by IDT_Device._ip. For
        /// example, "" resolves to the current device address. If no channel exists for the device
        /// type, connection type and ip, an error code comes back and nothing is sent.
        /// </summary>
        public static RETURN_CODE device_updateFirmware(byte[] firmwareData, string firmwareName, Int32 encryptionType, byte[] keyBlob, string ip)
        {
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
            {
                return (RETURN_CODE)LF.B(6456);
            }

            return classDict(ip)._device_updateFirmware(firmwareData, firmwareName, encryptionType, keyBlob, ip, comm);
        }

        /// <summary>
        /// Sends a command over the given channel first. The image is queued for the background
        /// update only if the reply passes the status and length check. The returned rt is the send
        /// result, which is DO_SUCCESS whenever the update was started.
        /// </summary>
        private RETURN_CODE _device_updateFirmware(byte[] firmwareData, string firmwareName, Int32 encryptionType, byte[] keyBlob, string ip, IDTechComm comm)
        {
            byte[] response = new byte[LF.B(6460)];
            byte[] cmd = new byte[LF.B(6464)];

            if (cmd.Length < LF.B(6468))
            {
                return (RETURN_CODE)LF.B(6472);
            }

            // executeCommand runs on this specific channel instead of the static
            // IDTechComm.sendCommand. This lets the same command reach whichever device the ip
            // selected.
            RETURN_CODE rt = comm.executeCommand(cmd, ref response, LF.B(6476) != 0, LF.B(6480));
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            // A reply is accepted only when the status byte at its fixed index holds the expected
            // value and the reply is at least the minimum length. Otherwise, a reply of exactly
            // one of two error lengths with the marker byte set yields a device code: one byte
            // shifted left plus another byte. Any other failure gives a generic code.
            if (response[LF.B(6484)] != LF.B(6488) || response.Length < LF.B(6492))
            {
                if (response.Length == LF.B(6496) || response.Length == LF.B(6500))
                {
                    if (response[LF.B(6504)] == LF.B(6508))
                    {
                        return (RETURN_CODE)((response[LF.B(6512)] << LF.B(6516)) + (response[LF.B(6520)]));
                    }
                }

                return (RETURN_CODE)LF.B(6524);
            }

            firmwareFile = new byte[firmwareData.Length];
            Array.Copy(firmwareData, firmwareFile, firmwareFile.Length);

            fwComm = comm;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
        {
            updateFirmware();
        }, System.Threading.CancellationToken.None, (System.Threading.Tasks.TaskCreationOptions)LF.B(6528), System.Threading.Tasks.TaskScheduler.Default);

            return rt;
        }

        /// <summary>
        /// Reads a KSN through the default static channel. It checks the reply the same way as the
        /// firmware command, then takes the KSN length from a single reply byte, so the result
        /// holds at most 255 bytes.
        /// </summary>
        public static RETURN_CODE device_getSpectrumProKSN(Int32 type, ref byte[] KSN)
        {
            byte[] response = new byte[LF.B(6532)];
            byte[] cmd = new byte[LF.B(6536)];

            if (cmd.Length < LF.B(6540))
            {
                return (RETURN_CODE)LF.B(6544);
            }

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, LF.B(6548) != 0, string.Empty);
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            if (response[LF.B(6552)] != LF.B(6556) || response.Length < LF.B(6560))
            {
                if (response.Length == LF.B(6564) || response.Length == LF.B(6568))
                {
                    if (response[LF.B(6572)] == LF.B(6576))
                    {
                        return (RETURN_CODE)((response[LF.B(6580)] << LF.B(6584)) + (response[LF.B(6588)]));
                    }
                }

                return (RETURN_CODE)LF.B(6592);
            }

            // A length byte of zero gives an empty KSN array. The copy and serial rewrite below
            // are then skipped, and the method still returns success.
            KSN = new byte[response[LF.B(6596)]];

            if (KSN.Length != 0)
            {
                Array.Copy(response, LF.B(6600), KSN, LF.B(6604), KSN.Length);

                // Only this one type value rewrites the serial-number part of the KSN in place.
                // Other types return the bytes exactly as the device sent them.
                if (type == LF.B(6608))
                {
                    // Builds a serial value from three KSN bytes. The first byte is the lowest
                    // part, the second is shifted up, and the third is masked before its shift.
                    int serial = (KSN[LF.B(6612)] | ((KSN[LF.B(6616)]) << LF.B(6620)) | ((KSN[LF.B(6624)] & LF.B(6628)) << LF.B(6632)));
                    // The next three writes spread the serial back over the same three bytes. One
                    // byte keeps only its masked bits plus the serial's shifted top bits, and the
                    // other two get the serial's middle and low bytes.
                    KSN[LF.B(6636)] = (byte)(LF.B(6640) & KSN[LF.B(6644)]);
                    KSN[LF.B(6648)] = (byte)(KSN[LF.B(6652)] | (((byte)(serial >> LF.B(6656))) & LF.B(6660)));
                    KSN[LF.B(6664)] = (byte)((serial >> LF.B(6668)) & LF.B(6672));
                    KSN[LF.B(6676)] = (byte)((serial) & LF.B(6680));
                }
            }

            return rt;
        }

        /// <summary>
        /// The result is the sendCommand status alone. The reply is not read, so KSN is not
        /// assigned by this method.
        /// </summary>
        public static RETURN_CODE device_getMAC_KSN(int type, int slot, ref byte[] KSN)
        {
            bool encryption = LF.B(6684) != 0;

            byte[] response = new byte[LF.B(6688)];
            byte[] cmd = new byte[LF.B(6692)];
            if (cmd.Length < LF.B(6696))
            {
                return (RETURN_CODE)LF.B(6700);
            }

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, encryption, string.Empty);

            return rt;
        }

        /// <summary>
        /// Sends a single command and returns its send status. codeDRS is not assigned here.
        /// </summary>
        public static RETURN_CODE device_getDRS(ref byte[] codeDRS)
        {
            bool encryption = LF.B(6704) != 0;
            byte[] response = new byte[LF.B(6708)];
            byte[] cmd = new byte[LF.B(6712)];

            if (cmd.Length < LF.B(6716))
            {
                return (RETURN_CODE)LF.B(6720);
            }

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, encryption, string.Empty);

            return (rt);
        }

        /// <summary>
        /// Fetches the AID list and returns one byte array per AID entry. This uses the
        /// five-argument sendCommand overload, which takes an extra LF.B value besides the
        /// encryption flag.
        /// </summary>
        public static RETURN_CODE device_retrieveAIDList(ref byte[][] response)
        {
            byte[] arr = new byte[LF.B(6724)];
            byte[] cmd = new byte[LF.B(6728)];

            if (cmd.Length < LF.B(6732))
            {
                return (RETURN_CODE)LF.B(6736);
            }

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref arr, (LF.B(6740) != 0)? true : false, LF.B(6744), string.Empty);

            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            // A reply of exactly this length whose first byte is zero is treated as a distinct
            // case and returns its own code before any parsing.
            if ((arr.Length == LF.B(6748)) && (arr[LF.B(6752)] == 0))
            {
                return (RETURN_CODE)LF.B(6756);
            }

            // The header size depends on the reply format. When the reply is long enough and
            // either of two fixed bytes matches its marker, offset moves the status byte and the
            // data start further in.
            int offset = (LF.B(6760));
            if (arr.Length > LF.B(6764))
            {
                if ((arr[LF.B(6768)] == LF.B(6772)) || (arr[LF.B(6776)] == LF.B(6780)))
                {
                    offset = (LF.B(6784));
                }
            }

            // A nonzero status byte after the header is turned into an error through
            // Common.getIDGError, using a fixed reply byte and the offset status byte.
            if ((arr != null) && (arr.Length > LF.B(6788)) && (arr[LF.B(6792) + offset] != 0))
            {
                return Common.getIDGError(arr[LF.B(6796)], arr[LF.B(6800) + offset]);
            }

            // Everything after the header, shifted by offset, is passed to the TLV parser.
            // processTLVByFFE4 returns one dictionary set per container.
            byte[] responseData = new byte[arr.Length - (LF.B(6804) + offset)];
            Array.Copy(arr, LF.B(6808) + offset, responseData, LF.B(6812), responseData.Length);

            Dictionary<string, Dictionary<string, string>>[] temp1 = Common.processTLVByFFE4(responseData);

            if (temp1.Count() > LF.B(6816))
            {
                response = new byte[temp1.Count()][];
                Int32 count = LF.B(6820);
                foreach (Dictionary<string, Dictionary<string, string>> container in temp1)
                {
                    Dictionary<string, string> aid;
                    // A container is skipped unless it has the AID entry and that entry has the
                    // length/position tag. A skipped container leaves no slot filled, which is why
                    // count can end up below temp1.Count().
                    if (container.TryGetValue(IF.Q(1005), out aid))
                    {
                        string val;
                        string lenPos;
                        if (aid.TryGetValue(IF.Q(1028), out lenPos))
                        {
                            bool exist = aid.TryGetValue(IF.Q(1037), out val);
                            // If the value tag is missing, val is null, and C# string
                            // concatenation treats null as empty. The hex string is then built
                            // from the prefixes and lenPos alone.
                            byte[] b = Common.getByteArray(IF.Q(1046) + val + IF.Q(1059) + lenPos);
                            // Overwrites one byte of the built array with lenPos.Length divided by
                            // the LF.B value. The result depends on how many characters lenPos
                            // has.
                            b[LF.B(6828)] = (byte)(lenPos.Length / LF.B(6832));
                            response[count++] = b;
                        }
                    }
                }

                // Shrinks response to exactly count filled entries, in their original order, by
                // copying through temp. If temp1 had no more entries than the threshold, response
                // keeps whatever the caller passed in.
                byte[][] temp = new byte[count][];
                for (Int32 i = LF.B(6844); i < count; i++)
                {
                    temp[i] = response[i];
                }
                response = new byte[count][];
                for (Int32 i = LF.B(6852); i < count; i++)
                {
                    response[i] = temp[i];
                }
            }

            return rt;
        }

        /// <summary>
        /// Runs a device self-check and returns only the sendCommand status. The reply in arr is
        /// not examined.
        /// </summary>
        public static RETURN_CODE device_selfCheck()
        {
            byte[] arr = new byte[LF.B(6860)];
            byte[] cmd = new byte[LF.B(6864)];

            if (cmd.Length < LF.B(6868))
            {
                return (RETURN_CODE)LF.B(6872);
            }

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref arr, LF.B(6876) != 0, LF.B(6880), string.Empty);

            return (rt);
        }

        /// <summary>
        /// Sends one command and returns the send status. Nothing from the reply is passed back.
        /// </summary>
        public static RETURN_CODE device_verifyBackdoorKey()
        {
            byte[] arr = new byte[LF.B(6884)];
            byte[] cmd = new byte[LF.B(6888)];
            if (cmd.Length < LF.B(6892))
            {
                return (RETURN_CODE)LF.B(6896);
            }

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref arr, (LF.B(6900) != 0 ? true : false), string.Empty);

            return rt;
        }

        /// <summary>
        /// The command is a fixed hex prefix followed by the hex form of hostnonce, so the command
        /// length grows with the host nonce. The first allocation of cmd is replaced by this value.
        /// </summary>
        public static RETURN_CODE device_getNonce(byte[] hostnonce, ref byte[] devicenonce)
        {
            byte[] arr = new byte[LF.B(6904)];

            byte[] cmd = new byte[LF.B(6908)];
            cmd = Common.getByteArray(IF.Q(1072) + Common.getHexStringFromBytes(hostnonce));

            if (cmd.Length < LF.B(6912))
            {
                return (RETURN_CODE)LF.B(6916);
            }

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref arr, (LF.B(6920) != 0) ? true : false, string.Empty);
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            // After the usual status and length check, devicenonce is allocated at a fixed size
            // and filled from a fixed offset in the reply. It is assigned only on this success
            // path.
            if ((arr[LF.B(6924)] != LF.B(6928)) || (arr.Length < LF.B(6932)))
            {
                if ((arr.Length == LF.B(6936)) || (arr.Length == LF.B(6940)))
                {
                    if ((arr[LF.B(6944)] == LF.B(6948)))
                    {
                        return (RETURN_CODE)((arr[LF.B(6952)] << LF.B(6956)) + (arr[LF.B(6960)]));
                    }

                }
                return (RETURN_CODE)LF.B(6964);
            }
            else
            {
                devicenonce = new byte[LF.B(6968)];
                Array.Copy(arr, LF.B(6972), devicenonce, LF.B(6976), LF.B(6980));
            }

            return rt;
        }

        /// <summary>
        /// Despite its name, this issues an HTTP GET through WebClient.DownloadString and returns
        /// the body as a string. Network or HTTP failures surface as WebException to the caller.
        /// </summary>
        private static string postURL(string url)
        {
            WebClient wc = new WebClient();
            return wc.DownloadString(url);
        }

        /// <summary>
        /// Queues device_startRALRINOR_Symmetric on a background task and returns a fixed code at
        /// once. The caller does not learn the outcome from this return value.
        /// </summary>
        public static RETURN_CODE device_SymmetricRALRINOR()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
        {
            device_startRALRINOR_Symmetric();
        }, System.Threading.CancellationToken.None, (System.Threading.Tasks.TaskCreationOptions)LF.B(6984), System.Threading.Tasks.TaskScheduler.Default);

            return (RETURN_CODE)LF.B(6988);
        }

        /// <summary>
        /// Runs the PKI remote key-loading flow and reports every outcome through
        /// IDT_Device.sendRALRINORCallback, never through a return value. The steps are: send a
        /// start callback, read the serial number, fetch the device certificate, then call
        /// RALRINORWeb.API.ProcessRKIPKI. Any exception ends the flow with the exception text as
        /// callback data.
        /// </summary>
        public static void device_startRALRINOR_PKI_Task()
        {
            {
                try
                {  
                    string ksn = "",
                            userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                    string error = string.Empty;
                    string caller = IDT_Device._ip;

                    IDTechComm currentComm = IDTechComm.currentComm(caller);
                    // This first callback carries the empty error string and signals that the flow
                    // has begun, before any device access.
                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, System.Text.Encoding.ASCII.GetBytes(error), (RETURN_CODE)LF.B(6992), caller);

                    if (currentComm != null)
                    {
                        // ralrinorUpdate is set on the current connection on either side of each
                        // serial-number read. Each setting uses its own LF.B value. A null
                        // currentComm skips the flag but not the read.
                        currentComm.ralrinorUpdate = LF.B(6996) != 0;
                    }

                    RETURN_CODE rc = IDT_Device.SharedController.config_getSerialNumber(ref ksn, string.Empty);

                    if (currentComm != null)
                    {
                        currentComm.ralrinorUpdate = LF.B(7000) != 0;
                    }

                    // A failed read or an empty serial gets one retry with the same flag handling.
                    // If the retry also fails, a failure callback with null data ends the flow.
                    if (rc != RETURN_CODE.DO_SUCCESS || ksn == null || ksn.Length == 0)
                    {
                        {
                            if (currentComm != null)
                            {
                                currentComm.ralrinorUpdate = LF.B(7004) != 0;
                            }

                            rc = IDT_Device.SharedController.config_getSerialNumber(ref ksn, string.Empty);

                            if (currentComm != null)
                            {
                                currentComm.ralrinorUpdate = LF.B(7008) != 0;
                            }

                            if (rc != RETURN_CODE.DO_SUCCESS || ksn == null || ksn.Length == 0)
                            {
                                IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, null, (RETURN_CODE)LF.B(7012), caller);
                                return;
                            }
                        }
                    }

                    RALRINORUtility.XML xmlengine = new RALRINORUtility.XML();

                    byte[] cert = null;
                    byte[] signature = null;
                    // Two different codes are reported: one when the certificate call succeeds but
                    // returns an empty cert, another when the call itself fails.
                    if (GetDeviceCert2(ref cert, ref signature) == RETURN_CODE.DO_SUCCESS)
                    {
                        if (cert.Length == 0)
                        {
                            IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, null, (RETURN_CODE)LF.B(7016), caller);
                            return;
                        }
                    }
                    else
                    {
                         IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, null, (RETURN_CODE)LF.B(7020), caller);
                        
                        return;
                    }

                    string lastResponse = "";
                    string encryptedCmd = System.String.Empty;
                    Int32 step = LF.B(7024);
                    // The body ends with break, so the loop runs at most once. Whether it runs at
                    // all depends on how step starts compared with the loop's LF.B value.
                    while (step == LF.B(7044))
                    {
                        bool success = RALRINORWeb.API.ProcessRKIPKI(IDT_Device.getProtocolType(), ksn, cert, ref encryptedCmd, ref lastResponse);
                        // Two specific encryptedCmd strings each end the flow with their own
                        // callback code. Any other result sends lastResponse as the final callback
                        // data.
                        if (encryptedCmd == IF.Q(1101))
                        {
                            IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, System.Text.Encoding.ASCII.GetBytes(error), (RETURN_CODE)LF.B(7028), caller);
                            return;
                        }

                        else if (encryptedCmd == IF.Q(1104))
                        {
                            IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, System.Text.Encoding.ASCII.GetBytes(error), (RETURN_CODE)LF.B(7032), caller);
                            return;
                        }

                        step = LF.B(7036);
                        IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, System.Text.Encoding.ASCII.GetBytes(lastResponse), (RETURN_CODE)LF.B(7040), caller);
                        break;
                    }
                }
                catch (Exception e)
                {
                    // The caller address is read again from IDT_Device._ip here, because the local
                    // caller variable is out of scope in the catch block.
                    IDT_Device.sendRALRINORCallback(IDT_Device._deviceType, System.Text.Encoding.ASCII.GetBytes(e.ToString()), (RETURN_CODE)LF.B(7048), IDT_Device._ip);
                }
            }
        }
        /// <summary>
        /// Runs the remote key-loading exchange in four web round trips. The device serial and
        /// firmware version go to the service. Each reply's hex payload is sent to the device, and
        /// the device's raw answer is posted back. Any round whose status field starts with the
        /// error prefix returns the code parsed from the reply.
        /// </summary>
        public static RETURN_CODE device_startRALRINOR()
        {
            string ksn = null;
            byte[] response = null;

            // The serial-number read gets one retry. If both tries fail, a fixed code is returned
            // before anything is posted.
            RETURN_CODE rt = IDT_Device.sharedController.config_getSerialNumber(ref ksn, "");

            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                rt = IDT_Device.sharedController.config_getSerialNumber(ref ksn, "");
            }

            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return (RETURN_CODE)LF.B(7052);
            }

            // serial_HEX is taken from IDTechComm._lastResponse right after the call. Every later
            // hex capture in this method also reads _lastResponse straight after its own command,
            // before another command can replace it.
            string serial_HEX = Common.getHexStringFromBytes(IDTechComm._lastResponse);

            // ksn is reused here to receive the firmware version. Only the raw reply captured next
            // is sent to the service.
            rt = device_getFirmwareVersion(ref ksn, string.Empty);
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return (RETURN_CODE)LF.B(7056);
            }

            string version_HEX = Common.getHexStringFromBytes(IDTechComm._lastResponse);

            string jsondata = postURL(IF.Q(1107) + serial_HEX + IF.Q(1249) + version_HEX);
            // Convert.ToInt32(string, fromBase) accepts only bases 2, 8, 10 or 16, so the LF.B
            // base values here must be one of those. Otherwise an ArgumentException is thrown.
            if (getJsonValue(jsondata, IF.Q(1252)).ToUpper().StartsWith(IF.Q(1265)))
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(jsondata, IF.Q(1274)), LF.B(7060));
            else
                IDTechComm.inRALRINOR = LF.B(7064) != 0;

            string response_hex = getJsonValue(jsondata, IF.Q(1295));

            // A leading prefix is stripped off before the payload is sent, so the string passed to
            // device_sendDataCommand holds only the command data.
            if (response_hex.StartsWith(IF.Q(1310)))
                response_hex = response_hex.Substring(LF.B(7068));

            rt = device_sendDataCommand(response_hex, LF.B(7072) != 0, ref response);

            // IDTechComm.inRALRINOR is set before each device send and set again after it, whether
            // or not the send succeeded. This happens before the result is checked.
            IDTechComm.inRALRINOR = LF.B(7076) != 0;
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            string response_CA = Common.getHexStringFromBytes(IDTechComm._lastResponse);

            jsondata = postURL(IF.Q(1315) + response_CA);

            if (getJsonValue(jsondata, IF.Q(1252)).ToUpper().StartsWith(IF.Q(1265)))
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(jsondata, IF.Q(1274)), LF.B(7080));
            else
                IDTechComm.inRALRINOR = LF.B(7084) != 0;

            response_hex = getJsonValue(jsondata, IF.Q(1449));

            if (response_hex.StartsWith(IF.Q(1310)))
                response_hex = response_hex.Substring(LF.B(7088));

            rt = device_sendDataCommand(response_hex, LF.B(7092) != 0, ref response);

            IDTechComm.inRALRINOR = LF.B(7096) != 0;
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            string response_P = Common.getHexStringFromBytes(IDTechComm._lastResponse);

            jsondata = postURL(IF.Q(1466) + serial_HEX + IF.Q(1249) + response_P);

            if (getJsonValue(jsondata, IF.Q(1252)).ToUpper().StartsWith(IF.Q(1265)))
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(jsondata, IF.Q(1274)), LF.B(7100));
            else
                IDTechComm.inRALRINOR = LF.B(7104) != 0;

            response_hex = getJsonValue(jsondata, IF.Q(1600));

            if (response_hex.StartsWith(IF.Q(1310)))
                response_hex = response_hex.Substring(LF.B(7108));

            // The third payload goes through device_sendDataCommand_ext, which takes an extra LF.B
            // value and a second flag besides those of the plain call.
            rt = device_sendDataCommand_ext(response_hex, LF.B(7112) != 0, ref response, LF.B(7116), LF.B(7120) != 0);

            IDTechComm.inRALRINOR = LF.B(7124) != 0;
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            string response_LRC = Common.getHexStringFromBytes(IDTechComm._lastResponse);

            jsondata = postURL(IF.Q(1617) + serial_HEX + IF.Q(1249) + response_LRC);

            // After the final post, only an error status changes the result. Otherwise the method
            // returns a fixed code instead of the last send result.
            if (getJsonValue(jsondata, IF.Q(1252)).ToUpper().StartsWith(IF.Q(1265)))
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(jsondata, IF.Q(1274)), LF.B(7128));

            return (RETURN_CODE)LF.B(7132);
        }

        /// <summary>
        /// Polls the card reader. After the usual status and length check, it allocates status at a
        /// fixed size and copies it from a fixed reply offset. status is assigned only on success.
        /// </summary>
        public static RETURN_CODE device_pollCardReader(ref byte[] status)
        {
            byte[] response = new byte[LF.B(7136)];
            byte[] cmd = new byte[LF.B(7140)];
            if (cmd.Length < LF.B(7144))
            {
                return (RETURN_CODE)LF.B(7148);
            }

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, LF.B(7152) != 0, string.Empty);
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            if (response[LF.B(7156)] != LF.B(7160) || response.Length < LF.B(7164))
            {
                if (response.Length == LF.B(7168) || response.Length == LF.B(7172))
                {
                    if (response[LF.B(7176)] == LF.B(7180))
                    {
                        return (RETURN_CODE)((response[LF.B(7184)] << LF.B(7188)) + (response[LF.B(7192)]));
                    }
                }

                return (RETURN_CODE)LF.B(7196);
            }
            else
            {
                status = new byte[LF.B(7200)];
                Array.Copy(response, LF.B(7204), status, LF.B(7208), LF.B(7212));
            }

            return rt;
        }

        public static RETURN_CODE device_getBatteryVoltage(ref string voltage)
        {
            byte[] response = new byte[LF.B(7216)];
            byte[] cmd = new byte[LF.B(7220)];

            if (cmd.Length < LF.B(7224))
            {
                return (RETURN_CODE)LF.B(7228);
            }

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, LF.B(7232) != 0, string.Empty);
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            if (response[LF.B(7236)] != LF.B(7240) || response.Length < LF.B(7244))
            {
                if (response.Length == LF.B(7248) || response.Length == LF.B(7252))
                {
                    if (response[LF.B(7256)] == LF.B(7260))
                    {
                        return (RETURN_CODE)((response[LF.B(7264)] << LF.B(7268)) + (response[LF.B(7272)]));
                    }
                }

                return (RETURN_CODE)LF.B(7276);
            }

            // tem is sized to the reply minus the header. The loop moves bytes down from their
            // offset in the reply, with its own end bound and step.
            byte[] tem = new byte[response.Length - LF.B(7280)];

            for(int i = LF.B(7284);i<response.Length-LF.B(7296);i+=LF.B(7292))
            {
                tem[i] = response[i + LF.B(7288)];
            }

            // The voltage string is decoded as UTF-8 only when tem has exactly the expected
            // length. Any other length gives an empty string while rt still reports success.
            if (tem.Length == LF.B(7300))
            {
                voltage = System.Text.Encoding.UTF8.GetString(tem);
            }

            else
            {
                voltage = System.String.Empty;
            }

            return rt;
        }

        /// <summary>
        /// The command comes from a fixed hex string. The reply check tests only the status byte,
        /// not a minimum length, before dateTime is filled with a fixed number of bytes from a
        /// fixed offset.
        /// </summary>
        public static RETURN_CODE device_getDateTime(ref byte[] dateTime)
        {
            byte[] response = new byte[LF.B(7304)];
            byte[] cmd = new byte[LF.B(7308)];

            cmd = Common.getByteArray(IF.Q(1751));

            if (cmd.Length < LF.B(7312))
            {
                return (RETURN_CODE)LF.B(7316);
            }

            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, LF.B(7320) != 0 ? true : false, string.Empty);
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            if (response[LF.B(7324)] != LF.B(7328))
            {
                if (response.Length == LF.B(7332) || response.Length == LF.B(7336))
                {
                    if (response[LF.B(7340)] == LF.B(7344))
                    {
                        return (RETURN_CODE)((response[LF.B(7348)] << LF.B(7352)) + (response[LF.B(7356)]));
                    }
                }

                return (RETURN_CODE)LF.B(7360);
            }
            else
            {
                dateTime = new byte[LF.B(7364)];
                Array.Copy(response, LF.B(7368), dateTime, LF.B(7372), LF.B(7376));
            }

            return rt;
        }

        public static RETURN_CODE device_setDateTime()
        {
            byte[] response = new byte[LF.B(7380)];
            byte[] cmd = new byte[LF.B(7384)];

            // Uses local time from DateTime.Now, not UTC. It formats the time with the IF.Q(1768)
            // pattern, then keeps a fixed substring of the result. If the formatted text were
            // shorter than the start plus length, Substring would throw
            // ArgumentOutOfRangeException.
            string dt = DateTime.Now.ToString(IF.Q(1768));
            dt = dt.Substring(LF.B(7388), LF.B(7392));
            cmd = Common.getByteArray(string.Concat(IF.Q(1797), dt));

            if (cmd.Length < LF.B(7396))
            {
                return (RETURN_CODE)LF.B(7400);
            }


            RETURN_CODE rt = IDTechComm.sendCommand(cmd, ref response, LF.B(7404) != 0 ? true : false, string.Empty);
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            // Only the status byte is checked. No data is returned from a successful reply.
            if (response[LF.B(7408)] != LF.B(7412))
            {
                if (response.Length == LF.B(7416) || response.Length == LF.B(7420))
                {
                    if (response[LF.B(7424)] == LF.B(7428))
                    {
                        return (RETURN_CODE)((response[LF.B(7432)] << LF.B(7436)) + (response[LF.B(7440)]));
                    }
                }

                return (RETURN_CODE)LF.B(7444);
            }

            return rt;
        }

        /// <summary>
        /// Watches for the card to leave the contact reader, using IDT_Device._ledStatus as its
        /// state. A status of zero returns at once. One status value first switches the ICC LED and
        /// moves to the waiting state. The loop keeps polling while the waiting value holds, so it
        /// ends only when _ledStatus changes.
        /// </summary>
        public static void device_listenForCardRemoval()
        {
            byte EMV_CARD_PRESENT_MASK = (byte)LF.B(7448);
            if (IDT_Device._ledStatus == 0)
            {
                return;
            }
            Common.pause(LF.B(7452));

            if (IDT_Device._ledStatus == LF.B(7456))
            {
                RETURN_CODE rt = device_controlLED_ICC(LF.B(7460), LF.B(7464));
                IDT_Device._ledStatus = LF.B(7468);
            }

            while (IDT_Device._ledStatus == LF.B(7504))
            {
                // EMV_CARD_PRESENT_MASK is passed by ref and replaced with the reader status byte.
                // A value of zero is taken as no card present, and the rt from these calls is not
                // checked.
                RETURN_CODE rt = IDT_Device.sharedController.icc_getICCReaderStatus(ref EMV_CARD_PRESENT_MASK);
                if (EMV_CARD_PRESENT_MASK == 0)
                {
                    // On removal, the LED is switched, _ledStatus moves on (which ends the loop),
                    // and a callback with an IDTTransactionData notification is sent. The method
                    // then pauses before the final pause at the loop bottom.
                    rt = device_controlLED_ICC(LF.B(7472), LF.B(7476));
                    IDT_Device._ledStatus = LF.B(7480);
                    IDTTransactionData transactionData = new IDTTransactionData();
                    transactionData.Notification = (EVENT_NOTIFICATION_Types)LF.B(7484);
                    IDT_Device.sendCallback((DeviceState)LF.B(7488), null, transactionData, null, (RETURN_CODE)LF.B(7492), System.String.Empty);
                    Common.pause(LF.B(7496));
                }
                Common.pause(LF.B(7500));
            }
        }

        /// <summary>
        /// Uses the same ip resolution as device_updateFirmware. An empty ip becomes
        /// IDT_Device._ip, null is passed on unchanged, and a missing channel returns an error
        /// without sending anything.
        /// </summary>
        public static RETURN_CODE device_pingDevice(string ip = "")
        {
            if (ip != null)
            {
                if (ip.Length == 0)
                {
                    ip = IDT_Device._ip;
                }
            }

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
            {
                return (RETURN_CODE)LF.B(7508);
            }

            return classDict(ip).device_pingDevice(ip, comm);
        }

        /// <summary>
        /// Success here is decided by the reply bytes, not by the send result. After the header
        /// offset is chosen the same way as in the AID list, the ping counts as successful when the
        /// offset status byte is zero or a fixed byte equals its expected value. Any other reply
        /// returns a separate code.
        /// </summary>
        private RETURN_CODE device_pingDevice(string ip, IDTechComm comm)
        {
            byte[] response = new byte[LF.B(7512)];
            byte[] cmd = new byte[LF.B(7516)];

            if (cmd.Length < LF.B(7520))
            {
                return (RETURN_CODE)LF.B(7524);
            }

            RETURN_CODE rt = comm.executeCommand(cmd, ref response, LF.B(7528) != 0, LF.B(7532));
            if (rt != RETURN_CODE.DO_SUCCESS)
            {
                return rt;
            }

            Int32 offset = (LF.B(7536));
            if (response.Length > LF.B(7540))
            {
                if ((response[LF.B(7544)] == LF.B(7548)) || (response[LF.B(7552)] == LF.B(7556)))
                {
                    offset = (LF.B(7560));
                }
            }

            if ((response[LF.B(7564) + offset] == 0) || (response[LF.B(7568)] == LF.B(7572)))
            {
                rt = (RETURN_CODE)LF.B(7576);
            }
            else
            {
                rt = (RETURN_CODE)LF.B(7580);
                return rt;
            }

            return rt;
        }

    }
}
