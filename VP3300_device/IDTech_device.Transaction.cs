/*
 * These static helpers on the partial IDTech_device class drive an IDTech reader through
 * IDTechSDK. They start transactions by choosing an EMV or contactless start, send short device
 * commands (LEDs, buzzer, calibration, standby, light sensor, self-check time, token polling,
 * cancel) and read a device certificate. Most commands share one pattern: build a byte command,
 * send it through IDTechComm.sendCommand or a comm's executeCommand, and inspect the reply. A
 * first byte of 0x90 or 0x62 sets the status offset rspLen to 2, otherwise it stays 1, and a
 * nonzero status byte is turned into an error by Common.getIDGError. Methods taking an ip swap an
 * empty ip for IDT_Device._ip, find a comm with Profile.getComm and forward to the instance from
 * classDict(ip).
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace VP3300_device
{
    partial class IDTech_device
    {
        /// <summary>
        /// Polls every 500 ms while the VP3300 comm has cardSwiped set. Once the ICC reader status
        /// query succeeds with bit 0x04 set, it clears the swipe and EMV flags, writes
        /// getByteArray("aaaa") to a KB comm if one exists, and starts an EMV transaction from the
        /// stored _amount, _amtOther, _exponent, _type, _timeout and _tags fields. It returns at
        /// once when neither a USB keyboard nor a USB passthrough comm is registered for the
        /// VP3300.
        /// </summary>
        private static void waitForInsert(bool isFastEMV = false)
        {
            // The USB keyboard interface is tried first; the passthrough interface is only a
            // fallback when no keyboard comm is registered.
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_DEVICE_Types.IDT_DEVICE_VP3300, IDTechSDK.DEVICE_INTERFACE_Types.IDC_USB_KB, "");

            if (comm == null)
            {
                comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_DEVICE_Types.IDT_DEVICE_VP3300, IDTechSDK.DEVICE_INTERFACE_Types.IDC_USB_PASSTHRU, "");
            }

            if (comm == null)
                return;
            // There is no timeout here: the loop runs until cardSwiped reads false or the status
            // check finds bit 0x04, so a reader that never reports it keeps this thread polling.
            while (comm.cardSwiped)
            {
                IDTechSDK.Common.pause(500);

                byte idgResult = (byte)0;
                // A nonzero return from the status query is not treated as an error; the loop just
                // waits another 500 ms and asks again.
                if (icc_getICCReaderStatus(ref idgResult, comm) == 0)
                {
                    if ((idgResult & 0x04) == 4)
                    {
                        // Both flags are reset on the VP3300 comm, because the variable is
                        // reassigned to a KB comm on the next lines and that object is not reached
                        // again here.
                        comm.cardSwiped = false;
                        comm.emvEvent = false;

                        comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_DEVICE_Types.IDT_DEVICE_KB, IDTechSDK.DEVICE_INTERFACE_Types.IDC_USB_KB, "");
                        if (comm == null)
                        {
                            comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_DEVICE_Types.IDT_DEVICE_KB, IDTechSDK.DEVICE_INTERFACE_Types.IDC_USB_PASSTHRU, "");
                        }
                        if (comm != null)
                        {
                            comm.usb_com_Write(IDTechSDK.Common.getByteArray("aaaa"));
                        }
                        // The return code of the EMV start is discarded, and the break ends
                        // polling after this single start.
                        IDTechSDK.IDT_Device.sharedController.emv_startTransaction(_amount, _amtOther, _exponent, _type, _timeout, _tags, false, isFastEMV);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rejects amount or amtOther outside 0 to 9999999999.99 and timeout outside 0 to 30. For
        /// example, an amount of 10000000000.00 returns ARUIDGPARAMETER_ERR before anything is
        /// sent. If the ICC reader status query succeeds, the result comes from
        /// emv_startTransaction or ctls_startTransaction. Only when that query fails does the
        /// method send its own command and parse the reply.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, byte[] options, bool isFastEMV = false, int transMode = 0)
        {
            if (amount < 0 || amount > 9999999999.99)
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            if (amtOther < 0 || amtOther > 9999999999.99)
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            if (timeout < 0 || timeout > 30)
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;

            bool alreadyCancelWait = false;

            byte[] byResponse = new byte[0];

            byte[] command = new byte[5];
            
            bool isWaitResponse = true;
            // These SDK-wide settings are applied before either path, so they hold for the EMV and
            // contactless starts as well as for the raw command below.
            IDTechSDK.IDTechComm.setFastEMV(isFastEMV);
            IDTechSDK.IDTechComm.setSetEMV(false);

            byte iccReaderStatus = (byte)0;
            // The choice depends on bit 0x04 of the status byte. For example, status 0x05 gives
            // 0x05 & 0x04 = 4 and takes the EMV start, while 0x02 gives 0 and takes the
            // contactless start.
            if (IDTechSDK.IDT_Device.sharedController.icc_getICCReaderStatus(ref iccReaderStatus) == 0)
            {
                if ((iccReaderStatus & 0x04) == 4)
                {
                    return IDTechSDK.IDT_Device.sharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV);
                }
                else
                {
                    return IDTechSDK.IDT_Device.sharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV);
                }
            }

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            // Waits up to 45 seconds (45 * 1000 ms) for the reader's answer.
            returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref byResponse, isWaitResponse, 45 * 1000);// wait card response

            // A response timeout is mapped to 0, so it is not reported as a failure, and parsing
            // continues with whatever bytes arrived.
            if (returnCode == IDTechSDK.RETURN_CODE.ARUIDGRESPONSETIMEOUT_ERR)
            {
                returnCode = 0;
            }

            int rspLen = 1;
            // Unlike the other commands, this check reads index 1 + rspLen and accepts both 0 and
            // 0x20 there. It only runs when the first byte is not 0x90 or 0x62. Example: the reply
            // {0x01, 0x02, 0x08} has byte 2 = 0x08, so the wait is cancelled and getIDGError(0x01,
            // 0x02) is returned.
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
                else if (byResponse.Length > 1 + rspLen
                    && byResponse[1 + rspLen] != 0
                    && byResponse[1 + rspLen] != 0x20)
                {
                    IDTechSDK.IDTechComm.cancelWaitForAdditionalData();
                    return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1]);
                }
            }

            if (alreadyCancelWait)
                IDTechSDK.IDTechComm.cancelWaitForAdditionalData();


            // A nonzero transport code from sendCommand is returned only after the reply bytes
            // have been checked.
            if (returnCode != 0)
            {
                return returnCode;
            }

            // On success, the emvEvent flag of the comm the SDK currently uses is cleared.
            IDTechSDK.IDTechComm comm = IDTechSDK.IDTechComm.currentComm();
            if (comm != null && !alreadyCancelWait)
                comm.emvEvent = false;

            return returnCode;
        }

        /// <summary>
        /// Sends a 6-byte command with delta at index 1 and waits up to 32 seconds. If the status
        /// byte at rspLen is clear, it returns the sendCommand code unchanged, even when that code
        /// is nonzero.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_calibrateParameters(byte delta)
        {
            byte[] byResponse = new byte[0];

            byte[] command = new byte[6];
            command[1] = delta;
            bool isWaitResponse = true;

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 6)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref byResponse, isWaitResponse, 32 * 1000);// wait card response

            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            // Worked example: the reply {0x90, 0x00, 0x05, 0x31} sets rspLen = 2, has length 4 > 3
            // and byte 2 = 0x05, so getIDGError(0x90, 0x31) is returned. A reply of three bytes or
            // fewer skips this check.
            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }

            return returnCode;
        }

        /// <summary>
        /// Sends the fixed 5-byte command with the default sendCommand timeout and applies the
        /// shared status-byte check to the reply.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_disBlueLED()
        {
            byte[] byResponse = new byte[0];

            byte[] command = new byte[5];
            bool isWaitResponse = true;

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref byResponse, isWaitResponse);

            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }             
            }

            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }

            return returnCode;
        }

        /// <summary>
        /// Follows the same send-and-check pattern as device_disBlueLED with its own 5-byte command
        /// buffer.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_enaBlueLED(byte[] dataCmd)
        {
            byte[] byResponse = new byte[0];

            byte[] command = new byte[5];
            bool isWaitResponse = true;

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref byResponse, isWaitResponse);

            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }

            return returnCode;
        }

        /// <summary>
        /// Sends the 5-byte command and reports an error only when the reply is longer than 1 +
        /// rspLen and carries a nonzero status byte.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_onYellowLED()
        {
            byte[] byResponse = new byte[0];

            byte[] command = new byte[5];
            bool isWaitResponse = true;

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref byResponse, isWaitResponse);

            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }
            return returnCode;
        }

        /// <summary>
        /// Follows the same pattern as device_onYellowLED: sendCommand with the default timeout,
        /// then the status-byte check at rspLen.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_offYellowLED()
        {
            byte[] byResponse = new byte[0];

            byte[] command = new byte[5];
            bool isWaitResponse = true;

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref byResponse, isWaitResponse);

            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }

            return returnCode;
        }

        /// <summary>
        /// Sends the 5-byte command and returns either a getIDGError code built from bytes 0 and 1
        /// + rspLen, or the sendCommand code.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_buzzerOnOff()
        {
            byte[] byResponse = new byte[0];

            byte[] command = new byte[5];
            bool isWaitResponse = true;

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref byResponse, isWaitResponse);

            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }

            return returnCode;
        }

        /// <summary>
        /// A null ip stays null and goes to getComm as is, while an empty ip is replaced by
        /// IDT_Device._ip. ARUIDGDEVICENOTFOUND_ERR is returned when no comm matches the current
        /// device type, connection type and ip.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_enterStandbyMode(string ip)
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDTechSDK.IDT_Device._ip;

            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return IDTechSDK.RETURN_CODE.ARUIDGDEVICENOTFOUND_ERR;

            return classDict(ip).device_enterStandbyMode(ip, comm);
        }

        /// <summary>
        /// Sends a 5-byte command whose first byte is 0xff through the given comm with a timeout
        /// argument of 0. After a clean reply with a non-null ip, it records that ip as being in
        /// standby in IDT_Device.StandbyDictionary.
        /// </summary>
        IDTechSDK.RETURN_CODE device_enterStandbyMode(string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] byResponse = new byte[0];
            byte[] command = new byte[5];
            command[0] = 0xff;
            bool isWaitResponse = true;

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            returnCode = comm.executeCommand(command, ref byResponse, isWaitResponse, 0);

            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }

            if (ip != null && returnCode == 0)
            {
                // An ip that is still empty here is stored under the fixed loopback key written on
                // the next line.
                if (ip.Length == 0)
                    ip = "127.0.0.1";
                // Dictionary updates are serialised on the shared dictionary object, so concurrent
                // standby calls for different ips do not corrupt it.
                lock (IDTechSDK.IDT_Device.StandbyDictionary)
                {
                    if (IDTechSDK.IDT_Device.StandbyDictionary == null)
                        IDTechSDK.IDT_Device.StandbyDictionary = new Dictionary<string, bool>();

                    // The old entry is removed first because Dictionary.Add throws on a duplicate
                    // key; this keeps exactly one true entry per ip.
                    if (IDTechSDK.IDT_Device.StandbyDictionary.ContainsKey(ip))
                        IDTechSDK.IDT_Device.StandbyDictionary.Remove(ip);
                    IDTechSDK.IDT_Device.StandbyDictionary.Add(ip, true);
                }
            }

            return returnCode;
        }

        /// <summary>
        /// Resolves the ip and comm the same way as device_enterStandbyMode, then forwards to the
        /// instance overload for that ip.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getLightSensorVal(ref ushort lightVal, string ip)
        {
            if (ip != null)
                if (ip.Length == 0)
                    ip = IDTechSDK.IDT_Device._ip;

            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return IDTechSDK.RETURN_CODE.ARUIDGDEVICENOTFOUND_ERR;

            return classDict(ip).device_getLightSensorVal(ref lightVal, ip, comm);
        }

        /// <summary>
        /// Sends the command without waiting for a response flag. On a clean reply longer than 6
        /// bytes, it reads lightVal big-endian from bytes 4 and 5. If the reply is shorter,
        /// lightVal keeps the caller's value.
        /// </summary>
        IDTechSDK.RETURN_CODE device_getLightSensorVal(ref ushort lightVal, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] byResponse = new byte[0];

            byte[] command = new byte[5];

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            returnCode = comm.executeCommand(command, ref byResponse, false, 0);

            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }
            if (byResponse.Length > 6)
            {
                // Example: bytes 4 and 5 of 0x01 and 0x2C give 1 * 256 + 44 = 300.
                lightVal = (ushort)(byResponse[4] * 256 + byResponse[5]);
            }

            return returnCode;
        }

        /// <summary>
        /// Resolves an empty ip to IDT_Device._ip and fails with ARUIDGDEVICENOTFOUND_ERR when
        /// getComm finds nothing. Parameter checks happen in the instance method.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_setSelfCheckTime(byte hours, byte minutes, string ip)
        {
            if (ip != null)
                if (ip.Length == 0)
                {
                    ip = IDTechSDK.IDT_Device._ip;
                }
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return IDTechSDK.RETURN_CODE.ARUIDGDEVICENOTFOUND_ERR;

            return classDict(ip)._device_setSelfCheckTime(hours, minutes, ip, comm);
        }

        /// <summary>
        /// Accepts hours 0 to 23 and minutes 0 to 59, sends them as BCD in a grsiP2Command(0x05,
        /// 0x14) frame, and checks the reply. With a non-empty ip it then reopens the TCP socket;
        /// otherwise it pauses 2.5 seconds before returning.
        /// </summary>
        IDTechSDK.RETURN_CODE _device_setSelfCheckTime(byte hours, byte minutes, string ip, IDTechSDK.IDTechComm comm)
        {
            if (hours < 0 || hours > 23)
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            if (minutes < 0 || minutes > 59)
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;

            bool currentSecure = comm.isSecure;

            byte[] byResponse = new byte[0];
            byte[] command = new byte[5];
            byte[] commandData = new byte[2];

            // BCD keeps each decimal digit in a nibble; for example, 23 hours becomes 0x23 and 59
            // minutes becomes 0x59.
            commandData[0] = IDTechSDK.Common.DecToBcd(hours);
            commandData[1] = IDTechSDK.Common.DecToBcd(minutes);
            command = IDTechSDK.Common.grsiP2Command(0x05, 0x14, commandData);

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            returnCode = comm.executeCommand(command, ref byResponse, false, 0);

            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }

            comm.getDeviceType();
            comm.getDeviceConnection();
            comm.getDeviceProtocol();

            // With an ip, the socket is closed, the code waits 3.5 seconds in total, and then
            // reconnects with a 6000 ms timeout. Success returns ARUIDGSUCCESS regardless of the
            // earlier returnCode, and a failed reconnect returns ARUIDGNOTOPENED_ERR.
            if (ip != null && ip.Length > 0)
            {
                IDTechSDK.IDT_Device.ip_closeSocket(ip, IDTechSDK.IDT_DEVICE_Types.IDT_DEVICE_KB, IDTechSDK.DEVICE_PROTOCOL_Types.IDT_DEVICE_TCP_IP);
                IDTechSDK.Common.pause(3000);
                IDTechSDK.Common.pause(500);
                if (!IDTechSDK.IDT_Device.SharedController.ip_connectToSocket(ip, isSecure, 6000, IDTechSDK.IDT_DEVICE_Types.IDT_DEVICE_KB, IDTechSDK.DEVICE_PROTOCOL_Types.IDT_DEVICE_TCP_IP))
                {
                    return IDTechSDK.RETURN_CODE.ARUIDGNOTOPENED_ERR;
                }
                // Registers the device for this ip using the type, connection and protocol read
                // back from the comm that sent the command.
                IDTechSDK.IDT_Device.setDeviceType(comm.getDeviceType(), comm.getDeviceConnection(), comm.getDeviceProtocol(), ip);
                return IDTechSDK.RETURN_CODE.ARUIDGSUCCESS;
            }
            IDTechSDK.Common.pause(2500);
            return returnCode;
        }

        /// <summary>
        /// Resolves the ip and comm as in device_setSelfCheckTime, then forwards to
        /// _device_getSelfCheckTime on the instance for that ip.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getSelfCheckTime(ref byte hours, ref byte minutes, string ip)
        {
            if (ip != null)
                if (ip.Length == 0)
                {
                    ip = IDTechSDK.IDT_Device._ip;
                }

            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return IDTechSDK.RETURN_CODE.ARUIDGDEVICENOTFOUND_ERR;

            return classDict(ip)._device_getSelfCheckTime(ref hours, ref minutes, ip, comm);
        }

        /// <summary>
        /// Sends grsiP2Command(0x05, 0x14) with no data and, on a clean reply longer than 5 bytes,
        /// decodes hours and minutes from BCD bytes 4 and 5. For example, 0x07 and 0x30 give 7 and
        /// 30. A shorter reply leaves both ref values unchanged.
        /// </summary>
        IDTechSDK.RETURN_CODE _device_getSelfCheckTime(ref byte hours, ref byte minutes, string ip, IDTechSDK.IDTechComm comm)
        {
            bool currentSecure = comm.isSecure;

            byte[] byResponse = new byte[0];
            byte[] command = new byte[5];
            command = IDTechSDK.Common.grsiP2Command(0x05, 0x14);

            IDTechSDK.RETURN_CODE returnCode = 0;
            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            returnCode = comm.executeCommand(command, ref byResponse, false, 0);
            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }
            if (byResponse.Length > 5)
            {
                hours = IDTechSDK.Common.BcdToDec(byResponse[4]);
                minutes = IDTechSDK.Common.BcdToDec(byResponse[5]);
            }
            return returnCode;
        }

        /// <summary>
        /// Polls for a token for the given number of seconds; 0 is rejected. Afterwards, card is
        /// byte 4 of the reply, and serialNumber is copied from index 10 with a length of byte 9
        /// minus 5.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_pollForToken(byte seconds, ref byte card, ref byte[] serialNumber)
        {
            if (seconds == 0)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            byte[] byResponse = new byte[0];
            byte[] command = new byte[6];

            if (command.Length < 6)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            IDTechSDK.Common.pause(500);

            // Two seconds are added to the polling window. For example, seconds = 5 gives 7000 ms,
            // and the largest byte value of 255 gives 257000 ms, which fits in an int.
            int timeOut = (seconds + 2) * 1000;
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref byResponse, false, timeOut);

            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }
            if (byResponse.Length > 4)
                card = byResponse[4];
            // Example: an 18-byte reply with byte 9 = 13 gives serialLen 8, which is within 18 -
            // 10 = 8, so bytes 10 to 17 are copied. If byte 9 is below 5, serialLen is negative
            // and serialNumber is left as passed in.
            if ((byResponse.Length - 10) > 0)
            {
                int serialLen = byResponse[9] - 5;
                if (serialLen >= 0 && serialLen <= byResponse.Length - 10)
                {
                    serialNumber = new byte[serialLen];
                    Array.Copy(byResponse, 10, serialNumber, 0, serialLen);
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Sends the grsiP2Command(0x05, 0x21) cancel frame after a 500 ms pause and returns
        /// ARUIDGSUCCESS no matter what sendCommand returns or replies. Unlike
        /// device_cancelTransaction, it does not touch listening, emvEvent or _cancelEMV.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_cancelTransactionInCallback()
        {
            IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device._deviceType, IDTechSDK.IDT_Device._connectionType, "");

            byte[] byResponse = new byte[0];
            byte[] command = new byte[5];

            command = IDTechSDK.Common.grsiP2Command(0x05, 0x21);

            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            IDTechSDK.Common.pause(500);

            IDTechSDK.IDTechComm.sendCommand(command, ref byResponse);

            return IDTechSDK.RETURN_CODE.ARUIDGSUCCESS;
        }

        /// <summary>
        /// Cancels in a fixed order: it signals transactionCancel, clears emvEvent on the current
        /// comm, pauses its listener, then sends the cancel frame after 500 ms. Listening is paused
        /// before sending, so the reply is read by sendCommand rather than by the listener.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_cancelTransaction()
        {
            IDTechSDK.IDTechComm currComm = IDTechSDK.IDTechComm.currentComm();
            IDTechSDK.IDTechComm.transactionCancel();
            if (currComm != null)
            {
                if (currComm.emvEvent)
                {
                    currComm.emvEvent = false;
                }
            }
            IDTechSDK.Profile.pauseListen(currComm);

            byte[] byResponse = new byte[0];
            byte[] command = new byte[5];

            command = IDTechSDK.Common.grsiP2Command(0x05, 0x21);

            if (command.Length < 5)
            {
                return IDTechSDK.RETURN_CODE.ARUIDGPARAMETER_ERR;
            }

            IDTechSDK.Common.pause(500);

            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(command, ref byResponse);

            // A response timeout counts as a successful cancel; any other transport failure
            // resumes listening and is returned.
            if (returnCode == IDTechSDK.RETURN_CODE.ARUIDGRESPONSETIMEOUT_ERR)
                returnCode = IDTechSDK.RETURN_CODE.ARUIDGSUCCESS;
            if (returnCode != 0)
            {
                IDTechSDK.Profile.resumeListen(currComm);
                return returnCode;
            }
            int rspLen = 1;
            if (byResponse.Length > 1)
            {
                if (byResponse[0] == 0x90 || byResponse[0] == 0x62)
                {
                    rspLen = 2;
                }
            }

            // A nonzero status byte cancels any pending wait for more data and waits one second.
            // It then resumes listening before returning getIDGError(byte 0, byte 1 + rspLen).
            if (byResponse.Length > 1 + rspLen
               && byResponse[rspLen] != 0)
            {
                IDTechSDK.IDTechComm.cancelWaitForAdditionalData();
                IDTechSDK.Common.pause(1000);
                IDTechSDK.Profile.resumeListen(currComm);
                return IDTechSDK.Common.getIDGError(byResponse[0], byResponse[1 + rspLen]);
            }

            // The EMV transaction callback is sent only when _cancelEMV is not already set.
            // Because the flag is set right after, a second cancel skips the callback while the
            // flag stays true.
            if (!IDTechSDK.IDT_Device._cancelEMV)
            {
                IDTechSDK.IDT_Device.sendCallback(IDTechSDK.DeviceState.IDG_DEVICE_EMV_TRANSACTION_START, null, null, null, 0);
            }

            IDTechSDK.IDT_Device._cancelEMV = true;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType());
            if (comm != null)
            {
                // Clears processingEMV on the comm registered for the current device and
                // connection type, if there is one.
                comm.processingEMV = false;
                IDTechSDK.IDT_Device.getConnectionType();
            }

            // Listening is resumed first, then there is a one-second pause before the result is
            // returned.
            IDTechSDK.Profile.resumeListen(currComm);           
            IDTechSDK.Common.pause(1000);
            return returnCode;
        }


        /// <summary>
        /// Reads the device certificate into certCSK. For protocols other than passthrough, it
        /// builds a command string with RALRINOR and waits up to 60 seconds. For passthrough, it
        /// delegates to device_sendVivoCommandP2_ext with the first bytes of getByteArray("03") and
        /// getByteArray("00") and a 30-second timeout.
        /// </summary>
        public static IDTechSDK.RETURN_CODE GetDeviceCert(ref byte[] certCSK)
        {
            byte[] command = new byte[0];
            byte[] byResponse = null;
            int timeOut = 30000;
            IDTechSDK.RETURN_CODE returnCode;

            if (IDTechSDK.IDT_Device.getProtocolType() != IDTechSDK.DEVICE_PROTOCOL_Types.IDT_DEVICE_PASSTHRU)
            {
                returnCode = IDTechSDK.RETURN_CODE.ARUIDGSUCCESS;

                // aES RALRINOR command
                byte[] response = new byte[1024];

                RALRINORUtility.RALRINOR shRALRINOR = new RALRINORUtility.RALRINOR();
                string strCommand = "";

                string[] arrayGenerateRSAKeySets = new string[16];

                shRALRINOR.createCommandString(arrayGenerateRSAKeySets, "fc01", "8B00000000000000000000", ref strCommand);

                returnCode = IDTechSDK.IDTechComm.sendCommand(IDTechSDK.Common.getByteArray(strCommand), ref response, true, 60000);

                // A reply that is short or does not start with 0x61 may carry a status instead.
                // For 7- or 8-byte replies with 0x90 at index 4, returnCode is built big-endian
                // from bytes 5 and 6; for example, 0x12 and 0x34 give 0x1234.
                if (response.Length < 7 || response[0] != 0x61)
                {
                    if (response.Length == 6 || response.Length == 7 || response.Length == 8)
                    {
                        if (response.Length > 6 && response[0 + 4] == 0x90)
                        {
                            returnCode = (IDTechSDK.RETURN_CODE)((response[0 + 5] << 8) + response[0 + 6]);

                        }
                    }
                }

                // The certificate length is read little-endian from bytes 1 and 2, whatever
                // returnCode is. For example, 0x00 and 0x02 give 512, and 512 bytes are copied
                // from index 3 only if at least that many follow. Otherwise certCSK keeps the
                // caller's array.
                if (response.Length > 2)
                {
                    int certLen = response[0 + 1] + response[0 + 2] * 256;
                    if (certLen <= response.Length - 3)
                    {
                        certCSK = new byte[certLen];
                        Array.Copy(response, 3, certCSK, 0, certCSK.Length);
                    }
                }
            }
            else { 
            returnCode = device_sendVivoCommandP2_ext(IDTechSDK.Common.getByteArray("03")[0], IDTechSDK.Common.getByteArray("00")[0], byResponse, ref certCSK, timeOut, true);
            }

            return returnCode;

        }


    }
}
