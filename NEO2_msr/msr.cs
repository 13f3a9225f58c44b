/*
 * Wraps magnetic-stripe reader operations as static methods that return RETURN_CODE values. Swipe
 * start and cancel first get an IDTechComm for an IP through Profile.getComm. They then forward to
 * an instance from classDict, which keeps one instance per IP key, or one shared key, under a
 * lock. Starting a swipe stores callbacks on the comm, encodes the timeout into a one-, three- or
 * four-byte payload, sends command 0x6C/0x02 and raises a PLUGGEDIN device callback. Cancelling
 * undoes the pending wait and sends 0x6C/0x03. The other methods pass a 2048-byte buffer to
 * IDTechComm.sendCommand and read status bytes at fixed response offsets.
 */
using System;
using System.Collections.Generic;
using IDTechSDK;

namespace NEO2_msr
{
    /// <summary>
    /// Instances hold no fields; swipe start and cancel run their private overloads on the instance
    /// that classDict returns for an IP.
    /// </summary>
    internal class IDTech_msr
    {
        public static string DLL_Version()
        {
            string strFile = System.Reflection.Assembly.GetExecutingAssembly().Location;

            string strProductName = System.Diagnostics.FileVersionInfo.GetVersionInfo(strFile).ProductName;
            string strVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(strFile).FileVersion;
            return (String.Format("{0}.{1}", strProductName, strVersion));
        }

        /// <summary>
        /// Created lazily by classDict under dictLock, it maps an IP key to its instance. Nothing
        /// in this class removes entries, so each distinct key keeps its instance in the map.
        /// </summary>
        private static Dictionary<string, IDTech_msr> _classDict;

        //added for multi instance support in the manager for each IP specified
        public static IDTech_msr classDict(string ip)
        {
            // Holding the lock across lazy creation and the check-then-add gives concurrent
            // callers with the same key one shared instance. It also keeps a race from making
            // Dictionary.Add see a duplicate key.
            lock (dictLock)
            {
                // In single-instance mode every ip is replaced by one fixed key, so all callers
                // share a single instance whatever address they pass.
                if (IDT_Device.singleClassInstance) ip = "FIXME";

                // Any 4-character ip is folded into the same fixed key; the null-conditional makes
                // a null ip skip this test instead of throwing.
                if (ip?.Length == 4) ip = "FIXME";

                if (_classDict == null)
                {
                    _classDict = new Dictionary<string, IDTech_msr>();
                }
                // The first request for a key creates, stores and returns an instance; later
                // requests for that key return the stored one.
                if (_classDict.ContainsKey(ip) == false) //if there is not already a class for this IP.
                {
                    IDTech_msr newClass = new IDTech_msr();
                    _classDict.Add(ip, newClass);
                    return newClass;
                }
                return _classDict[ip];
            }
        }

        /// <summary>
        /// Guards every access to _classDict; as a static initializer it is set before classDict
        /// can run.
        /// </summary>
        private static object dictLock = new object();
        public IDTech_msr() : base()
        {
        }

