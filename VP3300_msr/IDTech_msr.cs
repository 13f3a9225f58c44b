/*
 * Implements the magnetic-stripe reader commands as static methods that send framed commands and
 * turn the replies into RETURN_CODE values. Swipe start and cancel look up the IDTechComm for the
 * current device type, connection and address through Profile.getComm. They then hand off to an
 * instance method of the IDTech_msr kept per address in a locked shared dictionary, which sets
 * callbacks, flags and timeouts on that comm object before executing the command. The other
 * methods send through the static IDTechComm.sendCommand. The USB mode switch also closes,
 * rediscovers and re-registers the device.
 */
using System.Collections.Generic;

using IDTechSDK;
using System.Reflection;
using System.Diagnostics;

namespace VP3300_msr
{
    partial class IDTech_msr
    {
        #region class wide fields

        /// <summary>
        /// Maps an address key to its IDTech_msr instance. It is created lazily by classDict and
        /// only read or written while dictLock is held.
        /// </summary>
        static Dictionary<string, IDTech_msr> _classDict;

        #endregion

        #region class object initialization

        /// <summary>
        /// Instances are created through classDict, one per address key, rather than directly by
        /// callers.
        /// </summary>
        public IDTech_msr()
        {

        }

        /// <summary>
        /// Serialises classDict so that two threads asking for a new key cannot both create an
        /// instance; the second Dictionary.Add with the same key would throw.
        /// </summary>
        private static object dictLock = new object();

        /// <summary>
        /// Returns the single instance for an address and creates it on first use, so repeated
        /// calls with the same key return the same object. For example, classDict(null) and
        /// classDict("") both resolve to the DEFAULT_USBHID entry and share one instance.
        /// </summary>
        public static IDTech_msr classDict(string ip)
        {
            lock (dictLock)
            {
                // When single-instance mode is on, every address collapses to
                // SINGLE_DEVICE_INSTANCE before the empty check, so all callers share one object
                // whatever address they pass.
                if (IDT_Device.singleClassInstance)
                    ip = SINGLE_DEVICE_INSTANCE;

                if (ip == null || ip.Length == 0)
                    ip = DEFAULT_USBHID;

                // Built inside the lock, so concurrent first callers still create only one
                // dictionary.
                if (_classDict == null)
                {
                    _classDict = new Dictionary<string, IDTech_msr>();
                }
                if (!_classDict.ContainsKey(ip))
                {
                    IDTech_msr Result = new IDTech_msr();
                    _classDict.Add(ip, Result);
                    return Result;
                }
                return _classDict[ip];
            }
        }


        #endregion


        #region class wid static methods

        public static string DLL_Version()
        {
            string product = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return string.Format("{0} ({1})", product, version);
        }

        /// <summary>
        /// Starts waiting for a swipe of up to timeout seconds; the value is multiplied by 1000 for
        /// the millisecond waits. An empty address is replaced by IDT_Device._ip, while null passes
        /// through unchanged and is mapped to DEFAULT_USBHID inside classDict. If Profile.getComm
        /// finds no comm object for the current device type and connection,
        /// FAIL_NO_CONNECTION_PORT_RESULT is returned before any instance is created.
        /// </summary>
        public static RETURN_CODE msr_startMSRSwipe(int timeout, string ip, SwipeCallback cb, TimeoutCallback tcb, FailureCallback decb)
        {

            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.FAIL_NO_CONNECTION_PORT_RESULT;

            return classDict(ip).msr_startMSRSwipe(timeout, ip, cb, tcb, decb, comm);
        }

