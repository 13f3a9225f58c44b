/*
 * Sends management commands to a card reader and interprets its replies: LED and indicator
 * control, ping, event-log read/clear/enable, an extended error setting, file and directory
 * operations, a drive-space query, a buzzer/LED setting and a chunked file upload. Most public
 * static entry points resolve the target: an empty ip becomes IDT_Device._ip. They then obtain an
 * IDTechComm from Profile.getComm, return RETURN_CODE_NG when none exists, and forward to the
 * instance from classDict(ip) together with that comm. The worker methods build a frame, reject
 * one shorter than Constants.MIN_COMMAND_LEN, exchange it with IDT_Device.RP_SDK_TIMEOUT, and read
 * the reply status at byte 6 plus an optional one-byte offset. A nonzero status is mapped through
 * Common.getIDGError. device_controlIndicator, device_createDirectory, device_getDriveFreeSpace
 * and device_setBuzzerLED skip the ip lookup and call the static IDTechComm.sendCommand instead.
 */
using System;
using System.Text;
using IDTechSDK;

namespace VP3300_device
{
    partial class IDTech_device
    {
        /// <summary>
        /// Builds the frame with Common.grsiP2Command(Constants.RP_CAT, 0x05) and runs it through
        /// the given comm with a 32-byte receive buffer. Transport errors are returned unchanged.
        /// Otherwise the call succeeds only when the status byte at 6 plus offset is zero and byte
        /// 7 is 0x01; any other reply yields RETURN_CODE_NG. The ip argument is not read here.
        /// </summary>
        private RETURN_CODE device_pingDevice(string ip, IDTechComm comm)
        {
            byte[] recData;
            byte[] command = new byte[0];

            recData = new byte[32];

            command = Common.grsiP2Command(Constants.RP_CAT, 0x05);

            // A frame below the minimum length is refused before the transport is touched, so
            // nothing reaches the device and RETURN_CODE_NO_COMMAND_DATA is returned.
            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            // recData is passed by ref, so executeCommand can replace the 32-byte buffer with the
            // actual reply; later indexing works on whatever array comes back.
            RETURN_CODE rt = comm.executeCommand(command, ref recData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            // Here the offset test looks at byte 2 of the reply, unlike the other methods, which
            // test byte 0. A 0x00 or 0xFF there shifts the status field one byte later.
            if (recData[2] == 0x00 || recData[2] == 0xFF)
            {
                iOffset = 1;
            }

            // Worked case: with recData[2] = 0x05 the offset is 0, so recData[6] must be 0x00 and
            // recData[7] must be 0x01 for success. With recData[2] = 0xFF the status is read from
            // recData[7] instead, and that same byte must also equal 0x01.
            if (recData[0x06 + iOffset] != 0x00 || recData[7] != 0x01)
            {
                rt = RETURN_CODE.RETURN_CODE_NG;
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                return rt;
            }

            return rt;
        }

        /// <summary>
        /// Public entry point for LED control. A null ip is passed on to Profile.getComm as null,
        /// while an empty string is replaced with the device's stored IDT_Device._ip. When no comm
        /// matches the device type, connection type and ip, RETURN_CODE_NG is returned without
        /// touching the device.
        /// </summary>
        public static RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500, string ip = "")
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
                return RETURN_CODE.RETURN_CODE_NG;
            }
           // The instance chosen by classDict(ip) performs the exchange, using the comm resolved
           // above.
           return classDict(ip).device_controlLED(indexLED,  control,  intervalOn = 500,  intervalOff = 500,  ip, comm);
        }

        /// <summary>
        /// Sends the two-byte payload [indexLED, control] as command RP_CAT/0x80. subData doubles
        /// as the payload and, after the exchange, as the reply buffer, so from then on its
        /// contents are the device's answer rather than the request.
        /// </summary>
        private RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500, string ip = "",IDTechComm comm = null)
        {
            byte[] subData = new byte[2];
            byte[] command = new byte[0];

            subData[0] = indexLED;
            subData[1] = control;

            command = Common.grsiP2Command(Constants.RP_CAT, 0x80, subData);

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_NG;
            // While the comm is listening for an EMV transaction, the frame goes through
            // insertCommand, which takes no timeout argument here. Otherwise the normal
            // executeCommand path with RP_SDK_TIMEOUT is used.
            if (comm.isListeningForEMV())
            {
                rt = comm.insertCommand(command, ref subData, true);
            }
            else
            {
                rt = comm.executeCommand(command, ref subData, true, IDT_Device.RP_SDK_TIMEOUT);
            }
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            // A three-byte reply beginning with 0x00 counts as success at once. This check must
            // come before the offset logic, because the status test below indexes byte 6 or 7 and
            // beyond, which a three-byte array does not have.
            if (subData.Length == 3 && subData[0] == 0x00)
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            int iOffset = 0x00;

            // The offset is only considered when the reply has more than two bytes; shorter
            // replies keep offset 0.
            if (subData.Length > 2)
            {
                if (subData[0] == 0x00 || subData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            // Replies of two bytes or fewer skip the status test and return rt, which is
            // DO_SUCCESS at this point. For longer replies a nonzero status byte is mapped by
            // Common.getIDGError, with the first argument read at fixed index 7 and the second at
            // 8 plus offset.
            if (subData != null && subData.Length > 2 && subData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(subData[0x07], subData[0x08 + iOffset]);
            }
            else
            {
                return rt;
            }
        }

        /// <summary>
        /// Exchanges its frame through the static IDTechComm.sendCommand rather than a per-ip comm,
        /// with a three-byte reply buffer. The reply is judged by the same status rule as the other
        /// methods: a long enough reply with nonzero status becomes a getIDGError code, and
        /// anything else is DO_SUCCESS.
        /// </summary>
        public static RETURN_CODE device_controlIndicator(int indicator, bool enable)
        {
            byte[] subData = new byte[3];

            byte[] command = new byte[0];

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref subData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            if (subData.Length > 2)
            {
                if (subData[0] == 0x00 || subData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            if (subData != null && subData.Length > 2 && subData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(subData[0x07], subData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            return rt;
        }

        /// <summary>
        /// Public entry point for reading the device log. It resolves the ip and comm the same way
        /// as device_controlLED, then forwards the callback to the classDict(ip) instance.
        /// </summary>
        public static RETURN_CODE device_logRead(DeviceLogCallback callback, string ip)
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
                return RETURN_CODE.RETURN_CODE_NG;
            }

            return classDict(ip).device_logRead(callback, ip, comm);
        }
        /// <summary>
        /// Registers the callback in the shared static IDT_Device.deviceLogCallback, then runs the
        /// command. The registration is removed on a transport failure or a nonzero device status,
        /// so it stays in place only after a successful exchange. Because the field is static, a
        /// later call replaces the callback of an earlier one regardless of ip.
        /// </summary>
        private RETURN_CODE device_logRead(DeviceLogCallback callback, string ip, IDTechComm comm)
        {
            byte[] recData = new byte[32];
            byte[] command = new byte[0];

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            // The callback is stored before executeCommand so it is already in place while the
            // command runs.
            IDT_Device.deviceLogCallback = callback;
            RETURN_CODE rt = comm.executeCommand(command, ref recData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.deviceLogCallback = null;
                return rt;
            }

            int iOffset = 0x00;

            if (recData.Length > 2)
            {
                if (recData[0] == 0x00 || recData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            // The reply buffer starts as 32 zero bytes, but executeCommand may replace it, so the
            // length guard still decides whether the status byte is read.
            if (recData != null && recData.Length > 2 && recData[0x06 + iOffset] != 0x00)
            {
                IDT_Device.deviceLogCallback = null;
                return Common.getIDGError(recData[0x07], recData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            return rt;
        }

        /// <summary>
        /// Public entry point for clearing the device log, with the usual ip and comm resolution
        /// before delegating to the classDict(ip) instance.
        /// </summary>
        public static RETURN_CODE device_logClear(string ip)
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
                return RETURN_CODE.RETURN_CODE_NG;
            }

            return classDict(ip).device_logClear(ip, comm);
        }
        /// <summary>
        /// Uses a one-byte buffer holding 0x00 as the request data; the same array is then the
        /// reply buffer. A reply of two bytes or fewer is treated as success.
        /// </summary>
        private RETURN_CODE device_logClear(string ip, IDTechComm comm)
        {
            byte[] subData = new byte[1];
            byte[] command = new byte[0];

            subData[0] = 0x00;

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            RETURN_CODE rt = comm.executeCommand(command, ref subData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            if (subData.Length > 2)
            {
                if (subData[0] == 0x00 || subData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            if (subData != null && subData.Length > 2 && subData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(subData[0x07], subData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            return rt;
        }

        /// <summary>
        /// Public entry point for the extended error condition setting. It resolves the ip and
        /// comm, then passes enable through to the classDict(ip) instance.
        /// </summary>
        public static RETURN_CODE device_extendedErrorCondition(bool enable, string ip)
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
                return RETURN_CODE.RETURN_CODE_NG;
            }

            return classDict(ip).device_extendedErrorCondition(enable, ip, comm);
        }
        /// <summary>
        /// Prepares the two-byte selector/value pair [0x06, 0x01] when enable is true and [0x06,
        /// 0x00] when it is false. The buffer is reused to receive the reply, and its status is
        /// interpreted with the shared offset rule.
        /// </summary>
        private RETURN_CODE device_extendedErrorCondition(bool enable, string ip, IDTechComm comm)
        {
            byte[] subData = new byte[2];
            byte[] command = new byte[0];

            subData[0] = 0x06;
            // No else branch is needed, because a new byte array is zero-filled; disabling leaves
            // subData[1] at 0x00.
            if (enable)
            {
                subData[1] = 0x01;
            }

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            RETURN_CODE rt = comm.executeCommand(command, ref subData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            if (subData.Length > 2)
            {
                if (subData[0] == 0x00 || subData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            if (subData != null && subData.Length > 2 && subData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(subData[0x07], subData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            return rt;
        }

        /// <summary>
        /// Public entry point for turning device logging on or off. It resolves the ip and comm as
        /// the other entry points do.
        /// </summary>
        public static RETURN_CODE device_logEnable(bool enable, string ip)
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
                return RETURN_CODE.RETURN_CODE_NG;
            }

            return classDict(ip).device_logEnable(enable, ip, comm);
        }
        /// <summary>
        /// Same shape as device_extendedErrorCondition but with selector 0x02: enable gives [0x02,
        /// 0x01], disable leaves [0x02, 0x00]. The shared reply check follows.
        /// </summary>
        private RETURN_CODE device_logEnable(bool enable, string ip, IDTechComm comm)
        {
            byte[] subData = new byte[2];
            byte[] command = new byte[0];

            subData[0] = 0x02;
            if (enable)
            {
                subData[1] = 0x01;
            }

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            RETURN_CODE rt = comm.executeCommand(command, ref subData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            if (subData.Length > 2)
            {
                if (subData[0] == 0x00 || subData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            if (subData != null && subData.Length > 2 && subData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(subData[0x07], subData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            return rt;
        }

        /// <summary>
        /// Public entry point for deleting a file. It resolves the ip and comm, then forwards
        /// fileName to the classDict(ip) instance.
        /// </summary>
        public static RETURN_CODE device_deleteFile(string fileName, string ip)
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
                return RETURN_CODE.RETURN_CODE_NG;
            }

            return classDict(ip).device_deleteFile(fileName, ip, comm);
        }
        /// <summary>
        /// Uses a 64-byte receive buffer and the shared status rule: transport errors pass through,
        /// a nonzero status becomes a getIDGError code, and anything else is DO_SUCCESS.
        /// </summary>
        private RETURN_CODE device_deleteFile(string filename,string ip, IDTechComm comm)
        {
            byte[] recData = new byte[64];
            byte[] command = new byte[0];

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            RETURN_CODE rt = comm.executeCommand(command, ref recData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            if (recData.Length > 2)
            {
                if (recData[0] == 0x00 || recData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            if (recData != null && recData.Length > 2 && recData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(recData[0x07], recData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            return rt;
        }

        /// <summary>
        /// Public entry point for deleting a directory, with the usual ip and comm resolution.
        /// </summary>
        public static RETURN_CODE device_deleteDirectory(string filename, string ip)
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
                return RETURN_CODE.RETURN_CODE_NG;
            }

            return classDict(ip).device_deleteDirectory(filename, ip, comm);
        }
        /// <summary>
        /// A null filename is normalised to an empty string before any further step, so later
        /// string use cannot meet null. The receive buffer starts at MIN_COMMAND_LEN bytes.
        /// </summary>
        private RETURN_CODE device_deleteDirectory(string filename, string ip, IDTechComm comm)
        {
            byte[] recData;
            byte[] command = new byte[0];

            recData = new byte[Constants.MIN_COMMAND_LEN];

            if (filename == null)
            {
                filename = "";
            }

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            RETURN_CODE rt = comm.executeCommand(command, ref recData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            if (recData.Length > 2)
            {
                if (recData[0] == 0x00 || recData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            if (recData != null && recData.Length > 2 && recData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(recData[0x07], recData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            return rt;
        }

        /// <summary>
        /// Public entry point for listing a directory. The text result comes back through the ref
        /// parameter directory, which is only assigned when the exchange and the status check
        /// succeed.
        /// </summary>
        public static RETURN_CODE device_listDirectory(string directoryName, bool recursive, bool onSD, ref string directory, string ip)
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
                return RETURN_CODE.RETURN_CODE_NG;
            }

            return classDict(ip).device_listDirectory(directoryName,  recursive,  onSD,ref directory,  ip, comm);
        }
        /// <summary>
        /// A null directoryName is normalised to an empty string. After a successful exchange the
        /// method reads a two-byte big-endian length at 6 plus offset and copies that many bytes,
        /// starting at 8 plus offset, into the returned listing.
        /// </summary>
        private RETURN_CODE device_listDirectory(string directoryName, bool recursive, bool onSD, ref string directory, string ip, IDTechComm comm)
        {
            if (directoryName == null)
            {
                directoryName = "";
            }

            byte[] recData;

            byte[] command = new byte[0];

            recData = new byte[Constants.MIN_COMMAND_LEN];

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            RETURN_CODE rt = comm.executeCommand(command, ref recData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            if (recData.Length > 2)
            {
                if (recData[0] == 0x00 || recData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            if (recData != null && recData.Length > 2 && recData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(recData[0x07], recData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // The length bytes start at the same index as the status byte, and that byte was just
            // checked to be zero. The high byte is therefore always 0 here and the length is
            // simply recData[7 + offset], at most 255. Example: offset 0 with recData[7] = 0x0C
            // copies 12 bytes from index 8.
            byte[] directories = new byte[recData[0x06 + iOffset] * 256 + recData[0x07 + iOffset]];
            if (directories.Length == 0)
            {
                // An empty payload is reported as the literal text "No Items" with a success code,
                // rather than as an empty string.
                directory = "No Items";
                return rt;
            }
            Array.Copy(recData, 0x08 + iOffset, directories, 0x00, directories.Length);
            // The payload is decoded as ASCII and trailing NUL bytes are trimmed, so padding after
            // the listing does not appear in the string.
            directory = System.Text.Encoding.ASCII.GetString(directories).TrimEnd('\0');
            return rt;
        }

        /// <summary>
        /// Sends its frame through the static IDTechComm.sendCommand, with no ip lookup and a
        /// MIN_COMMAND_LEN-byte reply buffer. The result is judged by the shared status rule.
        /// </summary>
        public static RETURN_CODE device_createDirectory(string directoryName)
        {
            byte[] recData = new byte[Constants.MIN_COMMAND_LEN];
            byte[] command = new byte[0];

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref recData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            if (recData.Length > 2)
            {
                if (recData[0] == 0x00 || recData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            if (recData != null && recData.Length > 2 && recData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(recData[0x07], recData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            return rt;
        }

        /// <summary>
        /// Uploads the static _file under the static _fileName through currentComm, and reports
        /// every outcome through IDT_Device.sendFileTransferCallback instead of a return value.
        /// Each report carries a three-byte big-endian progress value. The comm's fileTransfer flag
        /// is raised at the start and lowered on each exit path shown. An opening exchange must
        /// succeed before the chunk loop runs, and the loop sends 6 KB pieces until the final,
        /// shorter piece.
        /// </summary>
        private static void transferFile(IDTechComm currentComm)
        {
            // Each data piece carries at most 6144 bytes of file content, plus a text header.
            const Int32 SIZE_OF_FILE_CHUNK_VP4800 = (6 * 1024);
            byte[] recData = new byte[64];
            byte[] subData = new byte[Constants.MIN_COMMAND_LEN];
            Int32 chunksSent = 0;
            byte[] firstPart = null;
            byte[] file = null;
            String fileName = null;

            // Whole chunks only, rounding down: a 20000-byte file gives 20000 / 6144 = 3.
            Int32 chunks = _file.Length / SIZE_OF_FILE_CHUNK_VP4800;

            // Packs the chunk count big-endian into three bytes. For 3 chunks this is {0x00, 0x00,
            // 0x03}, and every failure before the loop reports this array.
            byte[] lastPercentageSent = new byte[3] { (byte)(chunks >> 16 & 0xFF), (byte)(chunks >> 8 & 0xFF), (byte)(chunks & 0xFF) };
            Int32 progress = 0;

            if (currentComm != null)
            {
                // fileTransfer stays true for the whole upload and is set back to false before
                // each return and at the end.
                currentComm.fileTransfer = true;
            }

            if (subData.Length < Constants.MIN_COMMAND_LEN)
            {
                if (currentComm != null)
                {
                    currentComm.fileTransfer = false;
                }

                IDT_Device.sendFileTransferCallback(currentComm.getDeviceType(), lastPercentageSent, RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA, currentComm.getIP());
                return;

            }

            // The opening exchange sends subData with RP_SDK_TIMEOUT; a transport failure ends the
            // upload and reports that code.
            RETURN_CODE rt = currentComm.executeCommand(subData, ref recData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (currentComm != null)
                {
                    currentComm.fileTransfer = false;
                }
                IDT_Device.sendFileTransferCallback(currentComm.getDeviceType(), lastPercentageSent, rt, currentComm.getIP());
                return;
            }

            int iOffset = 0x00;

            if (recData.Length > 2)
            {
                if (recData[0] == 0x00 || recData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            // This first reply decides the offset, and the same iOffset is reused for every chunk
            // reply inside the loop.
            if (recData[0x06 + iOffset] != 0x00)
            {
                if (currentComm != null)
                {
                    currentComm.fileTransfer = false;
                }
                IDT_Device.sendFileTransferCallback(currentComm.getDeviceType(), lastPercentageSent, Common.getIDGError(recData[0x07], recData[0x08 + iOffset]), currentComm.getIP());
                return;
            }

            // Progress starts at 256 after the opening step. Zeroing only the low byte turns
            // {0,0,3} into {0,0,0}, which is sent as the first success report.
            progress += 256;
            lastPercentageSent[2] = 0x00;

            IDT_Device.sendFileTransferCallback(currentComm.getDeviceType(), lastPercentageSent, RETURN_CODE.RETURN_CODE_DO_SUCCESS, currentComm.getIP());

            bool complete = false;
            do
            {

                // "DP " marks a piece with more data to follow, and "DL " marks the last piece.
                // The flag named complete is true for "DP " and keeps the do-while loop running.
                fileName = "DL ";
                complete = false;
                // Trace for 20000 bytes: 20000 > 6144 gives DP and chunksSent 6144; 13856 > 6144
                // gives DP and 12288; 7712 > 6144 gives DP and 18432; 1568 is not larger, so DL
                // ends the loop after four pieces.
                if ((_file.Length - chunksSent) > SIZE_OF_FILE_CHUNK_VP4800)
                {
                    fileName = "DP ";
                    complete = true;
                }

                // The header text is the file name, a space, the total file length in decimal, a
                // space, the marker (which already ends in a space) and one more space.
                // Common.EncodeStringToBytes turns it into the bytes that precede the file data.
                String info = _fileName + " " + Convert.ToString(_file.Length) + " " + fileName + " ";
                firstPart = Common.EncodeStringToBytes(info);

                file = null;
                if ((_file.Length - chunksSent) > SIZE_OF_FILE_CHUNK_VP4800)
                {
                    // A full piece is the header followed by exactly 6144 bytes of _file, starting
                    // at chunksSent, which then advances by one chunk.
                    file = new byte[firstPart.Length + SIZE_OF_FILE_CHUNK_VP4800];
                    Array.Copy(firstPart, file, firstPart.Length);
                    Array.Copy(_file, chunksSent, file, firstPart.Length, SIZE_OF_FILE_CHUNK_VP4800);
                    chunksSent += SIZE_OF_FILE_CHUNK_VP4800;
                }
                else
                {
                    // The final piece is sized to the header plus only the bytes that remain, so
                    // no padding is sent.
                    file = new byte[firstPart.Length + (_file.Length - chunksSent)];
                    Array.Copy(firstPart, file, firstPart.Length);
                    Array.Copy(_file, chunksSent, file, firstPart.Length, _file.Length - chunksSent);
                    chunksSent = SIZE_OF_FILE_CHUNK_VP4800;
                }

                // Each piece is framed as P2 command 0x03/0x02 and exchanged with RP_SDK_TIMEOUT;
                // the reply overwrites recData before its status is checked.
                subData = Common.grsiP2Command(0x03, 0x02, file);
                rt = currentComm.executeCommand(subData, ref recData, true, IDT_Device.RP_SDK_TIMEOUT);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (currentComm != null)
                    {
                        currentComm.fileTransfer = false;
                    }
                    IDT_Device.sendFileTransferCallback(currentComm.getDeviceType(), lastPercentageSent, rt, currentComm.getIP());
                    return;
                }

                if (recData[0x06 + iOffset] != 0x00)
                {
                    if (currentComm != null)
                    {
                        currentComm.fileTransfer = false;
                    }
                    IDT_Device.sendFileTransferCallback(currentComm.getDeviceType(), lastPercentageSent, Common.getIDGError(recData[0x07], recData[0x08 + iOffset]), currentComm.getIP());
                    return;
                }

                // Reports the progress value from before the increment, so the first piece reports
                // 256 = {0,1,0}, the second 512 = {0,2,0}, and so on, advancing the middle byte by
                // one per piece.
                lastPercentageSent[0] = (byte)(progress >> 16 & 0xFF);
                lastPercentageSent[1] = (byte)(progress >> 8 & 0xFF);
                lastPercentageSent[2] = (byte)(progress & 0xFF);
                progress += 256;

                IDT_Device.sendFileTransferCallback(currentComm.getDeviceType(), lastPercentageSent, RETURN_CODE.RETURN_CODE_DO_SUCCESS, currentComm.getIP());
            } while (complete == true);

            // One more 256 step follows the loop. In the 20000-byte trace the four pieces report
            // 256, 512, 768 and 1024, progress ends the loop at 1280, and the final report is 1536
            // = {0x00, 0x06, 0x00}.
            progress += 256;
            lastPercentageSent[0] = (byte)(progress >> 16 & 0xFF);
            lastPercentageSent[1] = (byte)(progress >> 8 & 0xFF);
            lastPercentageSent[2] = (byte)(progress & 0xFF);

            IDT_Device.sendFileTransferCallback(currentComm.getDeviceType(), lastPercentageSent, RETURN_CODE.RETURN_CODE_DO_SUCCESS, currentComm.getIP());

            if (currentComm != null)

            {

                currentComm.fileTransfer = false;
            }
        }

        /// <summary>
        /// Public entry point for a file upload. It resolves the ip and comm the same way as the
        /// other entry points before delegating to the classDict(ip) instance.
        /// </summary>
        public static RETURN_CODE device_transferFile(string fileName, byte[] file, string ip)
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
                return RETURN_CODE.RETURN_CODE_NG;
            }

            return classDict(ip).device_transferFile(fileName, file, ip, comm);
        }
        /// <summary>
        /// Rejects a null or empty fileName and a null or empty file with
        /// RETURN_CODE_INVALID_PARAMETER, so nothing is sent for those inputs.
        /// </summary>
        private RETURN_CODE device_transferFile(string fileName, byte[] file, string ip, IDTechComm comm)
        {

            if (fileName == null)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            if (fileName.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            if (file == null)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }

            // If no data in file
            if (file.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
            }
            return RETURN_CODE.RETURN_CODE_NG;
        }

        /// <summary>
        /// Queries the drive through the static IDTechComm.sendCommand and parses two decimal ASCII
        /// numbers from the reply payload into free and used. Both ref parameters are assigned only
        /// when the exchange and the status check succeed.
        /// </summary>
        public static RETURN_CODE device_getDriveFreeSpace(ref Int32 free, ref Int32 used)
        {
            byte[] recData = new byte[Constants.MIN_COMMAND_LEN];
            byte[] command = new byte[0];

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref recData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            if (recData.Length > 2)
            {
                if (recData[0] == 0x00 || recData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            if (recData != null && recData.Length > 2 && recData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(recData[0x07], recData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // As in device_listDirectory, the high length byte sits at the already-checked zero
            // status position, so the payload length is recData[7 + offset] alone.
            byte[] directories = new byte[recData[0x06 + iOffset] * 256 + recData[0x07 + iOffset]];
            Array.Copy(recData, 0x08 + iOffset, directories, 0x00, directories.Length);
            string textValue = "";
            int index = 0;
            // Collects characters up to the first NUL. Afterwards index holds the position of the
            // last digit of the first number.
            for (int i = 0; i < directories.Length; i++)
            {
                if (directories[i] == 0x00)
                {
                    break;
                }
                textValue += ((char)directories[i]).ToString();
                index = i;
            }
            // Convert.ToInt32 throws FormatException when the collected text is empty or not a
            // number, for example when the payload starts with a NUL byte.
            free = Convert.ToInt32(textValue);
            // Skips two bytes past the end of the first number. For the payload "1024", NUL, one
            // more separator byte, "512", index goes from 3 to 6, where the second number begins.
            index += 3;
            textValue = "";
            for (int i = index; i < directories.Length; i++)
            {
                if (directories[i] == 0x00)
                {
                    break;
                }
                textValue += ((char)directories[i]).ToString();
            }
            // The second number is parsed the same way, so free = 1024 and used = 512 in that
            // example.
            used = Convert.ToInt32(textValue);
            return rt;
        }

        /// <summary>
        /// Sends its frame through the static IDTechComm.sendCommand with no ip lookup and a
        /// MIN_COMMAND_LEN-byte reply buffer. The outcome follows the shared status rule.
        /// </summary>
        public static RETURN_CODE device_setBuzzerLED(byte buzzer, byte led, bool ledON)
        {
            byte[] recData = new byte[Constants.MIN_COMMAND_LEN];
            byte[] command = new byte[0];

            if (command.Length < Constants.MIN_COMMAND_LEN)
            {
                return RETURN_CODE.RETURN_CODE_NO_COMMAND_DATA;
            }

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref recData, true, IDT_Device.RP_SDK_TIMEOUT);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            int iOffset = 0x00;

            if (recData.Length > 2)
            {
                if (recData[0] == 0x00 || recData[0] == 0xFF)
                {
                    iOffset = 1;
                }
            }

            if (recData != null && recData.Length > 2 && recData[0x06 + iOffset] != 0x00)
            {
                return Common.getIDGError(recData[0x07], recData[0x08 + iOffset]);
            }
            else
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            return rt;
        }

    }
}
