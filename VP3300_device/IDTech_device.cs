/*
 * Runs device-level commands and firmware updates for a card reader reached over USB or LAN. It
 * keeps one IDTech_device instance per connection key through classDict, so per-connection state
 * such as a TFTP upload stays separate. Each public static entry point resolves the IP (an empty
 * string becomes IDT_Device._ip), fetches an IDTechComm from Profile, and forwards to a private
 * instance method on the instance that classDict picks. Firmware update either reads the file and
 * hands its bytes to the one-step update routines, or sends a command, marks the comm as updating
 * and uploads the file by TFTP on a background task whose progress handler waits for the device's
 * response code. The version and time getters parse framed replies whose header can shift by two
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;

using IDTechSDK;

namespace VP3300_device 
{
    internal partial class IDTech_device
    {
        public IDTech_device()
        {

        }

        #region classDict
        /// <summary>
        /// Maps a connection key to its instance. The key is an IP, "USB" or "singleClassInstance".
        /// The dictionary is created lazily inside classDict and only touched under dictLock.
        /// </summary>
        private static Dictionary<string, IDTech_device> _classDict;
        private static object dictLock = new object();

        /// <summary>
        /// Returns the instance of this class that belongs to the given IP address.
        /// An empty or null address selects the USB instance; when the SDK runs with a
        /// single class instance, one shared instance is returned for every address.
        /// </summary>
        /// <param name="ip">IP address to uniquely identify the instance of a class.</param>
        /// <returns>The instance of the class for the specified address.</returns>
        public static IDTech_device classDict(string ip)
        {
            // The lock covers the whole check-then-add, so two threads asking for the same new key
            // get one instance and Dictionary.Add never sees a duplicate key.
            lock (dictLock)
            {
                // This override is applied before the empty check, so in single-instance mode even
                // a real IP maps to the shared entry.
                if (IDT_Device.singleClassInstance)
                    ip = "singleClassInstance";

                // Null and "" fold to the same key, so classDict(null) and classDict("") return
                // the same instance.
                if (ip == null || ip.Length == 0)
                    ip = "USB";

                if (_classDict == null)
                    _classDict = new Dictionary<string, IDTech_device>();

                // The first request for a key creates and stores its instance; later requests
                // return the stored one.
                if (!_classDict.ContainsKey(ip))
                {
                    IDTech_device newClass = new IDTech_device();
                    _classDict.Add(ip, newClass);
                    return newClass;
                }
                else
                    return _classDict[ip];
            }
        }
        #endregion

        #region device_updateFirmwareType
        private static string deviceType = "";

        /// <summary>
        /// On a non-LAN connection the comm is looked up again with "" and the work runs on the ""
        /// instance; a missing comm there gives SDK_ERROR. On LAN a missing comm gives
        /// DEVICE_NOT_CONFIGURED.
        /// </summary>
        public static RETURN_CODE device_updateFirmwareType(string path, FIRMWARE_TYPE type, FirmwareUpdateCallback callback, string ip)
        {
            // Only an empty string is replaced. A null ip passes through to Profile.getComm
            // unchanged.
            if (ip != null && ip.Length == 0) ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);

            if (IDT_Device.getConnectionType() != DEVICE_CONNECTION_Types.LAN)
            {
                // The comm found with the caller's ip is discarded here and replaced by the one
                // registered under "".
                comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), "");
                if (comm == null)
                    return RETURN_CODE.SDK_ERROR;
                return IDTech_device.classDict("").
                    _device_updateFirmwareType(path, type, callback, ip, comm);
            }
            else
            {
                if (comm == null)
                    return RETURN_CODE.DEVICE_NOT_CONFIGURED;
                return IDTech_device.classDict(ip).
                    _device_updateFirmwareType(path, type, callback, ip, comm);
            }
        }

        private RETURN_CODE _device_updateFirmwareType(string path, FIRMWARE_TYPE type, FirmwareUpdateCallback callback, string ip, IDTechComm comm)
        {
            // Path and callback are checked before anything is sent to the device, so a bad call
            // changes no state.
            if (path == null || path.Length == 0)
                return RETURN_CODE.INVALID_PARAMETER;

            if (callback == null)
                return RETURN_CODE.INVALID_PARAMETER;

            // The callback is registered before any work starts, so the progress and error reports
            // sent from the TFTP task reach it.
            IDT_Device.setFWUpdateCallback(callback, ip);

            byte[] fwStream = null;

            #region Prepare First CMD on 2-step LAN Update
            // Only device firmware goes through the version check and the possible TFTP path;
            // every other type goes straight to reading the file.
            if (type == FIRMWARE_TYPE.DEVICE_FIRMWARE)
            {
                string actFWVer = "";
                RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

                // Get fw version first
                if (IDT_Device.getConnectionType() != DEVICE_CONNECTION_Types.LAN)
                    rc = device_getRT1050FirmwareVersion(ref actFWVer, "");
                else
                    rc = device_getRT1050FirmwareVersion(ref actFWVer, ip);

                // If the device version cannot be read, that error is returned and no update is
                // attempted.
                if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rc;

                string actFWVersion = Common.extractVersionString(actFWVer);
                if (!Common.version1Earlier2(actFWVersion, "006.052.000.001") ||
                    Common.version1Earlier2("004.147.000.001", actFWVersion))
                {
                    // The two-step path needs an ip longer than one character; otherwise control
                    // falls through to the one-step update below.
                    if (ip != null && ip.Length > 1)
                    {
                        if (ip == null || ip.Length == 0)
                            return RETURN_CODE.INVALID_PARAMETER;

                        // A failed ping ends the call with NO_LAN_SERVICE before any transfer
                        // field is set.
                        bool res = IDTechComm.ping(ip, false, 100);
                        if (!res)
                            return RETURN_CODE.NO_LAN_SERVICE;

                        // These fields are read later by startTFTP, OnProgress and HandleException
                        // on the background task, so they must be set before startTFTP runs.
                        transferIP = ip;
                        transferComm = comm;
                        transferPath = path;
                        transferType = IDT_Device.getDeviceType();

                        byte[] bRecv = null;
                        byte[] versionCmd = new byte[2];

                        #region Cmd01
                        IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.PROGRESS_FEEDBACK, transferIP);

                        // Validate
                        if (versionCmd.Length < 2)
                            return RETURN_CODE.INVALID_CMDDATA;

                        // Send to devide
                        rc = IDTechComm.sendCommand(versionCmd, ref bRecv, false, "");
                        // A failed command ends the call here; the comm is not marked as updating
                        // and no TFTP task is started.
                        if (rc != RETURN_CODE.DO_SUCCESS)
                            return rc;
                        #endregion

                        IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.PROGRESS_FEEDBACK, transferIP);
                        // Setting firmwareUpdate and clearing fwResponseCode here means
                        // OnProgress's wait loop only reacts to a code the device reports after
                        // this point.
                        comm.firmwareUpdate = true;
                        comm.fwResponseCode = 0x00;

                        // startTFTP only schedules the upload, so success here means the transfer
                        // started. The final outcome arrives through the registered callback.
                        startTFTP();
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                }
                if (Common.version1Earlier2(actFWVersion, "006.052.000.001") &&
                          ip != null && ip.Length > 1)
                    return RETURN_CODE.PING_FAIL;
            }
            #endregion

            // One-step LAN for Device FW and Port FW
            fwStream = File.ReadAllBytes(path);
            // An empty file is rejected here; a missing or unreadable path throws from
            // File.ReadAllBytes instead.
            if (fwStream == null || fwStream.Length == 0)
                return RETURN_CODE.INVALID_PARAMETER;

            // Device firmware and all other firmware types take different one-step routines, both
            // given the whole file in memory.
            if (type == FIRMWARE_TYPE.DEVICE_FIRMWARE)
                return _device_updateDeviceFirmware(fwStream, ip, comm);

            return _device_updateFirmwareType2(type, fwStream, ip, comm);
        }

        #region TFTP
        /// <summary>
        /// resolveServer to obtain IP Address
        /// </summary>
        /// <param name="server"></param>
        /// <returns>ipEndPoint</returns>
        private static IPEndPoint ResolveServer(string server)
        {
            // Returns the fallback when the text is not an int, so a bad port keeps the default.
            Func<string, int, int> ParseInt = delegate(string str, int def)
            {
                int result;
                if (!int.TryParse(str, out result))
                    return def;
                return result;
            };

            IPEndPoint ipEndPoint = null;
            IPAddress ipAddress;
            // Port 69 is the standard TFTP port, used when the text names no port.
            int port = 69;
            string[] parts = server.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0 && IPAddress.TryParse(parts[0], out ipAddress))
            {
                if (parts.Length > 1)
                    port = ParseInt(parts[1], port);
                ipEndPoint = new IPEndPoint(ipAddress, port);
            }
            else
            {
                // A first token that is not an address is treated as a host name, so the text is
                // re-split on ':' alone.
                parts = server.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0)
                {
                    if (parts.Length > 1)
                        port = ParseInt(parts[1], port);
                    if (IPAddress.TryParse(parts[0], out ipAddress))
                        ipEndPoint = new IPEndPoint(ipAddress, port);
                    else
                    {
                        // Dns.GetHostEntry throws for an unknown name, and that exception reaches
                        // startTFTP's catch.
                        IPAddress[] addresses = Dns.GetHostEntry(parts[0]).AddressList;
                        // IPv4 addresses are preferred; IPv6 is used only when the host has no
                        // IPv4 address.
                        var ip = addresses.Where(x => x.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                        if (ip == null)
                        {
                            ip = addresses.Where(x => x.AddressFamily == AddressFamily.InterNetworkV6).FirstOrDefault();
                        }
                        ipAddress = ip;
                        if (ipAddress != null)
                            ipEndPoint = new IPEndPoint(ipAddress, port);
                    }
                }
            }
            // An input that yields no endpoint throws instead of returning null, so callers never
            // get an unusable endpoint.
            if (ipEndPoint == null)
                throw new ArgumentException("Invalid server");
            return ipEndPoint;
        }

        /// <summary>
        /// Holds the running upload. startTFTP starts a new one only when this is null or
        /// completed, so a second request during a transfer is ignored.
        /// </summary>
        private System.Threading.Tasks.Task task;
        private bool isSecure;
        private byte[] fwFile;
        private IDTechComm fwComm;
        private string transferIP = "";
        private IDTechComm transferComm;
        private string transferPath;
        private IDT_DEVICE_Types transferType = IDT_DEVICE_Types.UNKNOWN;
        /// <summary>
        /// Deadline for waiting on the device's answer after the upload finishes; OnProgress resets
        /// it to now plus 5 s.
        /// </summary>
        private DateTime tftpClock = DateTime.Now;
        private FIRMWARE_TYPE fwType = FIRMWARE_TYPE.DEVICE_FIRMWARE;

        /// <summary>
        /// Builds a TFTP upload of transferPath to transferIP, sending the file under its bare file
        /// name. Any exception while setting it up, such as an unresolvable server, is reported as
        /// CANCEL_OR_TIMEOUT with the message's ASCII bytes, and the comm's update flag is cleared.
        /// </summary>
        private void startTFTP()
        {
            try
            {
                if (task == null || task.IsCompleted)
                {

                    // The upload uses 512-byte blocks, a 2 s response timeout with up to 100
                    // retries, and a progress report every 100 ms. OnProgress assumes the same
                    // 512-byte block size.
                    var client = new TftpTransfer
                    {
                        endpoint = IDTech_device.ResolveServer(transferIP),
                        localFilename = transferPath,
                        remoteFilename = Path.GetFileName(transferPath),
                        isDownload = false,
                        settings = new TFTPClient.Settings
                        {
                            OnProgress = OnProgress,
                            ProgressInterval = TimeSpan.FromMilliseconds(100),
                            BlockSize = 512,
                            DontFragment = false,
                            ResponseTimeout = TimeSpan.FromSeconds(2),
                            Retries = 100,
                            Ttl = 128,
                        },
                    };

                    tftpClock = DateTime.Now.AddSeconds(5);

                    // Running as LongRunning gives the blocking transfer its own thread, which
                    // also covers OnProgress's 5 s wait. Faults from client.Run reach
                    // HandleException through the continuation instead of being lost.
                    task = Task.Factory.StartNew(client.Run, TaskCreationOptions.LongRunning)
                        .ContinueWith(t =>
                        {
                            var ex = t.Exception;
                            if (ex != null)
                            {
                                HandleException(ex);
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                byte[] arrayData = Encoding.ASCII.GetBytes(ex.Message);
                IDT_Device.sendFirmwareUpdateCallback(transferType, arrayData, RETURN_CODE.CANCEL_OR_TIMEOUT, transferIP);
                transferComm.firmwareUpdate = false;
            }
        }

        /// <summary>
        /// Sends progress as 512-byte block counts packed big-endian: [done high, done low, total
        /// high, total low]. For example, 1,048,576 bytes sent gives 2048 = 0x0800, so data[0] =
        /// 0x08 and data[1] = 0x00. Only the low 16 bits of each count are sent.
        /// </summary>
        private void OnProgress(object sender, TFTPClient.ProgressEventArgs e)
        {
            byte[] data = new byte[4];
            // The cast to int happens before the division, so the division is integer division on
            // the cast value.
            int nProgress = (int)e.Transferred / 512;
            int nTotalProgress = (int)e.TransferSize / 512;
            data[0] = (byte)((nProgress >> 8) & 0xFF);
            data[1] = (byte)(nProgress & 0xFF);
            data[2] = (byte)((nTotalProgress >> 8) & 0xFF);
            data[3] = (byte)(nTotalProgress & 0xFF);
            IDT_Device.sendFirmwareUpdateCallback(transferType, data, RETURN_CODE.PROGRESS_FEEDBACK, transferIP);
            // Once the last byte is sent, the handler blocks on the transfer thread, polling every
            // 500 ms for up to 5 s for a nonzero fwResponseCode from the comm.
            if ((e.TransferSize > 0) && (e.Transferred == e.TransferSize))
            {
                IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.PROGRESS_FEEDBACK, transferIP);
                tftpClock = DateTime.Now.AddSeconds(5);
                while (DateTime.Now < tftpClock)
                {
                    if (transferComm != null)
                    {
                        if (transferComm.fwResponseCode > 0x00)
                        {
                            byte[] arrayData = new byte[1];
                            arrayData[0] = (byte)transferComm.fwResponseCode;
                            // The device's code is passed on as a single byte with DO_SUCCESS.
                            // Both comm flags are then reset so the next update starts clean.
                            IDT_Device.sendFirmwareUpdateCallback(transferType, arrayData, RETURN_CODE.DO_SUCCESS, transferIP);
                            transferComm.firmwareUpdate = false;
                            transferComm.fwResponseCode = 0x00;
                            return;
                        }
                        else if (transferComm.fwResponseCode == 0)
                        {
                            // no response from the device yet; keep waiting
                        }
                    }
                    Common.pause(500);
                }

                // Disconnect
                if (IDT_Device.getConnectionType() != DEVICE_CONNECTION_Types.LAN)
                {
                    // When no code arrives and the connection is not LAN, the socket to transferIP
                    // is closed and reopened and the device type is set again, with pauses for the
                    // device to settle.
                    IDT_Device.ip_closeSocket(transferIP, IDT_DEVICE_Types.IDE_GEN11_PORT0, DEVICE_PROTOCOL_Types.PROTOCOL_SERIAL);
                    Common.pause(500);
                    IDT_Device.SharedController.ip_connectToSocket(transferIP, isSecure, 16, IDT_DEVICE_Types.IDE_GEN11_PORT0, DEVICE_PROTOCOL_Types.PROTOCOL_SERIAL);
                    IDT_Device.setDeviceType(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), IDT_Device.getProtocolType(), transferIP);
                    Common.pause(2000);
                }

                // The timeout is reported as CANCEL_OR_TIMEOUT, and the SDK status is reset.
                IDT_Device.sendFirmwareUpdateCallback(transferType, null, RETURN_CODE.CANCEL_OR_TIMEOUT, transferIP);
                IDT_Device.resetSDKStatus("");
            }
        }

        /// <summary>
        /// Receives the task's AggregateException, so the reported text is the aggregate's message.
        /// It is sent as FAIL_NOT_IDLE_ERROR, and the comm's update flag is cleared.
        /// </summary>
        private void HandleException(Exception e)
        {
            byte[] arrayData = Encoding.ASCII.GetBytes(e.Message);
            IDT_Device.sendFirmwareUpdateCallback(transferType, arrayData, RETURN_CODE.FAIL_NOT_IDLE_ERROR, transferIP);
            transferComm.firmwareUpdate = false;
        }
        #endregion
        #endregion

        #region Desktop-Only Functions
        #region getJason
        /// <summary>
        /// Finds a value by splitting the text on double quotes rather than parsing JSON. For
        /// {"name":"abc"} the pieces are "{", "name", ":", "abc", "}": tag "NAME" matches "name",
        /// ":" is skipped and "abc" is returned. The match is a case-insensitive prefix, so "na"
        /// also matches "name". Returns null for empty input or when nothing follows a match.
        /// </summary>
        private static string getJsonValue(string json, string tag)
        {
            if (json == null || json.Length == 0)
                return null;

            if (tag == null || tag.Length == 0)
                return null;

            string[] items = json.Split(new char[] { '"' });
            bool found = false;

            foreach (string pair in items)
            {
                if (found)
                {
                    // After a match, pieces that open with ':' or '}' are separators, not values,
                    // and are skipped.
                    if (pair.StartsWith("\"") || pair.StartsWith(":") || pair.StartsWith("}"))
                        continue;
                    return pair;
                }
                else if (pair.ToUpper().StartsWith(tag.ToUpper()))
                    found = true;
            }

            return null;
        }
        #endregion

        private static string _fileName = "";
        private static byte[] _file = null;
        private static byte[] firmwareFile = null;

        private static double _amount = 1.00;
        private static double _amtOther = 0;
        private static int _exponent = 2;
        private static int _type = 0;
        private static int _timeout = 30;
        private static byte[] _tags = null;
        private static byte[] _options = null;
        private static byte[] arrayData = null;

        #region DLL
        private static Assembly aSelnoLor = null;
        private static Assembly aSelnoLor2 = null;
        private static Assembly aRALRINORUtility = null;
        private static Assembly aRALRINORWeb = null;
        private static Assembly aIDTechWebSvc = null;
        private static Assembly aPKIWeb = null;
        #endregion

        #region SHA 256 Hash
        /// <summary>
        /// Returns the SHA-256 of the text's UTF-8 bytes as 64 lowercase hex characters. A null
        /// text throws from Encoding.GetBytes.
        /// </summary>
        public static string getHashSha256(string text)
        {
            string returnString = "";

            byte[] bytes = Encoding.UTF8.GetBytes(text);
            SHA256Managed hashstring = new SHA256Managed();
            byte[] hash = hashstring.ComputeHash(bytes);
            returnString = string.Empty;
            foreach (byte x in hash)
            {
                // "x2" writes each byte as two lowercase hex digits, keeping leading zeros, so
                // 0x0A becomes "0a".
                returnString += string.Format("{0:x2}", x);
            }
            return returnString;
        }
        #endregion

        #region DLL Ver
        /// <summary>
        /// Both values come from the file behind the assembly running this code, that is, this
        /// library rather than the host program. They are joined as "ProductName FileVersion".
        /// </summary>
        public static string DLL_Version()
        {
            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            string appName = System.Diagnostics.FileVersionInfo.GetVersionInfo(thisExe.Location).ProductName;
            string currentVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(thisExe.Location).FileVersion;

            return string.Format("{0} {1}", appName, currentVersion);
        }
        #endregion

        #region device_cardNotification
        /// <summary>
        /// Works only over USB HID; any other connection returns INVALID_PARAMETER.
        /// </summary>
        public static RETURN_CODE device_cardNotification(bool enable, byte option, bool captureMSR)
        {
            bool powerUp = false;
            byte[] bRecv = new byte[0x00];
            byte[] data = new byte[0x00];
            if (IDT_Device.getConnectionType() != DEVICE_CONNECTION_Types.USB_HID)
                return RETURN_CODE.INVALID_PARAMETER;

            RETURN_CODE rt = RETURN_CODE.FAIL_NOT_IDLE_ERROR;

            if (data.Length < 2)
                return RETURN_CODE.INVALID_CMDDATA;

            if (captureMSR)
                rt = IDTechComm.sendCommand(data, ref bRecv, powerUp, 0, "");

            // The command comes from the card-notification template, with the option byte at index
            // 2. Disabling forces that byte to 0 whatever option was passed.
            data = Common.getByteArray(TLV_Type.IDTECH_TYPE_CARDNOTIFICATION);
            if (!enable)
                option = 0x00;
            data[2] = option;

            powerUp = false;
            rt = IDTechComm.sendCommand(data, ref bRecv, powerUp, 0, "");
            if (rt != RETURN_CODE.DO_SUCCESS)
                return rt;

            // A reply that does not start with 0x04 is an error. A 5-byte reply starting with 0x00
            // carries a code in bytes 3 and 4, so 00 xx xx 01 23 returns code 0x0123; any other
            // shape gives NO_DATA.
            if (bRecv[0] != 0x04 || bRecv.Length < 2)
            {
                if (bRecv.Length == 4 || bRecv.Length == 5)
                    if (bRecv[0] == 0x00)
                        return (RETURN_CODE)((bRecv[3] << 8) + bRecv[4]);
                return RETURN_CODE.NO_DATA;
            }

            // On success the PORT0 comm's listener is updated to match: resumed when notifications
            // are enabled, paused when they are disabled.
            IDTechComm comm = Profile.getComm(IDT_DEVICE_Types.IDE_GEN11_PORT0, IDT_Device.getConnectionType(), "");
            if (comm != null)
            {
                comm.hasNotifications = enable;
                comm.captureMSR = captureMSR;
                if (enable)
                    comm.resumeListen();
                else
                    comm.pauseListen(true);
            }

            return rt;
        }
        #endregion 
        #endregion
        #region device_getVersions
        public static RETURN_CODE device_getVersions(ref SpectrumInfoExt info)
        {
            bool powerup = false;
            byte[] bRecv = new byte[0x00];
            byte[] bSend = new byte[0x00];

            if (bSend.Length < 2)
                return RETURN_CODE.INVALID_CMDDATA;

            RETURN_CODE rt = IDTechComm.sendCommand(bSend, ref bRecv, powerup, 0, "");
            if (rt != RETURN_CODE.DO_SUCCESS)
                return rt;

            // Uses the same reply check as device_cardNotification. A good reply is decoded by
            // IDT_Device.processSpectrum into a freshly created info.
            if (bRecv[0] != 0x04 || bRecv.Length < 2)
            {
                if (bRecv.Length == 4 || bRecv.Length == 5)
                    if (bRecv[0] == 0x00)
                        return (RETURN_CODE)((bRecv[3] << 8) + bRecv[4]);
                return RETURN_CODE.NO_DATA;
            }

            info = new SpectrumInfoExt();
            IDT_Device.processSpectrum(bRecv, ref info);

            return rt;
        }
        #endregion
        #region device_getFirmwareVersion
        public static RETURN_CODE device_getFirmwareVersion(ref string version, string ip = "")
        {
            // As in the other wrappers, only "" is replaced by the SDK's current IP, and that same
            // key picks the instance from classDict.
            if (ip != null && ip.Length == 0) ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_NOT_CONFIGURED;

            return IDTech_device.classDict(ip).
                device_getFirmwareVersion(ref version, ip, comm);
        }
        #endregion

        #region device_getBootloaderVersion
        public static RETURN_CODE device_getBootloaderVersion(ref string version, string ip = "")
        {
            if (ip != null && ip.Length == 0) ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_NOT_CONFIGURED;

            return IDTech_device.classDict(ip).
                device_getBootloaderVersion(ref version, ip, comm);
        }
        #endregion

        #region device_capturePINFromLast12
        public static RETURN_CODE device_capturePINFromLast12(int min, int max, int timeout, string last12)
        {
            byte[] bRecv = new byte[0x00];
            byte[] data = new byte[0x00];
            bool powerUp = false;

            // Range
            if (min < 0 || min > 12)
                return RETURN_CODE.FAIL_INVALID_PARAMETER;

            if (max < 0 || max > 12)
                return RETURN_CODE.FAIL_INVALID_PARAMETER;

            if (timeout < 0 || timeout > 60000)
                return RETURN_CODE.FAIL_INVALID_PARAMETER;

            // Params
            if (last12 == null)
                return RETURN_CODE.INVALID_PARAMETER;

            if (last12.Length != 12)
                return RETURN_CODE.INVALID_PARAMETER;

            if (data.Length < 2)
                return RETURN_CODE.INVALID_CMDDATA;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref bRecv, powerUp, "");
            if (rt != RETURN_CODE.DO_SUCCESS)
                return rt;

            // Parse
            if (bRecv[0] != 0x04)
            {
                if (bRecv.Length == 4 || bRecv.Length == 5)
                    if (bRecv[0] == 0x00)
                        return (RETURN_CODE)((bRecv[3] << 8) + bRecv[4]);
                return RETURN_CODE.NO_DATA;
            }

            return rt;
        }
        #endregion
        #region device_getBootloaderVersion

        /// <summary>
        /// Parses the framed reply. The header shifts by two when the reply is longer than 4 bytes
        /// and byte 1 or byte 3 is 0x2F. The status byte is at 5+offset, the big-endian data length
        /// at 7..8+offset, and the ASCII text starts at 9+offset. For example, with offset 0 and
        /// length bytes 00 0A, 10 bytes are read from index 9, so the reply needs at least 19
        /// bytes.
        /// </summary>
        private RETURN_CODE device_getBootloaderVersion(ref string version, string ip, IDTechComm comm)
        {
            // Cmd, Params
            bool powerUp = false;
            byte[] bRecv = new byte[0x00];
            byte[] data = new byte[0x00];

            // Validate
            if (data.Length < 2)
                return RETURN_CODE.INVALID_CMDDATA;

            // Send
            RETURN_CODE rt = comm.executeCommand(data, ref bRecv, powerUp);
            if (rt != RETURN_CODE.DO_SUCCESS)
                return rt;

            // Parse
            if (bRecv == null)
                return RETURN_CODE.NO_DATA;

            if (bRecv.Length == 2 && bRecv[0] == 0x00)
                return RETURN_CODE.NO_DATA;

            int iOffset = 0x00;
            if (bRecv.Length > 4)
                if (bRecv[1] == 0x2F || bRecv[3] == 0x2F)
                    iOffset = 0x02;

            // Each length check comes before the index it guards, so a short reply gives NO_DATA
            // instead of an index exception.
            if (bRecv.Length < 7 + iOffset)
                return RETURN_CODE.NO_DATA;

            if (bRecv[5 + iOffset] != 0x00)
                return Common.getIDGError(bRecv[6], bRecv[6 + iOffset]);

            if (bRecv.Length < 9 + iOffset)
                return RETURN_CODE.NO_DATA;

            int dataLength = bRecv[7 + iOffset] * 256 + bRecv[8 + iOffset];
            // A declared length longer than the bytes actually received is rejected here, before
            // Array.Copy.
            if (bRecv.Length - (9 + iOffset) < dataLength)
                return RETURN_CODE.NO_DATA;

            byte[] arrayData = new byte[dataLength];
            Array.Copy(bRecv, 9 + iOffset, arrayData, 0, arrayData.Length);

            version = System.Text.Encoding.ASCII.GetString(arrayData);
            return rt;
        }
        #endregion
        #region device_getFirmwareVersion

        /// <summary>
        /// Requests the version with grsiP2Command(0x00, 0x04). The reply layout is two bytes
        /// longer than the bootloader reply: status at 7+offset, length at 9..10+offset, text from
        /// 11+offset.
        /// </summary>
        private RETURN_CODE device_getFirmwareVersion(ref string version, string ip, IDTechComm comm)
        {
            // Cmd, Params
            bool powerUp = false;
            byte[] bRecv = new byte[0x00];
            byte[] data = new byte[0x00];
            data = Common.grsiP2Command(0x00, 0x04);

            // Validate
            if (data.Length < 6)
                return RETURN_CODE.INVALID_CMDDATA;

            // Send
            RETURN_CODE rt = comm.executeCommand(data, ref bRecv, powerUp);
            if (rt != RETURN_CODE.DO_SUCCESS)
                return rt;

            // Parse
            if (bRecv == null)
                return RETURN_CODE.NO_DATA;
            // Replies under 9 bytes are rejected before the offset is worked out.
            if (bRecv.Length < 9)
                return RETURN_CODE.NO_DATA;

            if (bRecv.Length == 2 && bRecv[0] == 0x00)
                return RETURN_CODE.NO_DATA;

            int iOffset = 0x00;
            if (bRecv.Length > 4)
                if (bRecv[1] == 0x2F || bRecv[3] == 0x2F)
                    iOffset = 0x02;

            if (bRecv.Length < 9 + iOffset)
                return RETURN_CODE.NO_DATA;

            if (bRecv[7 + iOffset] != 0x00)
                return Common.getIDGError(bRecv[8], bRecv[8 + iOffset]);

            if (bRecv.Length < 11 + iOffset)
                return RETURN_CODE.NO_DATA;

            // Here the declared length is not compared with the reply size. If it runs past the
            // end, Array.Copy throws and the catch turns that into FAIL_INVALID_PARAMETER; for
            // example, length 00 05 needs a reply of at least 16 bytes.
            byte[] arrayData = new byte[bRecv[9 + iOffset] * 256 + bRecv[10 + iOffset]];
            try
            {
                Array.Copy(bRecv, 11 + iOffset, arrayData, 0, arrayData.Length);

                version = System.Text.Encoding.ASCII.GetString(arrayData);
            }
            catch
            {
                return RETURN_CODE.FAIL_INVALID_PARAMETER;
            }
            return rt;
        }
        #endregion

        #region device_getDeviceTime
        public static RETURN_CODE device_getDeviceTime(ref DateTime time, string ip)
        {
            if (ip != null && ip.Length == 0) ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
            {
                return RETURN_CODE.DEVICE_NOT_CONFIGURED;
            }

            return IDTech_device.classDict(ip).
                device_getDeviceTime(ref time, ip, comm);
        }

        /// <summary>
        /// Requests the clock with grsiP2Command(0x09, 0x0E), and the reply uses the same layout as
        /// the bootloader reply. The payload bytes become a hex string, which is parsed with the
        /// 15-character pattern yyMMddHHmmssfff using invariant culture and marked as UTC.
        /// </summary>
        private RETURN_CODE device_getDeviceTime(ref DateTime time, string ip, IDTechComm comm)
        {
            bool powerUp = false;
            byte[] bRecv = new byte[0x00];
            byte[] data = new byte[0x00];
            data = Common.grsiP2Command(0x09, 0x0E);

            if (data.Length < 6)
                return RETURN_CODE.INVALID_CMDDATA;

            RETURN_CODE rt = comm.executeCommand(data, ref bRecv, powerUp);
            if (rt != RETURN_CODE.DO_SUCCESS)
                return rt;

            if (bRecv == null)
                return RETURN_CODE.NO_DATA;

            if (bRecv.Length == 2 && bRecv[0] == 0x00)
                return RETURN_CODE.NO_DATA;

            int iOffset = 0x00;
            if (bRecv.Length > 4)
                if (bRecv[1] == 0x2F || bRecv[3] == 0x2F)
                    iOffset = 0x02;

            if (bRecv.Length < 7 + iOffset)
                return RETURN_CODE.NO_DATA;

            if (bRecv[5 + iOffset] != 0x00)
                return Common.getIDGError(bRecv[6], bRecv[6 + iOffset]);

            if (bRecv.Length < 9 + iOffset)
                return RETURN_CODE.NO_DATA;

            int dataLength = bRecv[7 + iOffset] * 256 + bRecv[8 + iOffset];
            if (bRecv.Length - (9 + iOffset) < dataLength)
                return RETURN_CODE.NO_DATA;

            byte[] timeBytes = new byte[dataLength];
            Array.Copy(bRecv, 9 + iOffset, timeBytes, 0, timeBytes.Length);

            string timeHex = Common.getHexStringFromBytes(timeBytes);
            // An empty payload is not an error: time becomes DateTime.MinValue and the command's
            // success code is returned.
            if (string.IsNullOrEmpty(timeHex))
            {
                time = System.DateTime.MinValue;
                return rt;
            }
            try
            {
                time = DateTime.SpecifyKind(DateTime.ParseExact(timeHex, "yyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc);
            }
            catch (FormatException)
            {
                // Text that does not match the pattern also yields MinValue with a success code,
                // so callers must check for MinValue themselves.
                time = System.DateTime.MinValue;
            }
            return rt;
        }
        #endregion

        #region device_sendPAE
        public static RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ip)
        {
            if (ip != null && ip.Length == 0) ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_NOT_CONFIGURED;

            return IDTech_device.classDict(ip).
                device_sendPAE(command, ref response, timeout, ip, comm);
        }

        /// <summary>
        /// Sends the command as ASCII followed by byte 0x03, the ASCII end-of-text control
        /// character, and returns the whole reply decoded as ASCII.
        /// </summary>
        private RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ip, IDTechComm comm)
        {
            bool powerUp = false;
            byte[] bRecv = new byte[0x00];

            if (command == null)
                return RETURN_CODE.INVALID_PARAMETER;

            // append terminator
            byte[] bTmp = new byte[command.Length + 1];
            byte[] bInput;

            bInput = Encoding.ASCII.GetBytes(command);
            Array.Copy(bInput, bTmp, bInput.Length);
            bTmp[bTmp.Length - 1] = 0x03;

            // isPAE is switched on only for this exchange and cleared right after, so later
            // commands on the same comm are not treated as PAE.
            comm.isPAE = true;
            RETURN_CODE rt = comm.executeCommand(bTmp, ref bRecv, powerUp, timeout);
            comm.isPAE = false;
            if (rt != RETURN_CODE.DO_SUCCESS)
                return rt;

            response = Encoding.ASCII.GetString(bRecv);
            return rt;
        }
        #endregion

    }
}