        /// <summary>
        /// Instance half of the swipe start. It stores the caller's swipe, timeout and
        /// decode-failure callbacks on the comm object, replacing any left by an earlier swipe, and
        /// clears _lastMSRSetting. It then sends the swipe command and checks the reply status. On
        /// success it raises a Footer card action through IDT_Device.sendCallback.
        /// </summary>
        RETURN_CODE msr_startMSRSwipe(int timeout, string ip, SwipeCallback cb, TimeoutCallback tcb, FailureCallback decb, IDTechComm comm)
        {
            if (comm != null)
            {
                comm.msrCallback = cb;
                comm.msrDecodeErrorCallback = decb;
                comm.msrTimeoutCallback = tcb;
                comm._lastMSRSetting = null;
            }

            // executeCommand takes this buffer by ref, so the code below tests the returned length
            // instead of assuming 512.
            byte[] response = new byte[512];
            byte[] command = new byte[] { };
            bool _forceWaitForNotification = false;

            _forceWaitForNotification = false;

            // Only the first of the 19 parameter bytes is set below; the remaining 18 stay zero.
            byte[] parameters = new byte[19];

            // The timeout goes out as a single byte, so only its low 8 bits are kept: 30 is sent
            // as 30, but 300 becomes 300 & 0xFF = 44.
            parameters[0] = (byte)(timeout & 0xFF);

            RETURN_CODE result;

            // The listen timeout is the swipe time plus BUFFER_DLEAY, in milliseconds: a timeout
            // of 30 gives (30 + BUFFER_DLEAY) * 1000.
            comm._setListenTimeout(((timeout + IDTechComm.BUFFER_DLEAY) * 1000));
            // These two calls set up the comm object's wait state, so they must run before
            // executeCommand sends the command.
            comm.c_waitForAdditionalData(_forceWaitForNotification);
            comm.c_possibleResponse();
            command = Common.grsiP2Command(GRSI_CONSTants.SERVICE_CODE_MSR, GRSI_CONSTants.CMD_SWIPE, parameters);
            // A framed command shorter than 5 bytes is reported as FAIL_BOARD_BUSY and nothing is
            // sent.
            if (command.Length < 5)
            {
                return RETURN_CODE.FAIL_BOARD_BUSY;
            }

            // The command wait is the swipe time plus SDK_DELAY plus a margin. The headset
            // interface gets a fixed 1000 ms margin and other interfaces get BUFFER_DLEAY. For a
            // timeout of 20, the headset wait is 20000 + SDK_DELAY + 1000 ms.
            if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_HEADSET)
                result = comm.executeCommand(command, ref response, _forceWaitForNotification, ((timeout * 1000) + IDTechComm.SDK_DELAY + 1000));
            else
                result = comm.executeCommand(command, ref response, _forceWaitForNotification, ((timeout * 1000) + IDTechComm.SDK_DELAY + IDTechComm.BUFFER_DLEAY));

            // Raw results 0x06 and 0x04 are both reported to the caller as
            // FAIL_OPERATION_CANCELLED.
            if (result == (RETURN_CODE)0x06 || result == (RETURN_CODE)0x04)
            {
                result = RETURN_CODE.FAIL_OPERATION_CANCELLED;
            }

            // When byte 0 or byte 5 of the reply is 0xA0, the status byte is read five places
            // further on, at index 12 instead of 7.
            int offset = 0;
            if (response.Length > 0)
                if (response[0] == 0xA0 || response[5] == 0xA0)
                    offset = 5;

            // A non-success status cancels the pending wait on the comm object before returning.
            // The error code is built from byte 6 and the status byte.
            if (response != null && response.Length > 7 && response[7+offset] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                comm.c_cancelWaitForAdditionalData();
                return Common.getIDGError(response[6], response[7+offset]);
            }

            // After a successful start, a one-byte payload holding the Footer card action is sent
            // with DeviceState.PIN and RETURN_CODE.OK.
            CARD_ACTION action = CARD_ACTION.Footer;
            int state_value = (int)DeviceState.PIN;

            byte[] b = new byte[1];
            b[0] = (byte)action;
            IDT_Device.sendCallback((DeviceState)state_value, b, null, null, RETURN_CODE.OK, "");

            // cardSwiped is cleared after the start command returns, so the flag begins false for
            // this swipe wait.
            if (comm != null)
                comm.cardSwiped = false;

            return result;
        }