        /// <summary>
        /// Resolves the connection for the device type, connection type and ip, then forwards to
        /// the per-IP instance. An empty ip falls back to IDT_Device._ip, while a null ip is passed
        /// on unchanged. When Profile.getComm finds no comm, DO_NOTHING is returned and no command
        /// or callback is issued.
        /// </summary>
        public static RETURN_CODE msr_startMSRSwipe(int timeout, string ip, SwipeCallback cb, TimeoutCallback tcb, FailureCallback decb)
        {
            if (ip?.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;
            // The same ip string selects both the comm and the classDict entry, though classDict
            // may fold it into a shared key.
            return classDict(ip).msr_startMSRSwipe(timeout, ip, cb, tcb, decb, comm);
        }

        /// <summary>
        /// Registers callbacks, encodes the timeout and sends the start-swipe command. If the
        /// reply's status byte is above DEVICE_ACTION_MSR_CANCELED it returns an error code.
        /// Otherwise it reports the swipe action through IDT_Device.sendCallback and returns the
        /// send result.
        /// </summary>
        private RETURN_CODE msr_startMSRSwipe(int timeout, string ip, SwipeCallback cb, TimeoutCallback tcb, FailureCallback decb, IDTechComm comm)
        {
            // set up for enabling an event listener once the connection is
            // established
            if (comm != null)
            {
                // The swipe, decode-error and timeout callbacks are stored on the comm object
                // before the command is sent, replacing any that an earlier call set on the same
                // comm.
                comm.msrCallback = cb;
                comm.msrDecodeErrorCallback = decb;
                comm.msrTimeoutCallback = tcb;
                comm._lastMSRSetting = null;    // force retransmit
            }

            // executeCommand receives this buffer by ref and may replace it, so the length checks
            // below apply to whatever array comes back.
            byte[] response = new byte[2048];
            byte[] command;
            bool rb = false;

            rb = false;
            byte[] data_out;
            // Payload size follows the timeout. Up to 255 it is one byte; up to 65535 it is mode
            // byte 0 then two little-endian bytes; up to 16777215 it is mode byte 1 then three
            // little-endian bytes. For example, 30000 (0x7530) gives {0x00, 0x30, 0x75}. A
            // negative timeout takes this first branch and sends only its low byte, so -1 becomes
            // 0xFF.
            if (timeout <= 255)
            {
                data_out = new byte[]
                {
                (byte)(timeout&0xFF)
                };
            }
            else if (timeout <= 65535)
            {
                data_out = new byte[]
                {
            0, /* Timeout mode 1 (2-byte) */
            (byte)(timeout&0xFF),
            (byte)((timeout >> 8)&0xFF)
                };
            }
            else if (timeout <= 16777215)
            {
                data_out = new byte[]
                {
            1, /* Timeout mode 2 (3-byte) */
            (byte)(timeout&0xFF),
            (byte)((timeout >> 8)&0xFF),
            (byte)((timeout >> 16)&0xFF)
                };
            }
            else
            {
                // Timeouts above 16777215 return DO_NOTHING without sending anything; the
                // callbacks stored above stay on comm.
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;
            }
            // The listen timeout is (timeout + 10000) * 10, so a timeout of 30 gives 100300. The
            // largest accepted timeout, 16777215, gives 167872150, which still fits in an int.
            comm._setListenTimeout((timeout + 10000) * 10);
            // These calls set up the wait that the error path below and msr_cancelMSRSwipe end
            // with c_cancelWaitForAdditionalData.
            comm.c_waitForAdditionalData(true);
            comm.c_possibleResponse();
            // Builds command 0x6C with sub-command 0x02 and the timeout payload; a frame shorter
            // than 6 bytes is treated as nothing to send.
            command = Common.grsiP2Command(0x6C, 0x02, data_out);
            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            // Connection type 2 uses the executeCommand overload with an extra 0x1000 argument;
            // every other connection type uses the three-argument form.
            if ((int)comm.getDeviceConnection() == 2)
            {
                rt = comm.executeCommand(command, ref response, rb, 0x1000);
            }
            else
            {
                rt = comm.executeCommand(command, ref response, rb);
            }
            // After this downgrade the method still goes on to the status check and, on the normal
            // path, passes the adjusted code to the PLUGGEDIN callback.
            if (rt == RETURN_CODE.RETURN_CODE_FAIL)
                rt = RETURN_CODE.RETURN_CODE_DO_NOTHING;    // request was sent (handshake succeeds)

            // In a reply longer than 8 bytes with byte 4 equal to 0x06 and byte 6 equal to 0x00,
            // respData shifts the status fields back one byte. The status is then read at index 14
            // instead of 15 and the error byte at 13 instead of 14. The first getIDGError argument
            // stays at index 13.
            int respData = 0; // -1 usb, 0/1 BT
            if (response?.Length > 8 && response[4] == 0x06 && response[6] == 0x00)
                respData = -1;

            // A status byte above DEVICE_ACTION_MSR_CANCELED is treated as an error: the pending
            // wait is cancelled and getIDGError turns byte 13 and the shifted error byte into the
            // returned code. No swipe callback is raised on this path.
            if ((response != null) && response.Length > respData + 15 && ((response[15 + respData]) > (uint)Common.DEVICE_ACTION.DEVICE_ACTION_MSR_CANCELED))
            {
                comm.c_cancelWaitForAdditionalData();
                return Common.getIDGError(response[13], response[14 + respData]);
            }

            // On the normal path the device callback gets DeviceState.PLUGGEDIN, a one-byte
            // payload holding CARD_ACTION_MSR_SWIPE, and the send result rt.
            CARD_ACTION action = CARD_ACTION.CARD_ACTION_MSR_SWIPE;
            var devState = DeviceState.PLUGGEDIN;
            byte[] param = { (byte)action };
            IDT_Device.sendCallback(devState, param, null, null, rt, "");
            // cardSwiped is cleared only after the callback, so the flag is false while the device
            // waits for the new swipe.
            if (comm != null)
                comm.cardSwiped = false;
            return rt;
        }

        /// <summary>
        /// Passes a 2048-byte buffer to the static IDTechComm.sendCommand with receiveResponse
        /// false. The response then goes through the byte-9 status check shared by most setters in
        /// this class.
        /// </summary>
        public static RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            // The comparison uses underlying enum values: any code above RETURN_CODE_FAIL is
            // returned unchanged before the response is read.
            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            // The result differs from rt only when byte 9 is non-zero and the response is exactly
            // 17 or 20 bytes. A 20-byte reply with byte 14 equal to 0x01 yields bytes 16 and 17 as
            // a big-endian code, e.g. 0x03 and 0x0A give 0x030A. A 17-byte reply, or byte 14 other
            // than 0x01, gives DO_NOTHING.
            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }
            // no data to parse
            return rt;
        }

