/*
 * Keeps one instance per connection key in a locked static dictionary. Static entry points pick a
 * comm object, then route through that instance, so the state of a TFTP firmware transfer lives
 * per connection. A firmware update first reads the firmware version. For application images, when
 * an address longer than one character is given, the file is uploaded over TFTP on a long-running
 * task, and progress and results come back through the firmware update callback. Otherwise the
 * file is read from disk and handed to the device or generic update routines. The other methods
 * send commands and parse byte replies into versions, device time, strings or return codes.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security.Cryptography;
using IDTechSDK;

namespace L100_device
{
	partial class IDTech_device 
    {
        /// <summary>
        /// Instances are normally obtained through classDict, which stores one per key; an instance
        /// built directly here is not in the dictionary, so routed calls never see its transfer
        /// fields.
        /// </summary>
        public IDTech_device(){}

        #region class dictionary
        /// <summary>
        /// Keyed by the caller's address, by "single" in single-instance mode, or by "dock" for a
        /// null or empty key; created lazily on first lookup.
        /// </summary>
        private static Dictionary<string, IDTech_device> _classDict = null;
        /// <summary>
        /// Guards both the lazy creation and every lookup of _classDict.
        /// </summary>
        private static object dictLock = new object();
        private static string deviceType = "";
        private static byte[] firmwareFile = null;
        private static Assembly aSelnoLor = null;
        private static Assembly aSelnoLor2 = null;
        private static Assembly aRALRINORUtility = null;
        private static Assembly aRALRINORWeb = null;
        private static Assembly aIDTechWebSvc = null;
        private static Assembly aPKIWeb = null;
        private static string _fileName = "";
        private static byte[] _file = null;
        private static double _amount = 0;
        private static double _amtOther = 0;
        private static int _exponent = 0;
        private static int _type = 0;
        private static int _timeout = 0;
        private static byte[] _tags = null;
        private static byte[] _options = null;
        private static byte[] arrayData = null;

        // get current class instance
        public static IDTech_device classDict(string ip)
        {
            // The whole check-then-add runs under the lock, because two threads asking for the
            // same new key would otherwise both call Add, and Dictionary.Add throws on a duplicate
            // key.
            lock (dictLock)
            {
                // In single-instance mode every key collapses to "single", so all callers share
                // one instance and one set of transfer fields.
                if (IDT_Device.singleClassInstance) ip = "single";

                // Null and empty keys share one entry: classDict(null) and classDict("") return
                // the same "dock" instance.
                if (string.IsNullOrEmpty(ip)) ip = "dock";

                if (_classDict == null) _classDict = new Dictionary<string, IDTech_device>();

                // The first request for a key creates and stores the instance; later requests for
                // that key get the same object back.
                if (!_classDict.ContainsKey(ip))
                {
                    IDTech_device newDevice = new IDTech_device();
                    _classDict.Add(ip, newDevice);
                    return newDevice;
                }

                return _classDict[ip];
            }
        }

        #endregion class dictionary

        #region class methods

        /// <summary>
        /// Picks the comm object and the per-key instance, then delegates; the comm lookup and
        /// instance key differ between IP and other connection types.
        /// </summary>
        public static RETURN_CODE device_updateFirmwareType(string path, FIRMWARE_TYPE type, FirmwareUpdateCallback callback, string ip)
        {
            // Only an empty string is replaced by the stored default address; a null ip stays null
            // and later maps to the "dock" key.
            if (ip != null && ip.Length == 0) ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);

            // IP connections use the comm for this address and the instance keyed by it; with no
            // comm the call returns NOT_AVAILABLE_RESPONSE before anything is sent.
            if (IDT_Device.getConnectionType() == IDT_CONNECTION_Types.IP)
            {
                if (comm == null) return RETURN_CODE.NOT_AVAILABLE_RESPONSE;
                
                return classDict(ip)._device_updateFirmwareType(path, type, callback, ip, comm);
            }
            else
            {
                // Other connection types look up the comm under an empty key and use the "dock"
                // (or "single") instance, yet still pass the original ip on, and that ip later
                // decides whether the TFTP branch is taken.
                comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
                if (comm == null) return RETURN_CODE.ERROR_DATA;

                return classDict("")._device_updateFirmwareType(path, type, callback, ip, comm);
            }  
        }

        /// <summary>
        /// Path and callback are validated before the callback is registered, so a rejected call
        /// leaves any earlier registration in place.
        /// </summary>
        private RETURN_CODE _device_updateFirmwareType(string path, FIRMWARE_TYPE type, FirmwareUpdateCallback callback, string ip, IDTechComm comm)
        {
            if (string.IsNullOrEmpty(path)) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            if (callback == null) return RETURN_CODE.ERROR_INVALID_PARAMETER;

            // Registered first so that every progress and result callback sent below reaches this
            // caller's handler.
            IDT_Device.setFWUpdateCallback(callback, ip);

            // Only APPLICATION images query the firmware version and may switch to TFTP; all other
            // types go straight to reading the file.
            if (type == FIRMWARE_TYPE.APPLICATION)
            {
                string sVersion = "";
                RETURN_CODE code = RETURN_CODE.NOT_AVAILABLE_RESPONSE;

                // The version query uses an empty key off IP and the address on IP; a failed query
                // returns its code without touching the file.
                if (IDT_Device.getConnectionType() != IDT_CONNECTION_Types.IP)
                {
                    code = device_getRT1050FirmwareVersion(ref sVersion, "");
                }
                else
                {
                    code = device_getRT1050FirmwareVersion(ref sVersion, ip);
                }
                if (code != RETURN_CODE.NO_ERROR) return code;

                string fwVer = Common.extractVersionString(sVersion);
                // True when fwVer is not earlier than "FW_01.50.~" or when "~FW_01.50.~" is
                // earlier than fwVer, both as judged by Common.version1Earlier2 with these
                // literals.
                if (!Common.version1Earlier2(fwVer, "FW_01.50.~") || Common.version1Earlier2("~FW_01.50.~", fwVer))
                {
                    // use ip tftp
                    if (!string.IsNullOrEmpty(ip) && ip.Length > 1)
                    {
                        if (string.IsNullOrEmpty(ip)) return RETURN_CODE.ERROR_INVALID_PARAMETER;
                        // The device must answer a ping before any command or transfer starts;
                        // otherwise ERROR_IPADDRESS_TIMEOUT is returned.
                        if (!IDTechComm.ping(ip)) return RETURN_CODE.ERROR_IPADDRESS_TIMEOUT;
                        // Stored on the instance because startTFTP, OnProgress and HandleException
                        // read these fields later, the last two on the TFTP task's thread.
                        transferIP = ip;
                        transferComm = comm;
                        transferPath = path;
                        transferType = IDT_Device.getDeviceType();

                        byte[] readData = null;
                        byte[] command = new byte[2];
                        // INITIAL
                        IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.RETURN_CODE_FW_UPDATE_SUCCESS, transferIP);

                        if (command.Length < 2) return RETURN_CODE.ERROR_INVALID_PARAMETER;
                        // Sent through the static IDTechComm.sendCommand rather than comm; a
                        // failure returns before the CONNECTED callback and before any upload
                        // starts.
                        RETURN_CODE retCode = IDTechComm.sendCommand(command, ref readData, false);
                        if (retCode != RETURN_CODE.NO_ERROR) return retCode;

                        // CONNECTED
                        IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.RETURN_CODE_FW_UPDATE_CONNECTED, transferIP);

                        // Marks comm as updating and presets fwResponseCode, which OnProgress
                        // polls after the last block to decide what result to report.
                        comm.firmwareUpdate = true;
                        comm.fwResponseCode = (byte)0xFF;

                        startTFTP();

                        // Returns as soon as the upload is scheduled; the outcome arrives only
                        // through the firmware update callback.
                        return RETURN_CODE.RETURN_CODE_FW_UPDATE_START_WITH_RT1050_TFTP;
                    }
                }

                // not supported transfer
                if (Common.version1Earlier2(fwVer, "FW_01.50.~"))
                {
                    if (!string.IsNullOrEmpty(ip) && ip.Length > 1)
                    {
                        return RETURN_CODE.RETURN_CODE_FW_UPDATE_FAIL_PROCESSING;
                    }
                }
            }

            // use usb type firmware
            byte[] buffer = File.ReadAllBytes(path);
            // An empty file returns ERROR_NO_EXPECTED_DATA; File.ReadAllBytes throws on a missing
            // or unreadable path, and nothing here catches it.
            if (buffer == null || buffer.Length == 0) return RETURN_CODE.ERROR_NO_EXPECTED_DATA;

            // DEVICE images take their own routine; every other type, including APPLICATION that
            // fell through, goes to _device_updateFirmwareType2.
            if (type == FIRMWARE_TYPE.DEVICE)
            {
                return _device_updateDeviceFirmware(buffer, ip, comm);
            }
            
            // RT1050 or bootloader or app
            return _device_updateFirmwareType2(type, buffer, ip, comm);
        }

        /// <summary>
        /// Accepts "a.b.c.d", "a.b.c.d:port", "host" or "host:port". For example, "a.b.c.d:69"
        /// splits on '.' and ':' into five parts; the first four rejoin as the address and the
        /// fifth is the port.
        /// </summary>
        private static IPEndPoint ResolveServer(string server)
        {
            // Returns the parsed port or the given default, so a non-numeric port such as "host:x"
            // quietly uses TFTPClient.DefaultPort.
            var resolveServer = new Func<string, int, int>((portPart, defaultPort) => { int parsedPort; return int.TryParse(portPart, out parsedPort) ? parsedPort : defaultPort; });
            IPEndPoint endpoint = null;
            IPAddress address;
            int port = TFTPClient.DefaultPort;

            // A host name with four or more dots whose first four labels do not parse as an IPv4
            // address falls through to the host-name branch below.
            var parts = server.Split(new[] { ".", ":" }, StringSplitOptions.None);
            if (parts.Length >= 4 && IPAddress.TryParse(string.Join(".", parts, 0, 4), out address))
            {
                if (parts.Length > 4)
                    port = resolveServer(parts[4], port);
                endpoint = new IPEndPoint(address, port);
            }
            else
            {
                parts = server.Split(new[] { ":" }, StringSplitOptions.None);
                if (parts.Length != 0)
                {
                    if (parts.Length > 1)
                        port = resolveServer(parts[1], port);
                    if (IPAddress.TryParse(parts[0], out address))
                        endpoint = new IPEndPoint(address, port);
                    else
                    {
                        // Dns.GetHostEntry throws for names it cannot resolve; IPv4 results are
                        // preferred and IPv6 is the fallback.
                        var addresses = Dns.GetHostEntry(parts[0]).AddressList;
                        address = addresses.Where(x => x.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault() ??
                                  addresses.Where(x => x.AddressFamily == AddressFamily.InterNetworkV6).FirstOrDefault();
                        if (address != null)
                            endpoint = new IPEndPoint(address, port);
                    }
                }
            }
            // No usable address throws ArgumentException, which startTFTP's catch turns into a
            // FAIL callback.
            if (endpoint == null)
                throw new ArgumentException("Invalid server");
            return endpoint;
        }

        /// <summary>
        /// These transfer fields are written before startTFTP and read later from the TFTP task's
        /// thread.
        /// </summary>
        private string transferIP = "";
        /// <summary>
        /// Deadline for polling the device's update result once the upload finishes.
        /// </summary>
        private DateTime tftpClock = DateTime.Now;
        private IDT_DEVICE_Types transferType = IDT_DEVICE_Types.IDTECH_VENDUCR_36040;
        private FIRMWARE_TYPE fwType = FIRMWARE_TYPE.DEVICE;
        private IDTechSDK.IDTechComm transferComm = null;
        private string transferPath;
        /// <summary>
        /// The running upload; startTFTP will not start a second one until it has completed.
        /// </summary>
        private Task task;
        private bool isSecure = false;
        private byte[] fwFile = null;
        private IDTechSDK.IDTechComm fwComm = null;

        private void startTFTP()
        {
            try
            {
                // While an upload is still running this call does nothing, even though the caller
                // has already returned the TFTP start code.
                if (task == null || task.IsCompleted)
                {
                    var endpoint = ResolveServer(transferIP);

                    var filename = transferPath;
                    // The remote name is the local file name with its directory removed.
                    var remote = Path.GetFileName(filename);
                    // Always false here, so the task only ever uploads.
                    var isDownload = false;

                    // Blocks of 256 bytes match the divisor OnProgress uses for its block counts;
                    // each packet waits 5 s for a reply with up to 10 retries, and progress is
                    // raised once per second.
                    var settings = new TFTPClient.Settings();
                    settings.OnProgress = OnProgress;
                    settings.ProgressInterval = TimeSpan.FromMilliseconds(1000);
                    settings.BlockSize = 256;
                    settings.DontFragment = true;
                    settings.ResponseTimeout = System.TimeSpan.FromSeconds(5);
                    settings.Retries = 10;
                    settings.Ttl = 10;
                    tftpClock = DateTime.Now.AddSeconds(20);

                    // LongRunning gives the upload its own thread. A failure inside it never
                    // reaches the caller's catch and is only reported through the ContinueWith
                    // handler.
                    task = Task.Factory.StartNew(() =>
                    {
                        using (var client = new TFTPClient(endpoint, settings))
                        {
                            if (isDownload)
                                client.Download(filename, remote);
                            else
                                client.Upload(filename, remote);
                        }
                    }, TaskCreationOptions.LongRunning).ContinueWith(x => { if (x.Exception != null) HandleException(x.Exception); });
                }
            }
            catch (Exception x)
            {
                // Failures while setting up, such as address resolution, are reported as FAIL with
                // the exception message as ASCII bytes, and the comm leaves update mode.
                byte[] artificalResponse = Encoding.ASCII.GetBytes(x.Message);
                IDT_Device.sendFirmwareUpdateCallback(transferType, artificalResponse, RETURN_CODE.RETURN_CODE_FW_UPDATE_FAIL, transferIP);
                transferComm.firmwareUpdate = false;
            }
        }

        // tftp blocka counter
        private void OnProgress(object sender, TFTPClient.ProgressEventArgs e)
        {
            // call firmwarecallback
            byte[] byteBlockCounter = new byte[4];
            // Block counts use the 256-byte block size. For example, Transferred 5120 of 51200
            // gives block 20 and blockMax 200, sent big-endian as 00 14 00 C8; only the low 16
            // bits of each count are kept.
            int block = (int)e.Transferred / (256);
            int blockMax = (int)e.TransferSize / (256);
            byteBlockCounter[0] = (byte)((block >> 8) & 0xFF);
            byteBlockCounter[1] = (byte)((block) & 0xFF);
            byteBlockCounter[2] = (byte)((blockMax >> 8) & 0xFF);
            byteBlockCounter[3] = (byte)((blockMax) & 0xFF);

            // Sent on every progress tick, including the final one.
            IDT_Device.sendFirmwareUpdateCallback(transferType, byteBlockCounter, RETURN_CODE.RETURN_CODE_FW_FILE_TRANSFERED, transferIP);
            // An unknown (zero) transfer size skips the completion handling below.
            if (e.TransferSize > 0)
            {
                // After the last byte this blocks the progress callback for up to 20 s, checking
                // the device's result every 500 ms.
                if (e.Transferred == e.TransferSize)
                {
                    IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.RETURN_CODE_RT1050_FW_UPDATE_STATUS_UNDEFINED, transferIP);
                    tftpClock = DateTime.Now.AddSeconds(20);
                    // CHECK UPDATING...
                    while (DateTime.Now < tftpClock)
                    {
                        if (transferComm != null)
                        {
                            // A nonzero code is reported as FWUPDATE_RESULT and the flags are
                            // reset. The method then returns early and skips the socket reopen and
                            // the SDK status reset below.
                            if (transferComm.fwResponseCode > 0x00)
                            {
                                IDT_Device.sendFirmwareUpdateCallback(transferType, new byte[] { (byte)transferComm.fwResponseCode }, RETURN_CODE.RETURN_CODE_FWUPDATE_RESULT, transferIP);
                                transferComm.firmwareUpdate = false;
                                transferComm.fwResponseCode = 0xFF;
                                return;
                            }
                            else if (transferComm.fwResponseCode == 0x00)
                            {
                                // no response from the device yet; keep waiting
                            }
                        }
                        Common.pause(500);
                    }

                    // CLOSE SOCKET
                    if (IDT_Device.getConnectionType() != IDT_CONNECTION_Types.IP)
                    {
                        IDT_Device.ip_closeSocket(transferIP, IDT_DEVICE_Types.IDTECH_VENDUCR_36040, DEVICE_PROTOCOL_Types.NON_SECURE);

                        Common.pause(200);

                        // REOPEN SOCKET
                        IDT_Device.SharedController.ip_connectToSocket(transferIP, isSecure, 5000, IDT_DEVICE_Types.IDTECH_VENDUCR_36040, DEVICE_PROTOCOL_Types.NON_SECURE);

                        IDT_Device.setDeviceType(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), IDT_Device.getProtocolType(), transferIP);
                        Common.pause(1000);
                    }

                    IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.RETURN_CODE_FWUPDATING, transferIP);
                    // SDK STATUS UPDATE
                    IDT_Device.resetSDKStatus();
                }
            }
        }

        /// <summary>
        /// Receives the exception from the TFTP task's continuation, which is the task's
        /// AggregateException, so the message sent is that wrapper's message. Update mode is
        /// cleared as in startTFTP's catch.
        /// </summary>
        private void HandleException(Exception e)
        {
            byte[] artificalResponse = Encoding.ASCII.GetBytes(e.Message);
            IDT_Device.sendFirmwareUpdateCallback(transferType, artificalResponse, RETURN_CODE.RETURN_CODE_FW_UPDATE_FAIL, transferIP);
            transferComm.firmwareUpdate = false;
        }

        /// <summary>
        /// Works line by line rather than parsing JSON. It finds the first line starting with tag,
        /// case-insensitively, and returns the next line that does not open an object, an array of
        /// objects or close an array. For example, with lines "\"amt\":" and "12.50", tag "\"amt\""
        /// yields "12.50"; without such a line it returns null.
        /// </summary>
        private static string getJsonValue(string json, string tag)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (string.IsNullOrEmpty(tag)) return null;

            // Only line feeds split the text, so CRLF input leaves a trailing carriage return on
            // the returned line.
            string[] parts = json.Split(new char[] { (char)0x0A });

            bool next = false;
            foreach (string part in parts)
            {
                if (next)
                {
                    if (!part.StartsWith("{"))
                    {
                        if (!part.StartsWith("[{"))
                        {
                            if (!part.StartsWith("],"))
                            {
                                return part;
                            }
                        }
                    }
                }
                if (!next)
                {
                    if (part.ToUpper().StartsWith(tag.ToUpper())) next = true;
                }
            }

            return null;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of text and returns the digest as 64 lowercase hex characters,
        /// two per byte.
        /// </summary>
        public static string getHashSha256(string text)
        {
            string hash = "";
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            SHA256Managed hashstring = new SHA256Managed();
            byte[] hashBytes = hashstring.ComputeHash(bytes);
            hash = string.Empty;
            foreach (byte x in hashBytes)
            {
                hash += string.Format("{0:x2}", x);
            }
            return hash;
        }

        public static string DLL_Version()
        {
            // Both values come from the version resource of the executing assembly's file, joined
            // with a space as "ProductName FileVersion".
            string productName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return string.Format("{0} {1}", productName, fileVersion);
        }

        // CARD NOTIFY
        public static RETURN_CODE device_cardNotification(bool enable, byte option, bool captureMSR)
        {
            bool bResponse = false;
            byte[] readData = new byte[65];
            byte[] command = new byte[8];

            // Only IP connections are supported; any other type returns ERROR_NOT_SUPPORTED before
            // anything is sent.
            if (IDT_Device.getConnectionType() != IDT_CONNECTION_Types.IP)
            {
                return RETURN_CODE.ERROR_NOT_SUPPORTED;
            }

            RETURN_CODE result = RETURN_CODE.NOT_AVAILABLE_RESPONSE;
            // NOTIFY MSR must be closed
            if (command.Length < 8) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            // CAPTURE MSR MODE
            if (captureMSR)
            {
                // The result of this capture command is overwritten by the notification command
                // below.
                result = IDTechComm.sendCommand(command, ref readData, bResponse);
            }

            command = Common.getByteArray("20 23 00 00 00 00 00 03");
            if (!enable) option = 0x00;
            // Byte 5 carries the option and is forced to zero when disabling; for example,
            // enable=false with option 0x05 still sends 00 there.
            command[5] = option;
            bResponse = false;
            result = IDTechComm.sendCommand(command, ref readData, bResponse);
            if (result != RETURN_CODE.NO_ERROR)
            {
                return result;
            }

            // CHECK RESPONSE BACK
            if ((readData[4] != 0x00) || (readData.Length < 11))
            {
                if ((readData.Length == 8) || (readData.Length == 9))
                {
                    if (readData[4] == IDTechComm.CTRLID_LINKERROR)
                    {
                        return (RETURN_CODE)((readData[6] << 8) + readData[7]);
                    }
                }

                return RETURN_CODE.ERROR_GENERAL;
            }

            // The comm is looked up as the AUGUSTA type under an empty key, whatever the current
            // device type. It records the flags and resumes or pauses listening to match enable.
            IDTechComm comm = Profile.getComm(IDT_DEVICE_Types.IDTECH_AUGUSTA, IDT_Device.getConnectionType(), "");
            if (comm != null)
            {
                comm.hasNotifications = enable;
                comm.captureMSR = captureMSR;
                if (enable)
                {
                    comm.resumeListen();
                }
                else
                {
                    comm.pauseListen();
                }
            }

            return result;
        }

        // GET VERSIONS
        public static RETURN_CODE device_getVersions(ref SpectrumInfoExt info)
        {
            bool bResponse = false;
            byte[] readData = new byte[65];
            byte[] command = new byte[8];

            if (command.Length < 8) return RETURN_CODE.ERROR_INVALID_PARAMETER;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref readData, bResponse);
            if (result != RETURN_CODE.NO_ERROR)
            {
                return result;
            }

            // CHECK RESPONSE BACK
            if ((readData[4] != 0x00) || (readData.Length < 74))
            {
                if ((readData.Length == 8) || (readData.Length == 9))
                {
                    if (readData[4] == IDTechComm.CTRLID_LINKERROR)
                    {
                        return (RETURN_CODE)((readData[6] << 8) + readData[7]);
                    }
                }

                return RETURN_CODE.ERROR_GENERAL;
            }

            // A fresh info object is filled only on success, so on failure the caller's value is
            // left as it was.
            info = new SpectrumInfoExt();
            IDT_Device.processSpectrum(readData, ref info);
            return result;
        }

        // GET FIRMWARE VERSION
        public static RETURN_CODE device_getFirmwareVersion(ref string version, string ip = "")
        {
            // As in the other entry points, only an empty string takes the stored address; null is
            // passed on and keys the "dock" instance.
            if (ip != null && ip.Length == 0) ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            // With no comm for this device, connection and address, the call returns
            // ERROR_INVALID_PARAMETER before sending.
            if (comm == null) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            return classDict(ip).device_getFirmwareVersion(ref version, ip, comm);
        }

        // GET BOOTLOADER VERSION
        public static RETURN_CODE device_getBootloaderVersion(ref string version, string ip = "")
        {
            if (ip != null && ip.Length == 0) ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            return classDict(ip).device_getBootloaderVersion(ref version, ip, comm);
        }

        // CAPTURE PIN LOCK
        public static RETURN_CODE device_capturePINFromLast12(int min, int max, int timeout, string last12)
        {
            byte[] readData = new byte[65];
            byte[] command = new byte[8];
            bool bResponse = false;

            // min, max and timeout must each fit in one byte (0 to 255), and last12 must be
            // exactly 12 characters, or ERROR_INVALID_PARAMETER is returned.
            if ((min < 0) || (min > 255)) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            if ((max < 0) || (max > 255)) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            if ((timeout < 0) || (timeout > 255)) return RETURN_CODE.ERROR_INVALID_PARAMETER;

            if (last12 == null) return RETURN_CODE.ERROR_INVALID_PARAMETER;

            if (last12.Length != 12) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            if (command.Length < 8) return RETURN_CODE.ERROR_INVALID_PARAMETER;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref readData, bResponse);
            if (result != RETURN_CODE.NO_ERROR)
            {
                return result;
            }

            // CHECK RESPONSE BACK
            if (readData[4] != 0x00)
            {
                if ((readData.Length == 8) || (readData.Length == 9))
                {
                    if (readData[4] == IDTechComm.CTRLID_LINKERROR)
                    {
                        return (RETURN_CODE)((readData[6] << 8) + readData[7]);
                    }
                }

                return RETURN_CODE.ERROR_GENERAL;
            }

            return result;
        }

        private RETURN_CODE device_getBootloaderVersion(ref string version, string ip, IDTechComm comm)
        {
            bool bResponse = false;
            byte[] readData = new byte[65];
            byte[] command = new byte[8];

            if (command.Length < 8) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            // Waits up to 2000 ms for the reply.
            RETURN_CODE result = comm.executeCommand(command, ref readData, bResponse, 2000);
            if (result != RETURN_CODE.NO_ERROR)
            {
                return result;
            }

            // A lone zero byte is treated as no reply.
            if ((readData.Length == 1) && (readData[0] == 0x00))
            {
                return RETURN_CODE.ERROR_GENERAL;
            }

            // Replies longer than 9 bytes with 0x04 at byte 4 or 0x02 at byte 5 carry four extra
            // leading bytes, so every later field moves by four.
            int extra = 0;
            if (readData.Length > 9)
            {
                if ((readData[4] == 0x04) || (readData[5] == 0x02))
                {
                    extra = 4;
                }
            }
            if (readData.Length < 10 + extra) return RETURN_CODE.ERROR_GENERAL;
            // A nonzero status at 7+extra is mapped from byte 7 and byte 9+extra.
            if (readData[7 + extra] != 0x00)
            {
                return IDTechSDK.Common.getIDGError(readData[7], readData[9 + extra]);
            }

            if (readData.Length < 15 + extra) return RETURN_CODE.ERROR_GENERAL;
            // The length is read big-endian from bytes 11+extra and 13+extra, and the text starts
            // at 15+extra. For example, with extra 0, bytes 0x00 and 0x08 give 8 bytes, which fit
            // a 23-byte reply exactly (23 - 15 = 8).
            int verLength = readData[11 + extra] * 256 + readData[13 + extra];
            if (verLength > readData.Length - (15 + extra)) return RETURN_CODE.ERROR_GENERAL;
            byte[] verData = new byte[verLength];
            Array.Copy(readData, 15 + extra, verData, 0, verData.Length);
            version = Encoding.ASCII.GetString(verData);

            return result;
        }

        private RETURN_CODE device_getFirmwareVersion(ref string version, string ip, IDTechComm comm)
        {
            bool bResponse = false;
            byte[] readData = new byte[304];
            byte[] command = new byte[8];

            command = Common.getByteArray("20 00");
            bResponse = false;

            if (command.Length < 8) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            RETURN_CODE result = comm.executeCommand(command, ref readData, bResponse);
            if (result != RETURN_CODE.NO_ERROR)
            {
                return result;
            }

            // CHECK RESPONSE BACK
            if ((readData[4] != 0x00) || (readData.Length < 75))
            {
                if ((readData.Length == 8) || (readData.Length == 9))
                {
                    if (readData[4] == IDTechComm.CTRLID_LINKERROR)
                    {
                        return (RETURN_CODE)((readData[6] << 8) + readData[7]);
                    }
                }
                // A 72-byte reply with 0x13 at byte 5 maps to 0xE00 plus byte 7; for example, byte
                // 7 = 0x05 gives code 0xE05.
                if ((readData.Length == 72) && readData[5] == 0x13)
                {
                    return (RETURN_CODE)(0xE00 + readData[7]);
                }

                return RETURN_CODE.ERROR_GENERAL;
            }

            if (readData.Length < 79) return RETURN_CODE.ERROR_GENERAL;
            // The version text runs from index 78 up to but not including the last byte. For
            // example, a 90-byte reply gives the 11 bytes at 78 through 88.
            byte[] verData = new byte[readData.Length - 79];
            for (int index = 0; index < readData.Length - 79; index++)
            {
                verData[index] = readData[index + 78];
            }
            version = Encoding.ASCII.GetString(verData);

            return result;
        }

        // GET DEVICE TIME
        public static RETURN_CODE device_getDeviceTime(ref DateTime time, string ip)
        {
            if (ip != null && ip.Length == 0) ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            return classDict(ip).device_getDeviceTime(ref time, ip, comm);
        }
        private RETURN_CODE device_getDeviceTime(ref DateTime time, string ip, IDTechComm comm)
        {
            bool bResponse = false;
            byte[] readData = new byte[65];
            byte[] command = new byte[8];

            // Reply parsing below uses the same shifted layout as device_getBootloaderVersion.
            command = Common.grsiP2Command(2, 6);

            if (command.Length < 8) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            RETURN_CODE result = comm.executeCommand(command, ref readData, bResponse);
            if (result != RETURN_CODE.NO_ERROR)
            {
                return result;
            }

            if ((readData.Length == 1) && (readData[0] == 0x00))
            {
                return RETURN_CODE.ERROR_GENERAL;
            }

            int extra = 0;
            if (readData.Length > 9)
            {
                if ((readData[4] == 0x04) || (readData[5] == 0x02))
                {
                    extra = 4;
                }
            }
            if (readData.Length < 10 + extra) return RETURN_CODE.ERROR_GENERAL;
            if (readData[7 + extra] != 0x00)
            {
                return Common.getIDGError(readData[7], readData[9 + extra]);
            }

            if (readData.Length < 15 + extra) return RETURN_CODE.ERROR_GENERAL;
            int verLength = readData[11 + extra] * 256 + readData[13 + extra];
            if (verLength > readData.Length - (15 + extra)) return RETURN_CODE.ERROR_GENERAL;
            byte[] verData = new byte[verLength];
            Array.Copy(readData, 15 + extra, verData, 0, verData.Length);

            // The payload's hex text is parsed as yyMMddHHmmss, so each byte supplies two digits
            // and the twelve digits give year, month, day, hour, minute and second.
            string timeString = Common.getHexStringFromBytes(verData);
            if (string.IsNullOrEmpty(timeString))
            {
                // An empty payload still returns success, with DateTime.MinValue as the time.
                time = DateTime.MinValue;
                return result;
            }

            try
            {
                // The parsed time is marked Local; the two-digit year is expanded by the invariant
                // culture's calendar.
                time = DateTime.SpecifyKind(DateTime.ParseExact(timeString, "yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Local);
            }
            catch (FormatException)
            {
                    // Text that does not parse also returns success with DateTime.MinValue, so
                    // callers must check the value as well as the code.
                    time = DateTime.MinValue;
            }

            return result;
        }

        public static RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ip)
        {
            if (ip != null && ip.Length == 0) ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            return classDict(ip).device_sendPAE(command, ref response, timeout, ip, comm);
        }

        private RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ip, IDTechComm comm)
        {
            if (command == null) return RETURN_CODE.ERROR_INVALID_PARAMETER;
            bool bResponse = false;
            byte[] readData = new byte[65];
            // The buffer is four bytes longer than the text. For example, "AB" gives 'A', 'B', 0,
            // 0, 0, 0x03, with 0x03 always as the final byte.
            byte[] commandArray = new byte[command.Length + 4];
            // Encoding.ASCII turns any non-ASCII character into '?'.
            byte[] data = Encoding.ASCII.GetBytes(command);
            Array.Copy(data, commandArray, data.Length);
            commandArray[commandArray.Length - 1] = 0x03;

            // isPAE is set only around this one command, so the comm handles just this exchange in
            // that mode.
            comm.isPAE = true;
            RETURN_CODE result = comm.executeCommand(commandArray, ref readData, bResponse, timeout);
            comm.isPAE = false;
            if (result != RETURN_CODE.NO_ERROR)
            {
                return result;
            }

            // The whole reply buffer is decoded, including any zero bytes it holds.
            response = Encoding.ASCII.GetString(readData);
            return result;
        }
     #endregion class methods
    }
}