        /// <summary>
        /// Sends the command buffer through IDTechComm.sendCommand. A transport failure is returned
        /// unchanged. A reply shorter than 7 bytes, or one whose byte 6 is not SUCCESS_NO_ERROR, is
        /// reported as NO_ACK_FROM_BOARD. Otherwise the method returns OK.
        /// </summary>
        public static RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false)  // static since no IP address is passed
        {
            byte[] response = new byte[512];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        /// <summary>
        /// Uses the same send and status check as msr_captureMode, so a short or failed reply also
        /// ends in NO_ACK_FROM_BOARD.
        /// </summary>
        public static RETURN_CODE msr_disable()  // static since no IP address is passed
        {
            byte[] response = new byte[512];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        /// <summary>
        /// Returns the transport result of IDTechComm.sendCommand without checking the reply's
        /// status byte.
        /// </summary>
        public static RETURN_CODE msr_getFunctionStatus(ref bool enable, ref bool isBufferMode, ref bool withNotification)  // static since no IP address is passed
        {
            byte[] response = new byte[512];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            return result;
        }

        /// <summary>
        /// The result is the transport code alone; it sends without waiting for notification, like
        /// the other static senders here.
        /// </summary>
        public static RETURN_CODE msr_flushTrackData()  // static since no IP address is passed
        {
            byte[] response = new byte[512];
            byte[] command = new byte[255];

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, "");

            return result;
        }

        /// <summary>
        /// Switches the reader between USB keyboard and HID mode, then reconnects it. Unlike the
        /// swipe methods, it always uses IDT_Device._ip for the comm lookup, and returns
        /// FAIL_NO_CONNECTION_PORT_RESULT if no comm object exists. After sending, it closes the
        /// device, pauses 2.5 seconds, and rediscovers it. It then restores the saved type,
        /// connection and protocol, and runs the disconnect and connect checks 5 seconds apart.
        /// </summary>
        public static RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)  // static since no IP address is passed
        {
            byte[] response = new byte[512];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            string ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
            {
                return RETURN_CODE.FAIL_NO_CONNECTION_PORT_RESULT;
            }

            byte[] data = new byte[2];
            // Keyboard mode sets data byte 1 to 0x01; HID mode sends both data bytes as zero.
            if (bIsUSBKeyboardMode)
            {
                data[1] = 0x01;
                command = Common.grsiP2Command(GRSI_CONSTants.SERVICE_CODE_SYSTEM, GRSI_CONSTants.CMD_CPQ_TOOLS_USBMODE, data);
            }
            else
            {
                command = Common.grsiP2Command(GRSI_CONSTants.SERVICE_CODE_SYSTEM, GRSI_CONSTants.CMD_CPQ_TOOLS_USBMODE, data);
            }
            // When leaving keyboard mode while the device reports a nonzero poll mode, the command
            // is replaced by a set-device-polling command whose fifth data byte is 0x02. In that
            // case the USB mode command built above is not the one sent.
            if (!bIsUSBKeyboardMode)
            {
                byte pollStatus = 0x00;

                RETURN_CODE result1 = IDT_Device.SharedController.device_getPollMode(ref pollStatus);

                if (pollStatus > 0)
                {
                    byte serviceCode10 = GRSI_CONSTants.SERVICE_CODE_DEVICE;
                    byte commandCode10 = GRSI_CONSTants.CMD_setDevicePolling;

                    byte[] data10 = new byte[5];
                    data10[4] = 0x02;

                    command = Common.grsiP2Command(serviceCode10, commandCode10, data10);
                }
            }

            forceWaitForNotification = false; // because it's changing communication mode, always send this as NO notify needed

            // The device type, connection and protocol are captured before the device is closed,
            // so setDeviceType can restore the same settings after rediscovery.
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();
            DEVICE_INTERFACE_Types connectionType = IDT_Device.getConnectionType();
            DEVICE_PROTOCOL_Types protocolType = IDT_Device.getProtocolType();
            if (command.Length < 5)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            // Only OK and the SDK timeout code go on to the reconnect steps; any other failure
            // returns with the device still open.
            if (result != RETURN_CODE.OK && (int)result != IDTechComm.RETURN_CODE_TIMEOUT)
            {
                return result;
            }

            if (result == RETURN_CODE.OK)
            {
                // Uses the same 0xA0 frame check as the swipe start: the status byte moves from
                // index 7 to 12.
                int offset = 0;
                if (response.Length > 0)
                    if (response[0] == 0xA0 || response[5] == 0xA0)
                        offset = 5;

                if (response != null && response.Length > 7 && response[7 + offset] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
                {
                    return Common.getIDGError(response[6], response[7 + offset]);
                }
            }
            else if ((int)result == IDTechComm.RETURN_CODE_TIMEOUT) // time out is considered ok
            {
                result = RETURN_CODE.OK;
            }

            // The device is closed with the captured type and connection and an empty address.
            // Five 500 ms pauses then give 2.5 seconds before discovery.
            Profile.closeDevice(deviceType, connectionType, "");

            for (int i = 0; i < 5; i++)
            {
                Common.pause(500); // at least one second to satisfy auto switch
            }

            // The order matters: discover first, then re-register with the saved settings, then
            // check for the disconnect, wait 5000 ms, and check for the new connection.
            Profile.discoverDevice();
            IDT_Device.setDeviceType(deviceType, connectionType, protocolType, "");
            IDTechComm.checkForDisconect();

            Common.pause(5000);

            IDTechComm.checkForConnect();

            return result;
        }

        /// <summary>
        /// Uses the same address handling as msr_startMSRSwipe: an empty address becomes
        /// IDT_Device._ip. The per-address instance performs the cancel with the resolved comm
        /// object.
        /// </summary>
        public static RETURN_CODE msr_cancelMSRSwipe(string ip)
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.FAIL_NO_CONNECTION_PORT_RESULT;

            return classDict(ip).msr_cancelMSRSwipe(ip, comm);
        }

        /// <summary>
        /// Clears cardSwiped and timeoutValid and cancels the pending wait on the comm object
        /// before the cancel command is sent. It then waits up to 4000 ms for the reply.
        /// </summary>
        private RETURN_CODE msr_cancelMSRSwipe(string ip, IDTechComm comm)
        {
            if (comm != null)
            {
                comm.cardSwiped = false;
                comm.timeoutValid = false;
            }

            comm.c_cancelWaitForAdditionalData();
            Common.pause(0);

            byte[] response = new byte[512];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;
            command = Common.grsiP2Command(GRSI_CONSTants.SERVICE_CODE_MSR, GRSI_CONSTants.CMD_SWIPECANCEL);
            forceWaitForNotification = false;
            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = comm.executeCommand(command, ref response, forceWaitForNotification, 4000);

            if (result != RETURN_CODE.OK)
                return result;

            // A one-byte reply of 0x00 is reported as FAIL_NO_SWIPE_TO_CANCEL before any status
            // byte is read.
            if (response.Length == 1 && response[0] == 0x00)
            {
                return RETURN_CODE.FAIL_NO_SWIPE_TO_CANCEL;
            }

            int offset = 0;
            // Here byte 5 is read only when the reply has more than 5 bytes; a match moves the
            // status byte from index 7 to 12.
            if (response.Length > 0)
                if (response[0] == 0xA0 || (response.Length > 5 && response[5] == 0xA0))
                    offset = 5;

            if (response != null && response.Length > 7 && response[7 + offset] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                return Common.getIDGError(response[6], response[7 + offset]);
            }

            if (comm != null)
                comm.cardSwiped = false;

            return result;
        }

        /// <summary>
        /// Builds a get-external-MAC-whitelist command for the device service code and returns the
        /// transport result of sending it.
        /// </summary>
        public static RETURN_CODE msr_RetrieveWhiteList(ref byte[] value)
        {
            byte[] response = new byte[512]; // buffer
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            command = Common.grsiP2Command(GRSI_CONSTants.SERVICE_CODE_DEVICE, GRSI_CONSTants.CMD_getExternalMacWhiteList);

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            return result;
        }

        /// <summary>
        /// A null val is rejected as BAD_PARAMETER before anything is sent, while a null MAC is
        /// treated as an empty array. The reply is then checked like the other setters: a short
        /// reply or a failed byte 6 becomes NO_ACK_FROM_BOARD.
        /// </summary>
        public static RETURN_CODE msr_setWhiteList(byte[] val, byte[] MAC)
        {
            byte[] response = new byte[512]; // buffer
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (val == null)
                return RETURN_CODE.BAD_PARAMETER;

            if (MAC == null)
                MAC = new byte[0];

            int val_len = val.Length;
            int MAC_len = MAC.Length;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        /// <summary>
        /// The getters from here through msr_getSwipeMaskOption share one pattern: send with a
        /// 255-byte reply buffer, then return the sendCommand result without a status check.
        /// </summary>
        public static RETURN_CODE msr_getSetting(byte setting, ref byte value)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            return result;
        }

        /// <summary>
        /// Same send-and-return pattern as msr_getSetting, with an array in place of a single byte.
        /// </summary>
        public static RETURN_CODE msr_getSettings(byte setting, ref byte[] value)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            return result;
        }

        public static RETURN_CODE msr_getClearPANID(ref byte value)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            return result;
        }

        public static RETURN_CODE msr_getExpirationMask(ref byte value)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            return result;
        }

        public static RETURN_CODE msr_getSwipeEncryption(ref byte encryption)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            return result;
        }

        public static RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            return result;
        }

        public static RETURN_CODE msr_getSwipeMaskOption(ref byte option)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            return result;
        }

        /// <summary>
        /// The setters from here through msr_setSwipeMaskOption apply the msr_captureMode check. A
        /// transport failure is returned as is, and a reply under 7 bytes or with a non-success
        /// byte 6 becomes NO_ACK_FROM_BOARD.
        /// </summary>
        public static RETURN_CODE msr_setSetting(byte setting, byte val)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        /// <summary>
        /// A null val is rejected as BAD_PARAMETER before anything is sent.
        /// </summary>
        public static RETURN_CODE msr_setSetting(byte setting, byte[] val)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (val == null)
                return RETURN_CODE.BAD_PARAMETER;

            int valLen = val.Length;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        public static RETURN_CODE msr_setClearPANID(byte val)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        public static RETURN_CODE msr_setExpirationMask(bool mask)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        public static RETURN_CODE msr_setSwipeEncryption(byte encryption)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        public static RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        public static RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3)
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        /// <summary>
        /// Reads stored card data using a 1024-byte reply buffer. If the reply comes back null, the
        /// send is repeated once; a second null gives NO_ACK_FROM_BOARD. The result and status byte
        /// are then checked as in the setters.
        /// </summary>
        public static RETURN_CODE msr_getMSRData(ref IDTTransactionData card)
        {
            byte[] response = new byte[1024]; // buffer
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;
            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");
            if (response == null)
                result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");
            if (response == null)
                return RETURN_CODE.NO_ACK_FROM_BOARD;

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            // card is replaced by a new IDTTransactionData only after every check passes, so on
            // any failure the caller's object is left as it was.
            card = new IDTTransactionData();

            // With IDT_Device.allowEncrypt set, every reply byte is inverted by XOR with 255
            // before parsing; for example, 0x3C becomes 0xC3. The parser then receives the
            // inverted buffer.
            if (IDT_Device.allowEncrypt)
            {
                for (int ix = 0; ix < response.Length; ++ix)
                {
                    response[ix] = (byte)(response[ix] ^ 255);
                }
            }

            Common.parserEnhancedEncryptionMSRFormat(card, response, false);

            return result;
        }

        /// <summary>
        /// Uses the setter status check: a transport failure is returned unchanged, and a short
        /// reply or a non-success byte 6 becomes NO_ACK_FROM_BOARD.
        /// </summary>
        public static RETURN_CODE msr_clearMSRData()
        {
            byte[] response = new byte[255];
            byte[] command = new byte[255];
            bool forceWaitForNotification = false;

            if (command.Length < 4)
                return RETURN_CODE.FAIL_BOARD_BUSY;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, forceWaitForNotification, "");

            if (result != RETURN_CODE.OK)
                return result;

            if (response.Length < 7 || response[6] != (byte)ERROR_CODEs.SUCCESS_NO_ERROR)
            {
                if (response.Length == 1 || response.Length == 2)
                {
                    if (response.Length > 6 && response[6] == (byte)GRSI_CONSTants.FIELD1_ERROR)
                        return (RETURN_CODE)((response[response.Length - 2] << 8) + response[response.Length - 1]);
                }
                return RETURN_CODE.NO_ACK_FROM_BOARD;
            }

            return result;
        }

        #endregion
    }
}