        /// <summary>
        /// Same send and status check as msr_captureMode. The 17- or 20-byte test matches only when
        /// sendCommand hands back a new array of that length, since the buffer passed in is 2048
        /// bytes.
        /// </summary>
        public static RETURN_CODE msr_disable()
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // no data to parse
            return rt;
        }

        /// <summary>
        /// Maps response byte 12 to three output flags. The ref outputs are written only when the
        /// send result is not above RETURN_CODE_FAIL; an early return leaves the caller's values as
        /// they were.
        /// </summary>
        public static RETURN_CODE msr_getFunctionStatus(ref bool enable, ref bool isBufferMode, ref bool withNotification)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            // Byte 12 is matched as exact values: 1 means enabled, 5 enabled with notification, 9
            // enabled in buffer mode. Any other value, such as 0 or 13, sets all three flags
            // false.
            if (response[12] == 1)      // enable
            {
                enable = true;
                isBufferMode = false;
                withNotification = false;
            }
            else if (response[12] == 5)
            {
                enable = true;
                isBufferMode = false;
                withNotification = true;
            }
            else if (response[12] == 9)
            {
                enable = true;
                isBufferMode = true;
                withNotification = false;
            }
            else
            {
                enable = false;
                isBufferMode = false;
                withNotification = false;
            }
            return rt;
        }

        /// <summary>
        /// Returns the send result in every case; no response bytes are read.
        /// </summary>
        public static RETURN_CODE msr_flushTrackData()
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            // no data to parse
            return rt;
        }

        /// <summary>
        /// After sending, it checks for a disconnect, calls Common.pause(5000), then checks for a
        /// connect. The send result is returned whatever those checks find, including codes above
        /// FAIL, since there is no early return here.
        /// </summary>
        public static RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            IDTechComm.checkForDisconect();
            Common.pause(5000);
            IDTechComm.checkForConnect();
            return rt;
        }

        /// <summary>
        /// Mirrors the ip fallback and comm lookup of msr_startMSRSwipe, so a cancel given the same
        /// ip reaches the same comm and classDict entry that started the swipe.
        /// </summary>
        public static RETURN_CODE msr_cancelMSRSwipe(string ip)
        {
            if (ip?.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;
            return classDict(ip).msr_cancelMSRSwipe(ip, comm);
        }

        /// <summary>
        /// Clears the swipe flags, ends the pending wait and pauses. It then sends 0x6C/0x03, asks
        /// for a reply and checks the reply's status bytes.
        /// </summary>
        private RETURN_CODE msr_cancelMSRSwipe(string ip, IDTechComm comm)
        {
            if (comm != null)
            {
                comm.cardSwiped = false;
                comm.timeoutValid = false;
            }

            // The wait set up by msr_startMSRSwipe is cancelled before the cancel command is
            // built, and Common.pause(100) separates the two steps.
            comm.c_cancelWaitForAdditionalData();
            Common.pause(100);

            byte[] response = new byte[2048];
            byte[] command;
            bool receiveResponse = false;

            command = Common.grsiP2Command(0x6C, 0x03);
            // Unlike the start command, this one is sent with receiveResponse set to true.
            receiveResponse = true;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = comm.executeCommand(command, ref response, receiveResponse);
            // Codes above FAIL return directly. Otherwise only an 8-byte reply with byte 5 equal
            // to 0x01 continues, and any other reply returns DO_NOTHING.
            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            // parse data
            if (!(response.Length == 8 && response[5] == 0x01))
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            // Same one-byte offset shift as in msr_startMSRSwipe, applied to the cancel reply.
            int respData = 0; // -1 usb, 0/1 BT
            if (response?.Length > 8 && response[4] == 0x06 && response[6] == 0x00)
                respData = -1;

            if ((response != null) && response.Length > respData + 15 && (response[15 + respData]) > (uint)Common.DEVICE_ACTION.DEVICE_ACTION_MSR_CANCELED)
            {
                return Common.getIDGError(response[13], response[14 + respData]);
            }

            // cardSwiped is cleared a second time once the reply has passed the checks.
            if (comm != null)
                comm.cardSwiped = false;
            return rt;
        }

        /// <summary>
        /// Builds command 0x70 with sub-command 0x02 and no payload, sends it through the static
        /// sendCommand and returns only the send result.
        /// </summary>
        public static RETURN_CODE msr_RetrieveWhiteList(ref byte[] value)
        {
            byte[] response = new byte[2048];
            byte[] command;
            bool receiveResponse = false;

            command = Common.grsiP2Command(0x70, 0x02);
            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            return rt;
        }

        public static RETURN_CODE msr_setWhiteList(byte[] val, byte[] MAC)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            // A null val is rejected with PARAMETER_INVALID before anything is sent.
            if (val == null)
                return RETURN_CODE.RETURN_CODE_PARAMETER_INVALID;

            // A null MAC is replaced by four zero bytes, so the length read below is 4 in that
            // case.
            if (MAC == null)
                MAC = new byte[4] { 0, 0, 0, 0 };

            int dLen = val.Length;
            int macLen = MAC.Length;
            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            // Same byte-9 status check as the other setters: a 20-byte reply with 0x01 at byte 14
            // returns the two-byte code from bytes 16 and 17.
            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // no data to parse
            return rt;
        }

        /// <summary>
        /// Sends the 2048-byte buffer and returns only the send result; no reply bytes are read.
        /// </summary>
        public static RETURN_CODE msr_getSetting(byte setting, ref byte value)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            return rt;
        }

        /// <summary>
        /// Like msr_getSetting, returns only the send result, with codes above FAIL returned early.
        /// </summary>
        public static RETURN_CODE msr_getSettings(byte setting, ref byte[] value)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            return rt;
        }

        /// <summary>
        /// Returns the sendCommand result; the response buffer is not read.
        /// </summary>
        public static RETURN_CODE msr_getClearPANID(ref byte value)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            return rt;
        }

        public static RETURN_CODE msr_getExpirationMask(ref byte value)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            return rt;
        }

        /// <summary>
        /// Same single send as the other getters here; the returned code is the sole output read
        /// from the exchange.
        /// </summary>
        public static RETURN_CODE msr_getSwipeEncryption(ref byte encryption)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            return rt;
        }

        public static RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            return rt;
        }

        public static RETURN_CODE msr_getSwipeMaskOption(ref byte option)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            return rt;
        }

        /// <summary>
        /// Single-byte overload: sends, then applies the byte-9 status check, so a 20-byte reply
        /// with status 0x01 at byte 14 returns the device's two-byte code instead of rt.
        /// </summary>
        public static RETURN_CODE msr_setSetting(byte setting, byte val)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // no data to parse
            return rt;
        }

        /// <summary>
        /// Array overload: a null val returns PARAMETER_INVALID before the send; otherwise it
        /// follows the same send and status check as the single-byte form.
        /// </summary>
        public static RETURN_CODE msr_setSetting(byte setting, byte[] val)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (val == null)
                return RETURN_CODE.RETURN_CODE_PARAMETER_INVALID;

            int dLen = val.Length;
            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // no data to parse
            return rt;
        }

        /// <summary>
        /// Sends the buffer and applies the shared byte-9 status check before returning.
        /// </summary>
        public static RETURN_CODE msr_setClearPANID(byte val)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // no data to parse
            return rt;
        }

        /// <summary>
        /// Same pattern: codes above FAIL return early, then the 17- or 20-byte status check can
        /// override rt.
        /// </summary>
        public static RETURN_CODE msr_setExpirationMask(bool mask)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // no data to parse
            return rt;
        }

        public static RETURN_CODE msr_setSwipeEncryption(byte encryption)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // no data to parse
            return rt;
        }

        /// <summary>
        /// All four track flags feed the same send and byte-9 status check as the other setters.
        /// </summary>
        public static RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // no data to parse
            return rt;
        }

        /// <summary>
        /// Follows the setter pattern: send, early return above FAIL, then the byte-9 status check.
        /// </summary>
        public static RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // no data to parse
            return rt;
        }

        /// <summary>
        /// Sends, retries once if the response comes back null, applies the byte-9 status check,
        /// then builds a new IDTTransactionData from the reply.
        /// </summary>
        public static RETURN_CODE msr_getMSRData(ref IDTTransactionData card)
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            // A null response triggers one more send. If it is still null the method returns
            // DO_NOTHING before any indexing, and only after that is rt checked against FAIL.
            if (response == null)
                rt = IDTechComm.sendCommand(command, ref response, receiveResponse);
            if (response == null) return RETURN_CODE.RETURN_CODE_DO_NOTHING;
            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // card is replaced only after every early return, so a failed call leaves the caller's
            // object untouched.
            card = new IDTTransactionData();
            // de_obfuscation
            if (IDT_Device.allowEncrypt)
            {
                // When allowEncrypt is set, bytes at indices 0, 4, 8 and so on are XORed in place
                // with 0x0C before parsing; e.g. 0x3C becomes 0x30. Other bytes stay as received,
                // and applying the same XOR twice restores the buffer.
                for (int i = 0; i < response.Length; i += 4)
                    response[i] = (byte)(response[i] ^ 0x0C);
            }
            // The adjusted response is parsed into the new card, which the caller receives through
            // the ref parameter.
            Common.parserEnhancedEncryptionMSRFormat(card, response, false);

            return rt;
        }

        /// <summary>
        /// Same send and byte-9 status check as the setters; no reply data is kept.
        /// </summary>
        public static RETURN_CODE msr_clearMSRData()
        {
            byte[] response = new byte[2048];
            byte[] command = new byte[2048];
            bool receiveResponse = false;

            if (command.Length < 6)
                return RETURN_CODE.RETURN_CODE_DO_NOTHING;

            RETURN_CODE rt;
            rt = IDTechComm.sendCommand(command, ref response, receiveResponse);

            if (rt > RETURN_CODE.RETURN_CODE_FAIL)
                return rt;

            if (response[9] != 0)   // PIC Pro
            {
                if (response.Length == 17 || response.Length == 20)
                {
                    if (response[14] == 0x01 && response.Length > 17)
                        return (RETURN_CODE)((response[16] << 0x08) + response[17]);
                    else
                        return RETURN_CODE.RETURN_CODE_DO_NOTHING;
                }
            }

            // no data to parse
            return rt;
        }


    }
}
